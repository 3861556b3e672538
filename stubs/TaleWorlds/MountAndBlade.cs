// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The base of a module's submodule; the game calls these when it loads the module and starts a game.</summary>
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()
        {
        }

        protected virtual void OnGameStart(Game game, IGameStarter gameStarter)
        {
        }
    }
}
