/*
 * Runs the repo man as a single shared service object whose constructor stores itself in a static
 * field, so Instance finds it. Create builds that object or refreshes an existing one when the
 * current world supports this service type, and tears it down otherwise. The tunable delays are
 * exposed through static properties, the overrides tell the base Service when a lot needs a repo
 * man and which situation to start, and the NPC's description gets fixed flags and a random set of
 * unfriendly traits.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Actors;

using Sims3.Gameplay;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.Gameplay.Services
{
    public class Repoman : Service
    {
        [Tunable]
        static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

        [Tunable, TunableComment("Length of time (in hours) that repoman waits before routing to lot. Default 1.0f")]
        static float kDelayBeforeArriving = 1.0f;

        [Tunable, TunableComment("Length of time (in hours) that repoman waits before leaving the lot, after his work is done. Default 0.3f")]
        static float kDelayBeforeLeaving = 0.3f;

        [Tunable, TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with.")]
        static float kExtraWaitTimeAfterSocializing = 0.5f;

        /// <summary>
        /// Public flag with no logic attached here; it starts false and is left for other code to
        /// read or set.
        /// </summary>
        public bool NeedsSpecialRouting = false;

        private static Repoman sRepoman = null;
        public static Repoman Instance
        {
            get { return Repoman.sRepoman; }
        }

        /// <summary>
        /// Starts empty and is handed out as the same list object by ServiceMotives, so anything a
        /// caller adds shows up there.
        /// </summary>
        public List<CommodityKind> ValidServiceMotives = new List<CommodityKind>();

        /// <summary>
        /// Constructor, also initializes the sRepoman static variable.
        /// </summary>
        public Repoman()
        {
            Repoman.sRepoman = this;
        }

        public static void Create()
        {
            // When the instance already exists, for example after a load, it is refreshed with
            // PostLoadFixup instead of being replaced.
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Repoman))
            {
                if (Repoman.sRepoman == null)
                    new Repoman();
                else
                    sRepoman.PostLoadFixup();
            }
            else
            {
                DestroyRepoman();
            }
        }

        public static void Destroy()
        {
            DestroyRepoman();
        }
        private static void DestroyRepoman()
        {
            Service.Destroy(sRepoman);
            // Clearing the static afterwards means the next Create builds a fresh instance instead
            // of fixing up the destroyed one.
            sRepoman = null;
        }

        protected override ServiceTuning Tuning
        {
            get { return kServiceTuning; }
        }

        public static float DelayBeforeArriving
        {
            get { return Repoman.kDelayBeforeArriving; }
        }

        public static float DelayBeforeLeaving
        {
            get { return Repoman.kDelayBeforeLeaving; }
        }

        public static float ExtraWaitTimeAfterSocializing
        {
            get { return kExtraWaitTimeAfterSocializing; }
        }

        #region overrides

        public override ServiceType ServiceType
        {
            get { return ServiceType.Repoman; }
        }

        protected override bool NeedsAssignment(Lot lot)
        {
            // A lot needs assignment only when service was requested and no sim is assigned there
            // yet, so a lot with a repo man already on the way gets no second one.
            if (IsServiceRequested(lot) == true)
                if (IsAnySimAssignedToLot(lot) == false)
                    return true;
            return false;
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // A BurialGround move-in scenario sets up its own situation; the scenario is cleared
            // afterwards so it runs only once for that lot.
            if (assignedLot.MoveInScenario is Scenarios.BurialGround)
            {
                ServiceSituation sit = assignedLot.MoveInScenario.SetupSituation(this, createdSim);
                assignedLot.MoveInScenario = null;
                return sit;
            }
            return new RepomanSituation(this, assignedLot, createdSim, cost);
        }

        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = false;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
            simDescription.ShowSocialsOnSim = false;
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            // the repo man is a mean spirited, frugal, and possibly evil individual.
            List<TraitNames> badTraits = new List<TraitNames>(new TraitNames[] { TraitNames.MeanSpirited, TraitNames.Frugal, TraitNames.Evil, TraitNames.Loner, TraitNames.Inappropriate });
            // Picks how many traits to add, at least one and at most the list's size.
            int numBadTraits = RandomUtil.GetInt(1, badTraits.Count);
            for (int i = 0; i < numBadTraits; i++)
            {
                TraitNames selectedTrait = RandomUtil.GetRandomObjectFromList(badTraits);
                simDescription.TraitManager.AddElement(selectedTrait);
                // Removing each chosen trait keeps it from being picked twice, so a count of 3
                // gives three different traits.
                badTraits.Remove(selectedTrait);
            }
        }

        public override List<CommodityKind> ServiceMotives
        {
            get { return ValidServiceMotives; }
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return null;
        }

        #endregion

        public static void FireTeleportEffect(IGameObject go)
        {
            // Plays the teleport effect once, placed at the object's position and facing its
            // forward and up vectors.
            VisualEffect effectString = VisualEffect.Create("repoTeleport");
            effectString.SetPosAndOrient(go.Position, go.ForwardVector, go.UpVector);
            effectString.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
        }
    }
}
