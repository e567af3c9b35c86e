// Stand-in for the game's TaleWorlds.CampaignSystem assembly, not TaleWorlds' code: heroes, factions, troops,
// parties, battles and trade, with the state EnlistedPlayer reads and changes; map visuals, camera and AI do nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Hero : MBObjectBase
    {
        private readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();
        private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();

        public static Hero MainHero { get; set; }
        public static Hero OneToOneConversationHero { get; set; }
        public TextObject Name { get; }
        public CharacterObject CharacterObject { get; }
        public int Gold { get; set; }
        public Clan Clan { get; set; }
        public CultureObject Culture { get; set; }
        public MobileParty PartyBelongedTo { get; set; }
        public bool IsNoble { get; set; }
        public bool IsPartyLeader => PartyBelongedTo?.LeaderHero == this;
        public IFaction MapFaction => Clan?.MapFaction;

        public Hero(string stringId, string name) : base(stringId)
        {
            Name = new TextObject(name);
            CharacterObject = new CharacterObject(stringId, name) { IsHero = true };
        }

        public void ChangeHeroGold(int changeAmount) => Gold += changeAmount;
        public int GetSkillValue(SkillObject skill) => _skills.TryGetValue(skill, out int value) ? value : 0;
        public void SetSkillValue(SkillObject skill, int value) => _skills[skill] = value;
        public float GetRelationWithPlayer() => _relations.TryGetValue(MainHero, out int value) ? value : 0;

        /// <summary>
        /// Sets the relation both ways
        /// </summary>
        public void SetPersonalRelation(Hero otherHero, int value)
        {
            _relations[otherHero] = value;
            otherHero._relations[this] = value;
        }
    }

    public class CharacterObject : BasicCharacterObject
    {
        public static CharacterObject PlayerCharacter => Hero.MainHero.CharacterObject;
        public int Tier { get; set; }
        public bool IsSoldier => !IsHero;
        public int TroopWage { get; set; }
        public int UpgradeXpCost { get; set; }
        public CharacterObject[] UpgradeTargets { get; set; } = new CharacterObject[0];
        public FormationClass DefaultFormationClass { get; set; }
        public List<Equipment> BattleEquipments { get; } = new List<Equipment>();
        public Equipment FirstBattleEquipment => BattleEquipments.FirstOrDefault() ?? new Equipment();

        public CharacterObject(string stringId, string name) : base(stringId, name)
        {
        }
    }

    public class CultureObject : MBObjectBase
    {
        public CharacterObject BasicTroop { get; set; }
        public CharacterObject EliteBasicTroop { get; set; }
        public string EncounterBackgroundMesh { get; set; }

        public CultureObject(string stringId) : base(stringId)
        {
        }
    }

    public interface IFaction
    {
        CultureObject Culture { get; }
        IFaction MapFaction { get; }
        List<IFaction> Enemies { get; }
    }

    public class Kingdom : MBObjectBase, IFaction
    {
        public TextObject Name { get; }
        public CultureObject Culture { get; set; }
        public IFaction MapFaction => this;
        public List<IFaction> Enemies { get; } = new List<IFaction>();

        public Kingdom(string stringId, string name) : base(stringId)
        {
            Name = new TextObject(name);
        }
    }

    /// <summary>
    /// A clan fights for its kingdom, or for itself when it has none
    /// </summary>
    public class Clan : MBObjectBase, IFaction
    {
        public static Clan PlayerClan => Hero.MainHero.Clan;
        public TextObject Name { get; }
        public int Tier { get; set; }
        public Kingdom Kingdom { get; set; }
        public CultureObject Culture { get; set; }
        public IFaction MapFaction => (IFaction)Kingdom ?? this;
        public List<IFaction> Enemies { get; } = new List<IFaction>();

        public Clan(string stringId, string name) : base(stringId)
        {
            Name = new TextObject(name);
        }

        public bool IsAtWarWith(IFaction other) => other != null && MapFaction.Enemies.Contains(other.MapFaction);
    }

    public class MobileParty : MBObjectBase
    {
        private float _lastCalculatedFinalSpeed;

        public static MobileParty MainParty => Hero.MainHero.PartyBelongedTo;
        public static IEnumerable<MobileParty> All => MBObjectManager.Instance.Objects.OfType<MobileParty>();
        public TextObject Name { get; }
        public PartyBase Party { get; }
        public Hero LeaderHero { get; set; }
        public Clan ActualClan => LeaderHero?.Clan;
        public Army Army { get; set; }
        public bool IsJoiningArmy { get; }
        public MobileParty TargetParty { get; private set; }
        public CampaignTime IgnoredUntil { get; private set; }
        public float LastCachedSpeed
        {
            get => _lastCalculatedFinalSpeed;
            set => _lastCalculatedFinalSpeed = value;
        }

        public MobileParty(string stringId, string name) : base(stringId)
        {
            Name = new TextObject(name);
            Party = new PartyBase(this);
        }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false) => Party.AddElementToMemberRoster(element, numberToAdd, insertAtFront);
        public void IgnoreByOtherPartiesTill(CampaignTime time) => IgnoredUntil = time;
        public void SetMoveEscortParty(MobileParty mobileParty) => TargetParty = mobileParty;
        public void ResetTargetParty() => TargetParty = null;

        public void EnableAi()
        {
        }

        public void ResetAiBehaviorObject()
        {
        }

        public void ResetNavigationFace()
        {
        }

        public void SetMoveModeHold()
        {
        }
    }

    public class PartyBase
    {
        public static PartyBase MainParty => MobileParty.MainParty?.Party;
        public MobileParty MobileParty { get; }
        public TroopRoster MemberRoster { get; } = new TroopRoster();
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public MapEventSide MapEventSide { get; set; }
        public PartyVisual Visuals { get; } = new PartyVisual();

        public PartyBase(MobileParty mobileParty)
        {
            MobileParty = mobileParty;
        }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false) => MemberRoster.AddToCounts(element, numberToAdd);

        public void UpdateVisibilityAndInspected(bool updateVisibility = false)
        {
        }

        public void SetAsCameraFollowParty()
        {
        }
    }

    public class PartyVisual
    {
        public void SetMapIconAsDirty()
        {
        }
    }

    public class Army
    {
        public MobileParty LeaderParty { get; set; }
        public List<MobileParty> Parties { get; } = new List<MobileParty>();
    }

    /// <summary>
    /// Counts kept in the order first added; a count that falls to 0 goes. It is enumerated as it stood, so it may change meanwhile
    /// </summary>
    public class Roster<T> : IEnumerable<KeyValuePair<T, int>>
    {
        private readonly List<KeyValuePair<T, int>> _counts = new List<KeyValuePair<T, int>>();

        public void AddToCounts(T key, int number)
        {
            int index = _counts.FindIndex(c => Equals(c.Key, key));
            int count = number + (index < 0 ? 0 : _counts[index].Value);
            if (index < 0)
            {
                index = _counts.Count;
            }
            else
            {
                _counts.RemoveAt(index);
            }
            if (count > 0)
            {
                _counts.Insert(index, new KeyValuePair<T, int>(key, count));
            }
        }

        public IEnumerator<KeyValuePair<T, int>> GetEnumerator() => _counts.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ItemRoster : Roster<ItemObject>
    {
    }

    public class TroopRoster : IEnumerable<TroopRosterElement>
    {
        private readonly Roster<CharacterObject> _troops = new Roster<CharacterObject>();

        public void AddToCounts(CharacterObject character, int count) => _troops.AddToCounts(character, count);
        public IEnumerator<TroopRosterElement> GetEnumerator() => _troops.Select(t => new TroopRosterElement(t.Key, t.Value)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct TroopRosterElement
    {
        public CharacterObject Character { get; }
        public int Number { get; }

        public TroopRosterElement(CharacterObject character, int number)
        {
            Character = character;
            Number = number;
        }
    }

    /// <summary>
    /// A battle: each party that joins a side brings the parties of its army
    /// </summary>
    public class MapEvent
    {
        public MapEventSide AttackerSide { get; }
        public MapEventSide DefenderSide { get; }
        public IEnumerable<PartyBase> InvolvedParties => AttackerSide.Parties.Concat(DefenderSide.Parties);

        public MapEvent(PartyBase attacker, PartyBase defender)
        {
            AttackerSide = new MapEventSide(this, BattleSideEnum.Attacker);
            DefenderSide = new MapEventSide(this, BattleSideEnum.Defender);
            AttackerSide.AddParty(attacker);
            DefenderSide.AddParty(defender);
        }

        /// <summary>
        /// The parties leave the battle
        /// </summary>
        public void FinalizeEvent()
        {
            foreach (PartyBase party in InvolvedParties)
            {
                party.MapEventSide = null;
            }
        }
    }

    public class MapEventSide
    {
        public MapEvent MapEvent { get; }
        public BattleSideEnum MissionSide { get; }
        public List<PartyBase> Parties { get; } = new List<PartyBase>();

        public MapEventSide(MapEvent mapEvent, BattleSideEnum missionSide)
        {
            MapEvent = mapEvent;
            MissionSide = missionSide;
        }

        public void AddParty(PartyBase party)
        {
            if (party.MapEventSide != null)
            {
                return;
            }
            party.MapEventSide = this;
            Parties.Add(party);
            foreach (MobileParty member in party.MobileParty.Army?.Parties ?? new List<MobileParty>())
            {
                AddParty(member.Party);
            }
        }
    }

    /// <summary>
    /// The player's part in a battle
    /// </summary>
    public class PlayerEncounter
    {
        private MapEvent _battle;

        public static PlayerEncounter Current { get; internal set; }

        public static void RestartPlayerEncounter(PartyBase attackerParty, PartyBase defenderParty, bool forcePlayerOutFromSettlement = true)
            => Current = new PlayerEncounter { _battle = attackerParty.MapEventSide?.MapEvent };

        /// <summary>
        /// Puts the player's party on that side of the battle
        /// </summary>
        public static void JoinBattle(BattleSideEnum side) => (side == BattleSideEnum.Attacker ? Current._battle.AttackerSide : Current._battle.DefenderSide).AddParty(PartyBase.MainParty);
        public static void Finish(bool forcePlayerOutFromSettlement = true) => Current = null;
    }

    public class MapState : GameState
    {
        public bool AtMenu => Campaign.Current.CurrentMenuContext != null;
    }

    public class InventoryState : GameState
    {
        public InventoryLogic InventoryLogic { get; private set; }

        public void InitializeLogic(InventoryLogic inventoryLogic) => InventoryLogic = inventoryLogic;
    }

    public interface IMarketData
    {
        int GetPrice(ItemObject item, MobileParty tradingParty, bool isSelling, PartyBase merchantParty);
        int GetPrice(EquipmentElement itemRosterElement, MobileParty tradingParty, bool isSelling, PartyBase merchantParty);
    }

    public abstract class InventoryListener
    {
        public abstract int GetGold();
        public abstract TextObject GetTraderName();
        public abstract void SetGold(int gold);
        public abstract PartyBase GetOppositeParty();
        public abstract void OnTransaction();
    }

    public enum InventoryMode
    {
        Default,
        Trade
    }

    public class InventoryManager
    {
        public enum InventoryCategoryType
        {
            None
        }

        public delegate void DoneLogicExtrasDelegate();

        private InventoryMode _currentMode;
        private InventoryLogic _inventoryLogic;

        public static InventoryManager Instance { get; } = new InventoryManager();
    }

    /// <summary>
    /// The quartermaster's screen: the trader's items on the left, the player's party's on the right
    /// </summary>
    public class InventoryLogic
    {
        private readonly PartyBase _otherParty;
        private InventoryManager.DoneLogicExtrasDelegate _doneLogicExtras;

        public ItemRoster LeftRoster { get; private set; }
        public MobileParty RightParty { get; private set; }
        public IMarketData MarketData { get; private set; }
        public InventoryListener InventoryListener { get; private set; }

        public InventoryLogic(Campaign campaign, PartyBase otherParty)
        {
            _otherParty = otherParty;
        }

        /// <summary>
        /// Only the left roster, party and market data are kept; the trading flags, initial
        /// character, category, base-price flag and roster name are ignored, unlike the game, which
        /// uses them to set up the screen.
        /// </summary>
        public void Initialize(ItemRoster leftItemRoster, MobileParty party, bool isTrading, bool isSpecialActionsPermitted, CharacterObject initialCharacterOfRightRoster, InventoryManager.InventoryCategoryType merchantItemType, IMarketData marketData, bool useBasePrices, TextObject leftRosterName = null)
        {
            LeftRoster = leftItemRoster;
            RightParty = party;
            MarketData = marketData;
        }

        public void SetInventoryListener(InventoryListener inventoryListener) => InventoryListener = inventoryListener;
        public void SetDoneLogicDelegate(InventoryManager.DoneLogicExtrasDelegate doneLogicDelegate) => _doneLogicExtras = doneLogicDelegate;
        public int GetItemPrice(ItemObject item, bool isSelling) => MarketData.GetPrice(item, RightParty, isSelling, _otherParty);

        /// <summary>
        /// Moves one item between the rosters at its price; the buyer's gold goes to the seller
        /// </summary>
        public void TransferOne(ItemObject item, bool isBuying)
        {
            int price = GetItemPrice(item, !isBuying);
            int paid = isBuying ? price : -price;
            (isBuying ? LeftRoster : RightParty.Party.ItemRoster).AddToCounts(item, -1);
            (isBuying ? RightParty.Party.ItemRoster : LeftRoster).AddToCounts(item, 1);
            RightParty.LeaderHero.ChangeHeroGold(-paid);
            InventoryListener.SetGold(InventoryListener.GetGold() + paid);
            InventoryListener.OnTransaction();
        }

        public void DoneLogic()
        {
            _doneLogicExtras?.Invoke();
            Game.Current.GameStateManager.PopState();
        }
    }
}
