/*
 * Follows a route for a Sim or object, optionally leading slave objects such as a stroller. The
 * master is recorded as AssociatedSim only when slaves are given. PerformAction takes the default
 * start flags, creates the adaptors and then runs the route. A walk-style change either updates
 * the style in place or kills the route and returns it to be run again. Replans with a leading
 * stroller force some route options for the replan and then restore them.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;

namespace Sims3.Gameplay.Routing
{
    public class FollowSubPathRouteAction : FollowRouteAction
    {
        public Sim AssociatedSim;

        public FollowSubPathRouteAction()
        {
        }

        public FollowSubPathRouteAction(GameObject routingObject, Route r) : this(routingObject, r, null, false)
        {
        }

        public FollowSubPathRouteAction(GameObject masterRoutingObject, Route r, List<GameObject> slaveRoutingObjects, bool bSlavesRoute) : base(masterRoutingObject, r, slaveRoutingObjects, bSlavesRoute)
        {
            // AssociatedSim stays null for a lone router or a non-Sim master.
            if ((slaveRoutingObjects != null) && (slaveRoutingObjects.Count > 0))
            {
                Sim sim = masterRoutingObject as Sim;
                if (sim != null)
                {
                    AssociatedSim = sim;
                }
            }
        }

        public override ActionResult PerformAction()
        {
            RouteStartFlags defaultRouteStartFlags = GetDefaultRouteStartFlags();
            CreateAdaptors();
            return PerformRoute(defaultRouteStartFlags);
        }

        public override FollowRouteAction Clone()
        {
            // Only the routing object and route are copied; slaves, bSlavesRoute and AssociatedSim
            // are not.
            return new FollowSubPathRouteAction(RoutingObject, mRoute);
        }

        /// <summary>
        /// Returns null when the style changes in place or the router is not a Sim. Otherwise it
        /// kills the current route and returns mRoute.
        /// </summary>
        public override Route OnWalkStyleChange()
        {
            Sim routingObject = RoutingObject as Sim;
            if (routingObject != null)
            {
                mbRegenerateWalkStyle = true;
                bool flag = false;
                // These four styles skip recalculation, so flag stays false and the route is
                // always killed.
                if ((((mWalkStyle != Sim.WalkStyle.SouthernGentleman) && (mWalkStyle != Sim.WalkStyle.ElderCaneWalk)) && (mWalkStyle != Sim.WalkStyle.BackpackWalk)) && (mWalkStyle != Sim.WalkStyle.BackpackRun))
                {
                    uint currentState = ResourceUtils.HashString32(SimWalkStyleRules.GetLocomotionStateForWalkStyle(mWalkStyle));
                    SimWalkStyleRules walkStyleRules = new SimWalkStyleRules(routingObject);
                    mWalkStyle = walkStyleRules.GetAdjustedWalkStyleForRoute(mRoute);
                    uint intendedState = ResourceUtils.HashString32(SimWalkStyleRules.GetLocomotionStateForWalkStyle(mWalkStyle));
                    // Hashed locomotion state names for the old and new style are compared, with
                    // the Sim's age and species flags combined.
                    flag = Route.CanTransitionWalkstyle(currentState, intendedState, routingObject.SimDescription.Age | routingObject.SimDescription.Species);
                }
                SimSteeringAdaptor mSteeringAdaptor = this.mSteeringAdaptor as SimSteeringAdaptor;
                if (((flag && (mSteeringAdaptor != null)) && (routingObject.RoutingComponent.GetCurrentRoute() != null)))
                {
                    mSteeringAdaptor.ForceUpdateWalkStyle(routingObject.RoutingComponent.GetCurrentRoute());
                    return null;
                }
                routingObject.RoutingComponent.KillRoute(false);
                return mRoute;
            }
            return null;
        }

        public override void ForceReplan(bool load)
        {
            // Only a route whose first slave is a stroller takes this special replan; all others
            // use the base behaviour.
            if (SlaveRoutingObjects.Count > 0 && SlaveRoutingObjects[0] is Stroller)
            {
                // The current option values are saved so they can be restored after the forced
                // replan.
                bool a = mRoute.GetOption(Route.RouteOption.AssumeDestinationExists);
                bool b = mRoute.GetOption(Route.RouteOption.ForcePlan);
                bool c = mRoute.GetOption(Route.RouteOption.UpdateMovementSpeed);

                mRoute.SetOption(Route.RouteOption.AssumeDestinationExists, true);
                mRoute.SetOption(Route.RouteOption.ForcePlan, true);
                mRoute.SetOption(Route.RouteOption.UpdateMovementSpeed, true);

                GameObject routingObject = RoutingObject;
                if (routingObject != null)
                {
                    if (mPathAdaptor != null)
                    {
                        Sim sim = routingObject as Sim;
                        Vector3 pathEndPoint = routingObject.Position;
                        if (mRoute.GetNumPaths() > 0)
                        {
                            // Replans toward the end point of the first path.
                            mRoute.GetPathEndPoint(0, ref pathEndPoint);
                            mbForciblyReplanned = true;
                            mPathAdaptor.Replan(pathEndPoint, false);
                        }
                        else if (sim != null && sim.CurrentInteraction is Stroller.GoOnStrollSocial && sim.RoutingComponent != null && sim.RoutingComponent.IsRouting && sim.RoutingComponent.ContainsRouteAction(this))
                        {
                            // With no paths, a Sim on a stroll whose routing still holds this
                            // action is cancelled rather than replanned.
                            Kill(KillType.Cancel, StopMode.AbruptlyTerminate);
                        }
                        else
                        {
                            mPathAdaptor.Replan(pathEndPoint, false);
                        }
                    }
                    else if (mRoute != null)
                    {
                        mRoute.Replan();
                    }
                }

                // Puts back the three options saved before the replan.
                mRoute.SetOption(Route.RouteOption.AssumeDestinationExists, a);
                mRoute.SetOption(Route.RouteOption.ForcePlan, b);
                mRoute.SetOption(Route.RouteOption.UpdateMovementSpeed, c);
            }
            else
            {
                base.ForceReplan(load);
            }
        }

        /// <summary>
        /// Off by default; subclasses can override it.
        /// </summary>
        public virtual bool ForceUseStartAnim
        {
            get { return false; }
        }
    }
}
