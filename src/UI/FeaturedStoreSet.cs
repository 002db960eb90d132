/*
 * Builds a store set entry whose member items are read through UserToolUtils using the set's
 * InstanceID during construction. In one pass, BuildItemList fills three collections: the member
 * thumbnails, the member ids, and a map from id to a fully populated FeaturedStoreItem that
 * includes its moodlet data. The overridden PresetThumbs, SetItems and GetItemFromSet read from
 * these collections. Description adds a localized warning when any member is reported as CAS and
 * the CAS model is not active.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using StringTable = Sims3.Gameplay.Core.StringTable;
using Sims3.UI.Store;
namespace Sims3.Gameplay.UI
{
    public class FeaturedStoreSet : FeaturedStoreItem
    {
        private List<ThumbnailKey> mSetItemThumbnails;
        private List<ulong> mSetItemIds;
        private Dictionary<ulong, IFeaturedStoreItem> mItemsInSet;
        /// <summary>
        /// Returns the stored list itself rather than a copy, so a caller that changes it changes
        /// the set's contents.
        /// </summary>
        public override List<ThumbnailKey> PresetThumbs { get { return mSetItemThumbnails; } }
        public override List<ulong> SetItems { get { return mSetItemIds; } }
        public override IFeaturedStoreItem GetItemFromSet(ulong itemId)
        {
            // An unknown id returns null, matching the base class behaviour.
            if (mItemsInSet.ContainsKey(itemId))
            {
                return mItemsInSet[itemId];
            }
            return null;
        }
        public override string Description
        {
            get
            {
                string description = base.Description;
                // The CAS check runs again on every read, and the warning is appended after a
                // blank line.
                if (ContainsCASItems() && !Responder.Instance.CASModel.Active)
                {
                    description = description + "\n\n" + StringTable.GetLocalizedString("Ui/Tooltip/Buy/Catalog:SetCASWarning");
                }
                return description;
            }
        }
        public FeaturedStoreSet(string name, string urlPath, string description, string saleInfo, string ofbid, ThumbnailKey thumbKey, int price, int score, bool isOnSale, string customTNSHeader, ulong instanceId)
            : base(name, urlPath, description, saleInfo, ofbid, thumbKey, price, score, isOnSale, customTNSHeader, instanceId)
        {
            // The base constructor has already stored InstanceID by this point, and BuildItemList
            // needs it for every lookup.
            BuildItemList();
        }
        private void BuildItemList()
        {
            mSetItemThumbnails = new List<ThumbnailKey>();
            mSetItemIds = new List<ulong>();
            mItemsInSet = new Dictionary<ulong, IFeaturedStoreItem>();
            // A count of zero leaves all three collections empty, so PresetThumbs is empty, unlike
            // the one-thumbnail list of a plain item.
            uint itemCount = UserToolUtils.GetFeatureItemNumInSet(InstanceID);
            for (uint index = 0u; index < itemCount; index++)
            {
                ulong itemId = UserToolUtils.GetFeatureItemSetItemId(InstanceID, index);
                // Uses preset index 0 at large size. The same key is built again for the member
                // item below.
                ThumbnailKey thumbnail = new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(itemId, 0u), ThumbnailSize.Large);
                mSetItemThumbnails.Add(thumbnail);
                mSetItemIds.Add(itemId);

                // Price and score are cast to int. Any non-zero on-sale value counts as on sale.
                FeaturedStoreItem item = new FeaturedStoreItem(
                    UserToolUtils.GetFeatureItemProductName(itemId),
                    UserToolUtils.GetFeaturedBBSetURLName(itemId),
                    UserToolUtils.GetFeatureItemProductDescription(itemId),
                    UserToolUtils.GetFeatureItemProductSalesInfo(itemId),
                    UserToolUtils.GetFeatureItemOFBId(itemId),
                    new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(itemId, 0u), ThumbnailSize.Large),
                    (int)UserToolUtils.GetFeatureItemProductPrice(itemId),
                    (int)UserToolUtils.GetFeatureItemProductScore(itemId),
                    UserToolUtils.GetFeatureItemProductIsOnSale(itemId) != 0u,
                    UserToolUtils.GetFeatureItemTNSCustomText(itemId),
                    itemId);

                // The refs start at 1 and 3, so those values are stored if the call leaves them
                // unchanged.
                uint iconFlag = 1u;
                uint iconDegree = 3u;
                UserToolUtils.GetMoodletIconFlagAndDegree(itemId, ref iconFlag, ref iconDegree);
                item.MoodletIconFlag = iconFlag;
                item.MoodletIconDegree = iconDegree;

                // Text pairs are added in index order, so the member's text id and value arrays
                // keep this order.
                uint moodletCount = UserToolUtils.GetMoodletCount(itemId);
                for (uint moodletIndex = 0u; moodletIndex < moodletCount; moodletIndex++)
                {
                    uint textFlag = 0u;
                    uint textDegree = 0u;
                    UserToolUtils.GetMoodletTextInfoAndDegree(itemId, moodletIndex, ref textFlag, ref textDegree);
                    item.AddMoodletTextInfo(textFlag, textDegree);
                }

                // For ids [7, 9, 7], the thumbnail and id lists get three entries each, but the
                // map gets only two, and id 7 keeps the first item built for it.
                if (!mItemsInSet.ContainsKey(itemId))
                {
                    mItemsInSet.Add(itemId, item);
                }
            }
        }
        private bool ContainsCASItems()
        {
            // Walks the map values, so a duplicated id is checked only once. The loop stops at the
            // first member reported as CAS.
            foreach (IFeaturedStoreItem item in mItemsInSet.Values)
            {
                if (UserToolUtils.GetFeatureItemProductIsCAS(item.InstanceID) != 0u)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
