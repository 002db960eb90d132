/*
 * A route interrupt that takes over the path of the follow-route action queued just before it and
 * replans that path to a new set of destinations. OnEnqueue captures that earlier path and kills
 * its action. PerformAction then replaces the path's destinations with Destinations and replans,
 * ending the route if replanning fails.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Routing
{
	internal class ChangeDestinationRouteInterruptAction : RouteInterruptAction
	{
		private ChangeDestinationRouteInterruptAction()
		{
		}

		public ChangeDestinationRouteInterruptAction(Sim routingSim)
			: base(routingSim, null, StopMode.NoStandardNodes, true)
		{
		}

		public override void OnEnqueue()
		{
			FollowRouteAction routeActionBefore = mRoutingSim.RoutingComponent.GetRouteActionBefore(this) as FollowRouteAction;
			if (routeActionBefore != null)
			{
				mInterruptedPath = routeActionBefore.RouteToBeFollowed;
				// mCallStop decides whether the interrupted action is killed with a stop or
				// without one.
				if (mCallStop)
				{
					routeActionBefore.Kill(FollowRouteAction.KillType.Kill, mStopMode);
				}
				else
				{
					routeActionBefore.Kill(FollowRouteAction.KillType.KillNoStop, mStopMode);
				}
			}
		}

		public override RouteAction.ActionResult PerformAction()
		{
			RouteAction.ActionResult result = RouteAction.ActionResult.ContinueAndFollowPath;
			// The dynamic footprint is turned on only for the replan and is turned off again
			// before returning, whatever the result.
			mRoutingSim.SimRoutingComponent.EnableDynamicFootprint();
			// The old destinations are cleared, so the path ends only at the new ones, added in
			// list order.
			mInterruptedPath.ClearDestinationList();
			foreach (RouteDestination mDestination in Destinations)
			{
				mInterruptedPath.AddDestination(mDestination);
			}
			RoutePlanResult routePlanResult = mInterruptedPath.Replan();
			if (!routePlanResult.Succeeded())
			{
				result = RouteAction.ActionResult.Terminate;
			}
			mRoutingSim.SimRoutingComponent.DisableDynamicFootprint();
			return result;
		}

		public List<RouteDestination> Destinations => mDestinations;

		private List<RouteDestination> mDestinations = new List<RouteDestination>();
	}
}
