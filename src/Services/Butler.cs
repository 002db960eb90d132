/*
 * Runs the butler as a single, game-wide service and holds its tunables. Create builds the one
 * instance or refreshes an existing one, and it tears the service down in worlds where butlers
 * aren't valid. When the base Service finds a lot that needs a butler, it spawns a sim, gives it
 * fixed properties and traits, and wraps it in a ButlerSituation. Lot-level calls such as
 * AskToCook and RemoveButlersFromLot then reach that situation or instance through the shared
 * static sButler.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    public class Butler : Service
    {
        [Tunable, TunableComment("Range: Motive value. Description: Hunger at or below which the butler starts cooking for a hungry household member.")]
        private static float kMinHungerBeforeStartCooking = -20f;
        [Tunable, TunableComment("Range: Hours. Description: How long before a sleeping sim wakes up the butler may start cooking.")]
        private static float kTimeCanStartCookBeforeSimWakes = 1f;
        [Tunable, TunableComment("Range: Hours. Description: Length of time the butler waits before routing to the lot.")]
        private static float kDelayBeforeArriving = 0.5f;
        [Tunable, TunableComment("Range: Minutes. Description: Minutes before the butler tries cooking again after an interrupted cooking session.")]
        private static float kTimeBeforeRestartCooking = 60f;
        [Tunable, TunableComment("Range: Minutes. Description: Minutes leftovers stay out before the butler puts them away.")]
        private static float kTimeWaitBeforePutawayLeftovers = 60f;
        [Tunable, TunableComment("Range: Minutes. Description: Minutes between two successful cooking sessions.")]
        private static float kTimeBetweenSuccessfulCookingSessions = 240f;
        [Tunable, TunableComment("Range: Liking. Description: Liking toward the household at or below which the butler quits.")]
        private static float kRelationshipLevelForQuit = -50f;
        [Tunable, TunableComment("Range: 0-100. Description: Chance of the Good Advice moodlet when asking the butler for advice.")]
        private static float kChanceGetGoodAdviceMoodlet = 50f;
        [Tunable, TunableComment("Multiplier on the score of using an object in the same room as a sleeping household member.")]
        private static float kUseObjectInSameRoomAsSleeperMultiplier = 0.1f;
        [Tunable, TunableComment("Tuning of the butler service.")]
        private static ServiceTuning kServiceTuning = new ServiceTuning();

        /// <summary>
        /// Shared instance that every static member goes through. The constructor and Create both
        /// set it, and Destroy clears it, so static callers have to cope with it being null.
        /// </summary>
        private static Butler sButler;

        /// <summary>
        /// Any construction replaces the shared instance, so the most recently built Butler is the
        /// one the static methods use.
        /// </summary>
        public Butler()
        {
            sButler = this;
        }

        public static Butler Instance
        {
            get { return sButler; }
        }

        /// <summary>
        /// These read-only accessors let other code read the private tunables without being able to
        /// assign them.
        /// </summary>
        public static float MinHungerBeforeStartCooking
        {
            get { return kMinHungerBeforeStartCooking; }
        }

        public static float TimeCanStartCookBeforeSimWakes
        {
            get { return kTimeCanStartCookBeforeSimWakes; }
        }

        public static float DelayBeforeArriving
        {
            get { return kDelayBeforeArriving; }
        }

        public static float TimeBeforeRestartCooking
        {
            get { return kTimeBeforeRestartCooking; }
        }

        public static float TimeWaitBeforePutawayLeftovers
        {
            get { return kTimeWaitBeforePutawayLeftovers; }
        }

        public static float TimeBetweenSuccessfulCookingSessions
        {
            get { return kTimeBetweenSuccessfulCookingSessions; }
        }

        public static float RelationshipLevelForQuit
        {
            get { return kRelationshipLevelForQuit; }
        }

        public static float ChanceGetGoodAdviceMoodlet
        {
            get { return kChanceGetGoodAdviceMoodlet; }
        }

        public static float UseObjectInSameRoomAsSleeperMultiplier
        {
            get { return kUseObjectInSameRoomAsSleeperMultiplier; }
        }

        /// <summary>
        /// The base Service reads this shared tuning object for its service settings.
        /// </summary>
        protected override ServiceTuning Tuning
        {
            get { return kServiceTuning; }
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.Butler; }
        }

        /// <summary>
        /// Create is safe to call again, for example after a load. In a valid world it builds the
        /// instance only when none exists; otherwise it runs PostLoadFixup on the existing one. In
        /// an invalid world it falls through to Destroy, so a butler carried into a world that
        /// doesn't allow them gets removed.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Butler))
            {
                if (sButler == null)
                {
                    sButler = new Butler();
                }
                else
                {
                    sButler.PostLoadFixup();
                }
                return;
            }
            Destroy();
        }

        /// <summary>
        /// The field is cleared after the base teardown, so later static calls see no butler and
        /// RemoveButlersFromLot returns early.
        /// </summary>
        public static void Destroy()
        {
            Service.Destroy(sButler);
            sButler = null;
        }

        /// <summary>
        /// This does nothing if the sim isn't in a ButlerSituation, so calling it for a sim that
        /// isn't a butler is harmless.
        /// </summary>
        public static void AskToCook(Sim butler)
        {
            ButlerSituation situation = ServiceSituation.FindServiceSituationInvolving(butler) as ButlerSituation;
            if (situation != null)
            {
                situation.PrepareFood(false);
            }
        }

        /// <summary>
        /// Ends the job of each butler assigned to the lot, then clears the lot's service state. It
        /// returns quietly when there is no butler service or no lot.
        /// </summary>
        public static void RemoveButlersFromLot(Lot lot)
        {
            if (sButler == null || lot == null)
            {
                return;
            }
            foreach (Sim butler in sButler.GetSimsAssignedToLot(lot))
            {
                sButler.EndService(butler.SimDescription);
            }
            sButler.ClearServiceForLot(lot);
        }

        /// <summary>
        /// A lot gets a new butler only while it has an open request and no butler is assigned,
        /// which keeps a lot from getting a second butler.
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            return IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot);
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // The spawned butler is marked as someone the household can fire before the situation
            // takes it over.
            createdSim.CanBeFired = true;
            return new ButlerSituation(this, assignedLot, createdSim, cost);
        }

        /// <summary>
        /// Butlers can't die on the job, but they can be married and contacted like ordinary sims.
        /// </summary>
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.CanBeKilledOnJob = false;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
        }

        /// <summary>
        /// Every butler gets Neat and FamilyOriented, plus one trait picked at random from
        /// NaturalCook, Charismatic and Friendly.
        /// </summary>
        protected override void SetTraits(SimDescription simDescription)
        {
            simDescription.TraitManager.AddElement(TraitNames.Neat);
            simDescription.TraitManager.AddElement(TraitNames.FamilyOriented);
            List<TraitNames> traits = new List<TraitNames>(new TraitNames[] { TraitNames.NaturalCook, TraitNames.Charismatic, TraitNames.Friendly });
            TraitNames trait = RandomUtil.GetRandomObjectFromList<TraitNames>(traits);
            simDescription.TraitManager.AddElement(trait);
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Butler Service";
        }

        /// <summary>
        /// Builds a new list on every read, so callers can change the result without affecting
        /// other reads.
        /// </summary>
        public override List<CommodityKind> ServiceMotives
        {
            get
            {
                return new List<CommodityKind>(new CommodityKind[] { CommodityKind.LookAfterBabyOrToddler, CommodityKind.LookAfterChild, CommodityKind.BabysitterClean });
            }
        }
    }
}
