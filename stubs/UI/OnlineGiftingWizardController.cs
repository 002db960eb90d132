// Stand-in for the engine UI's online gifting wizard: its steps, how the last run ended, and what it was opened with.
using Sims3.UI.CAS;

namespace Sims3.UI
{
    public static class OnlineGiftingWizardController
    {
        public enum OnlineGiftingWizardState
        {
            IDLE,
            FRIEND_SELECT,
            ITEM_SELECT,
            MESSAGE_SELECT
        }

        public static ExitState mExitState = ExitState.None;
        public static bool Shown;
        public static long SelectedFriend;
        public static OnlineGiftingObject SelectedGift;

        public static void Show()
        {
            Shown = true;
            mExitState = ExitState.Cancel;
        }

        public static void ShowWithSelectedFriend(long friendId)
        {
            SelectedFriend = friendId;
            Show();
        }

        public static void ShowWithSelectedGift(OnlineGiftingObject gift)
        {
            SelectedGift = gift;
            Show();
        }
    }
}
