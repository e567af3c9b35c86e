// Stand-in for the game's TaleWorlds.MountAndBlade assembly, not TaleWorlds' code: submodules and the battle
// mission, only as far as EnlistedPlayer and the start program use them.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// A module's entry; the game calls it as it loads the module, starts a game and starts a mission
    /// </summary>
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnMissionBehaviourInitialize(Mission mission)
        {
        }
    }

    /// <summary>
    /// A battle fought on the field: each agent's removal and the end go to its logics
    /// </summary>
    public class Mission
    {
        public static Mission Current { get; internal set; }
        public List<MissionBehaviour> MissionBehaviours { get; } = new List<MissionBehaviour>();

        public Mission()
        {
            Current = this;
        }

        public void AddMissionBehaviour(MissionBehaviour missionBehaviour) => MissionBehaviours.Add(missionBehaviour);

        public void KillAgent(Agent affectedAgent, Agent affectorAgent)
        {
            foreach (MissionLogic logic in MissionBehaviours.OfType<MissionLogic>())
            {
                logic.OnAgentRemoved(affectedAgent, affectorAgent, AgentState.Killed, new KillingBlow());
            }
        }

        public void EndMission()
        {
            foreach (MissionLogic logic in MissionBehaviours.OfType<MissionLogic>())
            {
                logic.ShowBattleResults();
            }
        }
    }

    public abstract class MissionBehaviour
    {
    }

    public abstract class MissionLogic : MissionBehaviour
    {
        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }

        public virtual void ShowBattleResults()
        {
        }
    }

    public class Agent
    {
        public BasicCharacterObject Character { get; set; }
        public bool IsHuman { get; set; } = true;
    }
}
