/*
 * Runs a timed village building job from the campaign's village menu and rewards AI lords for
 * recruiting in villages. A start option leads to a confirm menu that previews the rewards, then
 * to a wait menu. The job completes from that menu, or from the hourly tick once its end time
 * passes, and applies hearth, goods, relations, XP, wounds and renown plus a cooldown. Recruitment
 * adds renown, and hearth through a fractional per-village buffer. Both kinds of hearth gain feed
 * a per-village total that unlocks landlord notables at three thresholds. SyncData saves the job
 * fields and the four dictionaries as delimited strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MCM.Abstractions.Base.Global;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace VillageFarming
{
    public class VillageFarmingCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Id shared by the wait menu registration, its cancel option and both switches into the
        /// wait menu, so all of them must use this constant.
        /// </summary>
        private const string WaitMenuId = "village_farming_wait";

        /// <summary>
        /// Settlement StringId of the running job; null when no job runs. It is cleared together
        /// with the other job fields by ClearFarmingState.
        /// </summary>
        private string _farmingSettlementId;
        /// <summary>
        /// Display name captured at start, so the completion message can still name the village
        /// when Settlement.Find no longer returns it.
        /// </summary>
        private string _farmingVillageName;
        /// <summary>
        /// Start of the job in campaign days (CampaignTime.ToDays); 0 means unset, and the
        /// remaining-time code then rebuilds it from the end.
        /// </summary>
        private double _farmingStartDays;
        /// <summary>
        /// End in campaign days, including one extra day beyond FarmingHours. The hourly tick
        /// therefore forces completion a day later than the planned duration.
        /// </summary>
        private double _farmingEndDays;
        /// <summary>
        /// Hearth gain fixed when the job is confirmed; completion scales every reward from this
        /// value, not from the troops present at completion.
        /// </summary>
        private float _farmingGain;
        /// <summary>
        /// Per-village cooldown end in campaign days, keyed by settlement StringId;
        /// PruneExpiredCooldowns removes expired entries each hour.
        /// </summary>
        private Dictionary<string, double> _cooldownEndDaysByVillage = new Dictionary<string, double>();
        /// <summary>
        /// Running total of hearth added per village by building and by lord recruitment, compared
        /// against the landlord tiers to count earned landlords.
        /// </summary>
        private Dictionary<string, int> _cumulativeGainByVillage = new Dictionary<string, int>();
        /// <summary>
        /// Fractional hearth left over from lord recruitment per village, carried forward until it
        /// adds up to a whole point.
        /// </summary>
        private Dictionary<string, float> _aiRecruitBufferByVillage = new Dictionary<string, float>();
        /// <summary>
        /// Landlords earned through recruitment but not yet created; ProcessPendingLandlords
        /// consumes them on the next hourly tick.
        /// </summary>
        private Dictionary<string, int> _pendingLandlordGrantsByVillage = new Dictionary<string, int>();
        /// <summary>
        /// String forms of the dictionaries in the layout id:value;id:value, used only as the value
        /// passed through SyncData.
        /// </summary>
        private string _cooldownSaveData;
        private string _cumulativeSaveData;
        private string _aiRecruitSaveData;
        private string _pendingLandlordSaveData;

        /// <summary>
        /// Both parts must hold. ClearFarmingState sets the id to null and the end to 0, and either
        /// change alone stops the job.
        /// </summary>
        private bool IsFarmingInProgress => !string.IsNullOrEmpty(_farmingSettlementId) && _farmingEndDays > 0;

        /// <summary>
        /// Hooks menu setup at session launch, job completion and landlord processing on the hourly
        /// tick, and the recruitment reward on every troop recruitment event.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, OnHourlyTick);
            CampaignEvents.OnTroopRecruitedEvent.AddNonSerializedListener(this, OnAiLordRecruited);
        }

        /// <summary>
        /// The scalar job fields sync directly. Each dictionary is flattened to a string on save
        /// and rebuilt from it on load. The key strings must stay unchanged for existing saves to
        /// keep their data.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("VillageFarming_SettlementId", ref _farmingSettlementId);
            dataStore.SyncData("VillageFarming_VillageName", ref _farmingVillageName);
            dataStore.SyncData("VillageFarming_StartDays", ref _farmingStartDays);
            dataStore.SyncData("VillageFarming_EndDays", ref _farmingEndDays);
            dataStore.SyncData("VillageFarming_Gain", ref _farmingGain);

            if (dataStore.IsLoading)
            {
                // The string is reset before reading so the parse only sees what this load
                // supplies. The dictionary is cleared so loaded entries replace whatever the
                // behavior held before.
                _cooldownSaveData = null;
                dataStore.SyncData("VillageFarming_CooldownSaveData", ref _cooldownSaveData);
                _cooldownEndDaysByVillage.Clear();
                ParseCooldownData(_cooldownSaveData);
            }
            else
            {
                // On save the string is rebuilt from the dictionary every time, so it always
                // matches the in-memory state.
                _cooldownSaveData = SerializeCooldownData();
                dataStore.SyncData("VillageFarming_CooldownSaveData", ref _cooldownSaveData);
            }

            if (dataStore.IsLoading)
            {
                _cumulativeSaveData = null;
                dataStore.SyncData("VillageFarming_CumulativeSaveData", ref _cumulativeSaveData);
                _cumulativeGainByVillage.Clear();
                ParseCumulativeData(_cumulativeSaveData);
            }
            else
            {
                _cumulativeSaveData = SerializeCumulativeData();
                dataStore.SyncData("VillageFarming_CumulativeSaveData", ref _cumulativeSaveData);
            }

            if (dataStore.IsLoading)
            {
                _aiRecruitSaveData = null;
                dataStore.SyncData("VillageFarming_AiRecruitSaveData", ref _aiRecruitSaveData);
                _aiRecruitBufferByVillage.Clear();
                ParseAiRecruitBufferData(_aiRecruitSaveData);
            }
            else
            {
                _aiRecruitSaveData = SerializeAiRecruitBufferData();
                dataStore.SyncData("VillageFarming_AiRecruitSaveData", ref _aiRecruitSaveData);
            }

            if (dataStore.IsLoading)
            {
                _pendingLandlordSaveData = null;
                dataStore.SyncData("VillageFarming_PendingLandlordSaveData", ref _pendingLandlordSaveData);
                _pendingLandlordGrantsByVillage.Clear();
                ParsePendingLandlordData(_pendingLandlordSaveData);
            }
            else
            {
                _pendingLandlordSaveData = SerializePendingLandlordData();
                dataStore.SyncData("VillageFarming_PendingLandlordSaveData", ref _pendingLandlordSaveData);
            }
        }

        /// <summary>
        /// Registers the menus once per session: a start option on the standard village menu, a
        /// confirm menu with yes and no, and a wait menu with a cancel option. The start text keeps
        /// a COOLDOWN_SUFFIX placeholder that StartFarmingOnCondition fills per village.
        /// </summary>
        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption(
                "village",
                "village_farming_start",
                VfLocalization.MenuText("VillageFarming_Start", "村庄建设{COOLDOWN_SUFFIX}"),
                StartFarmingOnCondition,
                StartFarmingOnConsequence,
                false,
                -1);

            // Every FARM_* placeholder in this text is set through MBTextManager by
            // ConfirmMenuOnInit.
            campaignGameStarter.AddGameMenu(
                "village_farming_confirm",
                VfLocalization.MenuText(
                    "VillageFarming_ConfirmText",
                    "你要带领士兵在 {FARM_VILLAGE} 建设村庄吗？\n预计耗时 {FARM_HOURS} 小时，确认后时间将自动快进到完成。\n完成奖励：\n- 村庄繁荣度 +{FARM_GAIN}（按当前 {FARM_TROOPS} 名健康士兵计算）\n- 获得当地特产：{FARM_ITEM} ×{FARM_ITEM_COUNT}（单价 {FARM_ITEM_PRICE}，数量=繁荣度×价值系数÷单价，最少1个）\n- 与村庄要人好感度 +{FARM_RELATION}（领主同样 +{FARM_RELATION}，玩家领地除外）\n- 队伍成员技能经验：双手/长杆/跑动/管理/工程 +{FARM_XP}\n- 队伍士兵获得经验：+{FARM_TROOP_XP}（每类兵种）\n- 队伍中约 {FARM_WOUNDED} 名士兵会受伤（约 {FARM_WOUND_PCT}%，NPC 除外）\n- 家族声望 +{FARM_RENOWN}\n{FARM_COOLDOWN_TEXT}\n{FARM_CUMULATIVE}"),
                ConfirmMenuOnInit);

            campaignGameStarter.AddGameMenuOption(
                "village_farming_confirm",
                "village_farming_yes",
                VfLocalization.MenuText("VillageFarming_Yes", "是，开始建设"),
                ConfirmYesOnCondition,
                ConfirmYesOnConsequence);

            campaignGameStarter.AddGameMenuOption(
                "village_farming_confirm",
                "village_farming_no",
                VfLocalization.MenuText("VillageFarming_No", "否，算了"),
                ConfirmNoOnCondition,
                ConfirmNoOnConsequence);

            // FarmingWaitMenuOnInit sets the target hours, FarmingWaitMenuOnTick advances progress
            // and FarmingWaitMenuOnConsequence completes the job; no condition delegate is passed.
            campaignGameStarter.AddWaitGameMenu(
                WaitMenuId,
                VfLocalization.MenuText("VillageFarming_WaitText", "你的士兵正在 {FARM_VILLAGE} 建设村庄，请稍候…"),
                FarmingWaitMenuOnInit,
                null,
                FarmingWaitMenuOnConsequence,
                FarmingWaitMenuOnTick,
                GameMenu.MenuAndOptionType.WaitMenuShowProgressAndHoursOption,
                GameMenu.MenuOverlayType.SettlementWithBoth);

            campaignGameStarter.AddGameMenuOption(
                WaitMenuId,
                "village_farming_cancel",
                VfLocalization.MenuText("VillageFarming_Cancel", "取消建设"),
                CancelFarmingOnCondition,
                CancelFarmingOnConsequence);
        }

        private bool IsPlayerInVillage()
        {
            Hero main = Hero.MainHero;
            // Null-safe check that the main hero is inside a settlement that is a village.
            return main != null && main.CurrentSettlement != null && main.CurrentSettlement.IsVillage;
        }

        /// <summary>
        /// Returns the whole days left, rounded up, so any fraction keeps the village blocked: a
        /// cooldown ending 2.1 days from now gives 3. An empty id, a missing entry, a non-positive
        /// stored end or an end already passed all give 0.
        /// </summary>
        private int GetCooldownRemainingDays(string settlementId)
        {
            if (string.IsNullOrEmpty(settlementId))
            {
                return 0;
            }

            if (!_cooldownEndDaysByVillage.TryGetValue(settlementId, out var endDays) || endDays <= 0)
            {
                return 0;
            }

            double remaining = endDays - CampaignTime.Now.ToDays;
            if (remaining <= 0)
            {
                return 0;
            }

            return (int)Math.Ceiling(remaining);
        }

        private bool IsOnCooldown(string settlementId)
        {
            return GetCooldownRemainingDays(settlementId) > 0;
        }

        /// <summary>
        /// Sets the visibility, enablement and label of the start option. The label has three
        /// cases: a resumable job in this village shows the hours left, a village on cooldown shows
        /// the days left, and otherwise there is no suffix.
        /// </summary>
        private bool StartFarmingOnCondition(MenuCallbackArgs args)
        {
            VfLocalization.EnsureRegistered();
            bool inVillage = IsPlayerInVillage();
            string settlementId = inVillage ? Hero.MainHero.CurrentSettlement.StringId : null;
            // Outside a village no cooldown is looked up and the days count as 0.
            int cooldownDays = inVillage ? GetCooldownRemainingDays(settlementId) : 0;
            // Resuming applies only when the running job belongs to the current village; a job
            // running in another village hides the option here.
            bool hasProgress = IsFarmingInProgress && settlementId != null && settlementId == _farmingSettlementId;

            string suffix;
            if (hasProgress)
            {
                float remainingHours = GetFarmingRemainingHours();
                // For example, 3.2 hours left shows as 4. Once the remainder reaches 0, because
                // the end has passed before completion ran, the 'about to finish' text is used.
                suffix = remainingHours > 0
                    ? string.Format(VfLocalization.T("VillageFarming_ResumeSuffix", "（继续建设：剩余 {0} 小时）"), (int)Math.Ceiling(remainingHours))
                    : VfLocalization.T("VillageFarming_ResumeNow", "（继续建设：即将完成）");
            }
            else if (inVillage && cooldownDays > 0)
            {
                suffix = string.Format(VfLocalization.T("VillageFarming_CooldownSuffix", "（冷却中 {0} 天）"), cooldownDays);
            }
            else
            {
                suffix = string.Empty;
            }

            // The suffix is written into the option's own TextObject, found by its id, because
            // that text was registered with the placeholder.
            if (args.MenuContext != null && args.MenuContext.GameMenu != null)
            {
                foreach (GameMenuOption option in args.MenuContext.GameMenu.MenuOptions)
                {
                    if (option.IdString == "village_farming_start" && option.Text != null)
                    {
                        option.Text.SetTextVariable("COOLDOWN_SUFFIX", suffix);
                    }
                }
            }

            args.optionLeaveType = GameMenuOption.LeaveType.Manage;
            // A resumable job stays enabled even while a cooldown exists. Otherwise an active
            // cooldown greys the option out instead of hiding it.
            args.IsEnabled = hasProgress || cooldownDays <= 0;
            // && binds tighter than ||, so the option shows in a village when no job runs
            // anywhere, or when this village's job can be resumed.
            return inVillage && !IsFarmingInProgress || hasProgress;
        }

        private float GetFarmingRemainingHours()
        {
            // Uses the current FarmingHours setting, so changing it mid-job changes the result.
            float totalHours = GetSettings().FarmingHours;
            // An unset start is rebuilt as end − FarmingHours/24 − 1, the reverse of how
            // ConfirmYesOnConsequence builds the end.
            double startDays = _farmingStartDays > 0 ? _farmingStartDays : _farmingEndDays - (GetSettings().FarmingHours / 24.0) - 1;
            double elapsedHours = (CampaignTime.Now.ToDays - startDays) * 24.0;
            // Example: FarmingHours 8, start day 100.0, now day 100.25 → 6 hours elapsed → 2 left.
            // The result is floored at 0.
            float remaining = totalHours - (float)elapsedHours;
            return Math.Max(0, remaining);
        }

        private void StartFarmingOnConsequence(MenuCallbackArgs args)
        {
            // A running job goes straight back to the wait menu without any cooldown check.
            if (IsFarmingInProgress)
            {
                GameMenu.SwitchToMenu(WaitMenuId);
                return;
            }

            // The cooldown is checked again before the confirm menu opens, and a red message shows
            // when it refuses.
            if (IsPlayerInVillage() && IsOnCooldown(Hero.MainHero.CurrentSettlement.StringId))
            {
                InformationManager.DisplayMessage(new InformationMessage(string.Format(VfLocalization.T("VillageFarming_Msg_Cooldown", "该村庄仍在冷却中（剩余 {0} 天），无法开始建设。"), GetCooldownRemainingDays(Hero.MainHero.CurrentSettlement.StringId)), Colors.Red));
                return;
            }

            GameMenu.SwitchToMenu("village_farming_confirm");
        }

        private void ConfirmMenuOnInit(MenuCallbackArgs args)
        {
            VfLocalization.EnsureRegistered();
            // Builds the preview from the current healthy soldier count with the same Calculate*
            // helpers that completion uses. Item and relation keep their defaults when the
            // settlement has no Village.
            Settlement settlement = Hero.MainHero != null ? Hero.MainHero.CurrentSettlement : null;
            string villageName = settlement != null ? settlement.Name.ToString() : "未知村庄";
            int troopCount = GetHealthySoldierCount();
            int gain = CalculateGain(troopCount);

            string itemName = "无";
            int itemCount = 0;
            int itemPrice = 0;
            int relation = 0;
            if (settlement != null && settlement.Village != null)
            {
                // The village's primary production item decides both the goods reward and the unit
                // price used to size it.
                ItemObject item = settlement.Village.VillageType.PrimaryProduction;
                if (item != null)
                {
                    itemName = item.Name.ToString();
                    itemPrice = item.Value;
                }

                // CalculateItemCount returns 0 for a null item and at least 1 for any real item.
                itemCount = CalculateItemCount(gain, item);
                relation = CalculateRelation(gain);
            }

            int skillXp = CalculateSkillXp(gain);
            int troopXp = CalculateTroopXp(gain);
            float woundPercent = CalculateWoundPercent(gain);
            int woundedCount = CalculateWoundedCount(gain, troopCount);
            float renown = CalculateRenown(gain);
            int cd = GetSettings().CooldownDays;
            string cooldownText = cd > 0
                ? string.Format(VfLocalization.T("VillageFarming_CooldownAfter", "完成后冷却 {0} 天"), cd)
                : VfLocalization.T("VillageFarming_NoCooldown", "完成后无冷却");

            MBTextManager.SetTextVariable("FARM_VILLAGE", villageName, false);
            MBTextManager.SetTextVariable("FARM_TROOPS", troopCount);
            MBTextManager.SetTextVariable("FARM_HOURS", GetSettings().FarmingHours);
            MBTextManager.SetTextVariable("FARM_GAIN", gain);
            MBTextManager.SetTextVariable("FARM_ITEM", itemName, false);
            MBTextManager.SetTextVariable("FARM_ITEM_COUNT", itemCount);
            MBTextManager.SetTextVariable("FARM_ITEM_PRICE", itemPrice);
            MBTextManager.SetTextVariable("FARM_RELATION", relation);
            MBTextManager.SetTextVariable("FARM_XP", skillXp);
            MBTextManager.SetTextVariable("FARM_TROOP_XP", troopXp);
            MBTextManager.SetTextVariable("FARM_WOUNDED", woundedCount);
            // The wound fraction is shown ×100 with up to two decimals, for example 0.15 → "15".
            MBTextManager.SetTextVariable("FARM_WOUND_PCT", (woundPercent * 100f).ToString("0.##"), false);
            MBTextManager.SetTextVariable("FARM_RENOWN", renown.ToString("0.##"), false);
            MBTextManager.SetTextVariable("FARM_COOLDOWN_TEXT", cooldownText, false);

            string cumulativeText = string.Empty;
            // The cumulative line appears only while the landlord feature is on. FARM_CUMULATIVE
            // is still set, to an empty string, so the placeholder always has a value.
            if (GetSettings().EnableLandlord)
            {
                int cumulativeNow = settlement != null ? GetCumulativeGain(settlement.StringId) : 0;
                int nextMilestone = GetNextMilestone(cumulativeNow);
                // Example with tiers 100/300/600 and a total of 250: the next tier is 300, with 50
                // to go. A result of -1 means every tier has been reached.
                if (nextMilestone > 0)
                {
                    cumulativeText = string.Format(
                        VfLocalization.T("VillageFarming_CumulativeLine", "该村庄累计繁荣度（建设+招兵）：{0}（下一档位 {1}，还差 {2}）"),
                        cumulativeNow,
                        nextMilestone,
                        nextMilestone - cumulativeNow);
                }
                else
                {
                    cumulativeText = string.Format(
                        VfLocalization.T("VillageFarming_CumulativeAllDone", "该村庄累计繁荣度（建设+招兵）：{0}（地主档位已全部达成）"),
                        cumulativeNow);
                }
            }

            MBTextManager.SetTextVariable("FARM_CUMULATIVE", cumulativeText, false);
        }

        private bool ConfirmYesOnCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            return true;
        }

        private bool ConfirmNoOnCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }

        /// <summary>
        /// Re-validates the state before starting. It returns to the village menu when the hero is
        /// not in a village, when a job already runs or when a cooldown applies. Gain is fixed here
        /// from the current troop count.
        /// </summary>
        private void ConfirmYesOnConsequence(MenuCallbackArgs args)
        {
            Settlement settlement = Hero.MainHero != null ? Hero.MainHero.CurrentSettlement : null;
            if (settlement == null || !settlement.IsVillage || IsFarmingInProgress || IsOnCooldown(settlement.StringId))
            {
                GameMenu.SwitchToMenu("village");
                return;
            }

            int troopCount = GetHealthySoldierCount();
            int gain = CalculateGain(troopCount);
            int hours = GetSettings().FarmingHours;

            _farmingSettlementId = settlement.StringId;
            _farmingVillageName = settlement.Name.ToString();
            _farmingGain = gain;
            _farmingStartDays = CampaignTime.Now.ToDays;
            // Example: FarmingHours 8 at day 100.0 → end 100.0 + 0.333 + 1 = 101.333.
            _farmingEndDays = _farmingStartDays + hours / 24.0 + 1; // 多一天作为安全窗口

            InformationManager.DisplayMessage(new InformationMessage(string.Format(VfLocalization.T("VillageFarming_Msg_Started", "已开始建设！{0} 小时后完成，时间将自动快进。"), hours), Colors.Yellow));
            GameMenu.SwitchToMenu(WaitMenuId);
        }

        private void ConfirmNoOnConsequence(MenuCallbackArgs args)
        {
            GameMenu.SwitchToMenu("village");
        }

        /// <summary>
        /// Sets up the wait. It shows the village background, marks the encounter as waiting, holds
        /// the party and takes it out of the settlement; cancel and completion put it back in.
        /// </summary>
        private void FarmingWaitMenuOnInit(MenuCallbackArgs args)
        {
            VfLocalization.EnsureRegistered();
            Settlement settlement = Settlement.Find(_farmingSettlementId);
            if (settlement != null && settlement.Village != null)
            {
                if (args.MenuContext != null)
                {
                    args.MenuContext.SetBackgroundMeshName(settlement.Village.WaitMeshName);
                }

                if (MobileParty.MainParty != null)
                {
                    if (PlayerEncounter.Current != null)
                    {
                        PlayerEncounter.Current.IsPlayerWaiting = true;
                    }

                    MobileParty.MainParty.SetMoveModeHold();
                    if (MobileParty.MainParty.CurrentSettlement != null)
                    {
                        LeaveSettlementAction.ApplyForParty(MobileParty.MainParty);
                    }
                }
            }

            if (args.MenuContext != null && args.MenuContext.GameMenu != null)
            {
                // Without a running job the menu returns to the village menu before any wait
                // starts.
                if (!IsFarmingInProgress)
                {
                    GameMenu.SwitchToMenu("village");
                    return;
                }

                GameMenu menu = args.MenuContext.GameMenu;
                float totalHours = GetSettings().FarmingHours;
                // Same remaining-time formula as GetFarmingRemainingHours. Re-entering mid-job,
                // for example after loading, waits only for the hours left, with progress
                // restarting at 0 over that shorter span.
                double startDays = _farmingStartDays > 0 ? _farmingStartDays : _farmingEndDays - (GetSettings().FarmingHours / 24.0) - 1;
                double elapsedHours = (CampaignTime.Now.ToDays - startDays) * 24.0;
                float remainingHours = totalHours - (float)elapsedHours;
                if (remainingHours <= 0)
                {
                    // 存档中已超过完成时间：设置一个极小的等待并将进度置满
                    menu.SetTargetedWaitingTimeAndInitialProgress(0.1f, 0f);
                    menu.SetProgressOfWaitingInMenu(1f);
                }
                else
                {
                    menu.SetTargetedWaitingTimeAndInitialProgress(remainingHours, 0f);
                }
                menu.StartWait();
            }
        }

        /// <summary>
        /// Adds the tick's hours as a fraction of the target: with an 8-hour target, a 1-hour tick
        /// adds 0.125. A non-positive target would divide by zero, so the tick is ignored then.
        /// </summary>
        private void FarmingWaitMenuOnTick(MenuCallbackArgs args, CampaignTime campaignTime)
        {
            if (args.MenuContext == null || args.MenuContext.GameMenu == null)
            {
                return;
            }

            GameMenu menu = args.MenuContext.GameMenu;
            float targetHours = menu.TargetWaitHours;
            if (targetHours <= 0)
            {
                return;
            }

            float newProgress = menu.Progress + (float)(campaignTime.ToHours / targetHours);
            menu.SetProgressOfWaitingInMenu(newProgress);
        }

        private bool CancelFarmingOnCondition(MenuCallbackArgs args)
        {
            // Cancel is offered only while a job runs and is always enabled.
            VfLocalization.EnsureRegistered();
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            args.IsEnabled = true;
            return IsFarmingInProgress;
        }

        private void CancelFarmingOnConsequence(MenuCallbackArgs args)
        {
            // Looked up before ClearFarmingState wipes the id. Cancelling grants nothing and sets
            // no cooldown, then puts the party back into the village and returns to its menu.
            Settlement settlement = Settlement.Find(_farmingSettlementId);
            ClearFarmingState();
            InformationManager.DisplayMessage(new InformationMessage(VfLocalization.T("VillageFarming_Msg_Cancelled", "已取消建设，本次未获得任何奖励。"), Colors.Yellow));
            if (settlement != null && settlement.Village != null && MobileParty.MainParty != null)
            {
                EnterSettlementAction.ApplyForParty(MobileParty.MainParty, settlement);
            }

            GameMenu.SwitchToMenu("village");
            if (Campaign.Current != null && Campaign.Current.CurrentMenuContext != null)
            {
                Campaign.Current.CurrentMenuContext.Refresh();
            }
        }

        private void FarmingWaitMenuOnConsequence(MenuCallbackArgs args)
        {
            // Looked up first because CompleteFarming clears the id. The party re-enters and the
            // village menu opens only if the village still exists; otherwise the current menu is
            // only refreshed.
            Settlement settlement = Settlement.Find(_farmingSettlementId);
            CompleteFarming();
            if (settlement != null && settlement.Village != null && MobileParty.MainParty != null)
            {
                EnterSettlementAction.ApplyForParty(MobileParty.MainParty, settlement);
                GameMenu.SwitchToMenu("village");
            }

            if (Campaign.Current != null && Campaign.Current.CurrentMenuContext != null)
            {
                Campaign.Current.CurrentMenuContext.Refresh();
            }
        }

        /// <summary>
        /// Writes id:days pairs joined by ';'. The days use "R" with the invariant culture, so the
        /// value round-trips exactly in any locale. An empty dictionary gives an empty string.
        /// </summary>
        private string SerializeCooldownData()
        {
            if (_cooldownEndDaysByVillage.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, double> kv in _cooldownEndDaysByVillage)
            {
                if (builder.Length > 0) builder.Append(';');
                builder.Append(kv.Key);
                builder.Append(':');
                builder.Append(kv.Value.ToString("R", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reverses SerializeCooldownData. The key is everything before the first colon. Empty
        /// entries, entries with no colon or an empty key (colon at index 0), unparsable values and
        /// non-positive ends are skipped. A repeated key keeps its last value.
        /// </summary>
        private void ParseCooldownData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            string[] entries = data.Split(new[] { ';' });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                int colon = entry.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string key = entry.Substring(0, colon);
                string value = entry.Substring(colon + 1);
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double end) && end > 0)
                {
                    _cooldownEndDaysByVillage[key] = end;
                }
            }
        }

        /// <summary>
        /// Drops cooldowns whose end is at or before now. Keys are collected first and removed
        /// after the loop, because removing from a Dictionary while enumerating it throws. The list
        /// is created only when something has expired.
        /// </summary>
        private void PruneExpiredCooldowns()
        {
            if (_cooldownEndDaysByVillage.Count == 0)
            {
                return;
            }

            double now = CampaignTime.Now.ToDays;
            List<string> expired = null;
            foreach (KeyValuePair<string, double> kv in _cooldownEndDaysByVillage)
            {
                if (kv.Value <= now)
                {
                    (expired ?? (expired = new List<string>())).Add(kv.Key);
                }
            }

            if (expired != null)
            {
                for (int i = 0; i < expired.Count; i++)
                {
                    _cooldownEndDaysByVillage.Remove(expired[i]);
                }
            }
        }

        /// <summary>
        /// Rewards an AI lord recruiting in a village. It ignores non-positive counts, non-village
        /// settlements, the player, heroes with no party and parties that are not lord parties.
        /// Renown is granted once per event whatever the count.
        /// </summary>
        private void OnAiLordRecruited(Hero recruiter, Settlement settlement, Hero recruitmentSource, CharacterObject troop, int count)
        {
            if (count <= 0 || settlement == null || !settlement.IsVillage || settlement.Village == null)
            {
                return;
            }

            if (recruiter == null || recruiter == Hero.MainHero || recruiter.PartyBelongedTo == null || !recruiter.PartyBelongedTo.IsLordParty)
            {
                return;
            }

            Settings settings = GetSettings();

            // 声望奖励：不受 EnableLandlord 开关控制
            float renownAmount = settings.AiRecruitRenown;
            if (renownAmount > 0f && recruiter.Clan != null)
            {
                recruiter.Clan.AddRenown(renownAmount, false);
                if (settings.ShowAiRecruitMessages)
                {
                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_AiRecruitRenown", "领主 {0} 在村庄招兵，其家族声望 +{1}（招兵奖励）"), recruiter.Name, renownAmount.ToString("0.##")),
                        Colors.Yellow));
                }
            }

            // A non-positive multiplier turns off the hearth part and leaves the stored buffer
            // untouched.
            float multiplier = settings.AiRecruitProsperityMultiplier;
            if (multiplier <= 0f)
            {
                return;
            }

            // Only whole points are applied and the fraction carries over. Example: buffer 0.7
            // plus 5 troops at 0.3 → 2.2 → 2 hearth added, 0.2 stored.
            float buffer = GetAiRecruitBuffer(settlement.StringId) + (count * multiplier);
            int whole = (int)Math.Floor(buffer);
            buffer -= whole;
            SetAiRecruitBuffer(settlement.StringId, buffer);

            if (whole <= 0)
            {
                return;
            }

            settlement.Village.Hearth += whole;
            // Recruitment gains count toward landlord tiers too, but here landlords are only
            // queued; the next hourly tick creates them.
            QueueLandlordsByCumulativeGain(settlement, whole);

            if (settings.ShowAiRecruitMessages)
            {
                InformationManager.DisplayMessage(new InformationMessage(
                    string.Format(VfLocalization.T("VillageFarming_Msg_AiRecruit", "领主 {0} 在 {1} 招募了 {2} 名士兵，村庄繁荣度 +{3}（招兵奖励）"), recruiter.Name, settlement.Name, count, whole),
                    Colors.Yellow));
            }
        }

        private float GetAiRecruitBuffer(string settlementId)
        {
            // A village with no stored buffer starts from 0.
            return _aiRecruitBufferByVillage.TryGetValue(settlementId, out float value) ? value : 0f;
        }

        private void SetAiRecruitBuffer(string settlementId, float buffer)
        {
            // Near-zero remainders are removed rather than stored, which keeps the dictionary and
            // the save string small.
            if (buffer < 0.0001f)
            {
                _aiRecruitBufferByVillage.Remove(settlementId);
            }
            else
            {
                _aiRecruitBufferByVillage[settlementId] = buffer;
            }
        }

        /// <summary>
        /// Same id:value;... layout as the cooldown data, with floats written as "R" in the
        /// invariant culture.
        /// </summary>
        private string SerializeAiRecruitBufferData()
        {
            if (_aiRecruitBufferByVillage.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, float> kv in _aiRecruitBufferByVillage)
            {
                if (builder.Length > 0) builder.Append(';');
                builder.Append(kv.Key);
                builder.Append(':');
                builder.Append(kv.Value.ToString("R", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same parsing rules as ParseCooldownData; only positive buffers are kept.
        /// </summary>
        private void ParseAiRecruitBufferData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            string[] entries = data.Split(new[] { ';' });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                int colon = entry.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string key = entry.Substring(0, colon);
                string value = entry.Substring(colon + 1);
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float buffer) && buffer > 0f)
                {
                    _aiRecruitBufferByVillage[key] = buffer;
                }
            }
        }

        /// <summary>
        /// Runs each hour in this order: create queued landlords, drop expired cooldowns, then
        /// complete a job whose end time, extra day included, has passed, even if the wait menu
        /// never finished it.
        /// </summary>
        private void OnHourlyTick()
        {
            ProcessPendingLandlords();
            PruneExpiredCooldowns();
            if (!IsFarmingInProgress)
            {
                return;
            }

            if (CampaignTime.Now.ToDays < _farmingEndDays)
            {
                return;
            }

            CompleteFarming();
        }

        /// <summary>
        /// Applies every reward for the stored job, then sets the cooldown and clears the job. The
        /// guard turns a second call from the other completion path into a no-op once
        /// ClearFarmingState has run. Rewards scale from _farmingGain truncated to int.
        /// </summary>
        private void CompleteFarming()
        {
            if (!IsFarmingInProgress)
            {
                return;
            }

            Settlement settlement = Settlement.Find(_farmingSettlementId);
            if (settlement != null && settlement.Village != null)
            {
                settlement.Village.Hearth += _farmingGain;
                InformationManager.DisplayMessage(new InformationMessage(
                    string.Format(VfLocalization.T("VillageFarming_Msg_Complete", "建设完成！{0} 的繁荣度增加了 {1}（当前户数 {2}）。"), settlement.Name, _farmingGain, (int)settlement.Village.Hearth),
                    Colors.Green));

                // Building gains create landlords at once, unlike recruitment gains, which are
                // queued.
                AddLandlordsByCumulativeGain(settlement, (int)_farmingGain);

                ItemObject item = settlement.Village.VillageType.PrimaryProduction;
                // Gives at least 1 item whenever the village has a primary product, even for a
                // gain of 0.
                int itemCount = CalculateItemCount((int)_farmingGain, item);
                if (item != null && itemCount > 0 && MobileParty.MainParty != null)
                {
                    MobileParty.MainParty.ItemRoster.AddToCounts(item, itemCount);
                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_Produce", "获得当地特产：{0} ×{1}（单价 {2}）"), item.Name, itemCount, item.Value),
                        Colors.Cyan));
                }

                int relation = CalculateRelation((int)_farmingGain);
                if (relation > 0)
                {
                    // Each living notable of the village is marked as met and gets the same
                    // relation bonus.
                    foreach (Hero notable in settlement.Notables)
                    {
                        if (notable != null && !notable.IsDead)
                        {
                            notable.SetHasMet();
                            ChangeRelationAction.ApplyPlayerRelation(notable, relation, false, false);
                        }
                    }

                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_Relation", "与村庄要人的好感度 +{0}"), relation),
                        Colors.Green));
                }

                // 与村庄/城镇领主的好感度（玩家自己领地除外）
                if (relation > 0)
                {
                    Clan ownerClan = settlement.OwnerClan;
                    Hero lord = null;
                    // No lord bonus when the village belongs to the player's clan or its owner
                    // clan has no leader.
                    if (ownerClan != null && ownerClan != Clan.PlayerClan && ownerClan.Leader != null)
                    {
                        lord = ownerClan.Leader;
                    }

                    if (lord != null && lord != Hero.MainHero && !lord.IsDead)
                    {
                        lord.SetHasMet();
                        ChangeRelationAction.ApplyPlayerRelation(lord, relation, false, false);
                        InformationManager.DisplayMessage(new InformationMessage(
                            string.Format(VfLocalization.T("VillageFarming_Msg_LordRelation", "与村庄领主 {0} 的好感度 +{1}"), lord.Name, relation),
                            Colors.Green));
                    }
                }

                int skillXp = CalculateSkillXp((int)_farmingGain);
                if (skillXp > 0)
                {
                    // A set, so the main hero, who may also appear as a hero in the party roster,
                    // gets XP only once.
                    HashSet<Hero> participants = new HashSet<Hero>();
                    if (Hero.MainHero != null)
                    {
                        participants.Add(Hero.MainHero);
                    }

                    if (MobileParty.MainParty != null)
                    {
                        TroopRoster roster = MobileParty.MainParty.MemberRoster;
                        foreach (TroopRosterElement element in roster.GetTroopRoster())
                        {
                            CharacterObject character = element.Character;
                            if (character != null && character.IsHero && character.HeroObject != null)
                            {
                                participants.Add(character.HeroObject);
                            }
                        }
                    }

                    foreach (Hero hero in participants)
                    {
                        if (hero != null && !hero.IsDead)
                        {
                            // Each participant gets the same amount in all five skills.
                            hero.AddSkillXp(DefaultSkills.TwoHanded, skillXp);
                            hero.AddSkillXp(DefaultSkills.Polearm, skillXp);
                            hero.AddSkillXp(DefaultSkills.Athletics, skillXp);
                            hero.AddSkillXp(DefaultSkills.Steward, skillXp);
                            hero.AddSkillXp(DefaultSkills.Engineering, skillXp);
                        }
                    }

                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_SkillXp", "队伍成员获得技能经验：双手武器、长杆武器、跑动、管理、工程 +{0}（共 {1} 人）"), skillXp, participants.Count),
                        Colors.Cyan));
                }

                int troopXp = CalculateTroopXp((int)_farmingGain);
                if (troopXp > 0)
                {
                    if (MobileParty.MainParty != null)
                    {
                        TroopRoster roster = MobileParty.MainParty.MemberRoster;
                        int affectedTypes = 0;
                        // XP goes once to each non-hero troop type with members, through
                        // AddXpToTroop; affectedTypes counts types, not soldiers.
                        foreach (TroopRosterElement element in roster.GetTroopRoster())
                        {
                            CharacterObject character = element.Character;
                            if (character != null && !character.IsHero && element.Number > 0)
                            {
                                roster.AddXpToTroop(character, troopXp);
                                affectedTypes++;
                            }
                        }

                        if (affectedTypes > 0)
                        {
                            InformationManager.DisplayMessage(new InformationMessage(
                                string.Format(VfLocalization.T("VillageFarming_Msg_TroopXp", "队伍士兵获得经验 +{0}（覆盖 {1} 类兵种）"), troopXp, affectedTypes),
                                Colors.Cyan));
                        }
                    }
                }

                if (MobileParty.MainParty != null)
                {
                    TroopRoster roster = MobileParty.MainParty.MemberRoster;
                    // Wounds come from the regulars healthy at completion. Example: 40 healthy
                    // regulars at 15% → 6 wounded. The Min keeps the count within the healthy
                    // number.
                    int healthyRegulars = roster.TotalRegulars - roster.TotalWoundedRegulars;
                    int woundedCount = Math.Min(CalculateWoundedCount((int)_farmingGain, healthyRegulars), Math.Max(0, healthyRegulars));
                    if (woundedCount > 0)
                    {
                        roster.WoundNumberOfNonHeroTroopsRandomly(woundedCount);
                        InformationManager.DisplayMessage(new InformationMessage(
                            string.Format(VfLocalization.T("VillageFarming_Msg_Wounded", "建设途中队伍里有 {0} 名士兵受伤（英雄除外）"), woundedCount),
                            Colors.Yellow));
                    }
                }

                float renown = CalculateRenown((int)_farmingGain);
                if (renown > 0 && Clan.PlayerClan != null)
                {
                    // Renown goes to the player clan here, with true as the second argument,
                    // whereas AI lords get false in OnAiLordRecruited.
                    Clan.PlayerClan.AddRenown(renown, true);
                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_Renown", "家族声望 +{0}"), renown.ToString("0.##")),
                        Colors.Green));
                }
            }
            else
            {
                // A vanished village gives only this message. No cooldown follows, because the
                // check below needs the settlement.
                InformationManager.DisplayMessage(new InformationMessage(
                    string.Format(VfLocalization.T("VillageFarming_Msg_NoVillage", "建设结束，但村庄 {0} 已不存在，本次没有获得任何奖励。"), _farmingVillageName),
                    Colors.Red));
            }

            int cd = GetSettings().CooldownDays;
            if (cd > 0 && settlement != null)
            {
                // The cooldown runs from completion, not from the start: completing at day 101.3
                // with 5 days blocks the village until 106.3.
                _cooldownEndDaysByVillage[settlement.StringId] = CampaignTime.Now.ToDays + cd;
            }

            ClearFarmingState();
        }

        private void ClearFarmingState()
        {
            // Resets only the job fields. Cooldowns, totals, buffers and pending landlords are
            // untouched.
            _farmingSettlementId = null;
            _farmingVillageName = null;
            _farmingGain = 0;
            _farmingStartDays = 0;
            _farmingEndDays = 0;
        }

        // ===== 地主系统 =====

        private void AddLandlordsByCumulativeGain(Settlement settlement, int gain)
        {
            // With the feature on, records the gain and creates one landlord per newly reached
            // tier at once. The message counts only landlords actually created, so a failed
            // creation just lowers that number.
            if (!GetSettings().EnableLandlord || settlement == null || settlement.Village == null || gain <= 0)
            {
                return;
            }

            int newTiers = GrantLandlordMilestones(settlement, gain);
            if (newTiers <= 0)
            {
                return;
            }

            int created = 0;
            for (int i = 0; i < newTiers; i++)
            {
                if (CreateLandlordInVillage(settlement))
                {
                    created++;
                }
            }

            if (created > 0)
            {
                InformationManager.DisplayMessage(new InformationMessage(
                    string.Format(VfLocalization.T("VillageFarming_Msg_Landlord", "村庄 {0} 累计建设繁荣度达到 {1}，新增地主 {2} 名！"), settlement.Name, GetCumulativeGain(settlement.StringId), created),
                    Colors.Green));
            }
        }

        // 把这次增量计入累计值，并返回新解锁的地主档位数（不立即创建NPC）
        private int GrantLandlordMilestones(Settlement settlement, int gain)
        {
            if (settlement == null || settlement.Village == null || gain <= 0)
            {
                return 0;
            }

            // Compares tier counts before and after, so one large gain can unlock several tiers.
            // Example with tiers 100/300/600: 250 + 400 = 650 goes from 1 to 3 tiers and returns
            // 2. The new total is stored even when no tier is crossed.
            int previous = GetCumulativeGain(settlement.StringId);
            int updated = previous + gain;
            int tiersBefore = GetMilestoneCount(previous);
            int tiersAfter = GetMilestoneCount(updated);

            _cumulativeGainByVillage[settlement.StringId] = updated;
            return tiersAfter - tiersBefore;
        }

        // 只记账、不立即创建地主NPC（用于招兵）
        private void QueueLandlordsByCumulativeGain(Settlement settlement, int gain)
        {
            // Newly earned tiers add to any count already pending for the village, so several
            // recruitments before the next tick accumulate.
            if (!GetSettings().EnableLandlord || settlement == null || settlement.Village == null || gain <= 0)
            {
                return;
            }

            int newTiers = GrantLandlordMilestones(settlement, gain);
            if (newTiers <= 0)
            {
                return;
            }

            int existing;
            _pendingLandlordGrantsByVillage.TryGetValue(settlement.StringId, out existing);
            _pendingLandlordGrantsByVillage[settlement.StringId] = existing + newTiers;
        }

        // 在 HourlyTick 中创建之前排队的地主
        private void ProcessPendingLandlords()
        {
            if (_pendingLandlordGrantsByVillage.Count == 0)
            {
                return;
            }

            // A copy is taken and the dictionary cleared before creating, so each queued grant is
            // used once. Entries for missing villages and failed creations are dropped, not
            // retried.
            List<KeyValuePair<string, int>> pending = new List<KeyValuePair<string, int>>(_pendingLandlordGrantsByVillage);
            _pendingLandlordGrantsByVillage.Clear();

            for (int i = 0; i < pending.Count; i++)
            {
                Settlement village = Settlement.Find(pending[i].Key);
                if (village == null || village.Village == null)
                {
                    continue;
                }

                int created = 0;
                for (int j = 0; j < pending[i].Value; j++)
                {
                    if (CreateLandlordInVillage(village))
                    {
                        created++;
                    }
                }

                if (created > 0)
                {
                    InformationManager.DisplayMessage(new InformationMessage(
                        string.Format(VfLocalization.T("VillageFarming_Msg_Landlord", "村庄 {0} 累计建设繁荣度达到 {1}，新增地主 {2} 名！"), village.Name, GetCumulativeGain(village.StringId), created),
                        Colors.Green));
                }
            }
        }

        /// <summary>
        /// Integer counts in the same id:value;... layout as the other save strings.
        /// </summary>
        private string SerializePendingLandlordData()
        {
            if (_pendingLandlordGrantsByVillage.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, int> kv in _pendingLandlordGrantsByVillage)
            {
                if (builder.Length > 0) builder.Append(';');
                builder.Append(kv.Key);
                builder.Append(':');
                builder.Append(kv.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only positive counts are restored; the other parsing rules match ParseCooldownData.
        /// </summary>
        private void ParsePendingLandlordData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            string[] entries = data.Split(new[] { ';' });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                int colon = entry.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string key = entry.Substring(0, colon);
                string value = entry.Substring(colon + 1);
                int count;
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out count) && count > 0)
                {
                    _pendingLandlordGrantsByVillage[key] = count;
                }
            }
        }

        private int GetCumulativeGain(string settlementId)
        {
            // A village never credited counts as 0.
            return _cumulativeGainByVillage.TryGetValue(settlementId, out int value) ? value : 0;
        }

        // 累计繁荣度已达到的里程档位数量（0~3）
        private int GetMilestoneCount(int cumulativeGain)
        {
            // The tiers are sorted so the three settings may come in any order, then the tiers at
            // or below the total are counted. Example: tiers 300/100/600 with a total of 300 → 2.
            Settings settings = GetSettings();
            int[] tiers = { settings.LandlordTier1, settings.LandlordTier2, settings.LandlordTier3 };
            Array.Sort(tiers);

            int count = 0;
            for (int i = 0; i < tiers.Length; i++)
            {
                if (cumulativeGain >= tiers[i])
                {
                    count++;
                }
            }

            return count;
        }

        // 下一个尚未达成的里程档位，若已全部达成则返回 -1
        private int GetNextMilestone(int cumulativeGain)
        {
            // Returns the first sorted tier above the total, so tiers 100/300/600 with a total of
            // 300 give 600.
            Settings settings = GetSettings();
            int[] tiers = { settings.LandlordTier1, settings.LandlordTier2, settings.LandlordTier3 };
            Array.Sort(tiers);
            for (int i = 0; i < tiers.Length; i++)
            {
                if (cumulativeGain < tiers[i])
                {
                    return tiers[i];
                }
            }

            return -1;
        }

        /// <summary>
        /// Integer totals in the same id:value;... layout.
        /// </summary>
        private string SerializeCumulativeData()
        {
            if (_cumulativeGainByVillage.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, int> kv in _cumulativeGainByVillage)
            {
                if (builder.Length > 0) builder.Append(';');
                builder.Append(kv.Key);
                builder.Append(':');
                builder.Append(kv.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only positive totals are restored; the other parsing rules match ParseCooldownData.
        /// </summary>
        private void ParseCumulativeData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            string[] entries = data.Split(new[] { ';' });
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }

                int colon = entry.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string key = entry.Substring(0, colon);
                string value = entry.Substring(colon + 1);
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int gain) && gain > 0)
                {
                    _cumulativeGainByVillage[key] = gain;
                }
            }
        }

        /// <summary>
        /// Creates a landlord notable for the village and makes sure it holds the landlord
        /// occupation, is active and sits in its home settlement, or in the given village when it
        /// has none. It is then marked as met. Any exception gives false, so callers count one
        /// fewer landlord.
        /// </summary>
        private bool CreateLandlordInVillage(Settlement settlement)
        {
            try
            {
                Hero hero = HeroCreator.CreateNotable(Occupation.Landlord, settlement);
                if (hero == null)
                {
                    return false;
                }

                if (hero.Occupation != Occupation.Landlord)
                {
                    hero.SetNewOccupation(Occupation.Landlord);
                }

                if (!hero.IsActive)
                {
                    hero.ChangeState(Hero.CharacterStates.Active);
                }

                if (hero.CurrentSettlement == null || hero.CurrentSettlement != settlement)
                {
                    Settlement targetSettlement = hero.HomeSettlement != null ? hero.HomeSettlement : settlement;
                    EnterSettlementAction.ApplyForCharacterOnly(hero, targetSettlement);
                }

                hero.SetHasMet();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private Settings GetSettings()
        {
            // Reads the global MCM settings. When the instance is null, a fresh Settings with its
            // defaults is built on each call.
            Settings settings = GlobalSettings<Settings>.Instance;
            if (settings == null)
            {
                return new Settings();
            }

            return settings;
        }

        private int GetHealthySoldierCount()
        {
            if (MobileParty.MainParty == null || MobileParty.MainParty.MemberRoster == null)
            {
                return 0;
            }

            TroopRoster roster = MobileParty.MainParty.MemberRoster;
            // Counts healthy non-hero troops as total healthy minus healthy heroes. Example: 50
            // healthy with 3 heroes, one of them wounded → 50 − 2 = 48. The result is floored at
            // 0.
            int healthyHeroes = roster.TotalHeroes - roster.TotalWoundedHeroes;
            int healthySoldiers = roster.TotalHealthyCount - Math.Max(0, healthyHeroes);

            return Math.Max(0, healthySoldiers);
        }

        private int CalculateGain(int troopCount)
        {
            Settings settings = GetSettings();
            // TroopsPerHearth is raised to at least 1 to avoid dividing by zero. Example: 48
            // troops, 10 per hearth, multiplier 1.5 → 4.8 × 1.5 = 7.2 → 7.
            int troopsPerHearth = Math.Max(1, settings.TroopsPerHearth);
            float gain = (troopCount / (float)troopsPerHearth) * settings.HearthGainMultiplier;
            return Math.Max(0, (int)Math.Floor(gain));
        }

        // 兜底保证至少给1个，避免低繁荣度或高单价时算出0
        private int CalculateItemCount(int gain, ItemObject primary)
        {
            if (primary == null)
            {
                return 0;
            }

            // count = floor(gain × ItemMultiplier ÷ price), with the price raised to at least 1.
            // Example: gain 7, multiplier 100, price 30 → 700 ÷ 30 → 23.
            float amount = gain * GetSettings().ItemMultiplier;
            int value = Math.Max(1, primary.Value);
            int count = (int)Math.Floor(amount / value);
            return Math.Max(1, count);
        }

        private int CalculateRelation(int gain)
        {
            // Relation, skill XP and troop XP are each gain times their setting, floored at 0; for
            // example, gain 7 with multiplier 2 → 14.
            return Math.Max(0, gain * GetSettings().RelationMultiplier);
        }

        private int CalculateSkillXp(int gain)
        {
            return Math.Max(0, gain * GetSettings().SkillXpMultiplier);
        }

        private int CalculateTroopXp(int gain)
        {
            return Math.Max(0, gain * GetSettings().TroopXpMultiplier);
        }

        private float CalculateWoundPercent(int gain)
        {
            // The gain argument does not affect the result. WoundChancePercent becomes a fraction
            // clamped to 0–1, so 15 → 0.15 and 150 → 1.
            float percent = GetSettings().WoundChancePercent / 100f;
            return Math.Min(1f, Math.Max(0f, percent));
        }

        private int CalculateWoundedCount(int gain, int healthySoldiers)
        {
            float percent = CalculateWoundPercent(gain);
            // floor(fraction × healthy), for example 0.15 × 48 = 7.2 → 7; a negative count is
            // treated as 0.
            return (int)Math.Floor(percent * Math.Max(0, healthySoldiers));
        }

        private float CalculateRenown(int gain)
        {
            // Renown is gain × RenownMultiplier and is never returned below 0.
            float renown = gain * GetSettings().RenownMultiplier;
            return Math.Max(0f, renown);
        }
    }
}
