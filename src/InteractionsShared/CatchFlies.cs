/*
 * An interaction in which a sim with the toad buff routes to a target that allows fly catching,
 * plays a timed animation loop, and makes nearby sims react. The Definition's Test decides whether
 * the interaction is offered. Run then does the routing, drives the catchflies state machine from
 * enter to loop to exit, and reports the event.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.InteractionsShared
{
    public sealed class CatchFlies : Interaction<Sim, GameObject>
    {
        [Tunable]
        [TunableComment("Min distance to route to object before playing catch fly animation")]
        public static float kMinCatchFlyDist = 0.5f;
        [Tunable]
        [TunableComment("Max distance to route to object before playing catch fly animation")]
        public static float kMaxCatchFlyDist = 2.5f;
        [Tunable]
        [TunableComment("Catch flies duration: Format - sim minutes ")]
        public static float kCatchFlyDuration = 30f;
        [Tunable]
        [TunableComment("Broadcaster params for sims to react to the sim that ate flies. Note: Only the radius matters because it's a one shot reaction pulse")]
        private static ReactionBroadcasterParams kCatchFlyReactParam = new ReactionBroadcasterParams();

        protected override bool Run()
        {
            // The cast relies on the target implementing IAllowCatchFlies, which Test checks.
            IAllowCatchFlies allowCatchFlies = Target as IAllowCatchFlies;
            if (allowCatchFlies.isSlotRoute)
            {
                // A failed slot route ends the interaction. The radial route below has no such
                // check, so the animation plays wherever the sim ends up.
                bool didRoute = Actor.RouteToSlot(Target as IGameObject,
                    Slot.RoutingSlot_0);
                if (!didRoute)
                    return false;
            }
            else
            {
                // With the default tunables, the sim stops between 0.5 and 2.5 units from the
                // target.
                Actor.RouteToObjectRadialRange(Target, kMinCatchFlyDist,
                    kMaxCatchFlyDist);
            }
            StandardEntry();
            BeginCommodityUpdates();
            // The state machine must be entered before the AnimateSim calls, which move it through
            // its loop and exit states in that order.
            EnterStateMachine("catchflies", "EnterCatchFlies", "x");
            // The pulse is one shot, so nearby sims react once at the start rather than during the
            // whole loop.
            ReactionBroadcaster.CreateOneShotPulse(Actor,
                kCatchFlyReactParam, ReactToCatchFlies);
            AnimateSim("LoopCatchFlies");
            EventTracker.SendEvent(EventTypeId.kCatchFlies, Actor);
            // The timed loop's result only feeds EndCommodityUpdates. Run returns true whether or
            // not the loop finished.
            bool succeeded = DoTimedLoop(kCatchFlyDuration);
            AnimateSim("ExitCatchFlies");
            EndCommodityUpdates(succeeded);
            StandardExit();
            return true;
        }

        private void ReactToCatchFlies(Sim s, ReactionBroadcaster rb)
        {
            // The reaction animation is a fifty-fifty choice, but the Disgusted buff is added
            // whichever reaction played.
            bool happyReaction = RandomUtil.RandomChance01(0.5f);
            s.PlayReaction(happyReaction ? ReactionTypes.Happy : ReactionTypes.Disgusted, ReactionSpeed.AfterInteraction);
            s.BuffManager.AddElement(BuffNames.Disgusted, Origin.FromToad);
        }

        public static readonly InteractionDefinition Singleton =
            new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, CatchFlies>
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString(
                    "Gameplay/InteractionsShared/CatchFlies:CatchFlies");
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The actor and its buff manager are null-checked before HasElement, so a missing
                // manager yields false instead of an exception.
                return target is IAllowCatchFlies && (target as IAllowCatchFlies).EnableCatchFlies &&
                    a != null && a.BuffManager != null && a.BuffManager.HasElement(BuffNames.ToadSim);
            }
        }
    }
}
