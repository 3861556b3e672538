/*
 * Plays each village construction job through ExampleHost's text commands and checks both the
 * printed menus and the campaign objects the commands change. A test issues commands such as
 * enter, choose, wait, recruit, set, save and load, then matches the host's output, so the
 * expected strings carry exact figures. Hillfield, the AI lord's village, starts at 300 hearths
 * and Riverside, the player's own, at 200, and the party has 118 healthy soldiers. Play.StartJob
 * supplies the shared enter, open and Yes sequence. The game state is static, so the tests rely on
 * the assembly setting that runs them one at a time, and each test starts from a new host.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using VillageFarming.Example;
using Xunit;

namespace VillageFarming.Tests
{
    /// <summary>One test a job, played through the example's host.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own host.
        /// </summary>
        private readonly ExampleHost _host = new ExampleHost();

        [Fact]
        public void OptionShowsResumeHidesElsewhereAndCoolsDown()
        {
            // Before any job the option is plain. Just after StartJob the same village offers to
            // resume with all 6 hours left, because no time has passed. While that job is open,
            // another village shows no option at all.
            Assert.Contains(Play.Option + "村庄建设\n", _host.Run("enter hillfield"));
            Play.StartJob(_host, "hillfield");
            Assert.Contains(Play.Option + "村庄建设（继续建设：剩余 6 小时）\n", _host.Run("enter hillfield"));
            Assert.DoesNotContain(Play.Option, _host.Run("enter riverside"));

            _host.Run("enter hillfield");
            // During an open job the option goes straight to the wait menu rather than the confirm
            // menu. Waiting 6 more hours finishes the job and leaves a 15-day cooldown, which
            // disables the option here but not in Riverside.
            Assert.Contains("[village_farming_wait]", _host.Run("choose village_farming_start"));
            Assert.Contains(Play.Option + "村庄建设（冷却中 15 天） (disabled)", _host.Run("wait 6"));
            Assert.Contains("is disabled", _host.Run("choose village_farming_start"));
            Assert.Contains(Play.Option + "村庄建设\n", _host.Run("enter riverside"));
        }

        [Fact]
        public void ConfirmMenuShowsTheEstimateAndNoGoesBack()
        {
            _host.Run("enter hillfield");
            string confirm = _host.Run("choose village_farming_start");
            Assert.Contains("在 Hillfield 建设村庄吗", confirm);
            Assert.Contains("预计耗时 6 小时", confirm);
            Assert.Contains("村庄繁荣度 +2（按当前 118 名健康士兵计算）", confirm);
            Assert.Contains("Grain ×2（单价 10", confirm);
            Assert.Contains("与村庄要人好感度 +2（领主同样 +2", confirm);
            Assert.Contains("工程 +2\n- 队伍士兵获得经验：+2", confirm);
            // About 5% of 118 is 5.9, shown as 5, so the wound estimate rounds down.
            Assert.Contains("约 5 名士兵会受伤（约 5%", confirm);
            // With no finished job or recruiting at Hillfield the cumulative total is 0, so the
            // next tier of 100 is 100 away.
            Assert.Contains("家族声望 +2\n完成后冷却 15 天\n该村庄累计繁荣度（建设+招兵）：0（下一档位 100，还差 100）", confirm);

            // No returns to the village menu and changes nothing, so the hearth count stays at its
            // starting 300.
            Assert.StartsWith("[village] You are in Hillfield.", _host.Run("choose village_farming_no"));
            Assert.Equal(300f, _host.AiVillage.Village.Hearth);
        }

        [Fact]
        public void YesStartsTheWaitOutsideTheVillage()
        {
            string started = Play.StartJob(_host, "hillfield");
            Assert.Contains("已开始建设！6 小时后完成", started);
            Assert.Contains("[village_farming_wait] 你的士兵正在 Hillfield 建设村庄", started);
            // Progress is a fraction of the target hours: 0 at the start, and 3 of 6 hours gives
            // 0.50.
            Assert.Contains("progress 0.00 of 6 hour(s)", started);
            // The party is outside any settlement while it waits.
            Assert.Null(MobileParty.MainParty.CurrentSettlement);
            Assert.Contains("progress 0.50 of 6 hour(s)", _host.Run("wait 3"));
        }

        [Fact]
        public void CancelGivesNothingAndNoCooldown()
        {
            Play.StartJob(_host, "hillfield");
            _host.Run("wait 2");
            // Cancelling after 2 of 6 hours puts the party back in Hillfield with the option
            // enabled, so no cooldown was set.
            string cancelled = _host.Run("choose village_farming_cancel");
            Assert.Contains("已取消建设，本次未获得任何奖励。", cancelled);
            Assert.Contains(Play.Option + "村庄建设\n", cancelled);
            Assert.Same(_host.AiVillage, MobileParty.MainParty.CurrentSettlement);

            // Waiting 48 hours passes the 30 hours after which a left job is finished by the
            // hourly tick. The unchanged hearths, empty item roster and zero renown therefore show
            // that the cancelled job never pays later.
            _host.Run("wait 48");
            Assert.Equal(300f, _host.AiVillage.Village.Hearth);
            Assert.Empty(MobileParty.MainParty.ItemRoster.Counts);
            Assert.Equal(0f, Clan.PlayerClan.Renown);
        }

        [Fact]
        public void CompletionPaysEveryRewardBackInTheVillage()
        {
            Play.StartJob(_host, "hillfield");
            string done = _host.Run("wait 6");
            // A 6-hour wait finishes the job: 300 + 2 gives 302 hearths, and the party is placed
            // back inside Hillfield.
            Assert.Contains("建设完成！Hillfield 的繁荣度增加了 2（当前户数 302）。", done);
            Assert.Contains("与村庄领主 Aldric 的好感度 +2", done);
            Assert.Contains("[village] You are in Hillfield.", done);
            Assert.Same(_host.AiVillage, MobileParty.MainParty.CurrentSettlement);

            Assert.Equal(302f, _host.AiVillage.Village.Hearth);
            Assert.Equal(2, MobileParty.MainParty.ItemRoster.Counts[_host.AiVillage.Village.VillageType.PrimaryProduction]);
            Assert.All(_host.AiVillage.Notables, n => Assert.Equal(2, n.RelationWithPlayer));
            Assert.Equal(2, _host.Lord.RelationWithPlayer);
            // The main hero and the companion each get 2 XP in every one of these five skills.
            foreach (SkillObject skill in new[] { DefaultSkills.TwoHanded, DefaultSkills.Polearm, DefaultSkills.Athletics, DefaultSkills.Steward, DefaultSkills.Engineering })
            {
                Assert.Equal(2f, Hero.MainHero.SkillXp[skill]);
                Assert.Equal(2f, _host.Companion.SkillXp[skill]);
            }

            TroopRoster roster = MobileParty.MainParty.MemberRoster;
            // Every regular troop element gets 2 XP, and hero elements get none.
            Assert.All(roster.GetTroopRoster(), e => Assert.Equal(e.Character.IsHero ? 0 : 2, e.Xp));
            // Twelve wounded regulars are expected, written as 7 + 5, where the 5 matches the
            // confirm menu's estimate of about 5% of 118. No hero is wounded.
            Assert.Equal(7 + 5, roster.TotalWoundedRegulars);
            Assert.Equal(0, roster.TotalWoundedHeroes);
            Assert.Equal(2f, Clan.PlayerClan.Renown);

            // In the player's own village the owner clan's leader (the player) gets no relation.
            _host.Run("set CooldownDays 0");
            Assert.DoesNotContain("与村庄领主", Play.StartJob(_host, "riverside") + _host.Run("wait 6"));
            // Riverside's single notable gains 2, while the lord's relation stays at the 2 earned
            // in Hillfield.
            Assert.Equal(2, _host.PlayerVillage.Notables.Single().RelationWithPlayer);
            Assert.Equal(2, _host.Lord.RelationWithPlayer);
        }

        [Fact]
        public void HourlyTickFinishesALeftJobAfterItsMarginAndDropsExpiredCooldowns()
        {
            Play.StartJob(_host, "hillfield");
            // With the party moved to Riverside, the hourly tick finishes the job. Hearths are
            // unchanged at 29 hours and the job is done at 30, which is the 6 job hours plus 24.
            _host.Run("enter riverside");
            _host.Run("wait 29");
            Assert.Equal(300f, _host.AiVillage.Village.Hearth);
            Assert.Contains("建设完成！Hillfield", _host.Run("wait 1"));
            Assert.Equal(302f, _host.AiVillage.Village.Hearth);

            // The cooldown that began at hour 30 is saved under the Hillfield id. After 360 more
            // hours, the full 15 days, it has expired and the saved cooldown string is empty.
            _host.Run("save");
            Assert.StartsWith("hillfield:", (string)_host.Saved["VillageFarming_CooldownSaveData"]);
            _host.Run("wait 360");
            _host.Run("save");
            Assert.Equal(string.Empty, _host.Saved["VillageFarming_CooldownSaveData"]);
        }

        [Fact]
        public void AiLordRecruitingPaysTheLordOnly()
        {
            // An AI lord recruiting 5 at the default multiplier adds 5 hearths, from 300 to 305,
            // and 1 renown to the lord's clan.
            string recruited = _host.Run("recruit hillfield 5");
            Assert.Contains("领主 Aldric 在村庄招兵，其家族声望 +1（招兵奖励）", recruited);
            Assert.Equal(1f, _host.Lord.Clan.Renown);
            Assert.Equal(305f, _host.AiVillage.Village.Hearth);

            var caravanLeader = new Hero("caravan_master", "Caravan Master", Occupation.Wanderer) { Clan = _host.Lord.Clan };
            // The constructor links the party to the caravan leader, so the object needs no
            // variable. Being built with isLordParty false, it lets the loop show that neither the
            // main hero nor a non-lord party changes hearths or renown.
            new MobileParty(caravanLeader, false);
            foreach (Hero recruiter in new[] { Hero.MainHero, caravanLeader })
            {
                CampaignEvents.OnTroopRecruitedEvent.Invoke(recruiter, _host.AiVillage, _host.AiVillage.Notables[0], _host.Recruit, 5);
            }

            Assert.Equal(305f, _host.AiVillage.Village.Hearth);
            Assert.Equal(1f, _host.Lord.Clan.Renown);
            Assert.Equal(0f, Clan.PlayerClan.Renown);
        }

        [Fact]
        public void LandlordsComeAtOnceForConstructionAndNextHourForRecruiting()
        {
            // With the first tier at 2, the job's +2 adds a landlord as soon as the job completes,
            // taking Hillfield from 2 notables to 3.
            _host.Run("set LandlordTier1 2");
            Play.StartJob(_host, "hillfield");
            Assert.Contains("村庄 Hillfield 累计建设繁荣度达到 2，新增地主 1 名！", _host.Run("wait 6"));
            Hero landlord = _host.AiVillage.Notables.Last();
            Assert.Equal(3, _host.AiVillage.Notables.Count);
            Assert.Equal(Occupation.Landlord, landlord.Occupation);
            Assert.True(landlord.IsActive);
            Assert.Same(_host.AiVillage, landlord.CurrentSettlement);

            _host.Run("set LandlordTier2 5");
            // Recruiting 5 at Riverside reaches both the tier of 2 and the tier of 5, hence 2
            // landlords. They arrive only on the next hour, so right after recruiting Riverside
            // still has its single notable.
            _host.Run("recruit riverside 5");
            Assert.Single(_host.PlayerVillage.Notables);
            Assert.Contains("村庄 Riverside 累计建设繁荣度达到 5，新增地主 2 名！", _host.Run("wait 1"));
            Assert.Equal(3, _host.PlayerVillage.Notables.Count);
        }

        [Fact]
        public void SaveAndLoadKeepJobCooldownCumulativeFractionAndQueuedLandlords()
        {
            // With tier 1 at 3, Hillfield's job gives only 2. Recruiting 7 at Riverside at 0.5
            // gives 3.5, which adds 3 hearths, keeps 0.5 and queues a landlord because 3 meets the
            // tier.
            _host.Run("set LandlordTier1 3");
            Play.StartJob(_host, "hillfield");
            _host.Run("wait 6");
            _host.Run("set AiRecruitProsperityMultiplier 0.5");
            _host.Run("recruit riverside 7");
            Play.StartJob(_host, "riverside");
            _host.Run("save");
            // Loading puts the player on the map, and nothing is printed besides the load notice.
            Assert.Equal("[map]\n", _host.Run("load").Replace("Game loaded.\n", string.Empty));

            // After the load the queued landlord still arrives an hour later and the Riverside job
            // resumes with 5 of its 6 hours left. Hillfield's cooldown still shows 15 days.
            Assert.Contains("村庄 Riverside 累计建设繁荣度达到 3，新增地主 1 名！", _host.Run("wait 1"));
            Assert.Contains(Play.Option + "村庄建设（继续建设：剩余 5 小时）", _host.Run("enter riverside"));
            _host.Run("choose village_farming_start");
            _host.Run("choose village_farming_cancel");
            Assert.Contains(Play.Option + "村庄建设（冷却中 15 天） (disabled)", _host.Run("enter hillfield"));
            // One recruit at 0.5 adds to the kept 0.5 to make a whole hearth, so Riverside ends at
            // 200 + 3 + 1.
            _host.Run("recruit riverside 1");
            Assert.Equal(200f + 3 + 1, _host.PlayerVillage.Village.Hearth);
        }

        [Fact]
        public void SettingsChangeWhatTheyName()
        {
            _host.Run("set CooldownDays 0");
            _host.Run("set FarmingHours 12");
            // At 10 soldiers per hearth, 118 soldiers give 11.8, shown as +11. With no cooldown
            // and landlords off, the no-cooldown line is followed straight by a blank line, and no
            // cumulative line is shown.
            _host.Run("set TroopsPerHearth 10");
            _host.Run("set EnableLandlord false");
            _host.Run("enter riverside");
            string confirm = _host.Run("choose village_farming_start");
            Assert.Contains("预计耗时 12 小时", confirm);
            Assert.Contains("村庄繁荣度 +11（", confirm);
            Assert.Contains("完成后无冷却\n\n", confirm);

            Assert.Contains("progress 0.00 of 12 hour(s)", _host.Run("choose village_farming_yes"));
            // Without a cooldown the option is plain again right after the 12 hours, and Riverside
            // has gone from 200 to 211.
            Assert.Contains(Play.Option + "村庄建设\n", _host.Run("wait 12"));
            Assert.Equal(211f, _host.PlayerVillage.Village.Hearth);
            // A value outside the range is refused, and the message names the allowed range of 1
            // to 200.
            Assert.Contains("TroopsPerHearth takes 1 to 200.", _host.Run("set TroopsPerHearth 0"));
        }

        [Fact]
        public void EnglishSwitchesMenusMessagesAndSettingLabels()
        {
            _host.Run("enter hillfield");
            // Switching the language redraws the current menu, so the English option label appears
            // in the set command's own output.
            Assert.Contains(Play.Option + "Village Construction\n", _host.Run("set UseEnglish true"));
            Assert.Contains("Cooldown Duration (Days) = 15", _host.Run("set CooldownDays 15"));
            string confirm = _host.Run("choose village_farming_start");
            Assert.Contains("You want your soldiers to construct in Hillfield?", confirm);
            Assert.Contains("village_farming_yes: Yes, Start Construction", confirm);
            Assert.Contains("Construction complete! Hillfield's prosperity increased by 2 (current hearths: 302).", _host.Run("choose village_farming_yes") + _host.Run("wait 6"));

            // Back in Chinese, the cooldown left by the job run in English still shows as 15 days.
            Assert.Contains(Play.Option + "村庄建设（冷却中 15 天） (disabled)", _host.Run("set UseEnglish false"));
            Assert.Contains("完成后的冷却时间（天） = 15", _host.Run("set CooldownDays 15"));
        }

        [Fact]
        public void AiRecruitMessageNamesTheCountAndTheVillageInBothLanguages()
        {
            // At the default multiplier each of the 5 recruits adds one hearth. The same event is
            // checked in both languages.
            Assert.Contains("领主 Aldric 在 Hillfield 招募了 5 名士兵，村庄繁荣度 +5（招兵奖励）", _host.Run("recruit hillfield 5"));
            _host.Run("set UseEnglish true");
            Assert.Contains("Lord Aldric recruited 5 soldier(s) in Hillfield: village prosperity +5 (recruitment bonus)", _host.Run("recruit hillfield 5"));
        }
    }
}
