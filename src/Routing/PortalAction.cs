/*
 * Moves a sim through a portal object as one step of a followed route. PerformAction subscribes
 * the portal to the sim's route-finished event, tries to lock a lane, and passes the locked lane
 * to the subclass's DoPortal. When no lane is free, it either fails the route, replans around the
 * portal, or queues an interrupt that waits for a lane. ForceReplan and OnWalkStyleChange set
 * flags that are read after DoPortal to turn a continuing result into a replan or restart. OnReset
 * releases the lane.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
	public abstract class PortalAction : FollowRouteAction
	{
		protected Sim mRoutingSim;
		protected GameObject mPortalObject;
		protected Vector3 mPortalStartPos;

		protected bool mbReplan;
		protected bool mbWalkStyleChanged;

		public PortalAction()
		{
		}

		public PortalAction(Sim routingSim, Route r, GameObject portalObject, Vector3 portalStartPos)
			: this(routingSim, r, portalObject, portalStartPos, null, false)
		{
		}

		public PortalAction(Sim masterRoutingSim, Route r, GameObject portalObject, Vector3 portalStartPos, List<GameObject> slaveRoutingObjects, bool bSlavesRoute)
			: base(masterRoutingSim, r, slaveRoutingObjects, bSlavesRoute)
		{
			mRoutingSim = masterRoutingSim;
			mPortalObject = portalObject;
			mPortalStartPos = portalStartPos;
		}

		protected void HandleIntersectionsAtDestination()
		{
			// Any other sim within 0.15 of the routing sim's floor position that is not itself
			// ignoring obstacles makes the routing sim ignore obstacles for the end-of-portal
			// duration. The loop breaks at the first such sim, so this happens at most once.
			Sim[] sims = Queries.GetObjects<Sim>(mRoutingSim.PositionOnFloor, 0.15f);
			foreach (Sim simSource in sims)
			{
				if (!ReferenceEquals(simSource, mRoutingSim) && !simSource.SimRoutingComponent.ShouldIgnoreAllObstacles)
				{
					mRoutingSim.SimRoutingComponent.StartIgnoringObstacles(SimRoutingComponent.EndOfPortalInvicibilityDuration);
					break;
				}
			}
		}

		public Vector3 PortalStartPos
		{
			get
			{
				return mPortalStartPos;
			}
		}

		public GameObject PortalObject
		{
			get
			{
				return mPortalObject;
			}
		}

		public override ActionResult PerformAction()
		{
			// Removing the handler before adding it keeps repeated PerformAction calls from
			// subscribing the portal more than once.
			mRoutingSim.RoutingComponent.OnRouteActionsFinished -= mPortalObject.PortalComponent.OnSimRouteActionsFinished;
			mRoutingSim.RoutingComponent.OnRouteActionsFinished += mPortalObject.PortalComponent.OnSimRouteActionsFinished;
			bool bPreferredLaneSelected;

			if (mPortalObject.PortalComponent.LockRoutingLane(mRoutingSim, mPortalStartPos, false, default(Route.RouteOption), out bPreferredLaneSelected))
			{
				PortalComponent.LaneInfo laneInfo;
				mPortalObject.PortalComponent.GetLaneInfo(mRoutingSim, out laneInfo);
				ActionResult portalResult = DoPortal(ref laneInfo, bPreferredLaneSelected);
				// A replan or walk-style change only upgrades a Continue or ContinueAndPopPath
				// result, and only when the action was not killed. A walk-style change takes
				// precedence and yields a restart instead of a replan.
				if (mbReplan || mbWalkStyleChanged)
				{
					if (mKillType == KillType.None || mKillType == KillType.Success)
					{
						if (portalResult == ActionResult.Continue || portalResult == ActionResult.ContinueAndPopPath)
						{
							if (mbWalkStyleChanged)
							{
								portalResult = ActionResult.ContinueAndPopPathAndRestart;
							}
							else
							{
								portalResult = ActionResult.ContinueAndPopPathAndReplan;
							}
						}
					}
				}

				// Cancelled, killed or failed routes release the lane that was locked above.
				if (mKillType == KillType.Cancel || mKillType == KillType.Kill || mKillType == KillType.KillNoStop || mKillType == KillType.RouteFail)
				{
					mPortalObject.PortalComponent.FreeRoutingLane(mRoutingSim);
				}
				return portalResult;
			}

			if (mPortalObject.PortalComponent.NoLanesAvailableFailsRoute)
			{
				// A horse facing a full Platform adds the platform to the route's ignore list and
				// replans around it instead of failing.
				if (mRoutingSim.IsHorse && mPortalObject is Platform)
				{
					mRoute.AddObjectToIgnoreForRoute(mPortalObject.ObjectId);
					return ActionResult.ContinueAndPopPathAndReplan;
				}
				else
				{
					mRoutingSim.SimRoutingComponent.PlayRouteFailureIfAppropriate(null);
					AddFailureExplanation(FailureExplanation.PortalFailure);
					return ActionResult.Terminate;
				}
			}

			// No lane was locked but the portal does not fail the route, so the sim stops at its
			// position and the portal's callback waits for a lane.
			CreateAdaptors();
			mRoutingSim.RequestRouteInterruptAction(mPortalObject.PortalComponent.WaitForLaneAndPlantToItRouteInterruptCallback, StopMode.BeAtPosition);
			return ActionResult.Continue;
		}
		protected abstract ActionResult DoPortal(ref PortalComponent.LaneInfo laneInfo, bool preferredLaneSelected);

		public override void ForceReplan(bool load)
		{
			mbReplan = true;

			// Outside of these cases only mbReplan is set, and PerformAction applies it after
			// DoPortal returns.
			if (load)
			{
				base.ForceReplan(load);
			}

			if (mPortalObject.HasBeenDestroyed)
			{
				base.ForceReplan(load);
			}
		}

		public override Route OnWalkStyleChange()
		{
			mbRegenerateWalkStyle = true;
			mbWalkStyleChanged = true;

			return mRoute;
		}

		public override void OnReset()
		{
			base.OnReset();

			// A destroyed portal is skipped so its component is not used.
			if (!mPortalObject.HasBeenDestroyed)
			{
				mPortalObject.PortalComponent.FreeRoutingLane(mRoutingSim);
				mPortalObject.PortalComponent.OnPortalActionReset(mRoutingSim);
			}
		}
	}
}
