/*
 * Lets the inventory screen trade with the leader hero of a given party. Gold reads and writes go
 * to that hero's purse, and the party itself is the opposite side of the trade.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;

namespace EnlistedPlayer.CustomClass
{
    class CustomInventoryListener : InventoryListener
    {
        private MobileParty traderParty;

        public CustomInventoryListener(MobileParty traderParty)
        {
            this.traderParty = traderParty;
        }

        public override int GetGold()
        {
            return traderParty.LeaderHero.Gold;
        }

        public override TextObject GetTraderName()
        {
            return traderParty.LeaderHero.Name;
        }

        public override void SetGold(int gold)
        {
            // The screen passes the new total, so only the difference is applied; for example,
            // gold 500 set to 420 changes it by -80.
            traderParty.LeaderHero.ChangeHeroGold(gold - GetGold());
        }

        public override PartyBase GetOppositeParty()
        {
            return traderParty.Party;
        }

        /// <summary>
        /// Nothing extra happens after a transaction.
        /// </summary>
        public override void OnTransaction()
        {
        }
    }
}
