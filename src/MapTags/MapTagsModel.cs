/*
 * Serves the map-tag UI. It answers which tags are shown right now, picks icon keys for venue and
 * rabbit-hole tags, classifies lots by subtype, and raises add, remove, update and refresh-all
 * events to whoever subscribes. One shared instance is made with CreateSingleton and torn down
 * with DestroySingleton. The constructor subscribes to event-tracker, Sim lot-change and
 * real-estate events, and Dispose undoes each of those subscriptions. Incoming game events become
 * refreshes on MapTagManager.ActiveMapTagManager, but only when that manager exists and already
 * holds a tag for the object involved.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Lot=Sims3.Gameplay.Core.Lot;

namespace Sims3.Gameplay.MapTags
{
    public class MapTagsModel : IMapTagsModel, IDisposable
    {
        /// <summary>
        /// Shared instance: null before CreateSingleton and again after DestroySingleton.
        /// </summary>
        private static MapTagsModel gSingleton;
        public static MapTagsModel Singleton
        {
            get
            {
                return gSingleton;
            }
        }

        public static MapTagsModel CreateSingleton()
        {
            // Overwrites gSingleton without disposing any earlier instance, so pair each call with
            // DestroySingleton to keep subscriptions from piling up.
            gSingleton = new MapTagsModel();

            return gSingleton;
        }

        public static void DestroySingleton()
        {
            // Precondition: CreateSingleton must have run, since a null gSingleton makes this
            // Dispose call throw a NullReferenceException.
            gSingleton.Dispose();
            
            gSingleton = null;
        }

        /// <summary>
        /// Keeps the listener handles returned by EventTracker.AddListener so Dispose can remove
        /// exactly the ones this instance added.
        /// </summary>
        List<EventListener> mEventListeners = new List<EventListener>();

        #region Constructor
        public MapTagsModel()
        {
            mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEventSimSelected, this.OnSelectedSimChanged));
            // Entering and leaving a rabbit hole share one handler, because both only need that
            // rabbit hole's tag redrawn.
            mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEnteredRabbithole, this.OnRabbitHoleChanged));
            mEventListeners.Add(EventTracker.AddListener(EventTypeId.kExitedRabbithole, this.OnRabbitHoleChanged));
            // Dispose removes a freshly built delegate for the same method and target; this works
            // because delegate equality compares target and method, not the delegate instance.
            Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnLotChangedEvent);

            // Buying, selling and venue-level changes all go to the same refresh logic.
            RealEstateModel.Instance.PropertyBought += OnPropertydataChanged;
            RealEstateModel.Instance.PropertySold += OnPropertydataChanged;
            RealEstateModel.Instance.PropertyChangedVenueLevel += OnPropertydataChanged;
        }

        public void Dispose()
        {
            foreach (EventListener listener in mEventListeners)
            {
                // Each stored listener is removed before the list is cleared, so a second Dispose
                // finds nothing left to remove from the tracker.
                EventTracker.RemoveListener(listener);
            }
            mEventListeners.Clear();
            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnLotChangedEvent);
            RealEstateModel.Instance.PropertyBought -= OnPropertydataChanged;
            RealEstateModel.Instance.PropertySold -= OnPropertydataChanged;
            RealEstateModel.Instance.PropertyChangedVenueLevel -= OnPropertydataChanged;
        }
        #endregion

        #region Handle Events
        private ListenerAction OnSelectedSimChanged(Event e)
        {
            // A new selected Sim can change every tag, so all listeners are told to redraw
            // everything; Keep leaves the listener registered.
            FireMapTagRefreshAll();

            return ListenerAction.Keep;
        }

        private ListenerAction OnRabbitHoleChanged(Event e)
        {
            if (MapTagManager.ActiveMapTagManager == null)
            {
                return ListenerAction.Keep;
            }

            // The casts use as, so an actor or target that is not a GameObject arrives at HasTag
            // as null.
            GameObject sim = e.Actor as GameObject;
            GameObject rabbitHole = e.TargetObject as GameObject;

            // The refresh happens only when both the Sim and the rabbit hole are tagged, so
            // activity by untagged Sims leaves the map alone.
            if (MapTagManager.ActiveMapTagManager.HasTag(sim) && MapTagManager.ActiveMapTagManager.HasTag(rabbitHole))
            {
                MapTagManager.ActiveMapTagManager.RefreshTag(rabbitHole);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// When properties data changes, refresh the corresponding tag on TV map.
        /// </summary>
        private void OnPropertydataChanged(IPropertyData data)
        {
            // Only worry about changes happening on current world.
            if (MapTagManager.ActiveMapTagManager == null || data.World != GameUtils.GetCurrentWorld())
            {
                return;
            }

            // An apartment with its own tag is refreshed by its ObjectId and the method stops
            // there; an untagged apartment falls through to the lot-based lookup below.
            if (data.PropertyType == RealEstatePropertyType.Apartment && MapTagManager.ActiveMapTagManager.HasTag(data.ObjectId))
            {
                MapTagManager.ActiveMapTagManager.RefreshTag(data.ObjectId);
                return;
            }

            Lot lot = LotManager.GetLot(data.LotId);
            if (lot != null)
            {
                // The lot's own tag wins. Buildable shells are checked only when the lot itself
                // has no tag, and then every tagged shell on the lot is refreshed.
                if (MapTagManager.ActiveMapTagManager.HasTag(lot.ObjectId))
                {
                    MapTagManager.ActiveMapTagManager.RefreshTag(lot.ObjectId);
                }
                else
                {
                    // Check buildable shell
                    foreach (BuildableShell shell in lot.BuildableShells)
                    {
                        if (MapTagManager.ActiveMapTagManager.HasTag(shell.ObjectId))
                        {
                            MapTagManager.ActiveMapTagManager.RefreshTag(shell.ObjectId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When Sim changes lot, refresh the corresponding tag on TV map.
        /// </summary>
        private void OnLotChangedEvent(Sim sim, Lot oldLot, Lot newLot)
        {
            if (MapTagManager.ActiveMapTagManager == null)
            {
                return;
            }

            // Only worry player's Sims.
            if (!MapTagManager.ActiveMapTagManager.HasTag(sim))
            {
                return;
            }

            // Both lots are refreshed, the one left and the one entered. Either lot can be null,
            // and a lot without a tag is skipped.
            if (oldLot != null)
            {
                MapTag mapTag = MapTagManager.ActiveMapTagManager.GetTag(oldLot);  
                if (mapTag != null)
                {
                    MapTagManager.ActiveMapTagManager.RefreshTag(mapTag);    
                }
            }

            if (newLot != null) 
            {
                MapTag mapTag = MapTagManager.ActiveMapTagManager.GetTag(newLot);              
                if (mapTag != null)
                {
                    MapTagManager.ActiveMapTagManager.RefreshTag(mapTag);
                }
            }
        }
        #endregion

        #region IMapTagsModel Members

		public List<IMapTag> GetCurrentMapTags()
		{
            // Sources are checked in a fixed priority: game entry, career-selection location view,
            // picker dialog, opportunity dialog, then the active manager. The first active one
            // wins. For example, with the picker dialog open while opportunity tags show, the
            // picker's list is returned.
            if (GameEntryMaptagManager.Instance.Active)
            {
                return GameEntryMaptagManager.Instance.GetCurrentMapTags();
            }
            else if (CareerSelectionModel.Singleton.SeeLocation)
			{
				return CareerSelectionModel.Singleton.GetCurrentMapTags();
			}
			else if (MapTagPickerDialog.Instance != null)
			{
				return MapTagPickerDialog.Instance.GetCurrentMapTags();
			}
			else if (OpportunityDialog.IsShowingMaptags())
			{
				return OpportunityDialog.GetCurrentMapTags();
			}

			MapTagManager manager = MapTagManager.ActiveMapTagManager;
			if (manager != null)
			{
				return MapTagManager.ActiveMapTagManager.GetCurrentMapTags();
			}

			// Callers get an empty list rather than null when no source is active.
			return new List<IMapTag>();
		}

        public ResourceKey GetVenueIconKey(IMapTag tag)
        {
            ShellMapTag shellMapTag = tag as ShellMapTag;
            MapTagType tagType = tag.TagType;
            // A shell tag with a live target resolves its lot through the target's current lot.
            // Every other tag resolves its lot through LotId.
            Lot lot = (shellMapTag != null && shellMapTag.Target != null) ? shellMapTag.Target.LotCurrent : LotManager.GetLot(tag.LotId);
            if (lot != null)
            {
                // For the dormitory and base camp, retrieve the lot icon from MetaAutonomyVenueType tuning.
                if ((tagType == MapTagType.Shell) || ((tagType == MapTagType.Commercial) && (IsBaseCamp(tag) || IsDormitory(tag) || IsBaseCampFuture(tag))))
                {
                    // Tomb lots in the three tomb worlds get fixed icons. A tomb lot in any other
                    // world falls through to the venue tuning lookup.
                    if (lot.CommercialLotSubType == CommercialLotSubType.kWorld_Tomb)
                    {
                        switch (GameUtils.GetCurrentWorld())
                        {
                            case WorldName.ChinaTomb:
                                return ResourceKey.CreatePNGKey("hud_icon_landmarktombchina_r2", 0u);
                            case WorldName.EgyptTomb:
                                return ResourceKey.CreatePNGKey("hud_icon_landmarktombegypt_r2", 0u);
                            case WorldName.FranceTomb:
                                return ResourceKey.CreatePNGKey("hud_icon_landmarktombfrance_r2", 0u);
                        }
                    }

                    MetaAutonomyTuning autonomyTuning = MetaAutonomyManager.GetTuning(lot.GetMetaAutonomyVenueType());
                    if (autonomyTuning != null)
                    {
                        return autonomyTuning.MaptagIconKey;
                    }
                    else
                    {
                        // Default icon not specified in Meta Autonomy Venue Type.
                        return ResourceKey.CreatePNGKey("hud_icon_communitylot_r2", 0u);
                    }
                }
            }
            
            // Reached when the lot cannot be resolved or the tag type is outside the cases above.
            return ResourceKey.kInvalidResourceKey;
        }

        public ResourceKey GetRabbitHoleIconKey(IMapTag tag)
        {
            // The same guid is tried first as a RabbitHole and then as a Shell. Both paths require
            // the tag type RabbitHole, so any other tag type yields the invalid key.
            RabbitHole rabbitHole = GameObject.GetObject<RabbitHole>(tag.ObjectGuid);
            if ((rabbitHole != null) && (tag.TagType == MapTagType.RabbitHole))
            {
                return rabbitHole.RabbitHoleMapTagIconKey;
            }

            Shell shell = GameObject.GetObject<Shell>(tag.ObjectGuid);
            if ((shell != null) && (tag.TagType == MapTagType.RabbitHole))
            {
                return shell.MapTagIconKey;
            }

            return ResourceKey.kInvalidResourceKey;
        }

        public ResourceKey[] GetAdditionalRabbitHoleIconKeys(IMapTag tag)
        {
            // Returns null, not an empty array, when the guid is not a rabbit hole or the tag is
            // not a RabbitHole tag, so callers must check for null.
            RabbitHole rabbitHole = GameObject.GetObject<RabbitHole>(tag.ObjectGuid);
            if ((rabbitHole != null) && (tag.TagType == MapTagType.RabbitHole))
            {
                return rabbitHole.AdditionalRabbitHoleMapTagIconKeys;
            }

            return null;
        }

        public bool IsBaseCamp(IMapTag tag)
        {
            // Like the other lot checks below, this returns false when LotId does not resolve to a
            // lot.
            Lot lot = LotManager.GetLot(tag.LotId);
            if ((lot != null) && lot.CommercialLotSubType == CommercialLotSubType.kEP05_Base)
            {
                return true;
            }

            return false;
        }

        public bool IsBaseCampFuture(IMapTag tag)
        {
            Lot lot = LotManager.GetLot(tag.LotId);
            if ((lot != null) && lot.CommercialLotSubType == CommercialLotSubType.kEP08_Base)
            {
                return true;
            }

            return false;
        }

        public bool IsDormitory(IMapTag tag)
        {
            Lot lot = LotManager.GetLot(tag.LotId);
            if (lot != null)
            {
                // Any of the three dormitory tiers counts as a dormitory.
                return (lot.CommercialLotSubType == CommercialLotSubType.kEP09_DormitoryHigh) ||
                    (lot.CommercialLotSubType == CommercialLotSubType.kEP09_DormitoryMedium) ||
                    (lot.CommercialLotSubType == CommercialLotSubType.kEP09_DormitoryLow);
            }

            return false;
        }

        public bool IsApartment(IMapTag tag)
        {
            Lot lot = LotManager.GetLot(tag.LotId);
            // Only the small-apartment residential subtype counts here.
            if (lot != null && lot.ResidentialLotSubType == ResidentialLotSubType.kSmall_Apartment)
            {
                return true;
            }

            return false;
        }

		public event MapTagChangedDelegate MapTagAdded;
		public void FireMapTagAdded(IMapTag tag)
		{
			// Raising an event with no subscribers would throw, hence the null check. The same
			// pattern is used for the other three events.
			if (MapTagAdded != null)
				MapTagAdded(tag);
		}

		public event MapTagChangedDelegate MapTagRemoved;
		public void FireMapTagRemoved(IMapTag tag)
		{
			if (MapTagRemoved != null)
				MapTagRemoved(tag);
		}

		public event MapTagChangedDelegate MapTagUpdate;
		public void FireMapTagUpdate(IMapTag tag)
		{
			if (MapTagUpdate != null)
				MapTagUpdate(tag);
		}

		public event EventHandler MapTagRefreshAll;
		public void FireMapTagRefreshAll()
		{
			// A fresh EventArgs is sent with this model as the sender, so handlers learn nothing
			// beyond "refresh everything".
			if (MapTagRefreshAll != null)
				MapTagRefreshAll(this, new EventArgs());
		}

        public bool IsFestivalLot(IMapTag tag)
        {
            // Only Shell tags qualify. Their lot must be a festival lot whose venue type is not
            // ConstructionFestival, so a construction festival returns false.
            if (tag.TagType == MapTagType.Shell)
            {
                Lot lot = LotManager.GetLot(tag.LotId);
                if (lot != null && (lot.CommercialLotSubType == CommercialLotSubType.kEP11_Festival &&
                    lot.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.ConstructionFestival))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion  
    }
}
