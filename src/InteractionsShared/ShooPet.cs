/*
 * Makes one Sim shoo a pet Sim: the actor walks up to the pet, faces it, plays a shoo animation,
 * and then something happens to the pet depending on the variant. The abstract base's Run sets the
 * order of steps. It routes the actor into a ring around the target, turns it to face the target,
 * and calls PreShoo, which can abort. It then enters, plays the animation while commodity updates
 * run, calls PostShoo, and exits. Each subclass has one shared definition instance and its own
 * test and hooks. One clears a pet off a non-floor pet surface, one sends a visiting pet home, and
 * one only interrupts the pet.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.ThoughtBalloons;


namespace Sims3.Gameplay.InteractionsShared
{
    public abstract class ShooPet : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Index 0 is the minimum radius and index 1 the maximum radius passed to
        /// RouteToObjectRadialRange, so the array must keep exactly two elements. With the
        /// defaults, the actor stops between 1.5 and 3 units from the pet.
        /// </summary>
        [Tunable]
        [TunableComment("Range that the shooer sim should route to before playing the 'shoo' animation.")]
        private static float[] kRouteToTargetRange = new float[2] { 1.5f, 3f };

        protected override bool Run()
        {
            // A routing or facing failure returns before StandardEntry, so no commodity updates
            // have been started and there is nothing to undo.
            if (!Actor.RouteToObjectRadialRange(Target, kRouteToTargetRange[0], kRouteToTargetRange[1]))
            {
                return false;
            }

            if (!Actor.RouteTurnToFace(Target.Position))
            {
                return false;
            }

            // PreShoo runs before StandardEntry, so a subclass that returns false aborts the shoo
            // without ever entering the interaction.
            if (!PreShoo())
            {
                return false;
            }
            StandardEntry();
            // Commodity updates cover only the animation and PostShoo. Every run that gets this
            // far is closed as a success.
            BeginCommodityUpdates();
            Actor.PlaySoloAnimation("a_neutral_shoo_x", true);

            PostShoo();

            EndCommodityUpdates(true);
            StandardExit();

            return true;
        }

        /// <summary>
        /// The default hooks let the shoo go ahead and add no effect afterwards. Subclasses
        /// override one or both.
        /// </summary>
        public virtual bool PreShoo()
        {
            return true;
        }

        public virtual void PostShoo()
        {
        }

        /// <summary>
        /// Generic so that each subclass gets a definition that creates its own interaction type.
        /// The base test always passes and leaves all filtering to subclass overrides.
        /// </summary>
        public class ShooDefinition<T> : InteractionDefinition<Sim, Sim, T> where T : ShooPet, new()
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return (true);
            }
        }
    }

    public class ShooOff : ShooPet
    {
        /// <summary>
        /// Only consulted when the attempt is autonomous. A player-directed shoo ignores traits
        /// entirely.
        /// </summary>
        [Tunable]
        [TunableComment("List of traits that do this autonomously")]
        private static TraitNames[] kAutonomousTraits = new TraitNames[] { TraitNames.Grumpy, TraitNames.Evil, TraitNames.MeanSpirited };

        public static readonly InteractionDefinition Singleton = new Definition();

        private class Definition : ShooPet.ShooDefinition<ShooOff>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    if (!a.TraitManager.HasAnyElement(kAutonomousTraits))
                        return false;
                }

                // The target must be in a pet surface posture whose container is not the floor jig
                // and which has not already been canceled.
                PetSurfacePosture surfacePosture = target.Posture as PetSurfacePosture;
                return surfacePosture != null && !(surfacePosture.Container is PetSurfacePosture.PetSurfaceFloorJig) && !surfacePosture.HasBeenCanceled;
            }
        }

        public override bool PreShoo()
        {
            PetSurfacePosture surfacePosture = Target.Posture as PetSurfacePosture;
            // The posture is checked again here because the pet may have left the surface between
            // the test and the run.
            if (surfacePosture == null)
            {
                return (false);
            }

            // The actor thinks a dislike balloon showing the target's thumbnail.
            ThoughtBalloonManager.BalloonData tb2 = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
            tb2.LowAxis = ThoughtBalloonAxis.kDislike;
            Actor.ThoughtBalloonManager.ShowBalloon(tb2);

            return (true);
        }

        public override void PostShoo()
        {
            // The event is sent before the posture is canceled, while the pet is still on the
            // furniture.
            EventTracker.SendEvent(EventTypeId.kShooPetFromFurniture, Actor);

            // The target's posture is canceled first. The reaction is then queued at required-NPC
            // priority to play after this interaction.
            Target.Posture.CancelPosture(Target);
            Target.PlayReaction(ReactionTypes.NegativePetAggressive, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior),
                    this.Actor, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kNeutral, ReactionSpeed.AfterInteraction, null, null, false, Sim.kReactionTimeout, false, true);
        }
    }

    public class ShooNeighborPet : ShooPet
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private class Definition : ShooPet.ShooDefinition<ShooNeighborPet>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // All of these must hold: the pet is on the actor's home lot, it is not on its own
                // home lot, it is a pet that is neither wild nor stray, and it has not been
                // greeted on the actor's lot. For example, a neighbour's dog that wanders in
                // ungreeted qualifies, but it stops qualifying once greeted.
                return ((target.LotCurrent == a.LotHome) && (target.LotHome != target.LotCurrent) && (target.IsPet && !target.IsWildAnimal && !target.IsStray && !target.IsGreetedOnLot(a.LotHome)));
            }
        }

        public override bool PreShoo()
        {
            ThoughtBalloonManager.BalloonData tb2 = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
            tb2.LowAxis = ThoughtBalloonAxis.kDislike;
            Actor.ThoughtBalloonManager.ShowBalloon(tb2);

            return (true);
        }

        public override void PostShoo()
        {
            // The target's queue is cleared before the reaction and the trip home, so neither
            // waits behind whatever the pet was doing.
            Target.InteractionQueue.CancelAllInteractions();
            Target.PlayReaction(ReactionTypes.NegativePetAggressive, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior),
                    this.Actor, ReactionSpeed.AfterInteraction);

            Sim.MakeSimGoHome(Target, false);
        }
    }

    public class ShooFromFood : ShooPet
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private class Definition : ShooPet.ShooDefinition<ShooFromFood>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The test has no conditions, so any Sim target passes.
                return (true);
            }
        }

        public override bool PreShoo()
        {
            ThoughtBalloonManager.BalloonData tb2 = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
            tb2.LowAxis = ThoughtBalloonAxis.kDislike;
            Actor.ThoughtBalloonManager.ShowBalloon(tb2);

            return (true);
        }

        public override void PostShoo()
        {
            // Same interruption and reaction as the neighbour version, but the pet is not sent
            // home.
            Target.InteractionQueue.CancelAllInteractions();
            Target.PlayReaction(ReactionTypes.NegativePetAggressive, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior),
                    this.Actor, ReactionSpeed.AfterInteraction);
        }
    }
}
