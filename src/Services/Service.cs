/*
 * Runs one kind of NPC service: it keeps a pool of service Sim descriptions, records per-lot
 * requests for workers, and turns a lot that needs work into an instantiated Sim with a
 * ServiceSituation. Each Simulate tick prunes unfit pool members, adds at most one new NPC, makes
 * sure pool members have a work uniform, and then tries to make an assignment. An assignment goes
 * from FindAssignment to FindAssignmentOnLot, which picks or creates a Sim, spawns it and builds
 * the situation. AddAssignment then records the Sim in several dictionaries and hooks the
 * situation's exit, and OnAssignmentFinished removes those records and queues the Sim to destroy
 * itself. Subclasses supply the tuning, the service type, the per-lot need test, the situation,
 * and trait and property setup.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Elevator;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// Marked persistable. PostLoadFixup is the hook that tidies the per-lot Sim lists after
    /// loading.
    /// </summary>
    [Persistable]
    public abstract class Service : IService, IAlarmOwner
    {
        /// <summary>
        /// Log channel name that goes with the ServicesLogType flags below.
        /// </summary>
        internal const string kServicesLog = "ServicesLog";
        /// <summary>
        /// One request record per lot, stored in mLotsRequested. Because it is a struct, a value
        /// read with TryGetValue is a copy, so MakeServiceRequest has to write a changed copy back
        /// into the dictionary.
        /// </summary>
        protected struct ServiceRequest
        {
            public ServiceRequest(bool requested, ObjectGuid requestingSim, bool bImmediate, int numSimsToRequest)
            {
                mbRequested   = requested;
                mRequestingSim = requestingSim;
                mbImmediate   = bImmediate;
                mNumSims       = numSimsToRequest;
            }
            /// <summary>
            /// False means the request was withdrawn while the entry stays in the dictionary.
            /// IsServiceRequested returns this value rather than checking whether the key exists.
            /// </summary>
            public bool      mbRequested;
            /// <summary>
            /// Passed on to CreateSituation as the requesting Sim when the lot is served.
            /// </summary>
            public ObjectGuid mRequestingSim;
            /// <summary>
            /// Copied into the new situation's Immediate property by FindAssignmentOnLot.
            /// </summary>
            public bool      mbImmediate;
            /// <summary>
            /// Workers wanted on the lot. FindAssignmentOnLot treats the request as filled once
            /// this is no more than the Sims already on the job plus the one being assigned.
            /// </summary>
            public int         mNumSims;
        }

        /// <summary>
        /// Each value is a distinct power of two, so values can be combined. For example,
        /// AddAssignment | EndService is 4 | 8 = 12.
        /// </summary>
        internal enum ServicesLogType : short
        {
            None = 0,
            CreateServiceSituation = 1 << 0,
            ClearServiceForLot = 1 << 1,
            AddAssignment = 1 << 2,
            EndService = 1 << 3,
            Destroy = 1 << 4,
            MakeServiceRequest = 1 << 5,
        }

        /// <summary>
        /// Settings for each service, returned by the subclass's Tuning property. Cost,
        /// IsEmergencyService, IsRecurrent, GetMaxNumNPCsInPool and AlwaysTryToSendSameSim all read
        /// from it.
        /// </summary>
        public class ServiceTuning
        {
            //
            // Fields
            //
            [TunableComment("If true this service charges kCost only if falsely called, otherwise free.")]
            public bool kIsEmergencyService;
            /// <summary>
            /// In FindAssignmentOnLot, a non-recurrent service withdraws the lot's request once it
            /// is filled, while a recurrent one leaves it in place.
            /// </summary>
            [TunableComment("Whether the service is recurrent (true) or one-off (false).  Recurrent services are the only type which can be cancelled through the phone dialog.")]
            public bool kIsRecurrent;
            /// <summary>
            /// CheckIfSimShouldBeAddedToPool adds at most one NPC per Simulate call while the pool
            /// is below this count. FindSimForAssignment can still grow the pool past it when no
            /// pooled Sim fits a lot.
            /// </summary>
            [TunableComment("Max num NPCs at once in service")]
            public int kMaxNumNPCsInPool = 1;
            [TunableComment("Cost of service")]
            public int kCost = 50;
            /// <summary>
            /// Read through AlwaysTryToSendSameSim in FindSimForAssignment, which remembers one NPC
            /// per household in mPreferredServiceNpc.
            /// </summary>
            [TunableComment("Whether or not the service always tries to send the same NPC to a specific household")]
            public bool kAlwaysTryToSendSameSim = true;

            //
            // Constructors
            //
            public ServiceTuning()
            { }
            /// <summary>
            /// Sets all five tuning values. The parameterless constructor keeps the field defaults:
            /// 1 NPC, cost 50, same-Sim preference on.
            /// </summary>
            public ServiceTuning(int numNpcInPool, int cost, bool isEmergencyService, bool isRecurrent, bool alwaysTryToSendSameSim)
            {
                kMaxNumNPCsInPool  = numNpcInPool;
                kCost              = cost;
                kIsEmergencyService   = isEmergencyService;
                kIsRecurrent          = isRecurrent;
                kAlwaysTryToSendSameSim = alwaysTryToSendSameSim;
            }
        }


        /// <summary>
        /// Each subclass returns its own tuning instance. Every tuning accessor below reads through
        /// this property.
        /// </summary>
        protected abstract ServiceTuning                   Tuning                 { get; }
        /// <summary>
        /// The ToString of this value is the key passed to ServiceNPCSpecifications for ages,
        /// uniforms and robot choice. CreateNpcSim also ORs it into the description's
        /// ServiceHistory.
        /// </summary>
        public abstract ServiceType                     ServiceType          { get; }

        /// <summary>
        /// The comparison in ShouldSimBeRemovedFromService is &lt;=. With the value 1, a Sim that
        /// is 1 or 0 days from aging is removed.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Days before a service Sim's Birthday that we remove them from the pool. We don't want service NPCs aging before coming to work.")]
        private static int kNumDaysBeforeBirthdayToRemoveSim = 1;
        [Tunable]
        [TunableComment("If the Sim would route farther than this from the service car to the destination lot, the Sim will first teleport to a point on the route this far from the end of the route before routing.")]
        public static float kMaxDistanceToRouteFromServiceCarToLotWithoutTeleporting = 30;

        /// <summary>
        /// Descriptions this service may send. An entry can exist without an instantiated Sim, and
        /// FindSimForAssignment only picks entries whose CreatedSim is null.
        /// </summary>
        protected List<SimDescription>                mPool                        = new List<SimDescription>();
        /// <summary>
        /// Keyed by LotId. An entry whose mbRequested is false stays here until ClearServiceForLot
        /// removes it.
        /// </summary>
        protected Dictionary<ulong, ServiceRequest>  mLotsRequested              = new Dictionary<ulong, ServiceRequest>();

        /// <summary>
        /// Having a key here means the description is on an assignment, whatever the stored value.
        /// IsSimAssignedTask tests only the key, while IsServiceAssigned also needs a non-null
        /// situation.
        /// </summary>
        private Dictionary<SimDescription, ServiceSituation> mSituationsAssignedToSims = new Dictionary<SimDescription, ServiceSituation>();
        /// <summary>
        /// Filled together with mSituationsAssignedToSims in AddAssignment. OnAssignmentFinished
        /// reads it with the indexer, so an entry must exist for every situation that can finish.
        /// </summary>
        private Dictionary<SimDescription, Sim>              mCreatedSims              = new Dictionary<SimDescription, Sim>();

        /// <summary>
        /// Sims sent to each lot, keyed by LotId. GetSimsAssignedToLot filters these by IsSimOnJob,
        /// and OnAssignmentFinished removes a finished Sim from every lot's list.
        /// </summary>
        private Dictionary<ulong, List<Sim> >                mSimsAssignedToLots      = new Dictionary<ulong, List<Sim> >();
        /// <summary>
        /// The ElapsedCalendarDays value recorded at the most recent assignment to each lot.
        /// WhenLastAssignedToLot reads it.
        /// </summary>
        private Dictionary<ulong, int>                mWhenLastAssignedToLot   = new Dictionary<ulong, int>();

        /// <summary>
        /// When set, CheckForAssignment clears it and runs one more assignment pass within the same
        /// call.
        /// </summary>
        private bool                                  mAssignAnotherWorker = false;

        /// <summary>
        /// A default DateAndTime has zero ticks. WasDismissedToday treats that as never dismissed.
        /// </summary>
        private DateAndTime                           mLastDismissedOn         = new DateAndTime();
        /// <summary>
        /// Keyed by HouseholdId, not LotId, so the preference follows the household rather than the
        /// lot.
        /// </summary>
        private Dictionary<ulong, SimDescription>     mPreferredServiceNpc         = new Dictionary<ulong, SimDescription>();
        /// <summary>
        /// Age used by the outfit-name overload of CreateSimDescription, which takes no age
        /// argument.
        /// </summary>
        private static CASAgeGenderFlags               defaultAge             = CASAgeGenderFlags.YoungAdult;

        /// <summary>
        /// When true, FindAssignmentOnLot withdraws a filled request even if the service is
        /// recurrent.
        /// </summary>
        public bool IsMoveInService;

        /// <summary>
        /// Registers the instance in the global Services collection. Only Destroy removes it again.
        /// </summary>
        public Service()
        {
            Services.Add(this);
        }

        /// <summary>
        /// Removes null entries from every per-lot Sim list. The loop runs backwards so that
        /// RemoveAt does not shift indexes it has not yet checked.
        /// </summary>
        public virtual void PostLoadFixup()
        {
            foreach (List<Sim> simsAssignedToLot in mSimsAssignedToLots.Values)
            {
                for (int i = simsAssignedToLot.Count - 1; i >= 0; i--)
                {
                    if (simsAssignedToLot[i] == null)
                    {
                        simsAssignedToLot.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. Removing first frees pool slots that the add step can refill in the
        /// same tick. The outfit check follows so a newly added NPC gets its uniform. Assignment
        /// comes last so it chooses from the updated pool.
        /// </summary>
        public virtual void Simulate()
        {
            CheckIfSimsShouldBeRemovedFromPool();
            CheckIfSimShouldBeAddedToPool();
            EnsureSimsHaveWorkOutfit();
            CheckForAssignment();
        }

        /// <summary>
        /// Takes the Sim out of the pool and out of any household preference. Its situation and its
        /// Service link are left alone. Unless this service is FakeMetaAutonomy itself, a living
        /// member of the service NPC household is handed over to FakeMetaAutonomy.
        /// </summary>
        public void FireSim(Sim sim)
        {
            SimDescription simDescription = sim.SimDescription;
            mPool.Remove(simDescription);
            RemovePreferredSim(simDescription);
            if (!(ServiceType == ServiceType.FakeMetaAutonomy))
            {
                if (simDescription.Household != null)
                {
                    if (simDescription.Household.IsServiceNpcHousehold && simDescription.DeathStyle == SimDescription.DeathType.None)
                    {
                        FakeMetaAutonomy.Instance.AssignOwnership(simDescription);
                    }
                }
            }
        }

        // There are circumstances where a Service must be explicitly destroyed.
        // At this point we don't remember any references to this Service.
        public static void Destroy(Service service)
        {
            // A null service is ignored.
            if (service == null)
            {
                return;
            }
            // Removing a key invalidates a Dictionary enumerator, so a fresh enumerator is taken
            // after each removal. The loop ends when the dictionary is empty, after every assigned
            // situation has had Exit called.
            Dictionary<SimDescription, ServiceSituation>.Enumerator enumerator = 
                                    service.mSituationsAssignedToSims.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SimDescription simDescription = enumerator.Current.Key;
                // End the situation.
                enumerator.Current.Value.Exit();
                // Remove the situation from the list.
                service.mSituationsAssignedToSims.Remove(simDescription);
                enumerator = service.mSituationsAssignedToSims.GetEnumerator();
            }
            // Drops this service's alarms and then unregisters it from Services, which reverses
            // the constructor's Add.
            AlarmManager.Global.OnDispose(service);
            Services.Remove(service);
        }

        /// <summary>
        /// An instantiated Sim first has its assignment ended through RemoveAssignment. The
        /// description is then dropped from the pool and disposed.
        /// </summary>
        private void RemoveSimFromPool(SimDescription simDescription)
        {
            if (simDescription.CreatedSim != null)
            {
                RemoveAssignment(simDescription.CreatedSim);
            }
            mPool.Remove(simDescription);
            simDescription.Dispose(true, false, true);
        }
        /// <summary>
        /// A null description gives false instead of a lookup.
        /// </summary>
        public bool IsSimDescriptionInPool(SimDescription simDesc)
        {
            return null != simDesc && mPool.Contains(simDesc);
        }
        /// <summary>
        /// Removes at most one household's preference. The break is needed because changing the
        /// dictionary inside its own foreach would throw on the next MoveNext.
        /// </summary>
        private void RemovePreferredSim(SimDescription preferredSim)
        {
            foreach (KeyValuePair<ulong, SimDescription> pair in mPreferredServiceNpc)
            {
                if (pair.Value == preferredSim)
                {
                    mPreferredServiceNpc.Remove(pair.Key);
                    break;
                }
            }
        }
        /// <summary>
        /// Each RemoveSimFromPool call removes the current element and invalidates the enumerator,
        /// so a new one is taken from the head each time until the pool is empty.
        /// </summary>
        public void ClearServicePool()
        {
            List<SimDescription>.Enumerator enumerator = mPool.GetEnumerator();
            while (enumerator.MoveNext())
            {
                RemoveSimFromPool(enumerator.Current);
                enumerator = mPool.GetEnumerator();
            }
        }
        /// <summary>
        /// The -100 returned for a lot that was never served gives a gap of at least 100 days from
        /// any non-negative current calendar day.
        /// </summary>
        public int WhenLastAssignedToLot(Lot lot)
        {
            if (!mWhenLastAssignedToLot.ContainsKey(lot.LotId))
            {
                return -100;
            }
            return mWhenLastAssignedToLot[lot.LotId];
        }

        // Can the player request the service? Override with logic to establish graying out of service subito.
        public virtual bool CanRequestServiceFromPhone(Lot lot)
        {
            return true;
        }

        // Hook for whether the service worker should routinely be met when he/she comes WITHOUT alerting the player. Override as needed.
        public virtual bool GetToKnowWorkerWhenHeArrivesOnLot(Lot lot)
        {
            return true;
        }

        /// <summary>
        /// Shortcut for a non-immediate request for one worker.
        /// </summary>
        public virtual void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService)
        {
            MakeServiceRequest(lot, active, simRequestingService, false);
        }
        /// <summary>
        /// Shortcut for a request for one worker.
        /// </summary>
        public virtual void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService, bool bImmediate)
        {
            MakeServiceRequest(lot, active, simRequestingService, bImmediate, 1);
        }
        /// <summary>
        /// Records or withdraws a request for a lot. active is true to request workers and false to
        /// withdraw the request.
        /// </summary>
        public void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService, 
                                       bool bImmediate, int numSimsToRequest)
        {
            // Requests are ignored entirely in edit-in-game mode.
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return;
            }
            // Single-worker path. An active request is dropped if the lot already has one or
            // already has a Sim on the job. A withdrawal falls through and stores an entry with
            // mbRequested set to false.
            bool flag = numSimsToRequest == 1;
            if (flag)
            {
                if (active && (IsServiceRequested(lot) || IsAnySimAssignedToLot(lot)))
                {
                    return;
                }
            }
            else
            {
                // Multi-worker path with an existing entry. Only the active flag and the count
                // change, and the original requesting Sim and immediate flag are kept. The struct
                // copy is written back.
                ServiceRequest serviceRequest;
                if (mLotsRequested.TryGetValue(lot.LotId, out serviceRequest))
                {
                    serviceRequest.mbRequested = active;
                    serviceRequest.mNumSims = numSimsToRequest;
                    mLotsRequested[lot.LotId] = serviceRequest;
                    return;
                }
                // A new multi-worker request that is already met is ignored. For example, asking
                // for 2 with 2 Sims on the job stores nothing.
                if (active && NumSimsAssignedToLot(lot) >= numSimsToRequest)
                {
                    return;
                }
            }
            // Replaces any existing entry for the lot, including its requesting Sim and immediate
            // flag.
            ServiceRequest serviceRequest2 = new ServiceRequest(active, simRequestingService, 
                                                                bImmediate, numSimsToRequest);
            mLotsRequested[lot.LotId] = serviceRequest2;
        }
        /// <summary>
        /// A new empty list on each read unless a subclass overrides it.
        /// </summary>
        public virtual List<CommodityKind> ServiceMotives
        {
            get 
            {
                List<CommodityKind> motives = new List<CommodityKind>();
                return motives;
            }
        }
        /// <summary>
        /// A null lot or a lot with no entry falls back to DefaultIsRequested. An existing entry
        /// returns its own flag, even when that flag is false.
        /// </summary>
        public bool IsServiceRequested(Lot lot)
        {
            ServiceRequest serviceRequest;
            if (lot != null && mLotsRequested.TryGetValue(lot.LotId, out serviceRequest))
            {
                return serviceRequest.mbRequested;
            }
            return DefaultIsRequested();
        }
        /// <summary>
        /// Removes the lot's entry entirely, so IsServiceRequested then falls back to
        /// DefaultIsRequested. The break avoids continuing an enumeration after modifying the
        /// dictionary.
        /// </summary>
        public void ClearServiceForLot(Lot lot)
        {
            foreach (KeyValuePair<ulong, ServiceRequest> pair in mLotsRequested)
            {
                if (pair.Key == lot.LotId)
                {
                    mLotsRequested.Remove(pair.Key);
                    break;
                }
            }
        }
        /// <summary>
        /// Answer for lots with no request entry. Subclasses can make the service requested by
        /// default.
        /// </summary>
        protected virtual bool DefaultIsRequested()
        {
            return false;
        }

        /// <summary>
        /// Fills only the trait slots left open. For example, if the age allows 5 traits and 2 are
        /// visible, 3 random traits are added. A count of zero or less adds none. The callers run
        /// it after SetTraits so that it tops up what the subclass chose.
        /// </summary>
        protected void SetRandomTraits(SimDescription simDescription)
        {
            TraitManager traitManager = simDescription.TraitManager;
            int numRandomTraitsToAdd = traitManager.NumTraitsForAge() - traitManager.CountVisibleTraits();
            if (numRandomTraitsToAdd > 0)
            {
                simDescription.TraitManager.AddRandomTrait(numRandomTraitsToAdd);
            }
        }

        // Hook for whether the service worker is assigned upon arrival (alert triggered automatically). Override if desired.
        public virtual bool NPCIsAutomaticallyGreeted(Sim sim)
        {
            return true;
        }

        /// <summary>
        /// TryGetValue leaves the situation null when the key is missing, so this is false for a
        /// description with no assignment.
        /// </summary>
        public virtual bool IsServiceAssigned(SimDescription sim)
        {
            ServiceSituation situation = null;
            mSituationsAssignedToSims.TryGetValue(sim, out situation);
            return null != situation;
        }

        /// <summary>
        /// Exposes the live pool list, not a copy.
        /// </summary>
        public IEnumerable<SimDescription> Pool
        {
            get
            {
                return mPool;
            }
        }
        public int PoolStrength
        {
            get
            {
                if (null == mPool)
                {
                    return 0;
                }
                return mPool.Count;
            }
        }
        /// <summary>
        /// Counts instantiated Sims that are on assignments, not pool size.
        /// </summary>
        public int NumAssignedSims
        {
            get
            {
                return mCreatedSims.Count;
            }
        }
        /// <summary>
        /// Every service reports that multiple workers travel together.
        /// </summary>
        public bool ShouldMultipleWorkersRouteTogether
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Read and reset by CheckForAssignment to trigger one extra assignment pass.
        /// </summary>
        public bool AssignAnother
        {
            get
            {
                return mAssignAnotherWorker;
            }
            set
            {
                mAssignAnotherWorker = value;
            }
        }
        /// <summary>
        /// Stores the current time. WasDismissedToday measures from it.
        /// </summary>
        public void DismissWorker()
        {
            mLastDismissedOn = SimClock.CurrentTime();
        }
        /// <summary>
        /// The test is less than one elapsed day, not the same calendar day. For example, a
        /// dismissal at 23:00 still counts at 08:00 the next day, since 0.375 days have passed.
        /// </summary>
        public bool WasDismissedToday()
        {
            if(!(mLastDismissedOn.Ticks == 0L))
            {
                if((double)SimClock.ElapsedTime(TimeUnit.Days, mLastDismissedOn) < 1.0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Candidates are residential, non-world lots other than the current one that are not
        /// active, not the player's home and not a neighbour of the player. One is chosen at
        /// random, or null if none qualify.
        /// </summary>
        public static Lot FindLotForServiceNPCToDisappearInto(Lot current)
        {
            List<Lot> lots = new List<Lot>();
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot != current && lot.IsWorldLot == false &&
                    lot.IsResidentialLot && !lot.IsNeighborOfPlayer() &&
                    lot.IsActive == false && lot.IsPlayerHomeLot == false)
                {
                    lots.Add(lot);
                }
            }

            if (lots.Count == 0)
            {
                return null;
            }
            return RandomUtil.GetRandomObjectFromList<Lot>(lots);
        }

        // This is called by debugging interactions to reset the service npc.
        public void DebugSetTraits(SimDescription serviceNpc)
        {
            SetTraits(serviceNpc);
            SetRandomTraits(serviceNpc);
        }

        /// <summary>
        /// Destroys every NPC household actor that belongs to a service, except Butler Sims. Sims
        /// with no service are skipped.
        /// </summary>
        public static void DestroyAllServiceSimsBeforeSwitchingWorlds()
        {
            Household npcHousehold = Household.NpcHousehold;
            if (npcHousehold != null)
            {
                // Iterates over an array copy so that destroying Sims cannot disturb the
                // enumeration.
                foreach (Sim sim in npcHousehold.AllActors.ToArray())
                {
                    Service service = sim.Service;
                    if (service == null)
                    {
                        continue;
                    }
                    if (service.ServiceType == ServiceType.Butler)
                    {
                        continue;
                    }
                    sim.Destroy();
                }
            }
        }

        /// <summary>
        /// Pool size limit from tuning, used by CheckIfSimShouldBeAddedToPool.
        /// </summary>
        protected int GetMaxNumNPCsInPool()      { return Tuning.kMaxNumNPCsInPool; }
        public int Cost()                           { return Tuning.kCost; }
        public bool IsEmergencyService              { get { return Tuning.kIsEmergencyService; } }
        public bool IsRecurrent()                   { return Tuning.kIsRecurrent; }
        /// <summary>
        /// Weekly payment is off unless a subclass overrides it.
        /// </summary>
        public virtual bool IsPaidWeekly        { get { return false; } }

        /// <summary>
        /// Any single check returning true removes the Sim: aging soon, wrong age, not in a service
        /// NPC household, or dead.
        /// </summary>
        protected virtual bool ShouldSimBeRemovedFromService(SimDescription sim)
        {
            if (AgingManager.NumDaysBeforeAging(sim) <= kNumDaysBeforeBirthdayToRemoveSim)
            {
                return true;
            }
            // The allowed ages form a flag mask. For example, an Elder ANDed with YoungAdult |
            // Adult gives None, so the Sim is removed.
            CASAgeGenderFlags appropriateAges = ServiceNPCSpecifications.GetAppropriateAges(ServiceType.ToString());
            if (((sim.AgeAfterInstantiation & (CASAgeGenderFlags)((uint)appropriateAges)) == CASAgeGenderFlags.None))
            {
                return true;
            }
            if(sim.Household == null || !sim.Household.IsServiceNpcHousehold)
            {
                return true;
            }
            if (sim.DeathStyle != SimDescription.DeathType.None)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the situation through the subclass hook. If one is built and the lot has a
        /// household, each household member gets a ServiceRequestEvent naming the worker and this
        /// service.
        /// </summary>
        protected ServiceSituation CreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            ServiceSituation situation = InternalCreateSituation(assignedLot, createdSim, cost, requestingSim);

            if (situation != null && assignedLot != null && assignedLot.Household != null)
            {
                foreach (Sim sim in assignedLot.Household.AllActors)
                {
                    EventTracker.SendEvent(new ServiceRequestEvent(sim, createdSim, this));
                }
            }
            return situation;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void OnMoveInActiveHousehold(Sim sim)
        { }

        /// <summary>
        /// Default spawn point. CreateSim uses it when no apartment door or elevator point was
        /// found.
        /// </summary>
        protected virtual Vector3 GetNPCStartPosition(Lot lot)
        {
            return GetPositionInRandomLot(lot);
        }
        // End an assignment for a serviceSim.
        public bool EndService(SimDescription simDescription)
        {
            // Both branches clear the Sim's Service only if it points at this service, and both
            // remove it from the pool. The return value says only whether an assigned situation
            // existed and was told to end.
            ServiceSituation situation = null;
            mSituationsAssignedToSims.TryGetValue(simDescription, out situation);
            if (situation != null)
            {
                situation.EndService();
                if (simDescription.Service == this)
                {
                    simDescription.Service = null;
                }
                mPool.Remove(simDescription);
                return true;
            }
            else
            {
                if (simDescription.Service == this)
                {
                    simDescription.Service = null;
                }
                mPool.Remove(simDescription);
                return false;
            }
        }
        /// <summary>
        /// lot can be null here, because CheckIfSimShouldBeAddedToPool passes null. That null
        /// reaches GetGenderForNewNpc.
        /// </summary>
        protected virtual SimDescription CreateNewNPCForPool(Lot lot)
        {
            return CreateOrUpdateServiceNpc(null, lot);
        }
        /// <summary>
        /// Refreshes traits, properties and uniform on an existing description and puts it in the
        /// NPC household. It does not add the description to the pool.
        /// </summary>
        public void SetupExistingSimForPool(SimDescription simDescription)
        {
            CreateOrUpdateServiceNpc(simDescription, null);
        }

        /// <summary>
        /// None means no gender preference, and CreateSimDescriptionInternal then uses the age-only
        /// MakeSim.
        /// </summary>
        protected virtual CASAgeGenderFlags GetGenderForNewNpc(Lot lot)
        {
            return CASAgeGenderFlags.None;
        }

        /// <summary>
        /// Both names are drawn for the given home world. Subclasses can override this to supply
        /// fixed names.
        /// </summary>
        protected virtual void GetNameForNewNpc(bool isMale, WorldName homeWorld, out string firstName, out string lastName)
        {
            firstName = SimUtils.GetRandomGivenName(isMale, homeWorld);
            lastName =  SimUtils.GetRandomFamilyName(homeWorld);
        }

        /// <summary>
        /// A new description is a robot when ProductVersion.EP11 is installed and the
        /// specifications ask for one for this service type. Otherwise it is a human of the
        /// specified age. New descriptions also get a virtual home. A passed-in description only
        /// gets the NPC household setup.
        /// </summary>
        private SimDescription CreateOrUpdateServiceNpc(SimDescription preCreatedSim, Lot lot)
        {
            SimDescription simDescription = preCreatedSim;
            bool robotModel = false;
            if (simDescription == null)
            {
                if (GameUtils.IsInstalled(ProductVersion.EP11))
                {
                    robotModel = ServiceNPCSpecifications.ShouldUseServobot(ServiceType.ToString());
                }
                if (robotModel)
                {
                    simDescription = CreateRobotSim(this);
                }
                else
                {
                    CASAgeGenderFlags age = ServiceNPCSpecifications.GetAge(ServiceType.ToString());
                    simDescription = CreateSimDescription(this, age, GetGenderForNewNpc(lot));
                }
                if (simDescription != null)
                {
                    simDescription.FindSuitableVirtualHome();
                }
            }
            else
            {
                // robotModel is set only on the creation path, so a passed-in description always
                // takes the human branch below.
                InitialServiceNpcSetup(this, simDescription);
            }

            // CreateRobotSim and CreateSimDescription can return null when there is no NPC
            // household. The guard covers that.
            if (simDescription != null)
            {
                // Traits are cleared before the subclass properties and traits are applied, so
                // none from a previous setup remain. Robots skip trait setup and the uniform
                // overlay.
                ClearAllTraits(simDescription);
                SetServiceNPCProperties(simDescription);
                if (robotModel == false)
                {
                    SetTraits(simDescription);
                    SetRandomTraits(simDescription);

                    OverlayUniform(simDescription, ServiceType.ToString());
                }
            }
            return simDescription;
        }

        /// <summary>
        /// Tolerates a null description or a missing trait manager.
        /// </summary>
        private void ClearAllTraits(SimDescription serviceNpc)
        {
            if (serviceNpc != null && serviceNpc.TraitManager != null)
            {
                serviceNpc.TraitManager.RemoveAllElements();
            }
        }

        /// <summary>
        /// Rejects Sims whose current situation rules out meta-autonomy, and world lots. Subclasses
        /// can add further conditions.
        /// </summary>
        protected virtual bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
        {
            if (simDescription.CreatedSim != null && simDescription.CreatedSim.IsSimInSituationWhichRulesOutMetaAutonomy)
            {
                return false;
            }
            if (lot.IsWorldLot)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asked for the active home lot and then for every lot on each assignment pass, until one
        /// lot yields an assignment.
        /// </summary>
        protected abstract bool NeedsAssignment(Lot lot);
        /// <summary>
        /// May return null. CreateSituation and FindAssignmentOnLot both check for that.
        /// </summary>
        protected abstract ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, 
                                                                    int cost, ObjectGuid requestingSim);
        /// <summary>
        /// Called when a Sim is created and again on every assignment in FindAssignmentOnLot, so it
        /// must be safe to repeat.
        /// </summary>
        protected abstract void SetServiceNPCProperties(SimDescription simDescription);

        /// <summary>
        /// Off by default, and GetLocalizedServiceName returns null by default.
        /// </summary>
        public virtual bool ShowServiceNameInToolTip
        {
            get
            {
                return false;
            }
        }
        public virtual String GetLocalizedServiceName()
        {
            return null;
        }
        protected abstract void SetTraits(SimDescription simDescription);
        public abstract String GetServiceTopic(Sim serviceSim);
        /// <summary>
        /// Drops descriptions that have lost their household or are no longer valid. The index does
        /// not advance after RemoveAt, because the next element moves into slot i. EndService's own
        /// pool removal then has nothing left to remove.
        /// </summary>
        internal void RemoveInvalidSimDescriptionsFromPoolOnWorldLoad()
        {
            int i = 0;
            while (i < mPool.Count)
            {
                SimDescription curSimDesc = mPool[i];
                if (curSimDesc.Household == null || !curSimDesc.IsValidDescription)
                {
                    mPool.RemoveAt(i);
                    RemovePreferredSim(curSimDesc);
                    EndService(curSimDesc);
                    continue;
                }

                i++;
            }
        }

        /// <summary>
        /// Same removal walk. For example, in pool [A, B, C] with B removed, i stays 1 and C is
        /// checked next. Removed Sims are detached from this service even if their Service link
        /// points elsewhere. Living members of the service NPC household are given to
        /// FakeMetaAutonomy, unless this service is FakeMetaAutonomy.
        /// </summary>
        protected void CheckIfSimsShouldBeRemovedFromPool()
        {
            int i = 0;
            while (i < mPool.Count)
            {
                SimDescription curSimDesc = mPool[i];
                if (ShouldSimBeRemovedFromService(curSimDesc))
                {
                    mPool.RemoveAt(i);
                    RemovePreferredSim(curSimDesc);
                    EndService(curSimDesc);
                    if (!(ServiceType == ServiceType.FakeMetaAutonomy))
                    {
                        curSimDesc.Service = null;
                        if (curSimDesc.Household != null)
                        {
                            if (curSimDesc.Household.IsServiceNpcHousehold && curSimDesc.DeathStyle == SimDescription.DeathType.None)
                            {
                                FakeMetaAutonomy.Instance.AssignOwnership(curSimDesc);
                            }
                        }
                    }
                    continue;
                }

                i++;
            }
        }

        /// <summary>
        /// No duplicate check. Callers add only newly created descriptions.
        /// </summary>
        public void AddSimToPool(SimDescription sim)
        {
            mPool.Add(sim);
        }
        /// <summary>
        /// Looks up the uniform for the service name and gender, builds an outfit from it, and
        /// overlays it onto Everyday outfit 0. The result is stored as a Career outfit. If any
        /// lookup or build step fails, the description is left unchanged.
        /// </summary>
        private void OverlayUniform(SimDescription simDescription, string npc)
        {
            string text;
            ResourceKey resourceKey;
            if (ServiceNPCSpecifications.TryGetUniform(npc, simDescription.Gender, out resourceKey, out text))
            {
                SimOutfit sourceOutfit;
                if (OutfitUtils.TryGenerateSimOutfit(resourceKey, out sourceOutfit))
                {
                    SimOutfit simOutfit = simDescription.GetOutfit(OutfitCategories.Everyday, 0);
                    SimOutfit simOutfit2;
                    if (OutfitUtils.TryApplyUniformToOutfit(simOutfit, sourceOutfit, simDescription, "Services.OverlayUniform_" + npc, out simOutfit2))
                    {
                        simDescription.AddOutfit(simOutfit2, OutfitCategories.Career, true);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier entries for the description and subscribes OnAssignmentFinished
        /// to the situation's exit. The Sim is then appended to the lot's list, which is created on
        /// first use, and the current calendar day is stored for the lot.
        /// </summary>
        private void AddAssignment(Sim sim, Lot lot, ServiceSituation assignment)
        {
            SimDescription simDescription = sim.SimDescription;
            mSituationsAssignedToSims[simDescription] = assignment;
            mCreatedSims[simDescription] = sim;
            assignment.OnExit += OnAssignmentFinished;
            ulong lotId = lot.LotId;
            if (!mSimsAssignedToLots.ContainsKey(lotId))
            {
                mSimsAssignedToLots[lotId] = new List<Sim>();
            }
            mSimsAssignedToLots[lotId].Add(sim);
            mWhenLastAssignedToLot[lotId] = SimClock.ElapsedCalendarDays();
        }
        /// <summary>
        /// Exits the Sim's situation if it has one and drops the situation entry. mCreatedSims and
        /// the per-lot lists are not changed here.
        /// </summary>
        public void RemoveAssignment(Sim sim)
        {
            SimDescription simDescription = sim.SimDescription;
            ServiceSituation serviceSituation;
            mSituationsAssignedToSims.TryGetValue(simDescription, out serviceSituation);
            if (serviceSituation != null)
            {
                serviceSituation.Exit();
            }
            mSituationsAssignedToSims.Remove(simDescription);
        }
        /// <summary>
        /// Keys are collected first and removed afterwards, because removing inside the foreach
        /// would throw. Situations that are socializing are skipped, so their entries stay.
        /// </summary>
        private void OnAssignmentFinished(Situation assignment)
        {
            List<SimDescription> list = new List<SimDescription>();
            foreach (KeyValuePair<SimDescription, ServiceSituation> pair in mSituationsAssignedToSims)
            {
                if (pair.Value == assignment && pair.Value.IsSocializing == false)
                {
                    list.Add(pair.Key);
                }
            }

            foreach (SimDescription simDescription in list)
            {
                mSituationsAssignedToSims.Remove(simDescription);
                // Relies on AddAssignment having filled mCreatedSims for every situation entry,
                // because the indexer throws on a missing key.
                Sim sim = mCreatedSims[simDescription];
                foreach (KeyValuePair<ulong, List<Sim>> pair in mSimsAssignedToLots)
                {
                    pair.Value.Remove(sim);
                }
                // Only a live, valid NPC household Sim that is not dead gets a user-priority
                // DestroyMyself queued. The records are dropped either way.
                if (!sim.HasBeenDestroyed && simDescription.Household == Household.NpcHousehold 
                    && simDescription.DeathStyle == SimDescription.DeathType.None && Sims3.SimIFace.Objects.IsValid(sim.ObjectId))
                {
                    sim.InteractionQueue.Add(Sim.DestroyMyself.Singleton.CreateInstance(sim, sim, 
                        new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false));
                }
                mCreatedSims.Remove(simDescription);
            }
        }
        /// <summary>
        /// A global switch must allow it, and then at most one NPC is created per call. A null
        /// result from creation is not added.
        /// </summary>
        private void CheckIfSimShouldBeAddedToPool()
        {
            if (Services.AllowAddNPC)
            {
                if (mPool.Count < GetMaxNumNPCsInPool())
                {
                    SimDescription simDescription = CreateNewNPCForPool(null);
                    if (simDescription != null)
                    {
                        AddSimToPool(simDescription);
                    }
                }
            }
        }
        private void EnsureSimsHaveWorkOutfit()
        {
            if (this.PoolStrength > 0)
            {
                foreach (SimDescription item in this.Pool)
                {
                    EnsureWorkOutfit(item);
                }
            }
        }

        /// <summary>
        /// Robots and the listed types are left as they are. Other Sims get the uniform only when
        /// they have no Career outfit yet, so repeated ticks do not stack overlays.
        /// </summary>
        public void EnsureWorkOutfit(SimDescription simDescription)
        {
            // If it's a robot, don't overlay the uniform on it.  It already has it.
            if (simDescription.IsEP11Bot)
            {
                return;
            }

            switch (ServiceType)
            {
                case ServiceType.TutorialNpcBugCollector:
                case ServiceType.FakeMetaAutonomy:
                case ServiceType.GrimReaper:
                case ServiceType.TutorialNpcFisherman:
                case ServiceType.TutorialNpcSeedCollector:
                case ServiceType.TutorialNpcGemCollector:
                    break;
                default:
                    if (simDescription.GetOutfitCount(OutfitCategories.Career) == 0)
                    {
                        OverlayUniform(simDescription, ServiceType.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Makes at most one assignment per pass.
        /// </summary>
        protected void CheckForAssignment()
        {
            ServiceSituation situation = null;
            Lot assignedLot = null;
            Sim createdSim = null;

            if (this.FindAssignment(ref situation, ref assignedLot, ref createdSim))
            {
                AddAssignment(createdSim, assignedLot, situation);
            }

            // The flag is cleared before recursing, so there is only one extra pass unless
            // something sets it again during that pass.
            if (AssignAnother)
            {
                AssignAnother = false;
                CheckForAssignment();
            }
        }

        /// <summary>
        /// The active household's home lot is tried first, then every lot in order, and the first
        /// lot that yields an assignment wins. The home lot is offered again in the full loop if it
        /// failed the first time.
        /// </summary>
        protected virtual bool FindAssignment(ref ServiceSituation situation, ref Lot assignedLot, ref Sim createdSim)
        { 
            // Test on the active lot first.
            Household household = Household.ActiveHousehold;
            if (household != null && household.LotHome != null)
            {
                if (FindAssignmentOnLot(household.LotHome, ref situation, ref assignedLot, ref createdSim) == true)
                {
                    return true;
                }
            }
            // All lots...
            foreach (Lot lot in LotManager.AllLots)
            {
                if (FindAssignmentOnLot(lot, ref situation, ref assignedLot, ref createdSim) == true)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Once the lot needs work and a description is found, it spawns the Sim, greets it if the
        /// service says to, reapplies properties, and builds the situation from the lot's request.
        /// The caller must then call AddAssignment.
        /// </summary>
        protected bool FindAssignmentOnLot(Lot lot, ref ServiceSituation situation, ref Lot assignedLot, ref Sim createdSim)
        {
            if (this.NeedsAssignment(lot))
            {
                SimDescription simDescription = FindSimForAssignment(lot);
                if (simDescription != null)
                {
                    createdSim = CreateSim(lot, simDescription);

                    // CreateNpcSim leaves Service null for FakeMetaAutonomy Sims, so the greeting
                    // decision then goes to the FakeMetaAutonomy instance.
                    bool flag = createdSim.Service == null ? FakeMetaAutonomy.Instance.NPCIsAutomaticallyGreeted(createdSim)
                                                             : createdSim.Service.NPCIsAutomaticallyGreeted(createdSim);
                    if (flag)
                    {
                        createdSim.GreetSimOnLot(lot);
                    }
                    assignedLot = lot;
                    SetServiceNPCProperties(simDescription);

                    ServiceRequest serviceRequest;
                    bool immediate = false;
                    // With no request entry, the assignment counts as completing the request and
                    // the requesting Sim stays invalid.
                    bool requestedServiceCompleted = true;
                    ObjectGuid requestingSim = ObjectGuid.InvalidObjectGuid;
                    if (mLotsRequested.TryGetValue(lot.LotId, out serviceRequest))
                    {
                        requestingSim = serviceRequest.mRequestingSim;
                        immediate = serviceRequest.mbImmediate;
                        // The +1 counts the Sim being assigned now, which is not yet in
                        // mSimsAssignedToLots because AddAssignment runs after this returns. For
                        // example, with 2 wanted and 1 on the job, 2 <= 2 is true.
                        requestedServiceCompleted = serviceRequest.mNumSims <= (NumSimsAssignedToLot(lot) + 1);
                    }

                    situation = CreateSituation(lot, createdSim, Cost(), requestingSim);
                    if (situation != null)
                    {
                        situation.Immediate = immediate;
                    }
                    // A withdrawal for one worker passes the checks in MakeServiceRequest and
                    // stores an entry with mbRequested set to false for the lot.
                    if (!IsRecurrent() || IsMoveInService)
                    {
                        if (requestedServiceCompleted)
                        {
                            MakeServiceRequest(lot, false, ObjectGuid.InvalidObjectGuid);
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sims with a virtual home spawn there, except resort services: first at an NPC door slot
        /// in a visible room that the selected Sim can route to, otherwise at a ground-floor
        /// elevator door that is not in use. Arrival is visible only when that point is public.
        /// </summary>
        public Sim CreateSim(Lot lot, SimDescription simDescription)
        {
            bool arriveInVisibleLot = false;
            Vector3 pointInLot = Vector3.Invalid;
            // Don't do this for resort workers, they should be walking in the door
            if ((simDescription.VirtualLotHome != null) &&
                !(this is ResortWorker || this is ResortMaintenance))
            {
                lot = simDescription.VirtualLotHome;
                Door door = lot.GetAssociatedNPCDoor(simDescription);
                if (door != null)
                {
                    Sim activeActor = PlumbBob.SelectedActor;
                    if (activeActor != null)
                    {
                        uint numLanes = door.PortalComponent.GetNumLanes();
                        for (uint i = 0; i < numLanes; i++)
                        {
                            Slot[] slots = door.PortalComponent.GetSlotsForLaneIndex(i);
                            foreach (Slot slot in slots)
                            {
                                int roomId = door.GetRoomIdOfSlot(slot);
                                // Slots in hidden rooms are never used as spawn points.
                                if (lot.IsRoomHidden(roomId))
                                {
                                    continue;
                                }

                                Vector3 position = door.GetPositionOfSlot(slot);
                                // The position is kept even when it is not public residential, so
                                // the last routable slot found remains the spawn point if no
                                // visible one turns up.
                                if (activeActor.IsPointInLotSafelyRoutable(lot, position))
                                {
                                    pointInLot = position;
                                    LotLocation loc = new LotLocation();
                                    World.GetLotLocation(pointInLot, ref loc);
                                    if (lot.LotLocationIsPublicResidential(loc))
                                    {
                                        arriveInVisibleLot = true;
                                        Audio.StartObjectSound(door.ObjectId, "shell_door_apt_close", false);
                                        break;
                                    }
                                }
                            }
                            if (arriveInVisibleLot)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!arriveInVisibleLot)
                {
                    ElevatorDoors[] doors = lot.GetObjects<ElevatorDoors>();

                    foreach (ElevatorDoors doorObject in doors)
                    {
                        if (doorObject.Level == 0 && !doorObject.InUse)
                        {
                            // A fixed slot on the elevator doors. pointInLot is set before the
                            // public-room test, so a non-public elevator point can still be used
                            // for a hidden spawn.
                            pointInLot = doorObject.GetPositionOfSlot((Slot)0x31229A4Cu);
                            if ( lot.IsRoomPublic(doorObject.GetRoomIdOfSlot((Slot)0x31229A4Cu)) )
                            {
                                arriveInVisibleLot = true;
                                break;
                            }
                        }
                    }
                }
            }            
            // Fallback spawn. lot may already have been replaced by the virtual home, so the
            // subclass's start position is computed for that lot.
            if (pointInLot == Vector3.Invalid)
            {
                pointInLot = GetNPCStartPosition(lot);
            }

            Sim sim = CreateNpcSim(simDescription, pointInLot);
            // The Sim starts hidden, faded out, with socials off and autonomy disabled. It is
            // faded in here only for a visible arrival.
            sim.SetHiddenFlags((HiddenFlags)(~0u));
            sim.FadeOut(false, false, 0f);
            sim.DisableSocialsOnSim();
            sim.Autonomy.IncrementAutonomyDisabled();
            if (arriveInVisibleLot)
            {
                sim.FadeIn();
            }

            return sim;
        }
        /// <summary>
        /// Tests the key only, so a stored null situation still counts as assigned.
        /// </summary>
        protected bool IsSimAssignedTask(SimDescription sim)
        {
            ServiceSituation serviceSituation;
            bool flag = mSituationsAssignedToSims.TryGetValue(sim, out serviceSituation);
            return flag;
        }
        /// <summary>
        /// Empty hook, called by CreateNpcSim after each Sim is instantiated.
        /// </summary>
        public virtual void UpdateCreatedSim(Sim sim)
        {
        }
        /// <summary>
        /// Returns null when there is no NPC household or the uniform outfit is invalid. The gender
        /// is a coin flip and the age is always Adult. The uniform is looked up by
        /// this.ServiceType, while the household setup credits the passed service.
        /// </summary>
        protected SimDescription CreateRobotSim(Service service)
        {
            if (Household.NpcHousehold == null)
            {
                return null;
            }
            SimDescription simDescription = null;
            string text;
            ResourceKey outfitKey;
            CASAgeGenderFlags genderIfRandom = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;

            // For now we always make an adult robot.
            CASAgeGenderFlags maxAgeIfRandom = CASAgeGenderFlags.Adult;

            ServiceNPCSpecifications.GetRobotUniform(this.ServiceType.ToString(), genderIfRandom, maxAgeIfRandom, out outfitKey, out text);
            SimOutfit outfit = new SimOutfit(outfitKey);
            if (outfit.IsValid)
            {
                simDescription = OccultRobot.MakeRobot(outfitKey);
                AddRobotTraitChips(simDescription);
            }
            if (simDescription != null)
            {
                InitialServiceNpcSetup(service, simDescription);
            }
            return simDescription;
        }

        /// <summary>
        /// The gender from GetGenderForNewNpc and the age argument are both overwritten, with a
        /// coin flip and Adult. Unlike CreateRobotSim, this does not add the robot to the NPC
        /// household.
        /// </summary>
        protected SimDescription MakeRobotForService(Lot lot, CASAgeGenderFlags age)
        {
            CASAgeGenderFlags genderIfRandom = GetGenderForNewNpc(lot);
            SimDescription simDescription = null;
            int robotReducedSize = RandomUtil.GetInt(1);

            // For now we always use an adult robot.
            genderIfRandom =  RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;
            age = CASAgeGenderFlags.Adult;

            string uniformName;
            ResourceKey uniformKey;
            ServiceNPCSpecifications.GetRobotUniform(ServiceType.ToString(), genderIfRandom, age, out uniformKey, out uniformName);
            SimOutfit outfit = new SimOutfit(uniformKey);
            if (outfit.IsValid)
            {
                simDescription = OccultRobot.MakeRobot(uniformKey);

                if (simDescription != null)
                {
                    simDescription.CreatedByService = this;
                    ClearAllTraits(simDescription);
                    AddRobotTraitChips(simDescription);
                    SetServiceNPCProperties(simDescription);
                }
            }
            return simDescription;
        }
        /// <summary>
        /// Does nothing without a trait chip manager. Candidates are every TraitChipName except the
        /// Undefined and MaxTraitChipName bounds.
        /// </summary>
        public static void AddRobotTraitChips(SimDescription simDescription)
        {
            if (simDescription.TraitChipManager == null)
            {
                return;
            }
            List<TraitChipName> possibleTraitChips = new List<TraitChipName>();
            foreach (TraitChipName currTrait in Enum.GetValues(typeof(TraitChipName)))
            {
                if (currTrait != TraitChipName.Undefined &&
                    currTrait != TraitChipName.MaxTraitChipName)
                {
                    possibleTraitChips.Add(currTrait);
                }
            }

            // Put at least one learning chip on each robot.
            TraitChip chip = TraitChipManager.CreateTraitChip(TraitChipName.AbilityToLearn);
            // Slot 0 always holds AbilityToLearn, which is removed from the candidates so it
            // cannot be picked twice.
            simDescription.TraitChipManager.AddTraitChip(chip, 0);
            possibleTraitChips.Remove(TraitChipName.AbilityToLearn);

            // Capacity is raised to numChips + 1, but slots 1 through numChips - 1 are filled. For
            // example, numChips 3 fills slots 1 and 2, giving 3 chips in 4 slots. Each pick is
            // removed from the candidates, so no chip repeats.
            int numChips = RandomUtil.GetInt(3, 5);
            simDescription.TraitChipManager.UpgradeNumTraitChips(numChips + 1);
            for (int i = 1; i < numChips; i++)
            {
                TraitChipName currentChipName = RandomUtil.GetRandomObjectFromList(possibleTraitChips);
                TraitChip chip2 = TraitChipManager.CreateTraitChip(currentChipName);
                simDescription.TraitChipManager.AddTraitChip(chip2, i);
                possibleTraitChips.Remove(currentChipName);
            }


        }
        /// <summary>
        /// Eligible pool members are unassigned, allowed on the lot, not instantiated, and match
        /// the current robot choice. With none eligible, a new NPC is created and pooled, and it
        /// may be null. Otherwise a random one is chosen, and the household's preferred NPC
        /// replaces it when that NPC is eligible.
        /// </summary>
        protected virtual SimDescription FindSimForAssignment(Lot lot)
        {
            bool ep11RobotsAreAppropriateForService = false;
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                ep11RobotsAreAppropriateForService = ServiceNPCSpecifications.ShouldUseServobot(ServiceType.ToString());
            }

            List<SimDescription> simsToChooseFrom = new List<SimDescription>();
            foreach (SimDescription simDescription in mPool)
            {
                if (!IsSimAssignedTask(simDescription) && CanSimBeAssignedToLot(simDescription, lot) == true)
                {
                    // If we're not using robots right now, avoid selecting them for assignment.
                    if (ep11RobotsAreAppropriateForService && !simDescription.IsEP11Bot || !ep11RobotsAreAppropriateForService && simDescription.IsEP11Bot)
                    {
                        continue;
                    }
                    if (simDescription.CreatedSim == null)
                    {
                        simsToChooseFrom.Add(simDescription);
                    }
                }
            }
            if (simsToChooseFrom.Count == 0)
            {
                SimDescription npc = CreateNewNPCForPool(lot);
                if (npc != null)
                {
                    AddSimToPool(npc);
                }
                return npc;
            }
            else
            {
                SimDescription simDescription2 = RandomUtil.GetRandomObjectFromList(simsToChooseFrom);
                if (AlwaysTryToSendSameSim)
                {
                    if (lot.Household != null)
                    {
                        SimDescription npc = null;
                        if (mPreferredServiceNpc.TryGetValue(lot.Household.HouseholdId, out npc))
                        {
                            if (simsToChooseFrom.Contains(npc))
                            {
                                return npc;
                            }
                        }
                        else
                        {
                            // The first random pick becomes the household's preference. If a
                            // stored preference exists but is not eligible now, the random pick is
                            // returned without changing the stored preference.
                            mPreferredServiceNpc[lot.Household.HouseholdId] = simDescription2;
                        }
                    }
                }
                return simDescription2;
            }
        }

        /// <summary>
        /// A null lot or an empty list gives false. Otherwise it is true if any listed Sim still
        /// has an assignment entry.
        /// </summary>
        public bool IsAnySimActiveOnLot(Lot lot)
        {
            List<Sim> sims;
            if (lot != null && mSimsAssignedToLots.TryGetValue(lot.LotId, out sims))
            {
                if (sims.Count == 0)
                {
                    return false;
                }
                foreach (Sim sim in sims)
                {
                    if (IsSimAssignedTask(sim.SimDescription))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first listed Sim without checking whether it is still on an assignment. It
        /// returns null if the lot has no list or the list is empty.
        /// </summary>
        public Sim GetSimActiveOnLot(Lot lot)
        {
            List<Sim> sims;
            if (mSimsAssignedToLots.TryGetValue(lot.LotId, out sims))
            {
                if (sims.Count == 0)
                {
                    return null;
                }
                return sims[0] as Sim;
            }
            return null;
        }
        public List<Sim> GetSimsAssignedToLot(Lot lot)
        {
            List<Sim> sims = new List<Sim>();
            // TryGetValue sets sims to null when the lot has no list, which the null check below
            // handles.
            mSimsAssignedToLots.TryGetValue(lot.LotId, out sims);
            List<Sim> onJob = new List<Sim>();
            if (sims != null && sims.Count > 0)
            {
                foreach (Sim sim in sims)
                {
                    if (ServiceSituation.IsSimOnJob(sim))
                    {
                        onJob.Add(sim);
                    }
                }
            }
            // A new list holding only Sims that ServiceSituation reports as on the job.
            return onJob;
        }
        /// <summary>
        /// Based on on-job Sims only, so Sims in a lot's list that are off the job do not block a
        /// new request.
        /// </summary>
        public bool IsAnySimAssignedToLot(Lot lot)
        {
            return NumSimsAssignedToLot(lot) != 0;
        }
        public int NumSimsAssignedToLot(Lot lot)
        {
            return GetSimsAssignedToLot(lot).Count;
        }

        /// <summary>
        /// With a lot, the search starts at its entry point. With a null lot, a random lot is
        /// chosen for the last fallback, but the road search still starts at the origin. The search
        /// tries an off-screen road spot within 30, then within 200, then a place outside the lot,
        /// and finally returns the start position.
        /// </summary>
        public static Vector3 GetPositionInRandomLot(Lot lot)
        {
            Vector3 position = Vector3.Origin;
            if (lot != null)
            {
                position = lot.EntryPoint();
            }
            else
            {
                Lot[] arrayLots = new Lot[LotManager.AllLots.Count];
                LotManager.AllLots.CopyTo(arrayLots, 0);
                lot = arrayLots[RandomUtil.GetInt(arrayLots.Length - 1)];
            }

            Vector3[] pos; 
            Quaternion[] rot;

            if (World.FindPlaceOnRoadOffScreen(null, position, FindPlaceOnRoadOption.SkipSimCheck, 30f, out pos, out rot) && pos != null && pos.Length > 0)
            {
                return pos[0];
            }
            if (World.FindPlaceOnRoadOffScreen(null, position, FindPlaceOnRoadOption.SkipSimCheck, 200, out pos, out rot) && pos != null && pos.Length > 0)
            {
                return pos[0];
            }
            uint objectId = 0;
            Vector3 result = Vector3.Invalid;
            if (LotManager.FindPlaceOutsideLot(lot, ref objectId, ref result))
            {
                return result;
            }
            return position;
        }
        /// <summary>
        /// With an active Sim, it looks near each lot corner in order for a free spot that Sim can
        /// route to, then near the mailbox, then at the mailbox itself. Without an active Sim it
        /// uses only the mailbox. The lot position is the last fallback.
        /// </summary>
        public static Vector3 GetPositionNearLotCorners(Lot lot)
        {
            Sim activeActor = Sim.ActiveActor;
            if (activeActor != null)
            {
                Vector3 position, normal;
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Vector3.Invalid);
                fglParams.BooleanConstraints |= FindGoodLocationBooleans.CheckInUse;

                for (Corner corner = Corner.Origin; corner < Corner.Total; corner++)
                {
                    fglParams.StartPosition = lot.Corners[corner];
                    if (GlobalFunctions.FindGoodLocation(activeActor, fglParams, out position, out normal) && activeActor.IsPointInLotSafelyRoutable(lot, position))
                    {
                        return position;
                    }
                }
                Mailbox mailbox = Mailbox.GetMailboxOnLot(lot);
                if (mailbox != null)
                {
                    fglParams.StartPosition = mailbox.Position;
                    if (GlobalFunctions.FindGoodLocation(activeActor, fglParams, out position, out normal))
                    {
                        return position;
                    }
                    return mailbox.Position;
                }
            }
            else
            {
                Mailbox mailbox = Mailbox.GetMailboxOnLot(lot);
                if (mailbox != null)
                {
                    return mailbox.Position;
                }
            }
            return lot.Position;
        }
        public static void OnMoveOut(Lot lot)
        {
            Butler.RemoveButlersFromLot(lot);
        }

        /// <summary>
        /// Builds a random description for the current world, since no outfit name is given. The
        /// names come from the service's GetNameForNewNpc hook.
        /// </summary>
        public static SimDescription CreateSimDescription(Service service, CASAgeGenderFlags ageIfRandom, CASAgeGenderFlags genderIfRandom)
        {
            bool randomlyCreated = false;
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            SimDescription simDescription = CreateSimDescriptionInternal(service, null, ageIfRandom, genderIfRandom, currentWorld, out randomlyCreated);
            string firstName;
            string lastName;
            service.GetNameForNewNpc(simDescription.IsMale, currentWorld, out firstName, out lastName);
            simDescription.FirstName = firstName;
            simDescription.LastName = lastName;
            return simDescription;
        }
        /// <summary>
        /// Uses the outfit name with defaultAge and no gender preference. The randomlyCreated
        /// result is discarded.
        /// </summary>
        public static SimDescription CreateSimDescription(Service service, string outfitName, string firstName, string lastName)
        {
            bool randomlyCreated = true;
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            SimDescription simDescription = CreateSimDescriptionInternal(service, outfitName, defaultAge, CASAgeGenderFlags.None, currentWorld, out randomlyCreated);
            simDescription.FirstName = firstName;
            simDescription.LastName = lastName;
            return simDescription;
        }
        /// <summary>
        /// Full overload. The caller chooses the home world and receives randomlyCreated.
        /// </summary>
        public static SimDescription CreateSimDescription(Service service, string outfitName, string firstName, string lastName, CASAgeGenderFlags ageIfRandom, CASAgeGenderFlags genderIfRandom, WorldName homeWorld, out bool randomlyCreated)
        {
            SimDescription simDescription = CreateSimDescriptionInternal(service, outfitName, ageIfRandom, genderIfRandom, homeWorld, out randomlyCreated);
            simDescription.FirstName = firstName;
            simDescription.LastName = lastName;
            return simDescription;
        }

        public Sim CreateNpcSim(SimDescription simDescription, Vector3 pos)
        {
            // FakeMetaAutonomy Sims get a null Service. Every Sim gets this service type ORed into
            // its ServiceHistory.
            bool metaAutonomy = ServiceType == ServiceType.FakeMetaAutonomy;
            simDescription.Service = (metaAutonomy ? null : this);
            simDescription.ServiceHistory |= ServiceType;
            Sim sim = null;
            // Meta-autonomy Sims keep their current everyday outfit; Sims carrying out their
            // service specialty always instantiate in career outfits.
            SimOutfit overrideOutfit = simDescription.GetOutfit(metaAutonomy ? OutfitCategories.Everyday : OutfitCategories.Career, 0);
            // Instantiates in outfit 0 of the chosen category when there is one, otherwise in the
            // default outfit.
            if (overrideOutfit != null)
            {
                sim = simDescription.Instantiate(pos, overrideOutfit.Key);
            }
            else
            {
                sim = simDescription.Instantiate(pos);
            }
            UpdateCreatedSim(sim);
            return sim;
        }

        private bool AlwaysTryToSendSameSim { get { return Tuning.kAlwaysTryToSendSameSim; } }
	
        /// <summary>
        /// Returns null without an NPC household. A valid named outfit is cached with compression
        /// under a "Service_" key and becomes the Everyday outfit. An invalid name, or no name,
        /// falls back to Genetics.MakeSim, and only that path sets randomlyCreated.
        /// </summary>
        private static SimDescription CreateSimDescriptionInternal(Service service, string outfitName, CASAgeGenderFlags ageIfRandom, CASAgeGenderFlags genderIfRandom, WorldName homeWorld, out bool randomlyCreated)
        {
            if (Household.NpcHousehold == null)
            {
                randomlyCreated = false;
                return null;
            }
            randomlyCreated = false;
            SimDescription simDescription = null;
            bool createdSimDescription = false;
            if (outfitName != null)
            {
                ResourceKey outfitKey = ResourceKey.CreateOutfitKey(outfitName, 0u);
                SimOutfit outfit = new SimOutfit(outfitKey);
                if (outfit.IsValid)
                {
                    SimBuilder builder = new SimBuilder();
                    builder.UseCompression = true;
                    OutfitUtils.SetOutfit(builder, outfit, null);
                    ResourceKey modifiedOutfitKey = builder.CacheOutfit("Service_" + outfitName);
                    SimOutfit modifiedOutfit = new SimOutfit(modifiedOutfitKey);
                    simDescription = new SimDescription(modifiedOutfit);
                    simDescription.AddOutfit(modifiedOutfit, OutfitCategories.Everyday, true);
                }
                else
                {
                    createdSimDescription = true;
                }
            }
            if (outfitName == null || createdSimDescription)
            {
                // A given gender uses the overload with the home world. None uses the age-only
                // overload.
                if (genderIfRandom != CASAgeGenderFlags.None)
                {
                    simDescription = Genetics.MakeSim(ageIfRandom, genderIfRandom, homeWorld, uint.MaxValue);
                }
                else
                {
                    simDescription = Genetics.MakeSim(ageIfRandom);
                }
                randomlyCreated = true;
            }
            InitialServiceNpcSetup(service, simDescription);
            return simDescription;
        }

        /// <summary>
        /// Requires Household.NpcHousehold to be non-null, which every caller shown checks first or
        /// reaches only after a check. It records the creating service and adds the description to
        /// that household.
        /// </summary>
        private static void InitialServiceNpcSetup(Service service, SimDescription simDescription)
        {
            simDescription.CreatedByService = service;
            Household.NpcHousehold.Add(simDescription);
        }
    }
}
