/*
 * Adapts route following for a vehicle: it works out which Sim a route belongs to, and wraps the
 * start and end of a followed route with vehicle and occupant notifications.
 * OnAboutToStartFollowingRoute narrows the route's interrupt exit reasons. It then fires a
 * pre-route event on each occupant that is not an NPC driver before telling the vehicle the route
 * started. PostRoute resets the exit reasons and tells the vehicle the route ended. It then fires
 * a sequence-finished event on the same kind of occupants.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Routing
{
    public class VehicleScriptAdaptor : ScriptAdaptor
    {
        public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            base.Init(routeAction, routingObject, r);
        }

        /// <summary>
        /// Prefers the Sim stored on a vehicle sub-path action. Otherwise it falls back to the
        /// vehicle's driver, and returns null when the routing object is not a vehicle.
        /// </summary>
        public override Sim GetAssociatedSim(FollowRouteAction routeAction)
        {
            VehicleFollowSubPathRouteAction vRouteAction = routeAction as VehicleFollowSubPathRouteAction;
            if (vRouteAction != null && vRouteAction.AssociatedSim != null)
            {
                return vRouteAction.AssociatedSim;
            }
            Objects.Vehicles.Vehicle routingVehicle = RoutingObject as Objects.Vehicles.Vehicle;
            if (routingVehicle != null)
            {
                return routingVehicle.Driver;
            }
            return null;
        }

        protected override bool OnAboutToStartFollowingRoute(Route r)
        {
            Objects.Vehicles.Vehicle vehicle = RoutingObject as Objects.Vehicles.Vehicle;
            if (vehicle == null)
            {
                return false;
            }
            // Only the bits of the route's interrupt reasons that pass this mask apply while the
            // vehicle follows the route; PostRoute resets them.
            SetExitReasonsInterrupt((ExitReason)(2136880 & r.ExitReasonsInterrupt));
            Sim[] occupants = vehicle.Occupants;
            foreach (Sim sim in occupants)
            {
                // Occupants managed as NPC drivers get no event, and null entries or Sims without
                // a routing component are skipped.
                if ((CarNpcManager.Singleton == null || !CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(sim)) && sim != null && sim.SimRoutingComponent != null)
                {
                    sim.SimRoutingComponent.TriggerOnPreCarFollowRouteEvent();
                }
            }
            vehicle.OnRouteStarted();
            return true;
        }

        public override void PostRoute(FollowRouteAction.KillType killType)
        {
            ResetExitReasonsInterrupt();
            Objects.Vehicles.Vehicle vehicle = RoutingObject as Objects.Vehicles.Vehicle;
            if (vehicle == null)
            {
                return;
            }
            // The occupants are taken into a new list before the vehicle's end-of-route handling
            // runs, so the finished event below goes to the Sims aboard at this point.
            List<Sim> list = new List<Sim>((IEnumerable<Sim>)vehicle.Occupants);
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // Sim into the current slot.
            for (int index = 0; index < list.Count;)
            {
                if (CarNpcManager.Singleton != null && CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(list[index]))
                {
                    list.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
            if (vehicle != null)
            {
                vehicle.PostScriptAdaptorRoute();
            }
            // Low-level emergency routes skip the vehicle's finish handling. stopTransitioning is
            // true only when the followed route has exactly one path.
            if (!mRouteAction.PathAdaptor.Route.GetOption(Route.RouteOption.LowLevelEmergency))
            {
                bool routeFinished = killType == FollowRouteAction.KillType.Success;
                bool stopTransitioning = mRouteAction.RouteToBeFollowed.GetNumPaths() == 1;
                vehicle.OnRouteFinished(mRouteAction.PathAdaptor.Route, routeFinished, stopTransitioning);
            }
            foreach (Sim sim in list)
            {
                if (sim != null && sim.SimRoutingComponent != null)
                {
                    sim.SimRoutingComponent.TriggerOnCarSequenceFinishedEvent();
                }
            }
        }
    }
}
