/*
 * Adapters that present catalog entries and owned objects to the shopping UI. ShoppingUIItem wraps
 * a StoreItem together with a price that is already computed and an optional coupon. It takes its
 * name, thumbnail, ID and object creation from that store item. The subclasses cast the wrapped
 * item to a specific store item type to expose book, skill, quantity and tooltip data, and each
 * constructor accepts only the matching type. SellableUIItem wraps an object the customer owns and
 * pays for it when it is removed from the Sim's inventory. ConsignableUIItem instead hands the
 * removed object to a callback.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using static Sims3.SimIFace.Simulator;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public class ShoppingUIItem : IShoppingUIItem
    {
        /// <summary>
        /// Price after the store modifier, sale, coupon and markup, fixed at construction;
        /// OrigPrice shows the undiscounted base price.
        /// </summary>
        protected int mActualPrice;
        /// <summary>
        /// Null when no coupon applies, which is what HasCoupon tests.
        /// </summary>
        public ShoppingCoupon ItemCoupon;
        protected StoreItem mStoreItem;

        public ShoppingUIItem(StoreItem storeItem, int actualPrice, ShoppingCoupon coupon)
        {
            mStoreItem = storeItem;
            mActualPrice = actualPrice;
            ItemCoupon = coupon;
        }

        public string DisplayName
        {
            get { return mStoreItem.Name; }
        }

        public int OrigPrice
        {
            get
            {
                // The rounded-up catalog base price, shown next to ActualPrice.
                return mStoreItem.DisplayBasePrice;
            }
        }

        public int ActualPrice
        {
            get
            {
                return mActualPrice;
            }
        }

        public bool HasCoupon
        {
            get { return (ItemCoupon != null); }
        }

        public ThumbnailKey Thumbnail
        {
            get { return mStoreItem.Thumb; }
        }

        public string StoreUIItemID
        {
            get
            {
                // ShoppingModel.AddItemToBuyList uses this together with ActualPrice as the key
                // when merging cart entries.
                return mStoreItem.StoreUIItemID;
            }
        }

        public bool SetPurchasedPrice
        {
            get
            {
                return mStoreItem.SetPurchasedPrice;
            }
        }

        public bool PlaceInFamilyInventory
        {
            get
            {
                return mStoreItem.PlaceInFamilyInventory;
            }
        }

        /// <summary>
        /// Creation is delegated to the store item's callback with its custom data and the
        /// requested quality; it is virtual so that limited-quantity items can count stock.
        /// </summary>
        public virtual ObjectGuid CreateItem(ObjectInitParameters initData, Quality quality)
        {
            return mStoreItem.Callback(mStoreItem.CustomData, ref initData, quality);
        }

        public void ProcessItem(IGameObject item)
        {
            // The process callback is optional; when it is null, the created object is left as it
            // is.
            if (mStoreItem.ProcessCallback != null)
            {
                mStoreItem.ProcessCallback(mStoreItem.CustomData, item);
            }
        }
    }

    public class ShoppingUIItemBookBase : ShoppingUIItem, IBookUIItem
    {
        public string Author
        {
            // The constructor only accepts a BookBaseStoreItem, so this cast does not give null;
            // the same holds for the casts in the other subclasses below.
            get { return (mStoreItem as BookBaseStoreItem).Author; }
        }

        public string Title
        {
            get { return (mStoreItem as BookBaseStoreItem).Title; }
        }
  
        public int PageCount
        {
            get { return (mStoreItem as BookBaseStoreItem).PageCount; }
        }
        
        public ShoppingUIItemBookBase(BookBaseStoreItem bookBaseItem, int actualPrice, ShoppingCoupon coupon) : base(bookBaseItem, actualPrice, coupon) {}
    }

    public class ShoppingUIItemBookGeneral : ShoppingUIItemBookBase, IBookGeneralUIItem
    {
        public string Genre
        {
            get { return (mStoreItem as BookGeneralStoreItem).Genre; }
        }

        public ShoppingUIItemBookGeneral(BookGeneralStoreItem bookItem, int actualPrice, ShoppingCoupon coupon) : base(bookItem, actualPrice, coupon) {}
    }

    public class ShoppingSkillBookUIItem : ShoppingUIItemBookBase, IBookSkillUIItem
    {
        public int SkillLevel
        {
            get
            {
                return (mStoreItem as SkillBookStoreItem).SkillLevel;
            }
        }

        public int SkillLevelCap
        {
            get
            {
                return (mStoreItem as SkillBookStoreItem).SkillLevelCap;
            }
        }

        /// <summary>
        /// Supplied by the caller rather than read from the store item: SkillBookStoreItem takes it
        /// from BookSkillData, and BookFishingStoreItem passes SkillNames.Fishing.
        /// </summary>
        private SkillNames mSkillGuid;
        public ulong SkillGuid
        {
            get
            {
                // The enum value is widened to ulong for the UI interface.
                return (ulong)mSkillGuid;
            }
        }

        public ResourceKey IconKey
        {
            get { return (mStoreItem as SkillBookStoreItem).SkillIconKey; }
        }

        public ShoppingSkillBookUIItem(SkillBookStoreItem bookItem, int actualPrice, ShoppingCoupon coupon, SkillNames skillGuid) : base(bookItem, actualPrice, coupon)
        {
            mSkillGuid = skillGuid;
        } 
    }

    public class ShoppingFishingBookUIItem : ShoppingSkillBookUIItem, IBookFishingUIItem
    {
        public ShoppingFishingBookUIItem(BookFishingStoreItem bookItem, int actualPrice, ShoppingCoupon coupon, SkillNames skillGuid) : base(bookItem, actualPrice, coupon, skillGuid) {}
    }

    public class ShoppingToddlerBookUIItem : ShoppingUIItemBookBase, IBookToddlerUIItem
    {
        public ShoppingToddlerBookUIItem(BookToddlerStoreItem bookItem, int actualPrice, ShoppingCoupon coupon) : base(bookItem, actualPrice, coupon) {}
    }

    public class ShoppingSheetMusicBookUIItem : ShoppingSkillBookUIItem, IBookSheetMusicUIItem
    {
        public ShoppingSheetMusicBookUIItem(SheetMusicBookStoreItem bookItem, int actualPrice, ShoppingCoupon coupon, SkillNames skillGuid) : base(bookItem, actualPrice, coupon, skillGuid) {}
    }

    public class ShoppingRecipeBookUIItem : ShoppingSkillBookUIItem, IBookRecipeUIItem
    {
        public ShoppingRecipeBookUIItem(RecipeBookStoreItem bookItem, int actualPrice, ShoppingCoupon coupon, SkillNames skillGuid) : base(bookItem, actualPrice, coupon, skillGuid) {}
    }

    public class ShoppingAlchemyRecipeBookUIItem : ShoppingSkillBookUIItem, IBookAlchemyRecipeUIItem
    {
        public ShoppingAlchemyRecipeBookUIItem(AlchemyRecipeBookStoreItem bookItem, int actualPrice, ShoppingCoupon coupon, SkillNames skillGuid) : base(bookItem, actualPrice, coupon, skillGuid) { }
    }

    public class ShoppingComicBookUIItem : ShoppingUIItemBookBase, IBookComicUIItem
    {
        public string Genre
        {
            get { return (mStoreItem as BookComicStoreItem).Genre; }
        }

        public ShoppingComicBookUIItem(BookComicStoreItem bookItem, int actualPrice, ShoppingCoupon coupon) : base(bookItem, actualPrice, coupon) {}
    }

    public class ShoppingAcademicTextBookUIItem : ShoppingUIItemBookBase, IBookToddlerUIItem
    {
        public ShoppingAcademicTextBookUIItem(AcademicTextBookStoreItem bookItem, int actualPrice, ShoppingCoupon coupon) : base(bookItem, actualPrice, coupon) { }
    }

    public class ShoppingUIItemLimitedQuantity : ShoppingUIItem, ILimitedQuantityShopUIItem
    {
        public int Quantity
        {
            get { return (mStoreItem as LimitedQuantityStoreItem).Quantity; }
        }

        public bool HideQuantity
        {
            get { return (mStoreItem as LimitedQuantityStoreItem).HideQuantity; }
        }

        public ShoppingUIItemLimitedQuantity(LimitedQuantityStoreItem limitedQuantityStoreItem, int actualPrice, ShoppingCoupon coupon) : base(limitedQuantityStoreItem, actualPrice, coupon) {}

        /// <summary>
        /// Stock is reduced only when the callback returned a valid guid, so a failed creation does
        /// not use up quantity. The decrement changes the shared StoreItem object, so every UI item
        /// wrapping it sees the lower count.
        /// </summary>
        public override Sims3.SimIFace.ObjectGuid CreateItem(Sims3.SimIFace.Simulator.ObjectInitParameters initData, Quality quality)
        {
            Sims3.SimIFace.ObjectGuid item = base.CreateItem(initData, quality);
            if (item != ObjectGuid.InvalidObjectGuid)
            {
                (mStoreItem as LimitedQuantityStoreItem).Quantity--;
            }

            return item;
        }
    }

	public class ShoppingUIItemLimitedQuantityWithTooltip : ShoppingUIItemLimitedQuantity, ITooltipShopUIItem
	{
		private WindowBase.CreateTooltipCallback mCreateTooltipCallback;

		public ShoppingUIItemLimitedQuantityWithTooltip(LimitedQuantityStoreItemWithTooltip limitedQuantityStoreItem, int actualPrice, ShoppingCoupon coupon) : 
			base(limitedQuantityStoreItem, actualPrice, coupon)
		{
			// The callback is copied once here, so a later change to the store item's field is not
			// picked up.
			mCreateTooltipCallback = limitedQuantityStoreItem.mCreateTooltipCallback;
		}

		public WindowBase.CreateTooltipCallback CreateTooltipCallbackFunction
		{
			get { return mCreateTooltipCallback; }
		}
	}

    /// <summary>
    /// Each instance starts by standing for one owned object; callers can raise NumInInventory to
    /// show grouped copies.
    /// </summary>
    public class SellableUIItem : ISellableUIItem
    {
        protected GameObject mItemRef;
        private string mStoreUIItemID;
        private int mNumInInventory;
        private int mActualPrice;

        public SellableUIItem(GameObject itemRef, string storeUIItemID, int actualPrice)
        {
            mItemRef = itemRef;
            mStoreUIItemID = storeUIItemID;
            mActualPrice = actualPrice;
            mNumInInventory = 1;
        }

        public string DisplayName
        {
            get { return mItemRef.GetLocalizedName(); }
        }

        public string StoreUIItemID
        {
            get
            {
                return mStoreUIItemID;
            }
        }

        public int OrigPrice
        {
            // The object's own cost, shown beside the sell price given at construction.
            get { return mItemRef.Cost; }
        }

        public int ActualPrice
        {
            get
            {
                return mActualPrice;
            }
        }

        public int NumInInventory
        {
            get
            {
                return mNumInInventory;
            }
            set
            {
                mNumInInventory = value;
            }
        }

        public ThumbnailKey Thumbnail
        {
            get { return mItemRef.GetThumbnailKey(); }
        }

        public ObjectGuid ItemRef
        {
            get { return mItemRef.ObjectId; }
        }

        public virtual void SellItem(Sim sim)
        {
            // Payment happens only if the object is actually removed from the Sim's own inventory.
            // The reference is cleared afterwards, so a second call does nothing.
            if (mItemRef != null && sim.Inventory.TryToRemove(mItemRef))
            {
                mItemRef.SellBase(mActualPrice);
                mItemRef = null;
            }
        }
    }

    public class ConsignableUIItem : SellableUIItem, ICancelSellableUIItem
    {
        private int mDaysRemaining;
        private ConsignedItemCallback mConsignedItemCallback;

        public int DaysRemaining
        {
            get { return mDaysRemaining; }
        }

        public ConsignableUIItem(GameObject itemRef, string storeUIItemID, int actualPrice, int daysRemaining, ConsignedItemCallback consignedItemCallback) : base(itemRef, storeUIItemID, actualPrice)
        {
            mDaysRemaining = daysRemaining;
            mConsignedItemCallback = consignedItemCallback;
        }

        /// <summary>
        /// Receives the selling Sim and the removed object in place of a direct sale.
        /// </summary>
        public delegate void ConsignedItemCallback(Sim actor, IGameObject obj);

        public override void SellItem(Sim sim)
        {
            Inventory inventory = sim.Inventory;

            // When the object is not in the Sim's own inventory, the household's shared family
            // inventory is searched instead.
            if (!inventory.Contains(mItemRef))
            {
                inventory = sim.Household.SharedFamilyInventory.Inventory;
            }

            if ((mItemRef != null) && (inventory != null) && inventory.TryToRemove(mItemRef))
            {
                // No money is paid here; the callback decides what happens to the consigned
                // object.
                mConsignedItemCallback(sim, mItemRef);
                mItemRef = null;
            }
        }   
    }
}
