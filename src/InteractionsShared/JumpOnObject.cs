/*
 * Puts a sim onto a free containment slot of a pet surface, near where the player clicked. Init
 * records the click point, and GetContainmentSlotClosestToHit turns it into the nearest empty
 * allowed slot. Run first jumps off if the sim is already on this object, then waits in the
 * object's SimLine and routes. It reserves the surface part and landing footprints, and plays the
 * surface's enter-and-jump-up state machine. Only after that succeeds does the new
 * PetSurfacePosture become the sim's posture. Script event 160 parents that posture to the bed jig
 * during the animation.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using System.Collections.Generic;

namespace Sims3.Gameplay.InteractionsShared
{
    public class JumpOnObject : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, JumpOnObject>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only when the surface component accepts this sim and the sim's current
                // posture is not already contained by this object.
                return target.PetSurfaceComponent.CanUsePetSurface(a) && a.Posture.Container != target;
            }
        }

        /// <summary>
        /// Built in Run just before the animation starts; the event-160 handler reads it, and that
        /// handler is registered only after this field is set.
        /// </summary>
        private PetSurfacePosture mSurfacePosture;
        /// <summary>
        /// World position of the click; Vector3.Zero is treated as having no usable hit point.
        /// </summary>
        private Vector3 Point;

        public override bool ShouldReplace(InteractionInstance interaction)
        {
            return Posture.TestForShouldReplace(this, interaction);
        }

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            Point = parameters.Hit.mPoint;
        }

        /// <summary>
        /// Find the closest containment slot to where the player clicked.
        /// </summary>
        private Slot GetContainmentSlotClosestToHit()
        {
            ObjectGuid targetGuid = Target.ObjectId;

            // With no recorded click, the hit point of the head interaction in the sim's queue is
            // used instead. That head is used without a null check.
            if (Point == Vector3.Zero)
            {
                InteractionInstance top = Actor.InteractionQueue.GetHeadInteraction();
                var itestasrs = top.GetInteractionParameters();
                Point = itestasrs.Hit.mPoint;
            }

            // If both points are zero, distances are measured from the sim's own position.
            Vector3 position = Point == Vector3.Zero ? Actor.Position : Point;
            // If no empty slot is found, closestSlot stays 0 and that value is returned cast to
            // Slot.
            uint closestSlot = 0;
            float minDistanceSquared = Single.MaxValue;

            IEnumerable<Slot> slots;

            // Seating objects offer only the seats whose container is this Target. When the seat
            // is a Seat, a full-size dog also needs it to have an empty adjacent seat.
            IHasSeatingGroup seatable = Target as IHasSeatingGroup;
            if (seatable != null)
            {
                slots = new List<Slot>();

                // Remove any slots that are taken or not acceptable for this posture.
                foreach (SitData seatData in seatable.SeatingGroup.SitDataArray)
                {
                    if (seatData.Container == Target)
                    {
                        Seat seat = seatData as Seat;

                        if (seat != null && Actor.IsFullSizeDog)
                        {
                            if (seat.GetEmptyAdjacentSeat() != null)
                            {
                                (slots as List<Slot>).Add(seatData.ContainmentSlot);
                            }
                        }
                        else
                        {
                            (slots as List<Slot>).Add(seatData.ContainmentSlot);
                        }
                    }
                }
            }
            else
            {
                slots = Slots.GetContainmentSlotNames(targetGuid);
            }

            // Occupied slots never become the best. Example: slots at squared distances 1 and 4,
            // with the nearer one occupied, return the slot at 4. Because the test uses strict
            // less-than, the first of two equally near slots wins.
            foreach (uint slot in slots)
            {
                Vector3 slotPosition = Slots.GetPositionOfSlot(targetGuid, slot) - position;
                float distanceSquared = slotPosition.LengthSqr();
                if (distanceSquared < minDistanceSquared && Slots.GetContainedObject(targetGuid, slot) == ObjectGuid.InvalidObjectGuid)
                {
                    closestSlot = slot;
                    minDistanceSquared = distanceSquared;
                }
            }

            return (Slot)closestSlot;
        }

        protected override bool Run()
        {
            IPetSurface target = PetSurfaceHelpers.CastToPetSurface(Target);

            if (target == null)
            {
                Actor.AddExitReason(ExitReason.FailedToStart);
                return false;
            }

            Slot desiredComponentSlot = GetContainmentSlotClosestToHit();

            // When the sim is already on this object, it is either in the right slot or must jump
            // off and back on. If it is on the right slot, Run succeeds with no animation.
            if (Actor.Posture.Container == Target)
            {
                // If we're already on the surface of the object, if we are facing towards our desired, we don't need
                // to do anything.
                PetSurfacePosture petPosture = Actor.Posture as PetSurfacePosture;
                if (petPosture != null)
                {
                    PetSurfaceData currentPartTarget = petPosture.Part.Target;

                    // Already on the correct surface slot!
                    if (desiredComponentSlot == currentPartTarget.ContainmentSlot)
                        return true;

                    // Jump off in order to jump back on on the right slot.
                    InteractionInstance instance = JumpOffObject.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    // Abort if we can't immediately complete the jump off interaction.
                    if (!instance.RunInteraction())
                        return false;
                }
            }

            // The first try never waits. If the sim at the front is running a JumpOffObject
            // transition, any ObjectInUse exit reason is cleared and the sim waits again, only at
            // the head of the line, with a limit of 20. Otherwise the run gives up.
            SimQueue s = Target.SimLine;
            if (s != null)
            {
                if (!s.WaitForTurn(this, SimQueue.WaitBehavior.NeverWait | SimQueue.WaitBehavior.DontPlayRouteFail, ExitReason.Default, 0))
                {
                    Sim first = s.FirstSim;
                    if (first != null && first.InteractionQueue.TransitionInteraction is JumpOffObject)
                    {
                        Actor.RemoveExitReason(ExitReason.ObjectInUse);
                        if (!s.WaitForTurn(this, SimQueue.WaitBehavior.OnlyWaitAtHeadOfLine | SimQueue.WaitBehavior.DontPlayRouteFail, ExitReason.Default, 20))
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            PetSurfaceData componentTarget;
            Slot invalidSlot;
            object obj;

            // Routing may settle on a different part than the one asked for. componentTarget,
            // invalidSlot and obj come from here and are passed on to the jump animation.
            if (!target.RouteToForEntry(Actor, desiredComponentSlot, out componentTarget, out invalidSlot, out obj))
            {
                return false;
            }

            // target is re-derived from the chosen part's container, which need not be Target.
            // Every later reserve, unreserve and animation call uses it.
            target = PetSurfaceHelpers.CastToPetSurface(componentTarget.Container);
            bool alreadyReservedLandingFootprints = false;
            // The flag reports whether landing footprints were already reserved; it is handed to
            // StateMachineEnterAndJumpUp.
            if (!PetSurfaceHelpers.ReservePetSurface(this, Actor, target, componentTarget, out alreadyReservedLandingFootprints))
            {
                return false;
            }

            // From here on, each failure path unreserves the surface part, so a failed attempt
            // does not keep the reservation.
            if (!target.PostReserveRouteToForEntry(Actor, componentTarget))
            {
                PetSurfaceHelpers.UnreservePetSurface(this, target, componentTarget);
                return false;
            }

            StateMachineClient petStateMachine = target.StateMachineAcquireAndInit(Actor);

            if (petStateMachine == null)
            {
                Actor.AddExitReason(ExitReason.NullValueFound);

                PetSurfaceHelpers.UnreservePetSurface(this, target, componentTarget);

                return false;
            }

            // The posture exists before the jump so the animation call and the event handler can
            // work with it. It is assigned to the sim only on success.
            mSurfacePosture = new PetSurfacePosture(componentTarget.Container, Actor, petStateMachine, componentTarget, true);
            mSurfacePosture.ReserveLandingFootprints(componentTarget);

            // Unlike the one-shot handler in JumpOffObject, this handler is persistent on the
            // state machine.
            petStateMachine.AddPersistentSynchronousScriptEventHandler(160, OnAnimationEvent);

            if (petStateMachine.HasActorDefinition("surface"))
            {
                petStateMachine.SetActor("surface", componentTarget.Container);
            }

            // Commodity updates cover the animation and end with false on failure and true on
            // success.
            BeginCommodityUpdates();

            // Look-ats are off only while jumping and are turned back on in both the failure and
            // the success path.
            Actor.LookAtManager.DisableLookAts();
            if (!target.StateMachineEnterAndJumpUp(Actor, petStateMachine, mSurfacePosture, invalidSlot, obj, alreadyReservedLandingFootprints))
            {
                Actor.LookAtManager.EnableLookAts();

                Actor.AddExitReason(ExitReason.NullValueFound);

                PetSurfaceHelpers.UnreservePetSurface(this, target, componentTarget);
                mSurfacePosture.UnreserveFootprints();

                EndCommodityUpdates(false);

                return false;
            }
            Actor.LookAtManager.EnableLookAts();

            // The posture is swapped only once the jump-up succeeded. On failure the sim keeps its
            // old posture, and both the part and footprint reservations are released.
            Actor.Posture = mSurfacePosture;

            EndCommodityUpdates(true);

            EventTracker.SendEvent(EventTypeId.kHopOn, Actor, Target);

            IGiveComfort giveComfort = Target as IGiveComfort;
            if (giveComfort != null)
            {
                // Objects that give comfort add the ComfyPet buff, sized by their ComfyScore.
                Actor.BuffManager.AddElement(BuffNames.ComfyPet, giveComfort.ComfyScore, Origin.FromComfyObject);
            }

            StandardExit(false, false);

            // A user cancel that arrives by this point is also recorded as CancelledByPosture.
            if (Actor.HasExitReason(ExitReason.UserCanceled))
            {
                Actor.AddExitReason(ExitReason.CancelledByPosture);
            }

            return !Actor.HasExitReason();
        }

        private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            uint eventId = evt.EventId;
            if (eventId != 160)
            {
                return;
            }
            // Event 160 is the only one acted on; it parents the new posture to the bed jig
            // mid-animation.
            mSurfacePosture.TryParentToBedJig();
        }

        public override void Cleanup()
        {

            // The sim leaves the object's line whether or not it got its turn or finished the
            // jump.
            SimQueue queue = Target.SimLine;
            if (queue != null)
            {
                queue.RemoveFromQueue(Actor);
            }
            base.Cleanup();
        }
    }
}
