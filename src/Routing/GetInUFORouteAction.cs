/*
 * Runs as one step of a Sim's route: it brings out the Sim's UFO at the route start, seats the Sim
 * as driver and queues an action that drives the UFO along the same route. If no usable driverless
 * UFO is found, the path is popped and replanned. On an exception, a vehicle marked
 * destroy-on-release is destroyed before the exception is rethrown. The Sim cannot be pushed while
 * this runs.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
	internal class GetInUFORouteAction : RouteAction
	{
		private Sim mRoutingSim;

		/// <summary>
		/// Route the Sim was following; the UFO is placed at its first segment and then follows it.
		/// </summary>
		private Route mOriginalRoute;

		public override GameObject RoutingObject
		{
			get
			{
				return mRoutingSim;
			}
		}

		private GetInUFORouteAction()
		{
		}

		public GetInUFORouteAction(Sim routingSim, Route r)
		{
			mRoutingSim = routingSim;
			mOriginalRoute = r;
		}

		public override RouteAction.ActionResult PerformAction()
		{
			Sims3.Gameplay.Objects.Vehicles.Vehicle vehicle = null;
			RouteAction.ActionResult result;
			try
			{
				// Blocks pushes on the Sim during the hand-off; the finally block turns this back
				// off on every exit path.
				mRoutingSim.SimRoutingComponent.DisallowBeingPushed = true;
				// An interrupt matching the route's interrupt reasons ends the action before any
				// vehicle is fetched.
				if (mRoutingSim.HasExitReason((ExitReason)mOriginalRoute.ExitReasonsInterrupt))
				{
					AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);
					result = RouteAction.ActionResult.Terminate;
				}
				else
				{
				    global::Sims3.Gameplay.Core.Lot lot;
					if (mOriginalRoute != null)
					{
						// The vehicle is looked up on the lot at the route's original start point,
						// or on the Sim's current lot when there is no route.
						lot = LotManager.GetLotAtPoint(mOriginalRoute.GetOriginalStartPoint());
					}
					else
					{
						lot = mRoutingSim.LotCurrent;
					}
					vehicle = mRoutingSim.GetOwnedAndUsableVehicle(lot, true, false, false, true);
					if (vehicle != null && !vehicle.HasBeenDestroyed && vehicle is CarUFO && vehicle.Driver == null)
					{
						Vector3 position;
						mOriginalRoute.GetSegmentStartPoint(0u, out position);
						Vector3 value;
						mOriginalRoute.GetSegmentStartDirection(0u, out value);
						ItemComponent itemComp = vehicle.ItemComp;
						// A vehicle held in an inventory is removed from it first so it can be
						// placed in the world.
						if (itemComp != null && itemComp.InventoryParent != null)
						{
							itemComp.InventoryParent.RemoveByForce(vehicle);
						}
						// Placed at the start point and direction of segment 0, then faded in over
						// half a second.
						vehicle.PlaceAt(position, value, mRoutingSim);
						vehicle.FadeIn(false, 0.5f);
					}
					else
					{
						AddFailureExplanation(RouteAction.FailureExplanation.VehicleSequenceFailure);
						mOriginalRoute.SetOption(Route.RouteOption.TurnFailuresAreWarnings, false);
						result = RouteAction.ActionResult.ContinueAndPopPathAndReplan;
						return result;
					}
					vehicle.PlayGetInFXOnActor(mRoutingSim);
					// The Sim fades out over 1.5 seconds while being seated, and any held object
					// other than a Sim is hidden.
					mRoutingSim.FadeOut(true, 1.5f, null);
					vehicle.PutInDriver(mRoutingSim);
					GameObject objectInRightHand = mRoutingSim.GetObjectInRightHand();
					if (objectInRightHand != null && !(objectInRightHand is Sim))
					{
						objectInRightHand.SetHiddenFlags(HiddenFlags.Model);
					}
					mRoutingSim.SimRoutingComponent.ClearPush();
					// Inserted directly after this action and tagged with the Sim through
					// AssociatedSim, so the vehicle's route can be traced back to its driver.
					FollowSubPathRouteAction followSubPathRouteAction = new UFOFollowSubPathRouteAction(vehicle, mOriginalRoute);
					followSubPathRouteAction.AssociatedSim = mRoutingSim;
					mRoutingSim.RoutingComponent.InsertRouteActionAfter(this, followSubPathRouteAction);
					result = RouteAction.ActionResult.Continue;
				}
			}
			catch
			{
				if (vehicle != null && vehicle.DestroyOnRelease)
				{
					vehicle.Destroy();
				}
				throw;
			}
			finally
			{
				mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
			}
			return result;
		}

		public override void OnLoad()
		{
			// After loading, the route is replanned from the Sim's current position with sub-part
			// routing allowed, and the previous option value is then restored.
			bool option = mOriginalRoute.GetOption(Route.RouteOption.AllowRoutingSubParts);
			mOriginalRoute.SetOption(Route.RouteOption.AllowRoutingSubParts, true);
			mOriginalRoute.ReplanFromPoint(mRoutingSim.Position);
			mOriginalRoute.SetOption(Route.RouteOption.AllowRoutingSubParts, option);
		}
	}
}
