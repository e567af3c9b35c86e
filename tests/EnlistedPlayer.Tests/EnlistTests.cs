/*
 * Walks through enlisting with lord_1 using the start program's talk, say, select, menu, wait,
 * option, buy, sell, done and recruit commands, then checks the state each leaves behind: the
 * service record, the player clan's kingdom, the escort target, both parties' rosters, gold and
 * the open menu. The expected numbers come from World: the player has 1000 gold, 4 recruits and a
 * companion, while lord_1 has 5000 gold, 20 recruits and relation 10 with the player.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using Xunit;

namespace EnlistedPlayer.Tests
{
    public class EnlistTests : ProgramTest
    {
        [Fact]
        public void EnlistingPutsThePlayerAndTheSoldiersUnderLordOne()
        {
            Assert.Contains("Lord One: Now you will under my command", Enlist());
            Assert.Same(Get<CharacterObject>("imperial_recruit"), EnlistedBehaviour._troopRecord.currentUnit);
            Assert.Same(Get<Kingdom>("empire_kingdom"), Clan.PlayerClan.Kingdom);
            Assert.Same(Get<MobileParty>("lord_1_party"), MobileParty.MainParty.TargetParty);
            // The 4 recruits move from the player to lord_1 (20 + 4 = 24), and only the player and
            // the companion heroes stay in the player's party.
            Assert.Equal(0, Count("player_party", c => !c.IsHero));
            Assert.Equal(2, Count("player_party", c => c.IsHero));
            Assert.Equal(24, Count("lord_1_party", c => c.StringId == "imperial_recruit"));
            Assert.Equal("enlisted_player_menu", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }

        [Fact]
        public void JoinLineNeedsAFriendlyLordAndAClanOutsideAnyKingdomBelowTierFive()
        {
            // lord_2's relation with the player is 0, so the join line is missing; lord_1
            // (relation 10) also withholds it at clan tier 5 and once the clan has a kingdom.
            Assert.DoesNotContain(JoinLine, Run("talk lord_2"));
            Clan.PlayerClan.Tier = 5;
            Assert.DoesNotContain(JoinLine, Run("talk lord_1"));
            Clan.PlayerClan.Tier = 3;
            Clan.PlayerClan.Kingdom = Get<Kingdom>("empire_kingdom");
            Assert.DoesNotContain(JoinLine, Run("talk lord_1"));
        }

        [Fact]
        public void SelectionOffersTheEliteTroopAboveClanTierTwoAndCancellingLeavesThePlayerFree()
        {
            // At clan tier 3 the troop inquiry lists the elite troop second; cancel closes it
            // through its negative action, and the talk then goes on.
            Assert.Contains("2. Imperial Vigla Recruit", Run("talk lord_1", "say 1", "say 1"));
            Assert.Contains("Lord One: ...", Run("cancel"));
            Assert.Null(EnlistedBehaviour._troopRecord);
            Assert.Null(Clan.PlayerClan.Kingdom);
            // A second "say 2" ends the talk without opening any inquiry.
            Assert.Contains("(the talk ends)", Run("talk lord_1", "say 1", "say 2"));
            Assert.Null(InformationManager.OpenInquiry);
            Clan.PlayerClan.Tier = 2;
            Assert.DoesNotContain("Imperial Vigla Recruit", Run("talk lord_1", "say 1", "say 1"));
        }

        [Fact]
        public void MenuShowsTheRecordAndOffersPromotionOnceExpReachesTheCost()
        {
            Enlist();
            string menu = Run("menu");
            Assert.Contains("Enlisted In Lord One's Party", menu);
            // For the recruit, the wage is tier 1 × 2 = 2 and the next tier costs 1 × 30 = 30, as
            // World.Troop sets them.
            Assert.Contains("Current Unit Type: Imperial Recruit\nDaily Wage: 2\nExp: 0\nDaily Exp: 6\nExp Needed For Next Tier: 30\nKills: 0", menu);
            Assert.Contains("1. Trade With Quartermaster\n  2. Desertion\n  3. Leave", menu);
            Assert.DoesNotContain("Promotion", menu);
            // Once exp reaches the 30 cost, Promotion becomes the first option and pushes the
            // others down.
            EnlistedBehaviour._troopRecord.exp = 30;
            Assert.Contains("1. Promotion", Run("menu"));
        }

        [Fact]
        public void EachDayPaysTheUnitsWageAndExpByLordOnesLeadership()
        {
            Enlist();
            // Three days at 6 daily exp give 18, and three days at wage 2 add 6 gold.
            Assert.Contains("Exp: 18\n", Run("wait 3", "menu"));
            Assert.Equal(1000 + 3 * 2, Hero.MainHero.Gold);
        }

        [Fact]
        public void EachHourKeepsThePlayerEscortingLordOneAndShowsADuePromotion()
        {
            Enlist();
            // With the target cleared and the menu closed, only the hourly tick in "wait 1" can
            // restore them within that hour.
            MobileParty.MainParty.ResetTargetParty();
            GameMenu.ExitToLast();
            EnlistedBehaviour._troopRecord.exp = 30;
            Run("wait 1");
            Assert.Same(Get<MobileParty>("lord_1_party"), MobileParty.MainParty.TargetParty);
            Assert.Equal(1 + 14, MobileParty.MainParty.IgnoredUntil.ToDays);
            // The expected speed is lord_1's party speed of 4 from World plus 2.
            Assert.Equal(4 + 2, MobileParty.MainParty.LastCachedSpeed);
            Assert.Equal(21 + 720, Campaign.Current.KingdomManager.PlayerMercenaryServiceNextRenewDay);
            Assert.Equal("enlisted_player_menu", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }

        [Fact]
        public void PromotionMakesTheChosenTargetTheUnitAndGivesItsArmourAndChosenWeapons()
        {
            Enlist();
            EnlistedBehaviour._troopRecord.exp = 30;
            // Option 1 is Promotion at 30 exp. It lists the recruit's upgrade targets in World's
            // order, so "select 1" picks the infantryman and then a weapon inquiry opens.
            Assert.Contains("2. Imperial Archer : Ranged", Run("option 1"));
            Assert.Contains("Select Weapons (Max: 4)", Run("select 1"));
            Assert.Same(Get<CharacterObject>("imperial_infantryman"), EnlistedBehaviour._troopRecord.currentUnit);
            Run("select 1 3");
            // The infantryman's weapons are listed as sword, spear and shield, so "select 1 3"
            // takes the sword and shield. The roster keeps World's spear first and adds the armour
            // before the chosen weapons.
            Assert.Equal(new[] { "spear", "helmet", "mail_shirt", "boots", "sword", "shield" }, PartyBase.MainParty.ItemRoster.Select(e => e.Key.StringId));
        }

        [Fact]
        public void QuartermasterTradesAtItemValueWithLordOnesGold()
        {
            Enlist();
            // Option 1 opens the quartermaster, and "buy 1" takes lord_1's first stock item, a
            // sword worth 120, with the gold going to lord_1.
            Run("option 1", "buy 1");
            Assert.Equal(1000 - 120, Hero.MainHero.Gold);
            Assert.Equal(5000 + 120, Get<Hero>("lord_1").Gold);
            // "sell 1" sells the player's first item, World's spear worth 40, which leaves only
            // the sword.
            Run("sell 1");
            Assert.Equal(1000 - 120 + 40, Hero.MainHero.Gold);
            Assert.Equal(5000 + 120 - 40, Get<Hero>("lord_1").Gold);
            Assert.Equal(new[] { "sword" }, PartyBase.MainParty.ItemRoster.Select(e => e.Key.StringId));
            Assert.Contains("Enlisted In Lord One's Party", Run("done"));
            Assert.IsType<MapState>(Game.Current.GameStateManager.ActiveState);
        }

        [Fact]
        public void DesertionTakesSoldiersAlongCostsTwentyRelationAndEndsTheService()
        {
            Enlist();
            // The total of soldiers across both parties must stay the same, so desertion only
            // moves soldiers between them; the relation drops from 10 by 20.
            Hero.MainHero.SetSkillValue(DefaultSkills.Charm, 2000);
            int soldiers = Count("player_party", c => !c.IsHero) + Count("lord_1_party", c => !c.IsHero);
            Assert.Matches(@"Desertion: \d+ of troops join your party", Run("option 2"));
            Assert.Equal(soldiers, Count("player_party", c => !c.IsHero) + Count("lord_1_party", c => !c.IsHero));
            Assert.Equal(10 - 20, Get<Hero>("lord_1").GetRelationWithPlayer());
            AssertServiceEnded();
        }

        [Fact]
        public void LeaveEndsTheServiceAndLordOneOffersToEnlistAgain()
        {
            Enlist();
            Run("option 3");
            AssertServiceEnded();
            Assert.Contains(JoinLine, Run("talk lord_1"));
        }

        [Fact]
        public void RecruitsGoToLordOneOnlyWhileEnlisted()
        {
            Run("recruit 5");
            // Before enlisting, recruits stay with the player (4 + 5). At enlistment those 9 move
            // to lord_1, and the next 5 go there directly: 20 + 9 + 5.
            Assert.Equal(4 + 5, Count("player_party", c => !c.IsHero));
            Enlist();
            Run("recruit 5");
            Assert.Equal(0, Count("player_party", c => !c.IsHero));
            Assert.Equal(2, Count("player_party", c => c.IsHero));
            Assert.Equal(20 + 9 + 5, Count("lord_1_party", c => c.StringId == "imperial_recruit"));
        }
    }
}
