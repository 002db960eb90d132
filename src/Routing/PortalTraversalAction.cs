/*
 * Carries a routing Sim, and optionally slave objects, through a portal as a single route step.
 * PerformAction asks the portal to start, then routes with avoidance and interrupts switched off.
 * It then tells the portal it has finished. A plain pop-path result becomes a replan or restart
 * when the route or walk style changed or the preferred lane was not used.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.Routing
{
	public class PortalTraversalAction : PortalAction
	{
		/// <summary>
		/// Whether the route took the portal's preferred lane; if not, a successful traversal still
		/// replans afterwards.
		/// </summary>
		private bool mPreferredLaneSelected;

		public PortalTraversalAction()
		{
		}

		public PortalTraversalAction(Sim routingSim, Route r, GameObject portalObject, Vector3 portalStartPos, bool preferredLaneSelected)
			: this(routingSim, r, portalObject, portalStartPos, preferredLaneSelected, null, false)
		{
		}

		public PortalTraversalAction(Sim masterRoutingSim, Route r, GameObject portalObject, Vector3 portalStartPos, bool preferredLaneSelected, List<GameObject> slaveRoutingObjects, bool bSlavesRoute)
			: base(masterRoutingSim, r, portalObject, portalStartPos, slaveRoutingObjects, bSlavesRoute)
		{
			mRoutingSim = masterRoutingSim;
			mPortalObject = portalObject;
			mPortalStartPos = portalStartPos;
			mPreferredLaneSelected = preferredLaneSelected;
		}

		protected override RouteAction.ActionResult DoPortal(ref PortalComponent.LaneInfo laneInfo, bool preferredLaneSelected)
		{
			return RouteAction.ActionResult.ContinueAndPopPath;
		}

		public override RouteAction.ActionResult PerformAction()
		{
			RouteStartFlags routeStartFlags = GetDefaultRouteStartFlags();
			CreateAdaptors();
			var bSim = SteeringAdaptor as SimSteeringAdaptor;
			// If the portal refuses, the approach is cancelled and the route ends with a portal
			// failure before any interrupt or avoidance setting changes.
			if (!mPortalObject.PortalComponent.OnPortalStart(mRoutingSim))
			{
				mPortalObject.PortalComponent.CancelApproachingPortalObject(mRoutingSim);
				AddFailureExplanation(RouteAction.FailureExplanation.PortalFailure);
				return RouteAction.ActionResult.Terminate;
			}
			// Interrupts and Sim avoidance are switched off only around PerformRoute and restored
			// right after it.
			mScriptAdaptor.SetExitReasonsInterrupt(ExitReason.None);
			if ((bSim != null))
			{
				bSim.AvoidanceEnabled = false;
			}
			RouteAction.ActionResult actionResult = PerformRoute(routeStartFlags);
			if ((bSim != null))
			{
				bSim.AvoidanceEnabled = true;
			}
			mScriptAdaptor.ResetExitReasonsInterrupt();
			mPortalObject.PortalComponent.OnPortalCompleted(mRoutingSim);
			// A walk style change gives a restart; otherwise a replan request, or a pop-path
			// result with the preferred lane not selected, gives a replan. Example: preferred lane
			// not selected, result ContinueAndPopPath, no flags set, so the result is
			// ContinueAndPopPathAndReplan.
			if (mbReplan || mbWalkStyleChanged || (!mPreferredLaneSelected && (actionResult == RouteAction.ActionResult.ContinueAndPopPath)))
			{
				if (mbWalkStyleChanged)
				{
					actionResult = RouteAction.ActionResult.ContinueAndPopPathAndRestart;
				}
				else
				{
					actionResult = RouteAction.ActionResult.ContinueAndPopPathAndReplan;
				}
			}
			HandleIntersectionsAtDestination();
			return actionResult;
		}

		public override FollowRouteAction Clone()
		{
			// Uses the single-Sim constructor, so the clone has no slave objects.
			return new PortalTraversalAction(mRoutingSim, mRoute, mPortalObject, mPortalStartPos, mPreferredLaneSelected);
		}
	}
}
