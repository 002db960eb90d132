/*
 * Moves a Sim onto a seat of the target object and into a sitting posture. Init records the
 * clicked point. Run uses that point to pick the nearest free containment slot, stands the Sim up
 * first when they are on a different seat of the same object, and may wait briefly when the Sim at
 * the head of the seat's line is standing up. It then routes, reserves the seat, builds the
 * posture and runs the sit state machine. Every failure after the reservation releases it, and the
 * failure after entering the state machine also restores look-ats and the carry state before
 * returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.InteractionsShared
{
    /// <summary>
    /// User or autonomy interaction that puts the actor in a sitting posture on a sittable object.
    /// </summary>
    public class Sit : Interaction<Sim, GameObject>, IPopCaneAndUmbrellaPostureOnInteractionRouteEnd, IPopCanePostureOnInteractionRouteEnd
    {
        /// <summary>
        /// Only used for the second, head-of-line wait in Run. It applies when the seat's current
        /// occupant is already running Stand.
        /// </summary>
        [TunableComment("Range: Positive floats.  Description: Amount of time a Sim will wait for another Sim to stand, in minutes.")]
        [Tunable]
        public static float kTimeToWait = 10f;

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The clicked world position. Vector3.Zero is treated as "no click", and the actor's own
        /// position is used instead.
        /// </summary>
        private Vector3 Point;

        private sealed class Definition : InteractionDefinition<Sim, GameObject, Sit>
        {
            /// <summary>
            /// Uses the localization key supplied by the object's Sittable, so benches, sofas and
            /// the like can each name the action.
            /// </summary>
            protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
            {
                if (target.Sittable != null)
                {
                    return Localization.LocalizeString(actor.IsFemale, target.Sittable.InteractionName, new object[0]);
                }
                return base.GetInteractionName(actor, target, iop);
            }

            /// <summary>
            /// Autonomous requests pass once the object is sittable. A user-directed request is
            /// also rejected when the Sim already sits in this container, when a duplicate sit is
            /// running, when the object has no seat parts, or when it is a band instrument that is
            /// in use.
            /// </summary>
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                ISittable sittable = SittingHelpers.CastToSittable(target);
                if (sittable == null)
                {
                    return false;
                }
                if (isAutonomous)
                {
                    return true;
                }
                if ((object)sittable == (object)a.Posture.Container)
                {
                    return false;
                }
                if (Posture.TestForRunningDuplicateInteraction(this, a, target))
                {
                    return false;
                }
                if (sittable.PartComponent.PartDataList.Count == 0)
                {
                    return false;
                }
                IBandInstrument instrument = target as IBandInstrument;
                if (instrument != null && target.InUse)
                {
                    return false;
                }
                return true;
            }
        }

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
        /// Returns the unoccupied slot whose position is nearest the click, measured by squared
        /// distance. For example, with one slot 2 m away and free and another 1 m away but
        /// occupied, the 2 m slot wins. If no slot is free, the result is slot 0.
        /// </summary>
        Slot GetContainmentSlotClosestToHit()
        {
            ObjectGuid container = base.Target.ObjectId;
            Vector3 hit = (Point == Vector3.Zero ? this.Actor.Position : Point);
            uint closestSlot = 0;
            float shortestDistanceSqr = float.MaxValue;
            IEnumerable<Slot> allContainmentSlots;
            IHasSeatingGroup seatingGroupedObject = base.Target as IHasSeatingGroup;
            // For grouped seating, only slots whose SitData container is this target are
            // considered, rather than every slot the object exposes.
            if (seatingGroupedObject != null)
            {
                List<Slot> list = new List<Slot>();
                allContainmentSlots = list;
                foreach (SitData sitData in seatingGroupedObject.SeatingGroup.SitDataArray)
                {
                    if (sitData.Container == Target)
                    {
                        list.Add(sitData.ContainmentSlot);
                    }
                }
            }
            else
            {
                allContainmentSlots = Slots.GetContainmentSlotNames(container);
            }
            foreach (Slot slot in allContainmentSlots)
            {
                uint slotingAttempt = (uint)slot;
                // Squared lengths keep the same order as real distances without taking a square
                // root.
                Vector3 slotPosition = Slots.GetPositionOfSlot(container, slotingAttempt) - hit;
                float slotDistanceSqr = slotPosition.LengthSqr();
                if (slotDistanceSqr < shortestDistanceSqr && Slots.GetContainedObject(container, slotingAttempt) == ObjectGuid.InvalidObjectGuid)
                {
                    closestSlot = slotingAttempt;
                    shortestDistanceSqr = slotDistanceSqr;
                }
            }
            return (Slot)closestSlot;
        }

        protected override bool Run()
        {
            ISittable sittable = SittingHelpers.CastToSittable(base.Target);
            if (sittable == null)
            {
                Actor.AddExitReason(ExitReason.FailedToStart);
                return false;
            }
            Slot slot = GetContainmentSlotClosestToHit();
            // A Sim already on the clicked seat succeeds at once. Choosing another seat on the
            // same object first runs Stand to completion, and a failed stand aborts the sit.
            if (Actor.Posture.Container == Target)
            {
                SittingPosture sittingPosture = Actor.Posture as SittingPosture;
                if (sittingPosture != null)
                {
                    SitData sitData = sittingPosture.Part.Target;
                    if (slot == sitData.ContainmentSlot)
                    {
                        return true;
                    }
                    InteractionInstance standIn = Stand.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    if (!standIn.RunInteraction())
                    {
                        return false;
                    }
                }
            }
            SimQueue lineToSit = Target.SimLine;
            // First tries to take the line without waiting. On failure, a wait is granted only if
            // the Sim at the front is in the middle of standing up. Otherwise the sit fails.
            if (lineToSit != null && !lineToSit.WaitForTurn(this, SimQueue.WaitBehavior.NeverWait | SimQueue.WaitBehavior.DontPlayRouteFail, ExitReason.Default, 0f))
            {
                Sim sitter = lineToSit.FirstSim;
                if (sitter != null && sitter.InteractionQueue.TransitionInteraction is Stand)
                {
                    // Run ends by failing on any exit reason, so an ObjectInUse reason left over
                    // from the first attempt is cleared before waiting again.
                    Actor.RemoveExitReason(ExitReason.ObjectInUse);
                    if (!lineToSit.WaitForTurn(this, SimQueue.WaitBehavior.OnlyWaitAtHeadOfLine | SimQueue.WaitBehavior.DontPlayRouteFail, ExitReason.Default, kTimeToWait))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            SitData sitData2;
            Slot containerSlot;
            object userData;
            // Routing may settle on different sit data than the requested slot, so the sittable is
            // taken again from the container it returned.
            if (!sittable.RouteToForSitting(Actor, slot, true, out sitData2, out containerSlot, out userData))
            {
                return false;
            }
            sittable = SittingHelpers.CastToSittable(sitData2.Container);
            if (!SittingHelpers.ReserveSittable(this, Actor, sittable, sitData2))
            {
                return false;
            }
            // Without a state machine the Sim cannot animate sitting, so the reservation made just
            // above is released.
            StateMachineClient stateMachineClient = sittable.StateMachineAcquireAndInit(Actor);
            if (stateMachineClient == null)
            {
                Actor.AddExitReason(ExitReason.NullValueFound);
                SittingHelpers.UnreserveSittable(this, sittable, sitData2);
                return false;
            }
            SittingPosture posture;
            // A parent object can supply its own posture subclass. Otherwise the standard
            // SittingPosture is used.
            if (sitData2.Container.Parent is ISittingPostureCreator creator)
            {
                posture = creator.CreatePosture(sitData2.Container, Actor, stateMachineClient, sitData2);
            }
            else
            {
                posture = new SittingPosture(sitData2.Container, Actor, stateMachineClient, sitData2);
            }
            // The surface actor is bound only when the state machine declares it, since not every
            // seat animation uses one.
            if (stateMachineClient.HasActorDefinition("surface"))
            {
                stateMachineClient.SetActor("surface", sitData2.Container);
            }
            BeginCommodityUpdates();
            Actor.LookAtManager.DisableLookAts();
            // A right-hand object that supports carry-sit transitions switches its carry state to
            // CarrySitting before the Sim sits. A failed sit switches it back to Carry.
            bool carryUpdated = Actor.CarryStateMachine != null && Actor.GetObjectInRightHand() is IUseCarrySitTransitions;
            if (carryUpdated)
            {
                Actor.CarryStateMachine.RequestState(false, "x", "CarrySitting");
            }
            // If entering fails, each setup step is undone before returning: carry state,
            // look-ats, reservation and commodity updates.
            if (!sittable.StateMachineEnterAndSit(stateMachineClient, posture, containerSlot, userData))
            {
                if (carryUpdated)
                {
                    Actor.CarryStateMachine.RequestState(false, "x", "Carry");
                }
                Actor.LookAtManager.EnableLookAts();
                Actor.AddExitReason(ExitReason.NullValueFound);
                SittingHelpers.UnreserveSittable(this, sittable, sitData2);
                EndCommodityUpdates(succeeded: false);
                return false;
            }
            Actor.LookAtManager.EnableLookAts();
            // The posture is assigned only after the sit animation succeeded, so a failed attempt
            // leaves the old posture in place.
            Actor.Posture = posture;
            // Only seats with a positive comfort score add the Comfy buff, with that score as its
            // strength.
            if (sittable.ComfyScore > 0)
            {
                Actor.BuffManager.AddElement(BuffNames.Comfy, sittable.ComfyScore, Origin.FromComfyObject);
            }
            EndCommodityUpdates(succeeded: true);
            StandardExit(false, false);
            // A user cancel at this point is turned into CancelledByPosture. Run reports success
            // only when no exit reason at all remains.
            if (Actor.HasExitReason(ExitReason.UserCanceled))
            {
                Actor.AddExitReason(ExitReason.CancelledByPosture);
            }
            return !Actor.HasExitReason();
        }
    }
}
