// Replaces MCM's settings API so the mod builds and runs without MCM: only the attributes and the
// settings base that the mod uses. This is not MCM's code.
using System;

namespace MCM.Abstractions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingPropertyGroupAttribute : Attribute
    {
        public SettingPropertyGroupAttribute(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
    }

    /// <summary>What every setting on the page has: its label ("{=id}text"), its slider's range and its place.</summary>
    public abstract class SettingPropertyAttribute : Attribute
    {
        protected SettingPropertyAttribute(string displayName, double minValue, double maxValue)
        {
            DisplayName = displayName;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public string DisplayName { get; }

        public double MinValue { get; }

        public double MaxValue { get; }

        public int Order { get; set; }
    }
}

namespace MCM.Abstractions.Attributes.v2
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingPropertyIntegerAttribute : SettingPropertyAttribute
    {
        public SettingPropertyIntegerAttribute(string displayName, int minValue, int maxValue, string valueFormat)
            : base(displayName, minValue, maxValue)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingPropertyFloatingIntegerAttribute : SettingPropertyAttribute
    {
        public SettingPropertyFloatingIntegerAttribute(string displayName, float minValue, float maxValue, string valueFormat)
            : base(displayName, minValue, maxValue)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingPropertyBoolAttribute : SettingPropertyAttribute
    {
        public SettingPropertyBoolAttribute(string displayName)
            : base(displayName, 0, 1)
        {
        }
    }
}

namespace MCM.Abstractions.Base.Global
{
    /// <summary>The one settings object of type T, created on first use and kept in memory.</summary>
    public abstract class GlobalSettings<T> where T : GlobalSettings<T>, new()
    {
        private static T _instance;

        public static T Instance => _instance ?? (_instance = new T());

        public abstract string Id { get; }

        public abstract string DisplayName { get; }

        public virtual string FolderName => string.Empty;

        public virtual string FormatType => "json";
    }

    public abstract class AttributeGlobalSettings<T> : GlobalSettings<T> where T : GlobalSettings<T>, new()
    {
    }
}
