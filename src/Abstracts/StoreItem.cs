/*
 * Catalog entries for stores: a base price, a name, callbacks that create and post-process the
 * bought object, and world restrictions. GetPrice combines a percentage price modifier, a sale, a
 * coupon discount and a markup into an integer price. CreateSharedUIItemData looks up the coupon
 * by StoreUIItemID and prices the item, and each CreateUIItem override wraps that result in the
 * matching ShoppingUIItem subclass. The book types replace the single AllowedWorldType check with
 * a list, and PersistPostLoad merges that single field into the list after loading.
 */
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using static Sims3.SimIFace.Simulator;
    using System;
    using System.Collections.Generic;

    [Persistable]
    public class StoreItem
    {
        public string Name;
        /// <summary>
        /// Kept as a float; DisplayBasePrice rounds it up, and GetPrice scales it.
        /// </summary>
        private float mBasePrice;
        public object CustomData;
        public List<WorldName> AllowedWorlds;
        public CreateObjectCallback Callback;
        public ProcessObjectCallback ProcessCallback;
        public string StoreUIItemID;
        public ThumbnailKey Thumb;
        /// <summary>
        /// Undefined means any world type is accepted by AllowedInWorld.
        /// </summary>
        public WorldType AllowedWorldType = WorldType.Undefined;
        /// <summary>
        /// Exposed to the UI through ShoppingUIItem.PlaceInFamilyInventory.
        /// </summary>
        public bool PlaceInFamilyInventory = false;
        public bool SetPurchasedPrice = true;

        public int DisplayBasePrice
        {
            get
            {
                // Rounded up, so a base of 9.2 displays as 10.
                return (int)(Math.Ceiling(mBasePrice));
            }
        }

        /// <summary>
        /// Applies only the store modifier, with no sale, coupon or markup.
        /// </summary>
        public int GetPreCouponPrice(float storePercentPriceMod)
        {
            return GetPrice(storePercentPriceMod, 0, 0, 0);
        }

        /// <summary>
        /// Applies the modifier and coupon discount, with no sale or markup.
        /// </summary>
        public int GetCouponPrice(float percentPriceModifer, int discount)
        {
            return GetPrice(percentPriceModifer, 0, discount, 0);
        }

        /// <summary>
        /// The modifier, sale and discount multiply together, and then the markup is added on top.
        /// For example, a base of 100 with a modifier of 0, a 50 sale, no discount and a 20 markup
        /// gives 100*0.5 = 50, plus 10, which is 60. A sale or discount of 100 or more makes the
        /// multiplier zero or negative, which the clamp below turns into 0.
        /// </summary>
        public int GetPrice(float percentPriceModifier, float salePercent, int discount, int markupPercentage)
        {
            float modifiedPrice;
            float modToApply = 1.0f + (percentPriceModifier / 100.0f);

            modToApply *= (1.0f - (salePercent / 100.0f));
            modToApply *= (1.0f - (discount / 100.0f));

            modifiedPrice = mBasePrice * modToApply;

            if (markupPercentage > 0)
            {
                modifiedPrice += ((modifiedPrice * markupPercentage) / 100.0f);
            }

            int finalPrice = (int)(Math.Ceiling((double)modifiedPrice));

            // During a sale the price must be below the displayed base price, even if the modifier
            // or markup raised it. For example, a base of 100 with a modifier of 50 and a 10 sale
            // computes 135, which becomes 99. A display base of 0 gives -1 here, which the next
            // step raises to 0.
            if ((salePercent > 0) && (finalPrice >= DisplayBasePrice))
            {
                finalPrice = (DisplayBasePrice - 1);
            }

            if (finalPrice < 0)
            {
                finalPrice = 0;
            }

            return finalPrice;
        }

        // The intent of this function is that it can be used narrowly to update only name and
        // price and leave behind everything else.
        public void OverwritePriceAndName(Pair<int, string> priceAndName)
        {
            // The integer price becomes the float base, and all later prices are derived from it.
            mBasePrice = priceAndName.First;
            Name = priceAndName.Second;
        }

        public StoreItem(string name, float price, object customData, ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process, List<WorldName> allowedWorlds)
        {
            Name = name;
            mBasePrice = price;
            CustomData = customData;
            StoreUIItemID = storeUIItemID;
            Callback = callback;
            ProcessCallback = process;
            Thumb = thumb;
            AllowedWorlds = allowedWorlds;
        }
        /// <summary>
        /// Lets subclasses declare parameterless constructors.
        /// </summary>
        protected StoreItem(){}

        public virtual ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int currentPrice;
            ShoppingCoupon itemCoupon;

            // The shared helper fills in the coupon and price; this base version wraps them in a
            // plain ShoppingUIItem.
            CreateSharedUIItemData(out itemCoupon, out currentPrice, percentPriceModifier, salePercentage, markupPercentage, couponMap);
            ShoppingUIItem newItem = new ShoppingUIItem(this, currentPrice, itemCoupon);
            
            return newItem;
        }

        protected void CreateSharedUIItemData(out ShoppingCoupon itemCoupon, out int currentPrice, float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int itemCouponDiscount = 0;
            itemCoupon = null;

            // Coupons are keyed by StoreUIItemID. With no entry, the discount is 0 and the coupon
            // stays null. couponMap itself must not be null.
            if (couponMap.ContainsKey(StoreUIItemID))
            {
                itemCoupon = couponMap[StoreUIItemID];
                itemCouponDiscount = itemCoupon.Discount;
            }

            currentPrice = GetPrice(percentPriceModifier, salePercentage, itemCouponDiscount, markupPercentage);
        }

        public virtual bool AllowedInWorld(WorldType worldType)
        {
            return ((AllowedWorldType == WorldType.Undefined) || (AllowedWorldType == worldType));
        }
    }

    public class BookBaseStoreItem : StoreItem, IPersistPostLoad
    {
        protected string mAuthor = String.Empty;
        protected string mTitle = String.Empty;

        /// <summary>
        /// Books check this list instead of AllowedWorldType: an Undefined entry matches every
        /// world, and a null list matches none.
        /// </summary>
        private List<WorldType> mAllowedWorldTypes;

        protected int mPageCount;

        public BookBaseStoreItem(string name, float price, object customData, ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process, List<WorldName> allowWorlds, List<WorldType> worldTypes, string author, string title, int pageCount)
            : base(name, price, customData, thumb, storeUIItemID, callback, process, allowWorlds)
        {
            mAllowedWorldTypes = worldTypes;
            mAuthor = author;
            mTitle = title;
            mPageCount = pageCount;
        }

        protected BookBaseStoreItem(){}

        public string Author
        {
            get { return mAuthor; }
        }

        public string Title
        {
            get { return mTitle; }
        }

        public int PageCount
        {
            get { return mPageCount; }
        }

        public override ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int currentPrice;
            ShoppingCoupon itemCoupon;

            CreateSharedUIItemData(out itemCoupon, out currentPrice, percentPriceModifier, salePercentage, markupPercentage, couponMap);
            // Same pricing as the base class, wrapped so the UI can read author, title and page
            // count.
            ShoppingUIItemBookBase newItem = new ShoppingUIItemBookBase(this, currentPrice, itemCoupon);
            
            return newItem;
        }

        public override bool AllowedInWorld(WorldType worldType)
        {
            return ((mAllowedWorldTypes != null) && (mAllowedWorldTypes.Contains(worldType) || mAllowedWorldTypes.Contains(WorldType.Undefined)));
        }

        // This function is provided so that previous versions (those that do not have multi-world support)
        // may be converted later.
        public void PersistPostLoad()
        {
            // After loading, this creates the list if it is missing and adds the single
            // AllowedWorldType field to it. While that field still has its default of Undefined,
            // this adds Undefined, which AllowedInWorld treats as any world.
            if (mAllowedWorldTypes == null)
            {
                mAllowedWorldTypes = new List<WorldType>();
            }

            if (!mAllowedWorldTypes.Contains(AllowedWorldType))
            {
                mAllowedWorldTypes.Add(AllowedWorldType);
            }
        }
    }

    public class BookGeneralStoreItem : BookBaseStoreItem
    {
        protected string mGenre = String.Empty;

        public BookGeneralStoreItem(string name, float price, object customData, ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process, List<WorldName> allowWorlds, List<WorldType> worldTypes, string author, string title, int pageCount, string genre)
            : base(name, price, customData, thumb, storeUIItemID, callback, process, allowWorlds, worldTypes, author, title, pageCount)
        {
            mGenre = genre;
        }
        protected BookGeneralStoreItem() {}


        public string Genre
        {
            get { return mGenre; }
        }

        public override ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int currentPrice;
            ShoppingCoupon itemCoupon;
            CreateSharedUIItemData(out itemCoupon,out currentPrice, percentPriceModifier, salePercentage, markupPercentage, couponMap);
            // Wrapped so the UI can also read the genre.
            return new ShoppingUIItemBookGeneral(this, currentPrice, itemCoupon);
        }
    }

    public class SkillBookStoreItem : BookBaseStoreItem
    {
        protected int mSkillLevel;
        protected int mSkillLevelCap;

        protected ResourceKey mIconKey;

        public int SkillLevel
        {
            get { return mSkillLevel; }
        }

        public int SkillLevelCap
        {
            get { return mSkillLevelCap; }
        }

        public ResourceKey SkillIconKey
        {
            get { return mIconKey; }
        }

        public SkillBookStoreItem(string name, float price, object customData, ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process, List<WorldName> allowWorlds, List<WorldType> worldTypes, string author, string title, int pageCount, int skillLevel, int skillLevelCap, ResourceKey iconKey)
            : base(name, price, customData, thumb, storeUIItemID, callback, process, allowWorlds, worldTypes, author, title, pageCount)
        {
            mSkillLevel = skillLevel;
            mSkillLevelCap = skillLevelCap;

            mIconKey = iconKey;
        }
        protected SkillBookStoreItem(){}

        public override ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int currentPrice;
            ShoppingCoupon itemCoupon;

            CreateSharedUIItemData(out itemCoupon, out currentPrice, percentPriceModifier, salePercentage, markupPercentage, couponMap);

            // CustomData must be a BookSkillData, because the skill guid is read from it.
            BookSkillData data = (CustomData as BookSkillData);
            ShoppingSkillBookUIItem newItem = new ShoppingSkillBookUIItem(this, currentPrice, itemCoupon, data.SkillGuid);

            return newItem;
        }


    }

    public class BookFishingStoreItem : SkillBookStoreItem
    {
        public BookFishingStoreItem(string name, float price, object customData, ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process, List<WorldName> allowWorlds, List<WorldType> worldTypes, string author, string title, int pageCount, int skillLevel, int skillLevelCap, ResourceKey iconKey)
            : base(name, price, customData, thumb, storeUIItemID, callback, process, allowWorlds, worldTypes, author, title, pageCount, skillLevel, skillLevelCap, iconKey)
        {
        }
        protected BookFishingStoreItem() { }

        public override ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            int currentPrice;
            ShoppingCoupon itemCoupon;

            CreateSharedUIItemData(out itemCoupon, out currentPrice, percentPriceModifier, salePercentage, markupPercentage, couponMap);
            // The skill is fixed to Fishing here, so CustomData is not read for it.
            ShoppingFishingBookUIItem newItem = new ShoppingFishingBookUIItem(this, currentPrice, itemCoupon, SkillNames.Fishing);

            return newItem;
        }
    }
}
