/*
 * Makes a sim leave a pet surface by jumping off it. The definition offers this only while the
 * sim's posture counts as sitting on the target. Run drives the surface's own jump-off state
 * machine, and script event 102 during that animation unparents the posture from the bed jig. When
 * the posture has changed, the surface part held by the old posture is unreserved.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
    public sealed class JumpOffObject : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, JumpOffObject>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return a.Posture != null && a.Posture.Satisfies(CommodityKind.Sitting, target);
            }
        }

        protected override bool Run()
        {
            PetSurfacePosture surfacePosture = Actor.Posture as PetSurfacePosture;

            Actor.OverlayComponent.StopAllOverlays();

            IPetSurface target = PetSurfaceHelpers.CastToPetSurface(Target);
            if (target != null && surfacePosture != null)
            {
                StateMachineClient petStateMachine = surfacePosture.CurrentStateMachine;
                if (petStateMachine.HasActorDefinition("surface"))
                {
                    petStateMachine.SetActor("surface", Target);
                }

                // The handler is one-shot. If the jump-off fails it is detached below, so it does
                // not stay registered on the posture's state machine.
                petStateMachine.AddSynchronousOneShotScriptEventHandler(102, OnAnimationEvent);

                if (!target.StateMachineJumpOffAndExit(Actor, petStateMachine))
                {
                    Actor.Posture.HasBeenCanceled = false;

                    petStateMachine.RemoveSynchronousEventHandler(OnAnimationEvent);

                    return false;
                }
            }
            else
            {
                Actor.AddExitReason(ExitReason.FailedToStart);
            }

            // Success is judged by whether the posture changed. If the sim still holds the surface
            // posture, or never had one, nothing is unreserved and the run fails.
            if (Actor.Posture == surfacePosture || surfacePosture == null)
            {
                // This shouldn't happen.
                return false;
            }

            // The surface to release comes from the old posture's container and part, not from
            // Target. So the part reserved when the sim jumped on is the one freed.
            target = PetSurfaceHelpers.CastToPetSurface(surfacePosture.Container as GameObject);
            PetSurfaceHelpers.UnreservePetSurface(this, target, surfacePosture.Part.Target);

            return !Actor.HasExitReason();
        }

        private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            PetSurfacePosture posture = Actor.Posture as PetSurfacePosture;
            if (posture != null)
            {
                uint eventId = evt.EventId;
                if (eventId != 102)
                {
                    return;
                }
                posture.TryUnparentFromBedJig();
            }
        }
    }
}
