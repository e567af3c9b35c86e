// Stand-in for the game's TaleWorlds.Core, Localization and ObjectSystem assemblies, not TaleWorlds' code:
// only the types and members that EnlistedPlayer and the start program use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public abstract class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public static Game Current { get; private set; }
        public GameType GameType { get; }
        public GameStateManager GameStateManager { get; } = new GameStateManager();

        public Game(GameType gameType)
        {
            Current = this;
            GameType = gameType;
        }
    }

    public abstract class GameState
    {
    }

    /// <summary>
    /// The game's screens, the last pushed one active
    /// </summary>
    public class GameStateManager
    {
        private readonly Stack<GameState> _states = new Stack<GameState>();
        public GameState ActiveState => _states.Count > 0 ? _states.Peek() : null;

        public T CreateState<T>() where T : GameState, new() => new T();
        /// <summary>
        /// Only pushes in this stub; the game's manager also activates the pushed state and
        /// deactivates the one below it.
        /// </summary>
        public void PushState(GameState gameState, int level = 0) => _states.Push(gameState);
        public void PopState(int level = 0) => _states.Pop();
    }

    /// <summary>
    /// Messages go to the console; the open inquiry waits for the player's answer, which clears it before its action runs
    /// </summary>
    public static class InformationManager
    {
        public static MultiSelectionInquiryData OpenInquiry { get; set; }

        /// <summary>
        /// Prints to the console; the game shows the message in its on-screen message log.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
        /// <summary>
        /// Only records the inquiry and ignores pauseGameActiveState; the game shows the inquiry on
        /// screen.
        /// </summary>
        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState = false) => OpenInquiry = data;
        /// <summary>
        /// Empty here, so OpenInquiry stays set; in the game it closes the shown inquiry.
        /// </summary>
        public static void HideInquiry()
        {
        }
    }

    public class InformationMessage
    {
        public string Information { get; }

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public class MultiSelectionInquiryData
    {
        public string DescriptionText { get; }
        public List<InquiryElement> InquiryElements { get; }
        public int MaxSelectableOptionCount { get; }
        public Action<List<InquiryElement>> AffirmativeAction { get; }
        public Action<List<InquiryElement>> NegativeAction { get; }

        public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown, int maxSelectableOptionCount, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction, Action<List<InquiryElement>> negativeAction, string soundEventPath = "")
        {
            DescriptionText = descriptionText;
            InquiryElements = inquiryElements;
            MaxSelectableOptionCount = maxSelectableOptionCount;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
        }
    }

    public class InquiryElement
    {
        public object Identifier { get; }
        public string Title { get; }

        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier)
        {
            Identifier = identifier;
            Title = title;
        }
    }

    /// <summary>
    /// A picture of a character or an item; nothing is drawn here
    /// </summary>
    public class ImageIdentifier
    {
        public ImageIdentifier(CharacterCode characterCode)
        {
        }

        public ImageIdentifier(ItemObject itemObject)
        {
        }
    }

    public class CharacterCode
    {
        /// <summary>
        /// Returns an empty code whatever the character, unlike the game, which encodes the
        /// character's appearance.
        /// </summary>
        public static CharacterCode CreateFrom(BasicCharacterObject character) => new CharacterCode();
    }

    public class BasicCharacterObject : MBObjectBase
    {
        public TextObject Name { get; }
        public bool IsHero { get; set; }

        public BasicCharacterObject(string stringId, string name) : base(stringId)
        {
            Name = new TextObject(name);
        }
    }

    public class ItemObject : MBObjectBase
    {
        public enum ItemTypeEnum
        {
            OneHandedWeapon,
            Polearm,
            Bow,
            Arrows,
            Shield,
            HeadArmor,
            BodyArmor,
            LegArmor,
            Horse
        }

        public TextObject Name { get; }
        public int Value { get; }
        public ItemTypeEnum ItemType { get; }

        public ItemObject(string stringId, string name, int value, ItemTypeEnum itemType) : base(stringId)
        {
            Name = new TextObject(name);
            Value = value;
            ItemType = itemType;
        }
    }

    /// <summary>
    /// Slots 0-3 hold weapons, 5-11 armour and horse
    /// </summary>
    public class Equipment
    {
        private readonly EquipmentElement[] _slots = new EquipmentElement[12];

        public EquipmentElement this[int index]
        {
            get => _slots[index];
            set => _slots[index] = value;
        }
    }

    public struct EquipmentElement
    {
        public ItemObject Item { get; }

        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }
    }

    public class SkillObject
    {
    }

    public static class DefaultSkills
    {
        public static SkillObject Leadership { get; } = new SkillObject();
        public static SkillObject Charm { get; } = new SkillObject();
    }

    public enum FormationClass
    {
        Infantry,
        Ranged,
        Cavalry
    }

    public enum BattleSideEnum
    {
        Defender,
        Attacker
    }

    public enum AgentState
    {
        Killed
    }

    public struct KillingBlow
    {
    }
}

namespace TaleWorlds.Localization
{
    /// <summary>
    /// Text without its {=id}, with {name} filled from its own variables, then from MBTextManager's
    /// </summary>
    public class TextObject
    {
        private readonly string _value;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public TextObject(string value = "")
        {
            _value = value;
        }

        public void SetTextVariable(string tag, object variable) => _variables[tag] = variable;

        public override string ToString() => Regex.Replace(Regex.Replace(_value, @"^\{=[^}]*\}", ""), @"\{(\w+)\}", match =>
            (_variables.TryGetValue(match.Groups[1].Value, out object variable) || MBTextManager.Variables.TryGetValue(match.Groups[1].Value, out variable)) ? variable.ToString() : match.Value);
    }

    public static class MBTextManager
    {
        internal static readonly Dictionary<string, object> Variables = new Dictionary<string, object>();

        public static void SetTextVariable(string tag, object variable) => Variables[tag] = variable;
    }
}

namespace TaleWorlds.ObjectSystem
{
    /// <summary>
    /// A game object with its id; each one is registered with the object manager as it is made
    /// </summary>
    public class MBObjectBase
    {
        public string StringId { get; }

        public MBObjectBase(string stringId)
        {
            StringId = stringId;
            // Each object registers itself here as it is made; in the game this constructor does
            // not register it, and objects are registered through MBObjectManager calls.
            MBObjectManager.Instance.Objects.Add(this);
        }
    }

    public class MBObjectManager
    {
        public static MBObjectManager Instance { get; internal set; } = new MBObjectManager();
        public List<MBObjectBase> Objects { get; } = new List<MBObjectBase>();

        public T GetObject<T>(string objectName) where T : MBObjectBase => Objects.OfType<T>().FirstOrDefault(o => o.StringId == objectName);
    }
}
