/*
 * Moves a sim through one lane of a portal object as a single step of a longer route. DoPortal may
 * first rebuild the route's portal sub-paths around the chosen lane. It then checks that the
 * portal may be used and adjusts umbrella and hoverboard posture depending on whether the lane
 * point is outdoors. After that it runs the route and withdraws the portal approach if the route
 * did not finish. ForceReplan releases the held lane before replanning, and OnWalkStyleChange
 * either updates the walk style in place or kills the route and returns mRoute so it can be
 * planned again.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Routing
{
    public class PortalRouteThroughAction : PortalAction
    {
        #region Variables & Properties
        /// <summary>
        /// Holds the preferredLaneSelected flag from the most recent DoPortal call, or false before
        /// the first call.
        /// </summary>
        public bool PreferredLaneSelected;
        #endregion Variables // Properties

        #region OverrideConstructors
        public PortalRouteThroughAction()
        {
        }

        /// <summary>
        /// Passes no slave routing objects and false for bSlavesRoute.
        /// </summary>
        public PortalRouteThroughAction(Sim routingSim, Route r, GameObject portalObject, Vector3 portalStartPos)
            : this(routingSim, r, portalObject, portalStartPos, null, false)
        {
        }

        public PortalRouteThroughAction(Sim masterRoutingSim, Route r, GameObject portalObject, Vector3 portalStartPos, List<GameObject> slaveRoutingObjects, bool bSlavesRoute)
            : base(masterRoutingSim, r, portalObject, portalStartPos, slaveRoutingObjects, bSlavesRoute)
        {
            // Sets the sim, portal and start position again after the base constructor, so this
            // class's fields hold the values it was given.
            mRoutingSim = masterRoutingSim;
            mPortalObject = portalObject;
            mPortalStartPos = portalStartPos;
        }
        #endregion OverrideConstructors

        #region OverrideMethods
        protected override RouteAction.ActionResult DoPortal(ref PortalComponent.LaneInfo laneInfo, bool preferredLaneSelected)
        {
            PreferredLaneSelected = preferredLaneSelected;

            // The rebuild runs only when no preferred lane was chosen and the route has at least
            // three sub-paths, because three are popped below.
            if ((!preferredLaneSelected) && (mRoute.GetNumPaths() > 2))
            {
                Route r = mRoutingSim.CreateRoute();
                if (null != r)
                {
                    // Both routes are built for the lane passed in by reference: one to reach the
                    // lane and one to pass through it.
                    Route oldPortalApproach = mPortalObject.PortalComponent.GetPathToLane(mRoutingSim, ref laneInfo);
                    Route oldPortalPath = mPortalObject.PortalComponent.GetPathThroughLane(mRoutingSim, ref laneInfo);

                    r.SetOption(Route.RouteOption.DontStopIfLODInterrupt, false);

                    Vector3 pointInPortal = mPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[1]);
                    // Mirrors lane slot 0 through slot 1. For example, if slot 0 is at (0,0,0) and
                    // slot 1 is at (1,0,0), otherPoint is (2,0,0), so r is a short leg that
                    // carries on past the lane exit with the same direction and length.
                    Vector3 otherPoint = pointInPortal + (pointInPortal - mPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[0]));
                    r.PlanToPointFromPoint(pointInPortal, otherPoint);

                    // If any of the three plans fails, mRoute is left as it was and the original
                    // sub-paths are used.
                    if (r.PlanResult.Succeeded())
                    {
                        if (oldPortalApproach.PlanResult.Succeeded())
                        {
                            if (oldPortalPath.PlanResult.Succeeded())
                            {
                                // Three sub-paths are removed, and the approach, the through-lane
                                // path and the exit leg are inserted in that order at indices 0, 1
                                // and 2.
                                mRoute.PopPath();
                                mRoute.PopPath();
                                mRoute.PopPath();

                                mRoute.InsertRouteSubPathsAtIndex(0, oldPortalApproach);

                                // Tags the through-lane path as a portal path tied to this object
                                // and start position.
                                PathData pathData = new PathData();
                                pathData.ObjectId = mPortalObject.ObjectId;
                                pathData.PortalStartPos = mPortalStartPos;
                                pathData.PathType = PathType.Portal;

                                oldPortalPath.SetPathData(ref pathData);

                                mRoute.InsertRouteSubPathsAtIndex(1, oldPortalPath);
                                mRoute.InsertRouteSubPathsAtIndex(2, r);
                            }
                        }
                    }
                }
            }

            RouteStartFlags defaultRouteStartFlags = GetDefaultRouteStartFlags();

            // Adaptors are created before the check because the steering adaptor is used below.
            CreateAdaptors();
            // The portal is refused if the route should not use it or the portal rejects the
            // approach, and in either case the action ends with a portal failure explanation.
            if (!mRoute.TestShouldUsePortal(mPortalObject) || !mPortalObject.PortalComponent.OnApproachingPortalObject(mRoutingSim))
            {
                AddFailureExplanation(RouteAction.FailureExplanation.PortalFailure);

                return RouteAction.ActionResult.Terminate;
            }

            // When no preferred lane was chosen, destination-obstructed checks stay off for the
            // rest of this route and are turned back on after PerformRoute.
            if (!preferredLaneSelected)
            {
                SimSteeringAdaptor steerer = this.SteeringAdaptor as SimSteeringAdaptor;
                if (steerer != null)
                {
                    steerer.DestinationObstructedEnabled = false;
                }
            }

            if (mPortalObject.PortalComponent.CanUseUmbrella == false)
            {
                // The umbrella posture is dropped for portals that do not allow it.
                Umbrella.PopUmbrellaPostureIfNecessary(mRoutingSim, true);
            }

            Vector3 portalLanePosition = mPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[1]);

            // When the lane point is indoors, the hoverboard posture is dropped and the walk style
            // is refreshed on the current route before the sim moves.
            if (!World.IsPositionOutside(portalLanePosition))
            {
                mRoutingSim.PopHoverboardPostureIfNecessary();
                SimSteeringAdaptor ssa = mSteeringAdaptor as SimSteeringAdaptor;
                Route currentRoute = mRoutingSim.RoutingComponent.GetCurrentRoute();
                if ((ssa != null) && (currentRoute != null))
                {
                    ssa.ForceUpdateWalkStyle(currentRoute);
                }
            }

            RouteAction.ActionResult cachedResult = PerformRoute(defaultRouteStartFlags);

            // When the lane point is outdoors, the hoverboard posture is restored once the route
            // has run.
            if (World.IsPositionOutside(portalLanePosition))
            {
                mRoutingSim.PushHoverboardPostureIfNecessary();
            }

            if (!preferredLaneSelected)
            {
                SimSteeringAdaptor steerer = this.SteeringAdaptor as SimSteeringAdaptor;
                if (steerer != null)
                {
                    steerer.DestinationObstructedEnabled = true;
                }
            }

            // An incomplete route, or a cancel, kill or route failure, releases the approach that
            // OnApproachingPortalObject registered.
            if ((cachedResult == RouteAction.ActionResult.NotComplete) || 
                (mKillType == FollowRouteAction.KillType.Cancel) || 
                (mKillType == FollowRouteAction.KillType.Kill) || 
                (mKillType == FollowRouteAction.KillType.KillNoStop) || 
                (mKillType == FollowRouteAction.KillType.RouteFail))
            {
                mPortalObject.PortalComponent.CancelApproachingPortalObject(mRoutingSim);
            }

            return cachedResult;		
        }

        public override void ForceReplan(bool load)
        {
            // The held lane is freed first so the replanned route can pick a lane again.
            if ((mRoutingSim != null) && (mPortalObject != null) && (mPortalObject.PortalComponent != null))
            {
                mPortalObject.PortalComponent.FreeRoutingLane(mRoutingSim);
            }

            // Replans from the object's current position through the path adaptor, passing the
            // inverse of load, and falls back to mRoute.Replan when there is no adaptor; nothing
            // is replanned without a routing object.
            GameObject routingObj = RoutingObject;
            if (routingObj != null)
            {
                if (mPathAdaptor != null)
                {
                    mPathAdaptor.Replan(routingObj.Position, !load);
                }

                else if (mRoute != null)
                {
                    mRoute.Replan();
                }
            }
        }

        public override void Kill(FollowRouteAction.KillType killType, StopMode stopMode)
        {
            // Always passes NoStop to the base class, whatever stop mode the caller asked for.
            base.Kill(killType, StopMode.NoStop);
        }

        public override FollowRouteAction Clone()
        {
            // Uses the four-argument constructor, so the clone has no slave routing objects.
            return new PortalRouteThroughAction(mRoutingSim, mRoute, mPortalObject, mPortalStartPos);
        }

        /// <summary>
        /// Returns null when the walk style was changed in place or the routing object is not a
        /// sim, and returns mRoute when the route was killed and needs replanning.
        /// </summary>
        public override Route OnWalkStyleChange()
        {
            Sim sim = RoutingObject as Sim;
            if (sim != null)
            {
                mbRegenerateWalkStyle = true;

                bool bHasTransition = false;

                // Age and species are combined into one flag value for the transition check.
                CASAgeGenderFlags species = (CASAgeGenderFlags)sim.SimDescription.Age | (CASAgeGenderFlags)sim.SimDescription.Species;

                // Both walk styles are mapped to locomotion state names and hashed, once before
                // and once after adjusting the style for mRoute.
                uint originalState = ResourceUtils.HashString32(SimWalkStyleRules.GetLocomotionStateForWalkStyle(mWalkStyle));
                SimWalkStyleRules walkStyleRules = new SimWalkStyleRules(sim);
                mWalkStyle = walkStyleRules.GetAdjustedWalkStyleForRoute(mRoute);
                uint destinationState = ResourceUtils.HashString32(SimWalkStyleRules.GetLocomotionStateForWalkStyle(mWalkStyle));

                bHasTransition = Route.CanTransitionWalkstyle(originalState, destinationState, species);

                SimSteeringAdaptor sa = mSteeringAdaptor as SimSteeringAdaptor;
                // The style can be updated in place only when the engine supports the transition
                // and both a steering adaptor and a current route exist.
                if (bHasTransition && (sa != null) && (sim.RoutingComponent.GetCurrentRoute() != null))
                {
                    sa.ForceUpdateWalkStyle(sim.RoutingComponent.GetCurrentRoute());
                    return null;
                }

                else
                {
                    // replan route

                    sim.RoutingComponent.KillRoute(false);
                    return mRoute;
                }
            }

            return null;
        }
        #endregion OverrideMethods
    }
}
