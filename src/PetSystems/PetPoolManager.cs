/*
 * Keeps per-type pools of pets, horses and wild animals stocked in the pet household, using limits
 * read from the PetPool XML table. Startup builds one PetPoolConfig per row, and CheckCreatePool
 * creates the pools themselves only when first needed. After a world loads, stale ids are pruned
 * and one non-persisted alarm starts. Each time it fires, it picks a pool with DecideNextCreation,
 * creates one animal through the matching creator, adds it, and reschedules itself until every
 * configured pool reaches its maximum. Shutdown destroys the pools but leaves the configs in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    /// <summary>
    /// Shared static state: sPetConfigManager holds the limits and is filled in Startup,
    /// sPetPoolManager holds the members and is built lazily and dropped in PostWorldShutdown, and
    /// sPoolAlarm drives refills between them.
    /// </summary>
    [Persistable(false)]
    public static class PetPoolManager
    {
        /// <summary>
        /// Startup raises this to the largest Priority found in the config rows; since it starts at
        /// 0, a table with only zero or negative priorities leaves it at 0.
        /// </summary>
        public static float kLowestPriority = 0f;

        // Static Variables
        [PersistableStatic(false)]
        private static Dictionary<PetPoolType, PetPool> sPetPoolManager = null;

        /// <summary>
        /// Limits per pool type, filled by Startup and kept across world shutdown, unlike the pool
        /// dictionary.
        /// </summary>
        private static Dictionary<PetPoolType, PetPoolConfig> sPetConfigManager = null;
        /// <summary>
        /// Handle of the pending refill alarm; kInvalidHandle means none is pending, which
        /// StartAlarm checks before scheduling and AlarmCallBack restores on entry.
        /// </summary>
        private static AlarmHandle sPoolAlarm = AlarmHandle.kInvalidHandle;

        // Static Constants
        private const float kDelayBeforeTriggeringPoolPopulation = 30f;
        private const float kFrequencyToPopulateMaxPriorityPool = 5f; // At this rate, all Max priority pools should be at max very soon after world start
        /// <summary>
        /// Delay in minutes used when no priority-0 pool is below its minimum.
        /// </summary>
        private const float kFrequencyToPopulateNonMaxPriorityPool = 30f;
        /// <summary>
        /// Config Priority value treated as most urgent: lower numbers win in DecideNextCreation,
        /// and only this value shortens the alarm in StartAlarm.
        /// </summary>
        private const float kHighestPriority = 0f;

        // Static Startup and Shutdown Routines
        public static void Startup()
        {
            // Without PetPool data no configs exist, so AreAllPoolsFull returns false and
            // DecideNextCreation returns None; each alarm firing then creates nothing and just
            // reschedules.
            XmlDbData data = XmlDbData.ReadData("PetPool");

            if (data == null)
            {
                return;
            }

            foreach (XmlDbRow poolRow in data.Tables["Pets"].Rows)
            {
                PetPoolType poolType;
                // Rows whose PetPoolType is missing or unparsable are skipped; a type appearing in
                // several rows reuses one config, so the last row's values win.
                if (poolRow.TryGetEnum<PetPoolType>("PetPoolType", out poolType, PetPoolType.None))
                {
                    CheckCreateConfig(poolType);
                    PetPoolConfig config = sPetConfigManager[poolType];
                    config.ParseRow(poolRow);
                    if (kLowestPriority < config.Priority)
                    {
                        kLowestPriority = config.Priority;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a world loads: prunes pool ids that no longer resolve to a pet-household
        /// member, repairs the opportunity data of the rest, then starts the refill alarm and the
        /// wild-horse alarm.
        /// </summary>
        public static void PostWorldLoadStartup()
        {
            if (sPetPoolManager != null)
            {
                foreach (KeyValuePair<PetPoolType, PetPool> kvp in sPetPoolManager)
                {
                    PetPool pool = kvp.Value;

                    if (pool != null && pool.SimDescriptionIds != null) // Prevent the pools being created on save-load
                    {
                        // Remove the lost SimsDescriptions from the list
                        List<ulong> removeIds = null;
                        foreach (ulong simId in pool.SimDescriptionIds)
                        {
                            SimDescription simDesc = SimDescription.Find(simId);
                            // An id is dropped when its SimDescription cannot be found, has no
                            // household, or its household isn't a pet household.
                            if (simDesc == null || simDesc.Household == null || simDesc.Household.IsPetHousehold == false)
                            {
                                // Ids are gathered here and removed after the loop so
                                // SimDescriptionIds is not changed while it is being enumerated;
                                // the list is allocated only when something needs removing.
                                if (removeIds == null)
                                {
                                    removeIds = new List<ulong>();
                                }
                                removeIds.Add(simId);
                            }
                            else
                            {
                                if (simDesc.OpportunityHistory != null)
                                {
                                    simDesc.OpportunityHistory.FixupCurrentOpportunities();
                                    simDesc.OpportunityHistory.FixupLastOpportunities();
                                }
                            }
                        }
                        if (removeIds != null)
                        {
                            foreach (ulong id in removeIds)
                            {
                                pool.RemoveId(id);
                            }
                        }
                    }
                }
            }

            // The alarm is still skipped when there is no pet household or one is already pending.
            StartAlarm(true);
            WildHorsePool.StartAlarm();
        }

        /// <summary>
        /// Cancels the refill alarm, destroys each existing pool and drops the pool dictionary; the
        /// config dictionary is left in place.
        /// </summary>
        public static void PostWorldShutdown()
        {
            if (Sims3.Gameplay.Utilities.AlarmManager.Global != null)
            {
                Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(sPoolAlarm);
                sPoolAlarm = AlarmHandle.kInvalidHandle;
            }

            if (sPetPoolManager == null)
            {
                return;
            }

            PetPool tempPool;
            foreach (PetPoolType poolType in Enum.GetValues(typeof(PetPoolType)))
            {
                if (poolType != PetPoolType.None && sPetPoolManager.TryGetValue(poolType, out tempPool))
                {
                    tempPool.Destroy();
                }
            }

            sPetPoolManager = null;
        }

        // Public Static Methods
        public static bool AddPet(PetPoolType type, SimDescription sim)
        {
            // Creating the pool here may trigger PostPoolCreation side effects, such as starting
            // the wild-horse alarm, before the pet is added; the result is false if the pool
            // rejects the pet.
            CheckCreatePool(type);

            PetPool pool;
            return TryGetPetPool(type, out pool) && pool.AddPet(sim);
        }

        public static bool RemovePet(PetPoolType type, SimDescription sim)
        {
            return RemovePet(type, sim, false);
        }

        /// <summary>
        /// With startAutoFilling true, a successful removal also schedules a refill. A missing pool
        /// returns false without being created.
        /// </summary>
        public static bool RemovePet(PetPoolType type, SimDescription sim, bool startAutoFilling)
        {
            PetPool pool;
            if (TryGetPetPool(type, out pool) && pool.RemovePet(sim))
           {
                if (startAutoFilling)
                {
                    StartAlarm(false);
                }
                return true;
            }
            return false;
        }

        public static bool TryGetPetPool(PetPoolType type, out PetPool pool)
        {
            return TryGetPetPool(type, out pool, true);
        }

        /// <summary>
        /// With allowEmpty false, an existing but empty pool makes this return false although pool
        /// is still assigned; before any pool exists the result is false with pool null.
        /// </summary>
        public static bool TryGetPetPool(PetPoolType type, out PetPool pool, bool allowEmpty)
        {
            pool = null;
            if (sPetPoolManager == null)
            {
                return false;
            }
            return sPetPoolManager.TryGetValue(type, out pool) && (allowEmpty || !pool.IsEmpty());
        }

        /// <summary>
        /// One refill step. The handle is cleared first so the StartAlarm call at the end can
        /// schedule the next step. When every configured pool is at its maximum, it returns without
        /// rescheduling, and refilling stays stopped until RemovePet with startAutoFilling,
        /// RefreshPool or PostWorldLoadStartup calls StartAlarm.
        /// </summary>
        public static void AlarmCallBack()
        {
            sPoolAlarm = AlarmHandle.kInvalidHandle;

            if (AreAllPoolsFull())
            {
                return;
            }

            PetPoolType poolType = DecideNextCreation();

            if (poolType != PetPoolType.None)
            {
                SimDescription simDesc = CreatePetByType(poolType);

                // Creation can yield null, for example for a type with no creator; the step is
                // then spent and the alarm still reschedules.
                if (simDesc != null)
                {
                    AddPet(poolType, simDesc);
                }
            }

            StartAlarm(false);
        }

        /// <summary>
        /// Maps each pool type to its creator; None and any type not listed return null.
        /// </summary>
        private static SimDescription CreatePetByType(PetPoolType type)
        {
            switch (type)
            {
                case PetPoolType.AdoptCat:
                    return new AdoptCatCreator().CreatePet();
                case PetPoolType.AdoptDog:
                    return new AdoptDogCreator().CreatePet();
                case PetPoolType.AdoptHorse:
                    return new AdoptHorseCreator().CreatePet();
                case PetPoolType.BuySellHorse:
                    return new EquestrainHorseCreator().CreatePet();
                case PetPoolType.Stallion:
                    return new StallionCreator().CreatePet();
                case PetPoolType.StrayCat:
                    return new StrayCatCreator().CreatePet();
                case PetPoolType.StrayDog:
                    return new StrayDogCreator().CreatePet();
                case PetPoolType.Unicorn:
                    return new UnicornCreator().CreatePet();
                case PetPoolType.WildHorse:
                    return new WildHorseCreator().CreatePet();
                case PetPoolType.NPCDeer:
                    return new DeerCreator().CreatePet();
                case PetPoolType.NPCRaccoon:
                    return new RaccoonCreator().CreatePet();
                default:
                    return null;
            }
        }

        // fixup pool data if static definition is updated
        public static bool FixupPools()
        {
            // Rebuilds every stored pool through CreatePool, so each key holds the class
            // CreatePool now picks for it, copying members across and destroying the old instance;
            // returns true when at least one pool was rebuilt. PostPoolCreation is not run here.
            bool changed = false;

            if (sPetPoolManager != null)
            {
                // Keys are copied first because assigning into the dictionary while enumerating
                // its Keys throws.
                List<PetPoolType> poolTypeList = new List<PetPoolType>(sPetPoolManager.Keys);
                foreach (PetPoolType poolType in poolTypeList)
                {
                    // Recreate the pool
                    PetPool newPetPool = PetPoolManager.CreatePool(poolType);

                    // copy contents from old pool
                    newPetPool.Copy(sPetPoolManager[poolType]);

                    // destroy old pool
                    PetPool oldPetPool = sPetPoolManager[poolType];
                    // The new pool is stored before the old one is destroyed, so the dictionary
                    // never holds a destroyed pool.
                    sPetPoolManager[poolType] = newPetPool;
                    oldPetPool.Destroy();

                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// This method starts the repeating alarm that will check to see if a pool is below the minimum threshold, and fill
        /// that pool if necessary.  There are two possible delays based on the priority of the pools.  If a pool has a priority of 0, or HighestPool,
        /// then we will check that pool first with a smaller delay of kFrequencyToPopulateMaxPriorityPool
        /// </summary>
        private static void StartAlarm(bool isGameStart)
        {
            // The pet household owns the alarm, so without it nothing is scheduled and refilling
            // stays off.
            Household petHousehold = Household.PetHousehold;
            if (petHousehold == null)
            {
                return;
            }

            // don't start a new alarm if one is already running
            if (sPoolAlarm != AlarmHandle.kInvalidHandle)
            {
                return;
            }

            float time = kDelayBeforeTriggeringPoolPopulation;
            if (isGameStart && GameStates.IsNewGame)
            {
                time = kDelayBeforeTriggeringPoolPopulation;
            }

            // Any priority-0 pool that exists and is below its minimum cuts the delay from 30 to 5
            // minutes; a priority-0 type with no pool yet keeps the 30-minute delay.
            if (sPetConfigManager != null)
            {
                // iterate over all PetPoolManager enums
                foreach (PetPoolType type in Enum.GetValues(typeof(PetPoolType)))
                {
                    PetPoolConfig value;
                    if (sPetConfigManager.TryGetValue(type, out value))
                    {
                        // If the pool has a priority level of HighestPool
                        if (value.Priority == kHighestPriority)
                        {
                            PetPool pool;
                            if (TryGetPetPool(type, out pool))
                            {
                                // If the pool is below the minimum threshold, then we need to set the alarm faster 
                                if (pool.MinimumThresholdReached(value) == false)
                                {
                                    time = kFrequencyToPopulateMaxPriorityPool;
                                    break; // break out of foreach loop, this is the fastest possible alarm time right now.
                                }
                            }
                        }
                    }
                }
            }

            // Create cancelable static alarm
            sPoolAlarm = AlarmManager.Global.AddAlarm(time, TimeUnit.Minutes, AlarmCallBack, "PetPoolAlarm", AlarmType.NeverPersisted, petHousehold);
        }

        /// <summary>
        /// Chooses the type to fill next. Among pools allowed in this world and below their
        /// maximum, a pool whose CalculateWeight reports a priority above the current best replaces
        /// it only if its config Priority is not larger. E.g. A (Priority 1, pool priority 2) is
        /// taken, B (Priority 0, pool priority 3) replaces it, C (Priority 2, pool priority 5) does
        /// not. On equal pool priorities the earlier enum value stays.
        /// </summary>
        private static PetPoolType DecideNextCreation()
        {
            List<PetPoolWeight> weightList = new List<PetPoolWeight>();

            PetPool chosenPool = null;
            PetPoolConfig chosenConfig = null;
            // Starting at -1 lets any pool reporting a priority of 0 or more be chosen outright.
            int toFillPriority = -1;

            WorldType currentWorldType = GameUtils.GetCurrentWorldType();
            WorldName currentWorld = GameUtils.GetCurrentWorld();

            foreach (PetPoolType type in Enum.GetValues(typeof(PetPoolType)))
            {
                if (type == PetPoolType.None)
                {
                    continue;
                }

                // What are the constraints of this pool for the given world?
                PetPoolConfig config;
                if (sPetConfigManager == null || sPetConfigManager.TryGetValue(type, out config) == false || config.IsWorldAllowed(currentWorldType, currentWorld) == false)
                {
                    continue;
                }

                // Pools for allowed types are created here if absent, so choosing the next type
                // also builds pools, with their PostPoolCreation effects.
                CheckCreatePool(type);
                PetPool pool;
                int poolPriority;
                PetPoolWeight weight;
                if (sPetPoolManager.TryGetValue(type, out pool) && pool.MaximumThresholdReached(config) == false && pool.CalculateWeight(config, out poolPriority, out weight))
                {
                    if (poolPriority > toFillPriority)
                    {
                        // The priorities are not at cross purposes ... this pool is more urgent that at least one prior pool
                        // and not less urgent than any prior pool.
                        if (chosenConfig == null || config.Priority <= chosenConfig.Priority)
                        {
                            chosenPool = pool;
                            chosenConfig = config;
                            toFillPriority = poolPriority;
                        }
                    }
                    // Every eligible pool's weight is kept, including the chosen one's; the list
                    // is used only when no pool was chosen.
                    if (weight != null)
                    {
                        weightList.Add(weight);
                    }
                }
            }

            // If a pool is lower than the minimum then we will try to create a hourse or pet for that pool.
            if (chosenPool != null)
            {
                return chosenPool.Type;
            }
            else if (weightList.Count > 0)
            {
                // Now that we have a list of availble types, and weights, we return back a random weighted one.
                PetPoolWeight weight = RandomUtil.GetWeightedRandomObjectFromList(weightList);
                return weight.Type;
            }

            // If no pools are available, we return None.
            return PetPoolType.None;
        }

        /// <summary>
        /// Creates and registers a pool only on the first request for its type; later calls find
        /// the key and do nothing, so PostPoolCreation runs once per pool until shutdown drops the
        /// dictionary.
        /// </summary>
        private static void CheckCreatePool(PetPoolType type)
        {
            if (sPetPoolManager == null || !sPetPoolManager.ContainsKey(type))
            {
                // Create pet pool manager if it does not exist
                Lazy.Allocate(ref sPetPoolManager);

                // Create pet pool
                PetPool petPool = CreatePool(type);

                // Add it to manager
                sPetPoolManager.Add(type, petPool);

                PostPoolCreation(type);
            }
        }

        /// <summary>
        /// WildHorse and Unicorn get their own pool classes; every other type, None included, gets
        /// a plain PetPool.
        /// </summary>
        private static PetPool CreatePool(PetPoolType type)
        {
            switch (type)
            {
                case PetPoolType.WildHorse:
                    return new WildHorsePool();

                case PetPoolType.Unicorn:
                    return new UnicornPool();
                    
                default:
                    return new PetPool(type);
            }
        }

        /// <summary>
        /// Side effects for a freshly created pool: wild horses start their own alarm and unicorns
        /// pick spawn locations.
        /// </summary>
        private static void PostPoolCreation(PetPoolType type)
        {
            switch (type)
            {
                case PetPoolType.WildHorse:
                    WildHorsePool.StartAlarm();
                    break;
                case PetPoolType.Unicorn:
                    UnicornPool.SelectLocationsToSpawn();
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Creates an empty config on first sight of a type; until ParseRow fills it, every range
        /// and priority is 0 and IsWorldAllowed allows no world.
        /// </summary>
        private static void CheckCreateConfig(PetPoolType type)
        {
            if (sPetConfigManager == null || !sPetConfigManager.ContainsKey(type))
            {
                Lazy.Allocate(ref sPetConfigManager);

                PetPoolConfig config = new PetPoolConfig(type);
                sPetConfigManager.Add(type, config);
            }
        }

        /// <summary>
        /// Removes number random pets when the pool holds more than number, otherwise empties it:
        /// with 5 pets and number 3, 2 remain; with 3 pets and number 3, all go. The alarm is then
        /// restarted to refill.
        /// </summary>
        public static void RefreshPool(PetPoolType type, int number)
        {
            PetPool pool;
            if (TryGetPetPool(type, out pool))
            {
                if (pool.SimDescriptionIds != null && pool.SimDescriptionIds.Count > number)
                {
                    for (int i = 0; i < number; i++)
                    {
                        pool.RandomRemovePet();
                    }
                }
                else
                {
                   pool.ClearAllPets();
                }
            }

            StartAlarm(false);
        }

        public static bool IsPoolFull(PetPoolType type)
        {
            PetPool pool;
            return TryGetPetPool(type, out pool) && pool.IsFull();
        }

        /// <summary>
        /// True only when every configured type, None excepted, holds at least Range[1] ids, with a
        /// missing pool counting as 0; before pools or configs exist the answer is false, so
        /// refilling continues.
        /// </summary>
        private static bool AreAllPoolsFull()
        {
            if (sPetPoolManager == null || sPetConfigManager == null)
            {
                return false;
            }

            foreach (PetPoolType type in Enum.GetValues(typeof(PetPoolType)))
            {
                if (type == PetPoolType.None)
                {
                    continue;
                }

                // Will a pool fill this world?
                PetPoolConfig config;
                if (sPetConfigManager.TryGetValue(type, out config) == false)
                {
                    continue;
                }

                int numberInPool = 0;

                // How many pets does the pool think are in it?
                PetPool pool;
                if (sPetPoolManager.TryGetValue(type, out pool) && pool.SimDescriptionIds != null)
                {
                    numberInPool = pool.SimDescriptionIds.Count;
                }

                // Range[1] is the maximum for the current world, taken from the MinSpec column on
                // low-spec machines.
                if (numberInPool < config.Range[1])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null when configs were never loaded or the type has no row.
        /// </summary>
        public static PetPoolConfig GetPetPoolConfig(PetPoolType type)
        {
            PetPoolConfig value;
            if (sPetConfigManager != null && sPetConfigManager.TryGetValue((PetPoolType)type, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Resolves pool ids to SimDescriptions among the pet household's current members, skipping
        /// ids not found there; returns null rather than an empty list when there is no pet
        /// household or the pool is missing or empty.
        /// </summary>
        public static List<SimDescription> GetPetsByType(PetPoolType type)
        {
            PetPool pool;
            Household petHousehold = Household.PetHousehold;
            if (petHousehold != null && TryGetPetPool(type, out pool, false))
            {
                List<ulong> idList = pool.SimDescriptionIds;
                List<SimDescription> sims = new List<SimDescription>();

                Household.Members con = petHousehold.CurrentMembers;

                foreach (ulong id in idList)
                {
                    SimDescription sim = con.GetSimDescriptionFromId(id);
                    if (sim != null)
                    {
                        sims.Add(sim);
                    }
                }

                return sims;
            }

            return null;
        }

        /// <summary>
        /// When Find returns no SimDescription for the mini description, the answer is false.
        /// </summary>
        public static bool IsPetInPoolType(MiniSimDescription msd, PetPoolType poolType)
        {
            SimDescription simDescription = SimDescription.Find(msd.SimDescriptionId);
            return simDescription != null && IsPetInPoolType(simDescription, poolType);
        }

        /// <summary>
        /// Builds the whole member list to test one Sim, so a true answer also requires the Sim to
        /// be a current pet-household member.
        /// </summary>
        public static bool IsPetInPoolType(SimDescription simDescription, PetPoolType poolType)
        {
            List<SimDescription> pets = GetPetsByType(poolType);
            return pets != null && pets.Contains(simDescription);
        }
        public static int GetPoolSize(PetPoolType type)
        {
            PetPool pool;
            if (TryGetPetPool(type, out pool, false))
            {
                return pool.GetPoolSize();
            }

            return 0;
        }

        /// <summary>
        /// Stops at the first pool that reports the old id was replaced, so an id held by more than
        /// one pool is updated in only one of them.
        /// </summary>
        public static void UpdateSimDescriptionId(ulong oldSimDescriptionId, ulong simDescriptionId)
        {
            if (sPetPoolManager != null)
            {
                foreach (KeyValuePair<PetPoolType, PetPool> kvp in sPetPoolManager)
                {
                    PetPool pool = kvp.Value;

                    if (pool != null && pool.UpdateSimDescriptionId(oldSimDescriptionId, simDescriptionId))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same first-match rule as UpdateSimDescriptionId: the search ends at the first pool whose
        /// RemoveId reports success.
        /// </summary>
        public static void RemoveIdFromPool(ulong simDescriptionId)
        {
            if (sPetPoolManager != null)
            {
                foreach (KeyValuePair<PetPoolType, PetPool> kvp in sPetPoolManager)
                {
                    PetPool pool = kvp.Value;

                    if (pool != null && pool.RemoveId(simDescriptionId))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks up to numOfTraits distinct traits without replacement. Candidates are visible
        /// traits valid for the Sim's age and species; those in specialTraits weigh
        /// specialTraitMultiplier, the rest 1. With multiplier 3 and one special trait among 10
        /// candidates, the first draw takes it with 3/12 = 25% chance. The result can be shorter
        /// than numOfTraits.
        /// </summary>
        public static List<TraitNames> GetRandomWeighedTraits(SimDescription simDesc, int numOfTraits, float specialTraitMultiplier, List<TraitNames> specialTraits)
        {
            TraitManager traits = new TraitManager();
            CASAGSAvailabilityFlags ageFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(simDesc.Age | simDesc.Species);
            int numberOfTraitsPicked = 0;

            List<Trait> traitList = new List<Trait>();
            List<float> nodeWeight = new List<float>();

            // Build a list of Traits
            foreach (Trait trait in TraitManager.GetDictionaryTraits)
            {
                if (trait.IsVisible && trait.TraitValidForAgeSpecies(ageFlags))
                {
                    traitList.Add(trait);
                    // specialTraits is read for every candidate, so it must not be null.
                    if (specialTraits.Contains((TraitNames)trait.TraitGuid))
                    {
                        nodeWeight.Add(specialTraitMultiplier);
                    }
                    else
                    {
                        nodeWeight.Add(1f);
                    }
                }
            }

            Random rand = RandomGen.NewRandom();

            while (numberOfTraitsPicked < numOfTraits && traitList.Count > 0)
            {
                // The drawn entry is then removed from both parallel lists so they stay
                // index-aligned and it cannot be drawn again.
                int weightedIndex = RandomUtil.GetWeightedIndex(nodeWeight, rand);

                Trait trait = traitList[weightedIndex];
                traitList.RemoveAt(weightedIndex);
                nodeWeight.RemoveAt(weightedIndex);

                // A trait the TraitManager refuses is dropped without counting, so the loop ends
                // once numOfTraits are accepted or the candidates run out.
                if (traits.AddElement((TraitNames)trait.TraitGuid))
                {
                    numberOfTraitsPicked++;
                }
            }

            List<TraitNames> traitsList = new List<TraitNames>();
            
            foreach (Trait trait in traits.List)
            {
                traitsList.Add((TraitNames)trait.TraitGuid);
            }

            return traitsList;
        }

        /// <summary>
        /// Builds a cheat readout: per type, the pool members with an instantiated Sim versus the
        /// pool size and config range, then the pet-household members in no pool and the total
        /// across pools. Requires EP5.
        /// </summary>
        public static string GetDebugInfo()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP5) == false)
            {
                return "Sorry cheat only available on EP5 :(";
            }

            System.Text.StringBuilder debugInfoBuilder = new System.Text.StringBuilder();

            int totalInPools = 0;

            // Starts with every pet-household id; each pooled id is removed below, so what remains
            // counts pets outside all pools.
            List<ulong> pets = new List<ulong>();
            List<SimDescription> petSims = Household.PetHousehold.AllSimDescriptions;
            foreach (SimDescription petSim in petSims)
            {
                pets.Add(petSim.SimDescriptionId);
            }

            debugInfoBuilder.Append("PoolType: Sims / SimDescriptions , [Range]\n");

            foreach (PetPoolType type in Enum.GetValues(typeof(PetPoolType)))
            {
                if (type == PetPoolType.None)
                {
                    continue;
                }

                string typeName = type.ToString();

                int numberInPool = 0;
                int numberSimsInPool = 0;

                PetPool Pool;
                if (TryGetPetPool(type, out Pool, false))
                {
                    //update the number of pets in pool
                    numberInPool = Pool.GetPoolSize();

                    //add up the number of sims in pool
                    foreach (ulong id in Pool.SimDescriptionIds)
                    {
                        pets.Remove(id);

                        SimDescription sim = SimDescription.Find(id);

                        // Only members with a live CreatedSim count toward the first number; the
                        // second is the pool's own size.
                        if (sim != null && sim.CreatedSim != null)
                        {
                            numberSimsInPool++;
                        }
                    }
                }

                totalInPools += numberInPool;

                string rangeString = "none";
                PetPoolConfig config;
                if (sPetConfigManager.TryGetValue(type, out config))
                {
                    rangeString = config.Range[0] + "-" + config.Range[1];
                }

                debugInfoBuilder.Append(String.Format("{0}: {1} / {2}, [{3}] \n", typeName, numberSimsInPool, numberInPool, rangeString));
            }

            debugInfoBuilder.Append(String.Format("\nPetHousehold Pets not in Pools: {0} \n", pets.Count));
            debugInfoBuilder.Append(String.Format("Total Pets in Pools: {0}", totalInPools));
            return debugInfoBuilder.ToString();
        }
    }

    /// <summary>
    /// Limits and world rules for one pool type, filled from one PetPool row.
    /// </summary>
    [Persistable(false)]
    public class PetPoolConfig
    {
        // Private Variable
        private PetPoolType mType;

        /// <summary>
        /// Each range holds minimum, maximum and low-spec maximum; the EP5 set is used in Appaloosa
        /// Plains, the other everywhere else.
        /// </summary>
        private int[] mEP5Range;
        private int[] mOtherWorldRange;
        private int mPriority;

        private List<string> mAllowedWorldTypes;
        private List<WorldName> mDisallowedWorldNames;

        // Peroperties
        public PetPoolType Type
        {
            get { return mType; }
        }

        public int[] Range
        {
            get
            {
                // Index 2 selects the low-spec maximum. A new two-element array of minimum and
                // chosen maximum is returned: OtherWorld values 2, 6 and 4 give {2, 4} on a
                // low-level processor and {2, 6} otherwise.
                int index = (DeviceConfig.GetProcessorLevel() == DeviceConfig.ProcessorLevel.Low) ? 2 : 1;

                if (GameUtils.GetCurrentWorld() == WorldName.AppaloosaPlains)
                {
                    return new int[] { mEP5Range[0], mEP5Range[index] };
                }

                return new int[] { mOtherWorldRange[0], mOtherWorldRange[index] };
            }
        }

        public int Priority
        {
            get { return mPriority; }
        }
        // Constructors
        public PetPoolConfig(PetPoolType type)
        {
            mType = type;

            mEP5Range = new int[3];
            mOtherWorldRange = new int[3];
        }

        // Methods
        public void ParseRow(XmlDbRow data)
        {
            mEP5Range[0] = data.GetInt("EP5Min");
            mEP5Range[1] = data.GetInt("EP5Max");
            mEP5Range[2] = data.GetInt("EP5Max_MinSpec");

            mOtherWorldRange[0] = data.GetInt("OtherWorldMin");
            mOtherWorldRange[1] = data.GetInt("OtherWorldMax");
            mOtherWorldRange[2] = data.GetInt("OtherWorldMax_MinSpec");

            mPriority = data.GetInt("Priority");

            mAllowedWorldTypes = data.GetStringList("AllowWorldType", ',');

            // A list that fails to parse leaves mDisallowedWorldNames null, which IsWorldAllowed
            // treats as no world being excluded.
            if (ParserFunctions.TryParseCommaSeparatedList(data.GetString("DisallowedWorldNames"), out mDisallowedWorldNames, Sims3.SimIFace.WorldName.UninitializedWorld) == false)
            {
                mDisallowedWorldNames = null;
            }
        }

        /// <summary>
        /// True when type appears in AllowWorldType and name is not disallowed; a config never
        /// parsed allows no world. Each entry goes through Enum.Parse, which throws for a name that
        /// isn't a WorldType member.
        /// </summary>
        public bool IsWorldAllowed(WorldType type, WorldName name)
        {
            if (mAllowedWorldTypes == null)
            {
                return false;
            }

            foreach (string worldType in mAllowedWorldTypes)
            {
                WorldType allowType = (WorldType)Enum.Parse(typeof(WorldType), worldType);
                if (allowType == type)
                {
                    if (mDisallowedWorldNames == null || mDisallowedWorldNames.Contains(name) == false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Pairs a pool type with its weight so DecideNextCreation can hand a list to RandomUtil's
    /// weighted random pick through IWeightable.
    /// </summary>
    public class PetPoolWeight : IWeightable
    {
        private PetPoolType mType;
        private float mWeight;

        public PetPoolWeight(PetPoolType type, float weight)
        {
            mType = type;
            mWeight = weight;
        }

        public float Weight
        {
            get { return mWeight; }
        }

        public PetPoolType Type
        {
            get { return mType; }
        }
    }
}
