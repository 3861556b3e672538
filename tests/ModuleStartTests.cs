/*
 * Checks what module start registers. A campaign gets exactly one behavior and the mod's texts,
 * while another game type gets no behavior.
 */
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using VillageFarming.Example;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VillageFarming.Tests
{
    public class ModuleStartTests
    {
        /// <summary>
        /// A game type that is not a campaign and has no members of its own.
        /// </summary>
        private class CustomBattle : GameType
        {
        }

        [Fact]
        public void CampaignGetsOneBehaviorAndTheTextsOtherGamesNone()
        {
            var host = new ExampleHost();
            Assert.IsType<VillageFarmingCampaignBehavior>(Assert.Single(host.Starter.CampaignBehaviors));
            Assert.Equal("是，开始建设", LocalizedTextManager.GetTranslatedText(null, "VillageFarming_Yes"));

            var starter = new CampaignGameStarter();
            // OnGameStart is protected, so the test reaches it through reflection, using a new
            // submodule and an empty starter.
            typeof(VillageFarmingSubModule).GetMethod("OnGameStart", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new VillageFarmingSubModule(), new object[] { new Game(new CustomBattle()), starter });
            Assert.Empty(starter.CampaignBehaviors);
        }
    }
}
