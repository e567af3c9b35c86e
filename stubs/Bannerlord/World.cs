// Stand-in for the game's campaign map, not TaleWorlds' code: the small world the start program plays in.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Bannerlord
{
    /// <summary>
    /// The player's clan with a companion and a few recruits; lord_1 (relation 10) leads an army with lord_2 (relation 0)
    /// in a kingdom at war with the looters' one
    /// </summary>
    public static class World
    {
        public static void Build()
        {
            Campaign.Current.UniqueGameId = "enlisted_campaign";
            ItemObject spear = new ItemObject("spear", "Spear", 40, ItemObject.ItemTypeEnum.Polearm);
            ItemObject sword = new ItemObject("sword", "Imperial Sword", 120, ItemObject.ItemTypeEnum.OneHandedWeapon);
            ItemObject shield = new ItemObject("shield", "Round Shield", 50, ItemObject.ItemTypeEnum.Shield);
            ItemObject bow = new ItemObject("bow", "Hunting Bow", 80, ItemObject.ItemTypeEnum.Bow);
            ItemObject arrows = new ItemObject("arrows", "Arrows", 20, ItemObject.ItemTypeEnum.Arrows);
            ItemObject helmet = new ItemObject("helmet", "Spangenhelm", 150, ItemObject.ItemTypeEnum.HeadArmor);
            ItemObject padded = new ItemObject("padded_coat", "Padded Coat", 60, ItemObject.ItemTypeEnum.BodyArmor);
            ItemObject mail = new ItemObject("mail_shirt", "Mail Shirt", 300, ItemObject.ItemTypeEnum.BodyArmor);
            ItemObject boots = new ItemObject("boots", "Leather Boots", 30, ItemObject.ItemTypeEnum.LegArmor);
            ItemObject horse = new ItemObject("horse", "Sumpter Horse", 200, ItemObject.ItemTypeEnum.Horse);

            CharacterObject infantryman = Troop("imperial_infantryman", "Imperial Infantryman", 2, FormationClass.Infantry, sword, spear, shield, helmet, mail, boots);
            CharacterObject archer = Troop("imperial_archer", "Imperial Archer", 2, FormationClass.Ranged, bow, arrows, sword, helmet, padded);
            CharacterObject recruit = Troop("imperial_recruit", "Imperial Recruit", 1, FormationClass.Infantry, spear, padded, boots);
            recruit.UpgradeTargets = new[] { infantryman, archer };
            CharacterObject equite = Troop("imperial_equite", "Imperial Equite", 3, FormationClass.Cavalry, sword, spear, shield, helmet, mail, horse);
            CharacterObject vigla = Troop("imperial_vigla_recruit", "Imperial Vigla Recruit", 2, FormationClass.Cavalry, spear, sword, padded, horse);
            vigla.UpgradeTargets = new[] { equite };
            CharacterObject looter = Troop("looter", "Looter", 1, FormationClass.Infantry);

            CultureObject empire = new CultureObject("empire") { BasicTroop = recruit, EliteBasicTroop = vigla, EncounterBackgroundMesh = "encounter_empire" };
            Kingdom kingdom = new Kingdom("empire_kingdom", "Empire") { Culture = empire };
            Kingdom enemies = new Kingdom("looter_kingdom", "Looters") { Culture = empire };
            kingdom.Enemies.Add(enemies);
            enemies.Enemies.Add(kingdom);

            Clan playerClan = new Clan("player_clan", "Player's Clan") { Tier = 3, Culture = empire };
            Hero.MainHero = Noble("player", "Player", playerClan, 1000);
            Hero.MainHero.SetSkillValue(DefaultSkills.Charm, 60);
            MobileParty playerParty = Party(Hero.MainHero, 5);
            Join(new Hero("companion_1", "Companion") { Clan = playerClan, Culture = empire }, playerParty);
            playerParty.AddElementToMemberRoster(recruit, 4);
            playerParty.Party.ItemRoster.AddToCounts(spear, 1);

            Hero lord1 = Noble("lord_1", "Lord One", new Clan("clan_1", "Clan One") { Tier = 5, Kingdom = kingdom, Culture = empire }, 5000);
            lord1.SetSkillValue(DefaultSkills.Leadership, 50);
            lord1.SetPersonalRelation(Hero.MainHero, 10);
            MobileParty lord1Party = Party(lord1, 4);
            lord1Party.AddElementToMemberRoster(recruit, 20);
            lord1Party.AddElementToMemberRoster(infantryman, 10);
            lord1Party.AddElementToMemberRoster(archer, 5);
            lord1Party.Party.ItemRoster.AddToCounts(sword, 2);
            lord1Party.Party.ItemRoster.AddToCounts(helmet, 1);

            Hero lord2 = Noble("lord_2", "Lord Two", new Clan("clan_2", "Clan Two") { Tier = 4, Kingdom = kingdom, Culture = empire }, 3000);
            MobileParty lord2Party = Party(lord2, 4);
            lord2Party.AddElementToMemberRoster(recruit, 15);
            Army army = new Army { LeaderParty = lord1Party };
            foreach (MobileParty party in new[] { lord1Party, lord2Party })
            {
                army.Parties.Add(party);
                party.Army = army;
            }

            new MobileParty("looter_party", "Looters").AddElementToMemberRoster(looter, 60);
        }

        /// <summary>
        /// A troop whose wage and upgrade cost grow with its tier; its items fill the weapon slots from 0 and the armour slots from 5
        /// </summary>
        private static CharacterObject Troop(string id, string name, int tier, FormationClass formation, params ItemObject[] items)
        {
            // The wage and upgrade cost are fixed here at tier × 2 and tier × 30, while the game
            // computes both through its campaign models.
            CharacterObject troop = new CharacterObject(id, name) { Tier = tier, TroopWage = tier * 2, UpgradeXpCost = tier * 30, DefaultFormationClass = formation };
            Equipment equipment = new Equipment();
            int weaponSlot = 0;
            int armourSlot = 5;
            foreach (ItemObject item in items)
            {
                // Armour slots are handed out in the order the items come, from 5 upward, whereas
                // the game gives each kind a fixed index (head 5, body 6, legs 7).
                equipment[item.ItemType < ItemObject.ItemTypeEnum.HeadArmor ? weaponSlot++ : armourSlot++] = new EquipmentElement(item);
            }
            troop.BattleEquipments.Add(equipment);
            return troop;
        }

        private static Hero Noble(string id, string name, Clan clan, int gold) => new Hero(id, name) { Clan = clan, Culture = clan.Culture, Gold = gold, IsNoble = true };

        private static MobileParty Party(Hero leader, float speed)
        {
            MobileParty party = new MobileParty(leader.StringId + "_party", leader.Name + "'s Party") { LeaderHero = leader, LastCachedSpeed = speed };
            Join(leader, party);
            return party;
        }

        private static void Join(Hero hero, MobileParty party)
        {
            hero.PartyBelongedTo = party;
            party.AddElementToMemberRoster(hero.CharacterObject, 1);
        }
    }
}
