/*
 * Defines the repairman service: a single instance that is created or destroyed according to
 * whether the current world supports it, and that turns service requests into repair visits. Each
 * repairman NPC gets a random Handiness level, the Handy trait plus two other random traits, and
 * fixed NPC flags. Tunable timings for arrival, leaving, checks and maximum fixing time are
 * exposed through static properties.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;


namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// The constructor stores the new instance in sRepairman, which Instance returns.
    /// </summary>
    public class Repairman : Service
    {
        /// <summary>
        /// Lower bound of the random Handiness level given to each created repairman.
        /// </summary>
        [Tunable]
        [TunableComment("Min Handiness Skil")]
        static int kMinHandinessSkill = 5;
        /// <summary>
        /// Upper bound of the random Handiness level given to each created repairman.
        /// </summary>
        [Tunable]
        [TunableComment("Max Handiness Skil")]
        static int kMaxHandinessSkill = 10;

        [Tunable]
        static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

        #region Creation and Destruction
        static Repairman sRepairman;

        public Repairman()
        {
            sRepairman = this;
        }

        /// <summary>
        /// In a world that supports the repairman, the single instance is created if it is missing,
        /// or has its post-load fixup run if it exists. In any other world the instance is
        /// destroyed and the static is cleared.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Repairman))
            {
                if (sRepairman == null)
                {
                    new Repairman();
                }
                else
                {
                    sRepairman.PostLoadFixup();
                }
            }
            else
            {
                DestroyRepairman();
            }
        }

        public static void Destroy()
        {
            DestroyRepairman();
        }

        /// <summary>
        /// Passes the current instance to Service.Destroy, then clears sRepairman so a later Create
        /// builds a new one.
        /// </summary>
        static void DestroyRepairman()
        {
            Service.Destroy(sRepairman);
            sRepairman = null;
        }

        public static Repairman Instance
        {
            get
            {
                return sRepairman;
            }
        }
        #endregion Creation and Destruction

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.Repairman;
            }
        }

        /// <summary>
        /// A lot needs a repairman only when the service is requested there and no Sim is already
        /// assigned to it, which keeps one repairman per lot.
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            return (IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot));
        }

        /// <summary>
        /// A pending Flooding move-in scenario builds its own situation. It is then cleared from
        /// the lot so that only the first visit uses it. Any other visit makes the NPC fireable and
        /// starts a normal RepairmanSituation.
        /// </summary>
        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            if (assignedLot.MoveInScenario is Scenarios.Flooding)
            {
                ServiceSituation scenarioSituation = assignedLot.MoveInScenario.SetupSituation(this, createdSim);
                assignedLot.MoveInScenario = null;
                return scenarioSituation;
            }
            else
            {
                createdSim.CanBeFired = true;

                return new RepairmanSituation(this, assignedLot, createdSim, cost);
            }
        }

        /// <summary>
        /// Adds the Handiness skill and forces one level-up for each point of the random level. For
        /// example, a roll of 7 runs the loop seven times from the newly added skill.
        /// </summary>
        public override void UpdateCreatedSim(Sim sim)
        {
            Skill handiness = sim.SkillManager.AddElement(SkillNames.Handiness);
            int handinessLevel = RandomUtil.GetInt(kMinHandinessSkill, kMaxHandinessSkill);

            for (int i = 0; i < handinessLevel; i++)
            {
                handiness.ForceGainPointsForLevelUp();
            }
        }

        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = true;
            simDescription.Marryable = true;
            simDescription.CanStartFires = false;
            simDescription.Contactable = true;
        }

        /// <summary>
        /// Each of the two passes picks a random trait from the list and then removes it, so the
        /// two extra traits always differ from each other and from Handy.
        /// </summary>
        protected override void SetTraits(SimDescription simDescription)
        {
            // add Handy
            simDescription.TraitManager.AddElement(TraitNames.Handy);

            // add an additional 2 traits  -- can't be NPC, hermit, genius, shy(not herm), perverse(not herm), shy, recluse, toughguy, pessimist
            List<TraitNames> traitChoice = new List<TraitNames>(new TraitNames[] {
                TraitNames.Grumpy,
                TraitNames.GreenThumb,
                TraitNames.Workaholic,
                TraitNames.Clumsy,
                TraitNames.LovesTheOutdoors});

            for (int i = 0; i < 2; i++)
            {
                TraitNames chosenTrait = RandomUtil.GetRandomObjectFromList(traitChoice);
                simDescription.TraitManager.AddElement(chosenTrait);
                traitChoice.Remove(chosenTrait);
            }
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Repairman Service";
        }

        /// <summary>
        /// Builds a new one-item list each time it is read, so callers never share or change a
        /// stored list.
        /// </summary>
        public override List<CommodityKind> ServiceMotives
        {
            get
            {
                return new List<CommodityKind>(new CommodityKind[]
                {
                    CommodityKind.BeRepairman
                });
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

        /// <summary>
        /// Hours the repairman waits before routing to the lot.
        /// </summary>
        [Tunable]
        [TunableComment("Length of time (in hours) that repairman waits before routing to lot")]
        private static float kDelayBeforeArriving = 1f;
        public static float DelayBeforeArriving
        {
            get
            {
                return kDelayBeforeArriving;
            }
        }

        [Tunable]
        [TunableComment("Length of time (in hours) that repairman waits before leaving the lot, after his work is done")]
        private static float kDelayBeforeLeaving = 0.3f;
        public static float DelayBeforeLeaving
        {
            get
            {
                return kDelayBeforeLeaving;
            }
        }


        /// <summary>
        /// Minutes between checks that everything is repaired.
        /// </summary>
        [Tunable]
        [TunableComment("Length of time (in minutes) between checks that everything is repaired")]
        private static float kCheckTime = 5f;
        public static float CheckTime
        {
            get
            {
                return kCheckTime;
            }
        }

        [Tunable]
        [TunableComment("Max length of time (in hours) that repairman will fix for before leaving")]
        private static float kMaxFixingTime = 4f;
        public static float MaxFixingTime
        {
            get
            {
                return kMaxFixingTime;
            }
        }

        [Tunable]
        [TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with")]
        private static float kExtraWaitTimeAfterSocializing = 0.5f;
        public static float ExtraWaitTimeAfterSocializing
        {
            get
            {
                return kExtraWaitTimeAfterSocializing;
            }
        }
    }
}
