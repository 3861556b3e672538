/*
 * Builds an in-memory XML list of string entries, each with an id and a text in the language
 * chosen by Settings.UseEnglish, and passes each entry to TaleWorlds' LocalizedTextManager through
 * a reflected DeserializeStrings call. T and MenuText both call EnsureRegistered first, so every
 * lookup rebuilds and re-registers the whole table with the current language and no state is
 * cached between calls. T returns the translated text or the caller's Chinese fallback. MenuText
 * returns the {=ID}text form that the game resolves later, with the same Chinese fallback after
 * the key.
 */
using System.Reflection;
using System.Xml;
using MCM.Abstractions.Base.Global;
using TaleWorlds.Localization;

namespace VillageFarming
{
    /// <summary>
    /// 运行时把本 Mod 的本地化条目注册到 TaleWorlds 的本地化系统：
    /// （1）{=ID} 格式的菜单文本、（2）GetTranslatedText 查询的提示文本。
    /// 语言取自 MCM 的 UseEnglish 开关，每次查询时重新注册。
    /// </summary>
    public static class VfLocalization
    {
        /// <summary>
        /// Also used on its own by callers that need to know the active language without looking up
        /// a string.
        /// </summary>
        public static bool GetUseEnglish()
        {
            // Instance can be null before MCM has loaded the settings, and that case yields false,
            // meaning Chinese.
            var s = Settings.Instance;
            return s != null && s.UseEnglish;
        }

        public static void EnsureRegistered()
        {
            // No caching or change check: every call rebuilds the XML and makes one reflective
            // invoke per entry, which is why a change to UseEnglish shows up on the very next
            // lookup.
            Register(GetUseEnglish());
        }

        /// <summary>供提示消息查询翻译文本（ID 已注册到本地化系统）</summary>
        public static string T(string id, string zh)
        {
            // Registering first makes the lookup below use the language selected at this moment
            // rather than the one from an earlier call.
            EnsureRegistered();
            // The null first argument is passed as is; if the lookup returns null, for example
            // because registration returned early, the Chinese text supplied by the caller is
            // returned instead.
            return LocalizedTextManager.GetTranslatedText(null, id) ?? zh;
        }

        /// <summary>供菜单文本使用的 {=ID}文本 格式</summary>
        public static string MenuText(string id, string zh)
        {
            EnsureRegistered();
            // For example, MenuText("VillageFarming_Yes", "是，开始建设") returns
            // "{=VillageFarming_Yes}是，开始建设", and the text after the closing brace is what appears
            // when the ID is not found.
            return "{=" + id + "}" + zh;
        }

        /// <summary>
        /// Creates a new document on each call, so entries from an earlier call are never reused,
        /// and the text of every entry depends only on useEnglish.
        /// </summary>
        private static void Register(bool useEnglish)
        {
            // All entries hang under a single "strings" root, and only its children are passed on
            // below.
            var xml = new XmlDocument();
            var root = xml.CreateElement("strings");
            xml.AppendChild(root);

            // ---------- MCM 设置页文本 ----------
            AddString(xml, root, "VillageFarming_GroupBase", useEnglish ? "Basic" : "基础设置");
            // These IDs must match the {=...} keys in the Settings attributes character for
            // character, or MCM shows the Chinese text written after the key.
            AddString(xml, root, "VillageFarming_GroupProsperity", useEnglish ? "Prosperity" : "繁荣度");
            AddString(xml, root, "VillageFarming_GroupRewards", useEnglish ? "Rewards" : "奖励");
            AddString(xml, root, "VillageFarming_GroupLandlord", useEnglish ? "Landlords" : "地主");
            AddString(xml, root, "VillageFarming_GroupOther", useEnglish ? "Other" : "其他");
            // The switch's own label is also translated, so it reads "English UI" once English is
            // selected.
            AddString(xml, root, "VillageFarming_UseEnglish", useEnglish ? "English UI" : "英文界面");
            AddString(xml, root, "VillageFarming_ShowAiRecruitMessages", useEnglish ? "Show AI Lord Recruit Messages" : "显示AI领主招兵提示消息");
            AddString(xml, root, "VillageFarming_Hours", useEnglish ? "Construction Duration (Hours)" : "建设耗时（小时）");
            AddString(xml, root, "VillageFarming_TroopsPerHearth", useEnglish ? "Soldiers per Prosperity Point" : "每多少名士兵增加1点繁荣度");
            AddString(xml, root, "VillageFarming_Multiplier", useEnglish ? "Prosperity Multiplier" : "繁荣度倍率");
            AddString(xml, root, "VillageFarming_ItemMultiplier", useEnglish ? "Produce Value Multiplier" : "特产价值系数");
            AddString(xml, root, "VillageFarming_RelationMultiplier", useEnglish ? "Relation Multiplier" : "要人好感度倍率");
            AddString(xml, root, "VillageFarming_Cooldown", useEnglish ? "Cooldown Duration (Days)" : "完成后的冷却时间（天）");
            AddString(xml, root, "VillageFarming_SkillXp", useEnglish ? "Skill XP Multiplier" : "技能经验倍率");
            AddString(xml, root, "VillageFarming_TroopXp", useEnglish ? "Troop XP Multiplier" : "士兵经验倍率");
            AddString(xml, root, "VillageFarming_WoundChance", useEnglish ? "Soldier Wound Chance (%)" : "士兵受伤几率（%）");
            AddString(xml, root, "VillageFarming_RenownMultiplier", useEnglish ? "Renown Multiplier" : "家族声望倍率");
            AddString(xml, root, "VillageFarming_EnableLandlord", useEnglish ? "Add Landlord on Cumulative Prosperity Milestones" : "累计繁荣度达标时增加地主");
            AddString(xml, root, "VillageFarming_LandlordTier1", useEnglish ? "Landlord Milestone 1 (Cumulative Prosperity)" : "地主档位一（累计繁荣度）");
            AddString(xml, root, "VillageFarming_LandlordTier2", useEnglish ? "Landlord Milestone 2 (Cumulative Prosperity)" : "地主档位二（累计繁荣度）");
            AddString(xml, root, "VillageFarming_LandlordTier3", useEnglish ? "Landlord Milestone 3 (Cumulative Prosperity)" : "地主档位三（累计繁荣度）");
            AddString(xml, root, "VillageFarming_AiRecruitMultiplier", useEnglish ? "AI Lord Recruit Prosperity Multiplier" : "AI领主招兵繁荣度系数");
            AddString(xml, root, "VillageFarming_AiRecruitRenown", useEnglish ? "AI Lord Recruit Bonus Clan Renown" : "AI领主招兵额外家族声望");

            // ---------- 菜单与对话文本 ----------
            AddString(xml, root, "VillageFarming_Start", useEnglish ? "Village Construction{COOLDOWN_SUFFIX}" : "村庄建设{COOLDOWN_SUFFIX}");
            // 确认文本
            AddString(xml, root, "VillageFarming_ConfirmText", useEnglish ? 
                "You want your soldiers to construct in {FARM_VILLAGE}?\nEstimated duration: {FARM_HOURS} hour(s). Time will fast-forward to completion.\nRewards on completion:\n- Village prosperity +{FARM_GAIN} (based on {FARM_TROOPS} healthy soldiers)\n- Local produce: {FARM_ITEM} x{FARM_ITEM_COUNT} (unit price {FARM_ITEM_PRICE})\n- Relation with village notables +{FARM_RELATION} (village lord also +{FARM_RELATION}, unless you own the village)\n- Party members skill XP: Two-Handed / Polearm / Athletics / Steward / Engineering +{FARM_XP}\n- Party troops gain XP: +{FARM_TROOP_XP} (per troop type)\n- About {FARM_WOUNDED} soldiers will be wounded (~{FARM_WOUND_PCT}%, heroes excluded)\n- Clan renown +{FARM_RENOWN}\n{FARM_COOLDOWN_TEXT}\n{FARM_CUMULATIVE}" :
                "你要带领士兵在 {FARM_VILLAGE} 建设村庄吗？\n预计耗时 {FARM_HOURS} 小时，确认后时间将自动快进到完成。\n完成奖励：\n- 村庄繁荣度 +{FARM_GAIN}（按当前 {FARM_TROOPS} 名健康士兵计算）\n- 获得当地特产：{FARM_ITEM} ×{FARM_ITEM_COUNT}（单价 {FARM_ITEM_PRICE}，数量=繁荣度×价值系数÷单价，最少1个）\n- 与村庄要人好感度 +{FARM_RELATION}（领主同样 +{FARM_RELATION}，玩家领地除外）\n- 队伍成员技能经验：双手/长杆/跑动/管理/工程 +{FARM_XP}\n- 队伍士兵获得经验：+{FARM_TROOP_XP}（每类兵种）\n- 队伍中约 {FARM_WOUNDED} 名士兵会受伤（约 {FARM_WOUND_PCT}%，NPC 除外）\n- 家族声望 +{FARM_RENOWN}\n{FARM_COOLDOWN_TEXT}\n{FARM_CUMULATIVE}");
            // Named placeholders such as {FARM_VILLAGE} and {COOLDOWN_SUFFIX} in the entries above
            // remain in the registered text as named variables, unlike the numbered {0} slots used
            // by the suffix and message templates below.
            AddString(xml, root, "VillageFarming_Yes", useEnglish ? "Yes, Start Construction" : "是，开始建设");
            AddString(xml, root, "VillageFarming_No", useEnglish ? "No, Forget It" : "否，算了");
            AddString(xml, root, "VillageFarming_Cancel", useEnglish ? "Cancel Construction" : "取消建设");
            // Uses the same {FARM_VILLAGE} variable as the confirmation text.
            AddString(xml, root, "VillageFarming_WaitText", useEnglish ? "Your soldiers are constructing in {FARM_VILLAGE}. Please wait..." : "你的士兵正在 {FARM_VILLAGE} 建设村庄，请稍候…");
            // 后缀模板
            AddString(xml, root, "VillageFarming_CooldownSuffix", useEnglish ? " (Cooldown {0} days)" : "（冷却中 {0} 天）");
            // The English form starts with a space and the Chinese form uses full-width brackets
            // without one, so either can be appended straight to the Start text, giving for
            // example "Village Construction (Resume: 3 hours left)" or "村庄建设（继续建设：剩余 3 小时）".
            AddString(xml, root, "VillageFarming_ResumeSuffix", useEnglish ? " (Resume: {0} hours left)" : "（继续建设：剩余 {0} 小时）");
            // Has no {0} slot, unlike ResumeSuffix, so it needs no formatting argument.
            AddString(xml, root, "VillageFarming_ResumeNow", useEnglish ? " (Resume: finishing soon)" : "（继续建设：即将完成）");
            // 冷却后缀片段（确认文本 {FARM_COOLDOWN_TEXT} 部分）
            AddString(xml, root, "VillageFarming_CooldownAfter", useEnglish ? "Cooldown {0} days after completion" : "完成后冷却 {0} 天");
            // Takes no argument, unlike CooldownAfter, which takes the day count as {0}.
            AddString(xml, root, "VillageFarming_NoCooldown", useEnglish ? "No cooldown after completion" : "完成后无冷却");

            // ---------- 提示消息（通过 ID 查询）----------
            AddString(xml, root, "VillageFarming_Msg_Cooldown", useEnglish
                ? "This village is still on cooldown ({0} day(s) remaining). Construction cannot start."
                : "该村庄仍在冷却中（剩余 {0} 天），无法开始建设。");
            // {0} is the number of hours; the English form uses hour(s) so the wording fits any
            // count.
            AddString(xml, root, "VillageFarming_Msg_Started", useEnglish
                ? "Construction started! It will be completed in {0} hour(s). Time will fast-forward."
                : "已开始建设！{0} 小时后完成，时间将自动快进。");
            AddString(xml, root, "VillageFarming_Msg_Cancelled", useEnglish
                ? "Construction cancelled. No rewards were granted this time."
                : "已取消建设，本次未获得任何奖励。");
            // Three slots in the same order in both languages: the village name, the prosperity
            // gained, then the current hearth count.
            AddString(xml, root, "VillageFarming_Msg_Complete", useEnglish
                ? "Construction complete! {0}'s prosperity increased by {1} (current hearths: {2})."
                : "建设完成！{0} 的繁荣度增加了 {1}（当前户数 {2}）。");
            // 累计繁荣度行（不含冷却，冷却由 {FARM_COOLDOWN_TEXT} 负责）
            AddString(xml, root, "VillageFarming_CumulativeLine", useEnglish
                ? "Cumulative prosperity in this village (construction + recruitment): {0} (next milestone {1}, {2} to go)"
                : "该村庄累计繁荣度（建设+招兵）：{0}（下一档位 {1}，还差 {2}）");
            // Has only the {0} total, while CumulativeLine also takes the next milestone and the
            // remaining amount as {1} and {2}.
            AddString(xml, root, "VillageFarming_CumulativeAllDone", useEnglish
                ? "Cumulative prosperity in this village (construction + recruitment): {0} (all landlord milestones reached)"
                : "该村庄累计繁荣度（建设+招兵）：{0}（地主档位已全部达成）");
            // Slots are the village name, the cumulative prosperity reached, and the number of
            // landlords added, in that order.
            AddString(xml, root, "VillageFarming_Msg_Landlord", useEnglish
                ? "Village {0} cumulative construction prosperity reached {1}: gained {2} new landlord(s)!"
                : "村庄 {0} 累计建设繁荣度达到 {1}，新增地主 {2} 名！");
            // Both versions take the arguments in the same order: lord, village, count, prosperity.
            // Callers must pass them in that order.
            AddString(xml, root, "VillageFarming_Msg_AiRecruit", useEnglish
                ? "Lord {0} recruited {2} soldier(s) in {1}: village prosperity +{3} (recruitment bonus)"
                : "领主 {0} 在 {1} 招募了 {2} 名士兵，村庄繁荣度 +{3}（招兵奖励）");
            // Two slots: the lord's name and the renown gained.
            AddString(xml, root, "VillageFarming_Msg_AiRecruitRenown", useEnglish
                ? "Lord {0} recruited in a village: clan renown +{1} (recruitment bonus)"
                : "领主 {0} 在村庄招兵，其家族声望 +{1}（招兵奖励）");
            // Slots are the item name, the count and the unit price, matching the order in the
            // confirmation text.
            AddString(xml, root, "VillageFarming_Msg_Produce", useEnglish
                ? "Obtained local produce: {0} x{1} (unit price {2})"
                : "获得当地特产：{0} ×{1}（单价 {2}）");
            AddString(xml, root, "VillageFarming_Msg_Relation", useEnglish
                ? "Relation with village notables +{0}"
                : "与村庄要人的好感度 +{0}");
            // The lord's name comes first and the amount second, the reverse of the single-slot
            // notables message above.
            AddString(xml, root, "VillageFarming_Msg_LordRelation", useEnglish
                ? "Relation with village lord {0} +{1}"
                : "与村庄领主 {0} 的好感度 +{1}");
            // {0} is the XP per skill and {1} is the number of heroes who received it.
            AddString(xml, root, "VillageFarming_Msg_SkillXp", useEnglish
                ? "Party members gained skill XP: Two-Handed, Polearm, Athletics, Steward, Engineering +{0} ({1} heroes)"
                : "队伍成员获得技能经验：双手武器、长杆武器、跑动、管理、工程 +{0}（共 {1} 人）");
            AddString(xml, root, "VillageFarming_Msg_TroopXp", useEnglish
                ? "Party troops gained XP +{0} ({1} troop types)"
                : "队伍士兵获得经验 +{0}（覆盖 {1} 类兵种）");
            // Single slot for the wounded count; both languages state that heroes are excluded.
            AddString(xml, root, "VillageFarming_Msg_Wounded", useEnglish
                ? "{0} soldiers were wounded during construction (heroes excluded)"
                : "建设途中队伍里有 {0} 名士兵受伤（英雄除外）");
            AddString(xml, root, "VillageFarming_Msg_Renown", useEnglish
                ? "Clan renown +{0}"
                : "家族声望 +{0}");
            // {0} is the village name; the message states that no rewards were given.
            AddString(xml, root, "VillageFarming_Msg_NoVillage", useEnglish
                ? "Construction ended, but village {0} no longer exists. No rewards were granted."
                : "建设结束，但村庄 {0} 已不存在，本次没有获得任何奖励。");

            // 注册到 TaleWorlds 的本地化系统
            var deserialize = typeof(LocalizedTextManager).GetMethod(
                "DeserializeStrings", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // GetMethod searches both public and non-public static methods, so the method is found
            // whatever its visibility; it returns null only when no method by that name exists,
            // and then nothing is registered.
            if (deserialize == null)
            {
                return; // 兜底：注册失败时提示内容退回纯中文
            }
            // Entries are passed one string element at a time, in the order AddString appended
            // them; the root element itself is never passed.
            foreach (XmlNode node in root.ChildNodes)
            {
                // Each element is the first argument and null the second. If an invoke throws, the
                // exception arrives wrapped in a TargetInvocationException and the entries after
                // it are not registered on that call.
                deserialize.Invoke(null, new object[] { node, null });
            }
        }

        /// <summary>
        /// Produces an element of the form &lt;string id="..." text="..."/&gt;. The document is
        /// never written out as text, so newlines and braces in the text reach the deserializer
        /// exactly as they were written.
        /// </summary>
        private static void AddString(XmlDocument document, XmlElement root, string id, string text)
        {
            var el = document.CreateElement("string");
            el.SetAttribute("id", id);
            el.SetAttribute("text", text);
            // Append order sets the order in which the loop in Register passes the entries on.
            root.AppendChild(el);
        }
    }
}
