/*
 * Checks what the battle, capture, kill and save commands do to a service begun with ProgramTest's
 * Enlist, reading both the printed results and the game objects they change. Each test starts on
 * the fresh world the base constructor builds, so lord_1's relation is 10 and no record exists
 * until Enlist makes one.
 */
using System.IO;
using Bannerlord;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace EnlistedPlayer.Tests
{
    public class BattleTests : ProgramTest
    {
        [Fact]
        public void PlayerFightsTheBattlesOfLordOnesArmyAndReturnsToTheMenu()
        {
            Enlist();
            foreach (string party in new[] { "lord_1_party", "lord_2_party" })
            {
                // With 0 kills, Program.Battle credits every looter to the leader's agent, so the
                // player's share is zero for both parties of lord_1's army, and the enlisted menu
                // must be open again after each battle.
                Assert.Contains("Player killed 0 enemy and earn 0 exp", Run("battle " + party + " 0"));
                Assert.Equal("enlisted_player_menu", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
            }
        }

        [Fact]
        public void NotEnlistedThePlayerTakesNoPartInLordOnesBattle()
        {
            // Without a service the main party has no side in the map event, so Battle never
            // builds a Mission and only prints this line.
            Assert.Contains("Your party takes no part in it.", Run("battle lord_1_party 3"));
            Assert.Null(Mission.Current);
        }

        [Fact]
        public void KillsByThePlayerAddTierTimesTenExpAndCount()
        {
            Enlist();
            string results = Run("battle lord_1_party 3");
            // The recruit is tier 1, so 3 kills at tier × 10 give 30 exp, and 30 is also the
            // recruit's next-tier cost (tier 1 × 30 in World.Troop).
            Assert.Contains("Player killed 3 enemy and earn 30 exp", results);
            Assert.Contains("Exp: 30\nDaily Exp: 6\nExp Needed For Next Tier: 30\nKills: 3", results);
        }

        [Fact]
        public void KillsRaiseRelationWithLordOneByThresholds()
        {
            Enlist();
            Hero lord = Get<Hero>("lord_1");
            // Each pair is the kills in one battle and the relation gain they must bring: 1 kill
            // gives 0, 2–5 give 1, 6–10 give 5, 11–30 give 10, 31–50 give 15 and 51 gives 20. The
            // pairs sit on both sides of each threshold and stay within the 60 looters.
            foreach ((int kills, int bonus) in new[] { (1, 0), (2, 1), (5, 1), (6, 5), (10, 5), (11, 10), (30, 10), (31, 15), (50, 15), (51, 20) })
            {
                float before = lord.GetRelationWithPlayer();
                Run($"battle lord_1_party {kills}");
                Assert.Equal(before + bonus, lord.GetRelationWithPlayer());
            }
        }

        [Fact]
        public void CaptureOrDeathOfLordOneOrThePlayerEndsTheService()
        {
            foreach (string command in new[] { "capture lord_1", "kill lord_1", "capture player", "kill player" })
            {
                Enlist();
                // Capturing lord_2 and killing the companion must leave the record in place, so
                // only the command that follows ends the service.
                Run("capture lord_2", "kill companion_1");
                Assert.NotNull(EnlistedBehaviour._troopRecord);
                Run(command);
                AssertServiceEnded();
            }
        }

        [Fact]
        public void SaveKeepsTheRecordForTheNextStartAndDeletesItOnceTheServiceEnds()
        {
            Enlist();
            Run("battle lord_1_party 2", "save");
            Assert.Contains("<killCount>2</killCount>", File.ReadAllText(RecordPath));
            EnlistedBehaviour._troopRecord = null;
            // With the static record cleared, the restarted world can only get the Exp 20 (2 kills
            // × 10) and Kills 2 shown below from the saved file.
            Program.Start();
            Assert.Contains("Current Unit Type: Imperial Recruit\nDaily Wage: 2\nExp: 20\nDaily Exp: 6\nExp Needed For Next Tier: 30\nKills: 2", Run("battle lord_1_party 0"));
            // Option 3 is Leave; the save that follows must delete the file because the service is
            // over.
            Run("option 3", "save");
            Assert.False(File.Exists(RecordPath));
        }
    }
}
