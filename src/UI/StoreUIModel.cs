/*
 * Gives the store UI its featured-item lists and handles featured-item purchases. Each list method
 * fetches an array of ulong ids from UserToolUtils and builds a FeaturedStoreItem, or a
 * FeaturedStoreSet when the id's set flag is nonzero. The CAS, main-menu and build/buy lists are
 * built only when InGameBrowser.Enable is set, and they are capped by fixed constants or by the
 * shop-mode-dependent maximums. PurchaseFeaturedStoreItem asks for confirmation, records the
 * caller's UI elements in mPendingPurchaseButtons under the item id and starts the purchase. The
 * later PurchaseResult call refreshes points or schedules PurchaseResultTask, which consumes that
 * entry, updates the UI, sends telemetry and reports the outcome.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;

using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StringTable = Sims3.Gameplay.Core.StringTable;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Store;

namespace Sims3.Gameplay.UI
{
    public class StoreUIModel : IStoreUIModel
    {
        #region private structures
        /// <summary>
        /// UI references captured when a purchase starts and acted on when its result arrives. Any
        /// of them may be null, and each is checked before use.
        /// </summary>
        struct UIElementsToUpdate
        {
            public Button ButtonToEnable;
            public WindowBase WindowToHide;
            public FeatureItemPurchaseResult ResultFunc;

            public UIElementsToUpdate(Button button, WindowBase window, FeatureItemPurchaseResult resultFunc)
            {
                ButtonToEnable = button;
                WindowToHide = window;
                ResultFunc = resultFunc;
            }
        }
        /// <summary>
        /// Bundles PurchaseResult's three arguments into one boxed object, because
        /// OneShotFunctionWithParams passes a single parameter.
        /// </summary>
        struct PurchaseResultInfo
        {
            public ulong ItemID;
            public uint ErrorCode;
            public string ErrorMessage;
            public PurchaseResultInfo(ulong itemID, uint errorCode, string errorMessage)
            {
                ItemID = itemID;
                ErrorCode = errorCode;
                ErrorMessage = errorMessage;
            }
        }
        #endregion

        /// <summary>
        /// Prefix for this class's localization keys. For example, "PurchaseConfirm" becomes
        /// "Ui/Caption/FeaturedStoreItemModel:PurchaseConfirm".
        /// </summary>
        private static readonly string sLocalizationKey = "Ui/Caption/FeaturedStoreItemModel:";

        /// <summary>
        /// The build/buy cap is applied through MaxFSI. The CAS cap is passed to the CAS filter
        /// through MaxCASFSI. The world cap limits the main-menu list.
        /// </summary>
        public const int kNumberFeaturedItemsToShow = 3;
        public const int kNumberCASFeaturedItemsToShow = 12;
        public const int kNumberWorldFeaturedItemsToShow = 10;

        /// <summary>
        /// Holds at most one entry per item id, from purchase start until PurchaseResultTask
        /// removes it. A second purchase of a pending id neither replaces the entry nor sends
        /// another buy request.
        /// </summary>
        Dictionary<ulong, UIElementsToUpdate> mPendingPurchaseButtons = new Dictionary<ulong, UIElementsToUpdate>();

        private string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Gates both the confirmation dialog and the cancel telemetry in
        /// PurchaseFeaturedStoreItem.
        /// </summary>
        private bool IsConfirmDialogRequired
        {
            get
            {
                bool isConfirmDialogRequired = true;

                return isConfirmDialogRequired;
            }
        }

        #region IStoreUIModel Members

        /// <summary>
        /// Returns 0 in shop mode. The value is passed as the count argument of the CAS filter
        /// query.
        /// </summary>
        public int MaxCASFSI
        {
            get
            {
                if (Responder.Instance.BuyModel.IsInShopMode())
                {
                    return 0;
                }

                return kNumberCASFeaturedItemsToShow;
            }
        }

        /// <summary>
        /// Returns 0 in shop mode. The build/buy lists treat 0 as no cap: with 7 ids, all 7 are
        /// built in shop mode and 3 otherwise.
        /// </summary>
        public int MaxFSI
        {
            get
            {                
                if (Responder.Instance.BuyModel.IsInShopMode())
                {
                    return 0;
                }

                return kNumberFeaturedItemsToShow;
            }
        }

        /// <summary>
        /// No local cap is applied here, since the count is limited through the filter query. Every
        /// item built has its view count incremented.
        /// </summary>
        public List<object> GetCASFeaturedStoreItems(BodyTypes bodyType, OutfitCategories outfitCategory, CASAgeGenderFlags flags, bool isHat)
        {
            ulong[] Items = UserToolUtils.GetFeaturedCASItemsListFiltered((uint)bodyType, (uint)outfitCategory, (uint)flags, (uint)MaxCASFSI, isHat);
            List<object> FSIs = new List<object>();
            {
                // With the in-game browser disabled, the id list is still fetched but an empty
                // list is returned.
                if (InGameBrowser.Enable)
                {
                    for (int i = Items.Length, j = 0; j < i; ++j)
                    {
                        FeaturedStoreItem item;

                        if (UserToolUtils.GetFeatureItemProductIsASet(Items[j]) != 0)
                        {
                            item = CreateFeaturedStoreSet(Items[j]);
                        }
                        else
                        {
                            item = CreateFeaturedStoreItem(Items[j]);
                        }

                        FSIs.Add(item);
                        UserToolUtils.IncViewCountStoreFeaturedItem(item.InstanceID);
                    }
                }
            }
            return FSIs;
        }

        /// <summary>
        /// Builds at most 10 items, taken in the order the ids were returned. Each item also gets
        /// world data: an optional banner, the world file name, the set URL name and lot/Sim
        /// counts.
        /// </summary>
        public List<IFeaturedStoreItem> GetMainMenuFeaturedStoreItems()
        {
            ulong[] Items = UserToolUtils.GetFeaturedMainMenuItemsList();
            List<IFeaturedStoreItem> FSIs = new List<IFeaturedStoreItem>();
            {
                if (InGameBrowser.Enable)
                {
                    int count = Items.Length;
                    count = Math.Min(count, kNumberWorldFeaturedItemsToShow);
                    for (int index = 0; index < count; ++index) 
                    {
                        FeaturedStoreItem item = CreateFeaturedStoreItem(Items[index]);

                        // Preset index 1 holds the world banner, while index 0 is the thumbnail
                        // used in CreateFeaturedStoreItem. A key with TypeId 0 adds no banner.
                        ResourceKey worldBannerKey = UserToolUtils.GetFeatureItemProductPresetKey(Items[index], 1);
                        if (worldBannerKey.TypeId != 0)
                        {
                            item.AddWorldBannerKey(new ThumbnailKey(worldBannerKey, ThumbnailSize.ExtraLarge));
                        }

                        uint numLots = 0, numResidentialLots = 0, numCommercialLots = 0, numOccupiedLots = 0, numSims = 0;
                        item.WorldFileName = UserToolUtils.GetFeaturedWorldFileName(Items[index]);
                        item.MainMenuSetURLPathName = UserToolUtils.GetFeaturedBBSetURLName(Items[index]); // if this is a set, then use the BBSetURLName as URLPathName
                        // The ref arguments pass occupied before commercial. Each local is then
                        // copied to the field of the same meaning.
                        UserToolUtils.GetFeaturedWorldMetaData(Items[index], ref numLots, ref numResidentialLots, ref numOccupiedLots, ref numCommercialLots, ref numSims);
                        item.NumberOfLots = numLots;
                        item.NumberOfResidentialLots = numResidentialLots;
                        item.NumberOfCommercialLots = numCommercialLots;
                        item.NumberOfOccupiedLots = numOccupiedLots;
                        item.NumberOfSims = numSims;

                        FSIs.Add(item);
                    }
                }
            }
            return FSIs;
        }

        /// <summary>
        /// Every id becomes a plain item, even when its set flag is nonzero. The list is capped at
        /// MaxFSI unless MaxFSI is 0.
        /// </summary>
        public List<object> GetBBFeaturedStoreItems(UserToolUtils.BuildBuyProductType type)
        {
            ulong[] Items = UserToolUtils.GetFeaturedItemsList(type);
            List<object> FSIs = new List<object>();
            {
                if (InGameBrowser.Enable)
                {
                    int count = Items.Length;
                    if (MaxFSI > 0)
                    {
                        count = Math.Min(count, MaxFSI);
                    }

                    for (int index = 0; index < count; ++index)
                    {
                        FeaturedStoreItem item = CreateFeaturedStoreItem(Items[index]);
                        FSIs.Add(item);                        
                    }
                }
            }
            return FSIs;
        }

        /// <summary>
        /// Uses the same cap rule as the unfiltered overload, but builds sets where flagged and
        /// adds moodlet data to each item.
        /// </summary>
        public List<object> GetBBFeaturedStoreItems(uint buyCategoryFlag, uint buildCategoryFlag, ulong buySubCategoryFlag, ulong buySubCategoryFlag2,
            ulong buyRoomSubCategoryFlag, ulong excludeBuyRoomSubCategoryFlag, uint includeRoomFlag, uint excludeRoomFlag, uint showAllInCatFlag)
        {
            ulong[] items = UserToolUtils.GetFeaturedItemsListFiltered(buyCategoryFlag, buildCategoryFlag,
            buySubCategoryFlag, buySubCategoryFlag2,
            buyRoomSubCategoryFlag, excludeBuyRoomSubCategoryFlag, includeRoomFlag, excludeRoomFlag);
            List<object> featuredStoreItems = new List<object>();
            {
                if (InGameBrowser.Enable)
                {
                    int count = items.Length;
                    if (MaxFSI > 0)
                    {
                        count = System.Math.Min(count, MaxFSI);
                    }

                    for (int index = 0; index < count; ++index)
                    {
                        FeaturedStoreItem item;

                        if (UserToolUtils.GetFeatureItemProductIsASet(items[index]) != 0)
                        {
                            item = CreateFeaturedStoreSet(items[index]);
                        }
                        else
                        {
                            item = CreateFeaturedStoreItem(items[index]);
                        }

                        // These starting values are what the item keeps unless the ref call writes
                        // new ones.
                        uint moodIconflag = 1;
                        uint moodIconDegree = 3;
                        UserToolUtils.GetMoodletIconFlagAndDegree(items[index], ref moodIconflag, ref moodIconDegree);
                        item.MoodletIconFlag = moodIconflag;
                        item.MoodletIconDegree = moodIconDegree;

                        uint moodletCount = UserToolUtils.GetMoodletCount(items[index]);
                        // Adds one text-info and degree pair for each moodlet index from 0 to
                        // count minus 1.
                        for (uint moodletIndex = 0; moodletIndex < moodletCount; ++moodletIndex)
                        {
                            uint moodTextInfo = 0;
                            uint moodDegree = 0;
                            UserToolUtils.GetMoodletTextInfoAndDegree(items[index], moodletIndex, ref moodTextInfo, ref moodDegree);
                            item.AddMoodletTextInfo(moodTextInfo, moodDegree);
                        }

                        featuredStoreItems.Add(item);
                    }
                }
            }
            return featuredStoreItems;
        }
        /// <summary>
        /// Unlike the lists above, this one is neither gated by InGameBrowser.Enable nor capped.
        /// Null results from the builders are skipped.
        /// </summary>
        public List<IFeaturedStoreItem> GetFeaturedTNSItems()
        {
            ulong[] items = UserToolUtils.GetTNSFeatureItem();
            List<IFeaturedStoreItem> featuredStoreItems = new List<IFeaturedStoreItem>();
            {
                foreach (ulong item in items)
                {
                    FeaturedStoreItem featuredStoreItem;

                    if (UserToolUtils.GetFeatureItemProductIsASet(item) != 0)
                    {
                        featuredStoreItem = CreateFeaturedStoreSet(item);
                    }
                    else
                    {
                        featuredStoreItem = CreateFeaturedStoreItem(item);
                    }

                    if (featuredStoreItem != null)
                    {
                        featuredStoreItems.Add(featuredStoreItem);
                    }
                }                
            }
            return featuredStoreItems;
        }

        public bool IsSims4Launched()
        {
            return true;
        }
        /// <summary>
        /// Follows the same rules as GetFeaturedTNSItems, but draws its ids from the TNS list
        /// query.
        /// </summary>
        public List<IFeaturedStoreItem> GetFeaturedTNSListItems()
        {
            ulong[] items = UserToolUtils.GetTNSListFeatureItems();
            List<IFeaturedStoreItem> featuredStoreItems = new List<IFeaturedStoreItem>();
            {
                foreach (ulong item in items)
                {
                    FeaturedStoreItem featuredStoreItem;

                    if (UserToolUtils.GetFeatureItemProductIsASet(item) != 0)
                    {
                        featuredStoreItem = CreateFeaturedStoreSet(item);
                    }
                    else
                    {
                        featuredStoreItem = CreateFeaturedStoreItem(item);
                    }

                    if (featuredStoreItem != null)
                    {
                        featuredStoreItems.Add(featuredStoreItem);
                    }
                }
            }
            return featuredStoreItems;
        }

        /// <summary>
        /// Fills every constructor argument with a per-id UserToolUtils query. Price and score are
        /// cast to int, the on-sale flag is true when nonzero, and the thumbnail is preset index 0
        /// at ExtraLarge.
        /// </summary>
        private FeaturedStoreItem CreateFeaturedStoreItem(ulong itemId)
        {
            FeaturedStoreItem item = new FeaturedStoreItem
                (
                    UserToolUtils.GetFeatureItemProductName(itemId),
                    UserToolUtils.GetFeaturedBBSetURLName(itemId),
                    UserToolUtils.GetFeatureItemProductDescription(itemId),
                    UserToolUtils.GetFeatureItemProductSalesInfo(itemId),
                    UserToolUtils.GetFeatureItemOFBId(itemId),
                    new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(itemId, 0), ThumbnailSize.ExtraLarge),
                    (int)UserToolUtils.GetFeatureItemProductPrice(itemId),
                    (int)UserToolUtils.GetFeatureItemProductScore(itemId),
                    UserToolUtils.GetFeatureItemProductIsOnSale(itemId) != 0,
                    UserToolUtils.GetFeatureItemTNSCustomText(itemId),
                    itemId
                );
            return item;
        }

        /// <summary>
        /// Takes the same arguments as CreateFeaturedStoreItem but constructs a FeaturedStoreSet,
        /// returned as the base type.
        /// </summary>
        private FeaturedStoreItem CreateFeaturedStoreSet(ulong itemId)
        {
            FeaturedStoreItem item = new FeaturedStoreSet
                (
                    UserToolUtils.GetFeatureItemProductName(itemId),
                    UserToolUtils.GetFeaturedBBSetURLName(itemId),
                    UserToolUtils.GetFeatureItemProductDescription(itemId),
                    UserToolUtils.GetFeatureItemProductSalesInfo(itemId),
                    UserToolUtils.GetFeatureItemOFBId(itemId),
                    new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(itemId, 0), ThumbnailSize.ExtraLarge),
                    (int)UserToolUtils.GetFeatureItemProductPrice(itemId),                    
                    (int)UserToolUtils.GetFeatureItemProductScore(itemId),
                    UserToolUtils.GetFeatureItemProductIsOnSale(itemId) != 0,
                    UserToolUtils.GetFeatureItemTNSCustomText(itemId),
                    itemId
                );
            return item;
        }
        public bool PurchaseFeaturedStoreItem(IFeaturedStoreItem item, Button buttonToEnable, WindowBase windowToHide, FeatureItemPurchaseResult resultFunc)
        {
            // The yielding-context check comes before the modal dialogs shown below.
            Simulator.CheckYieldingContext();

            // An item counts as a featured world when its WorldFileName is non-empty, a field
            // GetMainMenuFeaturedStoreItems fills in. World items report through main-menu
            // telemetry rather than EventTracker.
            bool isFeaturedWorld = !String.IsNullOrEmpty(item.WorldFileName);
            if (!isFeaturedWorld)
            {
                EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemClicked);
            }
            else
            {
                Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.PurchaseAttempt, null);
            }

            // get dialog text
            string key = (!isFeaturedWorld) ? "PurchaseConfirm" : "PurchaseConfirmWorld";
            // The item's name and price are the format parameters of the confirmation text.
            string confirmationText = Localization.LocalizeString(sLocalizationKey + key, new object[] { item.Name, item.Price });

            // check if this is an CAS outfit, let the user know that it will get applied when they leave Buy/CAS
            if (UserToolUtils.GetFeatureItemProductIsCAS(item.InstanceID) != 0)
            {
                // The CAS warning is appended after a blank line to the confirmation text.
                confirmationText += "\n\n" + StringTable.GetLocalizedString("Ui/Tooltip/Buy/Catalog:SetCASWarning");
            }

            // ask for confirmation (optional if IS_CONFIRM_DIALOG_REQUIRED == true)
            if (!IsConfirmDialogRequired || AcceptCancelDialog.Show(confirmationText))
            {
                // Returns true once confirmed, even when the id was already pending and no new buy
                // request was sent.
                string initiatingMessageText = Localization.LocalizeString(sLocalizationKey + "DownloadWarning", new object[0]);
                SimpleMessageDialog.Show(String.Empty, initiatingMessageText);

                // store UI elements so we can update them after the purchase completion event arrives
                if (!mPendingPurchaseButtons.ContainsKey(item.InstanceID))
                {
                    // The entry is added before the buy request, so it exists when
                    // PurchaseResultTask looks it up.
                    mPendingPurchaseButtons.Add(item.InstanceID, new UIElementsToUpdate(buttonToEnable, windowToHide, resultFunc));

                    UserToolUtils.TryBuyingStoreFeaturedItem(item.InstanceID);
                }

                return true;
            }

            // Reached only when the player declines the confirmation.
            if (IsConfirmDialogRequired)
            {
                if (!isFeaturedWorld)
                {
                    EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemDialogCanceled);
                }
                else
                {
                    Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.PurchaseCanceled, null);
                }
            }            
            return false;
        }

        public event OnFeaturedItemRemoveErrorDelegate OnFeaturedItemRemoveError;

        /// <summary>
        /// PointsChanged only refreshes the Sim points display and leaves the pending entry in
        /// place. Every other code is handed to PurchaseResultTask through a one-shot simulator
        /// object, which runs its dialogs and sleep there.
        /// </summary>
        public void PurchaseResult(ulong itemID, uint errorCode, string errorMessage)
        {
            ErrorCodes errCode = (ErrorCodes)errorCode;
            if (errCode == ErrorCodes.PointsChanged)
            {
                Responder.Instance.BuyModel.SimPointsChanged();
                Responder.Instance.MainMenuModel.RequestUpdateSimPoints();
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionWithParams(PurchaseResultTask, new PurchaseResultInfo(itemID, errorCode, errorMessage)));                
            }
        }

        private void PurchaseResultTask(object param)
        {
            PurchaseResultInfo result = (PurchaseResultInfo)param;
            ulong itemID = result.ItemID;
            // This path identifies a world through UserToolUtils.IsFeaturedWorld rather than
            // through the item's WorldFileName.
            bool isFeaturedWorld = UserToolUtils.IsFeaturedWorld(itemID);
            uint errorCode = result.ErrorCode;
            string errorMessage = result.ErrorMessage;
            // Precondition: PurchaseFeaturedStoreItem added an entry for this id, because the
            // dictionary indexer throws on a missing key. Removing the entry first lets the same
            // item be bought again later.
            UIElementsToUpdate ueus = mPendingPurchaseButtons[itemID];
            mPendingPurchaseButtons.Remove(itemID);

            ErrorCodes errCode = (ErrorCodes)errorCode;
            switch (errCode)
            {
                // Success reports true and returns early. The final false callback is skipped, and
                // the button and window are left as they are.
                case ErrorCodes.NoError:
                    // Inform everybody a purchase was successful
                    if (isFeaturedWorld)
                    {
                        Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.PurchaseSucceeded, null);
                    }
                    else
                    {
                        EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemSuccess);
                    }

                    if (ueus.ResultFunc != null)
                    {
                        ueus.ResultFunc(itemID, true);
                    }
                    return;
                // These three codes re-enable the button, hide the window, raise
                // OnFeaturedItemRemoveError and show the message. Telemetry then separates
                // AlreadyOwned from the other two.
                case ErrorCodes.ItemNoLongerOnSale:
                case ErrorCodes.UnknownError:
                case ErrorCodes.AlreadyOwned:
					
					// Economy - remove featured item from list.
                    if (ueus.ButtonToEnable != null)
                    {
                        ueus.ButtonToEnable.Enabled = true;
                    }
                    if (ueus.WindowToHide != null)
                    {
                        ueus.WindowToHide.Visible = false;
                    }

					if(OnFeaturedItemRemoveError != null)
					{
						OnFeaturedItemRemoveError(itemID);
					}

                    SimpleMessageDialog.Show("", errorMessage);

                    if (errCode == ErrorCodes.AlreadyOwned)
                    {
                        if (isFeaturedWorld)
                        {
                            Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.PurchaseAlreadyOwned, null);
                        }
                        else
                        {
                            EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemAlreadyOwned);
                        }
                    }
                    else
                    {
                        if (isFeaturedWorld)
                        {
                            Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.PurchaseFailed, null);
                        }
                        else
                        {
                            EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemUnknownFailure);
                        }
                    }
                    break;

                case ErrorCodes.NotEnoughPoints:
                    if (isFeaturedWorld)
                    { 
                        Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.SimPointsError, null);
                    }
                    else
                    {
                        EventTracker.SendEvent(EventTypeId.kBuyFeaturedItemNotEnoughSimPoints);
                    }

                    // The message may be "URL|text". "abc|Low points" gives URL "abc" and text
                    // "Low points". Without a pipe, the whole trimmed message is the text. With
                    // three or more parts, the URL stays empty and only the first part is shown.
                    string[] parts = errorMessage.Trim().Split(new char[] { '|' });
                    string pointsURLName = String.Empty; // URL

                    // Check whether it contains "URL|message"
                    if (parts.Length == 2)
                    {
                        pointsURLName = parts[0];
                        errorMessage = parts[1];
                    }
                    else
                    {
                        errorMessage = parts[0];
                    }

                    if (AcceptCancelDialog.Show(errorMessage))
                    {
                        Simulator.Sleep(0);

                        if (!isFeaturedWorld)
                        {
                            EventTracker.SendEvent(EventTypeId.kBuySimPointsOkClicked);
                        }
                        else
                        {
                            Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.SimPointsPurchaseConfirmation, null);
                        }

                        // The browser opens only when a URL part was present and the player
                        // accepted.
                        if (!String.IsNullOrEmpty(pointsURLName))
                        {
                            // Send url to browser.
                            InGameBrowser.Show(pointsURLName);
                        }
                    }
                    else
                    {
                        if (!isFeaturedWorld)
                        {
                            EventTracker.SendEvent(EventTypeId.kBuySimPointsCancelClicked);
                        }
                        else
                        {
                            Responder.Instance.MainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.SimPointsPurchaseCanceled, null);
                        }
                    }

                    // Enable UI elements
                    if (ueus.ButtonToEnable != null)
                    {
                        // Runs whether the player accepted or declined the points dialog.
                        ueus.ButtonToEnable.Enabled = true;
                    }
                    if (ueus.WindowToHide != null)
                    {
                        ueus.WindowToHide.Visible = false;
                    }

                    break;
                // Catch all other errors
                default:
                    // Enable UI elements
                    if (ueus.ButtonToEnable != null)
                    {
                        ueus.ButtonToEnable.Enabled = true;
                    }
                    if (ueus.WindowToHide != null)
                    {
                        ueus.WindowToHide.Visible = false;
                    }
                    break;
            }

            // Every non-success branch falls through to here and reports false to the callback.
            if (ueus.ResultFunc != null)
            {
                ueus.ResultFunc(itemID, false);                
            }
        }

        public void LoginDialogEvent(bool bAccept)
        {
            // The accept flag only chooses which login telemetry event is sent.
            EventTracker.SendEvent(bAccept ? EventTypeId.kMenuLoginOK : EventTypeId.kMenuLoginCancel);
        }


        #endregion
    }
}
