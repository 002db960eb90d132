/*
 * Runs the resort maintenance service NPC: it decides when a resort lot needs another worker, sets
 * up each created worker's skills, traits and flags, and dresses the worker in a uniform before
 * assignment. Uniform choices are kept in a two-level map from sim description id to lot id to
 * WorkerInfo. The SetWorkerOutfit overloads, CleanWorkerOutfit and
 * SetAssignedWorkerUniformIndexForAllOnLot write that map, and FindSimForAssignment reads it.
 * FindSimForAssignment also drops map entries for sims no longer in the service pool and uncaches
 * their stored outfits. The low, medium and high tiers each keep their own singleton and tuning
 * objects and supply them through the abstract tuning properties.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Entertainment;

namespace Sims3.Gameplay.Services
{
    public abstract partial class ResortMaintenance : Service
    {
        /// <summary>
        /// One worker's uniform settings for one lot. It holds a uniform index into the outfit
        /// tuning, a custom built outfit, or both. The initialized flag tells an index that was set
        /// apart from the default -1.
        /// </summary>
        [PersistableAttribute]
        public class WorkerInfo
        {
            #region Attributes

            /// <summary>
            /// Only the AssignedUniformIndex setter and the index constructor set this.
            /// FindSimForAssignment reads it to decide whether to copy the resort manager's index
            /// into this record.
            /// </summary>
            private Boolean mAssignedUniformIndexInitialized = false;
            public Boolean AssignedUniformIndexInitialized
            {
                get { return mAssignedUniformIndexInitialized; }
            }
            /// <summary>
            /// Stays -1 until set. A record made only from a custom outfit keeps -1 with the flag
            /// false.
            /// </summary>
            private int mAssignedUniformIndex = -1;
            public int AssignedUniformIndex
            {
                get { return mAssignedUniformIndex; }
                // Any write, even of -1, marks the index as initialized.
                set { mAssignedUniformIndex = value; mAssignedUniformIndexInitialized = true; }
            }
            /// <summary>
            /// The cached custom uniform; null means the index decides the uniform. Uncache is
            /// called on it before it is replaced or dropped.
            /// </summary>
            public SimOutfit Outfit;

            #endregion

            #region Constructor
            /// <summary>
            /// Creates an empty worker info with no assigned uniform index.
            /// </summary>
            public WorkerInfo()
            {
            }

            /// <summary>
            /// Initializes a standard worker info for adding when the worker is created.
            /// In this mode the worker info will contain a default outfit index,
            /// but not actually store an assigned SimOutfit for the worker's uniform.
            /// </summary>
            /// <param name="outfitIndex">The initial outfit to wear.</param>
            public WorkerInfo(int outfitIndex)
            {
                this.mAssignedUniformIndex = outfitIndex;
                mAssignedUniformIndexInitialized = true;
            }

            /// <summary>
            /// Initializes a worker info that stores a worker's custom uniform.
            /// </summary>
            /// <param name="outfit">The custom uniform.</param>
            public WorkerInfo(SimOutfit outfit)
            {
                // Leaves the index at -1 and uninitialized. While Outfit is set,
                // FindSimForAssignment builds from the outfit and does not read the index.
                this.Outfit = outfit;
            }
            #endregion

            /// <summary>
            /// True whenever Outfit is non-null, whatever the index holds.
            /// </summary>
            public bool HasCustomUniform
            {
                get { return Outfit != null; }
            }
        }

        #region Tuning

        /// <summary>
        /// Per-tier tuning values; each concrete tier class holds one instance in a tunable static
        /// field.
        /// </summary>
        public class ResortMaintenanceTuningClass
        {
            [TunableComment("odds of goofing off (0-1)")]
            public float kGoofOffOdds = 0f;
            [TunableComment("Min Handiness Skil")]
            public int kMinHandinessSkill = 5;
            [TunableComment("Max Handiness Skil")]
            public int kMaxHandinessSkill = 10;
            [TunableComment("Min time between fix vs. goofoff checks (in minutes)")]
            public float kMinGoofCheckTimeTime = 30f;
            [TunableComment("Max time between fix vs. goofoff checks (in minutes)")]
            public float kMaxGoofCheckTimeTime = 60f;
            [TunableComment("Min length of time (in hours) that resortmaintenance will be out for before leaving")]
            public float kMinFixingTime = 4f;
            [TunableComment("Max length of time (in hours) that resortmaintenance will be out for before leaving")]
            public float kMaxFixingTime = 4f;
            [TunableComment("maximum time to goof off in hours")]
            public float kMaxGoofOffTime = 4f;
        }

        // Stores the settings for the worker's uniform(s), per sim description and lot.
        private Dictionary<ulong, Dictionary<ulong, WorkerInfo>> mWorkerInfos = new Dictionary<ulong, Dictionary<ulong, WorkerInfo>>();

        /// <summary>
        /// Each tier returns its own static tuning object, so the shared logic here reads values
        /// for that tier.
        /// </summary>
        public abstract ResortMaintenanceTuningClass ResortMaintenanceTuning
        {
            get;
        }

        /// <summary>
        /// Passed to ResortWorker.GetOutfitKeyForIndex to turn a uniform index into an outfit key.
        /// </summary>
        public abstract ResortWorker.OutfitTuning WorkerOutfitTuning
        {
            get;
        }
        #endregion

        public ResortMaintenance()
        {
        }

        #region Service Implementation
        /// <summary>
        /// True only when the lot has an active request asking for more sims than are already
        /// assigned. For example, mNumSims 2 with 1 assigned gives true, and with 2 assigned gives
        /// false. A lot with no request entry never needs assignment.
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            ServiceRequest requestInfo = default(ServiceRequest);
            if (mLotsRequested.TryGetValue(lot.LotId, out requestInfo))
            {
                if ((requestInfo.mbRequested) && (requestInfo.mNumSims > NumSimsAssignedToLot(lot)))
                {
                    return true;
                }
            }
            return false;
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost,
                                                           ObjectGuid requestingSim)
        {
            // requestingSim is not used; the situation gets only the service, lot, sim and cost.
            return new ResortMaintenanceSituation(this, assignedLot, createdSim, cost);
        }

        public override void UpdateCreatedSim(Sim sim)
        {
            // Gives the new worker a random handiness level drawn between the tier's min and max,
            // which are 5 and 10 by default.
            ResortMaintenanceTuningClass tuning = ResortMaintenanceTuning;

            Skill skill = sim.SkillManager.AddElement(SkillNames.Handiness);
            int handinessSkill = RandomUtil.GetInt(tuning.kMinHandinessSkill, tuning.kMaxHandinessSkill);
            for (int i = 0; i < handinessSkill; ++i)
            {
                // Each pass forces one level-up, so a draw of 7 adds seven levels.
                skill.ForceGainPointsForLevelUp();
            }
        }

        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            // Motives don't decay, the sim may die on the job, can marry and be contacted, and
            // cannot start fires.
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = true;
            simDescription.Marryable = true;
            simDescription.CanStartFires = false;
            simDescription.Contactable = true;
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            // handy trait is a must
            simDescription.TraitManager.AddElement(TraitNames.Handy);
            // Handy, Neat and Brave go to every worker, and the hidden MakesNoMesses trait is
            // added on top.
            simDescription.TraitManager.AddElement(TraitNames.Neat);
            simDescription.TraitManager.AddElement(TraitNames.Brave);
            // make them always neat
            simDescription.TraitManager.AddHiddenElement(TraitNames.MakesNoMesses);
            List<TraitNames> traitList = new List<TraitNames>(new TraitNames[] {
                                                                   TraitNames.Grumpy,
                                                                   TraitNames.GreenThumb,
                                                                   TraitNames.Workaholic,
                                                                   TraitNames.Clumsy,
                                                                   TraitNames.LovesTheOutdoors
                                                               });
            // Picks one trait from the five candidates. Because each pick is removed from the
            // list, raising the loop count would never pick the same trait twice.
            for (int i = 0; i < 1; ++i)
            {
                TraitNames trait = RandomUtil.GetRandomObjectFromList(traitList);
                simDescription.TraitManager.AddElement(trait);
                traitList.Remove(trait);
            }
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "ResortMaintenance Service";
        }

        public override List<CommodityKind> ServiceMotives
        {
            get
            {
                // Builds a new single-entry list on every get, so a caller's changes do not carry
                // over to the next get.
                return new List<CommodityKind>(new CommodityKind[] { CommodityKind.BeResortMaintenance });
            }
        }
        #endregion

        #region Uniform

        /// <summary>
        /// Lets the base class pick a pooled worker for the lot, then puts its uniform on it before
        /// returning it. Along the way it prunes WorkerInfo maps for sims that have left the pool.
        /// If the lot has no resort manager, it returns null even when the base found a sim.
        /// </summary>
        protected override SimDescription FindSimForAssignment(Lot lot)
        {
            SimDescription sim = base.FindSimForAssignment(lot);

            // Clean WorkerInfo for unassigned SimDescriptions
            List<ulong> simDescIdsToClean = new List<ulong>();

            // Track if an uniform has already been built and cached for the SimDescription
            // we found above in our search of available resort maintenance.
            bool cachedSimUniform = false;

            ResortManager resortManager = lot.ResortManager;
            if (resortManager == null) {
                // Returning here skips the pool pruning and all uniform work below.
                return null;
            }
            // Have to do this here, so we don't necessarily update the persisted value in the ResortManager
            // for every worker.  (We only want to do that for workers we're actually using, obviously).
            int assignedServiceUniform = resortManager.AssignedUniformIndex;

            // One pass over every tracked sim. Ids outside the pool are queued for removal, and
            // the id of the chosen sim decides where its uniform for this lot comes from. For
            // example, a manager index of 2 and a stored index of 0 give 0.
            foreach (KeyValuePair<ulong, Dictionary<ulong, WorkerInfo>> workerInfoLists in mWorkerInfos)
            {
                ulong simDescId = workerInfoLists.Key;

                // Check the simDescription ID is in our pool
                bool simDescIdNotInPool = false;
                // The flag becomes true when the id is found in the pool, so the branch below runs
                // for ids that are absent.
                foreach (SimDescription simDesc in mPool)
                {
                    if (simDesc.SimDescriptionId == simDescId)
                    {
                        simDescIdNotInPool = true;
                        break;
                    }
                }

                if (!simDescIdNotInPool)
                {
                    // Remove outfits cached for simDescription IDs we didn't find in the pool
                    // before adding it to the list of IDs we're going to clean.
                    foreach (KeyValuePair<ulong, WorkerInfo> workerInfoList in workerInfoLists.Value)
                    {
                        SimOutfit simUniform = workerInfoList.Value.Outfit;
                        if (simUniform != null)
                        {
                            simUniform.Uncache();
                        }
                    }
                    // Removal waits until the loop ends, since mWorkerInfos cannot be changed
                    // while it is being enumerated.
                    simDescIdsToClean.Add(simDescId);
                }
                else if (simDescId == sim.SimDescriptionId) //We found a match
                {
                    WorkerInfo lotWorkerInfo;
                    // With no entry for this lot, the resort manager's index stays in force.
                    if (workerInfoLists.Value.TryGetValue(lot.LotId, out lotWorkerInfo))
                    {
                        if (lotWorkerInfo.Outfit != null)
                        {
                            // The custom uniform is stored in the worker info but has not
                            // been built for this sim yet.

                            // Build the outfit and store it
                            SimBuilder cachedUniform = new SimBuilder();
                            cachedUniform.Clear();
                            cachedUniform.UseCompression = true;
                            cachedUniform.Age = sim.Age;
                            OutfitUtils.SetOutfit(cachedUniform, lotWorkerInfo.Outfit, sim);
                            // Builds the model at once, and the zero sleep yields to the simulator
                            // before the result is cached under a key made from the sim's full
                            // name.
                            cachedUniform.BuildModel(0);
                            Simulator.Sleep(0);
                            ResourceKey cachedUniformKey = cachedUniform.CacheOutfit("ResortMaintenanceOutfit" + sim.FullName);

                            // Remove the old WorkClothes
                            sim.RemoveOutfit(OutfitCategories.Career, 0, true);
                            // The new cached outfit fills career slot 0, which the removal above
                            // emptied.
                            SimOutfit cached = new SimOutfit(cachedUniformKey);

                            // Populate the SimOutfit with the new cached uniform
                            sim.AddOutfit(cached, OutfitCategories.Career, 0);
                            // Marks the uniform as already applied, so the index lookup below is
                            // skipped.
                            cachedSimUniform = true;
                        }
                        else
                        {
                            // Since we already had work created we can synchronize with the
                            // intialized uniform.
                            if (!lotWorkerInfo.AssignedUniformIndexInitialized)
                            {
                                // Copies the manager's index into the record on first use. Later
                                // lookups for this sim and lot keep that value even if the
                                // manager's index changes, until SetWorkerOutfit or
                                // SetAssignedWorkerUniformIndexForAllOnLot sets it again.
                                lotWorkerInfo.AssignedUniformIndex = resortManager.AssignedUniformIndex;
                            }
                            assignedServiceUniform = lotWorkerInfo.AssignedUniformIndex;
                        }
                    }
                }
            }
            // Remove useless WorkerInfo
            foreach (ulong id in simDescIdsToClean)
            {
                mWorkerInfos.Remove(id);
            }

            // Is does not look cached.  So lets look up the outfit in our xml
            if (!cachedSimUniform)
            {
                //This is the string ID to look up the outfit in our xml
                String outfitIndexString = ResortWorker.GetOutfitKeyForIndex(ServiceType.ToString(), WorkerOutfitTuning, sim, assignedServiceUniform);

                // Get the everyday outfit of the sim as the base for the uniform.
                SimOutfit originalWork = sim.GetOutfit(OutfitCategories.Everyday, 0);
                // The outfit key depends on the service type, the outfit tuning, the sim and the
                // chosen index. The uniform is layered over the sim's first everyday outfit.
                SimOutfit workUniform;
                SimOutfit currentWork;
                // Time to load the uniform in our xml and replace the work clothes that we just created.
                if (OutfitUtils.TryGenerateSimOutfit(outfitIndexString, ProductVersion.EP10, out workUniform) &&
                    OutfitUtils.TryApplyUniformToOutfit(originalWork, workUniform, sim, outfitIndexString, out currentWork))
                {
                    // The career outfit is replaced only when generating the uniform and applying
                    // it both succeed. If either fails, the sim keeps whatever career outfits it
                    // already had.
                    sim.AddOutfit(currentWork, OutfitCategories.Career, true);
                    // Make sure that the sim only has the one 'default' outfit in that category
                    for (int i = sim.GetOutfitCount(OutfitCategories.Career) - 1; i >= 1; i--) {
                        // Walks down from the last index to 1 so earlier indices stay valid during
                        // removal. With three career outfits it removes index 2, then index 1,
                        // leaving index 0.
                        sim.RemoveOutfit(OutfitCategories.Career, i, true);
                    }
                }
            }
            // Returns the base's choice, with its wardrobe changed or left as is when no uniform
            // could be made.
            return sim;
        }

        /// <summary>
        /// Builds and caches the given outfit for this sim and lot, replacing any earlier custom
        /// uniform for that pair. The cache key uses the sim description id, and the stored index
        /// and its initialized flag are left as they were.
        /// </summary>
        public void SetWorkerOutfit(SimDescription simDesc, ulong lotId, SimOutfit outfit) {
            ulong simDescId = simDesc.SimDescriptionId;

            // Build the outfit and store it
            SimBuilder cachedUniform = new SimBuilder();
            cachedUniform.Clear();
            cachedUniform.UseCompression = true;
            cachedUniform.Age = simDesc.Age;
            OutfitUtils.SetOutfit(cachedUniform, outfit, simDesc);
            cachedUniform.BuildModel(0);
            Simulator.Sleep(0);
            ResourceKey cachedUniformKey = cachedUniform.CacheOutfit("ResortMaintenanceOutfit" + simDescId);
            SimOutfit cachedOutfit = new SimOutfit(cachedUniformKey);

            Dictionary<ulong, WorkerInfo> resortPersistInfo;
            // Three cases: an existing record for the lot gets its outfit swapped, a known sim
            // with a new lot gets a new record, and an unknown sim gets a new inner map.
            if (mWorkerInfos.TryGetValue(simDescId, out resortPersistInfo)) {
                WorkerInfo info;
                if (resortPersistInfo.TryGetValue(lotId, out info)) {
                    // Uncache the previous custom uniform before replacing it.
                    if (info.Outfit != null) {
                       info.Outfit.Uncache();
                    }
                    info.Outfit = cachedOutfit;
                } else {
                    // Her we do not have a WorkerInfo for the lot, so make a new one with just custom uniform
                    resortPersistInfo.Add(lotId, new WorkerInfo(cachedOutfit));
                }
            } else {
            // Here there was no WorkerInfo for the resort worker, so we make a new one for the whole Dictionary
                resortPersistInfo = new Dictionary<ulong, WorkerInfo>();
                resortPersistInfo.Add(lotId, new WorkerInfo(cachedOutfit));
                mWorkerInfos.Add(simDescId, resortPersistInfo);
            }
        }

        /// <summary>
        /// Sets the uniform index for this sim and lot and creates records as needed.
        /// clearCustomOutfit only affects an existing record, since new records carry no outfit.
        /// With clearCustomOutfit false, a stored custom uniform stays and still wins in
        /// FindSimForAssignment.
        /// </summary>
        public void SetWorkerOutfit(SimDescription simDesc, ulong lotId, int outfitIndex, bool clearCustomOutfit) {
            ulong simDescId = simDesc.SimDescriptionId;

            Dictionary<ulong, WorkerInfo> resortPersistInfo;
            if (mWorkerInfos.TryGetValue(simDescId, out resortPersistInfo)) {
                WorkerInfo info;
                if (resortPersistInfo.TryGetValue(lotId, out info)) {
                    // If we already have a WorkerInfo for the custom uniform, then just update its index
                    info.AssignedUniformIndex = outfitIndex;
                    if (clearCustomOutfit) {
                        // Remove the outfit bytes to save memory.
                        if (info.Outfit != null) {
                            info.Outfit.Uncache();
                            info.Outfit = null;
                        }
                    }
                } else {
                    resortPersistInfo.Add(lotId, new WorkerInfo(outfitIndex));
                }

            } else {
                // Here we do not have a resort worker, so make a new dictionary and
                // make a new WorkerInfo since we do not have one
                resortPersistInfo = new Dictionary<ulong, WorkerInfo>();
                resortPersistInfo.Add(lotId, new WorkerInfo(outfitIndex));
                mWorkerInfos.Add(simDescId, resortPersistInfo);
            }
        }

        /// <summary>
        /// Forgets this sim's settings for one lot and uncaches its custom uniform. An unknown sim
        /// or lot leaves the map unchanged.
        /// </summary>
        public void CleanWorkerOutfit(SimDescription simDesc, ulong lotId) {
            ulong simDescId = simDesc.SimDescriptionId;

            Dictionary<ulong, WorkerInfo> resortPersistInfo;
            if (mWorkerInfos.TryGetValue(simDescId, out resortPersistInfo)) {
                WorkerInfo info;
                if (resortPersistInfo.TryGetValue(lotId, out info)) {
                    if (info.Outfit != null) {
                        // It is important to uncache the sim outfit to clear out each uniform
                        info.Outfit.Uncache();
                    }
                }
                // Runs even when the lot had no entry, in which case Dictionary.Remove does
                // nothing.
                resortPersistInfo.Remove(lotId);
                // If this was the only outfit info for this worker, remove that too
                if (resortPersistInfo.Count == 0) {
                    // A sim with no lots left loses its entry entirely rather than keeping an
                    // empty map.
                    mWorkerInfos.Remove(simDescId);
                }
            }
        }

        /// <summary>
        /// True only when a record exists for both the sim and the lot and holds an outfit; an
        /// index alone does not count.
        /// </summary>
        public bool IsUsingCustomUniform(SimDescription simDesc, ulong lotId) {
            ulong simDescId = simDesc.SimDescriptionId;

            Dictionary<ulong, WorkerInfo> resortPersistInfo;
            WorkerInfo info;
            if (mWorkerInfos.TryGetValue(simDescId, out resortPersistInfo)) {
                if (resortPersistInfo.TryGetValue(lotId, out info)) {
                    if (info.HasCustomUniform) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the index on existing records for this lot across all sims and marks each one as
        /// initialized. Sims without a record for the lot do not get one. Custom outfits are
        /// untouched, so they keep priority.
        /// </summary>
        public void SetAssignedWorkerUniformIndexForAllOnLot(ulong lotID, int index) {
            if (mWorkerInfos == null) {
                return;
            }

            foreach (KeyValuePair<ulong, Dictionary<ulong, WorkerInfo>> entry in mWorkerInfos) {
                {
                    WorkerInfo workerInfo = null;
                    if (entry.Value.TryGetValue(lotID, out workerInfo)) {
                        workerInfo.AssignedUniformIndex = index;
                    }
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Low tier: keeps its singleton and its tunable objects in its own statics, separate from
    /// those of the medium and high tiers.
    /// </summary>
    public class ResortMaintenanceLow : ResortMaintenance
    {
        static ResortMaintenance sResortMaintenance;

        #region Tuning
        [Tunable]
        static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable]
        static ResortMaintenanceTuningClass kResortMaintenanceTuning = new ResortMaintenanceTuningClass();
        [Tunable]
        static ResortWorker.OutfitTuning kOutfitTuning = new ResortWorker.OutfitTuning();
        #endregion

        #region Constructors
        public ResortMaintenanceLow()
        {
            // The constructor registers the instance, so Create only has to call new.
            ResortMaintenanceLow.sResortMaintenance = this;
        }

        /// <summary>
        /// When the tier is valid for the current world, Create makes the instance on the first
        /// call and runs PostLoadFixup on later calls. Otherwise it destroys the existing instance.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.ResortMaintenanceLow))
            {
                if (sResortMaintenance == null)
                {
                    new ResortMaintenanceLow();
                }
                else
                {
                    sResortMaintenance.PostLoadFixup();
                }
            }
            else
            {
                DestroyResortMaintenance();
            }
        }

        public static void Destroy()
        {
            DestroyResortMaintenance();
        }

        private static void DestroyResortMaintenance()
        {
            // Hands the current instance to Service.Destroy and then clears the reference, so a
            // later Create builds a new instance.
            Service.Destroy(sResortMaintenance);
            sResortMaintenance = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until Create or the constructor has run, and null again after Destroy.
        /// </summary>
        public static ResortMaintenance Instance
        {
            get
            {
                return sResortMaintenance;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.ResortMaintenanceLow;
            }
        }

        protected override ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }
        /// <summary>
        /// Static access to the same tuning object that the Tuning override returns.
        /// </summary>
        public static ServiceTuning GetServiceTuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public override ResortMaintenanceTuningClass ResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }
        public static ResortMaintenanceTuningClass GetResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }

        public override ResortWorker.OutfitTuning WorkerOutfitTuning {
            get { return kOutfitTuning; }
        }
        #endregion
    }

    /// <summary>
    /// Medium tier: same structure as the low tier, with its own singleton, tunables and service
    /// type.
    /// </summary>
    public class ResortMaintenanceMedium : ResortMaintenance
    {
        static ResortMaintenance sResortMaintenance;

        #region Tuning
        [Tunable]
        static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable]
        static ResortMaintenanceTuningClass kResortMaintenanceTuning = new ResortMaintenanceTuningClass();
        [Tunable]
        static ResortWorker.OutfitTuning kOutfitTuning = new ResortWorker.OutfitTuning();
        #endregion

        #region Constructors
        public ResortMaintenanceMedium()
        {
            ResortMaintenanceMedium.sResortMaintenance = this;
        }

        /// <summary>
        /// Makes the same create, fixup or destroy choice as the low tier, checked against
        /// ServiceType.ResortMaintenanceMedium.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.ResortMaintenanceMedium))
            {
                if (sResortMaintenance == null)
                {
                    new ResortMaintenanceMedium();
                }
                else
                {
                    sResortMaintenance.PostLoadFixup();
                }
            }
            else
            {
                DestroyResortMaintenance();
            }
        }

        public static void Destroy()
        {
            DestroyResortMaintenance();
        }

        private static void DestroyResortMaintenance()
        {
            Service.Destroy(sResortMaintenance);
            sResortMaintenance = null;
        }
        #endregion

        #region Properties
        public static ResortMaintenance Instance
        {
            get
            {
                return sResortMaintenance;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.ResortMaintenanceMedium;
            }
        }

        protected override ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }
        public static ServiceTuning GetServiceTuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public override ResortMaintenanceTuningClass ResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }
        public static ResortMaintenanceTuningClass GetResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }

        public override ResortWorker.OutfitTuning WorkerOutfitTuning {
            get { return kOutfitTuning; }
        }
        #endregion
    }

    /// <summary>
    /// High tier: same structure again, keyed to ServiceType.ResortMaintenanceHigh.
    /// </summary>
    public class ResortMaintenanceHigh : ResortMaintenance
    {
        static ResortMaintenance sResortMaintenance;

        #region Tuning
        [Tunable]
        static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable]
        static ResortMaintenanceTuningClass kResortMaintenanceTuning = new ResortMaintenanceTuningClass();
        [Tunable]
        static ResortWorker.OutfitTuning kOutfitTuning = new ResortWorker.OutfitTuning();
        #endregion

        #region Constructors
        public ResortMaintenanceHigh()
        {
            ResortMaintenanceHigh.sResortMaintenance = this;
        }

        /// <summary>
        /// Creates the instance on the first valid call, runs PostLoadFixup afterwards, and
        /// destroys it when the world does not allow this tier.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.ResortMaintenanceHigh))
            {
                if (sResortMaintenance == null)
                {
                    new ResortMaintenanceHigh();
                }
                else
                {
                    sResortMaintenance.PostLoadFixup();
                }
            }
            else
            {
                DestroyResortMaintenance();
            }
        }

        public static void Destroy()
        {
            DestroyResortMaintenance();
        }

        private static void DestroyResortMaintenance()
        {
            Service.Destroy(sResortMaintenance);
            sResortMaintenance = null;
        }
        #endregion

        #region Properties
        public static ResortMaintenance Instance
        {
            get
            {
                return sResortMaintenance;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.ResortMaintenanceHigh;
            }
        }

        protected override ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }
        public static ServiceTuning GetServiceTuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public override ResortMaintenanceTuningClass ResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }
        public static ResortMaintenanceTuningClass GetResortMaintenanceTuning
        {
            get
            {
                return kResortMaintenanceTuning;
            }
        }

        public override ResortWorker.OutfitTuning WorkerOutfitTuning {
            get { return kOutfitTuning; }
        }
        #endregion
    }
}
