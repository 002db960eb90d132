/*
 * Lets a celebrity Sim call a nearby paparazzo over. Run turns the actor to face the paparazzo and
 * plays the call animation. It then rolls a failure chance that grows with the actor's call-over
 * count. On success the paparazzo drops its queue and starts following the actor. On failure the
 * actor sees a notification and the paparazzo looks for a new lot. Test limits the interaction to
 * a celebrity actor facing a paparazzo target within range.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    public sealed class CallOverPaparazzi : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Test uses this distance, in meters, with ObjectsWithinRadiusOfEachOther.
        /// </summary>
        [TunableComment("Range: Positive floats.  Description:  Range away from paparazzi that the celebrity is too far to call for attention.")]
        [Tunable]
        private static float kCallOverPaparazziMaximumRange = 14.0f;

        protected override bool Run()
        {
            // If the turn fails, Run returns before StandardEntry, so no animation or commodity
            // updates start.
            if (!Actor.RouteTurnToFace(Target.Position))
            {
                return false;
            }

            StandardEntry();
            BeginCommodityUpdates();

            EnterStateMachine("paparazzi", "Enter", "x");
            AnimateSim("CallOverPaparazzi");

            RolePaparazzi paparazziRole = Target.SimDescription.AssignedRole as RolePaparazzi;
            // A target without a RolePaparazzi role just sees the animation, and Run still returns
            // true.
            if (paparazziRole != null)
            {
                // Interpolates over the call count from 0 to kCallOverPaparazziMaxTries. A count
                // of 0 gives kCallOverPaparazziFailureChance[0], a count equal to the maximum
                // gives entry 1, and a count halfway between gives their average. Nothing here
                // increments the count.
                float failRate = MathHelpers.LinearInterpolate(0.0f, CelebrityManager.kCallOverPaparazziMaxTries, CelebrityManager.kCallOverPaparazziFailureChance[0], CelebrityManager.kCallOverPaparazziFailureChance[1], Actor.CelebrityManager.CallOverPaparazziCount);

                if (!RandomUtil.RandomChance01(failRate))
                {
                    // Clears the paparazzo's queue so following the actor can start at once.
                    Target.InteractionQueue.CancelAllInteractions();
                    // On a residential lot, the paparazzo is greeted on that lot and its visit is
                    // marked as greeted.
                    if (Actor.LotCurrent.IsResidentialLot)
                    {
                        Target.GreetSimOnLot(Actor.LotCurrent);
                        VisitSituation.SetVisitToGreeted(Target);
                    }
                    paparazziRole.StartFollowingSim(Actor, true);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(TNSNames.CallOverPaparazziFailure, Target, Actor, new object[] { Actor });

                    // Make paparazzi find new lot.
                    paparazziRole.FindNewLot();
                }
            }

            // The exit animation and cleanup run on both the success and the failure outcome.
            AnimateSim("Exit");
            EndCommodityUpdates(true);
            StandardExit();
            return true;
        }

        public readonly static InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, CallOverPaparazzi>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.SimDescription.IsCelebrity || !RolePaparazzi.IsSimPaparazzi(target))
                {
                    return false;
                }

                if (a.Posture is SwimmingInPool)
                {
                    return false;
                }

                // Refused when the paparazzo is already following this actor.
                RolePaparazzi.FollowCelebrity followCelebrityInteraction = target.CurrentInteraction as RolePaparazzi.FollowCelebrity;
                if (followCelebrityInteraction != null && followCelebrityInteraction.Target == a)
                {
                    return false;
                }

                if (!GlobalFunctions.ObjectsWithinRadiusOfEachOther(a, target, CallOverPaparazzi.kCallOverPaparazziMaximumRange))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
