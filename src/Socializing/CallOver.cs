/*
 * Lets a Sim beckon another from mid-range. The definition admits only user-directed calls where
 * the target is outside the minimum radius but inside the maximum, and the shared static check
 * filters by target state, roles, lot greeting and general socializing rules. When run, the caller
 * faces the target, plays the call-over animation and a speech balloon, queues a linked
 * BeCalledOver on the target, then idles in a loop. BeCalledOver routes the called Sim to social
 * distance and ends the caller's loop through an exit reason, choosing success or cancellation by
 * whether the route worked.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Socializing
{
    public class CallOver : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Tunable defaults; the Definition copies them when built with no arguments.
        /// </summary>
        [TunableComment("Range: Positive floats." + "  " + "Description:  Range at which Sims are too close to call each other over.")]
        [Tunable]
        private static float kCallOverMinimumRange = 7f;
        [TunableComment("Range: Positive floats." + "  " + "Description:  Range at which Sims are too far to call each other over.")]
        [Tunable]
        private static float kCallOverMaximumRange = 14f;

        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : InteractionDefinition<Sim, Sim, CallOver>
        {
            float MaxCalloverDistance = kCallOverMaximumRange;
            float MinCalloverDistance = kCallOverMinimumRange;

            public Definition() { }
            /// <summary>
            /// Lets callers supply their own distance window in place of the tuned one.
            /// </summary>
            public Definition(float minCalloverDistance, float maxCalloverDistance)
            {
                MaxCalloverDistance = maxCalloverDistance;
                MinCalloverDistance = minCalloverDistance;
            }
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Callers in these postures are excluded before any distance check.
                if ((a.Posture is SwimmingInPool) || a.Posture.Satisfies(CommodityKind.Sitting, null) || a.Posture.Satisfies(CommodityKind.Relaxing, null) ||
                    a.Posture.Satisfies(CommodityKind.Picnicing, null) || a.Posture.Satisfies(CommodityKind.InTreehouse, null))
                {
                    return false;
                }
                // Passes only when user-directed, the caller isn't already conversing, the two
                // Sims differ, and the target is within the maximum radius but not within the
                // minimum. With the defaults, a target 10 apart passes, while one 5 or 20 apart
                // fails.
                if (isAutonomous || ((((a == null) || (a.SocialComponent.Conversation != null)) || ((a == target) ||
                    !GlobalFunctions.ObjectsWithinRadiusOfEachOther(a, target, this.MaxCalloverDistance))) || GlobalFunctions.ObjectsWithinRadiusOfEachOther(a, target, this.MinCalloverDistance)))
                {
                    return false;
                }
                return CallOver.CanCallOver(a, target, isAutonomous, ref greyedOutTooltipCallback);
            }
        }

        public static bool CanCallOver(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CanCallOver(actor, target, isAutonomous, ref greyedOutTooltipCallback, false);
        }
        /// <summary>
        /// Checks run in order and the first failure returns false. A target with an assigned role
        /// tied to an object must share that object's lot with the caller. Unless greeted status is
        /// ignored, Sims from different home lots are refused on a residential lot unless at least
        /// one is in a visit situation on a greeted lot. The final gate is the general social
        /// check, which may set the greyed-out tooltip.
        /// </summary>
        public static bool CanCallOver(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool ignoreGreetedStatus)
        {
            if (target.IsSleeping)
            {
                return false;
            }
            if (target.SimDescription.Age == CASAgeGenderFlags.Baby)
            {
                return false;
            }
            if (!target.Posture.AllowsCallOver())
            {
                return false;
            }
            if (target.Service != null)
            {
                return false;
            }
            if (target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.RoleGivingObject != null)
            {
                Lot lotCurrent = target.SimDescription.AssignedRole.RoleGivingObject.LotCurrent;
                if ((target.LotCurrent != lotCurrent) || (actor.LotCurrent != lotCurrent))
                {
                    return false;
                }
            }
            if (!ignoreGreetedStatus)
            {
                if ((actor.LotHome != target.LotHome) && (!actor.Autonomy.SituationComponent.InSituationOfType(typeof(VisitSituation)) || !actor.IsOnAGreetedLot) && 
                    (!target.Autonomy.SituationComponent.InSituationOfType(typeof(VisitSituation)) || !target.IsOnAGreetedLot) && target.LotCurrent.IsResidentialLot)
                {
                    return false;
                }
            }
            if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, actor, target, isAutonomous, ref greyedOutTooltipCallback)))
            {
                return false;
            }
            return true;
        }
        private StateMachineClient GetStateMachine()
        {
            // Acquires the call-over animation state machine for the current task, with the caller
            // cast as the actor and entered at its start state.
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(Simulator.CurrentTask, "social_callOver");
            if (stateMachineClient != null)
            {
                stateMachineClient.SetActor("x", base.Actor);
                stateMachineClient.EnterState("x", "Enter");
            }
            return stateMachineClient;
        }
        protected override bool Run()
        {
            if (!Actor.RouteTurnToFace(Target.Position))
            {
                return false;
            }
            StateMachineClient stateMachineClient = GetStateMachine();
            // Speech balloon showing the target's thumbnail.
            ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.DoubleBalloonData(Target.GetThumbnailKey(), "t_balloon_routefail");
            data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
            data.Duration = ThoughtBalloonDuration.Medium;
            Actor.ThoughtBalloonManager.ShowBalloon(data);
            stateMachineClient.RequestState(true, "x", "Exit");

            // The called Sim gets a user-directed BeCalledOver linked back to this interaction.
            InteractionInstance socialInteraction = BeCalledOver.Singleton.CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            socialInteraction.LinkedInteractionInstance = this;
            Target.InteractionQueue.Add(socialInteraction);

            Actor.LoopIdle();

            // DoLoop keeps the caller idling until an exit reason is added, which BeCalledOver
            // does from the called Sim's side; its result is returned.
            bool success = DoLoop(ExitReason.Default);
            return success;
        }
    }
    internal sealed class BeCalledOver : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        private sealed class Definition : InteractionDefinition<Sim, Sim, BeCalledOver>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        protected override bool Run()
        {
            // Here Actor is the called Sim and Target the caller; the route ends at the pair's
            // social radius.
            bool success = Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target), null);
            if (success)
            {
                // The exit reason stops the caller's loop, as finished, or as cancelled when the
                // route failed.
                Target.AddExitReason(ExitReason.Finished);
            }
            else
            {
                Target.AddExitReason(ExitReason.CanceledByScript);
            }
            return success;
        }
        public override void Cleanup()
        {
            // If this is cancelled while the caller is still running its CallOver, the caller is
            // released so it does not keep idling.
            if (base.Cancelled && Target.InteractionQueue != null)
            {
                CallOver callOver = Target.InteractionQueue.GetCurrentInteraction() as CallOver;
                if (callOver != null)
                {
                    Target.AddExitReason(ExitReason.CanceledByScript);
                }
            }
        }
    }
}
