/*
 * Mod entry point. On load it reads an optional config.json beside the assembly into the static
 * Config. It then attaches EnlistedBattleLogic to every mission and registers EnlistedBehaviour
 * only when the game is a campaign.
 */
using EnlistedPlayer.Config;
using System;
using System.IO;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Newtonsoft.Json;

namespace EnlistedPlayer
{
    class SubModule : MBSubModuleBase
    {
        /// <summary>
        /// The path is built from the folder of the running assembly, not the working directory.
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.json");
        public static Config.Config Config { get; private set; }

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            LoadConfig();
        }

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            // A new logic instance per mission also zeroes the battle counters through its
            // constructor.
            mission.AddMissionBehaviour(new EnlistedBattleLogic());
        }
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            InformationManager.DisplayMessage(new InformationMessage("EnlistedPlayer OnGameStart"));
            if (game.GameType is Campaign)
            {
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new EnlistedBehaviour());
            }
        }

        private static void LoadConfig()
        {
            // With no file, Config stays null.
            if (!File.Exists(ConfigFilePath))
                return;

            try
            {
                Config = JsonConvert.DeserializeObject<Config.Config>(File.ReadAllText(ConfigFilePath));
            }
            catch
            {
                // Any read or parse failure is replaced by this generic exception, and the
                // original error is not kept.
                throw new Exception("Config Encounter Errors.");
            }
        }
    }
}
