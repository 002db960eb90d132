/*
 * Moves a sim through a portal object by routing it along one of the portal's lanes. DoPortal may
 * first swap the current route path for a newly planned path to the chosen lane. It then sets the
 * route start flags and runs the route while adjusting the steering and script adaptors. If the
 * route continues, it pops postures that don't suit the portal, calls the portal's start and
 * completion hooks, and pushes postures back. ForceReplan reads AnimationStarted, so a replan that
 * arrives before the portal hooks begin also requests an interruption.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Island;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Core.Stairs;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Routing
{
    public class PortalAnimateThroughAction : PortalAction
    {
        /// <summary>
        /// Set to true just before the post-route portal hooks run, and nothing in this class sets
        /// it back to false. ForceReplan uses it to decide whether to add an interruption exit
        /// reason.
        /// </summary>
        public bool AnimationStarted = false;

        public PortalAnimateThroughAction()
        {
        }

        public PortalAnimateThroughAction(Sim routingSim, Route r, GameObject portalObject,
                                   Vector3 portalStartPos)
            : base(routingSim, r, portalObject, portalStartPos)
        {
        }

        protected override RouteAction.ActionResult DoPortal(
            ref PortalComponent.LaneInfo laneInfo, bool preferredLaneSelected)
        {
            // This branch runs when the preferred lane wasn't chosen or the lane forces a portal
            // plan. On success the current path is popped, and the new path is tagged as
            // multi-zone portal data for this object and start position. It is inserted at index 0
            // so it runs next. If planning fails, the route failure plays and the action
            // terminates.
            if (!preferredLaneSelected || laneInfo.ForcePortalPlan)
            {
                Route newRoutePath = mPortalObject.PortalComponent.GetPathToLane(mRoutingSim, ref laneInfo);
                if (newRoutePath.PlanResult.Succeeded())
                {
                    mRoute.PopPath();

                    PathData pathData = new PathData();
                    pathData.ObjectId = mPortalObject.ObjectId;
                    pathData.PortalStartPos = mPortalStartPos;
                    pathData.PathType = PathType.MultiZonePortal;
                    newRoutePath.SetPathData(ref pathData);

                    mRoute.InsertRouteSubPathsAtIndex(0, newRoutePath);
                }
                else
                {
                    AddFailureExplanation(FailureExplanation.PortalFailure);
                    mRoutingSim.PlayRouteFailure();

                    return ActionResult.Terminate;
                }
            }

            RouteStartFlags flags = GetDefaultRouteStartFlags();

            // Portals that implement IPortalIgnoreStartStopAnim route with the Animate flag
            // cleared. Every other portal has it forced on.
            if (mPortalObject is IPortalIgnoreStartStopAnim)
            {
                flags &= ~RouteStartFlags.Animate;
            }
            else
            {
                flags |= RouteStartFlags.Animate;
            }

            CreateAdaptors();

            ActionResult result = ActionResult.ContinueAndPopPath;

            IPortalIgnoreStartStopAnim ignoreStartStopAnim2 = mPortalObject as IPortalIgnoreStartStopAnim;

            // Oceans and houseboats always skip the standard route-through.
            // IPortalIgnoreStartStopAnim portals skip it when they refuse pre-route. In those
            // cases result stays ContinueAndPopPath, so the posture and hook steps below still
            // run.
            bool useStandardPortalMechanism =
                (ignoreStartStopAnim2 == null || ignoreStartStopAnim2.AllowAnimateThroughActionPreRoute(mRoutingSim, laneInfo))
                && !(mPortalObject is Ocean) && !(mPortalObject is Houseboat);

            if (useStandardPortalMechanism)
            {
                // Destination obstruction detection is switched off only for the length of
                // PerformRoute and switched back on right after it.
                SimSteeringAdaptor steeringAdaptor = this.SteeringAdaptor as SimSteeringAdaptor;
                if (steeringAdaptor != null)
                {
                    steeringAdaptor.DestinationObstructedEnabled = false;
                }
                // Elevators, subways and hover train stations route without the external-cancel
                // interrupt. For other portals, CancelExternal can interrupt the route, and the
                // interrupt reasons are reset afterwards.
                if (mPortalObject is IElevatorObject || mPortalObject is ISubway || mPortalObject is IHoverTrainStation)
                {
                    result = PerformRoute(flags);
                }
                else
                {
                    mScriptAdaptor.SetExitReasonsInterrupt(ExitReason.CancelExternal);

                    result = PerformRoute(flags);

                    mScriptAdaptor.ResetExitReasonsInterrupt();
                }

                if (steeringAdaptor != null)
                {
                    steeringAdaptor.DestinationObstructedEnabled = true;
                }

                // If a replan was flagged during routing, the flag and exit reasons are cleared
                // and a replan action is queued to run next. The method then returns Continue
                // before any portal hooks run.
                if (mbReplan)
                {
                    mbReplan = false;

                    mRoutingSim.ClearExitReasons();

                    ReplanRouteInterruptAction replanAction = new ReplanRouteInterruptAction(mRoutingSim);
                    mRoutingSim.RoutingComponent.InsertRouteActionNext(replanAction);

                    mRoute.RouteBackwards = false;
                    return ActionResult.Continue;
                }
            }

            mRoute.RouteBackwards = false;

            // The hooks run only when the action was not killed or was killed with Success, and
            // only for one of the three continuing results. A Terminate from PerformRoute skips
            // everything below.
            if ((mKillType == KillType.Dont) || (mKillType == KillType.Success))
            {
                if (result == ActionResult.Continue || result == ActionResult.ContinueAndPopPath
                    || result == ActionResult.ContinueAndPopPathAndReplan)
                {
                    mScriptAdaptor.SetExitReasonsInterrupt(ExitReason.None);

                    mbRegenerateWalkStyle = true;

                    AnimationStarted = true;

                    /* Pop all persistent postures that we want to put down, push all that we want to pick up */
                    mRoutingSim.PopCanePostureIfNecessary();

                    if (mPortalObject.PortalComponent is PoolPortalComponent)
                    {
                        mRoutingSim.PopBackpackPostureIfNecessary();
                    }

                    if (!mPortalObject.PortalComponent.CanUseUmbrella)
                    {
                        Umbrella.PopUmbrellaPostureIfNecessary(mRoutingSim, false);
                    }

                    if (!(mPortalObject.PortalComponent is StairsPortalComponent))
                    {
                        mRoutingSim.PopHoverboardPostureIfNecessary();
                    }

                    if (mPortalObject.PortalComponent is PoolPortalComponent)
                    {
                        mRoutingSim.PopJetpackPostureIfNecessary();
                    }

                    // The action terminates with a portal failure if OnPortalStart returns false
                    // or the portal object was destroyed during it. Otherwise completion fires.
                    // When a non-preferred lane was used, ContinueAndPopPath is upgraded to
                    // ContinueAndPopPathAndReplan so the rest of the route is replanned from the
                    // lane actually taken.
                    if (mPortalObject.PortalComponent.OnPortalStart(mRoutingSim))
                    {
                        if (mPortalObject.HasBeenDestroyed)
                        {
                            AddFailureExplanation(FailureExplanation.PortalFailure);
                            result = ActionResult.Terminate;
                        }
                        else
                        {
                            mPortalObject.PortalComponent.OnPortalCompleted(mRoutingSim);

                            if (!preferredLaneSelected && result == ActionResult.ContinueAndPopPath)
                            {
                                result = ActionResult.ContinueAndPopPathAndReplan;
                            }

                            HandleIntersectionsAtDestination();
                        }
                    }
                    else
                    {
                        AddFailureExplanation(FailureExplanation.PortalFailure);
                        result = ActionResult.Terminate;
                    }

                    /* Undo what we've popped */
                    mRoutingSim.PushCanePostureIfNecessary();

                    mPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[1]);

                    mRoutingSim.PopHoverboardPostureIfRemainingDistanceIsTooShort();

                    mRoutingSim.PushJetpackPostureIfNecessary();

                    mScriptAdaptor.ResetExitReasonsInterrupt();
                }
            }

            return result;
        }

        /// <summary>
        /// On load, a horse-jump portal is cancelled at the end of its current segment instead of
        /// being replanned. In every other case the base replan runs, and an interruption is also
        /// requested if the portal hooks have not started yet.
        /// </summary>
        public override void ForceReplan(bool load)
        {
            if (load && mPortalObject is IHorseJump)
            {
                Kill(KillType.Cancel, StopMode.StopAtEndOfCurrentSegment);
                return;
            }

            base.ForceReplan(load);

            if (!AnimationStarted)
            {
                mRoutingSim.AddExitReason(ExitReason.InterruptionRequested);
            }
        }

        /// <summary>
        /// The copy shares the sim, route, portal and start position, but AnimationStarted starts
        /// false again.
        /// </summary>
        public override FollowRouteAction Clone()
        {
            return new PortalAnimateThroughAction(mRoutingSim, mRoute, mPortalObject, mPortalStartPos);
        }

        /// <summary>
        /// Returns the portal component's setting unchanged; subclasses may override it.
        /// </summary>
        public virtual bool UseStartAnimWhenExitingPortal
        {
            get
            {
                return mPortalObject.PortalComponent.UseStartAnimWhenExitingPortal;
            }
        }
    }
}
