// Stand-in for the game, not TaleWorlds' code: it loads the module named in SubModule.xml, starts a small campaign,
// takes the player's commands, one a line, and prints what the game would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Bannerlord
{
    public class Program
    {
        private const string Usage = "Commands: talk HERO, say N, select N..., cancel, menu, option N, wait DAYS, buy N, sell N, done, battle PARTY KILLS, recruit N, capture HERO, kill HERO, save, status";
        private static List<MBSubModuleBase> _subModules;
        private static MenuContext _shownMenu;

        public static void Main()
        {
            Start();
            Console.WriteLine(Usage);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                Execute(line);
            }
        }

        /// <summary>
        /// Loads the submodules that SubModule.xml names, builds the world and starts the campaign with them
        /// </summary>
        public static void Start()
        {
            _subModules = new List<MBSubModuleBase>();
            foreach (XElement subModule in XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
                MBSubModuleBase module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value));
                module.OnSubModuleLoad();
                _subModules.Add(module);
            }
            Campaign campaign = new Campaign();
            Game game = new Game(campaign);
            game.GameStateManager.PushState(new MapState());
            World.Build();
            CampaignGameStarter starter = new CampaignGameStarter();
            foreach (MBSubModuleBase module in _subModules)
            {
                module.OnGameStart(game, starter);
            }
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
            {
                behavior.RegisterEvents();
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            _shownMenu = null;
        }

        public static void Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            ConversationManager talk = Campaign.Current.ConversationManager;
            MenuContext menu = Campaign.Current.CurrentMenuContext;
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "talk":
                        talk.StartConversation(Find<Hero>(words));
                        break;
                    case "say":
                        talk.Choose(Pick(talk.PlayerOptions, words, 1));
                        break;
                    case "select":
                    case "cancel":
                        MultiSelectionInquiryData inquiry = InformationManager.OpenInquiry ?? throw new UsageException();
                        List<InquiryElement> chosen = words.Skip(1).Select((word, i) => Pick(inquiry.InquiryElements, words, i + 1)).Distinct().ToList();
                        if (words[0] == "select" && (chosen.Count == 0 || chosen.Count > inquiry.MaxSelectableOptionCount))
                        {
                            throw new UsageException();
                        }
                        InformationManager.OpenInquiry = null;
                        (words[0] == "select" ? inquiry.AffirmativeAction : inquiry.NegativeAction)(chosen);
                        if (talk.Token != null)
                        {
                            talk.Continue(talk.Token);
                        }
                        break;
                    case "menu":
                        ShowMenu();
                        break;
                    case "option":
                        Pick(MenuOptions(menu ?? throw new UsageException()), words, 1).Consequence(new MenuCallbackArgs(menu));
                        break;
                    case "wait":
                        Wait(Number(words, 1));
                        break;
                    case "buy":
                    case "sell":
                        InventoryLogic logic = Inventory();
                        bool isBuying = words[0] == "buy";
                        logic.TransferOne(Pick((isBuying ? logic.LeftRoster : logic.RightParty.Party.ItemRoster).ToList(), words, 1).Key, isBuying);
                        break;
                    case "done":
                        Inventory().DoneLogic();
                        break;
                    case "battle":
                        Battle(Find<MobileParty>(words), Number(words, 2));
                        break;
                    case "recruit":
                        // Adds the culture's basic troop straight to the roster with no gold paid,
                        // whereas recruiting in the game costs gold.
                        MobileParty.MainParty.AddElementToMemberRoster(Hero.MainHero.Culture.BasicTroop, Number(words, 1));
                        CampaignEvents.OnPartySizeChangedEvent.Invoke(PartyBase.MainParty);
                        break;
                    case "capture":
                        // Only raises HeroPrisonerTaken with the looters as captor; the hero is
                        // not moved into a prison roster, as the game's capture action would do.
                        CampaignEvents.HeroPrisonerTaken.Invoke(Looters().Party, Find<Hero>(words));
                        break;
                    case "kill":
                        // Only raises HeroKilledEvent with no killer, and the hero's state is left
                        // unchanged, unlike the game's kill action, which marks the hero dead.
                        CampaignEvents.HeroKilledEvent.Invoke(Find<Hero>(words), null, KillCharacterAction.KillCharacterActionDetail.DiedInBattle, true);
                        break;
                    case "save":
                        // Only raises OnBeforeSaveEvent and prints a line, while the game also
                        // writes the campaign to a save file.
                        CampaignEvents.OnBeforeSaveEvent.Invoke();
                        Console.WriteLine("Saved.");
                        break;
                    case "status":
                        Status();
                        break;
                    default:
                        throw new UsageException();
                }
            }
            catch (UsageException)
            {
                Console.WriteLine(Usage);
            }
            Show();
        }

        /// <summary>
        /// Shows what waits for the player: the open inquiry, the talk's choices, the quartermaster's screen, or a newly opened menu
        /// </summary>
        private static void Show()
        {
            MultiSelectionInquiryData inquiry = InformationManager.OpenInquiry;
            ConversationManager talk = Campaign.Current.ConversationManager;
            if (inquiry != null)
            {
                Console.WriteLine($"{inquiry.DescriptionText} (select up to {inquiry.MaxSelectableOptionCount}, or cancel)".Trim());
                List(inquiry.InquiryElements.Select(e => e.Title));
            }
            else if (talk.Token != null)
            {
                List(talk.PlayerOptions.Select(s => s.Text));
            }
            else if (Game.Current.GameStateManager.ActiveState is InventoryState state)
            {
                InventoryLogic logic = state.InventoryLogic;
                Console.WriteLine($"Quartermaster of {logic.InventoryListener.GetTraderName()} (gold {logic.InventoryListener.GetGold()}):");
                List(logic.LeftRoster.Select(e => $"{e.Key.Name} x{e.Value}, {logic.GetItemPrice(e.Key, false)} gold"));
                Console.WriteLine($"Yours (gold {Hero.MainHero.Gold}):");
                List(logic.RightParty.Party.ItemRoster.Select(e => $"{e.Key.Name} x{e.Value}, {logic.GetItemPrice(e.Key, true)} gold"));
            }
            else if (Campaign.Current.CurrentMenuContext != _shownMenu)
            {
                ShowMenu();
            }
        }

        private static void ShowMenu()
        {
            _shownMenu = Campaign.Current.CurrentMenuContext;
            Console.WriteLine(_shownMenu == null ? "No menu is open." : _shownMenu.GameMenu.Text.ToString());
            List(_shownMenu == null ? new string[0] : MenuOptions(_shownMenu).Select(o => o.Text.ToString()));
        }

        private static List<GameMenuOption> MenuOptions(MenuContext menu) => menu.GameMenu.Options.Where(o => o.Condition(new MenuCallbackArgs(menu))).ToList();

        private static void List(IEnumerable<string> lines)
        {
            int number = 0;
            foreach (string line in lines)
            {
                Console.WriteLine($"  {++number}. {line}");
            }
        }

        /// <summary>
        /// Each hour every party's tick, each day the daily tick, then the open menu's tick
        /// </summary>
        private static void Wait(int days)
        {
            for (int hour = 0; hour < days * 24; hour++)
            {
                Campaign.CurrentTime++;
                foreach (MobileParty party in MobileParty.All.ToList())
                {
                    CampaignEvents.HourlyTickPartyEvent.Invoke(party);
                }
                if (Campaign.CurrentTime % 24 == 0)
                {
                    CampaignEvents.DailyTickEvent.Invoke();
                }
                MenuContext menu = Campaign.Current.CurrentMenuContext;
                menu?.GameMenu.Tick?.Invoke(new MenuCallbackArgs(menu), CampaignTime.Days(1f / 24));
            }
            Console.WriteLine($"Now {CampaignTime.Now}.");
        }

        /// <summary>
        /// The looters attack the party; if the player's party joins, the player kills that many of them and the rest fall to the party's leader
        /// </summary>
        private static void Battle(MobileParty defender, int kills)
        {
            MobileParty attacker = Looters();
            MapEvent battle = new MapEvent(attacker.Party, defender.Party);
            Console.WriteLine($"{attacker.Name} attack {defender.Name}.");
            CampaignEvents.BattleStarted.Invoke(attacker.Party, defender.Party, null, true);
            if (PartyBase.MainParty.MapEventSide != null)
            {
                Mission mission = new Mission();
                foreach (MBSubModuleBase module in _subModules)
                {
                    module.OnMissionBehaviourInitialize(mission);
                }
                Agent player = new Agent { Character = CharacterObject.PlayerCharacter };
                Agent comrade = new Agent { Character = defender.LeaderHero?.CharacterObject };
                foreach (TroopRosterElement enemy in attacker.Party.MemberRoster)
                {
                    for (int i = 0; i < enemy.Number; i++)
                    {
                        // Agents die at once with no fighting, and the kill count typed in the
                        // command, not combat, decides the credit. For example, 3 kills against 60
                        // looters gives the player 3 and the leader's agent 57.
                        mission.KillAgent(new Agent { Character = enemy.Character }, kills-- > 0 ? player : comrade);
                    }
                }
                mission.EndMission();
                PlayerEncounter.Finish();
            }
            else
            {
                Console.WriteLine("Your party takes no part in it.");
            }
            CampaignEvents.MapEventEnded.Invoke(battle);
            battle.FinalizeEvent();
        }

        private static void Status()
        {
            Console.WriteLine($"Gold {Hero.MainHero.Gold}, kingdom {Clan.PlayerClan.Kingdom?.Name.ToString() ?? "none"}, escorting {MobileParty.MainParty.TargetParty?.Name.ToString() ?? "nobody"}");
            Console.WriteLine("Party: " + string.Join(", ", MobileParty.MainParty.Party.MemberRoster.Select(e => $"{e.Character.Name} x{e.Number}")));
            Console.WriteLine("Items: " + string.Join(", ", PartyBase.MainParty.ItemRoster.Select(e => $"{e.Key.Name} x{e.Value}")));
            Console.WriteLine("Relations: " + string.Join(", ", MBObjectManager.Instance.Objects.OfType<Hero>().Where(h => h.IsNoble && h != Hero.MainHero).Select(h => $"{h.StringId} {h.GetRelationWithPlayer()}")));
        }

        private static MobileParty Looters() => MBObjectManager.Instance.GetObject<MobileParty>("looter_party");
        private static InventoryLogic Inventory() => (Game.Current.GameStateManager.ActiveState as InventoryState)?.InventoryLogic ?? throw new UsageException();
        private static T Find<T>(string[] words) where T : MBObjectBase => (words.Length > 1 ? MBObjectManager.Instance.GetObject<T>(words[1]) : null) ?? throw new UsageException();
        private static int Number(string[] words, int index) => words.Length > index && int.TryParse(words[index], out int number) && number >= 0 ? number : throw new UsageException();

        private static T Pick<T>(List<T> choices, string[] words, int index)
        {
            int number = Number(words, index);
            return number >= 1 && number <= choices.Count ? choices[number - 1] : throw new UsageException();
        }

        private class UsageException : Exception
        {
        }
    }
}
