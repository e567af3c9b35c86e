/*
 * Static helpers for entering and leaving service with a lord's party, handing out a troop's gear,
 * and rebuilding saved state. EscortParty makes the player clan a mercenary of the joined party's
 * kingdom and puts the main party under AI escort of that party. It then points the camera at the
 * joined party, opens the enlisted menu, and moves every non-hero troop into the joined party.
 * LeaveParty undoes the faction, movement and camera changes. GetWeapon and GetArmor collect
 * distinct items for GiveEquipment, and LoadRecord turns the five strings from XmlManager.LoadXml
 * back into a TroopRecord.
 */
using EnlistedPlayer.CustomClass;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace EnlistedPlayer
{
    class PlayerJoinParty
    {
        public static void OnlyCompanionInPlayerParty(MobileParty joinedParty)
        {
            PartyBase mainParty = MobileParty.MainParty.Party;
            // ToList takes a snapshot of the roster, so entries can be removed from it inside the
            // loop.
            foreach (TroopRosterElement troop in mainParty.MemberRoster.ToList())
            {
                if (troop.Character != null)
                {
                    if (!troop.Character.IsHero)
                    {
                        // Each non-hero stack moves as a whole: a negative count removes it here
                        // and the same count adds it to the joined party. Heroes, including the
                        // player, stay behind.
                        mainParty.AddElementToMemberRoster(troop.Character, -troop.Number, false);
                        joinedParty.AddElementToMemberRoster(troop.Character, troop.Number, false);
                    }
                }
            }
        }
        public static void EscortParty(MobileParty joinedParty)
        {
            ChangeKingdomAction.ApplyByJoinFactionAsMercenary(Clan.PlayerClan, joinedParty.ActualClan.Kingdom, 0, false);
            MobileParty.MainParty.EnableAi();
            // Other parties ignore the main party for 14 campaign days while it escorts.
            MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(14));
            MobileParty.MainParty.SetMoveEscortParty(joinedParty);
            PartyBase.MainParty.UpdateVisibilityAndInspected(true);
            joinedParty.Party.SetAsCameraFollowParty();
            PartyBase.MainParty.Visuals.SetMapIconAsDirty();
            GameMenu.ExitToLast();
            TriggerEnlistedMenu();
            OnlyCompanionInPlayerParty(joinedParty);
        }
        public static void TriggerEnlistedMenu()
        {
            // The menu is activated when the map is showing without a menu; in every other case,
            // such as a menu already being open, the current menu is switched instead.
            MapState mapState = (Game.Current.GameStateManager.ActiveState as MapState);
            if (mapState != null && !mapState.AtMenu)
            {
                GameMenu.ActivateGameMenu("enlisted_player_menu");
            }
            else
            {
                GameMenu.SwitchToMenu("enlisted_player_menu");
            }
        }
        public static void LeaveParty(MobileParty joinedParty)
        {
            ChangeKingdomAction.ApplyByLeaveKingdomAsMercenaryForNoPayment(Clan.PlayerClan, joinedParty.ActualClan.Kingdom, false);
            if (MobileParty.MainParty != null && PartyBase.MainParty != null)
            {
                // Setting the ignore time to now ends the 14-day window that EscortParty set.
                MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.Now);
                MobileParty.MainParty.ResetTargetParty();
                MobileParty.MainParty.ResetAiBehaviorObject();
                MobileParty.MainParty.ResetNavigationFace();
                MobileParty.MainParty.SetMoveModeHold();
                PartyBase.MainParty.UpdateVisibilityAndInspected(true);
                PartyBase.MainParty.Visuals.SetMapIconAsDirty();
                PlayerEncounter.Finish(true);
                // The camera returns to the main party, reversing SetAsCameraFollowParty on the
                // joined party in EscortParty.
                PartyBase.MainParty.SetAsCameraFollowParty();
                GameMenu.ExitToLast();
            }
        }

        /// <summary>
        /// Gathers the items in slots 0 to 3 of every battle equipment set of the troop; Contains
        /// keeps an item that appears in several sets to one entry.
        /// </summary>
        public static List<ItemObject> GetWeapon(CharacterObject unit)
        {
            List<ItemObject> weapons = new List<ItemObject>();

            foreach (Equipment equipment in unit.BattleEquipments)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (equipment[i].Item != null && !weapons.Contains(equipment[i].Item))
                    {
                        weapons.Add(equipment[i].Item);
                    }
                }
            }
            return weapons;
        }

        /// <summary>
        /// Reads slots 5 through 11 of the first battle equipment set only, dropping duplicates;
        /// items in other sets are not collected.
        /// </summary>
        public static List<ItemObject> GetArmor(CharacterObject unit)
        {
            List<ItemObject> armors = new List<ItemObject>();
            for (int i = 5; i < 12; i++)
            {
                if (unit.FirstBattleEquipment[i].Item != null && !armors.Contains(unit.FirstBattleEquipment[i].Item))
                {
                    armors.Add(unit.FirstBattleEquipment[i].Item);
                }
            }
            return armors;
        }

        public static void GiveEquipment(List<ItemObject> items)
        {
            /// Give Weapon/Armor to player
            /// One at a time
            foreach (ItemObject item in items)
            {
                // Adds one unit for each list entry; because GetWeapon and GetArmor remove
                // duplicates, each item arrives once.
                PartyBase.MainParty.ItemRoster.AddToCounts(item, 1);
            }
        }

        /// <summary>
        /// Load the saved troop record
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static TroopRecord LoadRecord(List<string> values)
        {
            // The values must be in the order LoadXml returns them: unit id, exp, joined days,
            // party id, kill count.
            CharacterObject currentUnit = MBObjectManager.Instance.GetObject<CharacterObject>(values[0]);
            // A value that fails to parse leaves exp at 0; the same applies to days and killCount.
            int.TryParse(values[1], out int exp);
            float days;
            // The invariant culture matches how XElement writes the float, so a decimal point
            // reads back correctly under any locale.
            float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out days);
            CampaignTime joinedDate = CampaignTime.Days(days);
            // First throws if no party has the saved id.
            MobileParty joinedParty = MobileParty.All.First(x => x.StringId == values[3]);
            int.TryParse(values[4], out int killCount);
            // The constructor sets joinedDate to now and zeroes the counters; the lines below
            // overwrite them with the saved values.
            TroopRecord troopRecord = new TroopRecord(joinedParty, currentUnit);
            troopRecord.exp = exp;
            troopRecord.joinedDate = joinedDate;
            troopRecord.killCount = killCount;
            return troopRecord;
        }
    }
}
