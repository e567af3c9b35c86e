/*
 * Lets the player serve as a soldier in a noble's party instead of leading their own. A
 * conversation option with a lord creates a TroopRecord, held in the static _troopRecord, and
 * every handler here checks that field first: null means not enlisted. While a record exists, the
 * hourly tick keeps the main party escorting the lord, and the daily tick pays wage and
 * experience. Battles involving the lord or his army pull the player in, and a custom menu offers
 * promotion, trade, desertion and leaving. Capture or death of the lord or the player ends
 * service, and the record survives reloads only through the XML written before each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay.GameOverlays;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using EnlistedPlayer.CustomClass;

namespace EnlistedPlayer
{
    /// <summary>
    /// SyncData is empty, so nothing here goes into the campaign save itself; persistence runs
    /// entirely through ManageXml and EnlistedSetUp.
    /// </summary>
    internal class EnlistedBehaviour : CampaignBehaviorBase
    {
        /// <summary>
        /// Null whenever the player is not enlisted; Reset is the shown way back to null. It is
        /// static so the static battle handlers can read it too.
        /// </summary>
        internal static TroopRecord _troopRecord;
        public override void RegisterEvents()
                {

            // Any failure while subscribing is rethrown as a plain Exception whose message joins
            // the original and inner messages.
            try
            {
                CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, EnlistedSetUp);
                CampaignEvents.OnBeforeSaveEvent.AddNonSerializedListener(this, ManageXml);
                CampaignEvents.HourlyTickPartyEvent.AddNonSerializedListener(this, MaintainEnlistedMainParty);
                CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyEarn);
                CampaignEvents.HeroPrisonerTaken.AddNonSerializedListener(this, PrisonerTaken);
                CampaignEvents.HeroKilledEvent.AddNonSerializedListener(this, HeroKilled);
                CampaignEvents.BattleStarted.AddNonSerializedListener(this, JoinBattle);
                CampaignEvents.MapEventEnded.AddNonSerializedListener(this, AfterBattle);
                CampaignEvents.OnPartySizeChangedEvent.AddNonSerializedListener(this, MainPartyNoUnitLeft);
                // Tracking every opened menu keeps gameMenuId pointing at the most recently shown
                // menu.
                CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, CurrentMenu);
            }
            catch(Exception e)
            {
                throw new Exception("Enlisted Behaviour Error: " + e.Message + e.InnerException?.Message);
            }
           

        }

        /// <summary>
        /// Overwritten on each GameMenuOpened event, so it only ever holds the latest menu id,
        /// never a history.
        /// </summary>
        internal static string gameMenuId;
        public void CurrentMenu(MenuCallbackArgs args)
        {
            gameMenuId = args.MenuContext.GameMenu.StringId;
        }

        public void EnlistedSetUp(CampaignGameStarter campaignGameStarter)
        {
            // xmlManager is created here at session launch, and ManageXml dereferences it before
            // each save, so this must run first.
            xmlManager = new XmlManager();
            // A saved record is ignored while the player leads an army, so that reload starts with
            // _troopRecord left null.
            if (xmlManager.XmlExists() && (MobileParty.MainParty.Army == null || MobileParty.MainParty.Army.LeaderParty != MobileParty.MainParty))
            {
                _troopRecord = PlayerJoinParty.LoadRecord(xmlManager.LoadXml());
            }
            AddArmyNewMenu(campaignGameStarter);
            AddJoinPartyConversation(campaignGameStarter);
        }

        internal static XmlManager xmlManager;

        
        /// <summary>
        /// Runs before every save: it asks XmlManager to write the file while enlisted and deletes
        /// a stale file otherwise, so a later load matches the current state.
        /// </summary>
        public void ManageXml()
        {
            if (_troopRecord != null)
            {
                xmlManager.CreateXml();
            }
            else
            {
                if (xmlManager.XmlExists())
                {
                    xmlManager.DeleteXml();
                }
            }
        }

        public void AddArmyNewMenu(CampaignGameStarter campaignGameStarter)
        {
            // Each time the menu initialises and on every wait tick it re-fills the lord's name
            // and the status report. UpdateTextVariables dereferences _troopRecord, so this menu
            // must only be shown while enlisted.
            campaignGameStarter.AddWaitGameMenu("enlisted_player_menu", "{=enlisted_player_menu}Enlisted In {enlisted_lord_party}\n {enlisted_info}",
            (MenuCallbackArgs args) =>
            {
                UpdateTextVariables();
                args.MenuContext.SetBackgroundMeshName(Hero.MainHero.MapFaction.Culture.EncounterBackgroundMesh);
            },
            (MenuCallbackArgs args) =>
            {
                args.MenuContext.GameMenu.SetMenuAsWaitMenuAndInitiateWaiting();
                return true;
            },
            (MenuCallbackArgs args) =>
            {

            },
             (MenuCallbackArgs args, CampaignTime dt) =>
             {
                 UpdateTextVariables();
             },
             GameMenu.MenuAndOptionType.WaitMenuHideProgressAndHoursOption,
             MenuOverlayType.None);

            // The trailing number is the option's index: promotion uses 1, and the other three
            // options all use 2.
            campaignGameStarter.AddGameMenuOption("enlisted_player_menu", "enlisted_player_promotion", "{=enlisted_player_promotion}Promotion",
                (MenuCallbackArgs args) =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;

                    // The null check must come first because IsAbleToPromote reads _troopRecord
                    // without checking it.
                    return _troopRecord != null && IsAbleToPromote();
                },
                (MenuCallbackArgs args) =>
                {
                    Promotion();
                }, false, 1);

            campaignGameStarter.AddGameMenuOption("enlisted_player_menu", "enlisted_player_quartermaster", "{=enlisted_player_quartermaster}Trade With Quartermaster",
                (MenuCallbackArgs args) =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;

                    return _troopRecord != null;
                },
                (MenuCallbackArgs args) =>
                {
                    Trade();
                }, false, 2);
            // Unlike Leave, desertion first pulls troops from the lord's party and costs relation
            // before leaving.
            campaignGameStarter.AddGameMenuOption("enlisted_player_menu", "enlisted_player_desertion", "{=enlisted_player_desertion}Desertion",
                (MenuCallbackArgs args) =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.LeaveTroopsAndFlee;

                    return _troopRecord != null;
                },
                (MenuCallbackArgs args) =>
                {
                    Desertion();
                }, false, 2);

            campaignGameStarter.AddGameMenuOption("enlisted_player_menu", "enlisted_player_leave", "{=enlisted_player_leave}Leave",
                (MenuCallbackArgs args) =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.LeaveTroopsAndFlee;

                    return _troopRecord != null;
                },
                (MenuCallbackArgs args) =>
                {
                    Leave();
                }, false, 2);
        }

        public void AddJoinPartyConversation(CampaignGameStarter campaignGameStarter)
        {
            var playerLine = new TextObject("{=enlisted_player_join_party}I want to join your army as a unit");
            var npcAsk = new TextObject("{=enlisted_player_join_party_content}Once you join the army, you will need to select a tier 1 unit to start from. There will be a minimum wage, bonus if you got kills and loots by chance.");
            var yes = new TextObject("{=enlisted_player_join_party_yes}Yes, I want to join the army of yours");
            var selection = new TextObject("{=enlisted_player_join_party_selection}What unit will you starting from?");
            var confirm = new TextObject("{=enlisted_player_join_party_no}Now you will under my command");
            var cancel = new TextObject("{=enlisted_player_join_party_joined}Sorry, I need to think again");

            // Offered only to a noble party leader when the player's clan has no kingdom, no war
            // with the lord's clan or kingdom, and clan tier is below 5. The relation is truncated
            // to int and must exceed 0, so 0.9 fails and 1 passes. For example, tier 4 with
            // relation 10 shows the line, while tier 5 hides it.
            campaignGameStarter.AddPlayerLine("enlisted_player_join_party_id", "hero_main_options", "join_party_response", playerLine.ToString(), delegate ()
            {
                Hero hero = Hero.OneToOneConversationHero;
                int reln = (int)hero.GetRelationWithPlayer();
                Clan playerClan = Clan.PlayerClan;
                bool warClan = playerClan.IsAtWarWith(hero.Clan);
                bool warKingdom = false;
                if (hero.Clan != null && hero.Clan.Kingdom != null)
                {
                    warKingdom = playerClan.IsAtWarWith(hero.Clan.Kingdom);
                }
                return hero.IsNoble && hero.IsPartyLeader && playerClan.Kingdom == null && !warClan && !warKingdom && reln > 0 && playerClan.Tier < 5;
            }, null, 100, null);
            campaignGameStarter.AddDialogLine("join_party_response", "join_party_response", "join_party_choice", npcAsk.ToString(), () => true, null, 100, null);

            campaignGameStarter.AddPlayerLine("join_party_choice", "join_party_choice", "join_party_confirm", yes.ToString(), () => true, null, 100, null, null);
            campaignGameStarter.AddPlayerLine("join_party_choice", "join_party_choice", "join_party_cancel", cancel.ToString(), () => true, null, 100, null, null);
            campaignGameStarter.AddDialogLine("join_party_cancel", "join_party_cancel", "lord_pretalk", "...", null, null, 100, null);
            // UnitSelection runs as the consequence of this lord line; its popup callback is the
            // only place in this flow that sets _troopRecord.
            campaignGameStarter.AddDialogLine("join_party_confirm", "join_party_confirm", "join_party_select", selection.ToString(), () => true, UnitSelection, 100, null);
            // The two join_party_select lines branch on whether a unit was confirmed: with a
            // record the window closes, otherwise the talk returns to lord_pretalk.
            campaignGameStarter.AddDialogLine("join_party_select", "join_party_select", "close_window", confirm.ToString(), () => _troopRecord != null, null, 100, null);
            campaignGameStarter.AddDialogLine("join_party_select", "join_party_select", "lord_pretalk", "...", () => _troopRecord == null, null, 100, null);

        }

        internal void UpdateTextVariables()
        {
            MBTextManager.SetTextVariable("enlisted_lord_party", _troopRecord.joinedParty.Name);
            MBTextManager.SetTextVariable("enlisted_info", GetInfo());
        }

        private TextObject GetInfo()
        {
            // exp_needed shows the current unit's full UpgradeXpCost, not the amount still
            // missing.
            string report = "{=enlisted_player_report_content}Joined Army Date: {joined_date}({joined_days} days)\nCurrent Unit Type: {unit_type}\nDaily Wage: {daily_wage}\nExp: {exp}\nDaily Exp: {daily_exp}\nExp Needed For Next Tier: {exp_needed}\nKills: {kill_count}";
            TextObject info = new TextObject(report);
            info.SetTextVariable("joined_date", _troopRecord.joinedDate.ToString());
            // Elapsed days are truncated, so 3.7 days reads as 3.
            info.SetTextVariable("joined_days", ((int)_troopRecord.joinedDate.ElapsedDaysUntilNow).ToString());
            info.SetTextVariable("unit_type", _troopRecord.currentUnit.Name.ToString());
            info.SetTextVariable("daily_wage", _troopRecord.DailyWage());
            info.SetTextVariable("exp", _troopRecord.exp);
            info.SetTextVariable("daily_exp", _troopRecord.DailyExp());
            info.SetTextVariable("exp_needed", _troopRecord.currentUnit.UpgradeXpCost);
            info.SetTextVariable("kill_count", _troopRecord.killCount);
            return info;
        }

        private void UnitSelection()
        {
            TextObject selection = new TextObject("Select");
            TextObject confirm = new TextObject("Confirm");
            TextObject cancel = new TextObject("Cancel");


            // At most one unit can be picked and the callback reads only unit[0]. Cancel just
            // hides the popup, leaving _troopRecord null. The party is read from the conversation
            // hero at confirm time.
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(selection.ToString(), "", GetUnitOptions(), true, 1, confirm.ToString(), cancel.ToString(), unit =>
            {
                _troopRecord = new TroopRecord(Hero.OneToOneConversationHero.PartyBelongedTo, (CharacterObject)unit[0].Identifier);
                PlayerJoinParty.EscortParty(_troopRecord.joinedParty);
            }, noItems => { InformationManager.HideInquiry(); }, ""), false);
        }

        /// <summary>
        /// Offers the lord culture's basic troop, plus its elite basic troop when the player clan
        /// tier is above 2. For example, tier 3 gives two choices. With no conversation hero or
        /// culture, the list is empty.
        /// </summary>
        private List<InquiryElement> GetUnitOptions()
        {
            List<InquiryElement> items = new List<InquiryElement>();
            Hero hero = Hero.OneToOneConversationHero;
            if (hero != null)
            {
                if (hero.Culture != null)
                {
                    CharacterObject unit = hero.Culture.BasicTroop;
                    ImageIdentifier image = new ImageIdentifier(CharacterCode.CreateFrom(unit));
                    items.Add(new InquiryElement(unit, unit.Name.ToString(), image));

                    if (Clan.PlayerClan.Tier > 2)
                    {
                        unit = hero.Culture.EliteBasicTroop;
                        image = new ImageIdentifier(CharacterCode.CreateFrom(unit));
                        items.Add(new InquiryElement(unit, unit.Name.ToString(), image));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// This event fires once per party per hour; only the lord's party tick does work, so the
        /// body runs once an hour.
        /// </summary>
        private void MaintainEnlistedMainParty(MobileParty party)
        {
            if (_troopRecord != null && party == _troopRecord.joinedParty)
            {
                if (IsAbleToPromote())
                {
                    // Switching to the enlisted menu as soon as enough experience has built up
                    // shows the Promotion option without the player asking.
                    RefreshMenu();
                }

                // The 14-day ignore window is renewed every hour, so it never runs out while
                // enlisted.
                MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(14));
                MobileParty.MainParty.SetMoveEscortParty(_troopRecord.joinedParty);
                // The private cached speed is set through reflection to the lord's speed plus 2,
                // so the escorting player can keep up.
                FieldInfo _lastCalculatedFinalSpeed = Util.GetInstanceField<MobileParty>(MobileParty.MainParty, "_lastCalculatedFinalSpeed");
                _lastCalculatedFinalSpeed.SetValue(MobileParty.MainParty, _troopRecord.joinedParty.LastCachedSpeed + 2f);
                // Whenever the renew day lags more than 20 behind Campaign.CurrentTime, it is
                // moved 720 ahead. For example, now 1000 and renew day 970 gives 970 < 980, so it
                // becomes 1720.
                if (Campaign.Current.KingdomManager.PlayerMercenaryServiceNextRenewDay < (Campaign.CurrentTime - 20f))
                {
                    Campaign.Current.KingdomManager.PlayerMercenaryServiceNextRenewDay = Campaign.CurrentTime + 720f;
                }
            }
        }

        /// <summary>
        /// Fires for any party's size change; only changes to the player's own party are passed on.
        /// </summary>
        private void MainPartyNoUnitLeft(PartyBase party)
        {
            if (_troopRecord != null && party == PartyBase.MainParty)
            {
                PlayerJoinParty.OnlyCompanionInPlayerParty(_troopRecord.joinedParty);
            }
        }

        private void Reset()
        {
            _troopRecord = null;
        }

        private void RefreshMenu()
        {
            GameMenu.SwitchToMenu("enlisted_player_menu");
        }

        /// <summary>
        /// Experience is added before gold, and both use the current unit's rates for that day.
        /// </summary>
        private void DailyEarn()
        {
            if (_troopRecord != null)
            {
                _troopRecord.exp += _troopRecord.DailyExp();
                Hero.MainHero.ChangeHeroGold(_troopRecord.DailyWage());
            }
        }

        private bool IsAbleToPromote()
        {
            // Promotion unlocks once exp reaches the cost exactly: for example, cost 300 with exp
            // 300 returns true.
            if (_troopRecord.exp >= _troopRecord.currentUnit.UpgradeXpCost)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// SelectWeapon only queues its popup and returns, so the new unit's armour is handed out
        /// and the menu refreshed before the weapon choice is confirmed.
        /// </summary>
        private void Promotion()
        {
            TextObject selection = new TextObject("Select");
            TextObject confirm = new TextObject("Confirm");
            TextObject cancel = new TextObject("Cancel");
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(selection.ToString(), "", GetUnitUpgradeOptions(), true, 1, confirm.ToString(), cancel.ToString(), unit =>
            {
                _troopRecord.currentUnit = (CharacterObject)unit[0].Identifier;
                SelectWeapon();
                PlayerJoinParty.GiveEquipment(PlayerJoinParty.GetArmor(_troopRecord.currentUnit));
                RefreshMenu();
            }, noItems => { InformationManager.HideInquiry(); }, ""), true);
        }

        private List<InquiryElement> GetUnitUpgradeOptions()
        {
            List<InquiryElement> items = new List<InquiryElement>();
            // A unit with no UpgradeTargets yields an empty list, so the popup offers nothing to
            // confirm.
            foreach (CharacterObject unit in _troopRecord.currentUnit.UpgradeTargets)
            {
                ImageIdentifier image = new ImageIdentifier(CharacterCode.CreateFrom(unit));
                // Each label appends the unit's default formation class, so the player can tell
                // the upgrade branches apart.
                items.Add(new InquiryElement(unit, unit.Name.ToString() + " : " + unit.DefaultFormationClass.ToString(), image));
            }

            return items;
        }
        private void SelectWeapon()
        {
            TextObject selection = new TextObject("Select");
            TextObject confirm = new TextObject("Confirm");
            TextObject cancel = new TextObject("Cancel");
            // Up to four weapons can be chosen from the current unit's set. An empty confirmation
            // gives nothing, and cancelling only hides the popup.
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(selection.ToString(), "Select Weapons (Max: 4)", GetWeaponOptions(), true, 4, confirm.ToString(), cancel.ToString(), items =>
            {
                List<ItemObject> weaponSelect = new List<ItemObject>();
                foreach (InquiryElement item in items)
                {
                    weaponSelect.Add((ItemObject)item.Identifier);
                }

                if (weaponSelect.Count > 0)
                {
                    PlayerJoinParty.GiveEquipment(weaponSelect);
                }

            }, noItems => { InformationManager.HideInquiry(); }, ""), true);
        }

        private List<InquiryElement> GetWeaponOptions()
        {
            List<InquiryElement> items = new List<InquiryElement>();
            foreach (ItemObject weapon in PlayerJoinParty.GetWeapon(_troopRecord.currentUnit))
            {
                ImageIdentifier image = new ImageIdentifier(weapon);
                items.Add(new InquiryElement(weapon, weapon.Name.ToString() + " : " + weapon.ItemType.ToString(), image));
            }

            return items;
        }

        /// <summary>
        /// Opens the inventory screen with the lord's party item roster as the other side and the
        /// player's party as their own. The custom listener is bound to the lord's party, and
        /// closing the screen returns to the enlisted menu.
        /// </summary>
        public void Trade()
        {
            ItemRoster partyInventory = _troopRecord.joinedParty.Party.ItemRoster;
            InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current, _troopRecord.joinedParty.Party);
            CharacterObject character = Hero.MainHero.CharacterObject;
            MobileParty playerAssets = MobileParty.MainParty;
            CustomMarketData marketData = new CustomMarketData();
            InventoryManager.InventoryCategoryType rightInventoryOwnerType = InventoryManager.InventoryCategoryType.None;
            inventoryLogic.Initialize(partyInventory, playerAssets, true, true, character, rightInventoryOwnerType, marketData, false, null);
            InventoryListener inventoryListener = new CustomInventoryListener(_troopRecord.joinedParty);
            inventoryLogic.SetInventoryListener(inventoryListener);
            inventoryLogic.SetDoneLogicDelegate(AfterTrade);
            var state = Game.Current.GameStateManager.CreateState<InventoryState>();
            state.InitializeLogic(inventoryLogic);
            // The state is pushed first; then reflection sets InventoryManager's private mode to
            // Trade and its logic to this instance, which the manager's own opening methods would
            // otherwise set.
            Game.Current.GameStateManager.PushState(state, 0);
            FieldInfo _currentMode = Util.GetInstanceField<InventoryManager>(InventoryManager.Instance, "_currentMode");
            _currentMode.SetValue(InventoryManager.Instance, InventoryMode.Trade);
            FieldInfo _inventoryLogic = Util.GetInstanceField<InventoryManager>(InventoryManager.Instance, "_inventoryLogic");
            _inventoryLogic.SetValue(InventoryManager.Instance, inventoryLogic);
        }

        private void AfterTrade()
        {
            PlayerJoinParty.TriggerEnlistedMenu();
        }

        private void Desertion()
        {
            // GatherTroops must run before Leave, because Leave clears _troopRecord, which both
            // steps read.
            GatherTroops();
            int reduceAmount = 20;
            TextObject reduceText = new TextObject("{=enlisted_player_relation_reduce}Player relation with {lord} reduced by {amount}. Current relation: {relation}");
            int relationLord = (int)_troopRecord.joinedParty.LeaderHero.GetRelationWithPlayer();
            // The relation drops by a fixed 20. For example, relation 15 becomes -5, and the
            // message reports -5.
            Hero.MainHero.SetPersonalRelation(_troopRecord.joinedParty.LeaderHero, relationLord - reduceAmount);
            reduceText.SetTextVariable("lord", _troopRecord.joinedParty.LeaderHero.Name);
            reduceText.SetTextVariable("amount", reduceAmount);
            reduceText.SetTextVariable("relation", relationLord - reduceAmount);
            InformationManager.DisplayMessage(new InformationMessage(reduceText.ToString()));

            // An active encounter is finished; otherwise the menu is exited, and only then is the
            // party left.
            if (PlayerEncounter.Current != null)
            {
                PlayerEncounter.Finish();
            }
            else
            {
                GameMenu.ExitToLast();
            }
            Leave();
        }

        private void GatherTroops()
        {
            int deserterCount = 0;
            int daysJoined = (int)_troopRecord.joinedDate.ElapsedDaysUntilNow;
            int requiredTier = _troopRecord.currentUnit.Tier;
            int playerCharmSkill = Hero.MainHero.GetSkillValue(DefaultSkills.Charm);
            Random r = new Random();

            foreach (TroopRosterElement troop in _troopRecord.joinedParty.Party.MemberRoster)
            {
                if (troop.Character != null && troop.Character.IsSoldier)
                {
                    // The roll starts at 0 to 99 and gains 5 for each tier the player's unit is
                    // above this troop. For example, player tier 3 against troop tier 1 adds 10.
                    int d100 = r.Next(100);
                    d100 += (requiredTier - troop.Character.Tier) * 5;

                    if (daysJoined < 1)
                    {
                        daysJoined = 1;
                    }

                    // Charm adds (charm/20) times (1 + days/100), all in integer math. For
                    // example, charm 60 at 150 days adds 3*2 = 6, so with +10 from tier a base
                    // roll of 84 reaches 100.
                    d100 += ((playerCharmSkill / 20) * (1 + (daysJoined / 100)));
                    if (d100 >= 100)
                    {
                        // Moves between 0 and half the stack minus one. A stack of 1 gives
                        // Next(0), which is 0, so no one moves.
                        int deserters = r.Next(troop.Number / 2);
                        _troopRecord.joinedParty.AddElementToMemberRoster(troop.Character, -deserters);
                        MobileParty.MainParty.AddElementToMemberRoster(troop.Character, deserters);
                        deserterCount += deserters;
                    }
                }
            }

            TextObject describeResult = new TextObject("{=enlisted_player_desertion_result}Desertion: {amount} of troops join your party");
            describeResult.SetTextVariable("amount", deserterCount);
            InformationManager.DisplayMessage(new InformationMessage(describeResult.ToString()));
        }

        /// <summary>
        /// Requires an active record; the lord's party must be released before Reset drops the
        /// reference.
        /// </summary>
        private void Leave()
        {
            PlayerJoinParty.LeaveParty(_troopRecord.joinedParty);
            Reset();
        }

        /// <summary>
        /// Static and self-checking: it joins when the lord's party is a side, or when the lord is
        /// in an army he is no longer still joining and either side's mobile party belongs to it.
        /// </summary>
        internal static void JoinBattle(PartyBase attacker, PartyBase defender, object subject, bool bools)
        {
            if (_troopRecord != null)
            {
                if (attacker == _troopRecord.joinedParty.Party || defender == _troopRecord.joinedParty.Party)
                {
                    PlayerJoinBattle(attacker, defender);
                }
                else if (_troopRecord.joinedParty.Army != null && !_troopRecord.joinedParty.IsJoiningArmy)
                {
                    if (_troopRecord.joinedParty.Army.Parties.Contains(attacker.MobileParty) || _troopRecord.joinedParty.Army.Parties.Contains(defender.MobileParty))
                    {
                        PlayerJoinBattle(attacker, defender);
                    }
                }
            }
        }

        internal static void PlayerJoinBattle(PartyBase attacker, PartyBase defender)
        {
            // The current menu is exited and the encounter restarted on the same two sides before
            // the player is placed on the lord's mission side. That side is joined only if the
            // lord's party is already in the map event.
            GameMenu.ExitToLast();
            PlayerEncounter.RestartPlayerEncounter(attacker, defender, true);
            if (_troopRecord.joinedParty.Party.MapEventSide != null)
            {
                PlayerEncounter.JoinBattle(_troopRecord.joinedParty.Party.MapEventSide.MissionSide);
            }
        }
        /// <summary>
        /// After any map event the lord's party took part in, control returns to the enlisted menu.
        /// </summary>
        internal static void AfterBattle(MapEvent mapEvent)
        {
            if (_troopRecord != null)
            {
                if (mapEvent.InvolvedParties.ToList().Contains(_troopRecord.joinedParty.Party))
                {
                    PlayerJoinParty.TriggerEnlistedMenu();
                }
            }
        }

        private void PrisonerTaken(PartyBase party, Hero hero)
        {
            if (_troopRecord != null)
            {

                // Capture of either the lord or the player ends enlistment.
                if (hero == _troopRecord.joinedParty.LeaderHero || hero == Hero.MainHero)
                {
                    Leave();
                }

            }
        }

        private void HeroKilled(Hero hero, Hero killer, KillCharacterAction.KillCharacterActionDetail detail, bool showNotification)
        {
            if (_troopRecord != null)
            {
                // Death of either the lord or the player ends enlistment, in the same way as
                // capture.
                if (hero == _troopRecord.joinedParty.LeaderHero || hero == Hero.MainHero)
                {
                    Leave();
                }
            }
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
