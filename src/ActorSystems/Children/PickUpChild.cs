/*
 * Lets a teen or older human pick up a human baby or toddler. One eligibility check gates both the
 * menu test and the static helpers. Run then routes the carrier to the child, clears what the
 * child was doing, attaches the child to the carrier's slot, and starts one state machine that
 * both new postures share.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
    // A teen or older sim walks to a baby or toddler and lifts it: the carrier takes the
    // carrying posture and the child the being-carried posture, both on one "CarryToddler"
    // state machine.
    public class PickUpChild : SocialInteraction
    {
        /// <summary>
        /// Outer edge of the ring the carrier may stop in around the child; the inner edge is 0.
        /// </summary>
        [Tunable, TunableComment("How close (m) a sim walks to a child before picking it up")]
        public static float kPickUpDistance = 0.75f;

        public sealed class Definition : InteractionDefinition<Sim, Sim, PickUpChild>
        {
            public static bool CanPickUpBabyOrToddler(ref InteractionInstanceParameters parameters)
            {
                return CanPickUp(parameters.Actor as Sim, parameters.Target as Sim);
            }

            /// <summary>
            /// The child comes from the argument, not from parameters.Target.
            /// </summary>
            public static bool CanPickUpBabyOrToddlerObjectInteraction(Sim child, ref InteractionInstanceParameters parameters)
            {
                return CanPickUp(parameters.Actor as Sim, child);
            }

            /// <summary>
            /// Example: a teen with a toddler passes. An adult aiming at a child older than a
            /// toddler fails, as does a carrier already holding a child or a child already being
            /// carried.
            /// </summary>
            private static bool CanPickUp(Sim carrier, Sim child)
            {
                if (carrier == null || child == null || carrier == child || carrier.HasBeenDestroyed || child.HasBeenDestroyed)
                {
                    return false;
                }
                if (!carrier.IsHuman || !child.IsHuman || !carrier.SimDescription.TeenOrAbove || !child.SimDescription.ToddlerOrBelow)
                {
                    return false;
                }
                if (carrier.CarryingChildPosture != null || child.Posture is BeingCarriedPosture)
                {
                    return false;
                }
                return true;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return CanPickUp(a, target);
            }

            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                string key = "Gameplay/ActorSystems/Children:PickUp" + (target.SimDescription.Baby ? "Baby" : "Toddler");
                // A baby target gives the key ending PickUpBaby, any other gives PickUpToddler;
                // the actor's gender picks the localized variant.
                return Localization.LocalizeString(actor.IsFemale, key, target);
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            // A failed route returns false before the child is touched.
            Route route = Actor.CreateRoute();
            ulong lotId = (Target.LotCurrent != null) ? Target.LotCurrent.LotId : 0uL;
            route.PlanToPointRadialRange(Target.Position, 0f, kPickUpDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, lotId, new int[] { Target.RoomId });
            if (!Actor.DoRoute(route))
            {
                return false;
            }
            // The child's queue is cleared before parenting. Postures are set only after both
            // actors enter the state machine, since each posture is built with that client.
            Target.InteractionQueue.CancelAllInteractions();
            Target.ParentToSlot(Actor, ChildUtils.ToddlerCarrySlot);
            StateMachineClient smc = StateMachineClient.Acquire(Actor, "CarryToddler");
            smc.SetActor("x", Actor);
            smc.SetActor("y", Target);
            smc.EnterState("x", "Enter");
            smc.EnterState("y", "Enter");
            Actor.Posture = new CarryingChildPosture(Actor, Target, smc);
            Target.Posture = new BeingCarriedPosture(Actor, Target, smc);
            return true;
        }
    }
}
