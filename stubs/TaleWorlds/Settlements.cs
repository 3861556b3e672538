// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Settlement : MBObjectBase
    {
        /// <summary>Every settlement of the world, as the host built it.</summary>
        public static readonly List<Settlement> All = new List<Settlement>();

        public Settlement(string stringId, string name, Village village, Clan ownerClan)
            : base(stringId)
        {
            Name = new TextObject(name);
            Village = village;
            OwnerClan = ownerClan;
        }

        public TextObject Name { get; }

        public Village Village { get; }

        public bool IsVillage => Village != null;

        public Clan OwnerClan { get; }

        public List<Hero> Notables { get; } = new List<Hero>();

        public static Settlement Find(string idString)
        {
            return idString == null ? null : All.Find(s => s.StringId == idString);
        }
    }

    public class Village
    {
        public Village(VillageType villageType, float hearth)
        {
            VillageType = villageType;
            Hearth = hearth;
        }

        public VillageType VillageType { get; }

        public float Hearth { get; set; }

        public string WaitMeshName => "wait_village";
    }

    public class VillageType
    {
        public VillageType(ItemObject primaryProduction)
        {
            PrimaryProduction = primaryProduction;
        }

        public ItemObject PrimaryProduction { get; }
    }
}
