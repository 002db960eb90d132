using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

#region RouteInterruptAction
namespace Sims3.Gameplay.Routing
{
	/// <summary>
	/// Represents a RouteAction to be placed in between a sim's current route destination and queued route actions.<br />
	/// This class is to be used when you wish to alter the sim's actions in the middle of the route, before he reaches
	/// where he is routing to.
	/// </summary>
	public class RouteInterruptAction : RouteAction
	{
		/// <summary>
		/// Returns the Sim that owns this RouteAction
		/// </summary>
		public override GameObject RoutingObject
		{
			get { return mRoutingSim; }
		}

		/// <summary>
		/// Gets the cached path that the Sim was routing originally.<br />
		/// Should call NoStopKill on future route follows because Sims hate to stop in between and figure out where to route to.
		/// </summary>
		public Route InterruptedRoute
		{
			get { return mInterruptedPath; }
		}
		#region Attributes
		protected Sim mRoutingSim;
		protected Route mInterruptedPath;
		protected RouteInterruptActionCallback mActionCallback;
		protected bool mCallStop;
		protected StopMode mStopMode = StopMode.StopWhenClose;
		#endregion

		#region Constructors
		protected RouteInterruptAction() { }
		public RouteInterruptAction(Sim routingSim, RouteInterruptActionCallback callback, StopMode stopMode, bool callStop)
		{
			mStopMode = stopMode;
			mRoutingSim = routingSim;
			mActionCallback = callback;
			mCallStop = callStop;
		}
		#endregion

		public override ActionResult PerformAction()
		{
			Sim routingSim = mRoutingSim;
			bool mContinue = true;
			if (mActionCallback != null)
			{
				// The callback gets the route that was being followed, or null when no
				// follow-route action came before this one; returning false ends the route.
				mContinue = mActionCallback(routingSim, mInterruptedPath);
			}
			return (mContinue ? ActionResult.Continue : ActionResult.Terminate);
		}

		public override void OnEnqueue()
		{
			// Only a follow-route action directly before this one is interrupted; otherwise
			// nothing is cached and the queue is left alone.
			FollowRouteAction frActionBefore = mRoutingSim.RoutingComponent.GetRouteActionBefore(this) as FollowRouteAction;
			if (frActionBefore != null)
			{
				mInterruptedPath = frActionBefore.RouteToBeFollowed;
				if (mCallStop)
				{
					// With callStop the Sim stops according to mStopMode; otherwise the follow is
					// killed without stopping, so movement carries on smoothly.
					frActionBefore.Kill(FollowRouteAction.KillType.Kill, mStopMode);
				}
				else
				{
					frActionBefore.Kill(FollowRouteAction.KillType.KillNoStop, mStopMode);
				}
				// A copy of the killed follow is queued after this action so the Sim resumes the
				// same route once the callback lets it continue.
				FollowRouteAction nextAction = frActionBefore.Clone();
				mRoutingSim.RoutingComponent.InsertRouteActionAfter(this, nextAction);
			}
		}

		public override string ToString()
		{
			String callbackProperties;
			if (mActionCallback != null)
			{
				callbackProperties = "(RouteInterruptAction) Callback method: "
				  + mActionCallback.Method.ToString()
				  + ", Declaring Type: "
				  + mActionCallback.Method.DeclaringType.ToString();
			}
			else
			{
				callbackProperties = "(RouteInterruptAction) NULL callback";
			}

			// Adds the callback's method and declaring type so a queued action can be traced to
			// the code that made it.
			return base.ToString() + "\n\n" + callbackProperties;
		}
	}

	#region RouteInterruptAction
	/// <summary>
	/// The RouteInterruptAction that will cause the sim to replan its route
	/// </summary>
	internal class ReplanRouteInterruptAction : RouteInterruptAction
	{
		#region Constructors
		/// <summary>
		/// Always kills with a stop and has no callback; the route is replanned instead of resumed.
		/// </summary>
		private ReplanRouteInterruptAction() : base() { }
		public ReplanRouteInterruptAction(Sim routingSim)
			: base(routingSim, null, StopMode.StopWhenClose, true)
		{
		}
		#endregion

		/// <summary>
		/// Unlike the base, no copy of the follow is queued, because PerformAction replans the
		/// cached route instead.
		/// </summary>
		public override void OnEnqueue()
		{
			FollowRouteAction frActionBefore = mRoutingSim.RoutingComponent.GetRouteActionBefore(this) as FollowRouteAction;
			if (frActionBefore != null)
			{
				mInterruptedPath = frActionBefore.RouteToBeFollowed;

				if (mCallStop)
				{
					frActionBefore.Kill(FollowRouteAction.KillType.Kill, mStopMode);
				}
				else
				{
					frActionBefore.Kill(FollowRouteAction.KillType.KillNoStop, mStopMode);
				}
			}
		}

		public override ActionResult PerformAction()
		{
			// Without a cached route nothing was interrupted, so the queue just continues.
			if (mInterruptedPath != null)
			{
				// clear any queued actions
				mRoutingSim.SimRoutingComponent.ClearQueuedActions();

				// try to replan the route graph
				RoutePlanResult result = mInterruptedPath.Replan();
				// A failed plan only ends the action when the route asks for route failures;
				// otherwise the path is still followed.
				if (!result.Succeeded())
				{
					// oh no, we couldn't plan the route graph:
					if (mInterruptedPath.DoRouteFail)
					{
						// fail on blocker:
						GameObject objectBlockingPath = new ObjectGuid(result.mBlockerObjectId).ObjectFromId<GameObject>();
						// The blocker id from the failed plan selects which object the failure
						// reaction is played toward.
						mRoutingSim.SimRoutingComponent.PlayRouteFailureIfAppropriate(objectBlockingPath);

						return ActionResult.Terminate;
					}
				}

				// Tells the routing component to follow the replanned path.
				return ActionResult.ContinueAndFollowPath;
			}

			return ActionResult.Continue;
		}
	}
	#endregion
}
#endregion

#region GetInHoverTrainRouteAction
namespace Sims3.Gameplay.Routing
{
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Objects.Vehicles;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.ObjectComponents;

	/// <summary>
	/// Route action for getting in a hover train.
	/// </summary>
	internal class GetInHoverTrainRouteAction : RouteAction
	{
		#region Attributes
		private Sim mRoutingSim;
		private Route mOriginalRoute;
		private ObjectGuid mDestinationLotStationGuid;
		#endregion

		#region Properties
		public override GameObject RoutingObject
		{
			get { return mRoutingSim; }
		}
		#endregion

		#region Constructors
		private GetInHoverTrainRouteAction()
			: base()
		{
		}

		public GetInHoverTrainRouteAction(Sim routingSim, Route r, ObjectGuid destStationGuid)
			: base()
		{
			mRoutingSim = routingSim;
			mOriginalRoute = r;
			mDestinationLotStationGuid = destStationGuid;
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Takes the Sim out of a train station, creates a train at the start of the rail path and
		/// queues a follow of the original route on it.
		/// </summary>
		public override RouteAction.ActionResult PerformAction()
		{
			HoverTrain hoverTrain = null;
			try
			{
				Sim routingSim = mRoutingSim;

				// Need to replicate CarRouteAction with a HoverTrain:
				routingSim.PopHoverboardPostureIfNecessary();
				// Pushing is blocked while boarding; the finally block always turns it back on,
				// even on failure.
				routingSim.SimRoutingComponent.DisallowBeingPushed = true;

				// Might jump back to the front to do the route plan, so let the game know we need information.
				routingSim.SimRoutingComponent.TriggerOnCarSequenceStartedEvent();

				// An interrupt reason already set on the Sim cancels boarding before any train is
				// made.
				if (mRoutingSim.HasExitReason((ExitReason)mOriginalRoute.ExitReasonsInterrupt))
				{
					AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);
					return RouteAction.ActionResult.Terminate;
				}

				IHoverTrainStation hoverTrainStationPickupLocation = mRoutingSim.RabbitHoleCurrent as IHoverTrainStation;
				IHoverTrainStation hoverTrainStationDropOffLocation =
				 GameObject.GetObject<IHoverTrainStation>(mDestinationLotStationGuid);

				// When the Sim is not inside a station, the first train station among the rabbit
				// holes on its lot is used as the pickup station.
				if (hoverTrainStationPickupLocation == null && mRoutingSim.LotCurrent != null)
				{
					// If we couldn't find the station, try objects again.
					RabbitHole[] rabbitHoles = mRoutingSim.LotCurrent.GetObjects<RabbitHole>();
					foreach (RabbitHole rabbitHole in rabbitHoles)
					{
						hoverTrainStationPickupLocation = rabbitHole as IHoverTrainStation;
						if (hoverTrainStationPickupLocation != null) break;
					}
				}

				if (hoverTrainStationPickupLocation == null || hoverTrainStationDropOffLocation == null)
				{
					return ActionResult.Terminate;
				}

				// Remove the sim from the rabbit hole, but don't pop posture, transition directly:
				if (hoverTrainStationPickupLocation.IsActorUsingMe(mRoutingSim))
				{
					// The Sim is taken off the station's use list by hand, with matching events,
					// because its posture is not popped here.
					hoverTrainStationPickupLocation.RemoveFromUseList(mRoutingSim);
					EventTracker.SendEvent(
						EventTypeId.kChangedInsideOutsideStatus, mRoutingSim);
					EventTracker.SendEvent(
						EventTypeId.kExitedRabbithole, mRoutingSim, hoverTrainStationPickupLocation);
				}

				int startStationNum = hoverTrainStationPickupLocation.StationNumber;
				int endStationNum = hoverTrainStationDropOffLocation.StationNumber;

				// Create the train:
				hoverTrain =
					GlobalFunctions.CreateObjectOutOfWorld("carTrainElevated", ProductVersion.EP11) as HoverTrain;

				// If we are rocking on the train, force it so:
				if (hoverTrain != null && hoverTrainStationPickupLocation.IsSimInWoohooInteraction(mRoutingSim))
				{
					// This runs before the null check below, so the train is checked here too
					// when the Sim is in a woohoo interaction at the station.
					hoverTrain.IsTrainARocking = true;
				}

				// Setup the train:
				if (hoverTrain != null)
				{
					Vector3 position, direction;

					// Start position and facing come from the rail path between the two station
					// numbers.
					Route.GetPositionAndOrientationForRailPath(
						hoverTrain.ObjectId,
						startStationNum,
						endStationNum,
						out position,
						out direction);

					// setup where this train is going:
					hoverTrain.DestinationStationGuid = hoverTrainStationDropOffLocation.ObjectId;
					hoverTrain.StartingStationGuid = hoverTrainStationPickupLocation.ObjectId;

					// remove the carrier if it's in an inventory
					ItemComponent ic = hoverTrain.ItemComp;
					if ((ic != null) && (ic.InventoryParent != null))
					{
						ic.InventoryParent.RemoveByForce(hoverTrain);
					}

					// destroy it when we're done following it,
					// it's just holding data until then
					hoverTrain.DestroyOnRelease = true;

					// place the train
					hoverTrain.PlaceAt(position, direction, mRoutingSim);
				}
				else
				{
					AddFailureExplanation(RouteAction.FailureExplanation.VehicleSequenceFailure);
					return RouteAction.ActionResult.Terminate;
				}

				//Remove the plant backpack before we get into the vehicle, so that the
				//fertilizer plot will not be on the floor and can not be removed
				if (GameUtils.IsInstalled(ProductVersion.EP9))
				{
					mRoutingSim.PopBackpackPostureIfNecessary();

					if (mRoutingSim.SimDescription.IsPlantSim)
					{
						SimRoutingComponent RoutingComponent = mRoutingSim.RoutingComponent as SimRoutingComponent;
						RoutingComponent.StopPlantSimRoutingVFX();
					}
				}

				// get out of the rabbit hole
				mRoutingSim.PopPosture();

				// fade out
				mRoutingSim.FadeOut(true, .5f, null);

				// place the sim in the train and configure the route to route to
				if (hoverTrain.Driver == null)
				{
					hoverTrain.PutInDriver(mRoutingSim);
				}
				else
				{
					hoverTrain.PutInPassenger(mRoutingSim);
				}

				// bypass obstacles, the sim will otherwise have
				// problems routing into/out of the train
				mRoutingSim.SimRoutingComponent.ShouldIgnoreAllObstacles = true;

				// fade in
				mRoutingSim.FadeIn(true, .5f);

				// Hide the model of the right hand object if it is not a sim.
				GameObject objectInRightHand = mRoutingSim.GetObjectInRightHand();
				if (objectInRightHand != null && !(objectInRightHand is Sim))
					objectInRightHand.SetHiddenFlags(HiddenFlags.Model);

				mRoutingSim.SimRoutingComponent.ClearPush();

				FollowSubPathRouteAction followTrainAction =
				  new VehicleFollowSubPathRouteAction(hoverTrain, mOriginalRoute);
				followTrainAction.AssociatedSim = mRoutingSim;
				// The follow runs right after this action, with the train driving the original
				// route.
				mRoutingSim.RoutingComponent.InsertRouteActionAfter(this, followTrainAction);

				// done
				return ActionResult.Continue;
			}
			catch
			{
				// Only a train marked to destroy on release is cleaned up here before the
				// exception is passed on.
				if ((hoverTrain != null) && hoverTrain.DestroyOnRelease)
				{
					hoverTrain.Destroy();
				}
				throw;
			}
			finally
			{
				mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
			}
		}

		/// <summary>
		/// After a load the route is replanned from where the Sim now stands, with
		/// AutonomousHandleCanceled forced on only during the replan and then put back.
		/// </summary>
		public override void OnLoad()
		{
			bool optionStatus = mOriginalRoute.GetOption(Route.RouteOption.AutonomousHandleCanceled);
			mOriginalRoute.SetOption(Route.RouteOption.AutonomousHandleCanceled, true);
			mOriginalRoute.ReplanFromPoint(mRoutingSim.Position);
			mOriginalRoute.SetOption(Route.RouteOption.AutonomousHandleCanceled, optionStatus);
		}
		#endregion
	}
}
#endregion
