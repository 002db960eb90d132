// Stand-in for the engine UI's in-game wall (the connected message center): which page it was opened on and what it still owes.
namespace Sims3.UI
{
    public static class InGameWallController
    {
        public enum InGameWallState
        {
            MESSAGE_CENTER,
            MyChallengesList
        }

        public static bool IsShowing { get; private set; }
        public static InGameWallState State { get; private set; }
        public static int OfflineMessagesSent { get; private set; }
        public static int ChallengeCategoryCompleteShown { get; private set; }

        public static void Show(InGameWallState state)
        {
            State = state;
            IsShowing = true;
        }

        public static void SendOfflineTNSMessages()
        {
            OfflineMessagesSent++;
        }

        public static void ShowChallengesTabCategoryComplete()
        {
            ChallengeCategoryCompleteShown++;
        }
    }
}
