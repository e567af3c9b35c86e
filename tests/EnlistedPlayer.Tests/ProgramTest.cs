/*
 * Gives each test a fresh run of the start program. The constructor redirects the console into a
 * buffer, clears the static service record and rebuilds the world, and Run returns only the text
 * printed since it was called. Parallel runs are switched off because the console, the record and
 * the campaign are all static.
 */
using System;
using System.IO;
using System.Linq;
using Bannerlord;
using TaleWorlds.CampaignSystem;
using TaleWorlds.ObjectSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnlistedPlayer.Tests
{
    /// <summary>
    /// Each test starts the program on a fresh world, with no service record, keeps what the commands print
    /// and leaves no record file behind
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected const string JoinLine = "I want to join your army as a unit";
        protected static readonly string RecordPath = Path.Combine(AppContext.BaseDirectory, "CampaignSave", "enlisted_campaign_enlisted_record.xml");
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        protected ProgramTest()
        {
            Console.SetOut(_output);
            // The record is static and would otherwise carry over from the previous test, so it is
            // cleared before Start.
            EnlistedBehaviour._troopRecord = null;
            Program.Start();
        }

        /// <summary>
        /// Runs the commands as typed and returns what they printed
        /// </summary>
        protected string Run(params string[] commands)
        {
            // The buffer's current length marks where this call's output begins.
            int start = _output.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                Program.Execute(command);
            }
            return _output.ToString().Substring(start);
        }

        /// <summary>
        /// Talks to lord_1, takes the first player line twice, then selects troop number unit (1 is
        /// the recruit).
        /// </summary>
        protected string Enlist(int unit = 1) => Run("talk lord_1", "say 1", "say 1", "select " + unit);

        protected static T Get<T>(string id) where T : MBObjectBase => MBObjectManager.Instance.GetObject<T>(id);

        protected static int Count(string partyId, Func<CharacterObject, bool> troop) => Get<MobileParty>(partyId).Party.MemberRoster.Where(e => troop(e.Character)).Sum(e => e.Number);

        protected static void AssertServiceEnded()
        {
            Assert.Null(EnlistedBehaviour._troopRecord);
            Assert.Null(Clan.PlayerClan.Kingdom);
            Assert.Null(MobileParty.MainParty.TargetParty);
            Assert.Null(Campaign.Current.CurrentMenuContext);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            // Removes any record a save wrote, so the next test's Start finds none.
            File.Delete(RecordPath);
        }
    }
}
