/*
 * Runs one boat sub-path through the base routing call, wrapping it in boat-specific route
 * settings. For every boat type except paddleboats, it forces the dynamic footprint on and ignores
 * the driver before routing, then restores the saved option afterwards. The boat's dynamic
 * footprint is refreshed with false before routing and true after it. If a driver exists and the
 * route goes on in a suitable way, the driver becomes the route's follower. ForceReplan sets
 * collision and turn-helper options only for the length of its replan.
 */
namespace Sims3.Gameplay.Routing
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Services;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using System.Collections.Generic;

    public class BoatFollowSubPathRouteAction : FollowSubPathRouteAction
    {
        /// <summary>
        /// When true, a ContinueAndPopPath result from PerformAction is upgraded to
        /// ContinueAndPopPathAndReplan.
        /// </summary>
        public bool ReplanWhenFinished;

        public BoatFollowSubPathRouteAction()
        {
        }

        public BoatFollowSubPathRouteAction(GameObject routingObject, Route r)
            : base(routingObject, r)
        {
        }

        public BoatFollowSubPathRouteAction(GameObject masterRoutingObject, Route r, List<GameObject> slaveRoutingObjects, bool bSlavesRoute)
            : base(masterRoutingObject, r, slaveRoutingObjects, bSlavesRoute)
        {
        }

        public override RouteAction.ActionResult PerformAction()
        {
            RouteStartFlags startFlags = base.GetDefaultRouteStartFlags();
            base.CreateAdaptors();
            IBoat routingObject = base.RoutingObject as IBoat;
            // Holds the route's earlier ForceUseDynamicFootprint value so it can be restored after
            // routing. For paddleboats it stays false and is never written back.
            bool option = false;
            Sim mainSim = null;
            if (routingObject != null)
            {
                mainSim = routingObject.GetDriver();
                if (routingObject.GetBoatType() != BoatType.Paddleboat)
                {
                    option = this.mRoute.GetOption(Route.RouteOption.ForceUseDynamicFootprint);
                    this.mRoute.SetOption(Route.RouteOption.ForceUseDynamicFootprint, true);
                    if (mainSim != null)
                    {
                        // Drops the driver from the obstacles the boat's path is planned around.
                        this.mRoute.AddObjectToIgnoreForRoute(mainSim.ObjectId);
                    }
                }
                if (routingObject.RoutingComponent != null)
                {
                    // The footprint update uses false here and true after PerformRoute, so these
                    // two calls bracket the routing step.
                    routingObject.RoutingComponent.UpdateDynamicFootprint(routingObject as GameObject, false);
                }
            }
            RouteAction.ActionResult result = base.PerformRoute(startFlags);
            if (routingObject != null)
            {
                if (routingObject.RoutingComponent != null)
                {
                    routingObject.RoutingComponent.UpdateDynamicFootprint(routingObject as GameObject, true);
                }
                if (routingObject.GetBoatType() != BoatType.Paddleboat)
                {
                    this.mRoute.SetOption(Route.RouteOption.ForceUseDynamicFootprint, option);
                }
            }
            // The handoff below needs a driver and one of two shapes. Either more than one path
            // with path 1 not a ladder (numPaths 3, path 1 ordinary: handoff; path 1 Ladder:
            // none), or exactly one path with VehicleAllowWalkTransit off. With numPaths 0 nothing
            // changes.
            uint numPaths = this.mRoute.GetNumPaths();
            if ((mainSim != null) && (((numPaths > 1) && (this.mRoute.GetPathData(1).PathType != PathType.Ladder)) || ((numPaths == 1) && !this.mRoute.GetOption2(Route.RouteOption2.VehicleAllowWalkTransit))))
            {
                // Puts the driver's proxy and age/gender/species on the route as follower. The
                // ignore entry added before routing is removed, and both vehicle-specific options
                // are turned off.
                this.mRoute.Follower = mainSim.Proxy;
                this.mRoute.FollowerAgeGenderSpecies = (uint)mainSim.SimDescription.AgeGenderSpecies;
                this.mRoute.RemoveObjectToIgnoreForRoute(mainSim.ObjectId);
                this.mRoute.SetOption2(Route.RouteOption2.UseVehicleCollisions, false);
                this.mRoute.SetOption2(Route.RouteOption2.UseShallowWaterFootprintForTurnAnimations, false);
            }
            if ((result == RouteAction.ActionResult.ContinueAndPopPath) && this.ReplanWhenFinished)
            {
                result = RouteAction.ActionResult.ContinueAndPopPathAndReplan;
            }
            return result;
        }

        public override FollowRouteAction Clone()
        {
            return new BoatFollowSubPathRouteAction(base.RoutingObject, this.mRoute) { AssociatedSim = base.AssociatedSim };
        }

        /// <summary>
        /// Replans through the path adaptor from the boat's current position when one exists,
        /// otherwise through the route itself. UseVehicleCollisions is restored afterwards, but the
        /// shallow-water turn option is always left false whatever it was before.
        /// </summary>
        public override void ForceReplan(bool load)
        {
            bool option = this.mRoute.GetOption2(Route.RouteOption2.UseVehicleCollisions);
            this.mRoute.SetOption2(Route.RouteOption2.UseVehicleCollisions, true);
            IBoat routingObject = base.RoutingObject as IBoat;
            if (routingObject != null)
            {
                // Only an IBoat sets the turn-helper footprint option; for other objects it keeps
                // its previous value during the replan.
                this.mRoute.SetOption2(Route.RouteOption2.UseShallowWaterFootprintForTurnAnimations, routingObject.UsesTurnHelperFootprint());
            }
            GameObject obj3 = base.RoutingObject;
            if (obj3 != null)
            {
                if (this.mPathAdaptor != null)
                {
                    this.mPathAdaptor.Replan(obj3.Position, false);
                }
                else if (this.mRoute != null)
                {
                    this.mRoute.Replan();
                }
            }
            this.mRoute.SetOption2(Route.RouteOption2.UseVehicleCollisions, option);
            this.mRoute.SetOption2(Route.RouteOption2.UseShallowWaterFootprintForTurnAnimations, false);
        }
    }
}
