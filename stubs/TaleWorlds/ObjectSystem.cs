// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
namespace TaleWorlds.ObjectSystem
{
    public abstract class MBObjectBase
    {
        protected MBObjectBase(string stringId)
        {
            StringId = stringId;
        }

        public string StringId { get; }
    }
}
