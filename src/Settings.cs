/*
 * Declares the mod's global MCM options, saved as JSON under the VillageFarming folder and read
 * through the inherited static Instance. Each property's attribute sets its slider range, display
 * format, group and order. Each label begins with an {=ID} key that VfLocalization registers in
 * Chinese or English, and the Chinese text after the key is the fallback. UseEnglish is the switch
 * VfLocalization reads to choose the language, so changing it changes every label here.
 */
using MCM.Abstractions.Attributes;
using MCM.Abstractions.Attributes.v2;
using MCM.Abstractions.Base.Global;

namespace VillageFarming
{
    /// <summary>
    /// MCM 设置页：支持中英文切换（菜单/提示文本也会随之切换）；
    /// 冷却可设 0 表示无冷却。
    /// </summary>
    public class Settings : AttributeGlobalSettings<Settings>
    {
        /// <summary>
        /// Id identifies this settings instance to MCM; FolderName and FormatType together decide
        /// where and in what form the values are stored.
        /// </summary>
        public override string Id => "VillageFarming";
        public override string DisplayName => "村庄建设 / Village Construction";
        public override string FolderName => "VillageFarming";
        public override string FormatType => "json";

        // ---------------- 基础 ----------------
        [SettingPropertyGroup("{=VillageFarming_GroupBase}基础设置")]
        [SettingPropertyInteger("{=VillageFarming_Hours}建设耗时（小时）", 1, 24, "0", Order = 0)]
        public int FarmingHours { get; set; } = 6;

        /// <summary>
        /// Unlike FarmingHours, which runs 1 to 24, this range starts at 0, and the class summary
        /// treats 0 as no cooldown.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupBase}基础设置")]
        [SettingPropertyInteger("{=VillageFarming_Cooldown}完成后的冷却时间（天）", 0, 30, "0", Order = 1)]
        public int CooldownDays { get; set; } = 15;

        // ---------------- 奖励相关 ----------------
        [SettingPropertyGroup("{=VillageFarming_GroupProsperity}繁荣度")]
        [SettingPropertyInteger("{=VillageFarming_TroopsPerHearth}每多少名士兵增加1点繁荣度", 1, 200, "0", Order = 0)]
        public int TroopsPerHearth { get; set; } = 50;

        /// <summary>
        /// A float slider shown with one decimal place, limited to 1 through 10.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupProsperity}繁荣度")]
        [SettingPropertyFloatingInteger("{=VillageFarming_Multiplier}繁荣度倍率", 1f, 10f, "0.0", Order = 1)]
        public float HearthGainMultiplier { get; set; } = 1f;

        /// <summary>
        /// Float range 1 to 1000 with a default of 10, shown with one decimal place.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyFloatingInteger("{=VillageFarming_ItemMultiplier}特产价值系数", 1f, 1000f, "0.0", Order = 0)]
        public float ItemMultiplier { get; set; } = 10f;

        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyInteger("{=VillageFarming_RelationMultiplier}要人好感度倍率", 1, 100, "0", Order = 1)]
        public int RelationMultiplier { get; set; } = 1;

        /// <summary>
        /// This and TroopXpMultiplier have a minimum of 0, while RelationMultiplier starts at 1, so
        /// only the two XP multipliers can be set to zero.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyInteger("{=VillageFarming_SkillXp}技能经验倍率", 0, 100, "0", Order = 2)]
        public int SkillXpMultiplier { get; set; } = 1;

        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyInteger("{=VillageFarming_TroopXp}士兵经验倍率", 0, 100, "0", Order = 3)]
        public int TroopXpMultiplier { get; set; } = 1;

        /// <summary>
        /// Stored as a percentage, so 5 means 5%, and it is capped at 20.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyFloatingInteger("{=VillageFarming_WoundChance}士兵受伤几率（%）", 0f, 20f, "0.0", Order = 4)]
        public float WoundChancePercent { get; set; } = 5f;

        [SettingPropertyGroup("{=VillageFarming_GroupRewards}奖励")]
        [SettingPropertyFloatingInteger("{=VillageFarming_RenownMultiplier}家族声望倍率", 0f, 100f, "0.0", Order = 5)]
        public float RenownMultiplier { get; set; } = 1f;

        // ---------------- 地主 ----------------
        [SettingPropertyGroup("{=VillageFarming_GroupLandlord}地主")]
        [SettingPropertyBool("{=VillageFarming_EnableLandlord}累计繁荣度达标时增加地主", Order = 0)]
        public bool EnableLandlord { get; set; } = true;

        /// <summary>
        /// The three tiers are separate settings, each bounded 1 to 10000; only their defaults of
        /// 100, 300 and 500 are in rising order, and nothing here links one tier to another.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupLandlord}地主")]
        [SettingPropertyInteger("{=VillageFarming_LandlordTier1}地主档位一（累计繁荣度）", 1, 10000, "0", Order = 1)]
        public int LandlordTier1 { get; set; } = 100;

        [SettingPropertyGroup("{=VillageFarming_GroupLandlord}地主")]
        [SettingPropertyInteger("{=VillageFarming_LandlordTier2}地主档位二（累计繁荣度）", 1, 10000, "0", Order = 2)]
        public int LandlordTier2 { get; set; } = 300;

        [SettingPropertyGroup("{=VillageFarming_GroupLandlord}地主")]
        [SettingPropertyInteger("{=VillageFarming_LandlordTier3}地主档位三（累计繁荣度）", 1, 10000, "0", Order = 3)]
        public int LandlordTier3 { get; set; } = 500;

        // ---------------- 其他 ----------------
        [SettingPropertyGroup("{=VillageFarming_GroupOther}其他")]
        [SettingPropertyFloatingInteger("{=VillageFarming_AiRecruitMultiplier}AI领主招兵繁荣度系数", 0f, 10f, "0.0", Order = 0)]
        public float AiRecruitProsperityMultiplier { get; set; } = 1f;

        /// <summary>
        /// Minimum 1, whereas AiRecruitProsperityMultiplier above starts at 0.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupOther}其他")]
        [SettingPropertyFloatingInteger("{=VillageFarming_AiRecruitRenown}AI领主招兵额外家族声望", 1f, 10f, "0.0", Order = 1)]
        public float AiRecruitRenown { get; set; } = 1f;

        /// <summary>
        /// Order 3 puts it after UseEnglish, which has Order 2, within the Other group, even though
        /// it is declared first.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupOther}其他")]
        [SettingPropertyBool("{=VillageFarming_ShowAiRecruitMessages}显示AI领主招兵提示消息", Order = 3)]
        public bool ShowAiRecruitMessages { get; set; } = true;

        /// <summary>
        /// Has no initializer, so it defaults to false and the interface starts in Chinese;
        /// VfLocalization.GetUseEnglish reads it.
        /// </summary>
        [SettingPropertyGroup("{=VillageFarming_GroupOther}其他")]
        [SettingPropertyBool("{=VillageFarming_UseEnglish}英文界面 / English UI", Order = 2)]
        public bool UseEnglish { get; set; }
    }
}
