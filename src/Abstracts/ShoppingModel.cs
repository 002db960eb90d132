/*
 * Holds the state of one shopping session for the shopping UI and forwards buying, selling and
 * cart saving to ShoppingRabbitHole. Populate must run first, since it supplies the callbacks,
 * customer, inventory and saved cart that the other members read. The store being shopped is kept
 * in a static property shared by every instance, and the store-dependent properties (sell tab,
 * name, quality, sale, consignment) are all decided by that store's runtime type. BuyMultipleItems
 * expands recipes into their ingredient items and merges duplicates before buying.
 * ExitShoppingMode switches back to live mode and then reports the customer and the
 * family-inventory flag to the finished callback.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Abstracts
{
    public class ShoppingModel : IShoppingModel
    {
        /// <summary>
        /// Invoked by ExitShoppingMode with the customer and whether anything was placed in the
        /// family inventory; only Populate sets it.
        /// </summary>
        private ShoppingRabbitHole.ShoppingFinished mFinishedCallback;
        /// <summary>
        /// Produces the items the customer can sell; CreateSellableObjectsList calls it unless a
        /// buy is under way.
        /// </summary>
        private ShoppingRabbitHole.CreateSellableCallback mCreateSellableCallback;

        private Sim mCustomer;
        private Inventory mInventory;
        /// <summary>
        /// Passed to ShoppingRabbitHole.SaveShoppingCart by SaveCart; the cart is saved into this
        /// list.
        /// </summary>
        private List<string> mSavedCart;

        /// <summary>
        /// Buy states that CreateSellableObjectsList checks and BuyItemResult and BuyRecipeResult
        /// expose; Populate resets both to eNone.
        /// </summary>
        public BuyResult BuyingItems;
        public BuyResult BuyingRecipes;
        
        /// <summary>
        /// Must be called before the other instance members, because they dereference the customer,
        /// the inventory and the callbacks stored here.
        /// </summary>
        public void Populate(ShoppingRabbitHole.ShoppingFinished finishedCallback,
            ShoppingRabbitHole.CreateSellableCallback createSellableCallback, Sim curCustomer, Inventory inventory, List<string> savedCart)
        {
            mFinishedCallback = finishedCallback;
            mCreateSellableCallback = createSellableCallback;

            mCustomer = curCustomer;
            mInventory = inventory;
            mSavedCart = savedCart;

            BuyingRecipes = BuyResult.eNone;
            BuyingItems = BuyResult.eNone;
        }

        /// <summary>
        /// Cleared by EnterShoppingMode; its public setter lets other code raise it during a
        /// purchase, and ExitShoppingMode reports it.
        /// </summary>
        private bool mbItemBoughtForFamilyInventory = false;

        /// <summary>
        /// Static, so every ShoppingModel instance sees the same store, and the store-dependent
        /// properties below read it.
        /// </summary>
        private static IGameObject sCurrentStore;
        public static IGameObject CurrentStore
        {
            get
            {
                return sCurrentStore;
            }
            set
            {
                sCurrentStore = value;
            }
        }

        public bool ItemBoughtForFamilyInventory
        {
            get { return mbItemBoughtForFamilyInventory; }
            set { mbItemBoughtForFamilyInventory = value; }
        }

        public void EnterShoppingMode()
        {
            // Reset at the start of each session so the flag covers only purchases made during
            // this visit.
            mbItemBoughtForFamilyInventory = false;
        }

        public void ExitShoppingMode()
        {
            GameStates.TransitionToLiveMode();
            // Runs after the transition to live mode has been requested, so the callback sees the
            // session as finished.
            mFinishedCallback(mCustomer, mbItemBoughtForFamilyInventory);
        }

        /// <summary>
        /// Direct items keep their count; a recipe's count is applied to each of its ingredient
        /// items. For example, a recipe with count 2 using items A and B, plus item A with count 1
        /// at the same price, gives A:3 and B:2. Any other IShopItem type is ignored, and an empty
        /// result returns eNone without calling ShoppingRabbitHole.
        /// </summary>
        public BuyResult BuyMultipleItems(Dictionary<IShopItem, int> bothList)
        {
            Dictionary<string, ToBuyItems> itemsToBuy = new Dictionary<string, ToBuyItems>();

            foreach (KeyValuePair<IShopItem, int> kvp in bothList)
            {
                IShopItem iItem = kvp.Key;
                int count = kvp.Value;

                if (iItem is IShoppingUIItem)
                {
                    AddItemToBuyList(itemsToBuy, iItem as IShoppingUIItem, count);
                }
                else if(iItem is IShoppingUIRecipe)
                {
                    foreach (IShoppingUIItem shoppingUIItem in (iItem as IShoppingUIRecipe).ItemsForRecipe)
                    {
                        AddItemToBuyList(itemsToBuy, shoppingUIItem, count);
                    }
                }
            }

            BuyResult result = BuyResult.eNone;

            if (itemsToBuy.Count > 0)
            {
                // Set before the buy call, so that CreateSellableObjectsList returns null while
                // the inventory changes during the purchase.
                BuyingItems = BuyResult.eTransferring;
                result = ShoppingRabbitHole.BuyMultipleItems(itemsToBuy, mCustomer, mInventory, this);
                if (result != BuyResult.eNone)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// The key is StoreUIItemID joined with ActualPrice as a string, so an item "X" at price 25
        /// becomes "X25", and the same item at two prices gives two entries. The entry is written
        /// back after the count is increased, so the update holds even if ToBuyItems is a value
        /// type.
        /// </summary>
        private void AddItemToBuyList(Dictionary<string, ToBuyItems> itemsToBuy, IShoppingUIItem shopItem, int toAddCount)
        {
            ToBuyItems toBuyItems;
            if (itemsToBuy.TryGetValue(shopItem.StoreUIItemID + shopItem.ActualPrice, out toBuyItems))
            {
                toBuyItems.Count += toAddCount;
                itemsToBuy[(shopItem.StoreUIItemID + shopItem.ActualPrice)] = toBuyItems;
            }
            else
            {
                toBuyItems = new ToBuyItems();
                toBuyItems.Item = shopItem;
                toBuyItems.Count = toAddCount;
                itemsToBuy.Add(shopItem.StoreUIItemID + shopItem.ActualPrice, toBuyItems);
            }
        }

        public List<ISellableUIItem> CreateSellableObjectsList()
        {
            if ((BuyingItems == BuyResult.eTransferring) || (BuyingRecipes == BuyResult.eTransferring))
            {
                // The creation and sale of sellable items is asynchronous (i.e. it is called on 
                // inventory object changes). Since the UI updates one frame after a successful
                // buy, we need to not create and sell items during the buy process (which actually
                // remove objects from the inventory). 
                return null;
            }

            // When no buy is in progress, the list comes from the callback supplied to Populate.
            return mCreateSellableCallback(mCustomer);
        }

        public void SellItems(List<ISellableUIItem> items)
        {
            ShoppingRabbitHole.SellItems(mCustomer, items);
        }

        public int TotalFunds
        {
            get
            {
                // Funds belong to the customer's family, not to the session.
                return mCustomer.FamilyFunds;
            }
        }

        public void SaveCart(List<IShopItem> loadedCart)
        {
            ShoppingRabbitHole.SaveShoppingCart(loadedCart, mSavedCart);
        }

        public BuyResult BuyRecipeResult
        {
            get
            {
                return BuyingRecipes;
            }
        }

        public BuyResult BuyItemResult
        {
            get
            {
                return BuyingItems;
            }
        }
        public bool HideSellTab
        {
            get
            {
                // The sell tab is hidden when the store opts out through its interface or when the
                // inventory belongs to a shared fridge.
                if (CurrentStore is Interfaces.IShoppingSellTabDisabled ||
                    mInventory.Owner is SharedFridgeInventory)
                {
                    return true;
                }
                return false;
            }
        }
        public string StoreName
        {
            get
            {
                string result = String.Empty;

                // A store that is not a ShoppingRabbitHole, or a null store, gives an empty name.
                if (CurrentStore is ShoppingRabbitHole)
                {
                    return (CurrentStore as ShoppingRabbitHole).CatalogName;
                }

                return result;
            }
        }

        public Quality ItemQuality
        {
            get
            {
                // Fridges use a fixed quality from Recipe. Stores implementing
                // IShoppingStoreSetsQuality give their own quality. Any other store gives
                // Quality.Any.
                if (sCurrentStore is IFridge)
                {
                    return Recipe.kFridgeQualityOfIngredientsPurchased;
                }
                else
                {
                    IShoppingStoreSetsQuality quaStore = sCurrentStore as IShoppingStoreSetsQuality;

                    if (quaStore != null)
                    {
                        return quaStore.QualityOfIngredients;
                    }
                }

                return Quality.Any;
            }
        }

        public bool SaleActive
        {
            get
            {
                bool saleActive = false;

                // Only a ShoppingRabbitHole can report a sale; every other store reports none.
                if (CurrentStore is ShoppingRabbitHole)
                {
                    saleActive = (CurrentStore as ShoppingRabbitHole).SaleHappening;
                }

                return saleActive;
            }
        }

        public bool IsConsignment
        {
            get
            {
                // Any of the three register types counts as consignment; the potion-shop one is
                // also singled out below.
                return (CurrentStore is IConsignmentRegister || CurrentStore is IPotionShopConsignmentRegister || CurrentStore is IBotShopConsignmentRegister);
            }
        }

        public bool IsPotionShopConsignmment
        {
            get
            {
                return (CurrentStore is IPotionShopConsignmentRegister);
            }
        }
    }
}
