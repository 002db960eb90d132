// Stand-in for the engine UI's connected home notice about things that happened while the player was offline.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class ConnectedOfflineMsg : Notification
    {
        public enum MsgTypes
        {
            TNS,
            Gift,
            FriendRequests,
            MailboxOffline,
            EventCanceled,
            EventDeclined,
            Passport_ChallengeComplete
        }

        public readonly MsgTypes Type;
        public readonly uint Count;

        private ConnectedOfflineMsg(MsgTypes type, uint count)
        {
            Type = type;
            Count = count;
        }

        public static ConnectedOfflineMsg Create(MsgTypes type, uint count)
        {
            ConnectedOfflineMsg message = new ConnectedOfflineMsg(type, count);
            if (NotificationManager.Instance != null)
            {
                NotificationManager.Instance.Add(message, NotificationManager.TNSCategory.HomeScreen);
            }
            return message;
        }
    }
}
