/*
 * Holds one store catalog entry for display. The constructor fixes the name, description, sale
 * text, price, score and instance id. Moodlet, world banner, world file and lot and sim counts are
 * filled in afterwards through setters and add methods. Getters return stored values, except
 * PriceString, which formats Price through localization, and CategoryFlags, which is derived from
 * Price. The virtual set members give a single-thumbnail, empty-set view that a subclass can
 * override to expose grouped entries through the same interface.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Store;
namespace Sims3.Gameplay.UI
{
    public class FeaturedStoreItem : IFeaturedStoreItem
    {
        private string mName;
        private string mDescription;
        private string mSaleInfo;
        private string mOFBId;
        private ThumbnailKey mThumbKey;
        private int mPrice;
        private int mScore;
        private ulong mInstanceId;
        private uint mMoodletIconFlag;
        private uint mMoodletIconDegree;
        /// <summary>
        /// These two lists run in parallel: AddMoodletTextInfo appends to both together, so entry i
        /// of one pairs with entry i of the other.
        /// </summary>
        private List<uint> mMoodletTextFlags = new List<uint>();
        private List<uint> mMoodletTextDegrees = new List<uint>();
        private bool mIsOnSale;
        private ThumbnailKey mWorldBannerKey;
        private string mWorldFileName;
        private string mMainMenuSetURLPathName;
        private uint mNumberOfLots;
        private uint mNumberOfResidentialLots;
        private uint mNumberOfCommercialLots;
        private uint mNumberOfOccupiedLots;
        private uint mNumberOfSims;
        private string mCustomTNSHeader;

        /// <summary>
        /// urlPath is stored as the main-menu set path, and a non-empty value makes
        /// IsMainMenuSetItem true. The world file and the lot and sim counts are not set here, so
        /// they stay null or zero until assigned.
        /// </summary>
        public FeaturedStoreItem(string name, string urlPath, string description, string saleInfo, string ofbid, ThumbnailKey thumbKey, int price, int score, bool isOnSale, string customTNSHeader, ulong instanceId)
        {
            mName = name;
            mMainMenuSetURLPathName = urlPath;
            mDescription = description;
            mSaleInfo = saleInfo;
            mThumbKey = thumbKey;
            mOFBId = ofbid;
            mPrice = price;
            mScore = score;
            mInstanceId = instanceId;
            mIsOnSale = isOnSale;
            mCustomTNSHeader = customTNSHeader;
        }

        public string Name { get { return mName; } }

        public virtual string Description { get { return mDescription; } }

        public string OFBId { get { return mOFBId; } }

        public ThumbnailKey ThumbKey { get { return mThumbKey; } }

        public int Price { get { return mPrice; } }

        public int Score { get { return mScore; } }

        public string PriceString
        {
            // Price is passed as the only format argument of the localized caption, so the text
            // reflects the price set at construction.
            get { return Localization.LocalizeString("Ui/Caption/FeaturedStoreItem:Price", new object[] { Price }); }
        }

        public string SaleInfo { get { return mSaleInfo; } }

        public ulong InstanceID { get { return mInstanceId; } }

        public bool IsSale { get { return mIsOnSale; } }

        public uint MoodletIconFlag
        {
            get { return mMoodletIconFlag; }
            set { mMoodletIconFlag = value; }
        }

        public uint MoodletIconDegree
        {
            get { return mMoodletIconDegree; }
            set { mMoodletIconDegree = value; }
        }

        public void AddMoodletTextInfo(uint textFlag, uint textDegree)
        {
            mMoodletTextFlags.Add(textFlag);
            mMoodletTextDegrees.Add(textDegree);
        }

        /// <summary>
        /// Always returns true. The outputs are the current icon flag and degree, which stay zero
        /// until their setters are called.
        /// </summary>
        public bool GetMoodletIconInfo(ref uint iconId, ref uint iconDegree)
        {
            iconId = mMoodletIconFlag;
            iconDegree = mMoodletIconDegree;
            return true;
        }

        public uint[] GetMoodletEffectTextIds()
        {
            // ToArray builds a new array on each call, so a caller changing it leaves the item
            // untouched. Entry i matches entry i of GetMoodletEffectTextValues.
            return mMoodletTextFlags.ToArray();
        }

        public uint[] GetMoodletEffectTextValues()
        {
            return mMoodletTextDegrees.ToArray();
        }

        public bool IsMainMenuSetItem()
        {
            // A null path and an empty path both mean the item is not a main-menu set item.
            return !string.IsNullOrEmpty(mMainMenuSetURLPathName);
        }

        public virtual List<ThumbnailKey> PresetThumbs
        {
            // A single item is presented as a one-entry preset list holding its own thumbnail,
            // built anew on each read.
            get { return new List<ThumbnailKey> { ThumbKey }; }
        }

        public virtual List<ulong> SetItems
        {
            // A plain item has no members: this list is empty, and GetItemFromSet returns null for
            // every id.
            get { return new List<ulong>(); }
        }

        public virtual IFeaturedStoreItem GetItemFromSet(ulong itemId)
        {
            return null;
        }

        public string CustomTNSHeader { get { return mCustomTNSHeader; } }

        /// <summary>
        /// Only a free item (priced zero) reports a category flag; every other price yields no
        /// flags.
        /// </summary>
        public uint CategoryFlags
        {
            get
            {
                // Only an exact zero qualifies. For example, Price 0 returns the flag, while Price
                // 5 or a negative price returns 0.
                if (Price == 0)
                {
                    return 4194304u;
                }
                return 0u;
            }
        }

        public ThumbnailKey WorldBannerKey { get { return mWorldBannerKey; } }

        public void AddWorldBannerKey(ThumbnailKey worldBannerKey)
        {
            // Each call overwrites the earlier key. Until it is called, WorldBannerKey is the
            // default ThumbnailKey.
            mWorldBannerKey = worldBannerKey;
        }

        public string WorldFileName
        {
            get { return mWorldFileName; }
            set { mWorldFileName = value; }
        }

        public string MainMenuSetURLPathName
        {
            get { return mMainMenuSetURLPathName; }
            set { mMainMenuSetURLPathName = value; }
        }

        /// <summary>
        /// Each lot and sim count is stored on its own. Nothing here checks that residential plus
        /// commercial equals NumberOfLots, or that occupied lots stay within the total.
        /// </summary>
        public uint NumberOfLots
        {
            get { return mNumberOfLots; }
            set { mNumberOfLots = value; }
        }

        public uint NumberOfResidentialLots
        {
            get { return mNumberOfResidentialLots; }
            set { mNumberOfResidentialLots = value; }
        }

        public uint NumberOfCommercialLots
        {
            get { return mNumberOfCommercialLots; }
            set { mNumberOfCommercialLots = value; }
        }

        public uint NumberOfOccupiedLots
        {
            get { return mNumberOfOccupiedLots; }
            set { mNumberOfOccupiedLots = value; }
        }

        public uint NumberOfSims
        {
            get { return mNumberOfSims; }
            set { mNumberOfSims = value; }
        }
    }
}
