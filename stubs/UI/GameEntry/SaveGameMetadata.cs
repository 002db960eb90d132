// Stand-in for the engine UI's save file details shown by the load-game screen.
namespace Sims3.UI.GameEntry
{
    public class SaveGameMetadata
    {
        public string mSaveFile;
        public string mCaption;
        public string mWorldFile;
        public string mHomeworldFile;
        public string mHouseholdName;
        public string mHouseholdBio;
        public string mTimeStamp;
        public string mDateStamp;
        public ulong mTime;
        public string mCodeVersion;
        public string mContentVersion;
        public string mEPContentVersion;
        public string mGameVersion;
        public uint mErrorFlags;
        public UIImage mHouseholdThumbnail;
        public UIImage mLotThumbnail;
    }
}
