/*
 * Plans a fresh route from the routing sim to a stored position when performed, and follows it
 * only if planning succeeds. It then puts back the route it was built with and lets the action
 * sequence continue. Clone rebuilds an equal action from the same sim, route and position.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
	internal class GetOffBikeRouteAction : FollowRouteAction
	{
		private Sim mRoutingSim;

		private Route mOriginalRoute;

		private Vector3 mPos;

		private GetOffBikeRouteAction()
		{
		}

		public GetOffBikeRouteAction(Sim routingSim, Route r, Vector3 pos)
			: base(routingSim, null)
		{
			mRoutingSim = routingSim;
			mOriginalRoute = r;
			mPos = pos;
		}

		public override ActionResult PerformAction()
		{
			mRoute = mRoutingSim.RoutingComponent.CreateRoute();
			if (mRoute.PlanToPoint(mPos).Succeeded())
			{
				RouteStartFlags defaultRouteStartFlags = GetDefaultRouteStartFlags();
				CreateAdaptors();
				PerformRoute(defaultRouteStartFlags);
			}
			// This runs whether or not planning succeeded, so after this action the base class
			// always holds the route passed to the constructor.
			mRoute = mOriginalRoute;
			return ActionResult.Continue;
		}

		public override FollowRouteAction Clone()
		{
			return new GetOffBikeRouteAction(mRoutingSim, mOriginalRoute, mPos);
		}
	}
}
