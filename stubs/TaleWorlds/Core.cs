// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System.Collections.Generic;
using System.Globalization;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    /// <summary>
    /// An empty class here; the game's GameType declares the members that a game mode must
    /// implement.
    /// </summary>
    public abstract class GameType
    {
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            GameType = gameType;
        }

        public GameType GameType { get; }
    }

    public interface IGameStarter
    {
    }

    public class ItemObject : MBObjectBase
    {
        public ItemObject(string stringId, string name, int value)
            : base(stringId)
        {
            Name = new TextObject(name);
            Value = value;
        }

        public TextObject Name { get; }

        public int Value { get; }
    }

    public class SkillObject : MBObjectBase
    {
        public SkillObject(string stringId)
            : base(stringId)
        {
        }
    }

    public static class DefaultSkills
    {
        public static readonly SkillObject TwoHanded = new SkillObject("TwoHanded");
        public static readonly SkillObject Polearm = new SkillObject("Polearm");
        public static readonly SkillObject Athletics = new SkillObject("Athletics");
        public static readonly SkillObject Steward = new SkillObject("Steward");
        public static readonly SkillObject Engineering = new SkillObject("Engineering");
    }

    /// <summary>Global text variables that every TextObject falls back on.</summary>
    public static class MBTextManager
    {
        private static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public static void SetTextVariable(string tag, string variable, bool sendClients = false)
        {
            Variables[tag] = variable;
        }

        public static void SetTextVariable(string tag, int variable)
        {
            Variables[tag] = variable.ToString(CultureInfo.InvariantCulture);
        }

        internal static string GetTextVariable(string tag)
        {
            return Variables.TryGetValue(tag, out string value) ? value : null;
        }
    }
}
