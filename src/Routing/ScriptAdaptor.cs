/*
 * Ties a follow-route action to the exit reasons of the sim doing the routing, cancelling or
 * replanning the route when relevant reasons appear. Init stores the action and object id,
 * snapshots the route's interrupt mask, clears RouteFailed on the sim and subscribes to
 * exit-reason additions. Kill removes that subscription. PreRoute checks the reasons before the
 * route starts and lets subclasses veto it. The interrupt mask can be swapped and restored at
 * runtime, and each change is rechecked against the sim's current reasons. Subclasses without a
 * sim skip every sim-based check.
 */
#region Using Directives
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
#endregion

namespace Sims3.Gameplay.Routing
{
    [Persistable]
    public abstract class ScriptAdaptor
    {
        /// <summary>
        /// Only the id is kept; RoutingObject looks the object up through GameObject.GetObject on
        /// each access.
        /// </summary>
        protected ObjectGuid mRoutingObjectId;
        protected GameObject RoutingObject
        {
            get { return GameObject.GetObject(mRoutingObjectId); }
        }

        /// <summary>
        /// mExitReasonsInterrupt is the live mask tested for cancellation, and
        /// mStartExitReasonsInterrupt keeps the route's original mask so ResetExitReasonsInterrupt
        /// can restore it.
        /// </summary>
        ExitReason mExitReasonsInterrupt;
        ExitReason mStartExitReasonsInterrupt;

        protected FollowRouteAction mRouteAction;

        public ScriptAdaptor()
        { }

        public virtual void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            mRouteAction = routeAction;
            if (routingObject != null)
                mRoutingObjectId = routingObject.ObjectId;
            else
                mRoutingObjectId = ObjectGuid.InvalidObjectGuid;

            mStartExitReasonsInterrupt = mExitReasonsInterrupt = (ExitReason) r.ExitReasonsInterrupt;

            Sim simRoutingObject = GetAssociatedSim(routeAction);
            if (simRoutingObject != null)
            {
                // A RouteFailed flag left over from an earlier route would otherwise make
                // ShouldCancelFromExitReasons choose the RouteFail kill type for this route.
                simRoutingObject.RemoveExitReason(ExitReason.RouteFailed);
                // Kill detaches this handler, so Kill must run for the sim to stop calling back
                // into this adaptor.
                simRoutingObject.OnExitReasonsAdded += new Sim.ExitReasonsAddedCallback(RouteExitReasonsAddedCallback);
            }
        }

        /// <summary>
        /// Called before the route is started.  Returning false means that the route
        /// should not be started.
        /// </summary>
        /// <returns>true if all is well; false if we should abort the route.</returns>
        protected abstract bool OnAboutToStartFollowingRoute(Route r);

        public void PreRoute(Route r)
        {
            FollowRouteAction.KillType killType;
            // A cancellation detected before the route starts stops it at once, with no segment
            // finished.
            if (ShouldCancelFromExitReasons(out killType))
            {
                mRouteAction.AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);
                mRouteAction.Kill(killType, StopMode.StopNow);
                return;
            }

            // The subclass hook runs only for a successfully planned route, and a false result
            // kills it as a route failure.
            if (r.PlanResult.Succeeded())
            {
                bool result = OnAboutToStartFollowingRoute(r);
                if (!result)
                {
                    mRouteAction.Kill(FollowRouteAction.KillType.RouteFail, StopMode.StopNow);
                }
            }
        }

        public virtual void Kill(FollowRouteAction.KillType killType)
        {
            Sim simRoutingObject = GetAssociatedSim(mRouteAction);
            if (simRoutingObject != null)
            {
                // The new delegate has the same target and method as the one added in Init, so it
                // removes that subscription.
                simRoutingObject.OnExitReasonsAdded -= new Sim.ExitReasonsAddedCallback(RouteExitReasonsAddedCallback);

                // Marking the sim with RouteFailed lets later code see that this route failed
                // rather than being interrupted.
                if (killType == FollowRouteAction.KillType.RouteFail)
                {
                    simRoutingObject.AddExitReason(ExitReason.RouteFailed);
                }
            }
        }

        public virtual void PostRoute(FollowRouteAction.KillType killType)
        { }

        /// <summary>
        /// Implemented by all subclasses; returns the sim tied to the route, if any.
        /// </summary>
        public abstract Sim GetAssociatedSim(FollowRouteAction routeAction);

        /// <summary>
        /// MidRoutePushRequested is always added to the mask, so a mid-route push cancels even when
        /// mExitReasonsInterrupt is None. For example, with a None mask and a sim holding
        /// MidRoutePushRequested, this returns true with KillType.ExitReason, or with RouteFail if
        /// RouteFailed is also set.
        /// </summary>
        bool ShouldCancelFromExitReasons(out FollowRouteAction.KillType killType)
        {
            Sim sim = GetAssociatedSim(mRouteAction);
            if (sim != null && 
                sim.HasExitReason(mExitReasonsInterrupt | ExitReason.MidRoutePushRequested))
            {
                killType = sim.HasExitReason(ExitReason.RouteFailed) ?
                    FollowRouteAction.KillType.RouteFail : FollowRouteAction.KillType.ExitReason;
                return true;
            }

            killType = FollowRouteAction.KillType.None;
            return false;
        }

        /// <summary>
        /// Rechecking against the sim's current reasons makes reasons already present act at once
        /// rather than on the next addition.
        /// </summary>
        public void SetExitReasonsInterrupt(ExitReason exitReason)
        {
            mExitReasonsInterrupt = exitReason;

            Sim sim = GetAssociatedSim(mRouteAction);
            if (sim != null)
                RouteExitReasonsAddedCallback(sim.ExitReason);
        }

        public void ResetExitReasonsInterrupt()
        {
            mExitReasonsInterrupt = mStartExitReasonsInterrupt;

            Sim sim = GetAssociatedSim(mRouteAction);
            if (sim != null)
                RouteExitReasonsAddedCallback(sim.ExitReason);
        }

        public void RouteExitReasonsAddedCallback(ExitReason exitReasonsAdded)
        // if the exit reasons added are interesting while we are still doing this route, kill us.
        {
            FollowRouteAction.KillType killType;
            Sim sim = GetAssociatedSim(mRouteAction);
           // While the sim's skating interaction is handling an exit reason itself, the route is
           // left alone.
           if (sim != null && sim.CurrentInteraction is Objects.SkatingRink.Skate &&
                ((Objects.SkatingRink.Skate)sim.CurrentInteraction).IsHandlingExitReason)
            {
                return;
            }

            if (ShouldCancelFromExitReasons(out killType))
            {
                RoutingComponent.LogCancellation(RoutingObject, exitReasonsAdded, "exit reasons being added.");
                mRouteAction.AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);
                // Unlike PreRoute, a mid-route cancellation stops after the last segment.
                mRouteAction.Kill(killType, StopMode.StopAfterLastSegment);
                return;
            }

            // Replan requests are honoured only while some interrupt mask is set. Replan is
            // removed before forcing the replan, so one request does not trigger it twice.
            if (mExitReasonsInterrupt != ExitReason.None)
            {
                Sim simRO = sim;
                if (simRO != null && simRO.HasExitReason(ExitReason.Replan))
                {
                    Route currentRoute = simRO.RoutingComponent.GetCurrentRoute();
                    if (currentRoute != null && currentRoute.ReplanAllowed)
                    {
                        simRO.RemoveExitReason(ExitReason.Replan);
                        mRouteAction.ForceReplan(false);
                    }
                }
            }
        }
    }

    // Marine life has no associated sim.
    internal class MarineLifeScriptAdaptor : Sims3.Gameplay.Routing.ScriptAdaptor
    {
        public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            base.Init(routeAction, routingObject, r);
        }

        /// <summary>
        /// With no sim, Init never subscribes and no exit reason ever cancels the route.
        /// </summary>
        public override Sim GetAssociatedSim(FollowRouteAction routeAction)
        {
            return null;
        }

        /// <summary>
        /// Marine routes are never vetoed before they start.
        /// </summary>
        protected override bool OnAboutToStartFollowingRoute(Route r)
        {
            return true;
        }
    }
}
