/*
 * Registers the village farming campaign behavior when a game starts, but only for campaign games,
 * where the starter is a CampaignGameStarter; other game types get no behavior.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace VillageFarming
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {
            base.OnGameStart(game, gameStarter);
            if (gameStarter is CampaignGameStarter campaignStarter)
            {
                campaignStarter.AddBehavior(new VillageFarmingCampaignBehavior());
            }
        }
    }
}
