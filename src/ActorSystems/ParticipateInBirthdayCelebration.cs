/*
 * Has a sim gather around a birthday object and cheer for one timed stage whose length is set by
 * AgingManager. Two definition singletons differ only in whether autonomy may choose the
 * interaction, and SimHasParticipateInteraction checks a queue for either. Run routes the sim to a
 * ring around the target's parent, or around the target itself if it has none. It then enters the
 * cake state machine and loops a spectator animation chosen by traits and NewAge. Look-ats are
 * disabled during the loop and restored in Cleanup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class ParticipateInBirthdayCelebration : Interaction<Sim, IGameObject>
    {
        public override void ConfigureInteraction()
        {
            // A single timed stage bounds how long the sim cheers.
            TimedStage standardStage = new TimedStage(GetInteractionName(), AgingManager.CheerForBirthdayInteractionLength, false, true, false);
            Stages = new List<Stage>(new Stage[] { standardStage });

        }
        public static readonly InteractionDefinition DisallowAutonomousSingleton = new Definition(false);
        public static readonly InteractionDefinition AllowAutonomousSingleton = new Definition(true);

        /// <summary>
        /// Returns false for a null actor; otherwise true if either variant is queued.
        /// </summary>
        public static bool SimHasParticipateInteraction(Sim actor)
        {
            return actor != null && (actor.InteractionQueue.HasInteractionOfType(DisallowAutonomousSingleton) || actor.InteractionQueue.HasInteractionOfType(AllowAutonomousSingleton));
        }

        /// <summary>
        /// The age the celebrated sim is moving to; Run compares it with Elder to pick the
        /// animation.
        /// </summary>
        public CASAgeGenderFlags NewAge;

        private class Definition : InteractionDefinition<Sim, IGameObject, ParticipateInBirthdayCelebration>
        {
            private bool mAllowAutonomous;

            private Definition()
            {
            }

            public Definition(bool allowAutonomous)
            {
                mAllowAutonomous = allowAutonomous;
            }

            /// <summary>
            /// User-directed requests always pass; autonomous ones pass only for the
            /// AllowAutonomousSingleton variant.
            /// </summary>
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!isAutonomous)
                {
                    return true;
                }
                return mAllowAutonomous;
            }

            protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString("Gameplay/Objects/CookingObjects/Cake/ParticipateInBirthdayCelebration:InteractionName", new object[0]);
            }
        }

        protected override bool Run()
        {
            // The route centers on the parent so a target carried by another object puts the sim
            // around that holder.
            IGameObject Target2 = Target.Parent;
            if (Target2 == null)
            {
                Target2 = Target;
            }
            //do a route where parent of the Target is the center
            Sim actor = Actor;
            Vector3 position = Target2.Position;
            Route route = actor.CreateRoute();
            // The sim stands between the cheer min and max distances, facing the object. The route
            // is limited to the target's lot and room.
            route.PlanToPointRadialRange(position, AgingManager.CheerForBirthdayMinDistanceToCheer, AgingManager.CheerForBirthdayMaxDistanceToCheer, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
            // A failed route ends the interaction before any state machine is entered, so there is
            // nothing to exit.
            if (!actor.DoRoute(route))
            {
                return false;
            }
            StandardEntry(false);
            EnterStateMachine("cake", "Enter", "x", "cake");
            StartStages();
            Actor.LookAtManager.DisableLookAts();
            BeginCommodityUpdates();
            // Inappropriate sims always, and mean-spirited sims only at an elder birthday, play
            // the inappropriate loop.
            if (Actor.HasTrait(TraitNames.Inappropriate) || (Actor.HasTrait(TraitNames.MeanSpirited) && NewAge == CASAgeGenderFlags.Elder))
            {
                AnimateSim("Inappropriate_Spectator_Loop");
            }
            else
            {
                AnimateSim("Spectator_Loop");
            }
            // The loop's result is both reported to commodity updates and returned as the
            // interaction's outcome.
            bool reason = DoLoop(ExitReason.Default);
            EndCommodityUpdates(reason);
            AnimateSim("Exit");
            StandardExit(false);
            return reason;
        }

        /// <summary>
        /// Look-ats are re-enabled after base cleanup so a sim leaving mid-loop does not keep them
        /// disabled.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Actor.LookAtManager.EnableLookAts();
        }
    }
}
