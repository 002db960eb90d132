// Stand-in for the engine UI's connected home notice shown while the player is logged in to the online features.
namespace Sims3.UI
{
    public class ConnectHomeNotification : Notification
    {
        public static ConnectHomeNotification Create()
        {
            ConnectHomeNotification notification = new ConnectHomeNotification();
            if (NotificationManager.Instance != null)
            {
                NotificationManager.Instance.Add(notification, NotificationManager.TNSCategory.HomeScreen);
            }
            return notification;
        }
    }
}
