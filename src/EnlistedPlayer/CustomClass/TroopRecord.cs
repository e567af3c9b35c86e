/*
 * Holds the player's enlistment state: the troop type served as, the experience and kills
 * gathered, the join date, and the lord's party. DailyExp derives daily experience from that party
 * leader's Leadership skill, and DailyWage takes the wage of the current troop type.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace EnlistedPlayer.CustomClass
{
    class TroopRecord
    {
        internal CharacterObject currentUnit;
        internal int exp;
        internal CampaignTime joinedDate;
        internal MobileParty joinedParty;
        internal int killCount;

        public TroopRecord(MobileParty joinedParty, CharacterObject selectedUnit)
        {
            this.currentUnit = selectedUnit;
            this.exp = 0;
            this.joinedDate = CampaignTime.Now;
            this.joinedParty = joinedParty;
            this.killCount = 0;
        }

        public int DailyExp()
        {
            int expGain = 1;
            // The daily gain is 1 plus one tenth of the leader's Leadership, with the fraction
            // dropped; for example, skill 75 gives 7.5, so 1 + 7 = 8.
            float baseLeadSkillLevel = this.joinedParty.LeaderHero.GetSkillValue(DefaultSkills.Leadership) / 10f;
            if (baseLeadSkillLevel > 0)
            {
                expGain += (int)baseLeadSkillLevel;
            }
            return expGain;
        }

        public int DailyWage()
        {
            return currentUnit.TroopWage;
        }
    }
}
