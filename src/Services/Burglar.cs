/*
 * Runs the burglar service: it decides when a burglar is sent to the household's lot at night and
 * which burglar may be assigned there. CheckForBurglarSpawn checks, in order, lot ownership,
 * whether any sim from the service is active on the lot, the cooldown in WhenLastBurgled, the time
 * window and whether all sims are asleep or gone. It then rolls a chance scaled by luck buffs and
 * household wealth. On success it sets a persisted alarm whose BurglarSpawnHelper checks the lot
 * again before spawning. One static instance in sBurglar is set up by Create and cleared by
 * Destroy, and BurglarsFriends lets a sim who freed a burglar keep that burglar away from their
 * household.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Services
{
    class Burglar : Service
    {
        /// <summary>
        /// Single shared instance, set by every constructor call and read through Instance; it is
        /// null after DestroyBurglar.
        /// </summary>
        static Burglar sBurglar;

        /// <summary>
        /// Keyed by lot ID; the value is compared against SimClock.ElapsedCalendarDays() to enforce
        /// MinDaysBetweenBurgles.
        /// </summary>
        public Dictionary<ulong, int> WhenLastBurgled = new Dictionary<ulong, int>();

        /// <summary>
        /// Maps a burglar to the sims who set him free; CanSimBeAssignedToLot refuses any household
        /// that contains one of them.
        /// </summary>
        public Dictionary<SimDescription, List<SimDescription>> BurglarsFriends = new Dictionary<SimDescription, List<SimDescription>>();

        [Tunable]
        static Service.ServiceTuning kServiceTuning = new ServiceTuning();

        [Tunable]
        [TunableComment("Length of time (in hours) that repairman waits before leaving the lot, after his work is done")]
        static float kDelayBeforeLeaving = 0;

        [Tunable]
        [TunableComment("Value of stealing quota, as percentage of total household worth. Should be between 0 and 1.")]
        static float kStealingQuota = 0.1f;

        [TunableComment("Max value of stolen goods, in Simoleans.")]
        [Tunable]
        static int kMaxValueOfStolenGoods = 10000;

        [Tunable]
        [TunableComment("The maximum number of objects the burgler can steal.")]
        static int kMaxNumberOfObjectsToSteal = 25;

        [Tunable]
        [TunableComment("The percentage of our quota we can go over or under the quota to be considered done stealing. Should be between 0 and 1.")]
        static float kQuotaThreshold = 0.05f;

        [TunableComment("The chance of a burglar appearing once everyone is asleep. Should be between 0 and 1.")]
        [Tunable]
        static float kChanceOfBurglar = 0.08f;

        [Tunable]
        [TunableComment("The earliest time the burglar will burgle. Units: SimHours(Military), Type: Float, Range:  [0, 24).  Initial GPE value is 19 (7pm).")]
        static float kEarliestBurgleTime = 19f;

        [TunableComment("The latest time the burglar will burgle. Units: SimHours(Military), Type: Float, Range:  [0, 24).  Initial GPE value is 0 (12am).  Note:  This is additive with kMaxHoursToShowUp. If you want the actual last time of the burglary to be 5am and the value of kMaxHoursToShowUp is 5, then this should be 0 (12am).")]
        [Tunable]
        static float kLatestBurgleTime = 0f;

        [Tunable]
        [TunableComment("The max number of hours after the last sim goes to sleep a burgler will show up. Actual time will be randomly chosen between 0 and this value.")]
        static float kMaxHoursToShowUp = 5f;

        [TunableComment("The minimum number of days between burgles.")]
        [Tunable]
        static int kMinDaysBetweenBurgles = 5;

        [Tunable]
        [TunableComment("The amount a sim's relationship with the burglar decreases when he robs that sim's house.")]
        static int kBurglarReactionRelationshipHit = -10;

        [TunableComment("For each kSimoleansForOnePercentIncrease dollars of household worth, the chance of a burglar spawning is increased by 1 percent.")]
        [Tunable]
        static float kSimoleansForOnePercentIncrease = 10000;

        [TunableComment("The maximum chance of a burglar spawning. Range:[0,1]")]
        [Tunable]
        static float kMaxBurglarSpawnChance = 0.25f;

        [Tunable]
        [TunableComment("The route radius for the burglar's steal interaction.")]
        public static float kStealRouteRadius = 2f;

        [TunableComment("The relationship required for the sim to not rob your house.")]
        [Tunable]
        public static int kRelationshipToNotRobHouse = 75;

        /// <summary>
        /// Carries only a lot ID, so the persisted alarm can find the lot again when it fires;
        /// every spawn condition is checked again at that moment, not when the alarm was scheduled.
        /// </summary>
        [Persistable]
        class BurglarSpawnHelper
        {
            /// <summary>
            /// Defaults to ulong.MaxValue when the parameterless constructor is used.
            /// </summary>
            ulong mLotID = ulong.MaxValue;

            BurglarSpawnHelper()
            {
            }

            public BurglarSpawnHelper(ulong lotID)
            {
                mLotID = lotID;
            }

            public void SpawnBurglar()
            {
                Lot lot = LotManager.GetLot(mLotID);
                // The household, the world-lot test and the asleep-or-gone test can all change
                // during the delay, so a burglar spawns only if every condition still holds.
                if (lot != null && lot.EffectiveHousehold == Household.ActiveHousehold && lot != LotManager.GetWorldLot() && lot.AreAllSimsAsleepOrGone(null))
                {
                    lot.SpawnBurglar();
                }
            }
        }

        public Burglar()
        {
            sBurglar = this;
        }

        /// <summary>
        /// If the current world does not allow burglars, any existing instance is torn down.
        /// Otherwise an instance is created when none exists, or the existing one is given
        /// PostLoadFixup.
        /// </summary>
        public static void Create()
        {
            if (!ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Burglar))
            {
                DestroyBurglar();
            }
            else if (sBurglar == null)
            {
                sBurglar = new Burglar();
            }
            else
            {
                sBurglar.PostLoadFixup();
            }
        }

        public static void Destroy()
        {
            DestroyBurglar();
        }

        static void DestroyBurglar()
        {
            Service.Destroy(sBurglar);
            sBurglar = null;
        }

        public static Burglar Instance
        {
            get
            {
                return sBurglar;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.Burglar;
            }
        }

        protected override bool NeedsAssignment(Lot lot)
        {
            // Only one burglar at a time: a lot with a pending request gets no new assignment
            // while a burglar is already assigned to it.
            return IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot);
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            return new BurglarSituation(this, assignedLot, createdSim, cost);
        }

        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            // Burglars' needs never decay and they cannot be killed while working; they can also
            // be married and contacted.
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = false;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            // Chooses GetInt(1, 4) distinct traits from these four. Each pick is removed from the
            // list so the same trait is never added twice, and the hidden Burglar trait is added
            // in every case.
            List<TraitNames> list = new List<TraitNames>(new TraitNames[]
            {
                TraitNames.Athletic, 
                TraitNames.Kleptomaniac, 
                TraitNames.Evil, 
                TraitNames.Unlucky
            });
            int numTraits = RandomUtil.GetInt(1, list.Count);
            for (int i = 0; i < numTraits; i++)
            {
                TraitNames trait = RandomUtil.GetRandomObjectFromList(list);
                simDescription.TraitManager.AddElement(trait);
                list.Remove(trait);
            }
            simDescription.TraitManager.AddHiddenElement(TraitNames.Burglar);
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Burglar";
        }

        protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
        {
            // A lot with no effective household can never be assigned a burglar.
            if (lot.EffectiveHousehold == null)
            {
                return false;
            }
            List<SimDescription> list = null;
            // TryGetValue leaves list null when this burglar has never been set free, and the
            // Contains check below is then skipped.
            BurglarsFriends.TryGetValue(simDescription, out list);
            // A single household member vetoes the assignment by being in the Criminal occupation,
            // by having freed this burglar, or by being liked at or above
            // kRelationshipToNotRobHouse (75).
            foreach (Sim sim in lot.EffectiveHousehold.Sims)
            {
                if (sim.Occupation is Criminal)
                {
                    return false;
                }
                if (list != null && list.Contains(sim.SimDescription))
                {
                    return false;
                }
                // The false argument only looks up an existing relationship, so strangers give
                // null and do not block the robbery.
                Relationship relationship = Relationship.Get(simDescription, sim.SimDescription, false);
                if (relationship != null && relationship.LTR.Liking >= kRelationshipToNotRobHouse)
                {
                    return false;
                }
            }
            return true;
        }

        protected override Vector3 GetNPCStartPosition(Lot lot)
        {
            return Service.GetPositionNearLotCorners(lot);
        }

        public override bool GetToKnowWorkerWhenHeArrivesOnLot(Lot lot)
        {
            return false;
        }

        public override void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService)
        {
            // Requests for null lots and base-camp lots are dropped before they reach the base
            // service.
            if (lot != null && !lot.IsBaseCampLotType)
            {
                base.MakeServiceRequest(lot, active, simRequestingService);
            }
        }

        /// <summary>
        /// Records that actor freed this burglar, creating the list on first use. A repeat call
        /// appends the same sim again, which does not change the Contains check that reads it.
        /// </summary>
        public void SimSetBurglarFree(Sim actor, Sim burglar)
        {
            List<SimDescription> list = null;
            if (BurglarsFriends.ContainsKey(burglar.SimDescription))
            {
                list = BurglarsFriends[burglar.SimDescription];
            }
            else
            {
                list = new List<SimDescription>();
                BurglarsFriends.Add(burglar.SimDescription, list);
            }
            list.Add(actor.SimDescription);
        }

        public void CheckForBurglarSpawn(Lot lot, Sim sim)
        {
            Sim selectedActor = PlumbBob.SelectedActor;
            // Stops when the selected sim belongs to a household that does not own this
            // residential lot; with no selected actor or no household, the check goes on.
            if (selectedActor != null && selectedActor.Household != null && !selectedActor.HouseholdOwnsResidentialLot(lot))
            {
                return;
            }
            if (IsAnySimActiveOnLot(lot))
            {
                return;
            }
            // Cooldown: if the lot was burgled on day 10 and MinDaysBetweenBurgles is 5, checks on
            // days 10 to 14 stop here.
            if (WhenLastBurgled.ContainsKey(lot.LotId) && SimClock.ElapsedCalendarDays() - WhenLastBurgled[lot.LotId] < MinDaysBetweenBurgles)
            {
                return;
            }
            DateAndTime dateAndTime = SimClock.CurrentTime();
            // A window that wraps past midnight is shifted by 24 hours. With earliest 19 and
            // latest 3, 1am becomes hour 25, checked against latestHour 27, and passes. With the
            // default latest of 0, hours after midnight are not shifted and fall below 19, so only
            // 19 to 24 passes.
            float currentHour = kLatestBurgleTime < kEarliestBurgleTime && dateAndTime.Hour < kLatestBurgleTime ? dateAndTime.Hour + 24f : dateAndTime.Hour;
            float latestHour = kLatestBurgleTime < kEarliestBurgleTime ? kLatestBurgleTime + 24f : kLatestBurgleTime;
            if (currentHour < kEarliestBurgleTime || currentHour > latestHour)
            {
                return;
            }
            if (lot.AreAllSimsAsleepOrGone(sim))
            {
                // The bonus grows in whole percent steps: net worth 35,000 / 10,000 truncates to
                // 3, giving 0.03.
                float wealthBonus = 0.01f * (int)(lot.EffectiveHousehold.NetWorthOfHouseholdObjects / kSimoleansForOnePercentIncrease);
                float chance = kChanceOfBurglar;
                // Each sim on the lot with a lucky or unlucky buff multiplies the base chance
                // again, so several buffed sims compound. The wealth bonus is added after these
                // multipliers and is not scaled by them.
                foreach (Sim sim2 in lot.GetSims())
                {
                    BuffManager buffManager = sim2.BuffManager;
                    if (buffManager.HasLuckyBuff())
                    {
                        chance *= TraitTuning.FeelingLuckyTraitBurglarMultiplier;
                    }
                    if (buffManager.HasUnluckyBuff())
                    {
                        chance *= TraitTuning.FeelingUnluckyTraitBurglarMultiplier;
                    }
                }
                // Default example: 0.08 base plus a 0.03 bonus gives 0.11, and the sum is always
                // capped at kMaxBurglarSpawnChance (0.25).
                if (RandomUtil.RandomChance01(Math.Min(chance + wealthBonus, kMaxBurglarSpawnChance)))
                {
                    // The delay is drawn from 1 to kMaxHoursToShowUp hours, and AlwaysPersisted
                    // keeps the alarm across a save and load.
                    float delay = RandomUtil.GetFloat(1f, kMaxHoursToShowUp);
                    BurglarSpawnHelper burglarSpawnHelper = new BurglarSpawnHelper(lot.LotId);
                    lot.AlarmManager.AddAlarm(delay, TimeUnit.Hours, burglarSpawnHelper.SpawnBurglar, "Burglar spawn alarm", AlarmType.AlwaysPersisted, this);
                }
            }
        }

        protected override Service.ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public static float DelayBeforeLeaving
        {
            get
            {
                return kDelayBeforeLeaving;
            }
        }

        public static float StealingQuota
        {
            get
            {
                return kStealingQuota;
            }
        }

        public static float MaxValueOfStolenGoods
        {
            get
            {
                return kMaxValueOfStolenGoods;
            }
        }

        public static int MaxNumberOfObjectsToSteal
        {
            get
            {
                return kMaxNumberOfObjectsToSteal;
            }
        }

        public static float QuotaThreshold
        {
            get
            {
                return kQuotaThreshold;
            }
        }

        public static float ChanceOfBurglar
        {
            get
            {
                return kChanceOfBurglar;
            }
        }

        public static float MaxHoursToShowUp
        {
            get
            {
                return kMaxHoursToShowUp;
            }
        }

        public static int MinDaysBetweenBurgles
        {
            get
            {
                return kMinDaysBetweenBurgles;
            }
        }

        public static int BurglarReactionRelationshipHit
        {
            get
            {
                return kBurglarReactionRelationshipHit;
            }
        }

        public static float SimoleansForOnePercentIncrease
        {
            get
            {
                return kSimoleansForOnePercentIncrease;
            }
        }

        public static float MaxBurglarSpawnChance
        {
            get
            {
                return kMaxBurglarSpawnChance;
            }
        }
    }
}
