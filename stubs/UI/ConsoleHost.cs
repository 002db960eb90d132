// Stand-in for the engine's console-platform host; this is no console platform, so it makes no console in-world state.
namespace Sims3.UI
{
    public static class ConsoleHost
    {
        public static object NewInWorldState()
        {
            return null;
        }
    }
}
