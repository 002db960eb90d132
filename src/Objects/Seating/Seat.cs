/*
 * Models one seat in a row of seats on a host object, linked to its neighbours through Left and
 * Right. CouldScootToHere walks outward from a seat in both directions across empty seats to find
 * whether the active sim sits in the same row, and reports which way that sim would move.
 * GetEmptyAdjacentSeat and IsAdjacentTo look only at the immediate neighbours. SitDown claims the
 * seat, acquires the host's sittable state machine and enters the sitting posture, and releases
 * the seat again if either step fails. The static helpers compare two sims' seat postures for a
 * shared host or adjacency.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Diagnostics;

namespace Sims3.Gameplay.Objects.Seating
{
    [DebuggerDisplay("Seat({IKSuffix})")]
    public class Seat : SitData
    {
        public enum Direction
        {
            None,
            Left,
            Right
        }

        public Seat Left;
        public Seat Right;

        public InteractionInstance CurrentInteraction;

        protected Seat() { }

        public Seat(IHasSeatingGroup host, PartArea area, string suffix, SitStyle sitStyle,
            Slot containmentSlot, Slot[] slots, SitDirection[] sitDirections)
          : base(area, slots, sitDirections, containmentSlot, suffix, sitStyle)
        {
            // Container comes from the host; a host that is not a GameObject leaves Container
            // null.
            if (Container != host)
                Container = host as GameObject;
        }

        public IHasSeatingGroup Host => Container as IHasSeatingGroup;

        public virtual bool CouldMoveToHere(Sim activeSim)
        {
            return CouldScootToHere(activeSim, out _);
        }

        /// <summary>
        /// Succeeds when activeSim sits in this row and every seat between it and this one is
        /// empty; the direction is the way the sim would move, so a sim found on the left moves
        /// Right.
        /// </summary>
        public bool CouldScootToHere(Sim activeSim, out Direction scootDirection)
        {
            scootDirection = Direction.None;
            // Pets never scoot, and a seat held by a pet is never a target.
            if (activeSim.IsPet || ContainedSim != null && ContainedSim.IsPet)
            {
                return false;
            }
            ISeatPosture seatPosture = ContainedSim == null ? null : ContainedSim.Posture as ISeatPosture;
            // A seat counts as taken only when its occupant's seat posture points at this seat; an
            // occupant whose posture names another seat does not block.
            if (ContainedSim != null && seatPosture != null && seatPosture.Seat == this)
            {
                return false;
            }
            Seat seat = Left;
            Seat seat2 = Right;
            while (seat != null || seat2 != null)
            {
                // Example: in row A-B-C with the sim in A and this seat C, the left cursor goes
                // from B, which is empty, to A, finds the sim and reports Right.
                if (seat != null && seat.ContainedSim == activeSim)
                {
                    scootDirection = Direction.Right;
                    return true;
                }
                else if (seat2 != null && seat2.ContainedSim == activeSim)
                {
                    scootDirection = Direction.Left;
                    return true;
                }
                // Each walk stops at the first occupied seat that does not hold the sim, because
                // that seat sets its cursor to null.
                seat = ((seat != null && seat.ContainedSim == null) ? seat.Left : null);
                seat2 = ((seat2 != null && seat2.ContainedSim == null) ? seat2.Right : null);
                // Stops a walk that comes back round to this seat through circular links, which
                // would otherwise loop forever.
                if (seat == this)
                {
                    seat = null;
                }
                if (seat2 == this)
                {
                    seat2 = null;
                }
            }
            return false;
        }

        public Seat GetEmptyAdjacentSeat()
        {
            return GetEmptyAdjacentSeat(null);
        }
        public Seat GetEmptyAdjacentSeat(Sim actor)
        {
            // Left is checked before Right; when an actor is given, the empty neighbour must also
            // pass CouldMoveToHere for that actor.
            if (Left != null && Left.ContainedSim == null)
            {
                if (actor == null || Left.CouldMoveToHere(actor))
                {
                    return Left;
                }
            }
            if (Right != null && Right.ContainedSim == null)
            {
                if (actor == null || Right.CouldMoveToHere(actor))
                {
                    return Right;
                }
            }
            return null;
        }

        public bool IsAdjacentTo(Seat otherSeat)
        {
            if (otherSeat == null)
            {
                return false;
            }

            if (otherSeat == Left)
            {
                return true;
            }

            if (otherSeat == Right)
            {
                return true;
            }

            return false;
        }

        public virtual InteractionInstance CreateChangeSeatInteraction(Seat targetSeat, InteractionPriority priority,
            bool isAutonomous, bool userCanCancel)
        {
            Scoot scoot = Scoot.Singleton.CreateInstance(Container, ContainedSim, priority, isAutonomous, userCanCancel) as Scoot;
            // The scoot carries the target seat; it is created on the container for the seat's
            // current occupant.
            scoot.TargetSeat = targetSeat;
            return scoot;
        }

        public virtual bool SitDown(Sim s, Slot slot, Sim invitedBy, bool isAutonomous)
        {
            SittableComponent sittableComponent = Host.Sittable;

            // The seat is claimed before the state machine is acquired, which fires the
            // availability callback; each failure path below releases the seat with
            // SetContainedSim(null).
            SetContainedSim(s, sittableComponent);
            StateMachineClient smc = sittableComponent.StateMachineAcquireAndInit(s);
            if (smc == null)
            {
                s.AddExitReason(ExitReason.NullValueFound);
                SetContainedSim(null, sittableComponent);
                return false;
            }

            SittingPosture posture = new SittingPosture(Host, s, smc, this);
            SittableComponent.SitContext context = new SittableComponent.SitContext
            {
                PreferredSeat = this
            };

            // The host is bound as the surface actor only when the state machine defines that
            // actor.
            if (smc.HasActorDefinition("surface"))
            {
                smc.SetActor("surface", Host);
            }

            if (!sittableComponent.StateMachineEnterAndSit(smc, posture, slot, context))
            {
                s.AddExitReason(ExitReason.FailedToStart);
                SetContainedSim(null, sittableComponent);
                return false;
            }

            // The host's use list and the sim's posture change only after the sit has started.
            Host.AddToUseList(s);

            s.Posture = posture;
            return true;
        }

        public static void EnsureLivingChairPosture(Sim Actor)
        {
            // Sims that are not in a seat posture are left untouched.
            if (!(Actor.Posture is ISeatPosture seatPosture)) return;

            seatPosture.EnsureSeatPosture();
        }

        public static bool SimsAreInSameSeatingGroup(Sim Actor, Sim Target)
        {
            if (Actor.Posture is SittingPosture actorPosture)
            {
                if (Target.Posture is SittingPosture targetPosture)
                {
                    // Both sims must be in a SittingPosture on Seat parts that share the same
                    // host.
                    Seat actorSeat = actorPosture.Part.Target as Seat;
                    Seat targetSeat = targetPosture.Part.Target as Seat;

                    if (actorSeat != null && targetSeat != null &&
                      actorSeat.Host == targetSeat.Host)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool SimsAreAdjacent(Sim Actor, Sim Target)
        {
            if (Actor.Posture is ISeatPosture seatingPosture)
            {
                if (Target.Posture is ISeatPosture targetSeatingPosture)
                {
                    Seat actorSeat = seatingPosture.Seat;
                    Seat targetSeat = targetSeatingPosture.Seat;

                    if (actorSeat != null && targetSeat != null)
                    {
                        // Only direct neighbours of the actor's seat count as adjacent.
                        return actorSeat.IsAdjacentTo(targetSeat);
                    }
                }
            }

            return false;
        }
    }
}
