/*
 * Adapts route following for boats. Before a route starts, it applies a filtered set of interrupt
 * exit reasons and notifies each occupant and the boat. After the route, it resets those reasons
 * and decides whether the boat finished as a boat or goes through the general end-of-route
 * handling. It then tells each occupant that the boat sequence has finished.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    public class BoatScriptAdaptor : ScriptAdaptor
    {
        public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            base.Init(routeAction, routingObject, r);
        }

        /// <summary>
        /// Prefers the sim attached to a sub-path action, then the boat's driver, and otherwise
        /// returns null.
        /// </summary>
        public override Sim GetAssociatedSim(FollowRouteAction routeAction)
        {
            FollowSubPathRouteAction subPathAction = routeAction as FollowSubPathRouteAction;
            if (subPathAction != null && subPathAction.AssociatedSim != null)
            {
                return subPathAction.AssociatedSim;
            }
            IBoat boat = RoutingObject as IBoat;
            if (boat != null)
            {
                return boat.GetDriver();
            }
            return null;
        }

        /// <summary>
        /// Returns false when the routing object is not a boat; otherwise the occupants are
        /// notified before the boat's OnRouteStarted.
        /// </summary>
        protected override bool OnAboutToStartFollowingRoute(Route r)
        {
            IBoat boat = RoutingObject as IBoat;
            if (boat == null)
            {
                return false;
            }
            // Only the route's interrupt reasons that fall inside this fixed mask are applied;
            // PostRoute resets them.
            SetExitReasonsInterrupt((ExitReason)(2136880 & r.ExitReasonsInterrupt));
            Sim[] occupants = boat.GetOccupants();
            if (occupants != null)
            {
                foreach (Sim occupant in occupants)
                {
                    if (occupant != null && occupant.SimRoutingComponent != null)
                    {
                        occupant.SimRoutingComponent.TriggerOnPreBoatFollowRouteEvent();
                    }
                }
            }
            boat.OnRouteStarted();
            return true;
        }

        public override void PostRoute(FollowRouteAction.KillType killType)
        {
            ResetExitReasonsInterrupt();
            IBoat boat = RoutingObject as IBoat;
            if (boat == null)
            {
                return;
            }
            // The occupants are copied before PostScriptAdaptorRoute, so the same Sims are
            // notified at the end.
            List<Sim> occupants = new List<Sim>(boat.GetOccupants());
            boat.PostScriptAdaptorRoute();
            uint numPaths = mRouteAction.RouteToBeFollowed.GetNumPaths();
            bool succeeded = killType == FollowRouteAction.KillType.Success;
            bool singlePath = numPaths == 1u;
            // The boat counts as having finished as a boat when the route failed, when a
            // single-path route has EndAsBoat set and ends in the same body of water as the boat,
            // or when a multi-path route's second path belongs to a Houseboat.
            bool finishedAsBoat = false;
            if (!succeeded)
            {
                finishedAsBoat = true;
            }
            else if (singlePath && mRouteAction.PathAdaptor.Route.GetOption2(Route.RouteOption2.EndAsBoat))
            {
                Vector3 boatPosition = boat.Position;
                Vector3 destination = mRouteAction.PathAdaptor.Route.GetDestPoint();
                if (World.ArePointsInSameBodyOfWater(boatPosition, destination))
                {
                    finishedAsBoat = true;
                }
            }
            else if (numPaths > 1u)
            {
                // Index 1 is the second path, the leg that follows the boat's first one.
                PathData pathData = mRouteAction.PathAdaptor.Route.GetPathData(1u);
                Houseboat houseboat = pathData.ObjectId.ObjectFromId<Houseboat>();
                if (houseboat != null)
                {
                    finishedAsBoat = true;
                }
            }
            if (finishedAsBoat)
            {
                boat.OnRouteFinishedAsBoat();
            }
            else
            {
                // The general handler receives the route, whether it succeeded and whether it had
                // exactly one path.
                boat.OnRouteFinished(mRouteAction.PathAdaptor.Route, succeeded, singlePath);
            }
            foreach (Sim occupant in occupants)
            {
                if (occupant != null && occupant.SimRoutingComponent != null)
                {
                    occupant.SimRoutingComponent.TriggerOnBoatSequenceFinishedEvent();
                }
            }
        }
    }
}
