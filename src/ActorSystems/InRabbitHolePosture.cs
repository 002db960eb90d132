/*
 * Represents a sim being inside a rabbit hole as a posture, and adds two hidden interactions that
 * move a sim in and out of one. The posture stores the sim and the rabbit hole, and that rabbit
 * hole also serves as its Container and ParentId. Leaving goes through GetStandingTransition,
 * which builds an ExitRabbitHole instance. ExitRabbitHole's Test passes only while the sim's
 * posture satisfies PostureInRabbitHole for that target, a kind this posture's Satisfaction scores
 * at 1. EnterRabbitHole hands the whole entry to the rabbit hole's route-and-enter method.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
    public class InRabbitHolePosture : Posture, ITakeMemorySnapshotOfParentPosture
    {
        /// <summary>
        /// The sim in this posture; GetStandingTransition uses it as the exit's actor and OnReset
        /// restores its opacity.
        /// </summary>
        private Sim mActor;
        private RabbitHole mRabbitHole;

        private InRabbitHolePosture()
        {
        }

        /// <summary>
        /// Both values are stored as given with no null check; a null rabbit hole leaves Container
        /// null and makes ParentId return InvalidObjectGuid.
        /// </summary>
        public InRabbitHolePosture(Sim actor, RabbitHole rabbitHole)
            : base(null)
        {
            mActor = actor;
            mRabbitHole = rabbitHole;
        }

        /// <summary>
        /// Container and ParentId read the same field, so setting a new rabbit hole here changes
        /// both of them too.
        /// </summary>
        public RabbitHole CurrentRabbitHole
        {
            get
            {
                return mRabbitHole;
            }
            set
            {
                mRabbitHole = value;
            }
        }
        public override bool AllowsReactionOverlay()
        {
            return false;
        }
        public override bool AllowsNormalSocials()
        {
            return false;
        }
        public override bool AllowsRouting()
        {
            return false;
        }
        public override bool PerformIdleLogic
        {
            get
            {
                return false;
            }
        }

        protected override void PopulateInteractions()
        {
        }
        public override bool Implicit
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// PostureInRabbitHole and MayCarryChild score 1. IsTarget scores 1 only when the target is
        /// the current rabbit hole, so any other object scores 0. Every other kind scores 0.
        /// </summary>
        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            switch (condition)
            {
                case CommodityKind.PostureInRabbitHole:
                    return 1f;

                case CommodityKind.MayCarryChild:
                    return 1;

                case CommodityKind.IsTarget:
                    {
                        if (target == Container)
                        {
                            return 1f;
                        }
                        return 0f;
                    }
            }
            return 0f;
        }

        /// <summary>
        /// Leaving this posture runs ExitRabbitHole on the stored rabbit hole at user-directed
        /// priority, so that interaction's Test must pass for the transition to run.
        /// </summary>
        public override InteractionInstance GetStandingTransition()
        {
            return ExitRabbitHole.Singleton.CreateInstance(mRabbitHole, mActor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
        }

        /// <summary>
        /// Returns null after the base idle runs, so no bridge origin is produced.
        /// </summary>
        public override BridgeOrigin Idle()
        {
            base.Idle();
            return null;
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.RabbitHole;
        }

        public override void Shoo(bool @yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override IGameObject Container
        {
            get
            {
                return mRabbitHole;
            }
        }

        public override string Name
        {
            get
            {
                return Localization.LocalizeString("Gameplay/Actors/Postures:InRabbitHole", new object[0]);
            }
        }

        /// <summary>
        /// Sets the actor's opacity back to 1 on reset and returns null instead of a replacement
        /// posture.
        /// </summary>
        public override Posture OnReset(IGameObject objectBeingReset)
        {
            mActor.SetOpacity(1f, 0f);
            return null;
        }

        /// <summary>
        /// A current posture that satisfies any carrying, riding, being-ridden or horse-leading
        /// kind counts as compatible. Every other posture is decided by the base check.
        /// </summary>
        public override bool Compatible(Posture currentPosture)
        {
            if (currentPosture.Satisfies(CommodityKind.CarryingChild, null) || currentPosture.Satisfies(CommodityKind.CarryingObject, null) || currentPosture.Satisfies(CommodityKind.CarryingPet, null) || currentPosture.Satisfies(CommodityKind.CarryingHoloPet, null) || currentPosture.Satisfies(CommodityKind.Riding, null) || currentPosture.Satisfies(CommodityKind.BeingRidden, null) || currentPosture.Satisfies(CommodityKind.LeadingHorse, null) || currentPosture.Satisfies(CommodityKind.HorseBeingLed, null))
            {
                return true;
            }
            return base.Compatible(currentPosture);
        }

        public override string ToString()
        {
            return "InRabbitHole Posture";
        }

        /// <summary>
        /// Gives the current rabbit hole's ObjectId to the memory-snapshot interface, or
        /// InvalidObjectGuid when no rabbit hole is set.
        /// </summary>
        public ObjectGuid ParentId
        {
            get
            {
                if (CurrentRabbitHole != null)
                {
                    return CurrentRabbitHole.ObjectId;
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }
    }
    public sealed class EnterRabbitHole : Interaction<Sim, RabbitHole>
    {
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, RabbitHole, EnterRabbitHole>
        {
            protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
            {
                return "###EnterRabbitHole";
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Hidden keeps this interaction off the sim's visible choices.
        /// </summary>
        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            Hidden = true;
        }

        protected override bool Run()
        {
            // Succeeds or fails with the rabbit hole's route-and-enter call.
            return Target.RouteNearEntranceAndEnterRabbitHole(Actor, null, null, true, Route.RouteMetaType.GoRabbitHole, true);
        }
    }
    public sealed class ExitRabbitHole : Interaction<Sim, RabbitHole>
    {
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, RabbitHole, ExitRabbitHole>
        {
            protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
            {
                return "###ExitRabbitHole";
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Fails when the sim has no posture, and also when its posture is not inside this
                // particular rabbit hole.
                return (a.Posture != null && a.Posture.Satisfies(CommodityKind.PostureInRabbitHole, target));
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        public override void ConfigureInteraction()
        {
            Hidden = true;
            base.ConfigureInteraction();
        }

        protected override bool Run()
        {
            // Run reports success as soon as this call returns and does not check the outcome.
            Target.ExitRabbitHoleAndRouteAway(Actor);
            return true;
        }

    }
}
