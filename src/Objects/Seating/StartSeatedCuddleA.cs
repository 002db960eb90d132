/*
 * Runs a seated cuddle request between two human sims. The definition's test requires the actor to
 * sit in something with a seating group and the pair to pass CanCuddle with romance required. Run
 * queues the linked StartSeatedCuddleB on the target, syncs with it and passes on any rejection.
 * It then starts a pair of CuddleSeated interactions when the target has ended up on a seat. Hot
 * tub seats get their own B definition, and on failure the actor is sent back to relaxing.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
    // The seated sim who asks to cuddle: the other sim (StartSeatedCuddleB) comes to sit beside
    // this one, or turns away when rejected; on acceptance both start CuddleSeated.
    public class StartSeatedCuddleA : SocialInteractionBase
    {
        [Tunable, TunableComment("Least distance (m) a rejected sim moves away from the other seat")]
        public static float kMinDistanceToMoveAwayWhenRejected = 1f;
        [Tunable, TunableComment("Greatest distance (m) a rejected sim moves away from the other seat")]
        public static float kMaxDistanceToMoveAwayWhenRejected = 3f;

        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : InteractionDefinition<Sim, Sim, StartSeatedCuddleA>
        {
            // Two teens, or two young adults or older, who may be romantic; when romanceRequired
            // they must already be.
            public static bool CanCuddle(Sim actor, Sim target, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool romanceRequired)
            {
                // A sim can't cuddle itself, and non-human sims never qualify.
                if (actor == null || target == null || actor == target || !actor.IsHuman || !target.IsHuman)
                {
                    return false;
                }
                // Teens pair only with teens and adults only with adults, so a teen and a young
                // adult fail because their Teen flags differ.
                if (!actor.SimDescription.TeenOrAbove || !target.SimDescription.TeenOrAbove || actor.SimDescription.Teen != target.SimDescription.Teen)
                {
                    return false;
                }
                if (!actor.CanHaveRomanceWith(target))
                {
                    return false;
                }
                if (romanceRequired)
                {
                    Relationship relationship = Relationship.Get(actor, target, false);
                    // With no relationship record, the pair counts as not romantic.
                    return relationship != null && relationship.AreRomantic();
                }
                return true;
            }

            protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Posture.Container is the object the actor sits on, so a standing actor fails
                // here.
                if (!(actor.Posture.Container is IHasSeatingGroup))
                {
                    return false;
                }
                return CanCuddle(actor, target, ref greyedOutTooltipCallback, true);
            }

            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Seating/StartSeatedCuddle:Cuddle", target);
            }
        }

        /// <summary>
        /// Acts only on an occupied hot tub seat, so the sim returns to relaxing rather than idling
        /// in the tub.
        /// </summary>
        public static void PushRelaxIfHottub(Seat seat, bool isAutonomous, bool isCancellableByPlayer)
        {
            IHotTubSeat hotTubSeat = seat as IHotTubSeat;
            if (hotTubSeat != null && seat.ContainedSim != null)
            {
                hotTubSeat.PushRelaxInteraction(isAutonomous, isCancellableByPlayer);
            }
        }

        protected override bool Run()
        {
            // The living-chair posture is set before Posture.Container is read, so the seating
            // group is found.
            Seat.EnsureLivingChairPosture(Actor);
            IHasSeatingGroup group = Actor.Posture.Container as IHasSeatingGroup;
            if (group == null)
            {
                return false;
            }
            Seat seatX = group.SeatingGroup[Actor];
            Seat seatY = group.SeatingGroup[Target];
            // A target seated but not next to the actor is treated as unseated, leaving SeatY null
            // for the B side to fill.
            if (seatY != null && !seatX.IsAdjacentTo(seatY))
            {
                seatY = null;
            }
            InteractionDefinition definitionB = (seatX is IHotTubSeat) ? StartSeatedCuddleB.HotTubSingleton : StartSeatedCuddleB.Singleton;
            StartSeatedCuddleB cuddleB = definitionB.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as StartSeatedCuddleB;
            cuddleB.SeatX = seatX;
            cuddleB.SeatY = seatY;
            // Linking the two instances lets StartSync and WaitForSyncComplete pair them.
            LinkedInteractionInstance = cuddleB;
            Target.InteractionQueue.Add(cuddleB);
            if (!StartSync(true))
            {
                PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
                return false;
            }
            StandardEntry(false);
            BeginCommodityUpdates();
            StartSocial("Cuddle");
            // Rejected is only read once the social has started, so B learns the outcome before
            // syncing completes.
            cuddleB.Reject = Rejected;
            Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
            bool synced = WaitForSyncComplete();
            EndCommodityUpdates(!Rejected);
            Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
            // A null SeatY after syncing means the target never got a seat next to the actor, so
            // no cuddle starts.
            if (Rejected || !synced || cuddleB.SeatY == null)
            {
                PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
                StandardExit(false, false);
                return false;
            }
            // Both follow-ups use zero priority and are never autonomous, so other queued work is
            // not displaced.
            InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Zero);
            CuddleSeated cuddleX = CuddleSeated.Singleton.CreateInstance(Target, Actor, priority, false, CancellableByPlayer) as CuddleSeated;
            // Only the actor's instance carries over this social's effect.
            cuddleX.AdoptSocialEffect(this);
            cuddleX.SeatX = seatX;
            cuddleX.SeatY = cuddleB.SeatY;
            CuddleSeated cuddleY = CuddleSeated.Singleton.CreateInstance(Actor, Target, priority, false, CancellableByPlayer) as CuddleSeated;
            cuddleY.SeatX = seatX;
            cuddleY.SeatY = cuddleB.SeatY;
            cuddleX.LinkedInteractionInstance = cuddleY;
            Actor.InteractionQueue.Add(cuddleX);
            Target.InteractionQueue.Add(cuddleY);
            // The event goes out once in each direction, so each sim records cuddling the other.
            EventTracker.SendEvent(EventTypeId.kCuddled, Actor, Target);
            EventTracker.SendEvent(EventTypeId.kCuddled, Target, Actor);
            StandardExit(false, false);
            return true;
        }
    }
}
