/*
 * Runs a vehicle sub-path through the base routing call and restores the route's follower
 * afterwards. With ReplanWhenFinished set, a finished path asks for a replan and may stop
 * preferring road-snapped squares. ForceReplan turns on the dynamic footprint while replanning.
 * Ordinary vehicles replan from where they stand. A hover train instead replans from its
 * destination station's exit slot and puts a direct station-to-station vehicle path in front.
 */
namespace Sims3.Gameplay.Routing
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using System.Collections.Generic;

    public class VehicleFollowSubPathRouteAction : FollowSubPathRouteAction
    {
        public bool ReplanWhenFinished;

        public VehicleFollowSubPathRouteAction()
        {
        }

        public VehicleFollowSubPathRouteAction(GameObject routingObject, Route r)
            : base(routingObject, r)
        {
        }

        public override RouteAction.ActionResult PerformAction()
        {
            // The follower is captured before routing and written back after it, so later paths
            // see the same follower as before this sub-path.
            IScriptProxy proxy = this.mRoute.Follower;
            RouteStartFlags startFlags = base.GetDefaultRouteStartFlags();
            base.CreateAdaptors();
            RouteAction.ActionResult result = base.PerformRoute(startFlags);
            this.mRoute.Follower = proxy;
            if ((result == RouteAction.ActionResult.ContinueAndPopPath) && this.ReplanWhenFinished)
            {
                result = RouteAction.ActionResult.ContinueAndPopPathAndReplan;
                uint numPaths = this.mRoute.GetNumPaths();
                bool flag = false;
                // Path 0 is skipped. With numPaths 3 only paths 1 and 2 are checked, and any
                // BoardVehicle path among them keeps road-snapping on.
                for (uint i = 1; i < numPaths; i++)
                {
                    if (this.mRoute.GetPathData(i).PathType == PathType.BoardVehicle)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    this.mRoute.SetOption(Route.RouteOption.PreferSnappedToRoadSquares, false);
                }
            }
            return result;
        }

        public override FollowRouteAction Clone()
        {
            return new VehicleFollowSubPathRouteAction(base.RoutingObject, this.mRoute) { AssociatedSim = base.AssociatedSim };
        }

        public override void ForceReplan(bool load)
        {
            bool option = this.mRoute.GetOption(Route.RouteOption.UsesDynamicFootprint);
            this.mRoute.SetOption(Route.RouteOption.UsesDynamicFootprint, true);
            GameObject routingObject = base.RoutingObject;
            // Every routing object except a HoverTrain replans in place through the path adaptor
            // or, lacking one, the route.
            if ((routingObject != null) && !(routingObject is HoverTrain))
            {
                if (this.mPathAdaptor != null)
                {
                    this.mPathAdaptor.Replan(routingObject.Position, false);
                }
                else if (this.mRoute != null)
                {
                    this.mRoute.Replan();
                }
            }
            else if (routingObject != null)
            {
                HoverTrain trainToReplan = routingObject as HoverTrain;
                // Both stations are looked up by GUID. If either is missing, nothing is replanned
                // and only the footprint option is restored.
                IHoverTrainStation destinationStation = GameObject.GetObject(trainToReplan.DestinationStationGuid) as IHoverTrainStation;
                IHoverTrainStation startingStation = GameObject.GetObject(trainToReplan.StartingStationGuid) as IHoverTrainStation;
                if ((destinationStation != null) && (startingStation != null))
                {
                    Vector3 slotPosition = destinationStation.GetSlotPosition(destinationStation.RouteExitBeginSlot);
                    GameObject routeExitFootprintOfStation = destinationStation.RoutingSlotExitFootprint;
                    if (routeExitFootprintOfStation != null)
                    {
                        // The exit footprint is ignored so it does not block the replan, and two
                        // portal options are cleared before replanning from the exit slot.
                        this.mRoute.AddObjectToIgnoreForRoute(routeExitFootprintOfStation.ObjectId);
                        this.mRoute.SetOption(Route.RouteOption.MakeAllPortalDestinations0, false);
                        this.mRoute.SetOption2(Route.RouteOption2.UseTwoFramesAnimationsForPortals, false);
                        this.mRoute.ReplanFromPoint(slotPosition);
                        // Builds a second route whose single custom path has two points. It runs
                        // from the starting station's enter-end slot to the destination's
                        // exit-begin slot.
                        Route route2 = trainToReplan.CreateRoute();
                        PathType type = PathType.Vehicle;
                        List<Vector3> vectorList = new List<Vector3>();
                        vectorList.Add(startingStation.GetSlotPosition(startingStation.RouteEnterEndSlot));
                        vectorList.Add(destinationStation.GetSlotPosition(destinationStation.RouteExitBeginSlot));
                        if (vectorList.Count > 0)
                        {
                            route2.InsertCustomPathAtIndex(0, vectorList.ToArray(), false, true, type);
                            // Marking the plan successful and disallowing replans makes this
                            // hand-built route count as already planned.
                            route2.ReplanAllowed = false;
                            RoutePlanResult planResult = route2.PlanResult;
                            planResult.mType = RoutePlanResultType.Success;
                            route2.PlanResult = planResult;
                            // Path 0 is tagged as a Vehicle path owned by the destination station.
                            PathData pathData = route2.GetPathData(0);
                            pathData.ObjectId = destinationStation.ObjectId;
                            pathData.PathType = PathType.Vehicle;
                            route2.SetPathData(ref pathData);
                            // Inserted at index 0, ahead of the paths just replanned from the exit
                            // slot, so the train covers the station-to-station leg first.
                            this.mRoute.InsertRouteSubPathsAtIndex(0, route2);
                        }
                    }
                }
            }
            // Restores UsesDynamicFootprint on every path through this method, including when no
            // routing object exists.
            this.mRoute.SetOption(Route.RouteOption.UsesDynamicFootprint, option);
        }
    }
}
