/*
 * Supplies the routing component for marine-life objects by overriding CreateRoute. It builds a
 * route from the owner's proxy, sets a fixed list of numeric option flags and an interrupt mask on
 * it, and returns it without planning or running it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Only route construction changes here; all other routing behavior is inherited from
    /// RoutingComponent.
    /// </summary>
    internal class MarineLifeRoutingComponent : RoutingComponent
    {
        public MarineLifeRoutingComponent()
        {
        }

        public MarineLifeRoutingComponent(GameObject obj) : base(obj)
        {
        }

        public override Route CreateRoute()
        {
            uint routingSlotAndFlags = 0x4400;
            // The route is built from the owner's proxy, so the component must have an owner
            // before this is called.
            Route route = Sims3.SimIFace.Route.Create(base.Owner.Proxy, routingSlotAndFlags);
            // Each flag is switched on or off explicitly, one call per option.
            route.SetOption2((Sims3.SimIFace.Route.RouteOption2) 0x20L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x400L, false);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x10L, false);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x200000000000000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x4000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x100L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x80000L, false);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x100000L, false);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x200000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x800000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x20000000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x1000000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x400000L, true);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x20000000000000L, false);
            route.SetOption((Sims3.SimIFace.Route.RouteOption) 0x200000000000L, false);
            route.SetOption2((Sims3.SimIFace.Route.RouteOption2) 0x2L, false);
            // unchecked is required because the literal's high bit is set, so it exceeds int range
            // and would not compile as a checked constant conversion.
            route.ExitReasonsInterrupt = unchecked((int)0xffa9bfff);
            return route;
        }
    }
}
