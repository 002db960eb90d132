/*
 * Supplies the fixed BirdFlyAround route animation for every route this steering adaptor handles.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    class BirdSteeringAdaptor : SteeringAdaptor
    {
        public override RouteAnimationSpec CreateRouteAnimationSpec(Route r)
        {
            RouteAnimationSpec spec = new RouteAnimationSpec("BirdFlyAround", 32u, 0u, 2048u);

            return spec;
        }
    }
}
