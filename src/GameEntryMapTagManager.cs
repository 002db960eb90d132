/*
 * Decides which lots and rabbit holes get map tags on the game-entry map. The decision uses a
 * bit-flag filter set by ShowMaptags and state read from an IGameEntryMaptagServer. A single
 * static instance is created lazily through Instance and cleared by Destroy, Dispose or the
 * finalizer. GetCurrentMapTags and GetLotValidityForCurrentFilter both read funds, placement size
 * and the houseboat flag from the server once per call and pass them to GetMapTagTypeForLot. That
 * method applies exclusions, then a first-match chain of filter tests, then adjustments for the
 * current export-bin selection. Until a server is assigned the manager yields no tags and rates
 * every lot NotValid. Selection and focus notifications are only relayed to event subscribers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay
{
    /// <summary>
    /// Holds the current filter, the locked-lot option and the server link. The public constructor
    /// also stores itself as the static instance, so constructing a second manager makes it the one
    /// Instance returns.
    /// </summary>
    public class GameEntryMaptagManager : IDisposable
    {
        /// <summary>
        /// Filter bitmask that every Show and DontShow property tests. With None every lot resolves
        /// to MaptagTypes.None and no landmarks are added, so nothing is tagged.
        /// </summary>
        MaptagTypes mCurrentMaptagTypes = MaptagTypes.None;
        /// <summary>
        /// Written only through AllowLockedLots. When true, non-empty community lots can be
        /// reported as locked.
        /// </summary>
        bool mShowLockedLots = false;
        /// <summary>
        /// Supplies funds, placement size, houseboat placement, the active and selected lot and
        /// household, and the export-bin selection. While null, Active is false and the query
        /// methods return empty or NotValid results.
        /// </summary>
        IGameEntryMaptagServer mServer = null;
        /// <summary>
        /// Backing field for Instance. It is set by the constructor and cleared by Destroy and by
        /// both Dispose paths.
        /// </summary>
        static GameEntryMaptagManager sInstance = null;

        #region maptag definitions
        /// <summary>
        /// Each property tests one bit of the filter, and several can be true at once. Which tag a
        /// lot receives is decided by the order of checks in GetMapTagTypeForLot, not here.
        /// </summary>
        bool ShowLandmarks { get { return (mCurrentMaptagTypes & MaptagTypes.Landmarks)              != 0; } }
        bool ShowActiveHousehold { get { return (mCurrentMaptagTypes & MaptagTypes.ActiveHousehold)   != 0; } }
        bool ShowSelectedEmptyLot { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedEmptyLot) != 0; } }
        bool ShowSelectedEmptyHouse { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedEmptyHouse)         != 0; } }
        bool ShowSelectedHousehold { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedHousehold)           != 0; } }
        bool ShowSelectedCommunity { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedCommunity)           != 0; } }
        bool ShowAvailableEmptyLots { get { return (mCurrentMaptagTypes & MaptagTypes.AvailableEmptylots)         != 0; } }
        bool ShowAvailableEmptyHouses { get { return (mCurrentMaptagTypes & MaptagTypes.AvailableEmptyHouses)     != 0; } }
        bool ShowAvailableHouseholds { get { return (mCurrentMaptagTypes & MaptagTypes.AvailableHouseholds)       != 0; } }
        bool ShowUnavailableEmptyLots { get { return (mCurrentMaptagTypes & MaptagTypes.UnavailableEmptyLots)     != 0; } }
        bool ShowUnavailableEmptyHouses { get { return (mCurrentMaptagTypes & MaptagTypes.UnavailableEmptyHouses) != 0; } }
        bool ShowCommunityLots { get { return (mCurrentMaptagTypes & MaptagTypes.CommunityLots)                   != 0; } }
        bool ShowEmptyCommunityLots { get { return (mCurrentMaptagTypes & MaptagTypes.EmptyCommunityLots)         != 0; } }
        bool ShowSelectedBaseCamp { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedBaseCamp)             != 0; } }
        bool ShowSelectedOwnableLot { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedOwnableLot)         != 0; } }
        bool ShowSelectedOwnableHouse { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedOwnableHouse)     != 0; } }
        bool ShowSelectedOwnedLot { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedOwnedLot)             != 0; } }
        bool ShowBaseCamp { get { return (mCurrentMaptagTypes & MaptagTypes.BaseCamp)                     != 0; } }
        bool ShowOwnableLot { get { return (mCurrentMaptagTypes & MaptagTypes.OwnableLot)                 != 0; } }
        bool ShowOwnableHouse { get { return (mCurrentMaptagTypes & MaptagTypes.OwnableHouse)             != 0; } }
        bool ShowOwnedLot { get { return (mCurrentMaptagTypes & MaptagTypes.OwnedLot)                     != 0; } }
        bool ShowUnavailableOwnableLot { get { return (mCurrentMaptagTypes & MaptagTypes.UnavailableOwnableLot) != 0; } }
        bool ShowDormitory { get { return (mCurrentMaptagTypes & MaptagTypes.Dormitory)                     != 0; } }
        bool ShowSelectedDormitory { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedDormitory)     != 0; } }
        bool ShowFraternity { get { return (mCurrentMaptagTypes & MaptagTypes.Fraternity)                     != 0; } }
        bool ShowSelectedFraternity { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedFraternity)     != 0; } }
        bool ShowSorority { get { return (mCurrentMaptagTypes & MaptagTypes.Sorority)                         != 0; } }
        bool ShowSelectedSorority { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedSorority)         != 0; } }
        bool ShowDivingLots { get { return (mCurrentMaptagTypes & MaptagTypes.DivingLots)                     != 0; } }
        bool ShowUnoccupiedPort { get { return (mCurrentMaptagTypes & MaptagTypes.UnoccupiedPort)             != 0; } }
        /// <summary>
        /// The DontShow flags act as exclusions that return None before any tag is chosen. They
        /// never select a tag themselves.
        /// </summary>
        bool DontShowActiveEver { get { return (mCurrentMaptagTypes & MaptagTypes.DontShowActiveEver)         != 0; } }
        bool DontShowOwnedEver { get { return (mCurrentMaptagTypes & MaptagTypes.DontShowOwnedEver)           != 0; } }
        bool ShowApartment { get { return (mCurrentMaptagTypes & MaptagTypes.Apartment)                           != 0; } }
        bool ShowSelectedApartment { get { return (mCurrentMaptagTypes & MaptagTypes.SelectedApartment)           != 0; } }
        /// <summary>
        /// This property reads the DontShowOtherHouseboatLots flag, so its name differs from the
        /// flag it tests.
        /// </summary>
        bool DontShowMismatchedHouseboatLots { get { return (mCurrentMaptagTypes & MaptagTypes.DontShowOtherHouseboatLots) != 0; } }
        bool ShowHiddenIslands { get { return (mCurrentMaptagTypes & MaptagTypes.ShowHiddenIslands) != 0; } }
        bool DontShowDivingOrPortLots { get { return (mCurrentMaptagTypes & MaptagTypes.DontShowDivingOrPortLots) != 0; } }
        bool ShowBaseCampFuture { get { return (mCurrentMaptagTypes & MaptagTypes.ShowBaseCampFuture) != 0; } }
        bool ShowSelectedBaseCampFuture { get { return (mCurrentMaptagTypes & MaptagTypes.ShowSelectedBaseCampFuture) != 0; } }
        #endregion

        /// <summary>
        /// Overwrites any previous static reference, so the newest constructed manager is the one
        /// later callers reach.
        /// </summary>
        public GameEntryMaptagManager()
        {
            sInstance = this;
        }

        #region idisposable implementation
        /// <summary>
        /// The finalizer takes the same cleanup path as Dispose, clearing the static reference.
        /// </summary>
        ~GameEntryMaptagManager()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both paths clear sInstance. Only the explicit path suppresses finalization, so an
        /// explicitly disposed object does not run its finalizer later.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            sInstance = null;

            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Assigning a server activates the manager, but nothing is refreshed on assignment. A
        /// refresh needs ShowMaptags or RefreshMaptags.
        /// </summary>
        public IGameEntryMaptagServer MaptagServer
        {
            get { return mServer; }
            set { mServer = value; }
        }

        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static GameEntryMaptagManager Instance
        {
            // Created on first access. A manager produced this way starts with filter None and no
            // server until they are set.
            get
            {
                if (sInstance == null)
                {
                    sInstance = new GameEntryMaptagManager();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// After Destroy the next Instance access builds a fresh manager, so the filter and server
        /// must be set again.
        /// </summary>
        public static void Destroy()
        {
            if (sInstance != null)
            {
                sInstance.Dispose();
                sInstance = null;
            }
        }

        /// <summary>
        /// A convenient method to see if the bin selected has any human sims
        /// </summary>
        public static bool DoesCurrentBinSelectionHaveAnyHumanSims()
        {
            // A null selection counts as having human sims. With nothing picked in the bin,
            // GetMapTagTypeForLot keeps the empty-lot and empty-house tags.
            ExportBinContents horseContents = Instance.MaptagServer.FindCurrentSelectedExportBinContents();
            return horseContents == null || horseContents.HasHumanSims();
        }

        public static bool DoesCurrentBinSelectionHaveHorse()
        {
            // Here a null selection means no horse, the opposite default to the method above.
            ExportBinContents horseContents = Instance.MaptagServer.FindCurrentSelectedExportBinContents();
            return horseContents != null && horseContents.HasHorse();
        }

        /// <summary>
        /// A convenient method to see if the bin selected in Horse Palette can move into the lot
        /// </summary>
        public static bool CanCurrentBinSelectionMoveInToLot(Lot l)
        {
            // Lots with no household, and calls with no bin selection, always pass. Only an
            // occupied lot is tested for merging.
            if (l != null && l.Household != null)
            {
                ExportBinContents horseContents = Instance.MaptagServer.FindCurrentSelectedExportBinContents();
                if (horseContents != null)
                {
                    // The decision is delegated to CanMerge, comparing the selection's bin info
                    // with one built from the lot's id.
                    return horseContents.BinInfo.CanMerge(BinCommon.CreateInWorldBinInfo(l.LotId));
                }
            }

            return true;
        }

        /// <summary>
        /// This tells the GE system which maptags to show, and tells the world
        /// that it should fire a refresh event all the maptags.
        /// </summary>
        public void ShowMaptags(MaptagTypes maptagTypes)
        {
            // Replaces the whole filter rather than OR-ing in the new flags.
            mCurrentMaptagTypes = maptagTypes;

            // If the map tag model does not exist yet, the filter is still stored and applies the
            // next time tags are queried.
            if (MapTagsModel.Singleton != null)
            {
                MapTagsModel.Singleton.FireMapTagRefreshAll();
            }
        }

        /// <summary>
        /// Show locked lots
        /// </summary>
        public bool AllowLockedLots
        {
            // Write-only. Its value is read only inside GetMapTagTypeForLot.
            set { mShowLockedLots = value; }
        }

        /// <summary>
        /// Perform a full refresh in the client and the server of all the maptags.
        /// </summary>
        public void RefreshMaptags()
        {
            // Same refresh as ShowMaptags but keeps the current filter, for use when lot or server
            // state changed.
            if (MapTagsModel.Singleton != null)
            {   
                MapTagsModel.Singleton.FireMapTagRefreshAll();
            }
        }

        public bool Active
        {
            // Reports only whether a server is assigned, not whether any tags are shown.
            get { return mServer != null; }
        }

        /// <summary>
        /// Get the current maptag filter
        /// </summary>
        public MaptagTypes CurrentMaptagFilter
        {
            get
            {
                return mCurrentMaptagTypes;
            }
        }

        /// <summary>
        /// Get the current amount of simoleons
        /// </summary>
        public int CurrentFunds
        {
            get
            {
                // Returns 0 without a server. The budget check treats -1 from the server as no
                // funds limit, while 0 makes only lots costing 0 affordable.
                int currentFunds = 0;
                if (mServer != null)
                {
                    currentFunds = mServer.CurrentFunds;
                }
                return currentFunds;
            }
        }

        #region maptag selection events
        /// <summary>
        /// Raised only by FireMapTagSelected. Handlers receive the lot id, tag type and click
        /// position.
        /// </summary>
        public event MaptagSelection MaptagSelected;

        /// <summary>
        /// Send an event that the Map Tag has been selected.
        /// </summary>
        public void FireMapTagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            // The null check avoids a NullReferenceException when nobody has subscribed. Handlers
            // run synchronously in subscription order.
            if (MaptagSelected != null)
            {
                MaptagSelected(lotId, maptagType, mouseClickScreen);
            }
        }
        #endregion

        #region maptag focus events
        /// <summary>
        /// Raised only by FireMapTagFocused, with the lot id, tag type and whether focus was
        /// gained.
        /// </summary>
        public event MaptagFocused MaptagFocused;

        /// <summary>
        /// Send an event that the Map Tag has been focused.
        /// </summary>
        public void FireMapTagFocused(ulong lotId, MaptagTypes maptagType, bool hasFocus)
        {
            if (MaptagFocused != null)
            {
                MaptagFocused(lotId, maptagType, hasFocus);
            }
        }
        #endregion

        /// <summary>
        /// Gets a list of IMapTags that represent all the maptags that should currently be
        /// displayed.  These IMapTags are the actual maptags that appear on the map.
        /// </summary>
        public List<IMapTag> GetCurrentMapTags()
        {
            // A new list is built on every call, so callers may keep or modify it. It is empty
            // when no server is assigned.
            List<IMapTag> maptags = new List<IMapTag>();
            if (mServer == null)
            {
                return maptags;
            }

            // query for some data that is used by the GetMapTagTypeForLot method
            int currentFunds = CurrentFunds;
            // These values are read once and reused for every lot in the loop below.
            Vector2 placementSize = mServer.PlacementSize;
            bool placingHouseboat = mServer.PlacingHouseboat;

            // Every rabbit hole is added whenever Landmarks is set, without going through
            // GetMapTagTypeForLot or any of its exclusions.
            if (ShowLandmarks)
            {
                foreach (RabbitHole rabbitHole in Queries.GetObjects<RabbitHole>())
                {
                    maptags.Add(new GameEntryRabbitHoleMaptag(rabbitHole));
                }
            }

            // loop through all lots, seeing if that lot should be displayed for the
            // active filter.
            bool canFit;
            bool isLocked;
            // Each lot yields at most one tag, the single type GetMapTagTypeForLot resolves for
            // it.
            foreach (Lot lot in LotManager.AllLots)
            {
                // set both these to false initially
                canFit = false;
                isLocked = false;

                // canFit and isLocked are passed into the lot map tag along with the type.
                MaptagTypes maptagType = GetMapTagTypeForLot(lot, currentFunds, placementSize, placingHouseboat, out canFit, out isLocked);
                if (maptagType != MaptagTypes.None)
                {
                    maptags.Add(new GameEntryLotMaptag(lot, maptagType, canFit, isLocked));
                }
            }

            return maptags;
        }

        /// <summary>
        /// Determine if a specific lot is valid for the active filter, and specifically
        /// whether it's valid, invalid, or represents a missing invalid lot.
        /// </summary>
        public LotValidity GetLotValidityForCurrentFilter(ulong lotId)
        {
            // Both a missing server and an unknown lot id are reported as NotValid, the same as a
            // lot the filter excludes.
            if (mServer == null)
            {
                return LotValidity.NotValid;
            }

            // get the lot
            Lot lot = LotManager.GetLot(lotId);
            if (lot == null)
            {
                return LotValidity.NotValid;
            }

            // query for some data that is used by the GetMapTagTypeForLot method
            int currentFunds = CurrentFunds;
            Vector2 placementSize = mServer.PlacementSize;
            bool placingHouseboat = mServer.PlacingHouseboat;

            bool canFit;
            bool isLocked;
            // canFit and isLocked are discarded here, so validity depends only on the resolved tag
            // type. For example, an unaffordable rental lot resolves to UnavailableEmptyLots and
            // is Invalid. An occupied lot whose bin selection cannot merge becomes
            // MissingMoveInFunds, also Invalid.
            MaptagTypes maptagType = GetMapTagTypeForLot(lot, currentFunds, placementSize, placingHouseboat, out canFit, out isLocked);
            if (maptagType == MaptagTypes.None)
            {
                return LotValidity.NotValid;
            }

            // These four tags map to Invalid; any other tag maps to Valid, and no tag maps to
            // NotValid.
            if (maptagType == MaptagTypes.UnavailableEmptyHouses ||
                 maptagType == MaptagTypes.UnavailableEmptyLots ||
                 maptagType == MaptagTypes.MissingMoveInFunds ||
                 maptagType == MaptagTypes.UnavailableOwnableLot)
            {
                return LotValidity.Invalid;
            }

            return LotValidity.Valid;
        }

        /// <summary>
        /// Get the map tag type for a lot, based on the current optionset and state
        /// </summary>
        private MaptagTypes GetMapTagTypeForLot(Lot lot, int currentFunds, Vector2 placementSize, bool placingHouseboat, out bool canFit, out bool isLocked)
        {
            // Works in stages: exclusions that return None early, a size-fit test, a first-match
            // chain over the filter flags, then bin-selection adjustments.
            MaptagTypes maptagReturned = MaptagTypes.None;      // nothing selected by default

            // Both outputs are set first so every early return leaves them false.
            canFit = false;
            isLocked = false;

            // first, exclude lots that shouldn't ever get a maptag.
            if (lot.IsWorldLot)
            {
                return maptagReturned;
            }

            // HasHousehold and IsEmpty decide which branches apply. IsEmpty needs both the world
            // check and no objects on the lot.
            bool HasHousehold = (lot.Household != null);
            bool IsEmpty = World.LotIsEmpty( lot.LotId ) && lot.IsLotEmptyFromObjects( );
            bool isResidential = lot.IsResidentialLot || lot.LotType == LotType.Residential;
            bool isCommunity = lot.IsCommunityLot;
            // Vector2.OutOfWorld means no placement size is known. In that case the fit test and
            // the houseboat size test are both skipped.
            bool HaveValidPlacementSize = placementSize != Vector2.OutOfWorld;

            // canFit stays true for lots that are neither residential nor community, and whenever
            // there is no placement size.
            canFit = true;
            if( isResidential || isCommunity )
            {
                // Community lots and residential lots check if the lot has a large enough origsize
                if( HaveValidPlacementSize )
                {
                    Vector2 lotOriginal = BinCommon.GetLotDimensions( lot );
                    // Sides are rounded half-up and compared shortest to shortest, longest to
                    // longest, so orientation does not matter. Placement 30x19.6 against a 20x30
                    // lot gives 20 and 30 on both sides, so it fits. Placement 40x20 against a
                    // 30x30 lot fails because 40 exceeds 30.
                    int shotMin = (int)( System.Math.Min( placementSize.x, placementSize.y ) + .5f );
                    int shotMax = (int)( System.Math.Max( placementSize.x, placementSize.y ) + .5f );
                    int lotMin = (int)( System.Math.Min( lotOriginal.x, lotOriginal.y ) + .5f );
                    int lotMax = (int)( System.Math.Max( lotOriginal.x, lotOriginal.y ) + .5f );

                    canFit = shotMin <= lotMin && shotMax <= lotMax;
                }
            }

            // The active lot is hidden entirely under this flag, before the ActiveHousehold branch
            // could tag it.
            if (DontShowActiveEver && mServer.ActiveLot == lot)
            {
                return maptagReturned;
            }

            // Both diving subtypes are excluded here, including the small diving lot with a port.
            if (DontShowDivingOrPortLots)
            {
                if( lot.CommercialLotSubType == CommercialLotSubType.kEP14_DivingLot
                        || lot.CommercialLotSubType == CommercialLotSubType.kEP14_SmallDivingWithPort )
                {
                    return maptagReturned;
                }
            }

            // Houseboat lots are filtered only when a placement size is known. Without one, every
            // houseboat lot passes this step.
            if (DontShowMismatchedHouseboatLots
                  && lot.IsHouseboatLot() )
            {
                if (HaveValidPlacementSize)
                {
                    // When the placed item is not a houseboat, every houseboat lot is hidden.
                    if (placingHouseboat == false)
                        return maptagReturned;

                    HouseboatSize lotSize = lot.GetHouseboatSize( );
                    // get the houseboat size that the selected house could be
                    HouseboatSize nativeHouseboatSize = HouseboatUtils.GetHouseboatSizeForLot( placementSize.x, placementSize.y );
                    // Otherwise the lot's size class must equal the class HouseboatUtils derives
                    // from the placement dimensions.
                    if (lotSize != nativeHouseboatSize)
                        return maptagReturned;
                }
            }

            // Uncharted islands are hidden unless this flag is set, the edit-in-game mode switch
            // is present, or the lot id appears in the discovered list.
            if (!ShowHiddenIslands)
            {
                if( !Sims3.SimIFace.Environment.HasEditInGameModeSwitch
                    && UnchartedIslandMarker.IsUnchartedIsland( lot ) )
                {
                    bool discovered = false;
                    if( UnchartedIslandMarker.DiscoveredLotAndTypePairs != null )
                    {
                        ulong lotId = lot.LotId;
                        // A linear scan of the discovered pairs; only the lot id is compared, so
                        // any discovery type counts.
                        foreach( Pair<ulong, UnchartedIslandMarker.DiscoveryType> marker in UnchartedIslandMarker.DiscoveredLotAndTypePairs )
                        {
                            if( marker.First == lotId )
                            {
                                discovered = true;
                                break;
                            }
                        }
                    }
                    if( !discovered )
                        return maptagReturned;
                }
            }

            // Checks every property of every household for each lot, so the cost grows with lots
            // times properties.
            if (DontShowOwnedEver)
            {
                foreach (PropertyData data in RealEstateManager.AllPropertiesFromAllHouseholds())
                {
                    if (data.LotId == lot.LotId)
                    {
                        return maptagReturned;
                    }
                }
            }

            // isLocked is set only for non-empty community lots, and not when editing in game from
            // WB mode. The result comes from whether build/buy is disabled on the lot.
            if (mShowLockedLots && !IsEmpty)
            {
                if (isCommunity && !World.IsEditInGameFromWBMode())
                {
                    isLocked = !lot.BuildBuyEnabledOnLot;
                }
            }

            // Funeral homes are hidden whenever lot locking is disabled in the edit town panel.
            if (!EditTownInfoPanel.LotLockingEnabled)
            {
                if (isCommunity)
                {
                    if( lot.CommercialLotSubType == CommercialLotSubType.kFuneralHome )
                        return maptagReturned;
                }
            }

            if (lot.IsHomeLotOfVacationingFamily)
            {
                return maptagReturned;
            }

            // Residential lots split into vacation homes, which use the ownable and owned tags,
            // and rentable lots, which use the empty-lot and empty-house tags.
            bool isVacationHomeLot = isResidential && lot.ResidentialLotSubType == ResidentialLotSubType.kVactionHome;
            // In the chain below the first matching branch wins, so order sets precedence: the
            // active household, then selected-lot tags, then general tags. For example, a selected
            // empty, unowned vacation lot with both ShowSelectedOwnableLot and ShowOwnableLot set
            // gets SelectedOwnableLot.
            bool isRentable = isResidential && !isVacationHomeLot;

            // now determine if we should show the maptag for this lot
            if (ShowActiveHousehold && mServer.ActiveLot == lot)
            {
                maptagReturned = MaptagTypes.ActiveHousehold;
            }
            else if (ShowSelectedDormitory && mServer.SelectedLot == lot && lot.IsCoedDormitoryLot)
            {
                maptagReturned = MaptagTypes.SelectedDormitory;
            }
            else if (ShowSelectedFraternity && mServer.SelectedLot == lot && lot.IsFraternityLot)
            {
                maptagReturned = MaptagTypes.SelectedFraternity;
            }
            else if (ShowSelectedSorority && mServer.SelectedLot == lot && lot.IsSororityLot)
            {
                maptagReturned = MaptagTypes.SelectedSorority;
            }
            else if (ShowSelectedHousehold && HasHousehold && 
                        mServer.SelectedHousehold == lot.Household && isResidential)
            {
                // The selected household is matched by reference to the lot's household, so a
                // selected household on a non-residential lot falls through.
                maptagReturned = MaptagTypes.SelectedHousehold;
            }
            else if (ShowSelectedOwnedLot && !HasHousehold && 
                      mServer.SelectedLot == lot && isVacationHomeLot && lot.IsOwned)
            {
                maptagReturned = MaptagTypes.SelectedOwnedLot;
            }
            else if (ShowSelectedOwnableLot && !HasHousehold && 
                      mServer.SelectedLot == lot &&  IsEmpty && isVacationHomeLot && 
                      !lot.IsOwned)
            {
                maptagReturned = MaptagTypes.SelectedOwnableLot;
            }
            else if (ShowSelectedOwnableHouse && !HasHousehold && 
                      mServer.SelectedLot == lot && !IsEmpty && isVacationHomeLot && 
                      !lot.IsOwned)
            {
                maptagReturned = MaptagTypes.SelectedOwnableHouse;
            }
            else if (ShowSelectedEmptyHouse && !HasHousehold && 
                      mServer.SelectedLot == lot && !IsEmpty && isRentable && 
                      !lot.IsApartmentLot)
            {
                maptagReturned = MaptagTypes.SelectedEmptyHouse;
            }
            else if (ShowSelectedEmptyLot && !HasHousehold && 
                      mServer.SelectedLot == lot && IsEmpty && isRentable && 
                      !lot.IsApartmentLot)
            {
                maptagReturned = MaptagTypes.SelectedEmptyLot;
            }
            else if (ShowSelectedBaseCamp && mServer.SelectedLot == lot && lot.IsCommunityLot
             && lot.CommercialLotSubType == CommercialLotSubType.kEP8_BaseCamp)
            {
                maptagReturned = MaptagTypes.SelectedBaseCamp;
            }
            else if (ShowSelectedBaseCampFuture && mServer.SelectedLot == lot && lot.IsCommunityLot
                && lot.CommercialLotSubType == CommercialLotSubType.kEP13_BaseCampFuture)
            {
                maptagReturned = MaptagTypes.ShowSelectedBaseCampFuture;
            }
            else if (ShowSelectedCommunity && mServer.SelectedLot == lot 
                  && lot.IsCommunityLot && !lot.IsBaseCampLotType && !lot.IsDormitoryLot)
            {
                maptagReturned = MaptagTypes.SelectedCommunity;
            }
            else if (ShowSelectedApartment && mServer.SelectedLot == lot && lot.IsApartmentLot)
            {
                maptagReturned = MaptagTypes.SelectedApartment;
            }
            else if (ShowDormitory && lot.IsCoedDormitoryLot)
            {
                maptagReturned = MaptagTypes.Dormitory;
            }
            else if (ShowFraternity && lot.IsFraternityLot)
            {
                maptagReturned = MaptagTypes.Fraternity;
            }
            else if (ShowSorority && lot.IsSororityLot)
            {
                maptagReturned = MaptagTypes.Sorority;
            }
            else if (ShowAvailableHouseholds && HasHousehold)
            {
                // Any occupied lot reaching this point is tagged, with no budget or fit test. The
                // move-in check at the end may still change it.
                maptagReturned = MaptagTypes.AvailableHouseholds;
            }
            else if (ShowOwnedLot && !HasHousehold && isVacationHomeLot && lot.IsOwned)
            {
                maptagReturned = MaptagTypes.OwnedLot;
            }
            else if (ShowOwnableHouse && !HasHousehold && !IsEmpty && isVacationHomeLot && 
                     !lot.IsOwned)
            {
                maptagReturned = MaptagTypes.OwnableHouse;
            }
            else if (ShowBaseCamp && isCommunity &&
                     lot.CommercialLotSubType == CommercialLotSubType.kEP8_BaseCamp)
            {
                maptagReturned = MaptagTypes.BaseCamp;
            }
            else if (ShowBaseCampFuture && isCommunity &&
                    lot.CommercialLotSubType == CommercialLotSubType.kEP13_BaseCampFuture)
            {
                maptagReturned = MaptagTypes.ShowBaseCampFuture;
            }
            else if (ShowEmptyCommunityLots && isCommunity && IsEmpty && canFit && 
                     !lot.IsBaseCampLotType && !lot.IsDormitoryLot)
            {
                // The fit test applies to community lots only in this branch and the next one.
                // Base camps and dormitories are left to their own flags.
                maptagReturned = MaptagTypes.EmptyCommunityLots;
            }
            else if (ShowCommunityLots && isCommunity && !IsEmpty && canFit && !lot.IsBaseCampLotType && 
                     !lot.IsDormitoryLot)
            {
                maptagReturned = MaptagTypes.CommunityLots;
            }
            else if (ShowApartment && lot.IsApartmentLot)
            {
                maptagReturned = MaptagTypes.Apartment;
            }
            else if (ShowDivingLots && isCommunity && lot.CommercialLotSubType == CommercialLotSubType.kEP14_DivingLot)
            {
                maptagReturned = MaptagTypes.DivingLots;
            }
            else if (!lot.IsDormitoryLot)
            {
                // Every non-dormitory lot that matched nothing above ends up here, even when its
                // flags are off. withinBudget starts true, so free real estate or funds of -1 skip
                // the cost test.
                bool withinBudget = true;
                if (BinModel.Singleton == null || !BinModel.Singleton.FreeRealEstate) 
                {
                    if (currentFunds != -1)
                    {
                        // In a university world outside edit town, the rental cost decides first.
                        // With Cost 10000 and a ratio of 0.1, funds of 1500 are enough. If the
                        // rent does not fit, the full-cost test below runs instead.
                        if ( GameUtils.IsUniversityWorld( ) && !GameStates.IsEditTownState
                             && lot.Cost * TravelUtil.GetUniversityLotRentalRatio( lot ) <= CurrentFunds )
                        {
                            withinBudget = true;
                        }
                        else 
                        {
                            // Affordable if the full cost fits, or, outside edit town, if the
                            // unfurnished cost fits. With Cost 50000, unfurnished 30000 and funds
                            // 40000, the lot passes in live mode but not in edit town.
                            withinBudget = lot.Cost <= currentFunds ||
                                  ( lot.GetUnfurnishedCost( ) <= currentFunds &&
                                    !GameStates.IsEditTownState );
                        }
                    }
                }

                // Available tags need both budget and fit. A lot failing either drops to the
                // Unavailable branches, which test neither.
                if (ShowOwnableLot && !HasHousehold && IsEmpty && isVacationHomeLot && withinBudget && canFit && 
                     !lot.IsOwned)
                {
                    maptagReturned = MaptagTypes.OwnableLot;
                }
                else if (ShowAvailableEmptyHouses && !HasHousehold && !IsEmpty && withinBudget && canFit && isRentable && 
                    !lot.IsApartmentLot)
                {
                    maptagReturned = MaptagTypes.AvailableEmptyHouses;
                }
                else if (ShowAvailableEmptyLots && !HasHousehold && IsEmpty && withinBudget && canFit && isRentable && 
                         !lot.IsApartmentLot)
                {
                    maptagReturned = MaptagTypes.AvailableEmptylots;
                }
                else if( ShowAvailableEmptyLots && !HasHousehold && withinBudget && canFit && isRentable && 
                         lot.IsApartmentLot )
                {
                    // Apartment lots under the available-empty-lots filter get the Apartment tag
                    // whether or not they are empty.
                    maptagReturned = MaptagTypes.Apartment;
                }
                else if (ShowUnoccupiedPort && lot.IsUnoccupiedPortLot( ))
                {
                    // Ports clear any lock set earlier unless the place-lots wizard flow is
                    // active.
                    if (!EditTownModel.PlaceLotsWizardFlow)
                        isLocked = false;
                    maptagReturned = MaptagTypes.UnoccupiedPort;
                }
                else if (ShowUnavailableOwnableLot && !HasHousehold && IsEmpty && isVacationHomeLot && 
                         !lot.IsOwned)
                {
                    maptagReturned = MaptagTypes.UnavailableOwnableLot;
                }
                else if (ShowUnavailableEmptyHouses && !HasHousehold && !IsEmpty && isRentable)
                {
                    maptagReturned = MaptagTypes.UnavailableEmptyHouses;
                }
                else if (ShowUnavailableEmptyLots && !HasHousehold && IsEmpty && isRentable)
                {
                    maptagReturned = MaptagTypes.UnavailableEmptyLots;
                }
            }

            // These static helpers go through Instance, not this object. A null bin selection
            // changes nothing here, because it counts as having humans and no horse.
            if (DoesCurrentBinSelectionHaveAnyHumanSims() == false
                || (DoesCurrentBinSelectionHaveHorse() && lot.HasVirtualResidentialSlots == true))
            {
                // Only the four rentable empty-lot and empty-house tags are cleared. Ownable,
                // owned and household tags are kept.
                if (maptagReturned == MaptagTypes.AvailableEmptyHouses
                    || maptagReturned == MaptagTypes.AvailableEmptylots
                    || maptagReturned == MaptagTypes.UnavailableEmptyHouses
                    || maptagReturned == MaptagTypes.UnavailableEmptyLots)
                {
                    //Horse can not be moved to vacation/empty lots...
                    maptagReturned = MaptagTypes.None;
                }
            }

            // This runs after the horse step and applies only to household tags. A lot where the
            // selection cannot merge becomes MissingMoveInFunds, which
            // GetLotValidityForCurrentFilter reports as Invalid.
            if (maptagReturned == MaptagTypes.AvailableHouseholds
                || maptagReturned == MaptagTypes.ActiveHousehold)
            {
                if (CanCurrentBinSelectionMoveInToLot(lot) == false)
                {
                    maptagReturned = MaptagTypes.MissingMoveInFunds;
                }
            }

            return maptagReturned;
        }   
    }
}
