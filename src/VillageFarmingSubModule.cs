/*
 * Bannerlord submodule whose game-start hook calls localization setup, then attaches the village
 * farming campaign behavior.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace VillageFarming
{
    public class VillageFarmingSubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter starterObject)
        {
            base.OnGameStart(game, starterObject);
            VfLocalization.EnsureRegistered();

            // The starter is cast to CampaignGameStarter only for campaign games; other game types
            // get no behavior.
            if (game.GameType is Campaign)
            {
                ((CampaignGameStarter)starterObject).AddBehavior(new VillageFarmingCampaignBehavior());
            }
        }
    }
}
