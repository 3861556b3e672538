/*
 * Pins down the arithmetic of the jobs, using settings chosen so that each expected figure has
 * only one explanation. The tests cover the healthy-soldier count, cooldown rounding, landlord
 * tier order, carried recruiting fractions and the skipping of malformed saved entries.
 */
using System.Globalization;
using TaleWorlds.CampaignSystem;
using VillageFarming.Example;
using Xunit;

namespace VillageFarming.Tests
{
    /// <summary>The rules that the jobs rest on, each where a slip would give a wrong figure.</summary>
    public class RuleTests
    {
        private readonly ExampleHost _host = new ExampleHost();

        [Fact]
        public void GainCountsHealthyRegularsOnlyAndProduceIsAtLeastOne()
        {
            // One soldier per hearth at ×1.5 gives 118 × 1.5 = 177, which holds only if just the
            // 118 healthy regulars are counted.
            _host.Run("set TroopsPerHearth 1");
            _host.Run("set HearthGainMultiplier 1.5");
            _host.Run("enter hillfield");
            Assert.Contains("村庄繁荣度 +177（按当前 118 名健康士兵计算）", _host.Run("choose village_farming_start"));

            _host.Run("set TroopsPerHearth 50");
            _host.Run("set HearthGainMultiplier 1");
            _host.Run("enter riverside");
            // At 50 soldiers per hearth, Riverside's produce still comes to at least one unit.
            Assert.Contains("Olives ×1（单价 30", _host.Run("choose village_farming_start"));
        }

        [Fact]
        public void CooldownDaysRoundUpAndTheOptionStaysDisabledUntilTheEnd()
        {
            // The cooldown is 360 hours. After 337 of them, 23 hours remain and show as 1 day, and
            // after 22 more the last hour still shows 1 day with the option disabled. The final
            // hour clears it.
            Play.StartJob(_host, "hillfield");
            _host.Run("wait 6");
            Assert.Contains(Play.Option + "村庄建设（冷却中 1 天） (disabled)", _host.Run("wait 337"));
            Assert.Contains(Play.Option + "村庄建设（冷却中 1 天） (disabled)", _host.Run("wait 22"));
            Assert.Contains(Play.Option + "村庄建设\n", _host.Run("wait 1"));
        }

        [Fact]
        public void MilestonesEnteredOutOfOrderAreSorted()
        {
            // Tiers entered as 500, 2 and 4 are used as 2, 4, 500. The first job's cumulative 2
            // meets the tier of 2, and the confirm menu then names 4 with 2 to go. The second job
            // reaches 4, so Hillfield goes from 2 notables to 4.
            _host.Run("set LandlordTier1 500");
            _host.Run("set LandlordTier2 2");
            _host.Run("set LandlordTier3 4");
            _host.Run("set CooldownDays 0");
            Play.StartJob(_host, "hillfield");
            Assert.Contains("新增地主 1 名", _host.Run("wait 6"));

            _host.Run("enter hillfield");
            Assert.Contains("累计繁荣度（建设+招兵）：2（下一档位 4，还差 2）", _host.Run("choose village_farming_start"));
            _host.Run("choose village_farming_yes");
            Assert.Contains("新增地主 1 名", _host.Run("wait 6"));
            Assert.Equal(4, _host.AiVillage.Notables.Count);
        }

        [Fact]
        public void RecruitFractionCarriesOver()
        {
            // 0.3 × 4 = 1.2 adds 1 hearth and keeps 0.2. Then 0.3 × 3 = 0.9 plus 0.2 gives 1.1,
            // which adds another hearth where 0.9 alone would have added none.
            _host.Run("set AiRecruitProsperityMultiplier 0.3");
            _host.Run("recruit hillfield 4");
            Assert.Equal(301f, _host.AiVillage.Village.Hearth);
            _host.Run("recruit hillfield 3");
            Assert.Equal(302f, _host.AiVillage.Village.Hearth);
        }

        [Fact]
        public void BrokenSavedEntriesAreSkipped()
        {
            _host.Run("save");
            double end = CampaignTime.Now.ToDays + 3;
            // Each saved string mixes malformed entries with valid ones. Only the Hillfield
            // cooldown ending 3 days ahead, Riverside's cumulative 1 and its 0.5 fraction should
            // survive. The R format writes the day count so that it parses back to the same
            // double.
            _host.Saved["VillageFarming_CooldownSaveData"] = ":9;hillfield;riverside:x;hillfield:" + end.ToString("R", CultureInfo.InvariantCulture);
            _host.Saved["VillageFarming_CumulativeSaveData"] = "hillfield:abc;riverside:1;;";
            _host.Saved["VillageFarming_AiRecruitSaveData"] = "riverside:0.5;hillfield";
            _host.Run("load");

            Assert.Contains(Play.Option + "村庄建设（冷却中 3 天） (disabled)", _host.Run("enter hillfield"));
            _host.Run("enter riverside");
            Assert.Contains("累计繁荣度（建设+招兵）：1（下一档位 100", _host.Run("choose village_farming_start"));
            _host.Run("set AiRecruitProsperityMultiplier 0.5");
            _host.Run("recruit riverside 1");
            // The loaded 0.5 plus 0.5 from one recruit makes one whole hearth, so Riverside goes
            // from 200 to 201.
            Assert.Equal(201f, _host.PlayerVillage.Village.Hearth);
        }
    }
}
