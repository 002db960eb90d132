// Stand-in for the engine UI's giftable item: an object (or gift box) a player can send to an online friend.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class OnlineGiftingObject
    {
        public ObjectGuid mObjectID;
        public string mObjectName;
        public string mHALName;
        public ThumbnailKey mThumbnailKey;
        public ResourceKey mItemKey;
        public ProductVersion mProductVersion;
        public string mInitData;
        public bool mMysteryGift;
        public int mCost;
        public ProductVersion mProductMessageTag;
        public ProductVersion mNeededVersionToSend;

        public OnlineGiftingObject(ObjectGuid objectId, string objectName, string halName, ThumbnailKey thumbnailKey, ResourceKey itemKey,
            ProductVersion productVersion, string initData, bool mysteryGift)
            : this(objectId, objectName, halName, thumbnailKey, itemKey, productVersion, initData, mysteryGift, 0, ProductVersion.Undecided)
        {
        }

        public OnlineGiftingObject(ObjectGuid objectId, string objectName, string halName, ThumbnailKey thumbnailKey, ResourceKey itemKey,
            ProductVersion productVersion, string initData, bool mysteryGift, int cost, ProductVersion productMessageTag)
        {
            mObjectID = objectId;
            mObjectName = objectName;
            mHALName = halName;
            mThumbnailKey = thumbnailKey;
            mItemKey = itemKey;
            mProductVersion = productVersion;
            mInitData = initData;
            mMysteryGift = mysteryGift;
            mCost = cost;
            mProductMessageTag = productMessageTag;
            mNeededVersionToSend = productVersion;
        }

        public void SetNeededVersionToSend(ProductVersion version)
        {
            mNeededVersionToSend = version;
        }
    }
}
