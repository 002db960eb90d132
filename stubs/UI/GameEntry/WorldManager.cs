// Stand-in for the engine UI's world-moving facts: whether the household holds sims from other towns, and whether
// player data is shared between lots. The host sets them; by default nothing is shared and nobody came from elsewhere.
namespace Sims3.UI.GameEntry
{
    public static class WorldManager
    {
        public static bool HasSimFromAnotherTown { get; set; }
        public static bool HasSimFromTwinbrook { get; set; }
    }

    public class SharePlayerDataBetweenLotsModel
    {
        public bool SharePlayerDataBetweenLots { get; set; }
    }
}
