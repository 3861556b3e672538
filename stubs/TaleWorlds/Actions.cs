// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeRelationAction
    {
        public static void ApplyPlayerRelation(Hero gainedRelationWith, int relation, bool affectRelatives = true, bool showQuickNotification = true)
        {
            gainedRelationWith.RelationWithPlayer += relation;
        }
    }

    public static class EnterSettlementAction
    {
        public static void ApplyForParty(MobileParty mobileParty, Settlement settlement)
        {
            mobileParty.CurrentSettlement = settlement;
            mobileParty.LeaderHero.CurrentSettlement = settlement;
        }

        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement)
        {
            hero.CurrentSettlement = settlement;
        }
    }

    public static class LeaveSettlementAction
    {
        public static void ApplyForParty(MobileParty mobileParty)
        {
            mobileParty.CurrentSettlement = null;
            mobileParty.LeaderHero.CurrentSettlement = null;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Encounters
{
    public class PlayerEncounter
    {
        /// <summary>The player's encounter with the settlement the party is in; the host starts it on entering.</summary>
        public static PlayerEncounter Current { get; set; }

        public bool IsPlayerWaiting { get; set; }
    }
}
