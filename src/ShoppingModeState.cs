/*
 * Runs the shopping screen as an in-world substate. Populate must run first: it stores the
 * catalog, recipes, loaded cart, coupon, customer and sort flag in fields, and passes the
 * callbacks, inventory and saved cart to the shared ShoppingModel. Startup then hands the stored
 * fields to ShoppingController.Load and shows the controller. Shutdown hides and unloads it.
 * Startup reads mCurCustomer.Name and ObjectId, so a customer that was never set or was null
 * throws there.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Responder = Sims3.Gameplay.UI.Responder;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay
{
    public class ShoppingModeState : InWorldSubState
    {
        #region Members

        /// <summary>
        /// Keyed by string with a list of UI items per key, and passed to ShoppingController.Load
        /// as given.
        /// </summary>
        Dictionary<string, List<IShoppingUIItem>> mStoreItemDictionary;
        List<IShoppingUIRecipe> mRecipeList;
        List<IShopItem> mLoadedCart;
        IShopItem mCouponItem;

        Sim mCurCustomer;

        /// <summary>
        /// Starts true, but Populate always overwrites it with the caller's value.
        /// </summary>
        bool mSortedByDefault = true;

        #endregion //Members
        #region Initialize

        public ShoppingModeState()
            : base(InWorldState.SubState.ShoppingMode, "Shopping Mode")
        {
        }
        public void Populate(Dictionary<string, List<IShoppingUIItem>> storeItemDictionary,
                             List<IShoppingUIRecipe> recipeList,
                             ShoppingRabbitHole.ShoppingFinished finishedCallback,
                             ShoppingRabbitHole.CreateSellableCallback createSellableCallback,
                             Sim curCustomer,
                             Inventory inventory,
                             List<IShopItem> loadedShoppingCart,
                             List<string> savedCart,
                             IShopItem couponItem,
                             bool sortedByDefault)
        {
            this.mStoreItemDictionary = storeItemDictionary;
            this.mRecipeList = recipeList;
            this.mLoadedCart = loadedShoppingCart;
            this.mCouponItem = couponItem;
            mCurCustomer = curCustomer;
            mSortedByDefault = sortedByDefault;

            // The as cast gives null when the responder's model is not a ShoppingModel. The
            // callbacks, inventory and saved cart are then dropped, while the fields above are
            // still stored.
            ShoppingModel sm = (Responder.Instance.ShoppingModel as ShoppingModel);
            if (sm != null)
            {
                sm.Populate(finishedCallback, createSellableCallback, mCurCustomer, inventory, savedCart);
            }
        }

        public override void Startup()
        {
            base.Startup();
            // The customer goes to the controller only as its Name and ObjectId, not as the Sim
            // object.
            ShoppingController.Load(this.mStoreItemDictionary, this.mRecipeList,
                                                       mLoadedCart, mCouponItem, mCurCustomer.Name,
                                                       mCurCustomer.ObjectId, mSortedByDefault);
            ShoppingController.Show();
        }

        public override void Shutdown()
        {
            // The controller is hidden before it is unloaded, and base.Shutdown runs last.
            ShoppingController.Hide();
            ShoppingController.Unload();

            base.Shutdown();
        }

        #region Handle Input Events
        public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
        {
            uint triggerCode = eventArgs.TriggerCode;

            // Every trigger returns false, so this state handles no input itself.
            return false;
        }

        public override void LoadUI()
        {
        }

        public override void UnloadUI()
        {
        }
        #endregion   // Handle Input Events

        #endregion // Initialize
    }
}
