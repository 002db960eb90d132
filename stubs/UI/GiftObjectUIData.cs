// Stand-in for the engine UI's data of a received online gift that a return-gift question shows.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class GiftObjectUIData
    {
        public string mItemName;
        public long mPostID;
        public ThumbnailKey mThumbnail;
        public string mPostName;
        public string mItemDescription;
        public bool mMysteryGift;

        public GiftObjectUIData(string itemName, long postID, ThumbnailKey thumbnail, string postName, string itemDescription, bool mysteryGift)
        {
            mItemName = itemName;
            mPostID = postID;
            mThumbnail = thumbnail;
            mPostName = postName;
            mItemDescription = itemDescription;
            mMysteryGift = mysteryGift;
        }
    }
}
