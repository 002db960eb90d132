// Stand-in for the engine UI's main menu screen: notices about featured store worlds it holds back until the game is entered.
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public static class MainMenu
    {
        public static readonly List<string> PendingFsiWorldNotifications = new List<string>();

        public static void TriggerPendingFsiWorldNotifications()
        {
            foreach (string text in PendingFsiWorldNotifications)
            {
                StyledNotification.Show(new StyledNotification.Format(text, StyledNotification.NotificationStyle.kSystemMessage));
            }
            PendingFsiWorldNotifications.Clear();
        }
    }
}
