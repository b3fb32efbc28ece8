// Stands in for the game host's API (TaleWorlds.CampaignSystem): the part that the module, the example and the tests call.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public class MobileParty
    {
        public ItemRoster ItemRoster = new ItemRoster();
    }

    public class Hero
    {
        public static Hero MainHero;

        public MobileParty PartyBelongedTo = new MobileParty();
        public Equipment BattleEquipment = new Equipment();
    }
}
