// Stand-in for the engine's Environment: how the engine was built and started (build type, edit-in-game and console switches), and its one-time gameplay initialization.
namespace Sims3.SimIFace
{
    public static class Environment
    {
        private static bool sGameplayInitialized;

        public static string BuildType
        {
            get { return "Release"; }
        }

        public static string CLRType
        {
            get { return System.Environment.Version.ToString(); }
        }

        public static bool HasEditInGameModeSwitch
        {
            get { return CommandLine.FindSwitch("editingame") != null; }
        }

        public static bool HasConsoleFeatures
        {
            get { return CommandLine.FindSwitch("console") != null; }
        }

        public static bool GameplayInitialized
        {
            get { return sGameplayInitialized; }
        }

        public static void GameplayInitialize()
        {
            sGameplayInitialized = true;
        }
    }
}
