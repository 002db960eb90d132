/*
 * Acts as the UI-facing model for build, buy and blueprint modes on a lot, and bridges catalog
 * screens to lot, user-tool and household systems. Entering a mode sets price scales from the
 * active sim's discounts, switches the lot into build/buy, picks user tools, may post store
 * notifications and subscribes to the selected household's funds changes. Exiting reverses the
 * subscription and returns to the previous game state, but first checks that the lot's resort
 * subtype agrees with whether it has a front desk. The instance also remembers catalog filter
 * choices between visits, caches moodlet names and icons loaded from XML, and answers per-object
 * queries by preferring a live GameObject and falling back to its catalog product.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.InteriorDesigner;
using Sims3.UI.Store;

namespace Sims3.Gameplay.UI
{
    public class BuildBuyModel : IBuildModel, IBuyModel, IBuildBuyModel
    {
        /// <summary>
        /// Holds one moodlet effect entry from the Effect elements read by LoadMoodletXML, keyed by
        /// mId in mMoodletEffectsDict.
        /// </summary>
        private struct MoodletEffect
        {
            public uint mId;
            public string mLocalizedName;
        }

        /// <summary>
        /// Holds one moodlet icon entry from the Icon elements read by LoadMoodletXML; mImageKey is
        /// a PNG key built from the image attribute.
        /// </summary>
        private struct MoodletIcon
        {
            public uint mId;
            public string mLocalizedName;
            public ResourceKey mImageKey;
        }

        /// <summary>
        /// Holds the last catalog button chosen in build mode; mIsCurrCatalogButtonIdSet tells a
        /// real choice apart from the default 0.
        /// </summary>
        private uint mBuildCurrCatalogButtonId;

        private uint mLastRoomFilter;
        /// <summary>
        /// Becomes true on the first SetBuildCurrCatalogButtonId call and is never reset here, so
        /// it lasts for the life of this instance.
        /// </summary>
        private bool mIsCurrCatalogButtonIdSet;

        /// <summary>
        /// These filter dictionaries keep the last UI filter choice per caller-supplied uint key,
        /// so reopening a catalog panel can restore it.
        /// </summary>
        private Dictionary<uint, int> mLastRoomSubCategoryDict = new Dictionary<uint, int>();

        private Dictionary<uint, uint> mLastCategoryFilterDict = new Dictionary<uint, uint>();

        /// <summary>
        /// Written together with mLastSubCategory2FilterDict by SetLastSubCategoryFilter; a key is
        /// only reported as found when both hold it.
        /// </summary>
        private Dictionary<uint, ulong> mLastSubCategoryFilterDict = new Dictionary<uint, ulong>();

        private Dictionary<uint, ulong> mLastSubCategory2FilterDict = new Dictionary<uint, ulong>();

        private Dictionary<uint, ulong> mLastRoomSubCategoryFilterDict = new Dictionary<uint, ulong>();

        /// <summary>
        /// Set by SetShopMode and cleared on EnterBuyMode and DoExitMode; IsInShopMode also
        /// requires the buy state.
        /// </summary>
        private bool mIsInShopMode;

        /// <summary>
        /// Invoked by SimPointsChanged; replaced on every SetShopMode call, and can be null.
        /// </summary>
        private Function mUpdateSimPointsCallback;

        /// <summary>
        /// Guards against posting the featured store notifications twice; set by
        /// AddStoreTNSMessages and cleared by ClearStoreTNSMessages.
        /// </summary>
        private bool mHasAddedStoreTNS;

        /// <summary>
        /// Both moodlet caches fill lazily in LoadMoodletXML and are read by MoodletIconData and
        /// MoodletEffectData.
        /// </summary>
        private Dictionary<uint, MoodletIcon> mMoodletIconsDict = new Dictionary<uint, MoodletIcon>();

        private Dictionary<uint, MoodletEffect> mMoodletEffectsDict = new Dictionary<uint, MoodletEffect>();

        private IBBCollectionInfo mBBCollectionInfo = new BBCollectionInfo();

        /// <summary>
        /// Backing delegate for FundsChanged, raised with AvailableFunds by
        /// OnAvailableFundsChanged.
        /// </summary>
        private FundsChangedDelegate mFundsChanged;

        private EventHandler mEnteredDesignMode;

        private StoreTNSItemSelected mStoreTNSItemSelected;

        public BuildBuyModel()
        {
        }

        /// <summary>
        /// Price scales are set before the lot enters build/buy so the tools start with the right
        /// discounts; the final OnFamilyFundsChanged(0, 0) pushes the current funds to listeners,
        /// but only when a selected household exists.
        /// </summary>
        public void EnterBuildMode(ulong lotId)
        {
            Lot lot = LotManager.GetLot(lotId);
            SetBuildBuyPriceScales(lot);
            LotManager.EnterBuildBuyMode(lot, this.FromGameEntry);
            Tutorialette.TriggerLesson(Lessons.BuildMode, null);
            Tutorialette.TriggerLesson(Lessons.InGameStore, null);
            // Which tool id is sent depends on whether the return state is EditTown; the same
            // pattern recurs in EnterBuyMode and EnterBlueprintMode.
            if (this.FromGameEntry)
            {
                UserToolUtils.UserToolGeneric(601, new ResourceKey(0L, 0, 0));
            }
            else
            {
                UserToolUtils.UserToolGeneric(600, new ResourceKey(0L, 0, 0));
            }
            // Notifications are posted only once until ClearStoreTNSMessages resets the flag on
            // exit, so re-entering build mode does not duplicate them.
            if (!this.mHasAddedStoreTNS)
            {
                this.AddStoreTNSMessages();
            }
            UserToolUtils.UserToolGeneric(201, new ResourceKey(0L, 0, 0));
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                // This subscription is undone only through ExitMode or ExitBlueprintMode; removing
                // before adding keeps a single subscription when entering again without exiting.
                PlumbBob.SelectedActor.Household.FamilyFundsChanged -= new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
                PlumbBob.SelectedActor.Household.FamilyFundsChanged += new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
            }
            this.OnFamilyFundsChanged(0, 0);
        }

        /// <summary>
        /// Goes through ExitMode, so leaving can be delayed by the resort front-desk prompt.
        /// </summary>
        public void ExitBuildMode()
        {
            this.ExitMode();
        }

        /// <summary>
        /// Runs as a scheduled task from ExitMode when the lot's resort subtype and front-desk
        /// presence disagree. A resort lot with no desk is offered a change to the destination
        /// subtype; any other mismatch (a desk on a non-resort lot) is offered a change to the
        /// resort subtype. On accept the lot type changes and the mode exits; on cancel nothing
        /// changes and the player stays in the mode.
        /// </summary>
        private void ExitWrongLotForResortDeskPrompt()
        {
            Lot activeLot = LotManager.ActiveLot;
            if (activeLot.IsCommunityLot && activeLot.CommercialLotSubType == CommercialLotSubType.kEP5_Resort)
            {
                string text = Localization.LocalizeString("Ui/Caption:BuildBuyLLeavingBBNoResortDeskPrompt", new object[0]);
                Household activeHousehold = Household.ActiveHousehold;
                // Swaps in a different caption when the active household owns this lot as a venue
                // property.
                if (activeHousehold != null && activeHousehold.RealEstateManager != null && activeHousehold.RealEstateManager.FindVenueProperty(activeLot) != null)
                {
                    text = Localization.LocalizeString("Ui/Caption:BuildBuyLLeavingBBNoResortDeskPromptOwned", new object[0]);
                }
                if (AcceptCancelDialog.Show(text))
                {
                    EditTownModel.ChangeLotType(activeLot, LotType.Commercial, CommercialLotSubType.kEP5_Destination, ResidentialLotSubType.kUndefined);
                    this.DoExitMode();
                    return;
                }
            }
            else if (AcceptCancelDialog.Show(Localization.LocalizeString("UI/Caption/BuildBuy:LeavingBBResortDeskPrompt", new object[0])))
            {
                EditTownModel.ChangeLotType(activeLot, LotType.Commercial, CommercialLotSubType.kEP5_Resort, ResidentialLotSubType.kUndefined);
                this.DoExitMode();
            }
        }

        /// <summary>
        /// The != compares two booleans, so it acts as an exclusive or: a prompt is needed only
        /// when exactly one of "community resort subtype" and "has a front desk" holds. Example: a
        /// resort-subtype community lot with zero desks gives true != false, so the prompt is
        /// scheduled and the exit is deferred.
        /// </summary>
        private void ExitMode()
        {
            Lot activeLot = LotManager.ActiveLot;
            if ((activeLot.IsCommunityLot && activeLot.CommercialLotSubType == CommercialLotSubType.kEP5_Resort) != (activeLot.GetObjects<IResortFrontDesk>().Length > 0))
            {
                // Returns without exiting; the exit now happens only if the player accepts in
                // ExitWrongLotForResortDeskPrompt.
                Simulator.AddObject(new OneShotFunctionTask(this.ExitWrongLotForResortDeskPrompt));
                return;
            }
            this.DoExitMode();
        }

        /// <summary>
        /// Undoes the funds subscription made by the Enter methods, resets shop mode and store
        /// notifications, then leaves the mode. The unsubscribe only reaches the household that is
        /// selected now.
        /// </summary>
        private void DoExitMode()
        {
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                PlumbBob.SelectedActor.Household.FamilyFundsChanged -= new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
            }
            this.mIsInShopMode = false;
            this.ClearStoreTNSMessages();
            GameStates.TransitionToReturnState();
        }

        /// <summary>
        /// Also called from DoExitMode; resetting mHasAddedStoreTNS lets the next mode entry post
        /// the featured items again, even when no NotificationManager instance exists.
        /// </summary>
        public void ClearStoreTNSMessages()
        {
			NotificationManager instance = NotificationManager.Instance;
            if (instance != null)
            {
                instance.ClearAllInCategory(NotificationManager.TNSCategory.Store);
            }
            this.mHasAddedStoreTNS = false;
        }

        public void TransitionToBuyMode(ulong lotId, EventArgs optionalArgs)
        {
            Lot lot = LotManager.GetLot(lotId);
            GameStates.TransitionToBuyMode(lot, optionalArgs);
        }

        /// <summary>
        /// A product shows only when bit 1 of its status flag is set and it shares at least one bit
        /// with categoryFlags. Example: statusFlag 0x5 with categoryFlags 0x4 gives true; with
        /// categoryFlags 0x2 it gives false.
        /// </summary>
        public bool GetShowBuildProduct(BuildBuyProduct product, uint categoryFlags)
        {
            uint statusFlag = product.StatusFlag;
            return (statusFlag & 1u) != 0 && (statusFlag & categoryFlags) != 0;
        }

        /// <summary>
        /// A null product selects the tool with a zero resource key. Event forwarding to user tools
        /// starts after selection in either case.
        /// </summary>
        public void SelectBuildProduct(uint toolID, BuildBuyProduct product)
        {
            UserToolUtils.UserToolGeneric(toolID, (product != null) ? product.ProductResourceKey : new ResourceKey(0L, 0, 0));
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
        }

        /// <summary>
        /// A null preset, or a preset with no product, still selects the tool, using a zero key
        /// and, for a null preset, preset id 0.
        /// </summary>
        public void SelectBuildPreset(uint toolID, BuildBuyPreset preset)
        {
            if (preset != null)
            {
                UserToolUtils.UserToolGeneric(toolID, (preset.Product != null) ? preset.Product.ProductResourceKey : new ResourceKey(0L, 0, 0), preset.ID);
            }
            else
            {
                UserToolUtils.UserToolGeneric(toolID, new ResourceKey(0L, 0, 0), 0u);
            }
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
        }

        /// <summary>
        /// Enabling with no product falls back to the lot's default auto-roof style. Disabling
        /// clears the lot's style to the invalid key and switches to another tool with the given
        /// product, which may be null. Does nothing when there is no active lot.
        /// </summary>
        public void SetAutoroofActive(bool enable, BuildBuyProduct roofProduct)
        {
            Lot activeLot = LotManager.ActiveLot;
            if (activeLot != null)
            {
                if (enable)
                {
                    if (roofProduct == null)
                    {
                        ResourceKey defaultRoofStyle = activeLot.GetDefaultAutoRoofStyle();
                        roofProduct = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Roof, defaultRoofStyle);
                    }
                    this.SelectBuildProduct(21u, roofProduct);
                    activeLot.SetAutoRoofStyle(roofProduct.ProductResourceKey);
                }
                else
                {
                    activeLot.SetAutoRoofStyle(ResourceKey.kInvalidResourceKey);
                    this.SelectBuildProduct(6u, roofProduct);
                }
            }
        }

        /// <summary>
        /// True only when a style is stored and the lot also reports auto-roof as enabled;
        /// IsAutoRoofEnabled checks the enabled flag alone.
        /// </summary>
        public bool IsAutoRoofActive()
        {
            Lot activeLot = LotManager.ActiveLot;
            return activeLot != null && (activeLot.GetAutoRoofStyle() != ResourceKey.kInvalidResourceKey && activeLot.GetIsAutoRoofEnabled());
        }

        public bool IsAutoRoofEnabled()
        {
            Lot activeLot = LotManager.ActiveLot;
            return activeLot != null && activeLot.GetIsAutoRoofEnabled();
        }

        public bool AreRoofChangesAllowed()
        {
            Lot activeLot = LotManager.ActiveLot;
            return activeLot != null && activeLot.GetAreRoofChangesAllowed();
        }

        /// <summary>
        /// Tries the lot's current auto-roof style first, then its default. Returns null when there
        /// is no active lot or when both keys are invalid.
        /// </summary>
        public BuildBuyProduct GetAutoRoofProduct()
        {
            BuildBuyProduct result = null;
            Lot activeLot = LotManager.ActiveLot;
            if (activeLot != null)
            {
                ResourceKey key = activeLot.GetAutoRoofStyle();
                if (key == ResourceKey.kInvalidResourceKey)
                {
                    key = activeLot.GetDefaultAutoRoofStyle();
                }
                if (key != ResourceKey.kInvalidResourceKey)
                {
                    result = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Roof, key);
                }
            }
            return result;
        }

        public bool IsLotEmptyOfObjects(ulong lotId)
        {
            Lot lot = LotManager.GetLot(lotId);
            return lot != null && lot.IsLotEmptyFromObjects();
        }

        /// <summary>
        /// Unlike the mismatch test in ExitMode, this treats a lot as a resort when either
        /// condition holds: the resort subtype, or at least one front desk.
        /// </summary>
        public bool IsResort(ulong lotId)
        {
            Lot lot = LotManager.GetLot(lotId);
            if (lot != null)
            {
                if (lot.IsCommunityLot && lot.CommercialLotSubType == CommercialLotSubType.kEP5_Resort)
                {
                    return true;
                }
                return lot.GetObjects<IResortFrontDesk>().Length > 0;
            }
            return false;
        }

        /// <summary>
        /// Follows the same entry sequence as EnterBuildMode, but also clears shop mode and
        /// announces funds through OnAvailableFundsChanged even when no household is selected.
        /// </summary>
        public void EnterBuyMode(ulong lotId)
        {
            // All three scales are reset to 1 here, and SetBuildBuyPriceScales then assigns all
            // three again from the active sim.
            UserToolUtils.SetBuyModePriceScale(1f);
            UserToolUtils.SetBuildModePriceScale(1f);
            UserToolUtils.SetElectronicsPriceScale(1f);
            Lot lot = LotManager.GetLot(lotId);
            this.SetBuildBuyPriceScales(lot);
            LotManager.EnterBuildBuyMode(lot, this.FromGameEntry);
            Tutorialette.TriggerLesson(Lessons.BuyMode, null);
            Tutorialette.TriggerLesson(Lessons.InGameStore, null);
            if (this.FromGameEntry)
            {
                UserToolUtils.UserToolGeneric(601, new ResourceKey(0L, 0, 0));
            }
            else
            {
                UserToolUtils.UserToolGeneric(600, new ResourceKey(0L, 0, 0));
            }
            UserToolUtils.UserToolGeneric(202, new ResourceKey(0L, 0, 0));
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                PlumbBob.SelectedActor.Household.FamilyFundsChanged -= new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
                PlumbBob.SelectedActor.Household.FamilyFundsChanged += new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
            }
            this.mIsInShopMode = false;
            if (!this.mHasAddedStoreTNS)
            {
                this.AddStoreTNSMessages();
            }
            this.OnAvailableFundsChanged();
        }

        public void ExitBuyMode()
        {
            this.ExitMode();
        }

        public void TransitionToBuildMode(ulong lotId, EventArgs optionalArgs)
        {
            Lot lot = LotManager.GetLot(lotId);
            GameStates.TransitionToBuildMode(lot, optionalArgs);
        }

        public void TransitionToBlueprintMode(ulong lotId, bool isBuyMode)
        {
            Lot lot = LotManager.GetLot(lotId);
            GameStates.TransitionToBlueprintMode(lot, isBuyMode);
        }

        /// <summary>
        /// Products lacking bit 1 of the status flag can still show if Passport challenges have
        /// unlocked them; otherwise only the category bit overlap decides. Example: statusFlag 0x4,
        /// unlocked, categoryFlags 0x4 gives true; if not unlocked it gives false.
        /// </summary>
        public bool GetShowBuyProduct(BuildBuyProduct product, uint categoryFlags)
        {
            uint statusFlag = product.StatusFlag;
            if ((statusFlag & 1u) == 0)
            {
                if (!PassportChallenges.Instance.IsObjectUnlocked(product.ProductResourceKey))
                {
                    return false;
                }
            }
            return (statusFlag & categoryFlags) != 0;
        }

        public void SelectBuyProduct(BuildBuyProduct product, bool bHide)
        {
            // The last argument is 2 when bHide is set and 0 otherwise; the two trailing keys are
            // passed as invalid and the string as empty.
            UserToolUtils.SetCurrentUserTool(4, (product != null) ? product.ProductResourceKey : new ResourceKey(0L, 0, 0), ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, "", (uint)(bHide ? 2 : 0));
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
        }

        /// <summary>
        /// Wall patterns, floor patterns and other products each select a different tool id with
        /// the preset id. A null preset selects no tool, but event forwarding still starts.
        /// </summary>
        public void SelectBuyPreset(BuildBuyPreset preset, bool bHide)
        {
            if (preset != null)
            {
                if (preset.Product != null)
                {
                    if (preset.Product.PatternType == BuildBuyProduct.ePatternType.Wall)
                    {
                        UserToolUtils.UserToolGeneric(2u, preset.Product.ProductResourceKey, preset.ID);
                    }
                    else if (preset.Product.PatternType == BuildBuyProduct.ePatternType.Floor)
                    {
                        UserToolUtils.UserToolGeneric(1u, preset.Product.ProductResourceKey, preset.ID);
                    }
                    else
                    {
                        UserToolUtils.UserToolGeneric(51u, preset.Product.ProductResourceKey, preset.ID);
                    }
                }
                else
                {
                    UserToolUtils.UserToolGeneric(4u, new ResourceKey(0L, 0, 0), preset.ID);
                }
            }
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
        }

        public uint GetBuildCurrCatalogButtonId()
        {
            return this.mBuildCurrCatalogButtonId;
        }

        public void SetBuildCurrCatalogButtonId(uint id)
        {
            this.mBuildCurrCatalogButtonId = id;
            this.mIsCurrCatalogButtonIdSet = true;
        }

        public bool IsCurrCatalogButtonIdSet()
        {
            return this.mIsCurrCatalogButtonIdSet;
        }

        public uint GetLastRoomFilter()
        {
            return this.mLastRoomFilter;
        }

        public void SetLastRoomFilter(uint filter)
        {
            this.mLastRoomFilter = filter;
        }

        /// <summary>
        /// Returns false and leaves value at its default when the key was never stored.
        /// </summary>
        public bool GetLastRoomSubCategoryFilter(uint key, ref int value)
        {
            return this.mLastRoomSubCategoryDict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Remove followed by Add works as an overwrite; Remove on a missing key does nothing, so
        /// Add cannot hit a duplicate.
        /// </summary>
        public void SetLastRoomSubCategoryFilter(uint key, int value)
        {
            this.mLastRoomSubCategoryDict.Remove(key);
            this.mLastRoomSubCategoryDict.Add(key, value);
        }

        public bool GetLastCategoryFilter(uint key, ref uint value)
        {
            return this.mLastCategoryFilterDict.TryGetValue(key, out value);
        }

        public void SetLastCategoryFilter(uint key, uint value)
        {
            this.mLastCategoryFilterDict.Remove(key);
            this.mLastCategoryFilterDict.Add(key, value);
        }

        /// <summary>
        /// The non-short-circuit &amp;= means both lookups always run, so value2 is always written.
        /// The result is true only when both dictionaries have the key.
        /// </summary>
        public bool GetLastSubCategoryFilter(uint key, ref ulong value, ref ulong value2)
        {
            bool result = false;
            result = this.mLastSubCategoryFilterDict.TryGetValue(key, out value);
            result &= this.mLastSubCategory2FilterDict.TryGetValue(key, out value2);
            return result;
        }

        /// <summary>
        /// Both dictionaries are updated together, which keeps their keys paired for
        /// GetLastSubCategoryFilter.
        /// </summary>
        public void SetLastSubCategoryFilter(uint key, ulong value, ulong value2)
        {
            this.mLastSubCategoryFilterDict.Remove(key);
            this.mLastSubCategory2FilterDict.Remove(key);
            this.mLastSubCategoryFilterDict.Add(key, value);
            this.mLastSubCategory2FilterDict.Add(key, value2);
        }

        /// <summary>
        /// Command queues are flushed right after the sale so the queued work is processed before
        /// control returns.
        /// </summary>
        public void SellAllItems(List<ObjectGuid> listToSell)
        {
            GameObject.SellAllItems(listToSell);
            UserToolUtils.FlushCommandQueues();
        }

        public void SetShopMode(bool enabled, Function updateCallback)
        {
            this.mIsInShopMode = enabled;
            this.mUpdateSimPointsCallback = updateCallback;
        }

        /// <summary>
        /// Shop mode counts only while the game is in the buy state, even if the flag was left set.
        /// </summary>
        public bool IsInShopMode()
        {
            return this.mIsInShopMode && GameStates.IsBuyState;
        }

        public void SimPointsChanged()
        {
            if (this.mUpdateSimPointsCallback != null)
            {
                this.mUpdateSimPointsCallback();
            }
        }

        /// <summary>
        /// Each scale starts at 1 and is multiplied by (1 - discount) for each discount that
        /// applies. Example: a household build discount of 0.1 and an interior designer build
        /// discount of 0.2 give 0.9 × 0.8 = 0.72. Entering from EditTown, or having no active
        /// actor, leaves all three scales at 1.
        /// </summary>
        private void SetBuildBuyPriceScales(Lot lot)
        {
            float num = 1f;
            float num2 = 1f;
            float num3 = 1f;
            if (!this.FromGameEntry && Sim.ActiveActor != null)
            {
                // The household skill discount needs a non-empty household; the interior designer
                // and electronics discounts are applied for any active actor.
                if (Sim.ActiveActor.Household != null && Sim.ActiveActor.Household != null && Sim.ActiveActor.Household.Sims.Count > 0)
                {
                    num *= 1f - SkillManager.GetHousholdBuildDiscount(Sim.ActiveActor.Household.Sims);
                }
                num *= 1f - InteriorDesigner.GetBuildDiscount(Sim.ActiveActor, lot);
                num2 *= 1f - InteriorDesigner.GetBuyDiscount(Sim.ActiveActor, lot);
                num3 *= 1f - GameDeveloperCareer.GetElectronicsDiscount(Sim.ActiveActor, lot);
            }
            UserToolUtils.SetBuildModePriceScale(num);
            UserToolUtils.SetBuyModePriceScale(num2);
            UserToolUtils.SetElectronicsPriceScale(num3);
        }

        private void AddStoreTNSMessages()
        {
            // Posts only when the in-game browser is enabled and the tool layer asks for
            // featured-item notifications. The flag is set before posting, so it stays set even if
            // both lists are empty.
            if (InGameBrowser.Enable && UserToolUtils.ShouldShowFeaturedItemTNS())
            {
				NotificationManager instance = NotificationManager.Instance;
                if (instance != null)
                {
                    this.mHasAddedStoreTNS = true;
                    List<IFeaturedStoreItem> featuredTNSItems = Responder.Instance.StoreUI.GetFeaturedTNSItems();
                    List<IFeaturedStoreItem> featuredTNSListItems = Responder.Instance.StoreUI.GetFeaturedTNSListItems();
                    // Controls whether the combined list notification is added before or after the
                    // single-item notifications. Singles are always added from the last index down
                    // to the first.
                    if (UserToolUtils.ShouldShowSingleFeaturedItemTNSFirst())
                    {
                        if (featuredTNSListItems.Count > 0)
                        {
                            StoreListNotification notif = new StoreListNotification(featuredTNSListItems);
                            instance.Add(notif, NotificationManager.TNSCategory.Store);
                        }
                        for (int i = featuredTNSItems.Count - 1; i >= 0; i--)
                        {
                            IFeaturedStoreItem item = featuredTNSItems[i];
                            StoreFeaturedItemNotification notif2 = new StoreFeaturedItemNotification(item);
                            instance.Add(notif2, NotificationManager.TNSCategory.Store);
                        }
                    }
                    else
                    {
                        for (int j = featuredTNSItems.Count - 1; j >= 0; j--)
                        {
                            IFeaturedStoreItem item2 = featuredTNSItems[j];
                            StoreFeaturedItemNotification notif3 = new StoreFeaturedItemNotification(item2);
                            instance.Add(notif3, NotificationManager.TNSCategory.Store);
                        }
                        if (featuredTNSListItems.Count > 0)
                        {
                            StoreListNotification notif4 = new StoreListNotification(featuredTNSListItems);
                            instance.Add(notif4, NotificationManager.TNSCategory.Store);
                        }
                    }
                    // Every item in both lists has its view count incremented once per call,
                    // whichever order was used.
                    foreach (IFeaturedStoreItem current in featuredTNSItems)
                    {
                        UserToolUtils.IncViewCountStoreFeaturedItem(current.InstanceID);
                    }
                    foreach (IFeaturedStoreItem current2 in featuredTNSListItems)
                    {
                        UserToolUtils.IncViewCountStoreFeaturedItem(current2.InstanceID);
                    }
                }
            }
        }

        public event FundsChangedDelegate FundsChanged
        {
            add
            {
                mFundsChanged += value;
            }
            remove
            {
                mFundsChanged -= value;
            }
        }

        /// <summary>
        /// The old and new values are ignored; listeners receive AvailableFunds, which may come
        /// from an active renovation and not from the household.
        /// </summary>
        public void OnFamilyFundsChanged(int oldValue, int newValue)
        {
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                this.OnAvailableFundsChanged();
            }
        }

        public void OnAvailableFundsChanged()
        {
            if (this.mFundsChanged != null)
            {
                this.mFundsChanged(this.AvailableFunds);
            }
        }

        public event EventHandler EnteredDesignMode
        {
            add
            {
                mEnteredDesignMode += value;
            }
            remove
            {
                mEnteredDesignMode -= value;
            }
        }

        /// <summary>
        /// Raised with this model as sender; nothing in this class calls it.
        /// </summary>
        public void OnEnteredDesignMode()
        {
            if (this.mEnteredDesignMode != null)
            {
                this.mEnteredDesignMode(this, new EventArgs());
            }
        }

        /// <summary>
        /// True when the mode will return to EditTown. This turns off sim discounts in
        /// SetBuildBuyPriceScales and changes the tool id and entry flag passed on mode entry.
        /// </summary>
        public bool FromGameEntry => GameStates.ReturnState == InWorldState.SubState.EditTown;

        public event StoreTNSItemSelected StoreTNSItemSelected
        {
            add
            {
                // Delegate.Combine and Delegate.Remove give the same result as += and -= on the
                // backing field.
                mStoreTNSItemSelected = (StoreTNSItemSelected)Delegate.Combine(mStoreTNSItemSelected, value);
            }
            remove
            {
                mStoreTNSItemSelected = (StoreTNSItemSelected)Delegate.Remove(mStoreTNSItemSelected, value);
            }
        }

        public void OnStoreTNSItemSelected(IFeaturedStoreItem product)
        {
            if (this.mStoreTNSItemSelected != null)
            {
                this.mStoreTNSItemSelected(product);
            }
        }

        public bool IsCommunityLot(ulong lotId)
        {
            Lot lot = LotManager.GetLot(lotId);
            return lot != null && lot.IsCommunityLot;
        }

        /// <summary>
        /// Passes null for both arguments, so the answer does not depend on a particular lot or
        /// household here.
        /// </summary>
        public bool NoCharge()
        {
            return !LotManager.FamilyFundsCanBeCharged(null, null);
        }

        /// <summary>
        /// Defaults to true when the guid does not resolve to a live GameObject.
        /// </summary>
        public bool CanObjectBeSold(ObjectGuid obj)
        {
            bool result = true;
            GameObject gameObject = obj.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                result = gameObject.CanBeSoldBase();
            }
            return result;
        }

        /// <summary>
        /// Only the first sim using the object is reported, prefixed by the two-character literal
        /// backslash-n. Returns an empty string when nobody is using it or the object is not found.
        /// </summary>
        public string ActorsUsingObject(ObjectGuid obj)
        {
            GameObject gameObject = obj.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                List<Sim> actorsUsingMe = gameObject.ActorsUsingMe;
                if (actorsUsingMe != null && actorsUsingMe.Count > 0)
                {
                    using (List<Sim>.Enumerator enumerator = actorsUsingMe.GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            return "\\n" + enumerator.Current.Name;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The object is added to the world first, then its hidden flags are cleared.
        /// </summary>
        public void UnhideAndAddToWorld(ObjectGuid objectGuid)
        {
            GameObject gameObject = objectGuid.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                gameObject.AddToWorld();
                gameObject.SetHiddenFlags(HiddenFlags.None);
            }
        }

        /// <summary>
        /// Rabbit holes and art pedestals get a thumbnail built from their own resource key. Other
        /// live objects use their thumbnail key with the size replaced. When the proxy has no
        /// GameObject target, the catalog product's key is used, and the invalid key is the last
        /// fallback.
        /// </summary>
        public ThumbnailKey GetObjectThumbnailKey(ObjectGuid objGuid, ThumbnailSize size)
        {
            if (objGuid != ObjectGuid.InvalidObjectGuid)
            {
                IScriptProxy proxy = Simulator.GetProxy(objGuid);
                GameObject gameObject = (proxy != null) ? (proxy.Target as GameObject) : null;
                if (gameObject != null)
                {
                    if (gameObject is RabbitHole || gameObject is IArtPedestal)
                    {
                        ResourceKey resourceKey = gameObject.GetResourceKey();
                        return new ThumbnailKey(resourceKey, size);
                    }
                    ThumbnailKey thumbnailKey = gameObject.GetThumbnailKey();
                    thumbnailKey.mSize = size;
                    return thumbnailKey;
                }
                else
                {
                    ResourceKey resourceKey2 = this.GetObjectProductKey(objGuid);
                    BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, resourceKey2);
                    if (product != null)
                    {
                        return new ThumbnailKey(product.ProductResourceKey, size);
                    }
                }
            }
            return new ThumbnailKey(ResourceKey.kInvalidResourceKey, size);
        }

        public ThumbnailKey GetObjectProductThumbnailKey(ObjectGuid objGuid, ThumbnailSize size)
        {
            if (objGuid != ObjectGuid.InvalidObjectGuid)
            {
                ResourceKey resourceKey = this.GetObjectProductKey(objGuid);
                BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, resourceKey);
                if (product != null)
                {
                    return new ThumbnailKey(product.ProductResourceKey, size);
                }
            }
            return new ThumbnailKey(ResourceKey.kInvalidResourceKey, size);
        }

        /// <summary>
        /// Returns an empty array for an invalid guid or an object with no product key.
        /// </summary>
        public uint[] GetObjectPresetIdList(ObjectGuid objGuid)
        {
            if (objGuid != ObjectGuid.InvalidObjectGuid)
            {
                ResourceKey objectProductKey = this.GetObjectProductKey(objGuid);
                if (objectProductKey != ResourceKey.kInvalidResourceKey)
                {
                    return UserToolUtils.GetObjectProductPresetIdList(objectProductKey);
                }
            }
            return new uint[0];
        }

        /// <summary>
        /// Only keys with a non-zero GroupId are looked up; otherwise the result is an empty
        /// string.
        /// </summary>
        public string GetPresetString(ResourceKey objKey)
        {
            if (objKey.GroupId != 0)
            {
                return UserToolUtils.GetPresetString(objKey);
            }
            return "";
        }

        /// <summary>
        /// A live object's localized name takes precedence; otherwise the catalog name is passed
        /// through token filling. An unknown object yields an empty string.
        /// </summary>
        public string GetObjectCatalogName(ObjectGuid objGuid)
        {
            GameObject gameObject = objGuid.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                return gameObject.GetLocalizedName();
            }
            BuildBuyProduct objectProduct = this.GetObjectProduct(objGuid);
            if (objectProduct != null)
            {
                return Responder.Instance.LocalizationModel.FillInTokens(false, objectProduct.CatalogName, new object[0]);
            }
            return "";
        }

        public string GetObjectDescription(ObjectGuid objGuid)
        {
            GameObject gameObject = objGuid.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                return gameObject.CatalogDescription;
            }
            BuildBuyProduct objectProduct = this.GetObjectProduct(objGuid);
            if (objectProduct != null)
            {
                return objectProduct.Description;
            }
            return "";
        }

        /// <summary>
        /// Returns the live object's Value, or else the catalog price cast to int, or 0 when
        /// neither is found.
        /// </summary>
        public int GetObjectValue(ObjectGuid objGuid)
        {
            GameObject gameObject = objGuid.ObjectFromId<GameObject>();
            if (gameObject != null)
            {
                return gameObject.Value;
            }
            BuildBuyProduct objectProduct = this.GetObjectProduct(objGuid);
            if (objectProduct != null)
            {
                return (int)objectProduct.Price;
            }
            return 0;
        }

        public ResourceKey GetObjectProductKey(ObjectGuid objGuid)
        {
            return World.ObjectGetProductKey(objGuid);
        }

        public BuildBuyProduct GetObjectProduct(ObjectGuid objGuid)
        {
            ResourceKey resourceKey = this.GetObjectProductKey(objGuid);
            return UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, resourceKey);
        }

        /// <summary>
        /// Skips loading only when both caches already hold entries; if either is empty, both are
        /// cleared and reloaded. A missing XML document leaves both empty, so a later call tries
        /// again.
        /// </summary>
        public void LoadMoodletXML()
        {
            if (this.mMoodletEffectsDict.Count > 0 && this.mMoodletIconsDict.Count > 0)
            {
                return;
            }
            this.mMoodletEffectsDict.Clear();
            this.mMoodletIconsDict.Clear();
            XmlDocument xmlDocument = Simulator.LoadXML("Moodlet");
            if (xmlDocument == null)
            {
                return;
            }
            // Expects a Moodlet element containing Icons and Effects children. Ids are parsed as
            // base-10 after trimming, so non-numeric text makes Convert throw, and a repeated id
            // makes Dictionary.Add throw.
            XmlElement xmlElement = xmlDocument.GetElementsByTagName("Moodlet")[0] as XmlElement;
            XmlElement xmlElement2 = xmlElement.GetElementsByTagName("Icons")[0] as XmlElement;
            foreach (XmlElement xmlElement3 in xmlElement2.GetElementsByTagName("Icon"))
            {
                MoodletIcon moodletIcon = default(MoodletIcon);
                moodletIcon.mId = Convert.ToUInt32(xmlElement3.Attributes.GetNamedItem("id").Value.Trim(), 10);
                moodletIcon.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(xmlElement3.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                string value = xmlElement3.Attributes.GetNamedItem("image").Value;
                // An empty image attribute maps to a zero ResourceKey and not to a PNG key.
                moodletIcon.mImageKey = ((value != string.Empty) ? ResourceKey.CreatePNGKey(value, 0u) : new ResourceKey(0uL, 0u, 0u));
                this.mMoodletIconsDict.Add(moodletIcon.mId, moodletIcon);
            }
            XmlElement xmlElement4 = xmlElement.GetElementsByTagName("Effects")[0] as XmlElement;
            foreach (XmlElement xmlElement5 in xmlElement4.GetElementsByTagName("Effect"))
            {
                MoodletEffect moodletEffect = default(MoodletEffect);
                moodletEffect.mId = Convert.ToUInt32(xmlElement5.Attributes.GetNamedItem("id").Value.Trim(), 10);
                moodletEffect.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(xmlElement5.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                this.mMoodletEffectsDict.Add(moodletEffect.mId, moodletEffect);
            }
        }

        /// <summary>
        /// When the id is absent, the out value comes from a default struct, so localizedName is
        /// null and the result is false. MoodletIconData does the same, with a default ResourceKey.
        /// </summary>
        public bool MoodletEffectData(uint id, out string localizedName)
        {
            bool result = false;
            MoodletEffect moodletEffect;
            if (this.mMoodletEffectsDict.TryGetValue(id, out moodletEffect))
            {
                result = true;
            }
            localizedName = moodletEffect.mLocalizedName;
            return result;
        }

        public bool MoodletIconData(uint id, out string localizedName, out ResourceKey resourceKey)
        {
            bool result = false;
            MoodletIcon moodletIcon;
            if (this.mMoodletIconsDict.TryGetValue(id, out moodletIcon))
            {
                result = true;
            }
            localizedName = moodletIcon.mLocalizedName;
            resourceKey = moodletIcon.mImageKey;
            return result;
        }

        /// <summary>
        /// Short-circuits when the object has no product key, leaving iconId and iconDegree as the
        /// caller passed them.
        /// </summary>
        public bool GetMoodletIconInfo(ObjectGuid objGuid, ref uint iconId, ref uint iconDegree)
        {
            ResourceKey objectProductKey = this.GetObjectProductKey(objGuid);
            return objectProductKey != ResourceKey.kInvalidResourceKey && UserToolUtils.GetMoodletIconInfo(objectProductKey, ref iconId, ref iconDegree);
        }

        public uint[] GetMoodletEffectTextIds(ObjectGuid objGuid)
        {
            ResourceKey objectProductKey = this.GetObjectProductKey(objGuid);
            if (objectProductKey != ResourceKey.kInvalidResourceKey)
            {
                return UserToolUtils.GetMoodletEffectTextIds(objectProductKey);
            }
            return new uint[0];
        }

        public uint[] GetMoodletEffectTextValues(ObjectGuid objGuid)
        {
            ResourceKey objectProductKey = this.GetObjectProductKey(objGuid);
            if (objectProductKey != ResourceKey.kInvalidResourceKey)
            {
                return UserToolUtils.GetMoodletEffectTextValues(objectProductKey);
            }
            return new uint[0];
        }

        /// <summary>
        /// While a renovation is active on the current lot, funds come from that renovation and not
        /// from the household HUD. FamilyInventory follows the same rule.
        /// </summary>
        public int AvailableFunds
        {
            get
            {
                if (this.InteriorDesignerModel == null)
                {
                    return Responder.Instance.HudModel.HouseholdFunds;
                }
                return this.InteriorDesignerModel.AvailableFunds;
            }
        }

        public IInventory FamilyInventory
        {
            get
            {
                if (this.InteriorDesignerModel == null)
                {
                    return Responder.Instance.HudModel.FamilyInventory;
                }
                return this.InteriorDesignerModel.FamilyInventory;
            }
        }

        public IBBCollectionInfo CollectionInfo => this.mBBCollectionInfo;

        /// <summary>
        /// Returns the active renovation only when it belongs to the currently active lot, so a
        /// renovation elsewhere does not redirect funds or inventory.
        /// </summary>
        public IRenovationModel InteriorDesignerModel
        {
            get
            {
                InteriorDesigner.Renovation activeRenovation = InteriorDesigner.ActiveRenovation;
                if (activeRenovation != null && activeRenovation.Lot == LotManager.ActiveLot)
                {
                    return activeRenovation;
                }
                return null;
            }
        }

        /// <summary>
        /// Looks up the lot and returns a random position on it from GetRandomPosition.
        /// </summary>
        public Vector3 GetLotPosition(ulong lotId)
        {
            Lot lot = LotManager.GetLot(lotId);
            return lot.GetRandomPosition(true, true);
        }

        /// <summary>
        /// Follows the same entry pattern as EnterBuyMode, but triggers the blueprint lesson, posts
        /// no store notifications and leaves shop mode unchanged.
        /// </summary>
        public void EnterBlueprintMode(ulong lotId)
        {
            UserToolUtils.SetBuyModePriceScale(1f);
            UserToolUtils.SetBuildModePriceScale(1f);
            UserToolUtils.SetElectronicsPriceScale(1f);
            Lot lot = LotManager.GetLot(lotId);
            this.SetBuildBuyPriceScales(lot);
            LotManager.EnterBuildBuyMode(lot, this.FromGameEntry);
            Tutorialette.TriggerLesson(Lessons.BlueprintMode, null);
            if (this.FromGameEntry)
            {
                UserToolUtils.UserToolGeneric(601, new ResourceKey(0L, 0, 0));
            }
            else
            {
                UserToolUtils.UserToolGeneric(600, new ResourceKey(0L, 0, 0));
            }
            UserToolUtils.UserToolGeneric(204, new ResourceKey(0L, 0, 0));
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                PlumbBob.SelectedActor.Household.FamilyFundsChanged -= new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
                PlumbBob.SelectedActor.Household.FamilyFundsChanged += new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
            }
            this.OnAvailableFundsChanged();
        }

        /// <summary>
        /// Unlike ExitMode, this skips the resort front-desk check and leaves store notifications
        /// and shop mode as they are; it only drops the funds subscription and returns.
        /// </summary>
        public void ExitBlueprintMode()
        {
            if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.Household != null)
            {
                PlumbBob.SelectedActor.Household.FamilyFundsChanged -= new Household.FamilyFundsChangedCallback(this.OnFamilyFundsChanged);
            }
            GameStates.TransitionToReturnState();
        }
    }
}
