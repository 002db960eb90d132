/*
 * Tracks one running opportunity for a Sim: the actor, its source and target objects, the event
 * listeners that drive progress, timing values and map-tag and FX markers, with static rules kept
 * in a shared-data object looked up by guid. MapTagTarget turns the listener state, adventure
 * overrides and the setup object into a single Sim, rabbit hole proxy or lot to mark. When the
 * target object is disposed, a Sim target is suspended: its pending listeners leave the
 * EventTracker until a Sim with the same SimDescription is instantiated, and TryResumeOpportunity
 * then re-registers them. A target that is not a Sim sets mbTargetDeleted instead, which
 * IsTargetDeleted reports and OnTargetDeleted acts on. After loading, PersistPostLoad re-points
 * the shared data by the saved guid, and ReAddListeners registers every listener that is neither
 * completed nor suspended. IsAvailable checks pets, repeat timing, the parent chain, world and
 * requirement rules, following triggered opportunities recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Opportunities
{
    [Persistable]
    public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
    {
        /// <summary>
        /// Prefix that both LocalizeString overloads prepend, so a name "X" is looked up as this
        /// key followed by "X".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Opportunities/Opportunity:";

        #region Functions

        /// <summary>
        /// Leaves mSharedData null, so Guid reports Undefined until shared data is attached.
        /// </summary>
        protected Opportunity()
        {
        }

        /// <summary>
        /// Undefined rather than an exception when no shared data is attached.
        /// </summary>
        public OpportunityNames Guid
        {
            get
            {
                if (mSharedData != null)
                {
                    return mSharedData.mGuid;
                }
                return OpportunityNames.Undefined;
            }
        }

        public EventListener CompletionListener
        {
            get
            {
                return this.mCompletionListener;
            }
        }

        /// <summary>
        /// Unlike Guid, this reads mSharedData without a null check, so shared data must already be
        /// attached.
        /// </summary>
        public Opportunity.OpportunitySharedData.MapTagOppDisplayType MapTagDisplayType
        {
            get
            {
                return mSharedData.MapTagDisplayType;
            }
        }

        public Opportunity(OpportunitySharedData sharedData)
        {
            mSharedData = sharedData;
            // Cached so PersistPostLoad can find the static shared data again after a load.
            mSavedGuid = this.Guid;
        }

        public void AddListener(EventListener e)
        {
            // No duplicate check; adding the same listener twice lists it twice.
            mListenerList.Add(e);
        }

        public ArrayList GetEventListeners()
        {
            // Returns the live list, not a copy, so callers that change it change this
            // opportunity's objective listeners.
            return mListenerList;
        }

        public ArrayList GetEventAndCompletionListeners()
        {
            // A fresh list, so adding the completion listener does not touch mListenerList; a null
            // completion listener is added as a null entry.
            ArrayList list = new ArrayList(mListenerList);
            list.Add(mCompletionListener);
            return list;
        }

        public ArrayList GetAllSetupObjectListeners()
        {
            // Timeout, loss and target-deleted listeners are appended in that order and may be
            // null entries; the sim-died, sim-created and description-disposed listeners are not
            // included.
            ArrayList list = new ArrayList(mListenerList);
            list.Add(mCompletionListener);
            list.Add(mTimeoutListener);
            list.Add(mLossListener);
            list.Add(mTargetDeletedListener);
            return list;
        }

        #region SourceObject

        public GameObject SourceObject
        {
            get
            {
                // An explicitly set source always wins over CustomSource.
                if (mSource != null)
                {
                    return mSource;
                }

                // A MiniSimDescription source is resolved to the full SimDescription by id and
                // then to its created Sim; any other kind of CustomSource yields null.
                if (CustomSource is MiniSimDescription)
                {
                    SimDescription simDescription = SimDescription.Find((CustomSource as MiniSimDescription).SimDescriptionId);
                    if (simDescription != null)
                    {
                        return simDescription.CreatedSim;
                    }
                    return null;
                }
                return null;
            }
            set
            {
                // Only writes mSource; CustomSource is left as it is and still applies whenever
                // mSource is null.
                mSource = value;
            }
        }

        #endregion

        #region TargetObject

        public GameObject TargetObject
        {
            get
            {
                // Same resolution as SourceObject: mTarget first, then a MiniSimDescription in
                // CustomTarget resolved by id.
                if (mTarget != null)
                {
                    return mTarget;
                }

                if (CustomTarget is MiniSimDescription)
                {
                    SimDescription simDescription = SimDescription.Find((CustomTarget as MiniSimDescription).SimDescriptionId);
                    if (simDescription != null)
                    {
                        return simDescription.CreatedSim;
                    }
                    return null;
                }

                return null;
            }
            set
            {
                mTarget = value;
            }
        }


        public SimDescription TargetSimDescription
        {
            get
            {
                // While suspended TargetObject has been cleared, so this falls back to the cached
                // mSuspendedSim; when neither applies the result is null.
                Sim targetSim = TargetObject as Sim;
                if (targetSim != null)
                {
                    return targetSim.SimDescription;
                }
                else
                {
                    return mSuspendedSim;
                }
            }
        }



        #endregion TargetObject
        public GameObject MapTagTarget
        {
            get
            {
                // Starts true and turns false at the first objective listener that is not
                // completed, so it stays true only when every objective is done.
                bool isCompleteObjectiveListener = true;
                //Is Destination still realivant?
                foreach (EventListener listener in mListenerList)
                {
                    if (false == listener.IsCompleted)
                    {
                        isCompleteObjectiveListener = false;
                        break;
                    }
                }

                // With no listeners built yet but events declared in shared data, objectives are
                // treated as unfinished; for example, zero listeners and two shared events gives
                // false.
                if (mListenerList.Count == 0 && mSharedData.mEventList.Count > 0)
                {
                    isCompleteObjectiveListener = false;
                }


                //Check for an adventure target override
                if (false == isCompleteObjectiveListener && mSharedData.mAdventureMapTagTargetType != AdventureMapTagTargetType.Default)
                {
                    // Adventure overrides apply only while objectives remain; if the key lookup
                    // fails, the code breaks out and falls through to the normal target choice
                    // below.
                    switch (mSharedData.mAdventureMapTagTargetType)
                    {
                        case AdventureMapTagTargetType.AdventureKey:
                            ObjectGuid objId;
                            if (AdventureComponent.AdventureKeys.TryGetValue(mSharedData.mAdventureMapTagTarget, out objId))
                            {
                                GameObject obj = objId.ObjectFromId<GameObject>();
                                //The adventure keys stored in the dictionary are actually the parent of the object. This stops us having to "FindContainer" all the time.
                                if (obj != null)
                                {
                                    // A Shell is marked directly; any other keyed object is
                                    // replaced by the lot it currently sits on.
                                    if (obj is Shell)
                                    {
                                        return obj;
                                    }
                                    else
                                    {
                                        return obj.LotCurrent;
                                    }
                                }
                            }
                            break;
                        case AdventureMapTagTargetType.LotAddressKey:
                            // A null lot falls through to the default target choice instead of
                            // returning.
                            Lot lot = LotManager.FindLotWithAddressLocalizationKey(this.mSharedData.mAdventureMapTagTarget);
                            if (lot != null)
                            {
                                return lot;
                            }
                            break;
                    }
                }

                //First, figure out the best target.
                GameObject target = TargetObject;
                // When the setup object is a Sim, the tag points at it while objectives remain and
                // at the target once they are all complete.
                if (SetupObject is Sim)
                {
                    if (false == isCompleteObjectiveListener)
                    {
                        target = SetupObject;
                    }
                    else
                    {
                        target = TargetObject; //Redunbdency for clarity
                    }
                }
                else if (target == null && CompletionEvent != null && CompletionEvent.mEventId == EventTypeId.kWentToWork)
                {
                    // For work-based completions with no target, the career location's owner is
                    // marked; the actor must be set for this branch.
                    if (Actor.OccupationOrSchool != null && Actor.OccupationOrSchool.CareerLoc != null)
                    {
                        target = Actor.OccupationOrSchool.CareerLoc.Owner;
                    }
                }

                //Find the container if its a rabbit hole (as the proxy can be in other locations)
                if (target is Sim || target is RabbitHole || target is Lot)
                {
                    // Only Sims, rabbit holes and lots can be tagged; the real target itself is
                    // skipped when TargetInteractionIgnoreTarget is set, while a substituted setup
                    // object or career owner is still returned.
                    if (target != TargetObject || false == TargetInteractionIgnoreTarget)
                    {
                        RabbitHole theRabbitHole = target as RabbitHole;
                        if (theRabbitHole != null)
                        {
                            // The tag goes on the proxy, which can sit somewhere other than the
                            // rabbit hole itself.
                            target = theRabbitHole.RabbitHoleProxy;
                        }
                        return target;
                    }
                }

                // Any other object type, or an ignored target, gives no map tag.
                return null;
            }
        }

        public void AddAdventureFx(EventListener el, GameObject obj)
        {
            // At most one FX object per listener; objects hidden from map tags or unable to take
            // the component are skipped, and obj is dereferenced so it must be non-null.
            if (mAdventureFxDictionary.ContainsKey(el) == false && (obj.GetHiddenFlags() & HiddenFlags.Maptags) == 0 && AdventureFXComponent.CanObjectGetAdventureFXComponent(obj))
            {
                // The id is stored rather than the object, so removal later resolves it again and
                // tolerates a deleted object.
                mAdventureFxDictionary.Add(el, obj.ObjectId);
                obj.AddComponent<AdventureFXComponent>();
            }
        }
        private void RemoveAdventureFx(EventListener el)
        {
            ObjectGuid objID;
            if (mAdventureFxDictionary.TryGetValue(el, out objID))
            {
                // The entry is dropped even when the object no longer resolves, so the dictionary
                // does not keep stale ids.
                mAdventureFxDictionary.Remove(el);
                GameObject obj = objID.ObjectFromId<GameObject>();
                if (obj != null)
                {
                    obj.RemoveComponent<AdventureFXComponent>();
                }
            }
        }


        public void AddOpportunityFx(GameObject obj)
        {
            // Null objects, objects already recorded and objects hidden from map tags are ignored,
            // so repeated calls add the component only once.
            if (obj != null && mOpportunityFXList.Contains(obj.ObjectId) == false && (obj.GetHiddenFlags() & HiddenFlags.Maptags) == 0)
            {
                mOpportunityFXList.Add(obj.ObjectId);
                obj.AddComponent<AdventureFXComponent>(false);
            }
        }

        public void RemoveOpportunityFx(GameObject obj)
        {
            // Only objects recorded by AddOpportunityFx lose the component, so FX attached by
            // other paths on the same object are left alone.
            if (obj != null && mOpportunityFXList.Contains(obj.ObjectId))
            {
                mOpportunityFXList.Remove(obj.ObjectId);
                obj.RemoveComponent<AdventureFXComponent>();
            }
        }

        private void ClearAllOpportunityFx()
        {
            // Ids that no longer resolve to an object are simply forgotten when the list is
            // cleared.
            foreach (ObjectGuid objID in mOpportunityFXList)
            {
                GameObject obj = objID.ObjectFromId<GameObject>();
                if (obj != null)
                {
                    obj.RemoveComponent<AdventureFXComponent>();
                }
            }
            mOpportunityFXList.Clear();
        }


        #endregion Functions

        #region Protected Funcitons

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }
        /// <summary>
        /// Gendered overload, letting the localized text vary by the isFemale flag.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        #endregion Protected

        #region Callbacks

        public virtual void PersistPostLoad()
        {
            // Copy shared data to save bytes in exported lotbuilds
            Opportunity op = OpportunityManager.GetStaticOpportunity(mSavedGuid);
            // If no static opportunity exists for the saved guid, nothing below runs: shared data
            // stays as loaded and no inventory callbacks are hooked.
            if (op != null)
            {
                mSharedData = op.mSharedData;
                // The inventory callback is subscribed here; for a camera destination, each camera
                // found in the inventory is hooked as well, so items put into cameras also reach
                // InventoryEventCallback.
                if (mDestinationInventory != null)
                {
                    mDestinationInventory.EventCallback += new InventoryEventCallback(InventoryEventCallback);
                    if (DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory)
                    {
                        List<ICamera> objList = DestinationInventory.FindAll<ICamera>(false, new ItemTestFunction(Inventory.ObjectHasInventory));
                        foreach (ICamera cam in objList)
                        {
                            cam.Inventory.EventCallback += new InventoryEventCallback(InventoryEventCallback);
                        }
                    }
                }

                //Support the note that TargetInteractionNumberItemsRequiredMin is required when using SaveAs
                if (mSharedData.mRequiredItems != null)
                {
                    // These RequiredItem objects belong to the shared data, so the fill-in is seen
                    // by every instance using it; for example, a minimum of 3 with a required
                    // count of 0 becomes a required count of 3.
                    foreach (OpportunitySharedData.RequiredItem requiredItem in mSharedData.mRequiredItems)
                    {
                        if (requiredItem.mTargetInteractionNumberItemsRequiredMin > 0 && requiredItem.mTargetInteractionNumberItemsRequired == 0)
                        {
                            requiredItem.mTargetInteractionNumberItemsRequired = requiredItem.mTargetInteractionNumberItemsRequiredMin;
                        }
                    }
                }

                //These flags was being lost across saves.
                if (TargetType == OpportunityTargetTypes.Undefined && mSharedData.mTargetType != OpportunityTargetTypes.Undefined)
                {
                    // Copies from shared data only when the instance value is unset, so a value
                    // already saved on the instance is never overwritten.
                    TargetType = mSharedData.mTargetType;
                }
                // Same rule for TargetData: only a null instance value is filled in.
                if (TargetData == null && mSharedData.mTargetData != null)
                {
                    TargetData = mSharedData.mTargetData;
                }
            }
        }

        public virtual void ReAddListeners()
        {
            // Suspended objective listeners are skipped because TryResumeOpportunity re-registers
            // them once the target Sim is back.
            foreach (EventListener listener in mListenerList)
            {
                if (!listener.IsCompleted && !mSuspendedListeners.Contains(listener))
                {
                    EventTracker.AddListener(listener);
                }
            }
            if (mTimeoutListener != null && !mTimeoutListener.IsCompleted)
            {
                EventTracker.AddListener(mTimeoutListener);
            }
            if (mLossListener != null && !mLossListener.IsCompleted)
            {
                EventTracker.AddListener(mLossListener);
            }
            // The completion listener can also be suspended, so it gets the same exclusion as the
            // objective listeners.
            if (mCompletionListener != null && !mCompletionListener.IsCompleted && !mSuspendedListeners.Contains(mCompletionListener))
            {
                EventTracker.AddListener(mCompletionListener);
            }
            if (mTargetDeletedListener != null && !mTargetDeletedListener.IsCompleted)
            {
                EventTracker.AddListener(mTargetDeletedListener);
            }
            // Present only while the opportunity is suspended, so a reload keeps waiting for the
            // target Sim to be instantiated.
            if (mSimCreatedListener != null && !mSimCreatedListener.IsCompleted)
            {
                EventTracker.AddListener(mSimCreatedListener);
            }
            if (mSimDiedListener != null && !mSimDiedListener.IsCompleted)
            {
                EventTracker.AddListener(mSimDiedListener);
            }
            if (mSimDescriptionDisposedListener != null && !mSimDescriptionDisposedListener.IsCompleted)
            {
                EventTracker.AddListener(mSimDescriptionDisposedListener);
            }
        }
        #endregion

        #region Protected Functions

        // Add the completion listener if it has not already been created.
        public void AddCompletionListener(EventListener e)
        {
            if (null == mCompletionListener)
            {
                // Stored only; registration with the EventTracker happens when ReAddListeners
                // runs.
                mCompletionListener = e;
            }
        }

        // Add the timeout listener if it has not already been created.
        public void AddTimeoutListener(EventListener e)
        {
            if (null == mTimeoutListener)
            {
                mTimeoutListener = e;
            }
        }

        // Add the loss listener if it has not already been created.
        public void AddLossListener(EventListener e)
        {
            if (null == mLossListener)
            {
                mLossListener = e;
            }
        }

        // Add the target deleted listener if it has not already been created.
        // we want to be notified if the target is deleted so that we can deactivate
        // the opportunity
        public void AddTargetDeletedListener()
        {
            // Without a target nothing is registered; unlike the other Add methods, this replaces
            // any existing target-deleted listener rather than keeping the first.
            if (TargetObject != null)
            {
                // Filtered to disposal of this specific target object.
                mTargetDeletedListener = EventTracker.AddListener(EventTypeId.kEventObjectDisposed,
                    TargetDeletedDelegate, null, TargetObject);
                if (TargetObject is Sim)
                {
                    // The death and description-disposed listeners are unfiltered and are created
                    // only once, so SimDiedDelegate must check which Sim the event is about.
                    if (null == mSimDiedListener)
                    {
                        mSimDiedListener = EventTracker.AddListener(EventTypeId.kSimDied,
                        SimDiedDelegate);
                    }
                    if (null == mSimDescriptionDisposedListener)
                    {
                        mSimDescriptionDisposedListener = EventTracker.AddListener(EventTypeId.kSimDescriptionDisposed, SimDiedDelegate);
                    }
                }
            }
        }

        public ListenerAction ObjectDeletedDelegate(Event e)
        {
            // The penalty is capped at the household's funds; for example, a loss value of 500
            // against 300 in funds deducts 300, so funds never go below zero.
            if (mSharedData.mLossData > 0 && Actor.Household != null)
            {
                Actor.ModifyFunds(-Math.Min((int)mSharedData.mLossData, Actor.FamilyFunds));
            }
            // Remove makes this a one-shot listener.
            return ListenerAction.Remove;
        }

        // callback if any of the TargetObject are deleted
        public ListenerAction TargetDeletedDelegate(Event e)
        {
            // A Sim target is suspended rather than lost; only a target that is not a Sim can set
            // the deleted flag here.
            if (!TrySuspendOpportunity())
            {
                // set this flag and let update clean up
                bool bAllDone = true;
                foreach (EventListener el in mListenerList)
                {
                    if (!el.IsCompleted)
                    {
                        bAllDone = false;
                        break;
                    }
                }

                // Deletion matters only while some objective is unfinished, or while the pending
                // completion listener aims at the disposed object; otherwise the opportunity is
                // left alone.
                if (!bAllDone || (mCompletionListener != null && !mCompletionListener.IsCompleted && mCompletionListener.TargetObject == e.TargetObject))
                {
                    mbTargetDeleted = true;
                }
            }

            // The Remove return unregisters this listener, so the reference is dropped;
            // TryResumeOpportunity creates a new one through AddTargetDeletedListener.
            mTargetDeletedListener = null;

            return ListenerAction.Remove;
        }

        public ListenerAction SimDiedDelegate(Event e)
        {
            SimDescriptionEvent evt = e as SimDescriptionEvent;
            // Matches either the cached suspended Sim or the current target Sim's description;
            // events about any other Sim are ignored.
            if (evt != null && (evt.SimDescription == mSuspendedSim || (TargetObject != null && (TargetObject as Sim).SimDescription == evt.SimDescription)))
            {
                mbTargetDeleted = true;
                return ListenerAction.Remove;
            }

            // Keep, because the listener hears every death and disposal in the game, not just this
            // target's.
            return ListenerAction.Keep;
        }

        public bool IsTargetDeleted()
        {
            Sim sim = TargetObject as Sim;
            // A target Sim with any death style counts as deleted even if no event set the flag.
            if (sim != null && sim.SimDescription.DeathStyle != SimDescription.DeathType.None)
            {
                return true;
            }
            // Death of a suspended Sim counts too, because its Sim object has no TargetObject to
            // check.
            if (mSuspendedSim != null && mSuspendedSim.DeathStyle != SimDescription.DeathType.None)
            {
                return true;
            }
            return mbTargetDeleted;
        }

        public void OnTargetDeleted()
        {
            // Does nothing without an actor; otherwise it notifies the player, drops protection,
            // cleans up and asks the actor to schedule the next opportunity.
            if (Actor != null)
            {
                Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Opportunities:CannotCompleteOpportunity", new object[]
                    {
                        Actor,
                        Name
                    }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                // Runs before Cleanup, reading the source and target as they stand at that point.
                RemoveProtection();
                Cleanup(false);
                Actor.ScheduleOpportunityCall();
            }
        }

        private bool TrySuspendOpportunity()
        {
            // Only a Sim target can be suspended; any other target returns false with no state
            // changed.
            Sim sim = TargetObject as Sim;
            // for now, only sims can be suspended since they are the only guys we
            // can keep around without there being issues
            if (sim != null)
            {
                mSuspendedSim = sim.SimDescription;
                // Only unfinished listeners aimed at this Sim are pulled out of the tracker;
                // listeners on other objects keep running.
                foreach (EventListener l in mListenerList)
                {
                    if (!l.IsCompleted && l.TargetObject == sim)
                    {
                        mSuspendedListeners.Add(l);
                        EventTracker.RemoveListener(l);
                    }
                }
                if (mCompletionListener != null && !mCompletionListener.IsCompleted && mCompletionListener.TargetObject == sim)
                {
                    mSuspendedListeners.Add(mCompletionListener);
                    EventTracker.RemoveListener(mCompletionListener);
                }
                // Waits for any Sim to be instantiated; SimCreated filters by SimDescription.
                mSimCreatedListener = EventTracker.AddListener(EventTypeId.kSimInstantiated, SimCreated);
                // Clears mTarget so TargetSimDescription falls back to mSuspendedSim while the Sim
                // is gone.
                TargetObject = null;
                if (Actor == Sim.ActiveActor)
                {
                    // The tracker UI is refreshed only when the actor is the active Sim.
                    OpportunityTrackerModel.FireOpportunitiesChanged();
                }
                return true;
            }
            return false;
        }

        public bool TryResumeOpportunity(Sim sim)
        {
            // Matching is by SimDescription, so a new Sim instance of the same person resumes the
            // opportunity.
            if (sim != null && sim.SimDescription == mSuspendedSim)
            {
                TargetObject = sim;
                foreach (EventListener l in mSuspendedListeners)
                {
                    // Each suspended listener is pointed at the new Sim instance before it is
                    // registered again.
                    l.SetTargetObject(sim);
                    EventTracker.AddListener(l);
                }
                // Watches the new instance for disposal; the death listeners are reused because
                // they are created only when null.
                AddTargetDeletedListener();
                mSuspendedListeners.Clear();
                mSuspendedSim = null;
                // When reached through SimCreated, the Remove return unregisters the creation
                // listener, so only the reference is dropped here.
                mSimCreatedListener = null;
                if (Actor == Sim.ActiveActor)
                {
                    OpportunityTrackerModel.FireOpportunitiesChanged();
                }
                return true;
            }
            return false;
        }

        public ListenerAction SimCreated(Event e)
        {
            // A null or non-Sim target fails the match, so the listener is kept.
            if (TryResumeOpportunity(e.TargetObject as Sim))
            {
                return ListenerAction.Remove;
            }
            return ListenerAction.Keep;
        }

        #endregion

        /// <summary>
        /// Objective listeners in an untyped list; every entry is read as an EventListener.
        /// </summary>
        protected ArrayList mListenerList = new ArrayList();
        /// <summary>
        /// Listeners removed from the tracker while the target Sim is absent, waiting for
        /// TryResumeOpportunity.
        /// </summary>
        private List<EventListener> mSuspendedListeners = new List<EventListener>();

        public void DetachObject(GameObject obj)
        {
            // Only the setup or target object is acted on; other objects return immediately.
            if (obj != SetupObject && obj != TargetObject)
            {
                return;
            }

            // A completed loss listener is kept; timeout and target-deleted listeners are removed
            // regardless of completion; objective and completion listeners are never touched here.
            if (mLossListener != null && mLossListener.TargetObject == obj && !mLossListener.IsCompleted)
            {
                EventTracker.RemoveListener(mLossListener);
                mLossListener = null;
            }
            if (mTimeoutListener != null && mTimeoutListener.TargetObject == obj)
            {
                EventTracker.RemoveListener(mTimeoutListener);
                mTimeoutListener = null;
            }
            if (mTargetDeletedListener != null && mTargetDeletedListener.TargetObject == obj)
            {
                EventTracker.RemoveListener(mTargetDeletedListener);
                mTargetDeletedListener = null;
            }
        }

        public void SetTime(Sims3.Gameplay.Utilities.DateAndTime time, bool bTimeout)
        {
            // True selects the timeout time, false the loss time.
            if (bTimeout)
            {
                SetTimeoutTime(time);
            }
            else
            {
                SetLossTime(time);
            }
        }

        /// <summary>
        /// These setters only store times; nothing in them schedules or checks the stored value.
        /// </summary>
        public void SetStartTime(DateAndTime time)
        {
            mStartTime = time;
        }

        public void SetTimeoutTime(DateAndTime time)
        {
            mTimeoutTime = time;
        }

        public void SetLossTime(DateAndTime time)
        {
            mLossTime = time;
        }

        public void SetLocalizationIndex()
        {
            // Picks a random index into the shared name list, passing Count - 1 as the bound; with
            // three names the bound is 2.
            SetLocalizationIndex(RandomUtil.GetInt(mSharedData.mName.Count - 1));
        }

        public void SetLocalizationIndex(int idx)
        {
            mLocalizationIndex = idx;
        }

        public int GetLocalizationIndex()
        {
            return mLocalizationIndex;
        }

        // Checks if the SimDescription matches all requirementInfo data
        private bool CheckAllRequirements(Sim s, Opportunity op, OpportunityNames lastOpName)
        {
            // Reads the shared data of the opportunity passed in, which may differ from this one
            // when following a trigger chain.
            Opportunity.OpportunitySharedData sharedData = op.SharedData;

            // Make sure this opportunity is valid for the current world
            WorldName reqWorldName = sharedData.mTargetWorldRequired;
            WorldName currentWorldName = GameUtils.GetCurrentWorld();

            // Bots can't do certain opportunities.
            if (s != null && s.SimDescription != null && s.SimDescription.IsEP11Bot)
            {
                if (s.SimDescription.TraitChipManager != null)
                {
                    if (!(s.SimDescription.TraitChipManager.HasElement((ulong)ActorSystems.TraitChipUids.EP11BotBuiltIn)))
                    {
                        return false;
                    }
                }
            }
            if (reqWorldName == WorldName.UseHomeWorld)
            {
                // Dereferences s, so a Sim is required whenever the world is set to the home
                // world.
                reqWorldName = s.SimDescription.HomeWorld;
            }

            // The requirement list is evaluated only when the required world matches the current
            // one or is Undefined.
            if ((reqWorldName == currentWorldName) || (reqWorldName == WorldName.Undefined))
            {
                // Iterate through requirements
                foreach (OpportunitySharedData.RequirementInfo req in sharedData.mRequirementList)
                {
                    // A requirement that the calling opportunity be complete is skipped; for
                    // example, if A names B as its trigger, checking A recurses into B with A as
                    // lastOpName, so B's "A completed" requirement does not block A.
                    if (req.mType == RequirementType.OpportunityComplete)
                    {
                        OpportunityNames completedGuid = (OpportunityNames)req.mGuid;
                        if (lastOpName == completedGuid)
                        {
                            continue;
                        }
                    }
                    // Any single failing requirement makes the whole check false.
                    if (CheckRequirement(req, s, sharedData) == false)
                    {
                        return false;
                    }
                }
            }
            // Added to add the ablitity for an opportunity to be triggered (and completed)
            // by another opportunity.
            OpportunityNames triggerOpportunityGuid = sharedData.mCompletionTriggerOpportunity;
            if (triggerOpportunityGuid != OpportunityNames.Undefined)
            {
                Opportunity theOpportunity = OpportunityManager.GetStaticOpportunity(triggerOpportunityGuid);
                if (theOpportunity != null)
                {
                    // The triggering opportunity must itself pass every requirement, checked with
                    // this opportunity's guid as the one to skip.
                    if (CheckAllRequirements(s, theOpportunity, sharedData.mGuid) == false)
                    {
                        return false;
                    }
                }
            }
            // All requirements must be satisfied.
            return true;
        }

        public bool CheckHasTargetLocation()
        {
            OpportunitySharedData.RequirementInfo lotTargetRequirement = GetLotTargetRequirement();
            if (lotTargetRequirement == null)
            {
                // No requirements at all means there is no location to verify.
                return true;
            }

            // Checked with a null Sim, so the requirement is judged without any actor.
            return CheckRequirement(lotTargetRequirement, null, mSharedData);
        }

        public OpportunitySharedData.RequirementInfo GetRequirementOfType(RequirementType type)
        {
            if (mSharedData.mRequirementList != null)
            {
                // Returns the first match in list order, or null when nothing matches or the list
                // is absent.
                foreach (OpportunitySharedData.RequirementInfo info in mSharedData.mRequirementList)
                {
                    if (info.mType == type)
                    {
                        return info;
                    }
                }
            }

            return null;
        }

        public virtual OpportunitySharedData.RequirementInfo GetLotTargetRequirement()
        {
            if (mSharedData.mRequirementList == null || mSharedData.mRequirementList.Count == 0)
            {
                return null;
            }

            // Always the first requirement, whatever its type; an entry that is not a
            // RequirementInfo yields null.
            OpportunitySharedData.RequirementInfo requirement = mSharedData.mRequirementList[0] as OpportunitySharedData.RequirementInfo;

            return requirement;
        }

        public virtual bool IsAvailable(Sim s)
        {

            // Order matters: cheap rejections (null, pet, repeat timing) come before the
            // requirement checks, which can recurse.
            if (s == null)
            {
                return false;
            }

            if (s.IsPet)
            {
                return false;
            }

            // Check to see how long it has been since this one was completed - or that it 
            // has even been completed before. If still inside of the repeat time - return false.
            if (!s.OpportunityManager.CheckRepeatOpportunity(RepeatLevel, Guid))
            {
                return false;
            }

            // Check to see if last opportunity (of mOpligation category) was a child of this one.
            OpportunityNames lastOpp = s.OpportunityManager.GetLastOpportunity(this.OpportunityCategory);
            // If the last opportunity in this category is this one or one of its descendants, it
            // stays available only while history still lists it as current.
            if (IsChildOfOrEqualTo(lastOpp))
            {
                if (false == s.SimDescription.OpportunityHistory.HasCurrentOpportunity(this.OpportunityCategory, this.Guid))
                {
                    return false;
                }
            }

            // General Requirements
            if (!CheckAllRequirements(s, this, OpportunityNames.Undefined))
            {
                return false;
            }

            // Requirements specific to this opportunity instance
            if (null != mSharedData.mRequirementDelegate)
            {
                // A per-opportunity delegate can veto availability after every other check passes.
                if (false == mSharedData.mRequirementDelegate(s, this))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsChildOfOrEqualTo(OpportunityNames lastOp)
        {
            // Undefined never counts as a match.
            if (lastOp != OpportunityNames.Undefined)
            {
                if (lastOp == this.Guid)
                {
                    return true;
                }
                Opportunity theOpp = OpportunityManager.GetStaticOpportunity(lastOp);

                if (theOpp != null)
                {

                    OpportunityNames parent = theOpp.SharedData.mParentOpportunity;
                    // Walks up the parent chain from lastOp; for example, with C whose parent is B
                    // whose parent is A, checking A from C compares against B, then A, and returns
                    // true.
                    do
                    {
                        if (this.Guid == parent)
                        {
                            return true;
                        }
                        theOpp = OpportunityManager.GetStaticOpportunity(parent);
                        // An unknown parent ends the walk, so a broken chain counts as no match.
                        if (theOpp == null)
                        {
                            parent = OpportunityNames.Undefined;
                        }
                        else
                        {
                            parent = theOpp.SharedData.mParentOpportunity;
                        }

                    } while (parent != OpportunityNames.Undefined);
                }
            }
            return false;
        }

        public void RemoveProtection()
        {
            // Skipped during shutdown.
            if (GameStates.IsGameShuttingDown)
            {
                return;
            }

            // Only Sim sources and targets carry this protection flag; other objects are ignored.
            if (SourceObject is Sim)
            {
                (SourceObject as Sim).SimDescription.GetMiniSimForProtection().RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
            }
            if (TargetObject is Sim)
            {
                (TargetObject as Sim).SimDescription.GetMiniSimForProtection().RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
            }
        }

        #region Shared Data

        /// <summary>
        /// Not saved, so it is false again after a load.
        /// </summary>
        [Persistable(false)]
        bool mShouldShowMaptagDisabledOnLastUpdate = false;

        #endregion

        #region Initialization

        /// <summary>
        /// After PersistPostLoad this is the static opportunity's shared data object, so changes to
        /// it are seen by every instance sharing it.
        /// </summary>
        protected Opportunity.OpportunitySharedData mSharedData;

        #endregion

        #region EventData

        /// <summary>
        /// Values saved under either field name are loaded into TargetObject; null values are
        /// ignored.
        /// </summary>
        [LoadField("Target")]
        [LoadField("Target_DO_NOT_USE_ME_USE_OR_THE_WORLD_WILL_END_TARGETOBJECT_INSTEAD")]
        private void LoadFieldOldTarget(GameObject value)
        {
            if (value != null)
            {
                // A loaded target with an unknown world is taken to be in the home world.
                if (WorldStartedIn == WorldName.Undefined)
                {
                    WorldStartedIn = WorldName.UseHomeWorld;
                }

                TargetObject = value;
            }
        }
        /// <summary>
        /// Undefined until LoadFieldOldTarget or other code sets it.
        /// </summary>
        public WorldName WorldStartedIn = WorldName.Undefined;

        public string SavedTargetName;

        public SourceOrTargetInfo OriginalTarget = new SourceOrTargetInfo();
        public SourceOrTargetInfo OriginalSource = new SourceOrTargetInfo();

        #region Simulation State Callbacks

        /// <summary>
        /// Not saved, so it starts as true after every load.
        /// </summary>
        [Persistable(false)]
        bool mInventoryChanged = true;

        #endregion

        public List<OpportunityNames> ParentOpportunities = new List<OpportunityNames>();

        /// <summary>
        /// All seven days are valid by default.
        /// </summary>
        public DaysOfTheWeek ValidDays = DaysOfTheWeek.Sunday | DaysOfTheWeek.Monday | DaysOfTheWeek.Tuesday |
                                             DaysOfTheWeek.Wednesday | DaysOfTheWeek.Thursday | DaysOfTheWeek.Friday | DaysOfTheWeek.Saturday;

        /// <summary>
        /// Saved key used by PersistPostLoad to find the static shared data.
        /// </summary>
        protected OpportunityNames mSavedGuid;

        public Sim Actor; // The person taking the opportunity.

        private GameObject mSource; // The person or object that gave the player the opportunity.
        public OpportunityTargetTypes SourceType = OpportunityTargetTypes.Undefined;
        public string SourceData = null;

        private GameObject mTarget; // The person or object that the opportunity is concerning.
        public OpportunityTargetTypes TargetType = OpportunityTargetTypes.Undefined;
        public string TargetData = null;

        /// <summary>
        /// When this is a Sim, MapTagTarget marks it while objectives remain; DetachObject also
        /// acts on it.
        /// </summary>
        public GameObject SetupObject;
        public List<MapTags.PrivateEyeCaseMaptag> MapTagTargetsList = new List<MapTags.PrivateEyeCaseMaptag>();

        /// <summary>
        /// Used by SourceObject only when mSource is null and this holds a MiniSimDescription.
        /// </summary>
        public object CustomSource;
        public object CustomTarget;

        /// <summary>
        /// Its EventCallback is re-subscribed in PersistPostLoad.
        /// </summary>
        private Inventory mDestinationInventory;

        #endregion
        #region Timing

        public DateAndTime
        OpportunityDateAndTime;

        /// <summary>
        /// Removed by DetachObject when it targets the detached object.
        /// </summary>
        protected EventListener
            mTimeoutListener;

        protected EventListener
            mLossListener;

        /// <summary>
        /// Set once through AddCompletionListener; it can be suspended along with a target Sim.
        /// </summary>
        protected EventListener
            mCompletionListener;

        /// <summary>
        /// Cleared when it fires, because TargetDeletedDelegate returns Remove.
        /// </summary>
        protected EventListener
            mTargetDeletedListener;

        /// <summary>
        /// Unfiltered listener; SimDiedDelegate decides whether the event concerns this target.
        /// </summary>
        protected EventListener mSimDiedListener;

        protected EventListener mSimDescriptionDisposedListener;

        protected DateAndTime
            mStartTime,
            mTimeoutTime,
            mLossTime;

        /// <summary>
        /// Index into the shared name list chosen by SetLocalizationIndex.
        /// </summary>
        protected int mLocalizationIndex;

        #endregion Timing

        private bool mbUpdateTrackerCalled;
        /// <summary>
        /// One FX object id per listener, recorded by AddAdventureFx and cleared by
        /// RemoveAdventureFx.
        /// </summary>
        PairedListDictionary<EventListener, ObjectGuid> mAdventureFxDictionary = new PairedListDictionary<EventListener, ObjectGuid>();
        /// <summary>
        /// Object ids that received FX through AddOpportunityFx, so ClearAllOpportunityFx can strip
        /// exactly those.
        /// </summary>
        List<ObjectGuid> mOpportunityFXList = new List<ObjectGuid>();
        List<IGameObject> mBadDustables = new List<IGameObject>();

        /// <summary>
        /// Cached off SimDescription of our target if our target has been removed from the LTE layer.
        /// </summary>
        private SimDescription mSuspendedSim;

        /// <summary>
        /// Set by TargetDeletedDelegate and SimDiedDelegate, and read by IsTargetDeleted.
        /// </summary>
        protected bool mbTargetDeleted;

        /// <summary>
        /// Cached off listener in case our target has been removed from the LTE layer.
        /// </summary>
        private EventListener mSimCreatedListener;
    }
}
