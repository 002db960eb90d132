using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Fishing
{
    public class FishingSpotData : FishingData
    {
        /// <summary>
        /// Field in XML that represents the fish that this spawning spot can yield to a Sim when active.
        /// Parenthesis in the fields show the Simulator rule they represent.
        /// </summary>
        private List<FishType> mActiveFish;
        /// <summary>
        /// Field in XML that holds the probability of catching those fish at each index when this spawning
        /// spot is active. The values in this list must be in percentage form. 
        /// </summary>
        private List<int> mActiveProbabilities;
        /// <summary>
        /// Field in XML that represents the max amount of fish this spawning spot will yield to a Sim when 
        /// this spawning spot is next for fishing during the hours it's active. When these times have
        /// expired without the max amount being caught, it will deactivate. The hours this spawner is 
        /// active can be adjusted with these two fields that represent their respective simulator rule:
        /// (6)HourActive : hh.m where the time this Spawning Spot will be active. 
        /// (7)HourInactive : hh.m where the time this Spawning Spot will no longer be active.
        /// </summary>
        private int mActiveMaxFish;
        /// <summary>
        ///	(9)ActiveVFXName : The name of what visual effects to play while this spawning spot is active.
        /// </summary>
        public readonly string[] ActiveVfxNames;
        /// <summary>
        /// Simulator rule (13)MaxRange
        /// Field that determines how big the fishing radius is centered about this fishing spawner.
        /// </summary>
        private float mMaxRange;
        /// <summary>
        /// Fishing data is set to hold both active and inactive fishing data, but this bool
        /// represents which is the active data.
        /// </summary>
        private bool mActive;
        /// <summary>
        /// Running count of the amount of fish caught and given to a particular Sim from this 
        /// spawner while it's in its Active state.
        /// </summary>
        private int mFishCaughtWhileActive;
        /// <summary>
        /// This bool helps us know when the time is passed the active spawner time (6)HourActive + (10)HourDepleteStarts.
        /// (10)HourDepleteStarts : hh.m where this Spawning Spot will begin to be depleted.  This helps the spawner
        /// know when it should deactivate irrespective of whether all the available fish were taken or not. This value
        /// can be shortened from the length of the available fishing window to make this fish spawner seem probabilistic
        /// and not follow a strict hourly schedule. 
        /// </summary>
        private bool mDepleteCount;
        public readonly float HourActive = -1f;
        /// <summary>
        /// (10)HourDepleteStarts : hh.m where this Spawning Spot will begin to be depleted.  This helps the spawner
        /// know when it should deactivate irrespective of whether all the available fish were taken or not. This value
        /// can be shortened from the length of the available fishing window to make this fish spawner seem probabilistic
        /// and not follow a strict hourly schedule. 
        /// </summary>
        public float HourDeplete;
        public readonly float HourInactive = -1f;
        public FishingSpot SpotWhoOwnsMe = null;

        /// <summary>
        /// Field that determines how big the fishing radius is centered about this fishing spawner.
        /// Simulator rule - (13)MaxRange
        /// </summary>
        public float MaxRange
        {
            get { return this.mMaxRange; }
        }

        /// <summary>
        /// True if this spawner has been toggled active by a clock alarm
        /// </summary>
        public bool IsActive
        {
            get { return this.mActive; }
        }

        private FishingSpotData() { }

        /// <summary>
        /// This constructor makes a spot with inactive data only. HourActive and HourInactive stay
        /// -1, so such a spot never gets a schedule.
        /// </summary>
        public FishingSpotData(List<FishType> inactiveFish, List<int> inactiveProb, float maxRange, float avgTime)
            : base(inactiveFish, inactiveProb, avgTime)
        {
            this.mMaxRange = maxRange;
        }

        public FishingSpotData(List<FishType> inactiveFish, List<int> inactiveProb,
            List<FishType> activeFish, List<int> activeProb, int activeMax, string[] activeVfx, float maxRange, 
            float hourActive, float hourDeplete, float hourInactive, float avgTime)
            : this(inactiveFish, inactiveProb, maxRange, avgTime)
        {
            // Both lists are passed to RemoveUnknownFish together, so the fish list and the
            // probability list can come back with different lengths.
            FishingData.RemoveUnknownFish(activeFish, activeProb);

            this.mActiveFish = activeFish;
            this.mActiveProbabilities = activeProb;
            
            // If some of the probabilities were removed in FishingData.RemoveUnknownFish, add some back
            // to make the (kActiveFish.Count == kActiveProbabilities.Count) hold true otherwise an exception
            // can occur later.
            while (this.mActiveProbabilities.Count < mActiveFish.Count)
            {
                this.mActiveProbabilities.Add(1);
            }

            this.mActiveMaxFish = activeMax;
            this.ActiveVfxNames = activeVfx;
            this.HourActive = hourActive;
            this.HourInactive = hourInactive;
            this.HourDeplete = hourDeplete;
        }

        /// <summary>
        /// Computes if spot is currently (SimClock.HoursPassedOfDay) to be considered Active based on if
        /// SimClock.HoursPassedOfDay is between Active and Inactive clock times.
        /// </summary>
        /// <returns>A deep(ish) copy with some active optimization info for faster checking during game play.</returns>
        public FishingSpotData Clone()
        {
            // MemberwiseClone shares the fish and probability lists with the type-wide template,
            // so the clone holds the same list instances. mActive, mDepleteCount and the catch
            // count belong to the clone alone.
            FishingSpotData clone = this.MemberwiseClone() as FishingSpotData;

            float hourToday = SimClock.HoursPassedOfDay;

            // HourActive of -1 means the spot has no schedule, so the clone stays inactive
            // whatever the hour.
            if (this.HourActive != -1)
            {
                // assumes we can be Active without ever being Inactive
                if (this.HourInactive == -1  || SimClock.IsTimeBetweenTimes(hourToday, this.HourActive, this.HourInactive))
                {
                    clone.mActive = true;

                    // If the clone starts up past the deplete hour, the deplete alarm for today
                    // has already fired. Setting the flag here means catches count toward the
                    // limit right away.
                    if (hourToday >= this.HourDeplete)
                    {
                        clone.mDepleteCount = true;
                    }
                }
            }

            return clone;
        }

        public void ActivateSpot()
        {
            this.mActive = true;
            // Catches don't count toward the limit until the deplete alarm sets this flag again.
            this.mDepleteCount = false;
            // The catch count starts again at zero on each activation, so the fish limit applies
            // to each day's active window.
            this.mFishCaughtWhileActive = 0;

            FishingSpot.CollectionHelper.Refresh();
        }

        public void DepleteSpot()
        {
            this.mDepleteCount = true;
        }

        /// <summary>
        /// Simulator rules 6 and 7
        /// </summary>
        public void DeactivateSpot()
        {
            this.mActive = false;
            FishingSpot.CollectionHelper.Refresh();
            // SpotWhoOwnsMe must already be set before this runs. OnStartup sets it before
            // SetupAlarms adds the alarms that lead here.
            this.SpotWhoOwnsMe.StopActiveEffects();
        }

        public override float GetNextFishTimeLength(bool isAngler, bool isFisherman)
        {
            float time = base.GetNextFishTimeLength(isAngler, isFisherman);

            if (this.mActive)
            {
                // Active spots shorten the wait by multiplying it by
                // kPercentReductionForActiveSpots.
                return time * FishingData.kPercentReductionForActiveSpots;
            }
            else
            {
                return time;
            }
        }

        public override List<FishType> GetFish()
        {
            if (this.mActive)
            {
                return this.mActiveFish;
            }
            else
            {
                return this.kInactiveFish;
            }
        }

        public override List<int> GetChances()
        {
            if (this.mActive)
            {
                return this.mActiveProbabilities;
            }
            else
            {
                return this.kInactiveProbabilities;
            }
        }

        public override void FishCaught(Boolean playerSim)
        {
            if (this.mActive)
            {
                if (playerSim)
                {
                    // Player catches count only once the deplete hour has passed. Before that, an
                    // active spot gives fish with no limit.
                    if (this.mDepleteCount)
                    {
                        this.mFishCaughtWhileActive++;

                        // The test uses >= so the spot turns off on the catch that reaches
                        // mActiveMaxFish. A limit of 3 deactivates on the third counted catch.
                        if (this.mFishCaughtWhileActive >= this.mActiveMaxFish)
                        {
                            DeactivateSpot();
                        }
                    }
                }
                else
                {
                    // Non player sims won't exhaust a spawner, currently
                }
            }
        }

        public override string ToString()
        {
            string data = "Inactive Fish Data:\n";
            for (int i = 0; i < kInactiveFish.Count; i++)
            {
                data += kInactiveFish[i].ToString() + ", " + kInactiveProbabilities[i] + "\n";
            }

            if (this.mActiveFish != null)
            {
                data += "Active Fish Data:\n";
                data += "Hours: " + this.HourActive + "-" + HourInactive + "\n";
                for (int i = 0; i < this.mActiveFish.Count; i++)
                {
                    data += this.mActiveFish[i].ToString() + ", " + this.mActiveProbabilities[i] + "\n";
                }
            }
            return data;
        }
    }

    public abstract class FishingSpot : SpawnerBase, IFishingSpot
    {
        #region Alarms

        /// <summary>
        /// Alarm handles for depleting, activating and deactivating this spawning spot each day.
        /// </summary>
        AlarmHandle AlarmDepleteSpot = AlarmHandle.kInvalidHandle;
        AlarmHandle AlarmActivateSpawner = AlarmHandle.kInvalidHandle;
        AlarmHandle AlarmDeactivateSpawner = AlarmHandle.kInvalidHandle;

        #endregion

        /// <summary>
        /// Fallback fishing data per world and water type, used when no fishing spot is in range.
        /// </summary>
        public static Dictionary<WorldName, Dictionary<WaterTypes, FishingData>> sGlobalFishingData = new Dictionary<WorldName, Dictionary<WaterTypes, FishingData>>();
        // Fish spots will filter out fish by distance before calculating shortest distance:
        // This helps optimize how many fish spots need to be evaluated
        private static float sMaxDistanceForSpawnerSearch = 0;

        #region FishVFX

        /// <summary>
        /// Looping effects shown while this spot is active.
        /// </summary>
        private List<VisualEffect> mActiveEffects;
        [Persistable(false)]
        private List<VisualEffect> mInactiveEffects;
        /// <summary>
        /// Unique case for graveyard where we also need to ennable the fog effect.
        /// </summary>
        private bool mGraveyardFogActive;

        /// <summary>
        /// This spot's fishing data.
        /// </summary>
        protected FishingSpotData mData;

        private VisualEffect mCollectionHelperEffect;

        protected abstract FishingSpotData GetClonedData();

        public static void EnterBuildMode(Lot lot)
        {
            FishingSpot[] fishingSpots = Queries.GetObjects<FishingSpot>(lot);
            foreach (FishingSpot spot in fishingSpots)
            {
                spot.StopActiveEffects();
                spot.StopInactiveEffects();
            }
        }

        public static void ExitBuildMode(Lot lot)
        {
            FishingSpot[] fishingSpots = Queries.GetObjects<FishingSpot>(lot);
            foreach (FishingSpot spot in fishingSpots)
            {
                spot.StartEffects();
            }
        }

        #endregion

        #region XML parsing

        public static void ParseFishingSpots(XmlDbTable table)
        {
            
            if (table == null)
            {
                return;
            }
            foreach (XmlDbRow row in table.Rows)
            {
                // Parse out all of the basic stuff
                List<FishType> inactiveFish; // 1
                bool tryParse = ParserFunctions.TryParseCommaSeparatedList<FishType>(row ["InactiveFish"], out inactiveFish, FishType.None);
                if (!tryParse)
                {
                    continue;
                }

                List<int> inactiveProb; // 2
                tryParse = ParserFunctions.ParseCommaSeperatedInt(row["InactiveProbability"], out inactiveProb);
                if (!tryParse)
                {
                    continue;
                }

                int activeMax = ParserFunctions.ParseInt(row["ActiveMaxFish"], -1); // 5         
                float maxRange = ParserFunctions.ParseFloat(row["MaxRange"], 1f);
                // This keeps the largest MaxRange of any spot. GetFishingData uses it as the
                // radius of its first coarse query, so no spot is left out before the exact
                // per-spot range check.
                if (maxRange > sMaxDistanceForSpawnerSearch)
                {
                    sMaxDistanceForSpawnerSearch = maxRange;
                }

                // Depending on if this is an active fish spawner get the different data
                FishingSpotData newData;
                // An ActiveMaxFish that is missing or below 1 makes a spot with inactive data
                // only, and its active columns are never read.
                if (activeMax < 1)
                {
                    newData = new FishingSpotData(inactiveFish, inactiveProb, maxRange,
                        ParserFunctions.ParseFloat(row["AvgLength"], 30f));
                }
                else
                {
                    List<FishType> activeFish; // 3
                    tryParse = ParserFunctions.TryParseCommaSeparatedList<FishType>(row ["ActiveFish"], out activeFish, FishType.None);
                    if (!tryParse)
                    {
                        continue;
                    }

                    List<int> activeProb; // 4
                    tryParse = ParserFunctions.ParseCommaSeperatedInt(row["ActiveProbability"], out activeProb);
                    if (!tryParse)
                    {
                        continue;
                    }

                    string[] activeEffects; // 9
                    ParserFunctions.ParseCommaSeparatedString(row["ActiveVfx"], out activeEffects);

                    newData = new FishingSpotData(inactiveFish, inactiveProb, activeFish, activeProb, activeMax, activeEffects,
                        maxRange, ParserFunctions.ParseFloat(row["HourActive"], -1),
                        ParserFunctions.ParseFloat(row["HourDepletionStarts"], -1), ParserFunctions.ParseFloat(row["HourInactive"], -1),
                        ParserFunctions.ParseFloat(row["AvgLength"], 30f));
                }

                // The class name is looked up without regard to case, and an unknown name drops
                // the row without error. A matching type must declare a private static
                // sFishingSpotData field, or the reflection lookup returns null.
                Type t = Type.GetType(row ["SpawnerClassName"], false, true);
                if (t != null)
                {
                    System.Reflection.FieldInfo dataField = t.GetField("sFishingSpotData",
                        System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                    // This sets the static template that every instance of that spawner type
                    // clones in GetClonedData. If a later row names the same class, it replaces
                    // the earlier data.
                    dataField.SetValue(null, newData);
                }
            } 
        }

        public static void ParseGlobalFishingSpots(XmlDbTable table)
        {
            if (table == null)
            {
                return;
            }

            foreach (XmlDbRow row in table.Rows)
            {
                // Parse out all of the basic stuff
                List<FishType> inactiveFish; // 1
                bool tryParse = ParserFunctions.TryParseCommaSeparatedList<FishType>(row ["Fish"], out inactiveFish, FishType.None);
                if (!tryParse)
                {
                    continue;
                }

                WorldName worldName; // 2
                tryParse = row.TryGetEnum<WorldName>("WorldName", out worldName, WorldName.Undefined);
                if (!tryParse)
                {
                    continue;
                }

                List<int> inactiveProb; // 3
                tryParse = ParserFunctions.ParseCommaSeperatedInt(row["Probability"], out inactiveProb);
                if (!tryParse)
                {
                    continue;
                }

                // A missing WaterAffected value becomes water type 0.
                WaterTypes waterTypes =  (WaterTypes)ParserFunctions.ParseInt(row["WaterAffected"], 0); // 8

                FishingData newData = new FishingData(inactiveFish, inactiveProb,
                    ParserFunctions.ParseFloat(row["AvgLength"], 30f));

                Dictionary<WaterTypes, FishingData> fishingWorld;
                if (sGlobalFishingData.TryGetValue(worldName, out fishingWorld))
                {
                    // Dictionary.Add throws if a row repeats a world and water type pair that is
                    // already loaded.
                    fishingWorld.Add(waterTypes, newData);
                }
                else
                {
                    fishingWorld = new Dictionary<WaterTypes,FishingData>();
                    fishingWorld.Add(waterTypes, newData);
                    sGlobalFishingData.Add(worldName, fishingWorld);
                }
            }
        }


        #endregion

        #region Spawner overrides

        public override void OnStartup()
        {
            SetHiddenFlags(HiddenFlags.Nothing);
            AddInteraction(FishAutonomously.Singleton);

            // Player-created spawners already carry their data; the others clone it from their type.
            if (this.mData == null)
            {
                // Only spawner types whose data was set by ParseFishingSpots can clone here. A
                // type with no row leaves the template null, and the Clone call fails.
                this.mData = GetClonedData();
            }
            // The data needs a link back to this spot so that DeactivateSpot can stop this spot's
            // effects.
            mData.SpotWhoOwnsMe = this;

            base.OnStartup();
            SetupAlarms();
            StartEffects();

            // HACK: Fishing spots don't expose the ability to set footprints on / off 
            // in their config XML, so turn this one off here.
            DisableFootprint("DynamicSlot_ftp_autoGen");
        }


        public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);
            StartEffects();
            return ret;
        }

        public override void Dispose()
        {
            StopActiveEffects();
            StopInactiveEffects();
            ReleaseAllAlarms();
            base.Dispose();
        }

        private void SetupAlarms()
        {
            // Only spots with a schedule and active effects get alarms
            if (mData.HourActive != -1 && mData.ActiveVfxNames != null)
            {
                if (mData.HourDeplete != -1)
                {
                    // The activate alarm resets mDepleteCount, so if both alarms shared an hour
                    // their order would be undefined. Moving depletion 0.01 hours later makes it
                    // run after activation.
                    if (mData.HourActive == mData.HourDeplete)
                    {
                        // Offset slightly so depleting doesn't coincide with activating
                        mData.HourDeplete += 0.01f;
                    }
                    // All three alarms are NeverPersisted. After a load, Clone works out the state
                    // from the current hour instead of relying on saved alarms.
                    AlarmDepleteSpot = AddAlarmDay(mData.HourDeplete, DaysOfTheWeek.All, mData.DepleteSpot, "Deplete Active Fishing Spot", AlarmType.NeverPersisted);
                }

                AlarmActivateSpawner = AddAlarmDay(mData.HourActive, DaysOfTheWeek.All, ActivateSpawner, "Activate Fishing Spot", AlarmType.NeverPersisted);
                if (mData.HourInactive != -1)
                {
                    AlarmDeactivateSpawner = AddAlarmDay(mData.HourInactive, DaysOfTheWeek.All, DeactivateSpawner, "Deactivate Fishing Spot", AlarmType.NeverPersisted);
                }
            }
        }

        public void ReleaseAllAlarms()
        {
            RemoveAlarm(AlarmDepleteSpot);
            RemoveAlarm(AlarmActivateSpawner);
            RemoveAlarm(AlarmDeactivateSpawner);
            // The handles are reset so that a second release, or alarms set up again, never remove
            // stale alarms.
            AlarmDepleteSpot = AlarmHandle.kInvalidHandle;
            AlarmActivateSpawner = AlarmHandle.kInvalidHandle;
            AlarmDeactivateSpawner = AlarmHandle.kInvalidHandle;
        }
                
        public void ActivateSpawner()
        {
            mData.ActivateSpot();
            StartActiveEffects();
        }

        public void DeactivateSpawner()
        {
            mData.DeactivateSpot();
        }

        /// <summary>
        /// Check world and lot state to see if we should display effects. Then run the effects.
        /// </summary>
        public void StartEffects()
        {
            // Nothing to show without fishing data or a valid object
            if (mData == null || !Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                return;
            }
            if (CanSpawnEffects())
            {
                // Inactive effects are made only when the list is null. To rebuild them, as
                // AddStock does, callers must stop them first.
                if (mInactiveEffects == null)
                {
                    mInactiveEffects = new List<VisualEffect>();
                    // The active window check uses the clock directly, in the same way Clone does.
                    if (mData.HourActive != -1 && (mData.ActiveVfxNames != null) &&
                        (mData.HourInactive == -1 || SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, mData.HourActive, mData.HourInactive)))
                    {
                        StartActiveEffects();
                    }

                    List<int> probs = mData.kInactiveProbabilities;
                    int[] indexesOfHighestProbabilities = new int[3];
                    int[] highestProbabilities = new int[] { -1, -1, -1 };
                    // With three or fewer entries every fish gets an effect. With more, only the
                    // three highest probabilities get one.
                    if (probs.Count < 4)
                    {
                        foreach (FishType type in mData.kInactiveFish)
                        {
                            if (type != FishType.None && type != FishType.Box)
                            {
                                VisualEffect effect = VisualEffect.Create("fish" + type.ToString() + "Inactive");
                                effect.ParentTo(this, Slot.EffectSlot);
                                effect.Start();
                                mInactiveEffects.Add(effect);
                            }
                        }
                    }
                    else
                    {
                        // Find the three highest probabilities - only actually used for salmon run,
                        // but will help with probabilistic fish spawning in the future
                        // This is basic bubble down sort to find the three VFX we want to show
                        for (int i = 0; i < probs.Count; i++)
                        {
                            if (mData.kInactiveFish[i] != FishType.None)
                            {
                                int currentIndex = i;
                                int currentProb = probs[i];

                                // This is an insertion into a descending top-3 array. A larger
                                // value pushes the old entry down one place. With probs [5, 9, 2,
                                // 7] the result is [9, 7, 5] at indexes [1, 3, 0]. Ties keep the
                                // earlier index.
                                for (int j = 0; j < 3; j++)
                                {
                                    if (currentProb > highestProbabilities[j])
                                    {
                                        int temp = highestProbabilities[j];
                                        highestProbabilities[j] = currentProb;
                                        currentProb = temp;

                                        temp = indexesOfHighestProbabilities[j];
                                        indexesOfHighestProbabilities[j] = currentIndex;
                                        currentIndex = temp;
                                    }
                                }
                            }
                        }

                        // Spawn the proper effects
                        for (int i = 0; i < 3; i++)
                        {
                            // If fewer than three fish other than None exist, unused slots stay at
                            // index 0, and fish 0 can get its effect more than once.
                            FishType type = mData.kInactiveFish[indexesOfHighestProbabilities[i]];
                            if (type != FishType.None && type != FishType.Box)
                            {
                                VisualEffect effect = VisualEffect.Create("fish" + type.ToString() + "Inactive");
                                effect.ParentTo(this, Slot.EffectSlot);
                                effect.Start();
                                mInactiveEffects.Add(effect);
                            }
                        }
                    }
                }
            }
            else
            {
                StopActiveEffects();
                StopInactiveEffects();
            }
        }

        private bool CanSpawnEffects()
        {
            // Effects only show on ocean water, or on pond and pool terrain while ponds are
            // liquid.
            switch ((TerrainType)World.GetTerrainType(this.Position.x, this.Position.z, 0))
            {
                case TerrainType.Ocean:
                    return true;
                case TerrainType.Pond:
                case TerrainType.Pool:
                    return Sims3.Gameplay.Pools.PondManager.ArePondsLiquid();
                default:
                    return false;
            }
        }

        public void StopInactiveEffects()
        {
            if (this.mInactiveEffects != null)
            {
                foreach (VisualEffect effect in this.mInactiveEffects)
                {
                    effect.Stop();
                    effect.Dispose();
                }
                this.mInactiveEffects = null;
            }
        }

        internal void StartActiveEffects()
        {
            // Don't start them if we are already started
            if (this.mActiveEffects != null)
            {
                return;
            }

            if (CanSpawnEffects())
            {
                this.mActiveEffects = new List<VisualEffect>(this.mData.ActiveVfxNames.Length);
                foreach (string visualEffect in this.mData.ActiveVfxNames)
                {
                    // HACK: If the name is "fishdeathfishactive" _and_ we are in graveyard, 
                    //		 then we need to manually turn on the fog effect inside the urnstone
                    if (visualEffect == "fishdeathfishactive" &&
                        LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Graveyard)
                    {
                        // The urnstone fog is global to the lot, so StopActiveEffects must turn it
                        // off again, which the mGraveyardFogActive flag tracks.
                        Urnstone.FogEffectTurnAllOn(LotCurrent);
                        mGraveyardFogActive = true;
                    }
                    VisualEffect mVisualEffect = VisualEffect.Create(visualEffect);
                    mVisualEffect.ParentTo(this, Slot.EffectSlot);
                    mVisualEffect.Start();
                    this.mActiveEffects.Add(mVisualEffect);
                }                
            }
        }

        public void StopActiveEffects()
        {
            if (this.mActiveEffects != null)
            {
                foreach (VisualEffect effect in this.mActiveEffects)
                {
                    effect.Stop();
                    effect.Dispose();
                }
                this.mActiveEffects = null;

                // HACK: If we are displaying graveyard fog effect, then we need
                //		 to deactivate that manually since it's a global and not
                //       tied to this class in any way.
                if (mGraveyardFogActive)
                {
                    Urnstone.FogEffectTurnAllOff(LotCurrent);
                    mGraveyardFogActive = false;
                }
            }
        }

        public static FishingData GetFishingData(Vector3 fishSpot, GameObjectHitType type)
        {
            // First determine the current water type
            WaterTypes waterType = GetWaterType(type);

            // Now try and find a fish spot
            FishingData data = null;
            // Choose the shortest distance and move forward. If a point is outside their max
            // range, discard it automatically.
            float shortestDistSqrd = float.MaxValue;

            // This first query gathers every spot within the largest parsed range. Each spot's own
            // MaxRange is then checked against squared distances, which avoids square roots.
            foreach (FishingSpot spot in Queries.GetObjects<FishingSpot>(fishSpot,
                sMaxDistanceForSpawnerSearch))
            {
                FishingSpotData spotData = spot.mData;
                float distSqrd = (spot.Position - fishSpot).LengthSqr();
                if (distSqrd < (spotData.MaxRange * spotData.MaxRange) && distSqrd < shortestDistSqrd)
                {
                    shortestDistSqrd = distSqrd;						
                    data = spotData;
                }
            }

            // If we didn't find anything local, find some generic stuff
            if (data == null)
            {
                Dictionary<WaterTypes, FishingData> fishingWorld;
                WorldName worldName = GameUtils.GetCurrentWorld();
                if (sGlobalFishingData.TryGetValue(worldName, out fishingWorld))
                {
                    if (fishingWorld.TryGetValue(waterType, out data))
                    {
                        return data;
                    }
                }
                // This falls back to the Undefined world table. A missing world or water type
                // entry there throws KeyNotFoundException.
                data = sGlobalFishingData[WorldName.Undefined][waterType];
            }

            return data;
        }

        public static WaterTypes GetWaterType(GameObjectHitType type)
        {
            switch (type)
            {
                case GameObjectHitType.WaterPond:
                    return WaterTypes.Pond;
                case GameObjectHitType.WaterPool:
                    return WaterTypes.Pool;
                case GameObjectHitType.WaterSea:
                    return WaterTypes.Ocean;
                default:
                    return WaterTypes.None;
            }
        }

        /// <summary>
        /// This method primes or refreshes the fish vfx on every fishing spot.
        /// </summary>
        public static void UpdateAllFishingSpots()
        {
            FishingSpot[] spots = Queries.GetObjects<FishingSpot>();
            foreach (FishingSpot spot in spots)
            {
                if (spot != null && !spot.HasBeenDestroyed)
                {
                    spot.StartEffects();
                }
            }
        }

        #endregion

        #region Interfaces

        public override bool HasActiveSpawnedObject
        {
            // mData must already be set. PlayerCreatedFishingSpawner skips OnStartup when it has
            // no data.
            get { return this.mData.IsActive; }
        }

        #endregion

        #region CollectionView code

        protected override void StartHelperEffect(SpawnerBase.CollectionHelperSearchType type)
        {
            base.StartHelperEffect(type);

            if (this.mCollectionHelperEffect == null)
            {
                this.mCollectionHelperEffect = VisualEffect.Create("collectionHelperFx");
                this.mCollectionHelperEffect.ParentTo(this, Slot.EffectSlot);
                this.mCollectionHelperEffect.Start();
            }
        }

        protected override void StopHelperEffect()
        {
            base.StopHelperEffect();

            if (this.mCollectionHelperEffect != null)
            {
                this.mCollectionHelperEffect.Stop();
                this.mCollectionHelperEffect.Dispose();
                this.mCollectionHelperEffect = null;
            }
        }

        public override CollectionHelperSearchType SpawnerType
        {
            get { return CollectionHelperSearchType.kFish; }
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_collection_fish", 0u), ThumbnailSize.Medium);
        }
		
        #endregion
    }

    public class PlayerCreatedFishingSpawner : FishingSpot
    {
        #region XML Config tunables

        [Tunable]
        public static float kRadiusForPlayerCreatedSpawner = 10.0f;
        [Tunable]
        static float kAverageTimeToCatchFish = 45.0f;
        [Tunable]
        [TunableComment("Range:  + int  Description:  Number of a breed needed to use stock.")]
        public static int kFishToStockPond = 1;
        [Tunable]
        static float kEnvScorePerDollarValueOfFish = 0.05f;
		[Tunable]
        static float kMaxEnvScore = 20f;

        #endregion

        #region PlayerCreatedFishingSpawner Storage

        private const uint kFish = 0x074762E9;
        private const uint kProbs = 0x074762EC;

        /// <summary>
        /// This variable is used to calculate the environment score contribution from the fish:
        /// kEnvScorePerDollarValueOfFish multiplied by mTotalOriginalCostOfFishes
        /// </summary>
        private int mTotalOriginalCostOfFishes = 0;

        protected override FishingSpotData GetClonedData()
        {
            return null;
        }

        #endregion

        public override void OnCreation()
        {
            // Player ponds are not kept in a new game, so creation stops once the object is
            // destroyed.
            if (GameStates.IsNewGame)
            {
                Destroy();
                return;
            }

            FishingSpawnerInitParameters initParams =
                Simulator.GetObjectInitParameters(ObjectId) as FishingSpawnerInitParameters;
            if (initParams != null)
            {
                List<FishType> types = new List<FishType>(initParams.Type);
                List<int> probs = new List<int>(initParams.Probs);

                mData = new FishingSpotData(types, probs,
                    kRadiusForPlayerCreatedSpawner, kAverageTimeToCatchFish);
                mTotalOriginalCostOfFishes = initParams.Cost;
            }

            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Player ponds have no type template, because GetClonedData returns null, so startup
            // runs only once creation or import has given them data.
            if (this.mData != null)
            {
                base.OnStartup();
            }
        }

        public override void OnLoad()
        {
            List<FishType> fish = mData.GetFish();

            foreach (FishType singleFish in fish)
            {
                if (singleFish != FishType.None)
                {
                    // If a stocked fish type is no longer defined, the pond is disposed. Dispose
                    // may run once for each unknown fish.
                    if (!Fish.sFishData.ContainsKey(singleFish))
                    {
                        // Fish was probably removed from the game patch.
                        // Dispose of the pond.
                        Dispose();
                    }
                }
            }
        }

        public override float GetEnvironmentScore(Actors.Sim sim)
        {
            // The score is capped at kMaxEnvScore. With the defaults a cost of 300 gives 15, and a
            // cost of 500 gives 25, which is capped to 20.
            float environmentScore = kEnvScorePerDollarValueOfFish * mTotalOriginalCostOfFishes;

            return Math.Min(environmentScore, kMaxEnvScore);
        }

        public void AddStock(FishType type)
        {
            // 1. If this fish type doesn't yet exist in this spawning spot, then add it.
            // 2. If it does exist in this spawning spot, make it more probable that we'll get this fish type.
            int index = this.mData.kInactiveFish.IndexOf(type);
            if (index == -1)
            {
                this.mData.kInactiveFish.Add(type);
                this.mData.kInactiveProbabilities.Add(1);
            }
            else
            {
                this.mData.kInactiveProbabilities[index]++;
            }

            // StartEffects only builds inactive effects when the list is null, so the old effects
            // must be stopped first for the new stock to show.
            StopInactiveEffects();
            StartEffects();
        }

        public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool ret = base.ExportContent(resKeyTable, objIdTable, writer);

            // Fish are written as ulong enum values next to their probabilities, in matching
            // order. ImportContent reads them back under the same keys.
            int count = mData.kInactiveFish.Count;
            ulong[] fishList = new ulong[count];
            for (int i = 0; i < count; i++)
            {
                fishList[i] = (ulong)mData.kInactiveFish[i];
            }
            writer.WriteUint64(kFish, fishList);
            writer.WriteInt32(kProbs, mData.kInactiveProbabilities.ToArray());

            return ret;
        }

        public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);
            ulong[] fishAsInts;
            reader.ReadUint64(kFish, out fishAsInts);
            List<FishType> fish = new List<FishType>(fishAsInts.Length);
            foreach (ulong fishInt in fishAsInts)
            {
                // Any fish value that isn't defined fails the whole import, and the data stays
                // unchanged.
                if (!Enum.IsDefined(typeof(FishType), fishInt))
                {
                    return false;
                }
                fish.Add((FishType)fishInt);
            }

            int[] probs;
            reader.ReadInt32(kProbs, out probs);
            List<int> theProbs = new List<int>(probs);

            mData = new FishingSpotData(fish, theProbs,
            kRadiusForPlayerCreatedSpawner, kAverageTimeToCatchFish);

            // OnStartup is called again so that the imported pond gets its owner link, alarms and
            // effects.
            OnStartup();
            return ret;
        }
    }

    /// <summary>
    /// This class holds the different parameters that we want to be able to send down to the Simulator
    /// during the creation process. This is so we can create different visuals during the CAS intro of
    /// how much each spot will cost vs how many breeds they will have.
    /// </summary>
    public class FishingSpawnerInitParameters : Simulator.ObjectInitParameters
    {
        public FishType[] Type;
        public int[] Probs;
        public int Cost;

        FishingSpawnerInitParameters() { }

        /// <summary>
        /// Type and Probs are taken as given. OnCreation copies them into lists that must have
        /// matching lengths.
        /// </summary>
        public FishingSpawnerInitParameters(int cost, int[] probs, params FishType[] type)
        {
            this.Cost = cost;
            this.Type = type;
            this.Probs = probs;
        }
    }

    #region FishingSpotN

    public class FishingSpawner1 : FishingSpot
    {
        /// <summary>
        /// ParseFishingSpots sets this by reflection, using the field name sFishingSpotData.
        /// Renaming it leaves the field unset, and cloning the null template fails.
        /// </summary>
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner2 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner3 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner4 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner5 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner6 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner7 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner8 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner9 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner10 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner11 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner12 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner13 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner14 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner15 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner16 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner17 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner18 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }

    public class FishingSpawner19 : FishingSpot
    {
        private static FishingSpotData sFishingSpotData;
        protected override FishingSpotData GetClonedData() { return sFishingSpotData.Clone(); }
    }
     
    #endregion
}
