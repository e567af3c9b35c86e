/*
 * Fixed pricing: both overloads return the item's base Value, whatever the buying or selling
 * direction and parties, so buy and sell prices are equal.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace EnlistedPlayer.CustomClass
{
    class CustomMarketData : IMarketData
    {
        public int GetPrice(ItemObject item, MobileParty tradingParty, bool isSelling, PartyBase merchantParty)
        {
            return item.Value;
        }

        public int GetPrice(EquipmentElement itemRosterElement, MobileParty tradingParty, bool isSelling, PartyBase merchantParty)
        {
            return itemRosterElement.Item.Value;
        }
    }
}
