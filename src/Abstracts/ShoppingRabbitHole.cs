/*
 * Runs store rabbit holes: in-game opening and closing times, random timed sales, building the
 * store's item catalog from a data table, and the purchase flow. A player-controlled Sim's shop
 * interaction first combines trait, employee and sale discounts into one percentage. It then opens
 * the shopping UI through StartShopping and waits until the UI-closed callback adds a Finished
 * exit reason. Purchases go through BuyMultipleItems, which schedules BuyDelegate.Callback as a
 * simulator task. That task creates each object, waits for it to initialize, and hands each one to
 * DoSharedItemPurchaseCode for inventory placement, payment and events. ShoppingModel.CurrentStore
 * is shared state: it is set for the whole shopping session so purchase code can tell which store
 * is selling.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base for stores: subclasses supply the item catalog, tuning, data table name and sellable
    /// list, while this class owns the alarms, sale state and shopping interactions.
    /// </summary>
    public abstract class ShoppingRabbitHole : RabbitHole, IRabbitHoleSellsGoodsOrServices
    {
        /// <summary>
        /// Per-store tuning read through the abstract TuningShopping property. Hours are fractions
        /// of a day, so 0 and 24 together mean the store is open all day.
        /// </summary>
        public class Tuning
        {
            [TunableComment("Range: Float 0.0 to 24.0. Description: Time the store opens for user directed use")]
            public float OpenTime_UserDirected = 0f;
            [TunableComment("Range: Float 0.0 to 24.0. Description: Time the store closes for user directed use")]
            public float CloseTime_UserDirected = 24f;
            [TunableComment("Range: Float 0.0 to 24.0. Description: Time the store opens for autonomous use")]
            public float OpenTime_Autonomous = 9f;
            [TunableComment("Range: Float 0.0 to 24.0. Description: Time the store closes for autonomous use")]
            public float CloseTime_Autonomous = 21f;
            /// <summary>
            /// Passed unchanged as percentPriceModifier to StartShopping and then to
            /// StoreItem.CreateUIItem, for both recipe and non-recipe shops.
            /// </summary>
            [TunableComment("Range: int -100 to 100. Description: what percent of the catalog price to add to the item's price.  negative number decreases price")]
            public int PercentPriceModifier = 50;
            [TunableComment("What time of day (0.0 to 24.0) the store will test to see if it should trigger a sale")]
            public float CheckForSaleTimeOfDay = 9f;
            [TunableComment("Range: int 0 to 100. Description: Chance of the store having a sale. Store tests if it should have a sale every day unless a sale is already going on")]
            public int PercentChanceOfSale = 50;
            [TunableComment("Range: int 0 to 100 . Description: Min discount percentage for sale")]
            public int MinSalePercentage = 10;
            [TunableComment("Range: int 0 to 100 and > Min. Description: Max discount percentage for sale")]
            public int MaxSalePercentage = 80;
            [TunableComment("Range: int 0 to 100. Description: Forces sale percentage to be a multiple of this value.  Example if SaleIncCap = 5 then only things like 5, 10, 15, 20 will be chosen for the sale amount")]
            public int SaleIncCap = 5;
            [TunableComment("Range: Int > 0. Description: Min number of days the sale can lasts")]
            public int MinNumSaleDays = 1;
            [TunableComment("Range: Int > Min. Description: Max number of days the sale can last")]
            public int MaxNumSaleDays = 5;
            [TunableComment("Bool: Description: True if you want all items bought at this store to be put in the customer's family inventory.  False if you want them put in the Individual Sim's inventory")]
            public bool PutInFamilyInventory = false;
            [TunableComment("Employee discount percent.  This discount is given on every item (on top of any other discounts) if a Sim works in this rabbit hole.")]
            public float EmployeeDiscountPercent = 20f;
        }

        private const string sLocalizationKey = "Gameplay/Abstracts/ShoppingRabbitHole";

        /// <summary>
        /// Prefixes the name with this class's key and a colon, giving a key such as
        /// "Gameplay/Abstracts/ShoppingRabbitHole:SaleStartsDialogText".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(ShoppingRabbitHole.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Holds one checkout's cart, buyer, destination inventory and UI model until Callback runs
        /// on a simulator task scheduled by BuyMultipleItems.
        /// </summary>
        private class BuyDelegate
        {
            public Dictionary<string, ToBuyItems> mItems;

            public Sim mCustomer;

            public Inventory mInventory;

            public ShoppingModel mShoppingModel;

            /// <summary>
            /// Links a created object id to the UI item it came from and the init parameters needed
            /// to fetch its script object once the simulator has initialized it.
            /// </summary>
            private class ProcessListItem
            {
                public ShoppingUIItem mItem;

                public ObjectGuid mObj;

                public Simulator.ObjectInitParameters mInitData;

                public ProcessListItem(ShoppingUIItem item, ObjectGuid obj, Simulator.ObjectInitParameters initData)
                {
                    this.mItem = item;
                    this.mObj = obj;
                    this.mInitData = initData;
                }
            }

            public BuyDelegate(Dictionary<string, ToBuyItems> items, Sim customer, Inventory inventory, ShoppingModel shoppingModel)
            {
                this.mItems = items;
                this.mCustomer = customer;
                this.mInventory = inventory;
                this.mShoppingModel = shoppingModel;
            }

            /// <summary>
            /// Works in three phases: create every object, wait until all of them are initialized,
            /// then process each purchase. After that it consumes used coupons, sends purchase
            /// events, and reports back through mShoppingModel. Because it uses Simulator.Sleep, it
            /// must run inside a simulator task, which is how BuyMultipleItems starts it.
            /// </summary>
            public void Callback()
            {
                bool saleActive = false;
                bool inFamilyInventory = false;
                Dictionary<ShoppingCoupon, bool> usedCouponDict = new Dictionary<ShoppingCoupon, bool>();
                List<ShoppingRabbitHole.BuyDelegate.ProcessListItem> initList = new List<ShoppingRabbitHole.BuyDelegate.ProcessListItem>();
                List<ShoppingRabbitHole.BuyDelegate.ProcessListItem> processList = new List<ShoppingRabbitHole.BuyDelegate.ProcessListItem>();
                List<IGameObject> boughtItems = new List<IGameObject>();
                foreach (KeyValuePair<string, ToBuyItems> pair in this.mItems)
                {
                    ToBuyItems items = pair.Value;
                    ShoppingUIItem item = (ShoppingUIItem)((object)items.Item);
                    // Counts down from the cart quantity, so an entry with Count 3 creates three
                    // separate objects; a Count of 0 or less creates none.
                    for (int i = items.Count; i > 0; i--)
                    {
                        Simulator.ObjectInitParameters initParams = new Simulator.ObjectInitParameters();
                        ObjectGuid objId = item.CreateItem(initParams, this.mShoppingModel.ItemQuality);
                        // A failed creation is dropped without notice, so it is never charged,
                        // processed or counted in costOfItems.
                        if (objId != ObjectGuid.InvalidObjectGuid)
                        {
                            inFamilyInventory |= item.PlaceInFamilyInventory;
                            ShoppingRabbitHole.BuyDelegate.ProcessListItem listItem = new ShoppingRabbitHole.BuyDelegate.ProcessListItem(item, objId, initParams);
                            initList.Add(listItem);
                        }
                    }
                }
                // Clears the caller's dictionary, which the UI model may still reference, so the
                // cart is empty once creation has been queued.
                this.mItems.Clear();
                int count = initList.Count;
                // Polls until every created object reports init done. Finished entries move to
                // processList and are removed in place, which is why j advances only when nothing
                // was removed. If an object never finishes, this loop keeps running.
                while (count > 0)
                {
                    int j = 0;
                    while (j < count)
                    {
                        ShoppingRabbitHole.BuyDelegate.ProcessListItem thisListItem = initList[j];
                        if (Simulator.IsInitDone(thisListItem.mObj))
                        {
                            processList.Add(thisListItem);
                            initList.Remove(thisListItem);
                            count--;
                        }
                        else
                        {
                            j++;
                        }
                    }
                    count = initList.Count;
                    // Yields the task for one tick between polling passes so that the simulator
                    // can make progress on initialization.
                    Simulator.Sleep(0u);
                }
                // The freebie check counts individual objects, not cart lines, so three copies of
                // one item count as three.
                bool mayGetFreebies = processList.Count <= CelebrityManager.kCelebrityMaxItemsFreebieAllowed;
                float celebrityDiscount = this.mCustomer.CelebrityManager.GetCelebrityDiscount(mayGetFreebies);
                int costOfItems = 0;
                foreach (ShoppingRabbitHole.BuyDelegate.ProcessListItem thisItem in processList)
                {
                    // Only now, after init is done, can the script object be fetched. ProcessItem
                    // and the depreciation seed both need it.
                    IGameObject obj = GlobalFunctions.GetInitializedScriptObject(thisItem.mObj, thisItem.mInitData, default(ResourceKey));
                    thisItem.mItem.ProcessItem(obj);
                    if (thisItem.mItem.SetPurchasedPrice)
                    {
                        obj.InitialStoreDepreciation(thisItem.mItem.ActualPrice);
                    }
                    // ORs in DoSharedItemPurchaseCode's return value, so a single true result for
                    // any item adds the GotAGoodDeal buff below.
                    saleActive |= ShoppingRabbitHole.DoSharedItemPurchaseCode(obj, thisItem.mItem, this.mCustomer, this.mInventory, usedCouponDict, this.mShoppingModel.SaleActive, celebrityDiscount);
                    boughtItems.Add(obj);
                    costOfItems += thisItem.mItem.ActualPrice;
                }
                // The saved amount is the total times the discount, truncated: for example, 250
                // simoleons at a 0.1 discount shows 25.
                CelebrityManager.ShowPositiveReactionToDiscount(this.mCustomer, null, costOfItems, (int)((float)costOfItems * celebrityDiscount), celebrityDiscount);
                // Coupons are removed only after every item is processed, so a coupon shared by
                // several purchased items is destroyed once. The dictionary holds each coupon at
                // most once.
                foreach (KeyValuePair<ShoppingCoupon, bool> couponPair in usedCouponDict)
                {
                    ShoppingCoupon coupon = couponPair.Key;
                    this.mCustomer.Inventory.RemoveByForce(coupon);
                    coupon.Destroy();
                }
                // Each object sends the general, rabbit-hole and collector events. Comics also
                // send a comic event, with only the customer attached.
                foreach (IGameObject obj2 in boughtItems)
                {
                    EventTracker.SendEvent(EventTypeId.kBoughtObject, this.mCustomer, obj2);
                    EventTracker.SendEvent(EventTypeId.kBoughtObjectAtRabbithole, this.mCustomer, obj2);
                    EventTracker.SendEvent(EventTypeId.kHighTechCollector, this.mCustomer, obj2);
                    if (obj2 is BookComic)
                    {
                        EventTracker.SendEvent(EventTypeId.kBoughtComic, this.mCustomer);
                    }
                }
                if (saleActive)
                {
                    this.mCustomer.BuffManager.AddElement(BuffNames.GotAGoodDeal, Origin.FromStore);
                }
                // Tells the UI whether at least one created item was flagged for the family
                // inventory, which the UI can use to report where purchases went.
                this.mShoppingModel.ItemBoughtForFamilyInventory = inFamilyInventory;
                this.mShoppingModel.BuyingItems = BuyResult.InProcess;
            }
        }

        /// <summary>
        /// User-directed shopping for a selectable Sim. It applies an optional coupon, opens the
        /// shopping UI, and keeps the Sim inside the rabbit hole until the UI closes.
        /// </summary>
        public class ShopInRabbitHole : RabbitHole.ModalDialogRabbitHoleInteraction<ShoppingRabbitHole>
        {
            /// <summary>
            /// Set by whoever queues the interaction to preselect a coupon item. When left invalid,
            /// no coupon is involved.
            /// </summary>
            public ObjectGuid CouponGuid = ObjectGuid.InvalidObjectGuid;

            public static readonly InteractionDefinition Singleton = new ShoppingRabbitHole.ShopInRabbitHole.Definition();

            protected class Definition<T> : MetaInteractionDefinition<Sim, ShoppingRabbitHole, T>, IMetaRabbitHoleInteraction where T : ShoppingRabbitHole.ShopInRabbitHole, new()
            {
                /// <summary>
                /// Never offered autonomously. Because isAutonomous is false past the first check,
                /// IsShopOpen uses the user-directed hours. Outside those hours the option is
                /// greyed out with the store-closed tooltip.
                /// </summary>
                protected override bool Test(Sim a, ShoppingRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        return false;
                    }
                    if (target.IsShopOpen(isAutonomous, a.IsSelectable))
                    {
                        return true;
                    }
                    greyedOutTooltipCallback = delegate
                    {
                        return Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ShoppingRabbithole:StoreClosed", new object[0]);
                    };
                    return false;
                }
            }

            private class Definition : ShoppingRabbitHole.ShopInRabbitHole.Definition<ShoppingRabbitHole.ShopInRabbitHole>
            {
            }

            /// <summary>
            /// When a coupon was attached, the interaction becomes invalid once the coupon no
            /// longer exists or has left the actor's inventory.
            /// </summary>
            public override bool Test()
            {
                if (this.CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon coupon = GameObject.GetObject<ShoppingCoupon>(this.CouponGuid);
                    if (coupon == null || !base.Actor.Inventory.Contains(coupon))
                    {
                        return false;
                    }
                }
                return base.Test();
            }

            /// <summary>
            /// Releases the coupon use-list entry added in InRabbitHole. It checks IsActorUsingMe
            /// first, so it also works if the interaction ended before that entry was made.
            /// </summary>
            public override void Cleanup()
            {
                if (this.CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon coupon = GameObject.GetObject<ShoppingCoupon>(this.CouponGuid);
                    if (coupon != null && coupon.IsActorUsingMe(base.Actor))
                    {
                        coupon.RemoveFromUseList(base.Actor);
                    }
                }
                base.Cleanup();
            }

            /// <summary>
            /// Returns false at once for Sims the player cannot control, because there is no one to
            /// drive the UI. A coupon that went missing since Test also ends the interaction.
            /// </summary>
            protected override bool InRabbitHole()
            {
                if (!base.Actor.IsSelectable)
                {
                    return false;
                }
                string initialCouponItemID = null;
                if (this.CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon coupon = GameObject.GetObject<ShoppingCoupon>(this.CouponGuid);
                    if (coupon != null && base.Actor.Inventory.Contains(coupon))
                    {
                        coupon.AddToUseList(base.Actor);
                        initialCouponItemID = coupon.SaleItemID;
                    }
                    else
                    {
                        return false;
                    }
                }
                // The destination inventory is decided here, before the UI opens, and passed
                // through StartShopping to the eventual purchase.
                Inventory inventory = (!base.Target.TuningShopping.PutInFamilyInventory) ? base.Actor.Inventory : base.Actor.Household.SharedFamilyInventory.Inventory;
                // Must be set before the UI opens and stay set while it is open, because
                // DoSharedItemPurchaseCode checks this static for consignment stores. It is
                // cleared after the loop.
                ShoppingModel.CurrentStore = base.Target;
                // Recipe shops pass the raw sale percentage and the persisted static cart. Other
                // shops ignore trait and employee discounts for recipes.
                if (base.Target is RecipeShoppingRabbitHole)
                {
                    ShoppingRabbitHole.StartShopping(base.Actor, base.Target.ItemDictionary, base.Target.TuningShopping.PercentPriceModifier, base.Target.SalePercentage, 0, initialCouponItemID, inventory, ShoppingRabbitHole.sSavedShoppingCart, new ShoppingRabbitHole.ShoppingFinished(this.CallbackUIClosed), new ShoppingRabbitHole.CreateSellableCallback(base.Target.CreateSellableObjectsList), true);
                }
                else
                {
                    // Discounts compound multiplicatively rather than adding. For example, a 20%
                    // employee discount and a 20% sale give 0.8 × 0.8 = 0.64, which becomes a 36%
                    // discount after the two lines below, not 40%.
                    float multiplier = 1f;
                    if (base.Target is IBookstore && base.Actor.HasTrait(TraitNames.BookshopBargainer))
                    {
                        multiplier *= 1f - TraitTuning.BookshopBargainerSalePercentAdd / 100f;
                    }
                    if (base.Actor.HasTrait(TraitNames.Haggler))
                    {
                        multiplier *= 1f - TraitTuning.HagglerSalePercentAdd / 100f;
                    }
                    if (base.Actor.Occupation != null && base.Actor.Occupation.CareerLoc != null && base.Actor.Occupation.CareerLoc.Owner == base.Target)
                    {
                        multiplier *= 1f - base.Target.TuningShopping.EmployeeDiscountPercent / 100f;
                    }
                    multiplier *= 1f - base.Target.SalePercentage / 100f;
                    // Converts the remaining-price factor back into a discount percentage. The int
                    // cast truncates, so 0.355 becomes 35.
                    multiplier = 1f - multiplier;
                    multiplier *= 100f;
                    ShoppingRabbitHole.StartShopping(base.Actor, base.Target.ItemDictionary, base.Target.TuningShopping.PercentPriceModifier, (int)multiplier, 0, initialCouponItemID, inventory, null, new ShoppingRabbitHole.ShoppingFinished(this.CallbackUIClosed), new ShoppingRabbitHole.CreateSellableCallback(base.Target.CreateSellableObjectsList), true);
                }
                this.BeginCommodityUpdates();
                this.TryDisablingCameraFollow(base.Actor);
                // Blocks in the rabbit hole until an exit reason is added. CallbackUIClosed adds
                // Finished when the UI closes.
                bool loopReturn = this.DoLoop(ExitReason.Finished);
                EventTracker.SendEvent(EventTypeId.kReceivedRabbitHoleTreatment, base.Actor, base.Target);
                this.EndCommodityUpdates(loopReturn);
                ShoppingModel.CurrentStore = null;
                return loopReturn;
            }

            /// <summary>
            /// Passed to the UI as the finished callback. Its only effect is to end DoLoop; the
            /// family-inventory flag is ignored here.
            /// </summary>
            public void CallbackUIClosed(Sim customer, bool boughtItemForFamilyInventory)
            {
                base.Actor.AddExitReason(ExitReason.Finished);
            }

            public void DoneShoppingCallback()
            {
                base.Actor.AddExitReason(ExitReason.Finished);
            }

            public ShopInRabbitHole()
            {
            }
        }

        /// <summary>
        /// The autonomy-facing counterpart of ShopInRabbitHole. It is registered only as a meta ad
        /// in OnStartupRabbitHole, not as a direct interaction on the object.
        /// </summary>
        public class AutonomouslyShopInRabbitHole : RabbitHole.MetaRabbitHoleInteraction<Sim, ShoppingRabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new ShoppingRabbitHole.AutonomouslyShopInRabbitHole.Definition();

            protected class Definition : MetaInteractionScoredByVenue<Sim, ShoppingRabbitHole, ShoppingRabbitHole.AutonomouslyShopInRabbitHole>, IMetaRabbitHoleInteraction
            {
                /// <summary>
                /// The autonomy-level gate applies only when a selectable Sim is acting
                /// autonomously. Other cases go straight to the opening-hours check.
                /// </summary>
                protected override bool Test(Sim a, ShoppingRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && a.IsSelectable)
                    {
                        AutonomyLevel autonomyState = AutonomyRestrictions.GetLevel();
                        // Selectable Sims shop autonomously only at autonomy levels of 5 (Max) and up.
                        if ((int)autonomyState < 5)
                        {
                            return false;
                        }
                    }
                    // Autonomous requests use the narrower autonomous hours, which default to 9 to
                    // 21, while direct requests use the user-directed hours.
                    if (target.IsShopOpen(isAutonomous, a.IsSelectable))
                    {
                        return true;
                    }
                    return a.IsNeighborOfPlayerWhoIsLastOneAtHome && false;
                }
            }
        }

        /// <summary>
        /// Debug-menu action added through AddDebugInteractions that starts a sale right away.
        /// </summary>
        private sealed class Debug_TriggerSale : ImmediateInteraction<Sim, ShoppingRabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new ShoppingRabbitHole.Debug_TriggerSale.Definition();

            protected override bool Run()
            {
                base.Target.TriggerSale();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, ShoppingRabbitHole, ShoppingRabbitHole.Debug_TriggerSale>
            {
                protected override string GetInteractionName(Sim a, ShoppingRabbitHole target, InteractionObjectPair interaction)
                {
                    return "Trigger Sale";
                }

                /// <summary>
                /// Hidden while a sale is running. TriggerSale would otherwise return without doing
                /// anything.
                /// </summary>
                protected override bool Test(Sim a, ShoppingRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.SaleHappening;
                }
            }
        }

        /// <summary>
        /// The UI calls this on close with the customer and whether anything bought went to the
        /// family inventory.
        /// </summary>
        public delegate void ShoppingFinished(Sim customer, bool boughtItemForFamilyInventory);
        /// <summary>
        /// Builds the list of items the customer can sell back. Stores pass
        /// CreateSellableObjectsList.
        /// </summary>
        public delegate List<ISellableUIItem> CreateSellableCallback(Sim customer);
        /// <summary>
        /// Optional filter in CreateShoppingItemDictionary. Returning false hides a store item even
        /// when the world allows it.
        /// </summary>
        public delegate bool ItemValidityDelegate(StoreItem item);

        /// <summary>
        /// A single static list of StoreUIItemID strings kept across saves and shared by all recipe
        /// stores. It is filled by SaveShoppingCart and resolved back into items by
        /// CreateShoppingItemDictionary.
        /// </summary>
        [PersistableStatic]
        public static List<string> sSavedShoppingCart = new List<string>();

        /// <summary>
        /// Changed only by the open and close alarm callbacks. IsShopOpen does not read it; it
        /// checks the clock directly.
        /// </summary>
        public bool StoreIsOpen;

        /// <summary>
        /// The current sale discount in whole percent. A value of 0 means no sale. It is set by
        /// TriggerSale and reset by SaleOverAlarmHandler.
        /// </summary>
        public float SalePercentage;

        public Dictionary<string, List<GameObject>> sellableItems;

        [TunableAttribute]
        private static string kDataFileName = "Shopping";

        [TunableAttribute]
        private static float kMinNumMinutesForNPCsToWaitInside = 10f;

        [TunableAttribute]
        private static float kMaxNumMinutesForNPCsToWaitInside = 90f;

        /// <summary>
        /// Alarm handles are kept on the instance, and every alarm is created as AlwaysPersisted.
        /// </summary>
        private AlarmHandle mSaleOverAlarm;
        private AlarmHandle mOpenAlarm;
        private AlarmHandle mCloseAlarm;
        private AlarmHandle mCheckForSaleAlarm;

        /// <summary>
        /// Uses the objects key path, not this class's own localization key.
        /// </summary>
        public static string StoreClosedText
        {
            get
            {
                return Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ShoppingRabbitHole:StoreClosed", new object[0]);
            }
        }

        public abstract InteractionDefinition GetObjectSpecificShoppingInteractionDefinition();

        public abstract string DataTableName
        {
            get;
        }

        public abstract string StoreName
        {
            get;
        }

        public abstract Dictionary<string, List<StoreItem>> ItemDictionary
        {
            get;
        }

        public abstract ShoppingRabbitHole.Tuning TuningShopping
        {
            get;
        }

        public abstract InteractionDefinition GetShoppingInteraction();

        public abstract bool SimHasItemsToSell(Sim customer);

        public abstract List<ISellableUIItem> CreateSellableObjectsList(Sim customer);

        /// <summary>
        /// Creation callback for store items whose custom data is a bare object name string. The
        /// quality argument is ignored, and a failed creation returns the invalid guid.
        /// </summary>
        public static ObjectGuid CreateObjectFromDBName(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            IGameObject item = GlobalFunctions.CreateObjectOutOfWorld((string)customData, null, initData);
            if (item == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return item.ObjectId;
        }

        /// <summary>
        /// Same as CreateObjectFromDBName, but the custom data must be a name and product version
        /// Pair, which is the form CreateItemDictionary stores.
        /// </summary>
        public static ObjectGuid CreateObjectFromDBNameAndProductVersion(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            Pair<string, ProductVersion> dbNameProductVersionPair = (Pair<string,ProductVersion>)customData;
            IGameObject item = GlobalFunctions.CreateObjectOutOfWorld(dbNameProductVersionPair.First, dbNameProductVersionPair.Second, null, initData);
            if (item == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return item.ObjectId;
        }

        /// <summary>
        /// Runs after creation and takes the object out of the world, so it exists only in an
        /// inventory once bought.
        /// </summary>
        public static void ProcessObject(object customData, IGameObject item)
        {
            item.RemoveFromWorld();
        }

        public static string DataFileName
        {
            get
            {
                return ShoppingRabbitHole.kDataFileName;
            }
        }

        public static float MinNumMinutesForNPCsToWaitInside
        {
            get
            {
                return ShoppingRabbitHole.kMinNumMinutesForNPCsToWaitInside;
            }
        }

        public static float MaxNumMinutesForNPCsToWaitInside
        {
            get
            {
                return ShoppingRabbitHole.kMaxNumMinutesForNPCsToWaitInside;
            }
        }

        /// <summary>
        /// Derived only from SalePercentage, so setting it to 0 ends a sale without any other
        /// bookkeeping.
        /// </summary>
        public bool SaleHappening
        {
            get
            {
                return this.SalePercentage > 0f;
            }
        }

        public override string RabbitHoleMapTagDescriptionText
        {
            get
            {
                // Shows the always-open text only for the exact pair 0 and 24. Any other pair,
                // including an overnight pair, is shown as open and close hours.
                if (this.TuningShopping.OpenTime_UserDirected == 0f && this.TuningShopping.CloseTime_UserDirected == 24f)
                {
                    return Localization.LocalizeString("Gameplay/MapTags/StoreMapTag:OpenAlways", new object[0]);
                }
                return Localization.LocalizeString("Gameplay/MapTags/StoreMapTag:HoverText", new object[]
				{
					this.TuningShopping.OpenTime_UserDirected,
					this.TuningShopping.CloseTime_UserDirected
				});
            }
        }

        protected ShoppingRabbitHole()
        {
        }

        protected ShoppingRabbitHole(RabbitHoleType type) : base(type)
        {
        }

        /// <summary>
        /// Sets up the daily opening alarm, a repeating sale-check alarm, and a closing alarm when
        /// needed. Each uses the user-directed hours.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            this.mOpenAlarm = base.AddAlarmDay(this.TuningShopping.OpenTime_UserDirected, DaysOfTheWeek.All, new AlarmTimerCallback(this.StoreOpenCallback), "Shopping: The Store has opened", AlarmType.AlwaysPersisted);
            // The first sale check is CheckForSaleTimeOfDay minus the current hour plus 24. At
            // 15:00 with a check time of 9 that is 18 hours, landing at 9:00 next day. At 8:00 it
            // is 25 hours, so today's 9:00 check is skipped. It then repeats daily.
            float hours = SimClock.HoursPassedOfDay;
            float startTime = this.TuningShopping.CheckForSaleTimeOfDay - hours;
            startTime += 24f;
            this.mCheckForSaleAlarm = base.AddAlarmRepeating(startTime, TimeUnit.Hours, new AlarmTimerCallback(this.CheckForSaleCallback), 1f, TimeUnit.Days, "Shopping: Time to check if the store should have a sale", AlarmType.AlwaysPersisted);
            // Opening and closing times that match modulo 24, such as the defaults 0 and 24,
            // create no closing alarm, so StoreIsOpen stays true once it is set.
            if (this.TuningShopping.CloseTime_UserDirected % 24f != this.TuningShopping.OpenTime_UserDirected % 24f)
            {
                this.mCloseAlarm = base.AddAlarmDay(this.TuningShopping.CloseTime_UserDirected, DaysOfTheWeek.All, new AlarmTimerCallback(this.StoreClosedCallback), "Shopping: The store has closed", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Sealed so that every store registers the same shop, advertising and meta-ad
        /// interactions. Subclasses add their own through OnStartupShoppingRabbitHole, which runs
        /// last.
        /// </summary>
        public sealed override void OnStartupRabbitHole()
        {
            base.OnStartupRabbitHole();
            base.AddInteraction(ShoppingRabbitHole.ShopInRabbitHole.Singleton);
            base.AddInteraction(RabbitHole.DoAdvertisingDeal.Singleton);
            MetaAds.Add(new InteractionObjectPair(ShoppingRabbitHole.ShopInRabbitHole.Singleton, this));
            MetaAds.Add(new InteractionObjectPair(ShoppingRabbitHole.AutonomouslyShopInRabbitHole.Singleton, this));
            OnStartupShoppingRabbitHole();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(Debug_TriggerSale.Singleton);
        }

        public virtual void OnStartupShoppingRabbitHole()
        {

        }

        /// <summary>
        /// Builds the per-tab UI items with no validity filter, restores any saved cart items,
        /// resolves the coupon item, and then switches the game into shopping mode.
        /// </summary>
        public static void StartShopping(Sim customer, Dictionary<string, List<StoreItem>> itemDictionary, float percentPriceModifier, float salePercentage, int markupPercentage, string couponItemID, Inventory inventory, List<string> savedShoppingCart, ShoppingRabbitHole.ShoppingFinished finishedCallback, ShoppingRabbitHole.CreateSellableCallback createSellableCallback, bool sortedByDefault)
        {
            IShoppingUIItem couponItem = null;
            List<IShopItem> loadedShoppingCart = new List<IShopItem>();
            Dictionary<string, List<IShoppingUIItem>> specificItemDict = ShoppingRabbitHole.CreateShoppingItemDictionary(customer, itemDictionary, loadedShoppingCart, savedShoppingCart, percentPriceModifier, salePercentage, markupPercentage, couponItemID, out couponItem, null);
            GameStates.TransitionToShoppingMode(specificItemDict, null, finishedCallback, createSellableCallback, customer, inventory, loadedShoppingCart, savedShoppingCart, couponItem, sortedByDefault);
        }

        /// <summary>
        /// Returns only tabs that contain at least one usable item. It also fills
        /// loadedShoppingCart with the saved-cart entries that are still available, and sets
        /// couponItem to null when the coupon's item is not offered.
        /// </summary>
        protected static Dictionary<string, List<IShoppingUIItem>> CreateShoppingItemDictionary(Sim customer, Dictionary<string, List<StoreItem>> itemDictionary, List<IShopItem> loadedShoppingCart, List<string> savedShoppingCart, float percentPriceModifier, float salePercentage, int markupPercentage, string couponItemID, out IShoppingUIItem couponItem, ItemValidityDelegate validityDelegate)
        {
            Dictionary<string, List<IShoppingUIItem>> specificItemDict = new Dictionary<string, List<IShoppingUIItem>>();
            List<IShoppingUIItem> list = null;
            Dictionary<string, ShoppingCoupon> couponMap = ShoppingRabbitHole.CreateItemToCouponMap(customer);
            Dictionary<string, IShoppingUIItem> uiItemList = new Dictionary<string, IShoppingUIItem>();
            WorldName currentWorldName = GameUtils.GetCurrentWorld();
            WorldType currentWorldType = GameUtils.GetCurrentWorldType();
            foreach (KeyValuePair<string, List<StoreItem>> pair in itemDictionary)
            {
                list = new List<IShoppingUIItem>();
                foreach (StoreItem item in pair.Value)
                {
                    // An item is offered if its world type is allowed and its world list is empty,
                    // is null, contains the current world, or contains NotAWorld.
                    if (item.AllowedInWorld(currentWorldType) && (item.AllowedWorlds == null || item.AllowedWorlds.Count == 0 || item.AllowedWorlds.Contains(currentWorldName) || item.AllowedWorlds.Contains(WorldName.NotAWorld)))
                    {
                        if (validityDelegate == null || validityDelegate(item))
                        {
                            ShoppingUIItem uiItem = ShoppingRabbitHole.CreateUIItemFromStoreItem(item, percentPriceModifier, salePercentage, markupPercentage, couponMap);
                            list.Add(uiItem);
                            // A UI item is built for each tab occurrence, so an item listed under
                            // its own tab and under "All" gets two UI objects. The first one met
                            // is the one used for saved-cart and coupon lookups.
                            if (!uiItemList.ContainsKey(uiItem.StoreUIItemID))
                            {
                                uiItemList.Add(uiItem.StoreUIItemID, uiItem);
                            }
                        }
                    }
                }
                if (list.Count > 0)
                {
                    specificItemDict.Add(pair.Key, list);
                }
            }
            // Saved IDs that do not match an offered item are silently dropped from the loaded
            // cart.
            if (savedShoppingCart != null)
            {
                foreach (string storeUIItemID in savedShoppingCart)
                {
                    IShoppingUIItem item2;
                    if (uiItemList.TryGetValue(storeUIItemID, out item2))
                    {
                        loadedShoppingCart.Add(item2);
                    }
                }
            }
            if (couponItemID != null && uiItemList.ContainsKey(couponItemID))
            {
                couponItem = uiItemList[couponItemID];
            }
            else
            {
                couponItem = null;
            }
            return specificItemDict;
        }

        public static ShoppingUIItem CreateUIItemFromStoreItem(StoreItem item, float percentPriceModifier, float salePercentage, int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
        {
            ShoppingUIItem uiItem = item.CreateUIItem(percentPriceModifier, salePercentage, markupPercentage, couponMap);
            return uiItem;
        }

        /// <summary>
        /// Keys the customer's coupons by the item they discount. When two coupons target the same
        /// item, the first one found wins.
        /// </summary>
        public static Dictionary<string, ShoppingCoupon> CreateItemToCouponMap(Sim customer)
        {
            List<ShoppingCoupon> couponList = customer.Inventory.FindAll<ShoppingCoupon>(true);
            Dictionary<string, ShoppingCoupon> couponMap = new Dictionary<string, ShoppingCoupon>(couponList.Count);
            foreach (ShoppingCoupon coupon in couponList)
            {
                if (!couponMap.ContainsKey(coupon.SaleItemID))
                {
                    couponMap.Add(coupon.SaleItemID, coupon);
                }
            }
            return couponMap;
        }

        /// <summary>
        /// Overwrites the target list. Cart entries that are neither shop items nor recipes are not
        /// saved.
        /// </summary>
        public static void SaveShoppingCart(List<IShopItem> cartItems, List<string> saveShoppingList)
        {
            saveShoppingList.Clear();
            foreach (IShopItem item in cartItems)
            {
                ShoppingUIItem shoppingUIItem = item as ShoppingUIItem;
                if (shoppingUIItem != null)
                {
                    saveShoppingList.Add(shoppingUIItem.StoreUIItemID);
                }
                else
                {
                    ShoppingUIRecipe shoppingUIRecipe = item as ShoppingUIRecipe;
                    if (shoppingUIRecipe != null)
                    {
                        saveShoppingList.Add(shoppingUIRecipe.StoreUIItemID);
                    }
                }
            }
        }

        /// <summary>
        /// The open interval includes the opening hour but not the closing hour, so with autonomous
        /// hours of 9 to 21, the time 21.0 counts as closed.
        /// </summary>
        public bool IsShopOpen(bool isAutonomous, bool isSelectable)
        {
            float hoursOfDay = SimClock.HoursPassedOfDay;
            if (isAutonomous)
            {
                return hoursOfDay >= this.TuningShopping.OpenTime_Autonomous && hoursOfDay < this.TuningShopping.CloseTime_Autonomous;
            }
            return hoursOfDay >= this.TuningShopping.OpenTime_UserDirected && hoursOfDay < this.TuningShopping.CloseTime_UserDirected;
        }

        /// <summary>
        /// Every item must be a SellableUIItem; the cast throws on any other ISellableUIItem.
        /// </summary>
        public static void SellItems(Sim customer, List<ISellableUIItem> items)
        {
            foreach (ISellableUIItem item in items)
            {
                ((SellableUIItem)((object)item)).SellItem(customer);
            }
        }

        /// <summary>
        /// Depends on the "All" tab that CreateItemDictionary appends; a dictionary without it
        /// makes the lookup throw.
        /// </summary>
        public StoreItem GetRandomItem()
        {
            StoreItem item = RandomUtil.GetRandomObjectFromList<StoreItem>(this.ItemDictionary["All"]);
            return item;
        }

        /// <summary>
        /// Gives the object to the buyer's home lot and places it in inventory. When that succeeds,
        /// it runs post-buy behavior, charges through the celebrity discount when one applies, and
        /// notifies any consignment register. It returns true only for non-consignment stores when
        /// a celebrity discount is present, the actual price is below the original price, and the
        /// buyer is Frugal.
        /// </summary>
        public static bool DoSharedItemPurchaseCode(IGameObject obj, ShoppingUIItem item, Sim customer, Inventory inventory, Dictionary<ShoppingCoupon, bool> usedCouponDict, bool saleActive, float celebrityDiscount)
        {
            bool recievedEmployeeDiscount = false;
            if (obj != null)
            {
                obj.SetOwnerLot(customer.LotHome);
                World.ObjectSetCurrentLotFlag(obj.ObjectId, true);
            }
            bool success = true;
            // Items flagged for the family inventory skip the given inventory. Items that do not
            // fit in it fall back to the shared family inventory.
            if (!item.PlaceInFamilyInventory)
            {
                success = inventory.TryToAdd(obj);
            }
            if (item.PlaceInFamilyInventory || !success)
            {
                success = customer.Household.SharedFamilyInventory.Inventory.TryToAdd(obj);
            }
            if (success)
            {
                IHasPostBuyBehavior behavior = obj as IHasPostBuyBehavior;
                if (behavior != null)
                {
                    behavior.OnPostBuy(customer);
                }
                bool isCoupon = false;
                // Funds are modified and coupon use is recorded only inside this branch, so with a
                // discount of 0 neither happens here.
                if (celebrityDiscount > 0f)
                {
                    CelebrityManager.TryModifyFundsWithCelebrityDiscount(customer, null, item.ActualPrice, celebrityDiscount, false);
                    // Each coupon is recorded once even when several items share it, and the
                    // coupon event fires only for the first of those items.
                    if (item.HasCoupon && !usedCouponDict.ContainsKey(item.ItemCoupon))
                    {
                        usedCouponDict.Add(item.ItemCoupon, true);
                        isCoupon = true;
                        EventTracker.SendEvent(EventTypeId.kBoughtSomethingWithACoupon, customer);
                    }
                    if (saleActive || isCoupon)
                    {
                        EventTracker.SendEvent(EventTypeId.kBoughtSomethingOnSale, customer);
                    }
                }
                // At most one register type is notified, checked in this order. Any other store
                // falls through to the Frugal check.
                IConsignmentRegister consignmentRegister = ShoppingModel.CurrentStore as IConsignmentRegister;
                IPotionShopConsignmentRegister ingredientReg = ShoppingModel.CurrentStore as IPotionShopConsignmentRegister;
                IBotShopConsignmentRegister botReg = ShoppingModel.CurrentStore as IBotShopConsignmentRegister;
                if (consignmentRegister != null)
                {
                    consignmentRegister.OnBoughtItem(customer, obj, item.ActualPrice);
                }
                else if (ingredientReg != null)
                {
                    ingredientReg.OnBoughtItem(customer, obj, item.ActualPrice);
                }
                else if (botReg != null)
                {
                    botReg.OnBoughtItem(customer, obj, item.ActualPrice);
                }
                else
                {
                    if (celebrityDiscount != 0f && item.ActualPrice < item.OrigPrice && customer.TraitManager.HasElement(TraitNames.Frugal))
                    {
                        recievedEmployeeDiscount = true;
                    }
                }
            }
            return recievedEmployeeDiscount;
        }

        /// <summary>
        /// Returns InProcess at once. The real work runs later on a one-shot simulator task, so the
        /// caller must not reuse itemList, which the task clears.
        /// </summary>
        internal static BuyResult BuyMultipleItems(Dictionary<string, ToBuyItems> itemList, Sim customer, Inventory inventory, ShoppingModel shoppingModel)
        {
            ShoppingRabbitHole.BuyDelegate buyDele = new ShoppingRabbitHole.BuyDelegate(itemList, customer, inventory, shoppingModel);
            Simulator.AddObject(new OneShotFunctionTask(new Function(buyDele.Callback)));
            return BuyResult.InProcess;
        }

        /// <summary>
        /// Adds the installed, catalog-backed rows of the given table to per-tab lists and then
        /// appends an "All" list of everything. The dictionary must not already hold an "All" key,
        /// since Dictionary.Add throws on a duplicate.
        /// </summary>
        protected static void CreateItemDictionary(string dataTableName, Dictionary<string, List<StoreItem>> itemDictionary)
        {
            XmlDbData stringTable = XmlDbData.ReadData(ShoppingRabbitHole.DataFileName);
            // A missing data file or table returns early, leaving the dictionary without the "All"
            // tab that GetRandomItem expects.
            if (stringTable == null || stringTable.Tables == null)
            {
                return;
            }
            XmlDbTable table = null;
            stringTable.Tables.TryGetValue(dataTableName, out table);
            if (table == null)
            {
                return;
            }
            List<StoreItem> itemList = null;
            foreach (XmlDbRow row in table.Rows)
            {
                string catalogName;
                string gameObjectName = row.GetString("GameObjectName");
                string tabName = row.GetString("TabName");
                ProductVersion productVersion;
                // A missing or unparsable ProductVersion defaults to the base game. Rows for
                // versions that are not installed are skipped.
                ParserFunctions.TryParseEnum<ProductVersion>(row.GetString("ProductVersion"), out productVersion, ProductVersion.BaseGame);
                if (GameUtils.IsInstalled(productVersion))
                {
                    Pair<string, ProductVersion> dbNameVersionPair = new Pair<string, ProductVersion>(gameObjectName, productVersion);
                    ResourceKey productKey = GlobalFunctions.CreateProductKey(gameObjectName, productVersion);
                    BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, productKey);
                    float price = 0f;
                    StoreItem item = null;
                    // Rows with no matching catalog product produce no item. The placeholder name
                    // is never stored.
                    if (product != null)
                    {
                        price = product.Price;
                        catalogName = product.CatalogName;
                        ThumbnailKey thumbKey = new ThumbnailKey(product.ProductResourceKey, ThumbnailSize.Medium, 0u, 0u);
                        string oldCatalogKey = "CatalogDB_" + gameObjectName;
                        item = new StoreItem(catalogName, price, dbNameVersionPair, thumbKey, oldCatalogKey, new CreateObjectCallback(ShoppingRabbitHole.CreateObjectFromDBNameAndProductVersion), new ProcessObjectCallback(ShoppingRabbitHole.ProcessObject), null);
                    }
                    else
                    {
                        catalogName = "Error";
                    }
                    if (item != null)
                    {
                        if (itemDictionary.ContainsKey(tabName))
                        {
                            itemList = itemDictionary[tabName];
                        }
                        else
                        {
                            itemList = new List<StoreItem>();
                            itemDictionary.Add(tabName, itemList);
                        }
                        itemList.Add(item);
                    }
                }
            }
            // "All" repeats every item, so each item sits in two lists: its own tab and "All".
            itemList = new List<StoreItem>();
            foreach (List<StoreItem> list2 in itemDictionary.Values)
            {
                foreach (StoreItem storeItem in list2)
                {
                    itemList.Add(storeItem);
                }
            }
            itemDictionary.Add("All", itemList);
        }

        protected virtual void StoreOpenCallback()
        {
            this.StoreIsOpen = true;
        }

        protected virtual void StoreClosedCallback()
        {
            this.StoreIsOpen = false;
        }

        /// <summary>
        /// Rolls once per daily check and only when no sale is active. At the default 50, about
        /// half of the sale-free days start one.
        /// </summary>
        protected virtual void CheckForSaleCallback()
        {
            if (!this.SaleHappening)
            {
                if (RandomUtil.RandomChance(this.TuningShopping.PercentChanceOfSale))
                {
                    this.TriggerSale();
                }
            }
        }

        protected virtual void SaleOverAlarmHandler()
        {
            this.SalePercentage = 0f;
        }

        /// <summary>
        /// Picks a discount and a day count, schedules the end alarm, and shows the sale
        /// notification. It does nothing while a sale is running.
        /// </summary>
        public void TriggerSale()
        {
            if (this.SaleHappening)
            {
                return;
            }
            this.SalePercentage = (float)RandomUtil.GetIntMultiple(this.TuningShopping.MinSalePercentage, this.TuningShopping.MaxSalePercentage, this.TuningShopping.SaleIncCap);
            float duration = (float)RandomUtil.GetInt(this.TuningShopping.MinNumSaleDays, this.TuningShopping.MaxNumSaleDays);
            // The sale lasts the whole days before the last one, plus one open period. With hours
            // of 9 to 21 and 3 days, that is 48 + 12 = 60 hours. For an overnight pair, say 20 to
            // 2, the open period is 24 − 20 + 2 = 6. Equal times count as 24.
            float hours = (duration - 1f) * 24f;
            if (this.TuningShopping.CloseTime_UserDirected < this.TuningShopping.OpenTime_UserDirected)
            {
                hours += 24f - this.TuningShopping.OpenTime_UserDirected + this.TuningShopping.CloseTime_UserDirected;
            }
            else if (this.TuningShopping.OpenTime_UserDirected == this.TuningShopping.CloseTime_UserDirected)
            {
                hours += 24f;
            }
            else
            {
                hours += this.TuningShopping.CloseTime_UserDirected - this.TuningShopping.OpenTime_UserDirected;
            }
            // A whole-day total, such as 24 with the default 0 to 24 hours, is pulled back by 0.02
            // hours, so the sale ends just before that day mark.
            if (hours % 24f == 0f)
            {
                hours -= 0.02f;
            }
            // The alarm time is counted from now, not from the store's opening time.
            this.mSaleOverAlarm = base.AddAlarm(hours, TimeUnit.Hours, new AlarmTimerCallback(this.SaleOverAlarmHandler), "Shopping: Sale is over", AlarmType.AlwaysPersisted);
            // The notification reports the integer day count and the percentage as drawn, and is
            // anchored on the rabbit hole's proxy object.
            string text = LocalizeString("SaleStartsDialogText", new object[]
			{
				this.SalePercentage,
				(int)duration,
				this.RabbitHoleProxy
			});
            StyledNotification.Format format = new StyledNotification.Format(text, this.RabbitHoleProxy.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
            StyledNotification.Show(format);
        }

        public override MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            return MetaAutonomyVenueType.SmallShop;
        }

    }
}
