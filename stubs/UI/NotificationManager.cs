// Stand-in for the engine UI's notification tray: keeps the notifications added to it, by category.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class NotificationManager
    {
        public enum TNSCategory
        {
            Generic,
            Important,
            Story,
            Store,
            HomeScreen,
            SocialPassport
        }

        private static NotificationManager sInstance;
        private readonly List<Notification> mNotifications = new List<Notification>();

        public static NotificationManager Instance
        {
            get { return sInstance; }
        }

        public IList<Notification> Notifications
        {
            get { return mNotifications; }
        }

        public static void Load()
        {
            if (sInstance == null)
            {
                sInstance = new NotificationManager();
            }
        }

        public static void Unload()
        {
            if (sInstance != null)
            {
                foreach (Notification notification in sInstance.mNotifications.ToArray())
                {
                    notification.CloseNow();
                }
                sInstance = null;
            }
        }

        public void Add(Notification notification, TNSCategory category)
        {
            notification.Category = category;
            mNotifications.Add(notification);
        }

        public void Remove(Notification notification)
        {
            mNotifications.Remove(notification);
        }

        public void ClearAllInCategory(TNSCategory category)
        {
            foreach (Notification notification in mNotifications.ToArray())
            {
                if (notification.Category == category)
                {
                    notification.CloseNow();
                }
            }
        }
    }
}
