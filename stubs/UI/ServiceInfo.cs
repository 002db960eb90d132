// Stand-in for the engine UI's service line of the phone's services menu.
namespace Sims3.UI
{
    public class ServiceInfo
    {
        public int mServiceType;
        public string mName;
        public int mPrice;
        public bool mActive;
        public bool mRecurring;
        public bool mIsPaidWeekly;
        public string mAlreadyActiveToolTip;
        public string mActiveButMissingRequirementToolTip;
        public string mCancelledTns;
        public string mRequestedTns;
    }
}
