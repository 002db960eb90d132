/*
 * Follows the route with the default start flags after creating adaptors, and returns Continue
 * whenever the route reports ContinueAndPopPath.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Routing
{
    public class BasicFollowRouteAction : FollowRouteAction
    {
        public BasicFollowRouteAction()
        {
        }

        public BasicFollowRouteAction(GameObject routingObject, Route r)
            : base(routingObject, r)
        {
        }

        public override ActionResult PerformAction()
        {
            RouteStartFlags flags = GetDefaultRouteStartFlags();

            CreateAdaptors();

            ActionResult res = PerformRoute(flags);
            // PerformAction therefore never passes ContinueAndPopPath back to its caller.
            if (res == ActionResult.ContinueAndPopPath)
            {
                res = ActionResult.Continue;
            }
            return res;
        }

        public override FollowRouteAction Clone()
        {
            // The copy shares this instance's routing object and route.
            return new BasicFollowRouteAction(RoutingObject, mRoute);
        }
    }
}
