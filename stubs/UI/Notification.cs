// Stand-in for the engine UI's notification base: a message the UI keeps on screen until it is closed.
namespace Sims3.UI
{
    public class Notification
    {
        public delegate void NotificationClosedEventHandler();

        private bool mClosed;

        public event NotificationClosedEventHandler Closed;

        public bool IsClosed
        {
            get { return mClosed; }
        }

        public bool Visible
        {
            get { return !mClosed; }
        }

        public NotificationManager.TNSCategory Category { get; set; }

        public virtual void CloseNow()
        {
            if (mClosed)
            {
                return;
            }
            mClosed = true;
            if (NotificationManager.Instance != null)
            {
                NotificationManager.Instance.Remove(this);
            }
            if (Closed != null)
            {
                Closed();
            }
        }
    }
}
