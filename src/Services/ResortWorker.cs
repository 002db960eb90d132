/*
 * Runs resort staffing as a service, with one record per staffed object kept in mWorkerInfo under
 * the object's id. Each record holds the worker the player selected (the desired sim) and the sim
 * actually on shift. FindAssignment walks those records in order and stops at the first object
 * that is in the world, staffed in the current shift, on a lot with an open resort manager, and
 * either owned by the active household or near a selectable sim. For that object it spawns a
 * uniformed worker and builds a ResortWorkerSituation, which routes the sim to the lot and gives
 * it the object-service motive. ResortWorker and its bar subclass keep separate static instances,
 * set up through Create and removed through Destroy, and share one queue of components waiting to
 * register.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
namespace Sims3.Gameplay.Services
{
    public class ResortWorker : Service
    {
        /// <summary>
        /// Components whose Register call has not yet succeeded, or null when none are pending. The
        /// list is created on the first add and set back to null once a constructor has registered
        /// every entry.
        /// </summary>
        static List<ResortStaffedObjectComponent> sDelayedRegisterComponents = null;

        /// <summary>
        /// The non-bar instance. The constructor sets it only when the new object is not a
        /// ResortWorkerBar, so creating the bar service never replaces it. DestroyResortWorker
        /// clears it.
        /// </summary>
        private static ResortWorker sResortWorker;

        [Tunable]
        static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

        /// <summary>
        /// GetShiftForTime and GetShiftDurationInHours assume kGraveyardShiftStart &lt;
        /// kDayShiftStart &lt; kNightShiftStart. With the defaults 1, 9 and 17, graveyard runs 1–9,
        /// day runs 9–17, and night runs 17 through midnight to 1.
        /// </summary>
        [Tunable, TunableComment("Range:  Less than kDayShiftStart  Description:  The military time sim hour that the Graveyard shift starts")]
        public static int kGraveyardShiftStart = 1;

        [Tunable, TunableComment("Range: between kGraveyardShiftStart and kNightShiftStart  Description:  The military time sim hour that the Day shift starts")]
        public static int kDayShiftStart = 9;

        [Tunable, TunableComment("Range:  higher than kDayShiftStart and kGraveyardShiftStart  Description:  Day change MUST occur during the night shift. The military time sim hour that the Night shift starts")]
        public static int kNightShiftStart = 17;

        [Tunable]
        protected static OutfitTuning kOutfitTuning = new OutfitTuning();

        /// <summary>
        /// Indexed by the same uniform index as the OutfitTuning arrays, through
        /// GetLocalizedOutfitStyleName. Any index used for a uniform needs an entry here too, or
        /// the lookup throws.
        /// </summary>
        [Tunable, TunableComment("String Keys that match each outfit style you put in OutfitTuning.  All keys should live here Gameplay/ResortOutfits/CustomOutfitStyle.  number of entries must match number of entries in tunable kAdultMaleUniformNames")]
        public static readonly string[] kOutfitStyleNames = new string[] { "Style 1", "Style 2" };

        [Persistable]
        public class WorkerInfo
        {
            public ulong CurrentSimDescriptionID;
            public ulong DesiredSimDescriptionID;
            public SetHoursDialog.Shifts CurrentShift;
            public ServiceSituation Situation;

            public bool IsUsingCustomUniform;

            private bool mAssignedUniformIndexInitialized = false;
            /// <summary>
            /// Tells EnsureCorrectWorkOutfit whether an index was ever assigned. A separate flag is
            /// needed because -1 is both the starting value and a meaningful choice (the service's
            /// default uniform).
            /// </summary>
            public bool AssignedUniformIndexInitialized
            {
                get { return mAssignedUniformIndexInitialized; }
            }

            /// <summary>
            /// A value of -1 makes GetOutfitKeyForIndex use the service's default uniform, and 0 or
            /// more indexes the OutfitTuning arrays. Any assignment, including -1, sets the
            /// initialized flag.
            /// </summary>
            int mAssignedUniformIndex = -1;
            public int AssignedUniformIndex
            {
                get { return mAssignedUniformIndex; }
                set
                {
                    mAssignedUniformIndex = value;
                    mAssignedUniformIndexInitialized = true;
                }
            }
        }

        /// <summary>
        /// Four parallel arrays of uniform keys, split by age and gender. One index selects the
        /// same style in all of them, so every array needs an entry at each index in use.
        /// </summary>
        public class OutfitTuning
        {
            [TunableComment("Adult male Resort uniform package names.  Verify outfits work before checking in additions.")]
            public string[] kAdultMaleUniformNames = new string[] {
                "amBodyEP10Uniform1",
                "amBodyEP10Uniform2"
            };

            [TunableComment("Adult female Resort uniform package names.  Verify outfits work before checking in additions.")]
            public string[] kAdultFemaleUniformNames = new string[] {
                "afBodyEP10Uniform1",
                "afBodyEP10Uniform2"
            };

            [TunableComment("Elder male Resort uniform package names.  Verify outfits work before checking in additions.")]
            public string[] kElderMaleUniformNames = new string[] {
                "emBodyEP10Uniform1",
                "emBodyEP10Uniform2"
            };

            [TunableComment("Elder female Resort uniform package names.  Verify outfits work before checking in additions.")]
            public string[] kElderFemaleUniformNames = new string[] {
                "efBodyEP10Uniform1",
                "efBodyEP10Uniform2"
            };
        }

        /// <summary>
        /// Registered staffed objects mapped to their records. FindAssignment iterates over a copy,
        /// because FindAssignmentForObject can remove entries through UnregisterObject.
        /// </summary>
        Dictionary<ObjectGuid, WorkerInfo> mWorkerInfo = new Dictionary<ObjectGuid, WorkerInfo>();

        public ResortWorker()
        {
            // A bar instance leaves sResortWorker alone, so the plain and bar services keep
            // separate singletons.
            if (!(this is ResortWorkerBar))
            {
                sResortWorker = this;
            }

            // Retries every queued component. When Register succeeds, the entry is removed and i
            // stays put, so the next entry slides into slot i; when it fails, i moves on and the
            // component stays queued for a later instance. Example: with [A fails, B succeeds], A
            // stays at index 0, i becomes 1, B is removed, and the list is left as [A] rather than
            // nulled.
            if (sDelayedRegisterComponents != null)
            {
                int i = 0;
                while (i < sDelayedRegisterComponents.Count)
                {
                    ResortStaffedObjectComponent component = sDelayedRegisterComponents[i];
                    if (component.Register())
                    {
                        sDelayedRegisterComponents.Remove(component);
                    }
                    else
                    {
                        i++;
                    }
                }

                if (sDelayedRegisterComponents.Count == 0)
                {
                    sDelayedRegisterComponents = null;
                }
            }

        }

        /// <summary>
        /// When resort workers are valid in the current world, this builds the instance if none
        /// exists (the constructor stores itself) or runs PostLoadFixup on the existing one.
        /// Otherwise it tears down whatever instance exists.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Resortworker))
            {
                if (sResortWorker == null)
                {
                    new ResortWorker();
                }
                else
                {
                    sResortWorker.PostLoadFixup();
                }
            }
            else
            {
                DestroyResortWorker();
            }
        }

        public static void Destroy()
        {
            DestroyResortWorker();
        }

        private static void DestroyResortWorker()
        {
            // Clearing the static afterwards makes Instance return null and lets the next Create
            // build a fresh service.
            Service.Destroy(sResortWorker);
            sResortWorker = null;
        }

        /// <summary>
        /// Requires Create to have made an instance. Validation runs with pool pruning enabled.
        /// </summary>
        public static void ValidateWorkers()
        {
            sResortWorker.ValidateWorkersInternal(true);
        }

        public static ResortWorker Instance
        {
            get
            {
                return sResortWorker;
            }
        }

        /// <summary>
        /// Queues a component for the next constructed instance to register. Duplicates are not
        /// checked.
        /// </summary>
        public static void AddDelayedRegisterComponent(ResortStaffedObjectComponent component)
        {
            if (sDelayedRegisterComponents == null)
            {
                sDelayedRegisterComponents = new List<ResortStaffedObjectComponent>();
            }

            sDelayedRegisterComponents.Add(component);
        }

        public static string GetOutfitKeyForIndex(string serviceType, OutfitTuning tuning, SimDescription sd, int index)
        {
            string outfitName = "";
            // Index 0 or more picks from the tuning arrays by age and gender. Young adults share
            // the adult lists, and any other age leaves the empty string. Example: an adult female
            // with index 1 gets kAdultFemaleUniformNames[1], and an index past the end of the
            // array throws.
            if (index >= 0)
            {
                switch (sd.Age)
                {
                    case CASAgeGenderFlags.Adult:
                    case CASAgeGenderFlags.YoungAdult:
                        outfitName = sd.IsFemale ? tuning.kAdultFemaleUniformNames[index] : tuning.kAdultMaleUniformNames[index];
                        break;
                    case CASAgeGenderFlags.Elder:
                        outfitName = sd.IsFemale ? tuning.kElderFemaleUniformNames[index] :  tuning.kElderMaleUniformNames[index];
                        break;
                }
            }
            else
            {
                // A negative index asks ServiceNPCSpecifications for the service's default uniform
                // name for this gender. The returned resource key is ignored.
                ResourceKey key;
                ServiceNPCSpecifications.TryGetUniform(serviceType, sd.Gender, out key, out outfitName);
            }

            return outfitName;
        }

        public static string GetLocalizedOutfitStyleName(int index)
        {
            // A negative index maps to the "Default" style key, and any other index to the style
            // name at that position. The key is then prefixed with the localization table path.
            string nameKey = index >= 0 ? kOutfitStyleNames[index] : "Default";
            return Localization.LocalizeString("Gameplay/ResortOutfits/CustomOutfitStyle:" + nameKey);
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.Resortworker; }
        }

        protected override bool NeedsAssignment(Lot lot)
        {
            return false;
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // Marks the spawned sim as not fireable, then wraps it in a ResortWorkerSituation. The
            // cost is passed through unchanged.
            createdSim.CanBeFired = false;
            return new ResortWorkerSituation(this, assignedLot, createdSim, cost);
        }

        protected override void SetServiceNPCProperties(Sims3.Gameplay.CAS.SimDescription simDescription)
        {
            // FindAssignmentForObject applies these properties after the sim has been spawned and
            // greeted.
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = true;
            simDescription.Marryable = true;
            simDescription.CanStartFires = false;
            simDescription.Contactable = true;
        }

        public override System.Collections.Generic.List<Sims3.Gameplay.Autonomy.CommodityKind> ServiceMotives
        {
            get
            {
                // Builds a new one-element list on each read, holding the same commodity the
                // Working state uses as its work motive.
                return new List<CommodityKind>(new CommodityKind[] { CommodityKind.RolePerformObjectService});
            }
        }

        protected override void SetTraits(SimDescription simDescription)
        {
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "ResortWorker Service";
        }

        protected override bool FindAssignment(ref ServiceSituation situation, ref Lot assignedLot, ref Sim createdSim)
        {
            // The shift is worked out once from the clock, so every object in this pass is tested
            // against the same shift.
            SetHoursDialog.Shifts newShift = SetHoursDialog.Shifts.Unspecified;
            DateAndTime currentTime = SimClock.CurrentTime();
            newShift = GetShiftForTime(currentTime);

            // Objects are tried in dictionary order, and the first one that yields a worker ends
            // the search. The copy shares the WorkerInfo objects, so changes to records still
            // reach mWorkerInfo. Either way, ValidateWorkersInternal(false) then re-checks desired
            // workers without pruning the pool.
            Dictionary<ObjectGuid, WorkerInfo> workerInfoCopy = new Dictionary<ObjectGuid, WorkerInfo>(mWorkerInfo);
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in workerInfoCopy)
            {
                if (FindAssignmentForObject(info.Key, info.Value, newShift, ref situation, ref assignedLot, ref createdSim))
                {
                    ValidateWorkersInternal(false);
                    return true;
                }
            }

            ValidateWorkersInternal(false);

            return false;
        }

        void EnsureCorrectWorkOutfit(SimDescription simDescription, WorkerInfo info, ResortManager resortManager)
        {
            // The outfit is regenerated unless the sim is this object's desired worker and that
            // worker wears a custom uniform. On first use, the record takes its uniform index from
            // the lot's resort manager.
            if (simDescription.SimDescriptionId != info.DesiredSimDescriptionID  || !info.IsUsingCustomUniform)
            {
                if (!info.AssignedUniformIndexInitialized)
                {
                    info.AssignedUniformIndex = resortManager.AssignedUniformIndex;
                }

                string outfitKey = GetOutfitKeyForIndex(ServiceType.ToString(), WorkerOutfitTuning, simDescription, info.AssignedUniformIndex);

                SimOutfit template;
                SimOutfit result;

                // The uniform is applied on top of the sim's first everyday outfit, using a
                // template generated from the key.
                SimOutfit oldOutfit = simDescription.GetOutfit(OutfitCategories.Everyday, 0);

                if (OutfitUtils.TryGenerateSimOutfit(outfitKey, ProductVersion.EP10, out template) &&
                    OutfitUtils.TryApplyUniformToOutfit(oldOutfit, template, simDescription, outfitKey, out result))
                {
                    // The result is added as a career outfit. The loop then deletes every career
                    // outfit above index 0, counting down so each removal leaves the indices still
                    // to visit unchanged. If either generation step fails, the career outfits are
                    // left as they were.
                    simDescription.AddOutfit(result, OutfitCategories.Career, true);
                    for (int i = simDescription.GetOutfitCount(OutfitCategories.Career) - 1; i >= 1; i--)
                    {
                        simDescription.RemoveOutfit(OutfitCategories.Career, i, true);
                    }
                }
            }
        }

        bool FindAssignmentForObject(ObjectGuid objectGuid, WorkerInfo info, SetHoursDialog.Shifts newShift, ref ServiceSituation situation, ref Lot assignedLot, ref Sim createdSim)
        {
            // Returns true only after spawning a worker and filling situation, assignedLot and
            // createdSim. A missing object or component drops the record altogether. Note that
            // assignedLot is overwritten even on some false returns.
            GameObject gameObject = GameObject.GetObject(objectGuid);
            if (gameObject == null)
            {
                UnregisterObject(objectGuid);
                return false;
            }

            ResortStaffedObjectComponent component = gameObject.ResortStaffedObjectComponent;
            if (component == null)
            {
                UnregisterObject(objectGuid);
                return false;
            }

            // Shifts is treated as a bit mask. The object is staffed now only if its mask shares a
            // bit with the current shift; otherwise any worker on shift is sent off.
            if (!(gameObject.InWorld && (newShift & component.Shifts) != SetHoursDialog.Shifts.Unspecified))
            {
                EndService(info);
                return false;
            }

            assignedLot = gameObject.LotCurrent;
            if (assignedLot.ResortManager == null || assignedLot.ResortManager.Closed)
            {
                EndService(info);
                return false;
            }

            // Lots owned by the active household are staffed regardless of who is present. On
            // other lots, a selectable sim must be on the lot or in the object's reference list,
            // or the worker is sent off.
            if( Household.ActiveHousehold != null && Household.ActiveHousehold.RealEstateManager.FindProperty(assignedLot) == null)
            { 
                bool foundActiveHouseholdSim = false;
                // The loop only marks the flag, so any selectable sim on the lot counts.
                List<Sim> simsOnLot = assignedLot.GetSims(delegate(Sim sim) { return sim.IsSelectable; });
                foreach( Sim simOnLot in simsOnLot )
                {
                    foundActiveHouseholdSim = true;
                }
                if (foundActiveHouseholdSim == false)
                {
                    List<Sim> interactingSims = gameObject.ReferenceList;
                    foreach (Sim interactingSim in interactingSims)
                    {
                        if (interactingSim.IsSelectable )
                        {
                            foundActiveHouseholdSim = true;
                        }
                    }
                }
                if( foundActiveHouseholdSim == false)
                { 
                    EndService(info);
                    return false;
                }
            }

            // While a moonlighting sim covers the object, no NPC is spawned and any current
            // service is left running.
            if (component.MoonlightingSim != null)
            {
                return false;
            }

            SimDescription simDescription = null;
            //do we have a selected sim?
            if (info.DesiredSimDescriptionID != 0)
            {
                SimDescription newDesiredSimDescription = SimDescription.Find(info.DesiredSimDescriptionID);
                if (mPool.Contains(newDesiredSimDescription))
                {
                    if (!IsSimAssignedTask(newDesiredSimDescription) && newDesiredSimDescription.CreatedSim == null)
                    {
                        simDescription = newDesiredSimDescription;
                    }
                }
                else
                {
                    simDescription = GetHireableSimDescriptions(1)[0];
                    SetWorker(gameObject, simDescription);
                }
            }


            //So we have a valid, unoccupied sim.... BUT is this a fresh assignment?
            if (info.Situation != null && IsServiceAssigned(SimDescription.Find(info.CurrentSimDescriptionID)))
            {
                // A worker still serving from an earlier spawn is kept when it already is the
                // desired sim, when nothing is selected, or when the selected sim is unavailable.
                // Only an available, different desired sim replaces it, and the old situation is
                // ended first.
                if (info.CurrentSimDescriptionID == info.DesiredSimDescriptionID || info.DesiredSimDescriptionID == 0 || simDescription == null)
                {
                    return false;
                }
                else
                {
                    EndService(info);//end old service
                }
            }

            if (simDescription == null)
            {
                // With no usable desired sim, the lot gets whichever sim the base service's
                // FindSimForAssignment picks.
                simDescription = FindSimForAssignment(assignedLot);
            }

            if (simDescription != null)
            {
                EnsureCorrectWorkOutfit(simDescription, info, assignedLot.ResortManager);
                createdSim = CreateSim(assignedLot, simDescription);
                // Greeting is decided by the sim's own service when it has one, and by
                // FakeMetaAutonomy otherwise.
                bool doesGreet = (createdSim.Service == null) ? FakeMetaAutonomy.Instance.NPCIsAutomaticallyGreeted(createdSim) : createdSim.Service.NPCIsAutomaticallyGreeted(createdSim);
                if (doesGreet)
                {
                    createdSim.GreetSimOnLot(assignedLot);
                }
                SetServiceNPCProperties(simDescription);

                // Created with cost 0 and no requesting sim. The sim and shift are recorded
                // whether or not a situation came back, but Situation is stored only when one did.
                situation = CreateSituation(assignedLot, createdSim, 0, ObjectGuid.InvalidObjectGuid);
                info.CurrentSimDescriptionID = simDescription.SimDescriptionId;
                info.CurrentShift = newShift;
                if (situation != null)
                {
                    info.Situation = situation;
                    situation.Immediate = true;
                }

                if (!IsRecurrent() || (IsMoveInService == true)) // do not make the service request if it is recurring one and already occuring
                {
                    MakeServiceRequest(assignedLot, false, ObjectGuid.InvalidObjectGuid);
                }
                return true;
            }
            return false;
        }

        protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
        {
            // The lot is ignored. The check rejects sims in situations that rule out meta
            // autonomy, and any sim already selected for some object, so pool picks such as
            // GetHireableSimDescriptions never offer a selected worker to another object.
            if (simDescription.CreatedSim != null && simDescription.CreatedSim.IsSimInSituationWhichRulesOutMetaAutonomy)
            {
                return false;
            }

            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in mWorkerInfo)
            {
                if (info.Value.DesiredSimDescriptionID == simDescription.SimDescriptionId)
                {
                    return false;
                }
            }

            return true;
        }

        public void RegisterObject(GameObject ownerObject)
        {
            // Registering an object twice keeps its existing record.
            if (!mWorkerInfo.ContainsKey(ownerObject.ObjectId))
            {
                mWorkerInfo.Add(ownerObject.ObjectId, new WorkerInfo());
            }
        }

        public static SetHoursDialog.Shifts GetShiftForTime(DateAndTime time)
        {
            // Example with the default hours: hour 0 gives Night (the shift that began the
            // previous evening), 5 gives Graveyard, 12 gives Day, and 20 gives Night.
            if (time.Hour < kGraveyardShiftStart)
            {
                return SetHoursDialog.Shifts.Night;
            }
            else if (time.Hour < kDayShiftStart)
            {
                return SetHoursDialog.Shifts.Graveyard;
            }
            else if (time.Hour < kNightShiftStart)
            {
                return SetHoursDialog.Shifts.Day;
            }
            else
            {
                return SetHoursDialog.Shifts.Night;
            }
        }

        public static float GetShiftDurationInHours(SetHoursDialog.Shifts shift)
        {
            float duration = 0;
            // Example with the defaults: Day is 17−9=8, Night is 24−17+1=8, and Graveyard is
            // 9−1=8. Unspecified, or any combined mask, falls through and returns 0.
            switch (shift)
            {
                case SetHoursDialog.Shifts.Day:
                    duration = kNightShiftStart - kDayShiftStart;
                    break;
                case SetHoursDialog.Shifts.Night:
                    duration = 24 - kNightShiftStart + kGraveyardShiftStart;
                    break;
                case SetHoursDialog.Shifts.Graveyard:
                    duration = kDayShiftStart - kGraveyardShiftStart;
                    break;
            }
            return duration;
        }

        public void UnregisterObject(GameObject ownerObject)
        {
            UnregisterObject(ownerObject.ObjectId);
        }


        public List<SimDescription> GetHireableSimDescriptions(int numDesired)
        {
            List<SimDescription> ret = new List<SimDescription>();
            List<SimDescription> unassignedSims = new List<SimDescription>();

            // Gathers idle, unselected, uninstantiated pool sims. New pool NPCs, with their aging
            // counter reset, are added until there are at least numDesired. A null from
            // CreateNewNPCForPool is not counted, so creation continues.
            foreach (SimDescription desc in mPool)
            {
                if (!IsSimAssignedTask(desc) && CanSimBeAssignedToLot(desc, null) && desc.CreatedSim == null)
                {
                    unassignedSims.Add(desc);
                }
            }

            while (numDesired > unassignedSims.Count)
            {
                SimDescription workerDesc = CreateNewNPCForPool(null);
                if (workerDesc != null)
                {
                    workerDesc.AgingYearsSinceLastAgeTransition = 0;
                    AddSimToPool(workerDesc);
                    unassignedSims.Add(workerDesc);
                }
            }

            // Picks numDesired entries at random without repeats, so for numDesired of 1 or more
            // the result is non-empty; callers index [0] on this basis.
            while (ret.Count < numDesired && unassignedSims.Count > 0)
            {
                SimDescription desc = RandomUtil.GetRandomObjectFromList<SimDescription>(unassignedSims);
                ret.Add(desc);
                unassignedSims.Remove(desc);
            }

            return ret;
        }

        public void SetWorker(IGameObject gameObject, SimDescription newWorker)
        {
            // ignore if Worldbuilders are doing the work
            if (World.IsEditInGameFromWBMode())
                return;

            // The indexer throws if the object was never registered.
            WorkerInfo info = mWorkerInfo[gameObject.ObjectId];
            if (info.DesiredSimDescriptionID != newWorker.SimDescriptionId)
            {
                // A new selection clears the custom-uniform flag. GetHireableSimDescriptions(3) is
                // called only to top up the pool to at least three idle unselected sims; its
                // result is discarded.
                info.DesiredSimDescriptionID = newWorker.SimDescriptionId;
                info.IsUsingCustomUniform = false;
                GetHireableSimDescriptions(3);
            }
        }

        public bool IsSimWorkingOnObject(Sim sim, IGameObject gameObject)
        {
            WorkerInfo info;
            // Compares with the sim actually on shift, not the selected one.
            return mWorkerInfo.TryGetValue(gameObject.ObjectId, out info) && info.CurrentSimDescriptionID == sim.SimDescription.SimDescriptionId;
        }

        public GameObject GetObjectSimIsWorkingOn(Sim sim)
        {
            ulong id = sim.SimDescription.SimDescriptionId;
            // Returns the object for the first record, in dictionary order, whose on-shift sim
            // matches.
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> pair in mWorkerInfo)
            {
                WorkerInfo info = pair.Value;
                if (info.CurrentSimDescriptionID == id)
                {
                    return GameObject.GetObject(pair.Key);
                }
            }

            return null;
        }

        public Sim GetWorker(IGameObject gameObject)
        {
            WorkerInfo info;
            if (mWorkerInfo.TryGetValue(gameObject.ObjectId, out info))
            {
                // Returns the instantiated sim for the current shift, or null when no sim is on
                // shift or the sim is not created.
                SimDescription sd = SimDescription.Find(info.CurrentSimDescriptionID);
                if (sd != null)
                {
                    return sd.CreatedSim;
                }
            }

            return null;
        }

        public SimDescription GetAssignedWorker(IGameObject gameObject)
        {
            WorkerInfo info;
            if (mWorkerInfo.TryGetValue(gameObject.ObjectId, out info))
            {
                // Returns the selected worker even when that sim is off shift or not instantiated.
                if (info.DesiredSimDescriptionID != 0)
                {
                    return SimDescription.Find(info.DesiredSimDescriptionID);
                }
            }

            return null;
        }

        public void SetIsUsingCustomUniform(ulong descriptionId)
        {
            // Only the first record, in dictionary order, whose selected worker matches is marked.
            // IsUsingCustomUniform below reads the first match in the same way.
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in mWorkerInfo)
            {
                if (info.Value.DesiredSimDescriptionID == descriptionId)
                {
                    info.Value.IsUsingCustomUniform = true;
                    break;
                }
            }
        }

        public bool IsUsingCustomUniform(ulong id)
        {
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in mWorkerInfo)
            {
                if (info.Value.DesiredSimDescriptionID == id)
                {
                    return info.Value.IsUsingCustomUniform;
                }
            }

            return false;
        }

        public void SetAssignedWorkerUniformIndex(ulong descriptionId, int index, bool clearCustomOutfit)
        {
            // Check all staffed objects to see if one has the same worker selected.
            WorkerInfo workerInfo = null;
            // Assigning the index also marks it initialized, so EnsureCorrectWorkOutfit will no
            // longer replace it with the resort manager's index.
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in mWorkerInfo)
            {
                workerInfo = info.Value;
                if (workerInfo.DesiredSimDescriptionID == descriptionId)
                {
                    workerInfo.AssignedUniformIndex = index;
                    if (clearCustomOutfit)
                    {
                        workerInfo.IsUsingCustomUniform = false;
                    }
                    break;
                }
            }
        }

        public void SetAssignedWorkerUniformForObject(ObjectGuid guid, int index, bool clearCustomOutfit)
        {
            WorkerInfo workerInfo = null;
            // The per-object version of the method above. Unknown object ids are ignored.
            if (mWorkerInfo.TryGetValue(guid, out workerInfo))
            {
                workerInfo.AssignedUniformIndex = index;
                if (clearCustomOutfit)
                {
                    workerInfo.IsUsingCustomUniform = false;
                }
            }
        }

        // Replace selected workers who are no longer valid,
        // e.g. those who are no longer in the pool.
        public void ValidateWorkersInternal(bool removeOld)
        {
            // ignore if Worldbuilders are doing the work
            if (World.IsEditInGameFromWBMode())
                return;

            // Pruning runs first, so the replacement pass below works against the reduced pool.
            if (removeOld)
            {
                CheckIfSimsShouldBeRemovedFromPool();
            }

            // Each record whose selected sim no longer exists, or has left the pool, gets a random
            // hireable sim. Asking for four also tops the pool up. Only record fields change
            // during the loop, never the dictionary itself, so enumeration stays valid.
            foreach (KeyValuePair<ObjectGuid, WorkerInfo> info in mWorkerInfo)
            {
                SimDescription sim = SimDescription.Find(info.Value.DesiredSimDescriptionID);
                if (sim == null || !mPool.Contains(sim))
                {
                    info.Value.DesiredSimDescriptionID = GetHireableSimDescriptions(4)[0].SimDescriptionId;
                }
            }
        }

        void UnregisterObject(ObjectGuid ownerObjectID)
        {
            WorkerInfo info;
            // Service is ended before the record is removed, so a worker still on shift is sent
            // away rather than left orphaned.
            if (mWorkerInfo.TryGetValue(ownerObjectID, out info))
            {
                EndService(info);
                mWorkerInfo.Remove(ownerObjectID);
            }
        }

        void EndService(WorkerInfo info)
        {
            // Nothing happens unless a situation is recorded. The sim is told to leave only if it
            // is still assigned to the service, but the record is cleared in every case, so the
            // next FindAssignment treats the object as unstaffed.
            if (info.Situation != null)
            {
                SimDescription simDescription = SimDescription.Find(info.CurrentSimDescriptionID);
                if (simDescription != null)
                {
                    if (IsServiceAssigned(simDescription))
                    {
                        info.Situation.SetToLeave();
                    }
                }

                info.Situation = null;
                info.CurrentSimDescriptionID = 0;
                info.CurrentShift = SetHoursDialog.Shifts.Unspecified;
            }
        }

        protected override ServiceTuning Tuning
        {
            get { return kServiceTuning; }
        }

        public static Service.ServiceTuning GetServiceTuning
        {
            get { return kServiceTuning; }
        }

        /// <summary>
        /// Virtual so the bar subclass can supply its own uniform arrays. EnsureCorrectWorkOutfit
        /// reads the tuning through this property.
        /// </summary>
        public virtual OutfitTuning WorkerOutfitTuning
        {
            get
            {
                return kOutfitTuning;
            }
        }
    }

    /// <summary>
    /// Situation for a spawned resort worker. It holds the role and keeps motives maxed and frozen,
    /// and it moves from routing to the Working state, which adds the work motive.
    /// </summary>
    public class ResortWorkerSituation : ServiceSituation
    {
        public ResortWorkerSituation()
            : base()
        {
        }

        public ResortWorkerSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            worker.AssignRole(this);
            Worker.Autonomy.Motives.MaxEverything();
            // The empty exception list means decay is frozen for every motive.
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] {}); 
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            // RouteToLot is given Working as the state to enter after routing. The switch to the
            // service outfit is scheduled right after.
            SetState(new RouteToLot<ResortWorkerSituation, Working>(this));
            ScheduleSwitchWorkerToServiceOutfit();
        }

        public override string NotEnoughFundsMessage()
        {
            return "Gameplay/Services/Rep:NotEnoughFunds";
        }

        public override void SetToLeave()
        {
            SetState(new LeaveLot<ResortWorkerSituation>(this));
        }

        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            base.SetToFire(serviceSim, firer);
        }


        public override void EndService()
        {
            // Restores motives and detaches the sim from the service. mDestroyWorkerOnExit is
            // cleared before Exit is called.
            RestoreMotives();
            Worker.Service = null;
            mDestroyWorkerOnExit = false;
            Exit();
        }

        /// <summary>
        /// While this state is active, the worker has RolePerformObjectService as both a motive and
        /// its work motive. CleanUp undoes both changes that Init made.
        /// </summary>
        public class Working : ChildSituation<ResortWorkerSituation>
        {
            private Working()
            {
            }

            public Working(ResortWorkerSituation parent)
                : base(parent)
            {
            }

            public override void Init(ResortWorkerSituation parent)
            {
                
                parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.RolePerformObjectService);
                parent.Worker.WorkMotive = CommodityKind.RolePerformObjectService;
                
            }
            
            protected override void CleanUp()
            {
                Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.RolePerformObjectService);
                Parent.Worker.WorkMotive = CommodityKind.None;
                base.CleanUp();
            }
        }
    }

    /// <summary>
    /// Bartender variant with its own singleton, uniform tuning and service type. The base
    /// constructor runs first but leaves sResortWorker untouched for this type, and both
    /// constructors drain the shared delayed-registration queue.
    /// </summary>
    public class ResortWorkerBar : ResortWorker
    {
        static ResortWorker sResortBartender = null;

        [Tunable]
        static OutfitTuning kBarOutfitTuning = new OutfitTuning();

        public override OutfitTuning WorkerOutfitTuning
        {
            get
            {
                return kBarOutfitTuning;
            }
        }
        
        public ResortWorkerBar()
        {
            sResortBartender = this;
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.ResortworkerBar; }
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            base.SetTraits(simDescription);
            // AddElement may return null. When it doesn't, the new bartending skill is forced
            // straight to its maximum level.
            Sims3.Gameplay.Skills.Skill skill = simDescription.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.Bartending);
            if (skill != null)
            {
                skill.ForceSkillLevelUp(skill.MaxSkillLevel);
            }
        }

        /// <summary>
        /// Hides the base Create and mirrors it for the bar service type. Inside this class,
        /// DestroyResortWorker resolves to the bar's own hiding version, so only the bartender
        /// singleton is torn down.
        /// </summary>
        public new static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.ResortworkerBar))
            {
                if (sResortBartender == null)
                {
                    new ResortWorkerBar();
                }
                else
                {
                    sResortBartender.PostLoadFixup();
                }
            }
            else
            {
                DestroyResortWorker();
            }
        }

       public new static void Destroy()
        {
            DestroyResortWorker();
        }

        static new void DestroyResortWorker()
        {
            Service.Destroy(sResortBartender);
            sResortBartender = null;
        }

        public new static void ValidateWorkers()
        {
            // Requires Create to have made a bar instance. Validation runs with pool pruning
            // enabled.
            sResortBartender.ValidateWorkersInternal(true);
        }

        /// <summary>
        /// Returns the bar singleton, typed as ResortWorker.
        /// </summary>
        public new static ResortWorker ResortBartender
        {
            get
            {
                return sResortBartender;
            }
        }
    }
}
