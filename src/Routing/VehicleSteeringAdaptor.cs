/*
 * Steering adaptor for vehicle routes: it uses a plain "walk" animation spec and treats leaving a
 * followed road as a successful stop.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    public class VehicleSteeringAdaptor : SteeringAdaptor
    {
        public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            base.Init(routeAction, routingObject, r);
        }

        public override RouteAnimationSpec CreateRouteAnimationSpec(Route r)
        {
            return new RouteAnimationSpec("walk");
        }

        protected override void HandleEventStopFollowingRoad(RouteContext context, RouteEvent re)
        {
            // Stopping road-following counts as success: the route is killed in UberNormal stop
            // mode and no route-fail animation plays.
            context.KillRequested = true;
            context.StopMode = StopMode.UberNormal;
            context.Success = true;
            context.PlayRouteFail = false;
        }
    }
}
