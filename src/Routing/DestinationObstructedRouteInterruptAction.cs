/*
 * Handles a sim whose route destination is occupied. On enqueue it takes over the path of the
 * follow-route action just before it and kills that action. When performed, it makes the sim's
 * footprint dynamic, drops its push immunity and lets the route push the sim. It then runs a
 * stand-and-wait loop. Each cycle pushes sims away from the destination and sometimes replans, and
 * records in mReturnValue whether to resume the path or give up. After the loop it may replan once
 * more, or play a route-failure reaction. Finally it restores the footprint and the push option.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Routing
{
	internal class DestinationObstructedRouteInterruptAction : RouteInterruptAction
	{
		private bool mbIsExiting;
		private ObjectGuid mLastFoundObstruction;
		/// <summary>
		/// Stays at default(ActionResult) when the wait times out or is cancelled without a
		/// decision.
		/// </summary>
		private ActionResult mReturnValue;
		private Vector3 mDestinationPt;
		private int mnReplanOffset;

		/// <summary>
		/// Starts at 1 so the modulo in the cycle handler is defined before PerformAction picks
		/// random values.
		/// </summary>
		private int mnReplanFrequency = 1;

		private DestinationObstructedRouteInterruptAction()
		{
		}

		public DestinationObstructedRouteInterruptAction(Sim routingSim)
			: base(routingSim, null, default(StopMode), true)
		{
		}

		public override void OnEnqueue()
		{
			// mCallStop chooses between a kill that stops the sim and one that does not.
			FollowRouteAction followRouteAction = mRoutingSim.RoutingComponent.GetRouteActionBefore(this) as FollowRouteAction;
			if (followRouteAction != null)
			{
				mInterruptedPath = followRouteAction.RouteToBeFollowed;
				if (mCallStop)
				{
					followRouteAction.Kill(FollowRouteAction.KillType.Kill, mStopMode);
				}
				else
				{
					followRouteAction.Kill(FollowRouteAction.KillType.KillNoStop, mStopMode);
				}
			}
		}

		public bool IsExiting => mbIsExiting;

		private bool StandAndWaitCycleHandler(StandAndWaitController controller, object userData)
		{
			// Any of these exit reasons ends the wait with a CancelledByScript explanation.
			// mReturnValue stays default, and the obstruction is cleared so no failure reaction
			// plays afterwards.
			if (mRoutingSim.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.PriorityOverride | ExitReason.CanceledByScript | ExitReason.CancelledByPosture | ExitReason.InterruptionRequested | ExitReason.BuffFailureState | ExitReason.MidRoutePushRequested | ExitReason.SynchronizationFailed))
			{
				mbIsExiting = true;
				mLastFoundObstruction = ObjectGuid.InvalidObjectGuid;
				AddFailureExplanation(FailureExplanation.CancelledByScript);
				return false;
			}
			mLastFoundObstruction = mInterruptedPath.GetObstructionAtPoint(mDestinationPt);
			// The destination is free, or is blocked only by the routing sim itself, so the sim
			// resumes its path.
			if (!mLastFoundObstruction.IsValid || mLastFoundObstruction == mRoutingSim.ObjectId)
			{
				mbIsExiting = true;
				mReturnValue = ActionResult.ContinueAndFollowPath;
				return false;
			}
			mInterruptedPath.GetDestPoint(out var vEnd);
			mRoutingSim.PushSims(vEnd, 0.6f, false);
			// Replans on cycle 0, then on every cycle where index plus offset is a multiple of the
			// frequency. Example: frequency 3 and offset 1 give cycles 0, 2, 5, 8.
			if (controller.CurrentCycleIndex == 0 || ((long)controller.CurrentCycleIndex + mnReplanOffset) % mnReplanFrequency == 0L)
			{
				mInterruptedPath.Replan();
				if (mInterruptedPath.PlanResult.Succeeded())
				{
					// A successful replan can move the destination. The new point is checked now
					// and by later cycles.
					mInterruptedPath.GetDestPoint(out mDestinationPt);
					ObjectGuid obstructionAtPoint = mInterruptedPath.GetObstructionAtPoint(mDestinationPt);
					if (!obstructionAtPoint.IsValid)
					{
						mbIsExiting = true;
						mReturnValue = ActionResult.ContinueAndFollowPath;
						return false;
					}
				}
				else
				{
					// If the replan failed and the blocker is a baby sim, the action terminates
					// instead of waiting.
					Sim sim = mLastFoundObstruction.ObjectFromId<Sim>();
					if (sim != null && sim.SimDescription != null && sim.SimDescription.Baby)
					{
						mbIsExiting = true;
						mReturnValue = ActionResult.Terminate;
						return false;
					}
				}
			}
			// Returning true keeps the stand-and-wait loop running.
			return true;
		}

		public override ActionResult PerformAction()
		{
			mRoutingSim.SimRoutingComponent.EnableDynamicFootprint();
			mRoutingSim.SimRoutingComponent.StopPushImmunity();
			// The previous value is restored before returning.
			bool option = mInterruptedPath.GetOption(Route.RouteOption.CanPushRoutingSim);
			mInterruptedPath.SetOption(Route.RouteOption.CanPushRoutingSim, true);
			mInterruptedPath.GetDestPoint(out mDestinationPt);
			mnReplanFrequency = RandomUtil.GetInt(SimRoutingComponent.AvoidanceReplanCheckFrequencyMin, SimRoutingComponent.AvoidanceReplanCheckFrequencyMax);
			mnReplanOffset = RandomUtil.GetInt(SimRoutingComponent.AvoidanceReplanCheckOffsetMin, SimRoutingComponent.AvoidanceReplanCheckOffsetMax);
			new StandAndWaitController
			{
				AllowZeroCycle = true,
				Duration = SimRoutingComponent.DefaultStandAndWaitDuration,
				OnCycle = StandAndWaitCycleHandler
			}.Run(mRoutingSim);
			mbIsExiting = true;
			// A decision was recorded. If the route's current plan has failed, one more replan is
			// tried, and a second failure turns the result into Terminate.
			if (mReturnValue != default(ActionResult))
			{
				RoutePlanResult planResult = mInterruptedPath.PlanResult;
				if (!planResult.Succeeded())
				{
					mInterruptedPath.Replan();
					if (!mInterruptedPath.PlanResult.Succeeded())
					{
						mReturnValue = ActionResult.Terminate;
					}
				}
			}
			else if (mLastFoundObstruction.IsValid && mInterruptedPath.DoRouteFail)
			{
				// The wait ended without a decision while an obstruction was still recorded, so
				// the sim reacts to the blocking object when the route allows failure reactions.
				GameObject gameObject = mLastFoundObstruction.ObjectFromId<GameObject>();
				mRoutingSim.SimRoutingComponent.PlayRouteFailureIfAppropriate(gameObject);
			}
			mRoutingSim.SimRoutingComponent.DisableDynamicFootprint();
			mInterruptedPath.SetOption(Route.RouteOption.CanPushRoutingSim, option);
			// Returns default(ActionResult) when the wait timed out or was cancelled.
			return mReturnValue;
		}
	}
}
