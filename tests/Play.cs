using VillageFarming.Example;

namespace VillageFarming.Tests
{
    /// <summary>The player's clicks that many tests share.</summary>
    internal static class Play
    {
        public const string Option = "village_farming_start: ";

        /// <summary>Enters the village, opens the confirm menu and says Yes; returns what Yes printed.</summary>
        public static string StartJob(ExampleHost host, string village)
        {
            host.Run("enter " + village);
            host.Run("choose village_farming_start");
            return host.Run("choose village_farming_yes");
        }
    }
}
