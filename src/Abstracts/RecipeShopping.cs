/*
 * Builds the recipe-based shopping screen for stores that sell ingredients. CreateRecipeItemList
 * collects the recipes any household member knows. It turns each one into a ShoppingUIRecipe that
 * holds one priced UI item per required ingredient unit, and it restores saved cart entries keyed
 * by each recipe's store ID. StartShoppingByRecipe builds that list and the plain item dictionary
 * against the same loaded cart, then enters shopping mode. The ShopByRecipe interaction combines
 * trait, employee and store-sale discounts, passes on any coupon, marks the store as current, and
 * loops until the UI-closed callback adds the Finished exit reason.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// A recipe entry in the shopping UI. Its prices are fixed at construction as sums over its
    /// ingredient items, while ItemsForRecipe hands back the same list object that was passed in,
    /// so later changes to that list do not update the prices.
    /// </summary>
    public class ShoppingUIRecipe : IShoppingUIRecipe, IShopItem
    {
        string mName;
        int mOrigPrice;
        int mActualPrice;
        List<IShoppingUIItem> mItemsForRecipe;
        ThumbnailKey mThumb;
        string mStoreUIItemID;

        public ShoppingUIRecipe(string name, List<IShoppingUIItem> itemsForRecipe, string storeUIItemID, ThumbnailKey thumb)
        {
            mName = name;
            mItemsForRecipe = itemsForRecipe;
            mOrigPrice = 0;
            mActualPrice = 0;
            mThumb = thumb;
            mStoreUIItemID = storeUIItemID;

            // Each item is cast to IShopItem to read its prices, so every entry must implement it
            // or the cast throws InvalidCastException. With two ingredients priced 10 and 15,
            // OrigPrice becomes 25; ActualPrice sums the discounted prices the same way.
            foreach (IShoppingUIItem item in mItemsForRecipe)
            {
                mOrigPrice += ((IShopItem)item).OrigPrice;
                mActualPrice += ((IShopItem)item).ActualPrice;
            }
        }

        #region IShopItem Members

        public string DisplayName
        {
            get
            {
                return mName;
            }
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
            get
            {
                return mOrigPrice;
            }
        }

        public int ActualPrice
        {
            get
            {
                return mActualPrice;
            }
        }

        public List<IShoppingUIItem> ItemsForRecipe
        {
            get
            {
                return mItemsForRecipe;
            }
        }

        public ThumbnailKey Thumbnail
        {
            get
            {
                return mThumb;
            }
        }

        #endregion

    }
}

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base for stores that also offer shopping by recipe. Subclasses supply RecipeIngredientMap,
    /// which must hold a StoreItem for every concrete ingredient that a listed recipe can need.
    /// </summary>
    public abstract class RecipeShoppingRabbitHole : ShoppingRabbitHole
    {
        /// <summary>
        /// Maps each concrete ingredient to the store item sold for it. CreateRecipeItemList
        /// indexes it directly, so an ingredient missing from the map throws KeyNotFoundException.
        /// </summary>
        public abstract Dictionary<IngredientData, StoreItem> RecipeIngredientMap
        {
            get;
        }


        protected RecipeShoppingRabbitHole(RabbitHoleType type)
            : base(type)
        {

        }

        #region RabbitHole Members

        /// <summary>
        /// Makes the recipe-aware ShopByRecipe the store's shopping interaction.
        /// </summary>
        public override InteractionDefinition GetObjectSpecificShoppingInteractionDefinition()
        {
            return ShopByRecipe.Singleton;
        }

        #endregion

        /// <summary>
        /// Returns one entry per eligible known recipe and appends to loadedShoppingCart any
        /// saved-cart key that names one of those recipes. percentPriceModifier, salePercentage,
        /// markupPercentage and the customer's coupon map feed into each ingredient's price through
        /// CreateUIItemFromStoreItem.
        /// </summary>
        public static List<IShoppingUIRecipe> CreateRecipeItemList(Sim customer, Dictionary<string, List<StoreItem>> storeItems, Dictionary<IngredientData, StoreItem> recipeIngredientMap,
            List<IShopItem> loadedShoppingCart, List<string> savedShoppingCart, float percentPriceModifier, float salePercentage, int markupPercentage)
        {
            List<IShoppingUIRecipe> recipeList = new List<IShoppingUIRecipe>();
            Dictionary<string, ShoppingCoupon> itemToCouponMap = ShoppingRabbitHole.CreateItemToCouponMap(customer);
            // Store-ID lookup used to match saved cart keys back to recipe entries.
            Dictionary<string, IShoppingUIRecipe> shoppingCartKeyMap = new Dictionary<string, IShoppingUIRecipe>();

            // Used as a set, so each recipe is collected once even when several household members
            // know it; the value is always true.
            Dictionary<Recipe, Boolean> knownRecipeList = new Dictionary<Recipe, Boolean>();
            foreach (Sim householdSim in customer.Household.Sims)
            {
                Cooking cookingSkill = householdSim.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
                if (cookingSkill != null)
                {
                    foreach (string recipeKey in cookingSkill.KnownRecipes)
                    {
                        Recipe recipeForRecipeKey;
                        Recipe.NameToRecipeHash.TryGetValue(recipeKey, out recipeForRecipeKey);
                        // Recipe keys with no entry in NameToRecipeHash are skipped, as are
                        // recipes needing an ingredient the store cannot supply.
                        if ((recipeForRecipeKey != null) && recipeForRecipeKey.CanBuyAllIngredientsFromStore)
                        {
                            if (!knownRecipeList.ContainsKey(recipeForRecipeKey))
                            {
                                bool _data;
                                // A recipe is listed only if both its code version and its model
                                // version are installed; pet food recipes also need EP5.
                                _data = GameUtils.IsInstalled(recipeForRecipeKey.CodeVersion) && GameUtils.IsInstalled(recipeForRecipeKey.ModelCodeVersion);
                                if (recipeForRecipeKey.IsPetFood)
                                {
                                    if (!GameUtils.IsInstalled(ProductVersion.EP5))
                                    {
                                        _data = false;
                                    }
                                }
                                if (_data)
                                {
                                    knownRecipeList.Add(recipeForRecipeKey, true);


                                }
                            }
                        }
                    }
                }
            }

            bool customerIsVegetarian = customer.HasTrait(TraitNames.Vegetarian);


            // The order of this dictionary decides the order of recipeList.
            foreach (KeyValuePair<Recipe, bool> recipedata in knownRecipeList)
            {
                Recipe recipe = recipedata.Key;
                List<IShoppingUIItem> itemsForRecipe = new List<IShoppingUIItem>();
                foreach (IngredientData ingredientData in recipe.Ingredients.Keys)
                {
                    int ingredientCount = recipe.Ingredients[ingredientData];
                    IngredientData realIngredientData = ingredientData;
                    // An abstract ingredient is priced as the cheapest concrete ingredient of that
                    // type, and that concrete ingredient is the key looked up in
                    // recipeIngredientMap.
                    if (ingredientData.IsAbstract)
                    {
                        realIngredientData = IngredientData.GetCheapestIngredientOfAbstractType(ingredientData.Key, false);
                    }
                    // Each unit of a quantity becomes a separate UI item. A recipe needing 3 of
                    // one ingredient holds three items for it, and its price counts that store
                    // item three times.
                    for (int i = 0; i < ingredientCount; i++)
                    {
                        StoreItem storeItem = recipeIngredientMap[realIngredientData];
                        ShoppingUIItem newIngredient = ShoppingRabbitHole.CreateUIItemFromStoreItem(storeItem, percentPriceModifier, salePercentage, markupPercentage, itemToCouponMap);
                        itemsForRecipe.Add(newIngredient);
                    }
                }

                string name;
                // Vegetarian customers see the recipe's vegetarian name instead of its generic
                // one.
                if (!customerIsVegetarian)
                {
                    name = recipe.GenericName;
                }
                else
                {
                    name = recipe.GenericVegetarianName;
                }

                ThumbnailKey key = recipe.GetThumbnailKey(ThumbnailSize.Medium);
                // The "recipe_" prefix plus the recipe key forms the ID that saved carts store and
                // that the lookup below matches against.
                ShoppingUIRecipe uiRecipe = new ShoppingUIRecipe(name, itemsForRecipe, "recipe_" + recipe.Key, key);
                recipeList.Add(uiRecipe);


                // If two recipes produce the same ID, the first one listed is the one restored
                // from a saved cart.
                if (!shoppingCartKeyMap.ContainsKey(uiRecipe.StoreUIItemID))
                {
                    shoppingCartKeyMap.Add(uiRecipe.StoreUIItemID, uiRecipe);
                }
            }



            if (savedShoppingCart != null)
            {
                // Saved keys that match no recipe entry are skipped here.
                foreach (string key in savedShoppingCart)
                {
                    IShoppingUIRecipe shoppingCartItem;
                    if (shoppingCartKeyMap.TryGetValue(key, out shoppingCartItem))
                    {
                        loadedShoppingCart.Add(shoppingCartItem);
                    }

                }
            }


            return recipeList;
        }

        /// <summary>
        /// Recipe entries are added to loadedShoppingCart before that list is passed to
        /// CreateShoppingItemDictionary, so restored recipes sit ahead of anything that call adds.
        /// couponInCart comes only from the item dictionary call.
        /// </summary>
        private static void StartShoppingByRecipe(Sim customer, Dictionary<string, List<StoreItem>> itemDictionary, Dictionary<IngredientData, StoreItem> recipeIngredientMap, float percentPriceModifier, float salePercentage, int markupPercentage, string couponItemID, Inventory inventory, ShoppingFinished finishedCallback, CreateSellableCallback createSellableCallback, ItemValidityDelegate validityDelegate, bool sortedByDefault)
        {
            IShoppingUIItem couponInCart = null;
            List<IShopItem> loadedShoppingCart = new List<IShopItem>();
            List<IShoppingUIRecipe> recipeItemList = CreateRecipeItemList(customer, itemDictionary, recipeIngredientMap, loadedShoppingCart, sSavedShoppingCart, percentPriceModifier, salePercentage, markupPercentage);
            Dictionary<string, List<IShoppingUIItem>> itemUIDictionary = CreateShoppingItemDictionary(customer, itemDictionary, loadedShoppingCart, sSavedShoppingCart, percentPriceModifier, salePercentage, markupPercentage, couponItemID, out couponInCart, validityDelegate);

            GameStates.TransitionToShoppingMode(itemUIDictionary, recipeItemList, finishedCallback, createSellableCallback, customer, inventory, loadedShoppingCart, sSavedShoppingCart, couponInCart, sortedByDefault);
        }

        /// <summary>
        /// Player-driven shopping visit. CouponGuid, when valid, names a coupon in the actor's
        /// inventory whose sale item ID is passed into pricing.
        /// </summary>
        public class ShopByRecipe : ModalDialogRabbitHoleInteraction<RecipeShoppingRabbitHole>
        {
            public ObjectGuid CouponGuid = ObjectGuid.InvalidObjectGuid;
            public Inventory CurInventory;
            public new static readonly InteractionDefinition Singleton = new Definition();


            /// <summary>
            /// Adding the Finished exit reason ends the DoLoop in InRabbitHole, so closing the
            /// shopping UI ends the interaction.
            /// </summary>
            public void CallbackUIClosed(Sim customer, bool boughtItemForFamilyInventory)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }

            public override bool Test()
            {
                // If a coupon was set but no longer exists or has left the actor's inventory, the
                // interaction fails its test.
                if (CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon shoppingCoupon = GameObject.GetObject<ShoppingCoupon>(CouponGuid);
                    if (shoppingCoupon == null || !Actor.Inventory.Contains(shoppingCoupon))
                    {
                        return false;
                    }
                }
                return base.Test();
            }

            public override void Cleanup()
            {
                // Undoes the AddToUseList call made in InRabbitHole so the coupon is not left
                // marked as in use.
                if (CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon shoppingCoupon = GameObject.GetObject<ShoppingCoupon>(CouponGuid);
                    if (shoppingCoupon != null && shoppingCoupon.IsActorUsingMe(Actor))
                    {
                        shoppingCoupon.RemoveFromUseList(Actor);
                    }
                }
                base.Cleanup();
            }

            protected override bool InRabbitHole()
            {
                // Only a selectable Sim can open the shopping UI; any other Sim leaves at once
                // with failure.
                if (!Actor.IsSelectable)
                {
                    return false;
                }

                string couponItemID = null;
                if (CouponGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ShoppingCoupon shoppingCoupon = GameObject.GetObject<ShoppingCoupon>(CouponGuid);
                    if (shoppingCoupon != null && Actor.Inventory.Contains(shoppingCoupon))
                    {
                        shoppingCoupon.AddToUseList(Actor);
                        couponItemID = shoppingCoupon.SaleItemID;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Purchases go to the household's shared inventory when the store's tuning says
                // so, otherwise to the actor's own inventory.
                CurInventory = Target.TuningShopping.PutInFamilyInventory ? Actor.Household.SharedFamilyInventory.Inventory : Actor.Inventory;

                bool result;

                // Discounts combine by multiplying the remaining price fraction and are then
                // turned back into a percentage off. With discounts of 10 and 20 percent the
                // fraction is 0.9 × 0.8 = 0.72, giving 28 percent off, not 30.
                float salePercent = 1f;
                if (Actor.HasTrait(TraitNames.Haggler))
                {
                    salePercent *= 1f - TraitTuning.HagglerSalePercentAdd / 100f;
                }
                if ((Actor.Occupation != null) && ((Actor.Occupation.CareerLoc != null) && (Actor.Occupation.CareerLoc.Owner == Target)))
                {
                    salePercent *= 1f - Target.TuningShopping.EmployeeDiscountPercent / 100f;
                }
                salePercent *= 1f - Target.SalePercentage / 100f;
                salePercent = 1f - salePercent;
                salePercent *= 100f;

                // CurrentStore stays set for as long as the UI is open and is cleared after the
                // loop returns.
                ShoppingModel.CurrentStore = Target;
                // The combined percentage is truncated to a whole number before use, so 27.9
                // becomes 27, and markup is passed as 0.
                StartShoppingByRecipe(Actor, Target.ItemDictionary, Target.RecipeIngredientMap, Target.TuningShopping.PercentPriceModifier, (int)salePercent, 0, couponItemID, CurInventory, CallbackUIClosed, Target.CreateSellableObjectsList, ItemValidityDelegate, true);
                BeginCommodityUpdates();
                TryDisablingCameraFollow(Actor);


                result = DoLoop(ExitReason.Finished);
                EventTracker.SendEvent(EventTypeId.kReceivedRabbitHoleTreatment, Actor, Target);
                EndCommodityUpdates(result);
                ShoppingModel.CurrentStore = null;




                return result;
            }

            public bool ItemValidityDelegate(StoreItem item)
            {
                // While seasons are enabled, fireworks bundles are hidden outside summer; every
                // other item is shown.
                if ((SeasonsManager.Enabled) && (SeasonsManager.CurrentSeason != Season.Summer) && (item.CustomData is IFireworksBundleData))
                {
                    return false;
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, RecipeShoppingRabbitHole, ShopByRecipe>
            {
                /// <summary>
                /// Never offered autonomously; for a player-directed Sim it depends on whether the
                /// store is open.
                /// </summary>
                protected override bool Test(Sim a, RecipeShoppingRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        return false;
                    }
                    return target.IsShopOpen(isAutonomous, a.IsSelectable);
                }
            }
        }
    }
}
