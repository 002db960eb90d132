/*
 * Inventory coupons that discount one item at a shopping store or one treatment at a day spa, and
 * expire after a set number of days. Coupon.Create picks a coupon type for which a store exists
 * and hands off to a subclass factory. The factory prices the offer, fills an init-parameters
 * object and creates the object out of world; OnCreation then reads those parameters back and
 * starts the expiration alarm. Save and load write the price, discount, store id and remaining
 * minutes, and each subclass adds what it needs to find its discounted item again. Loading fails
 * when the store, the item data or the remaining time can't be recovered.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Tutorial;
using StyledNotification = Sims3.UI.StyledNotification;
using IDaySpa = Sims3.Gameplay.Interfaces.IDaySpa;
using IPricedInteraction = Sims3.Gameplay.Interfaces.IPricedInteraction;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// Base for all coupon kinds. It holds the offer (price, discount, blowout flag, store), owns
	/// the expiration alarm, and leaves the use interaction and the display text to subclasses.
	/// </summary>
	public abstract class Coupon : GameObject
	{
		protected Coupon()
		{
		}
		#region Tunable
		/// <summary>
		/// Counted in whole days, with the current day included, so the alarm always ends at a
		/// midnight rather than at a fixed number of hours after creation.
		/// </summary>
		[Tunable, TunableComment("Range: Int greater than 0. Description: How many days the coupon is good for including the current day. Ends exactly at 0 hour, not (numDays * 24)")]
		private static int kNumDaysToExpire = 3;
		/// <summary>
		/// Passed to RandomUtil.RandomChance, so 10 means about one coupon in ten gets the blowout
		/// discount table.
		/// </summary>
		[Tunable, TunableComment("Range: Int 0 to 100. Description: The chance of getting a blowout special discount instead of the normal one")]
		public static int kPercentChanceForBlowoutSpecial = 10;
        /// <summary>
        /// GetDiscount walks these in order and stops at the first tier the price fits under, so
        /// they must ascend. Each discount array needs exactly one more entry than this array, for
        /// prices above the last tier.
        /// </summary>
        [TunableComment("Range:  Array of ascending integers  Description:  Define discount price tiers")]
        [Tunable]
        private static int[] kDiscountTiers = { 100, 500, 2500 };
        [TunableComment("Range:  Array of positive integers  Description:  Define normal discounts")]
        [Tunable]
        private static int[] kNormalDiscounts = { 80, 65, 50, 35 };
        [TunableComment("Range:  Array of positive integers  Description:  Define blowout discounts")]
        [Tunable]
        private static int[] kBlowoutDiscounts = { 90, 75, 60, 40 };
		#endregion

		/// <summary>
		/// Carries the offer from a factory into OnCreation, which fetches it from
		/// Simulator.GetObjectInitParameters by object id. Subclasses derive from it, so one object
		/// can hold both the base and the subclass fields.
		/// </summary>
		protected class CouponInitParameters : Simulator.ObjectInitParameters
		{
			public int Price;
			public int Discount;
			public bool IsBlowoutSpecial;
			public GameObject Location;
			public CouponType CoupType;

			protected CouponInitParameters()
			{ }
			public CouponInitParameters(int price, int discount, bool isBlowoutSpecial, GameObject location, CouponType coupType)
			{
				Price = price;
				Discount = discount;
				IsBlowoutSpecial = isBlowoutSpecial;
				Location = location;
                CoupType = coupType;
			}
		}

        /// <summary>
        /// Any is only a request for a random type in Create. A stored Any makes
        /// GetStoreForCouponType return null.
        /// </summary>
        public enum CouponType
        {
            Any = 0,
            BookStore,
            Spa,
            GroceryStore
        }

		#region private enums
		/// <summary>
		/// Property keys for the save stream. A coupon type is written in every save, and each
		/// subclass adds its own keys.
		/// </summary>
		private const uint kPrice = 0x7477821;
		private const uint kDiscount = 0x8EEEBAE;
		private const uint kBlowout = 0x8EEEBB3;
		private const uint kLocation = 0x8EEEBB7;
		private const uint kAlarmTime = 0x7477A77;
        private const uint kCouponType = 0x7E87E4B;
		#endregion

		#region protected and public members
		protected int mPrice;
		protected int mDiscount;
		protected bool mIsBlowoutSpecial;
		/// <summary>
		/// Starts invalid and is replaced in OnCreation. It is reset in Dispose after the alarm is
		/// removed.
		/// </summary>
		protected AlarmHandle mExpirationAlarmHandle = AlarmHandle.kInvalidHandle;
		private GameObject mLocation;
		/// <summary>
		/// Kept next to mLocation so that the store id can still be exported when the store object
		/// is gone.
		/// </summary>
		private ulong mLocationId;
        protected CouponType mCoupType;
		#endregion

		/// <summary>
		/// Returns a random object that implements the store interface for the type, or null for
		/// Any, for an unknown type, or when no such object exists.
		/// </summary>
		protected static GameObject GetStoreForCouponType(CouponType coupType)
		{
			Array storeObjects = null;
			if (coupType == CouponType.BookStore)
			{
				storeObjects = Queries.GetObjects(typeof(IBookstore));
			}
			else if (coupType == CouponType.GroceryStore)
			{
				storeObjects = Queries.GetObjects(typeof(IGrocery));
			}
			else if (coupType == CouponType.Spa)
			{
				storeObjects = Queries.GetObjects(typeof(IDaySpa));
			}

			if (storeObjects != null && storeObjects.Length > 0)
			{
				if (storeObjects.Length == 1)
				{
					return storeObjects.GetValue(0) as GameObject;
				}
				else
				{
					// One store is returned as is. With several stores, the index is drawn between
					// the first and the last position of the query result.
					int whichStore = RandomUtil.GetInt(0, storeObjects.Length - 1);
					return storeObjects.GetValue(whichStore) as GameObject;
				}
			}

			return null;
		}

		private void OnExpired()
		{
			Destroy();
		}

		/// <summary>
		/// Reports whether any shopping rabbit hole or any day spa exists. It does not check the
		/// narrower bookstore and grocery interfaces that Create uses.
		/// </summary>
		public static bool CanCreateCoupon()
		{
			if (Queries.CountObjects<ShoppingRabbitHole>() > 0)
			{
				return true;
			}

			if (Queries.CountObjects<IDaySpa>() > 0)
			{
				return true;
			}

			return false;
		}

		#region public static methods
		public static Coupon Create()
		{
			return Create(CouponType.Any);
		}

		/// <summary>
		/// Any is turned into a concrete type first. Only types with at least one matching store in
		/// the world are eligible, so a request for Any never yields a spa coupon in a world
		/// without spas.
		/// </summary>
		public static Coupon Create(CouponType type)
		{
			if (type == CouponType.Any)
			{
				List<CouponType> couponTypes = new List<CouponType>();
				if (Queries.CountObjects<IBookstore>() > 0)
				{
					couponTypes.Add(CouponType.BookStore);
				}
				if (Queries.CountObjects<IGrocery>() > 0)
				{
					couponTypes.Add(CouponType.GroceryStore);
				}
				if (Queries.CountObjects<IDaySpa>() > 0)
				{
					couponTypes.Add(CouponType.Spa);
				}

				if (couponTypes.Count == 0)
				{
					// No store with coupons
					return null;
				}

				// Recurses once with a concrete type, which then reaches the switch below.
				return Create(RandomUtil.GetRandomObjectFromList(couponTypes));
			}

			switch (type)
			{
				case CouponType.BookStore:
				case CouponType.GroceryStore:
					return ShoppingCoupon.CreateCoupon(type);
				case CouponType.Spa:
					return DaySpaCoupon.CreateCoupon();
				default:
					return null;
			}
		}
		#endregion

		/// <summary>
		/// Picks the discount for a price from the normal or the blowout table. For example, a
		/// price of 300 fails the 100 tier and fits the 500 tier, so i is 1 and the result is 65,
		/// or 75 for a blowout.
		/// </summary>
		protected static int GetDiscount(int price, bool isBlowoutSpecial)
		{
			for (int i = 0; i < kDiscountTiers.Length; ++i)
			{
				if (price <= kDiscountTiers[i])
				{
					if (isBlowoutSpecial == false)
					{
						return kNormalDiscounts[i];
					}
					else
					{
						return kBlowoutDiscounts[i];
					}
				}
			}
			// Reached only when the price is above every tier. With the default tables, a price of
			// 3000 uses index 3, which gives 35 (normal) or 40 (blowout).
			if (isBlowoutSpecial == false)
			{
				return kNormalDiscounts[kDiscountTiers.Length];
			}
			else
			{
				return kBlowoutDiscounts[kDiscountTiers.Length];
			}
		}

		#region Tooltip

		public override string ToTooltipString()
		{
			return GetText();
		}

		/// <summary>
		/// The hover tooltip shows the same text as the subclass's GetText, which includes the live
		/// time remaining.
		/// </summary>
		public override Sims3.UI.Tooltip CreateTooltip(Vector2 mousePosition, Sims3.UI.WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new Sims3.UI.SimpleTextTooltip(this.ToTooltipString());
		}

		#endregion

		/// <summary>
		/// Adds a map tag for the coupon's store to the sim's map tag manager, unless the store is
		/// already tagged. It reads the mLocation field directly, so it does not re-resolve a
		/// destroyed store the way the Location property does.
		/// </summary>
		public void ActivateMapTag(Sim s)
		{
			if (s.MapTagManager != null)
			{
				if (!s.MapTagManager.HasTag(mLocation))
				{
					s.MapTagManager.AddTag(mLocation as ISupportMapTags);
				}
			}
		}

		/// <summary>
		/// Reads the alarm's remaining time in minutes and formats it as relative clock text. Save
		/// and load store the same minute value.
		/// </summary>
		public string GetCouponTimeRemainingString()
		{
			float hoursLeft = GetTimeLeft(mExpirationAlarmHandle, TimeUnit.Minutes);
			return SimClockUtils.GetTextRelative(hoursLeft, false);
		}

		public abstract InteractionDefinition GetUseInteraction();
		public abstract string GetText();

		/// <summary>
		/// Debug-only interaction that shows the coupon's text as a system notification, so the
		/// text can be checked without hovering.
		/// </summary>
		private sealed class DEBUG_ShowTNS : ImmediateInteraction<Sim, Coupon>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				StyledNotification.Format format = new StyledNotification.Format(Target.GetText(), Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);

				StyledNotification.Show(format);
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Coupon, DEBUG_ShowTNS>
			{
				protected override string GetInteractionName(Sim a, Coupon target, InteractionObjectPair interaction)
				{
					return "Show Tooltip";
				}

				protected override bool Test(Sim a, Coupon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		#region Properties

		public int Discount
		{
			get
			{
				return mDiscount;
			}
		}

		/// <summary>
		/// When the original store is missing or destroyed, the coupon quietly rebinds to a random
		/// store of the same type and records its id. Callers therefore get a usable store whenever
		/// one exists, though not always the one that was on the coupon.
		/// </summary>
		public GameObject Location
		{
			get
			{
				// Restock the store
				if ((mLocation == null) || (mLocation.HasBeenDestroyed))
				{
					mLocation = GetStoreForCouponType(mCoupType);
					if (mLocation != null)
					{
						mLocationId = mLocation.ObjectId.Value;
					}
				}

				return mLocation;
			}
		}

		#endregion

		#region GameObject
		/// <summary>
		/// Makes the coupon a sim inventory item and registers the subclass's use interaction for
		/// use from the inventory.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			// Without this flag, coupons could stack in the inventory. Each coupon has its own
			// offer and alarm, so each needs its own slot.
			AddFlags(FlagField.DoesNotStack);
			AddInventoryInteraction(GetUseInteraction());
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DEBUG_ShowTNS.Singleton);
		}

		public override void OnCreation()
		{
			// Set an alarm for 24 hours from now, which would be midnight of the day this coupon was created. Then
			// add the number of days this should last beyond that.
			float minutes = 24f - SimClock.HoursPassedOfDay + ((kNumDaysToExpire - 1) * 24);
			// The value is in hours, because the alarm is given TimeUnit.Hours. At 15:00 with the
			// default of 3 days, it is 24 - 15 + 48 = 57 hours, so the alarm fires at the midnight
			// that ends the third day and OnExpired destroys the coupon. The alarm is persisted
			// with the object.
			mExpirationAlarmHandle = AddAlarm(minutes, TimeUnit.Hours, OnExpired, "Coupon Expire Alarm", AlarmType.AlwaysPersisted);

			// The parameters are present only for coupons built by a factory. On any other
			// creation path the offer fields keep their defaults, and ImportContent fills them
			// instead.
			CouponInitParameters parameters = Simulator.GetObjectInitParameters(this.ObjectId) as CouponInitParameters;
			if (parameters != null)
			{
				mPrice = parameters.Price;
				mDiscount = parameters.Discount;
				mIsBlowoutSpecial = parameters.IsBlowoutSpecial;
				mLocation = parameters.Location;
				mLocationId = mLocation.ObjectId.Value;
				mCoupType = parameters.CoupType;
			}
		}

		/// <summary>
		/// The alarm is removed before base disposal so that OnExpired cannot run on a disposed
		/// coupon.
		/// </summary>
		public override void Dispose()
		{
			RemoveAlarm(mExpirationAlarmHandle);
			mExpirationAlarmHandle = AlarmHandle.kInvalidHandle;
			base.Dispose();
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}
		#endregion


		#region Load/Save
		/// <summary>
		/// Writes the offer under the property keys. The alarm time is written as minutes left,
		/// which ImportContent reads back with the same unit.
		/// </summary>
		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);

			writer.WriteInt32(kPrice, mPrice);
			writer.WriteInt32(kDiscount, mDiscount);
			writer.WriteBool(kBlowout, mIsBlowoutSpecial);
			// If the store object is gone, the id saved at creation, or at the last rebind, is
			// written instead, so that the store reference is not lost.
			if (mLocation != null)
			{
				writer.WriteUint64(kLocation, mLocation.ObjectId.Value);
			}
			else
			{
				writer.WriteUint64(kLocation, mLocationId);
			}
			writer.WriteFloat(kAlarmTime, GetTimeLeft(mExpirationAlarmHandle, TimeUnit.Minutes));
            writer.WriteInt32(kCouponType, (int)mCoupType);
			return result;
		}

		/// <summary>
		/// Returns false when the store can't be found (except while on vacation) or when no time
		/// is left. Subclasses check the type after calling this method.
		/// </summary>
		public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);

			reader.ReadInt32(kPrice, out mPrice, 1);
			reader.ReadInt32(kDiscount, out mDiscount, 1);
			reader.ReadBool(kBlowout, out mIsBlowoutSpecial, false);
            int tempCoupType;
            reader.ReadInt32(kCouponType, out tempCoupType, 0);
            mCoupType = (CouponType)tempCoupType;
			// When the key is missing, the default is the invalid guid, so the lookup below gives
			// null and the load fails outside vacation.
			reader.ReadUint64(kLocation, out mLocationId, ObjectGuid.InvalidObjectGuid.Value);
			// The stored id is looked up as any GameObject, so both store and spa locations are
			// restored here.
			mLocation = GameObject.GetObject<GameObject>(new ObjectGuid(mLocationId));

			// Too bad if the store this was from doesn't exist anymore.
			if ((mLocation == null) && (!GameUtils.IsOnVacation()))
			{
				return false;
			}

			float hoursLeft;
			// A missing value defaults to 0, which counts as expired, so that coupon is rejected
			// instead of being loaded with no timer.
			reader.ReadFloat(kAlarmTime, out hoursLeft, 0.0f);
			// Uh...expired?
			if (hoursLeft <= 0.0f)
			{
				return false;
			}
			// Moves the existing expiration alarm to the saved minute count, so the coupon keeps
			// its remaining lifetime across the save.
			SetNewAlarmTime(mExpirationAlarmHandle, hoursLeft, TimeUnit.Minutes);
			return result;
		}
		#endregion
	}

	#region ShoppingCoupon
	/// <summary>
	/// Coupon for one store item at a bookstore or grocery. It stores the item's UI id and name for
	/// its text, and buying sends the sim to shop with this coupon attached.
	/// </summary>
	public class ShoppingCoupon : Coupon
	{
		private const uint kItemId = 0x74779B0;
		private const uint kName = 0x74779B4;
		private const string sLocalizationKey = "Gameplay/Objects/Coupon";

		public ShoppingCoupon()
		{
		}

        /// <summary>
        /// Adds the item id and name to the base offer. The store is taken as a ShoppingRabbitHole
        /// and passed up as the location.
        /// </summary>
        private class ShoppingCouponInitParameters : CouponInitParameters
        {
            public string ItemID;
            public string Name;

            protected ShoppingCouponInitParameters() { }
            public ShoppingCouponInitParameters(ShoppingRabbitHole store, string itemID, string name, int discount, int price, bool blowoutSpecial, CouponType coupType)
                : base(price, discount, blowoutSpecial, store, coupType)
            {
                ItemID = itemID;
                Name = name;
            }
        }

		/// <summary>
		/// The base runs first, so the alarm and offer fields are set before the item fields are
		/// read from the same parameters object.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();

			ShoppingCouponInitParameters parameters = Simulator.GetObjectInitParameters(this.ObjectId) as ShoppingCouponInitParameters;
			if (parameters != null)
			{
				SaleItemID = parameters.ItemID;
				Name = parameters.Name;
			}
		}

		#region factory
		/// <summary>
		/// Picks a random store of the type and a random item from it. The discount comes from the
		/// item's price before the coupon, and the price stored on the coupon is the already
		/// discounted coupon price. Returns null if no store is found or the store is not a
		/// ShoppingRabbitHole.
		/// </summary>
		public static Coupon CreateCoupon(CouponType coupType)
		{
			ShoppingRabbitHole store = GetStoreForCouponType(coupType) as ShoppingRabbitHole;
			if (store != null)
			{
				StoreItem itemToDiscount = store.GetRandomItem();
				int discountModifier = store.TuningShopping.PercentPriceModifier;
				int nonDiscountedPrice = itemToDiscount.GetPreCouponPrice(discountModifier);
				bool isBlowoutSpecial = RandomUtil.RandomChance(kPercentChanceForBlowoutSpecial);
				int discountPercent = GetDiscount(nonDiscountedPrice, isBlowoutSpecial);
				// The store's own percent price modifier goes into both price calls, so the coupon
				// price and the price the discount was chosen from start from the same base.
				int price = itemToDiscount.GetCouponPrice(discountModifier, discountPercent);

				ShoppingCouponInitParameters parameters = new ShoppingCouponInitParameters(store, itemToDiscount.StoreUIItemID, itemToDiscount.Name, discountPercent, price, isBlowoutSpecial, coupType);
				return GlobalFunctions.CreateObjectOutOfWorld("Coupon", null, parameters) as Coupon;
			}

			return null;
		}
		#endregion

		public string SaleItemID;
		public string Name;

		public ShoppingRabbitHole Store
		{
			get
			{
				return Location as ShoppingRabbitHole;
			}
		}

		#region Localization

		private static string LocalizeString(String name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Builds the coupon description from the item name, the price, the discount and the time
		/// remaining, using localized text keys.
		/// </summary>
		public string CreateCouponText()
		{
			string minsRemaining = GetCouponTimeRemainingString();

			string localizeKey = "CouponText";
			// Only BookStore gets the bookstore text. Every other type, including Any, uses the
			// grocery text.
			if (mCoupType == CouponType.BookStore)
			{
				localizeKey += "Bookstore";
			}
			else
			{
				localizeKey += "Grocery";
			}
			string text = LocalizeString(localizeKey, Name, mPrice, mDiscount, minsRemaining);

			// The blowout line is put in front of the normal text, not in place of it.
			if (mIsBlowoutSpecial)
			{
				return LocalizeString("BlowoutSpecial") + text;
			}
			return text;
		}
		#endregion

		public override InteractionDefinition GetUseInteraction()
		{
			return Buy.Singleton;
		}

		public override string GetText()
		{
			return CreateCouponText();
		}

		#region Load/Save
		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);

			writer.WriteString(kItemId, SaleItemID);
			writer.WriteString(kName, Name);
			return result;
		}

		/// <summary>
		/// The base load runs first and sets mCoupType. Only bookstore or grocery coupons with both
		/// item id and name present are accepted.
		/// </summary>
		public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);

			if ((mCoupType != CouponType.BookStore) && (mCoupType != CouponType.GroceryStore))
			{
				return false;
			}

			reader.ReadString(kItemId, out SaleItemID, null);
			if (SaleItemID == null)
			{
				return false;
			}
			reader.ReadString(kName, out Name, null);
			if (Name == null)
			{
				return false;
			}
			return result;
		}
		#endregion

		#region nested interactions
		/// <summary>
		/// Use-from-inventory action that queues a shopping visit at the coupon's store with this
		/// coupon attached.
		/// </summary>
		private sealed class Buy : ImmediateInteraction<Sim, ShoppingCoupon>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Store re-reads Location on each access, so a destroyed store is swapped for another
			/// one of the same type before the visit is queued.
			/// </summary>
			protected override bool RunFromInventory()
			{
				if (Target.Store == null)
				{
					return false;
				}

				// Recipe stores are checked first and get the recipe-shopping interaction. All
				// other shopping stores get the generic shop interaction.
				if (Target.Store is RecipeShoppingRabbitHole)
				{
                    if (RecipeShoppingRabbitHole.ShopByRecipe.Singleton.CreateInstance(Target.Store, Actor, Actor.InheritedPriority(), false, true) is RecipeShoppingRabbitHole.ShopByRecipe shopInteraction)
                    {
                        // The shopping interaction only gets the coupon's object id, not the
                        // coupon object itself.
                        shopInteraction.CouponGuid = Target.ObjectId;

                        Actor.InteractionQueue.Add(shopInteraction);
                    }
				}
				else if (Target.Store != null)
				{
                    if (ShoppingRabbitHole.ShopInRabbitHole.Singleton.CreateInstance(Target.Store, Actor, Actor.InheritedPriority(), false, true) is ShoppingRabbitHole.ShopInRabbitHole shopInteraction)
                    {
                        shopInteraction.CouponGuid = Target.ObjectId;

                        Actor.InteractionQueue.Add(shopInteraction);
                    }
				}
				else
				{
					// No store
					return false;
				}
				return true;
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, ShoppingCoupon, Buy>
			{
				/// <summary>
				/// Hidden when there is no store or another sim holds the coupon. Greyed out with
				/// the store-closed text when the store is closed, and also when the location is
				/// not a shopping store.
				/// </summary>
				protected override bool Test(Sim a, ShoppingCoupon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Location == null)
					{
						// No store to use the coupon
						return false;
					}
					if (target.InUse)
					{
						// Reserved by another sim
						return false;
					}

					if ((target.Store != null) && target.Store.IsShopOpen(isAutonomous, a.IsSelectable))
					{
						return true;
					}

					// A tooltip is set only on this path, so players see why the action is greyed
					// out.
					greyedOutTooltipCallback = () => { return ShoppingRabbitHole.StoreClosedText; };
					return false;
				}
			}
		}
		#endregion
	}
	#endregion

	#region DaySpaCoupon
	/// <summary>
	/// Coupon for one priced treatment at a day spa. Using it shows that treatment on the spa, and
	/// the treatment keeps a reference back to the coupon.
	/// </summary>
	public class DaySpaCoupon : Coupon
	{
		private const uint kIndex = 0x7478388;
		private const uint kLevel = 0x747838C;
		private const string sLocalizationKey = "Gameplay/Objects/Coupon/DaySpaCoupon";

		public DaySpaCoupon()
		{
		}

		/// <summary>
		/// Always sets the Spa type, so a spa coupon created from these parameters can't carry any
		/// other type.
		/// </summary>
		protected class DaySpaCouponInitParameters : CouponInitParameters
		{
			public InteractionDefinition DiscountedInteraction;

			private DaySpaCouponInitParameters()
			{ }
			public DaySpaCouponInitParameters(int discount, int price, bool blowoutSpecial, GameObject location, InteractionDefinition discountedInteraction)
				: base(price, discount, blowoutSpecial, location, CouponType.Spa)
			{
				DiscountedInteraction = discountedInteraction;
			}
		}

		private InteractionDefinition mDiscountedInteraction;

		public InteractionDefinition DiscountedInteraction
		{
			get
			{
				return mDiscountedInteraction;
			}
		}

		#region Localization

		private static string LocalizeString(String name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#endregion

		public override void OnCreation()
		{
			base.OnCreation();

			DaySpaCouponInitParameters parameters = Simulator.GetObjectInitParameters(this.ObjectId) as DaySpaCouponInitParameters;
			if (parameters != null)
			{
				mDiscountedInteraction = parameters.DiscountedInteraction;
			}
		}

		public override InteractionDefinition GetUseInteraction()
		{
			return GetSpaTreatmentProxy.Singleton;
		}

		public override string GetText()
		{
			string minsRemaining = GetCouponTimeRemainingString();

			string text = LocalizeString("Text", GetInteractionText(), mPrice, mDiscount, minsRemaining);

			return text;
		}

		/// <summary>
		/// Reads the treatment's name as shown to the owner of the inventory the coupon sits in, so
		/// it relies on the coupon being in an inventory.
		/// </summary>
		private string GetInteractionText()
		{
			return (mDiscountedInteraction as IPricedInteraction).GetOriginalInteractionName(ItemComp.InventoryParent.Owner as Sims3.Gameplay.Interfaces.IActor);
		}

		#region factory
		/// <summary>
		/// Returns null when the world has no day spas. Otherwise it picks a random spa and one of
		/// its interactions, then discounts by that interaction's cost.
		/// </summary>
		public static Coupon CreateCoupon()
		{
			IDaySpa[] daySpas = Queries.GetObjects<IDaySpa>();

			if (daySpas.Length == 0)
			{
				return null;
			}

			IDaySpa daySpa = RandomUtil.GetRandomObjectFromList(daySpas);
			InteractionDefinition discountedInteraction = daySpa.GetRandomInteraction();
			int nonDiscountedPrice = (discountedInteraction as IPricedInteraction).Cost;
			bool isBlowoutSpecial = RandomUtil.RandomChance(kPercentChanceForBlowoutSpecial);
			int discountPercent = GetDiscount(nonDiscountedPrice, isBlowoutSpecial);

			// Unlike a shopping coupon, the price passed here is the cost before the discount.
			DaySpaCouponInitParameters parameters = new DaySpaCouponInitParameters(discountPercent, nonDiscountedPrice, isBlowoutSpecial, daySpa as GameObject, discountedInteraction);
			// The subclass name is given explicitly so that a DaySpaCoupon gets created. Once it
			// exists, the chosen interaction is linked back to the new coupon.
			Coupon coupon = GlobalFunctions.CreateObjectOutOfWorld("Coupon", "Sims3.Gameplay.Objects.DaySpaCoupon", parameters) as Coupon;
			(discountedInteraction as IPricedInteraction).Coupon = coupon;
			return coupon;
		}
		#endregion

		#region Load/Save
		/// <summary>
		/// Instead of saving the interaction itself, it saves an index and a level that the spa can
		/// turn back into the interaction. If the location is not a spa, the result is false, after
		/// the base fields have been written.
		/// </summary>
		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);

			IDaySpa daySpa = Location as IDaySpa;
			if (daySpa == null)
			{
				return false;
			}
			int index;
			int level;
			daySpa.GetExportData(mDiscountedInteraction, out index, out level);
			writer.WriteInt32(kIndex, index);
			writer.WriteInt32(kLevel, level);
			return result;
		}

		/// <summary>
		/// Rebuilds the discounted interaction from the saved index and level through the current
		/// spa. The load fails when the type is not Spa, when no spa is found, or when the spa
		/// returns no interaction.
		/// </summary>
		public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);

			if (mCoupType != CouponType.Spa)
			{
				return false;
			}

			IDaySpa daySpa = Location as IDaySpa;
			if (daySpa == null)
			{
				return false;
			}
			int index;
			// When a key is missing, -1 is passed on to GetImportInteraction, and the load fails
			// here if that gives no interaction.
			reader.ReadInt32(kIndex, out index, -1);
			int level;
			reader.ReadInt32(kLevel, out level, -1);
			mDiscountedInteraction = daySpa.GetImportInteraction(index, level);
			if (mDiscountedInteraction == null)
			{
				return false;
			}
			return result;
		}
		#endregion

		#region nested interactions
		/// <summary>
		/// A placeholder use action. It never runs itself but lists the real discounted treatment
		/// in its place.
		/// </summary>
		private sealed class GetSpaTreatmentProxy : Interaction<Sim, DaySpaCoupon>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, DaySpaCoupon, GetSpaTreatmentProxy>
			{
				/// <summary>
				/// Lists the discounted interaction against the spa, so choosing it runs the actual
				/// treatment at the spa rather than at the coupon.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, DaySpaCoupon target, List<InteractionObjectPair> results)
				{
					if (target.Location != null)
					{
						results.Add(new InteractionObjectPair(target.DiscountedInteraction, target.Location as IGameObject));
					}
				}

				/// <summary>
				/// Hides the action when no spa can be resolved, so the list never holds a
				/// treatment that has no target.
				/// </summary>
				protected override bool Test(Sim actor, DaySpaCoupon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Location == null)
					{
						return false;
					}
					return true;
				}
			}
		}
		#endregion
	}
	#endregion
}
