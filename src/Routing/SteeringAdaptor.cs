using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    // The part of a FollowRouteAction that drives the routing object along its planned route:
    // it builds the route context (which object, which route, which locomotion animation), starts
    // the engine following the route, turns the route events the engine raises into the
    // HandleEvent... calls, and ends the route action when the route is done. Subclasses pick the
    // locomotion animation (CreateRouteAnimationSpec) and react to the events they care about.
    //
    // A handler asks for the route to end by setting KillRequested on the context, with Success,
    // StopMode and PlayRouteFail saying how; the request is carried out once the handler returns.
    // Arriving at the destination ends the route as a success.
    [Persistable]
    public abstract class SteeringAdaptor
    {
        protected FollowRouteAction mRouteAction;
        protected RouteContext mRouteContext;

        public RouteContext RouteContext
        {
            get { return mRouteContext; }
        }

        public virtual void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            mRouteAction = routeAction;
            mRouteContext = new RouteContext(routingObject, r, CreateRouteAnimationSpec(r));
            mRouteContext.State = RouteContext.eState.Running;
        }

        // A route that moves slaves along with its master (a stroller, a child led by the hand).
        // The slaves keep their own animation unless a subclass gives them specs.
        public virtual void Init(FollowRouteAction routeAction, GameObject masterRoutingObject, List<GameObject> slaveRoutingObjects, bool bSlavesRoute, Route r)
        {
            mRouteAction = routeAction;
            if (slaveRoutingObjects != null && slaveRoutingObjects.Count > 0)
            {
                mRouteContext = new RouteContext(masterRoutingObject, slaveRoutingObjects, r, CreateRouteAnimationSpec(r), null, bSlavesRoute);
            }
            else
            {
                mRouteContext = new RouteContext(masterRoutingObject, r, CreateRouteAnimationSpec(r));
            }
            mRouteContext.State = RouteContext.eState.Running;
        }

        // The locomotion animation the routing object moves with on this route.
        public abstract RouteAnimationSpec CreateRouteAnimationSpec(Route r);

        // Called just before the route starts; resets the progress kept on the context.
        public virtual void PreRoute(Route r)
        {
            if (mRouteContext != null)
            {
                mRouteContext.CurrentSegment = 0u;
                mRouteContext.AtDestination = false;
                mRouteContext.KillRequested = false;
            }
        }

        // Starts the engine following the route; a planned route with nothing left to walk starts
        // too and arrives. False when there is no route or it cannot be followed.
        public virtual bool RouteStart(RouteStartFlags routeStartFlags)
        {
            if (mRouteContext == null)
            {
                return false;
            }
            Route route = mRouteContext.ActiveRoute;
            if (route == null)
            {
                return false;
            }
            GameObject routingObject = mRouteContext.RoutingObject;
            if (routingObject != null)
            {
                route.UpdateRouteAnimationSpec(routingObject.ObjectId, mRouteContext.RouteAnimSpec);
            }
            mRouteContext.State = RouteContext.eState.Running;
            return route.StartFollowing(OnRouteEvent, GetSpeedPerTick());
        }

        // Distance covered per simulator tick; 0 lets the engine use its own speed.
        public virtual float GetSpeedPerTick()
        {
            return 0f;
        }

        // Called once the route action has stopped, for whatever reason: stops the engine
        // following the route and records how it ended.
        public virtual void PostRoute(FollowRouteAction.KillType killType)
        {
            if (mRouteContext == null)
            {
                return;
            }
            Route route = mRouteContext.ActiveRoute;
            if (route != null && route.IsFollowing)
            {
                route.Stop(mRouteContext.StopMode);
            }
            if (killType == FollowRouteAction.KillType.Success || killType == FollowRouteAction.KillType.KillNoStop)
            {
                mRouteContext.Success = true;
            }
            mRouteContext.State = RouteContext.eState.Completed;
        }

        // Hash of the current locomotion state's name (0 before Init).
        public uint GetWalkStyleNameHash()
        {
            if (mRouteContext == null || mRouteContext.RouteAnimSpec.mLocomotionState == null)
            {
                return 0u;
            }
            return ResourceUtils.HashString32(mRouteContext.RouteAnimSpec.mLocomotionState);
        }

        // The engine's route event handler: passes each event to its HandleEvent... method, then
        // carries out a kill request a handler made.
        public void OnRouteEvent(Route r, RouteEvent re)
        {
            RouteContext context = mRouteContext;
            if (context == null || re == null || context.State == RouteContext.eState.Completed)
            {
                return;
            }
            switch (re.EventType)
            {
                case RouteEvent.tEventType.kEventTypeRouteStarted:
                    HandleEventRouteStarted(context, re);
                    break;
                case RouteEvent.tEventType.kEventTypeSegmentComplete:
                    HandleEventSegmentComplete(context, re);
                    break;
                case RouteEvent.tEventType.kEventTypeAtDestination:
                    HandleEventAtDestination(context, re);
                    break;
                case RouteEvent.tEventType.kEventTypeRoad:
                    HandleEventStartFollowingRoad(context, re);
                    break;
                case RouteEvent.tEventType.TravellingEvent:
                    context.RoutingObject.RoutingComponent.RoutingDelegate(re);
                    break;
            }
            ApplyKillRequest();
        }

        // Reports objects in the way (from obstacle detection); true when the adaptor asked for a
        // replan around them.
        public bool NotifyEncounteredObstacles(List<ObjectGuid> obstacles, bool bForceReplan)
        {
            if (mRouteContext == null)
            {
                return false;
            }
            List<ObjectGuid> list = obstacles ?? new List<ObjectGuid>();
            bool replanning = HandleEventEncounteredObstacles(mRouteContext, ref list, bForceReplan);
            ApplyKillRequest();
            return replanning;
        }

        // Reports that the route's destination has become blocked.
        public void NotifyDestinationObstructed(RouteEvent re)
        {
            if (mRouteContext == null)
            {
                return;
            }
            HandleEventDestinationObstructed(mRouteContext, re);
            ApplyKillRequest();
        }

        // Reports that the routing object has left the road it was following.
        public void NotifyStopFollowingRoad(RouteEvent re)
        {
            if (mRouteContext == null)
            {
                return;
            }
            HandleEventStopFollowingRoad(mRouteContext, re);
            ApplyKillRequest();
        }

        // Reports progress through a portal: approaching it, at it, or through it.
        public void NotifyPortalEvent(RouteEvent re, bool approaching, bool completed)
        {
            if (mRouteContext == null)
            {
                return;
            }
            if (approaching)
            {
                HandleEventApproachingPortalObject(mRouteContext, re);
            }
            else if (completed)
            {
                HandleEventCompletedPortalObject(mRouteContext, re);
            }
            else
            {
                HandleEventAtPortalObject(mRouteContext, re);
            }
            ApplyKillRequest();
        }

        private void ApplyKillRequest()
        {
            RouteContext context = mRouteContext;
            if (context == null || !context.KillRequested || mRouteAction == null)
            {
                return;
            }
            context.KillRequested = false;
            context.State = RouteContext.eState.Stopping;
            if (mRouteAction.RouteKillType != FollowRouteAction.KillType.None)
            {
                return;
            }
            FollowRouteAction.KillType killType;
            if (context.Success)
            {
                killType = FollowRouteAction.KillType.Success;
            }
            else if (context.PlayRouteFail)
            {
                mRouteAction.AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);
                killType = FollowRouteAction.KillType.RouteFail;
            }
            else
            {
                killType = FollowRouteAction.KillType.Cancel;
            }
            mRouteAction.Kill(killType, context.StopMode);
        }

        protected virtual void HandleEventRouteStarted(RouteContext context, RouteEvent re)
        {
        }

        protected virtual void HandleEventSegmentComplete(RouteContext context, RouteEvent re)
        {
            context.CurrentSegment = re.Data + 1u;
        }

        // Arrival ends the route as a success.
        protected virtual void HandleEventAtDestination(RouteContext context, RouteEvent re)
        {
            context.AtDestination = true;
            context.Success = true;
            context.PlayRouteFail = false;
            context.KillRequested = true;
        }

        protected virtual void HandleEventDestinationObstructed(RouteContext context, RouteEvent re)
        {
        }

        // By default nothing is done about obstacles (no replan).
        protected virtual bool HandleEventEncounteredObstacles(RouteContext context, ref List<ObjectGuid> obstacles, bool bForceReplan)
        {
            return false;
        }

        protected virtual void HandleEventStartFollowingRoad(RouteContext context, RouteEvent re)
        {
        }

        protected virtual void HandleEventStopFollowingRoad(RouteContext context, RouteEvent re)
        {
        }

        protected virtual void HandleEventApproachingPortalObject(RouteContext context, RouteEvent re)
        {
        }

        protected virtual void HandleEventAtPortalObject(RouteContext context, RouteEvent re)
        {
        }

        protected virtual void HandleEventCompletedPortalObject(RouteContext context, RouteEvent re)
        {
        }
    }
}
