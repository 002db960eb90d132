// Stand-in for the engine UI's tutorial controller: which HUD hover listeners the tutorial has on, and the reward traits panel.
namespace Sims3.UI
{
    public static class TutorialController
    {
        public static bool ListeningForMoodMouseover { get; private set; }
        public static bool ListeningForMoodletMouseover { get; private set; }
        public static bool ListeningForPromiseMouseover { get; private set; }
        public static bool RewardTraitsPanelOpen { get; private set; }

        public static void StartListenForMoodMouseover()
        {
            ListeningForMoodMouseover = true;
        }

        public static void StopListenForMoodMouseover()
        {
            ListeningForMoodMouseover = false;
        }

        public static void StartListenForMoodletMouseover()
        {
            ListeningForMoodletMouseover = true;
        }

        public static void StopListenForMoodletMouseover()
        {
            ListeningForMoodletMouseover = false;
        }

        public static void StartListenForPromiseMouseover()
        {
            ListeningForPromiseMouseover = true;
        }

        public static void StopListenForPromiseMouseover()
        {
            ListeningForPromiseMouseover = false;
        }

        public static void OpenRewardTraitsPanel()
        {
            RewardTraitsPanelOpen = true;
        }

        public static void CloseRewardTraitsPanel()
        {
            RewardTraitsPanelOpen = false;
        }

        public static WindowBase GetCellWindow(int column, int row)
        {
            return null;
        }
    }
}
