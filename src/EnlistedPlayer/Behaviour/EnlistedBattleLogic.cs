/*
 * Counts the kills the player character makes in one battle while an enlistment record exists,
 * then adds them to that record when the battle ends. OnAgentRemoved builds up experience and a
 * kill count in static fields. ShowBattleResults adds those totals to
 * EnlistedBehaviour._troopRecord, shows a summary message, and raises the player's relation with
 * the joined party's leader by a bonus from BonusRelation. The fields are static, so every
 * instance shares them. Creating a new instance zeroes them, which makes each mission start from
 * nothing.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace EnlistedPlayer
{
    class EnlistedBattleLogic : MissionLogic
    {
        /// <summary>
        /// Experience earned in the current mission only; it is added to the saved record at the
        /// end and zeroed by the next constructor.
        /// </summary>
        static int exp;
        static int killCount;

        public EnlistedBattleLogic()
        {
            exp = 0;
            killCount = 0;
        }

        /// <summary>
        /// Triggered when an agent is removed from the battle
        /// </summary>
        /// <param name="affectedAgent">Agent of
        /// Person who dies on battle</param>
        /// <param name="affectorAgent">Agent of
        /// Person who kills</param>
        /// <param name="agentState">State of the removed agent</param>
        /// <param name="blow">Killing Blow</param>
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            /// Just kicks in if an enlisted troop is currently in
            if (EnlistedBehaviour._troopRecord != null)
            {
                // Kills with no killer agent or no killer character, such as some environmental
                // deaths, are ignored.
                if (affectorAgent != null && affectorAgent.Character != null)
                {
                    if (affectorAgent.Character == CharacterObject.PlayerCharacter)
                    {
                        if (affectedAgent.Character != null)
                        {
                            // Non-human agents are skipped, so only human victims add experience
                            // and kills.
                            if (affectedAgent.IsHuman)
                            {
                                CharacterObject characterObject = (CharacterObject)affectedAgent.Character;
                                // Each kill is worth ten times the victim's tier; for example, a
                                // tier 3 troop gives 30 exp.
                                exp += characterObject.Tier * 10;
                                killCount += 1;
                            }
                        }
                    }
                }
            }
        }

        public override void ShowBattleResults()
        {
            if (EnlistedBehaviour._troopRecord != null)
            {
                // The totals are added rather than assigned, so experience and kills from earlier
                // battles stay in the record.
                EnlistedBehaviour._troopRecord.exp += exp;
                EnlistedBehaviour._troopRecord.killCount += killCount;
                TextObject textObj = new TextObject("{=enlisted_player_battle_result}Player killed {kill} enemy and earn {exp} exp");
                textObj.SetTextVariable("kill", killCount);
                textObj.SetTextVariable("exp", exp);

                InformationManager.DisplayMessage(new InformationMessage(textObj.ToString()));

                int bonusRelation = BonusRelation(killCount);

                if (bonusRelation > 0)
                {
                    // The new relation is the current one plus the bonus; for example, relation 12
                    // with 7 kills becomes 12 + 5 = 17.
                    int currentRelation = (int)EnlistedBehaviour._troopRecord.joinedParty.LeaderHero.GetRelationWithPlayer();
                    Hero.MainHero.SetPersonalRelation(EnlistedBehaviour._troopRecord.joinedParty.LeaderHero, currentRelation + bonusRelation);
                }
            }
        }

        /// <summary>
        /// Maps a kill count to a relation bonus using strict greater-than thresholds: 0 or 1 kills
        /// give 0, 2 to 5 give 1, 6 to 10 give 5, 11 to 30 give 10, 31 to 50 give 15, and above 50
        /// give 20. For example, exactly 10 kills fails the &gt;10 test and lands in the &gt;5
        /// branch, giving 5.
        /// </summary>
        private int BonusRelation(int killCount)
        {
            int relationBonus;
            if (killCount > 50)
            {
                relationBonus = 20;
            }
            else if (killCount > 30)
            {
                relationBonus = 15;
            }
            else if (killCount > 10)
            {
                relationBonus = 10;
            }
            else if (killCount > 5)
            {
                relationBonus = 5;
            }
            else if (killCount > 1)
            {
                relationBonus = 1;
            }
            else
            {
                relationBonus = 0;
            }
            return relationBonus;
        }
    }
}
