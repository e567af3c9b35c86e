// Stand-in for the game's TaleWorlds.CampaignSystem assembly, not TaleWorlds' code: the campaign, its time,
// events, behaviours, conversations and menus, only as far as EnlistedPlayer and the start program use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay.GameOverlays;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// A new campaign starts from an empty world: no objects, listeners, text variables, inquiry, encounter or mission
    /// </summary>
    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }
        /// <summary>
        /// Hours since the campaign started
        /// </summary>
        public static float CurrentTime { get; set; }
        public string UniqueGameId { get; set; }
        public KingdomManager KingdomManager { get; } = new KingdomManager();
        public ConversationManager ConversationManager { get; } = new ConversationManager();
        public Dictionary<string, GameMenu> GameMenus { get; } = new Dictionary<string, GameMenu>();
        public MenuContext CurrentMenuContext { get; set; }

        public Campaign()
        {
            Current = this;
            CurrentTime = 0;
            MBObjectManager.Instance = new MBObjectManager();
            foreach (FieldInfo field in typeof(CampaignEvents).GetFields())
            {
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
            MBTextManager.Variables.Clear();
            InformationManager.OpenInquiry = null;
            Hero.OneToOneConversationHero = null;
            PlayerEncounter.Current = null;
            Mission.Current = null;
        }
    }

    public class KingdomManager
    {
        public float PlayerMercenaryServiceNextRenewDay { get; set; }
    }

    public struct CampaignTime
    {
        private readonly float _hours;

        private CampaignTime(float hours)
        {
            _hours = hours;
        }

        public static CampaignTime Now => new CampaignTime(Campaign.CurrentTime);
        public float ToDays => _hours / 24;
        public float ElapsedDaysUntilNow => (Campaign.CurrentTime - _hours) / 24;

        public static CampaignTime Days(float days) => new CampaignTime(days * 24);
        public static CampaignTime DaysFromNow(float days) => new CampaignTime(Campaign.CurrentTime + days * 24);
        public override string ToString() => $"Day {(int)ToDays + 1}, {(int)_hours % 24:00}:00";
    }

    /// <summary>
    /// A campaign event: its listeners run in the order they were added
    /// </summary>
    public class MbEvent<TDelegate> where TDelegate : Delegate
    {
        private readonly List<TDelegate> _listeners = new List<TDelegate>();

        /// <summary>
        /// The owner is ignored in this stub, so listeners cannot be removed by owner; the game's
        /// MbEvent keeps the owner so that one owner's listeners can be cleared together.
        /// </summary>
        public void AddNonSerializedListener(object owner, TDelegate action) => _listeners.Add(action);

        public void Invoke(params object[] args)
        {
            foreach (TDelegate listener in _listeners)
            {
                listener.DynamicInvoke(args);
            }
        }
    }

    public static class CampaignEvents
    {
        public static MbEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent;
        public static MbEvent<Action> OnBeforeSaveEvent;
        public static MbEvent<Action<MobileParty>> HourlyTickPartyEvent;
        public static MbEvent<Action> DailyTickEvent;
        public static MbEvent<Action<PartyBase, Hero>> HeroPrisonerTaken;
        public static MbEvent<Action<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool>> HeroKilledEvent;
        public static MbEvent<Action<PartyBase, PartyBase, object, bool>> BattleStarted;
        public static MbEvent<Action<MapEvent>> MapEventEnded;
        public static MbEvent<Action<PartyBase>> OnPartySizeChangedEvent;
        public static MbEvent<Action<MenuCallbackArgs>> GameMenuOpened;
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    /// <summary>
    /// Takes the behaviours of the submodules, and their conversation lines and menus for the campaign
    /// </summary>
    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => CampaignBehaviors.Add(campaignBehavior);

        /// <summary>
        /// The id, priority and the clickable and persuasion delegates are ignored here, so lines
        /// of one token are tried in the order added, whereas the game orders them by priority.
        /// </summary>
        public void AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, object clickableConditionDelegate = null, object persuasionOptionDelegate = null)
            => AddLine(true, inputToken, outputToken, text, conditionDelegate, consequenceDelegate);

        public void AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, object clickableConditionDelegate = null)
            => AddLine(false, inputToken, outputToken, text, conditionDelegate, consequenceDelegate);

        private void AddLine(bool isPlayer, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence)
            => Campaign.Current.ConversationManager.Sentences.Add(new ConversationSentence { IsPlayer = isPlayer, InputToken = inputToken, OutputToken = outputToken, Text = text, Condition = condition, Consequence = consequence });

        /// <summary>
        /// Only the text, init and tick are kept in this stub; the condition, consequence, menu
        /// type and overlay are dropped, unlike the game, which keeps them with the menu.
        /// </summary>
        public void AddWaitGameMenu(string idString, string text, Action<MenuCallbackArgs> initDelegate, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, Action<MenuCallbackArgs, CampaignTime> tick, GameMenu.MenuAndOptionType type, MenuOverlayType overlay)
            => Campaign.Current.GameMenus[idString] = new GameMenu { StringId = idString, Text = new TextObject(text), Init = initDelegate, Tick = tick };

        /// <summary>
        /// The option id, isLeave and index are ignored here, so options are always appended,
        /// unlike the game, which stores the option's id and leave flag with it.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, bool isLeave = false, int index = -1)
            => Campaign.Current.GameMenus[menuId].Options.Add(new GameMenuOption { Text = new TextObject(optionText), Condition = condition, Consequence = consequence });
    }

    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();
        public delegate void OnConsequenceDelegate();

        public bool IsPlayer { get; set; }
        public string InputToken { get; set; }
        public string OutputToken { get; set; }
        public string Text { get; set; }
        public OnConditionDelegate Condition { get; set; }
        public OnConsequenceDelegate Consequence { get; set; }
        public bool Holds => Condition == null || Condition();
    }

    /// <summary>
    /// A talk with a hero: the player picks among the lines of the current token whose condition holds,
    /// the hero answers with the first line that holds; an open inquiry holds the talk until it is answered
    /// </summary>
    public class ConversationManager
    {
        public List<ConversationSentence> Sentences { get; } = new List<ConversationSentence>();
        /// <summary>
        /// Where the talk stands, null when there is none
        /// </summary>
        public string Token { get; private set; }
        public List<ConversationSentence> PlayerOptions => Sentences.Where(s => s.IsPlayer && s.InputToken == Token && s.Holds).ToList();

        public void StartConversation(Hero hero)
        {
            Hero.OneToOneConversationHero = hero;
            Console.WriteLine($"You talk to {hero.Name}.");
            Continue("hero_main_options");
        }

        public void Choose(ConversationSentence line)
        {
            Console.WriteLine("You: " + line.Text);
            line.Consequence?.Invoke();
            Continue(line.OutputToken);
        }

        /// <summary>
        /// Follows the hero's lines from the token until the player must choose, an inquiry is open, or the talk ends
        /// </summary>
        public void Continue(string token)
        {
            Token = token;
            while (Token != null && InformationManager.OpenInquiry == null)
            {
                ConversationSentence line = Sentences.FirstOrDefault(s => !s.IsPlayer && s.InputToken == Token && s.Holds);
                if (line != null)
                {
                    Console.WriteLine($"{Hero.OneToOneConversationHero.Name}: {line.Text}");
                    Token = line.OutputToken;
                    line.Consequence?.Invoke();
                }
                else if (Token == "close_window" || PlayerOptions.Count == 0)
                {
                    Console.WriteLine("(the talk ends)");
                    Token = null;
                    Hero.OneToOneConversationHero = null;
                }
                else
                {
                    return;
                }
            }
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeKingdomAction
    {
        /// <summary>
        /// Only sets the clan's kingdom; awardMultiplier and showNotification are ignored, whereas
        /// the game also makes the clan a mercenary of that kingdom with pay set by the multiplier.
        /// </summary>
        public static void ApplyByJoinFactionAsMercenary(Clan clan, Kingdom newKingdom, int awardMultiplier = 50, bool showNotification = true)
        {
            clan.Kingdom = newKingdom;
        }

        /// <summary>
        /// Only clears the clan's kingdom; the game also ends the mercenary service and can show a
        /// notification, which this stub ignores.
        /// </summary>
        public static void ApplyByLeaveKingdomAsMercenaryForNoPayment(Clan clan, Kingdom oldKingdom, bool showNotification = true)
        {
            clan.Kingdom = null;
        }
    }

    public static class KillCharacterAction
    {
        public enum KillCharacterActionDetail
        {
            DiedInBattle
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    /// <summary>
    /// A menu and its options; opening one runs its init and fires GameMenuOpened
    /// </summary>
    public class GameMenu
    {
        public enum MenuAndOptionType
        {
            WaitMenuHideProgressAndHoursOption
        }

        public string StringId { get; set; }
        public TextObject Text { get; set; }
        public Action<MenuCallbackArgs> Init { get; set; }
        public Action<MenuCallbackArgs, CampaignTime> Tick { get; set; }
        public List<GameMenuOption> Options { get; } = new List<GameMenuOption>();

        public static void ActivateGameMenu(string menuId) => Open(menuId);
        public static void SwitchToMenu(string menuId) => Open(menuId);
        public static void ExitToLast() => Campaign.Current.CurrentMenuContext = null;

        /// <summary>
        /// Empty in this stub; in the game it turns the menu into a wait menu and starts its
        /// waiting progress.
        /// </summary>
        public void SetMenuAsWaitMenuAndInitiateWaiting()
        {
        }

        private static void Open(string menuId)
        {
            MenuContext context = new MenuContext { GameMenu = Campaign.Current.GameMenus[menuId] };
            Campaign.Current.CurrentMenuContext = context;
            MenuCallbackArgs args = new MenuCallbackArgs(context);
            context.GameMenu.Init(args);
            CampaignEvents.GameMenuOpened.Invoke(args);
        }
    }

    public class GameMenuOption
    {
        public enum LeaveType
        {
            Trade,
            LeaveTroopsAndFlee
        }

        public TextObject Text { get; set; }
        public Func<MenuCallbackArgs, bool> Condition { get; set; }
        public Action<MenuCallbackArgs> Consequence { get; set; }
    }

    public class MenuCallbackArgs
    {
        public MenuContext MenuContext { get; }
        public GameMenuOption.LeaveType optionLeaveType;

        public MenuCallbackArgs(MenuContext menuContext)
        {
            MenuContext = menuContext;
        }
    }

    public class MenuContext
    {
        public GameMenu GameMenu { get; set; }

        /// <summary>
        /// Does nothing here; in the game it sets the menu's background image.
        /// </summary>
        public void SetBackgroundMeshName(string name)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem.Overlay.GameOverlays
{
    public enum MenuOverlayType
    {
        None
    }
}
