/*
 * Puts a sim into a boat at the start of a route. It finds the boat for the lot where the route
 * starts. It then runs a stand-and-wait loop until the point where the boat will appear (the start
 * of segment 0) is free of other sims and boats. Next it takes the boat out of any inventory or
 * mooring spot, places it there, and seats the sim as driver or passenger. Last, it makes the
 * original route followed by the boat and asks for this leg to be popped and the route replanned.
 * Pushing the sim is disallowed throughout, and a boat marked DestroyOnRelease is destroyed if
 * anything throws.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Routing
{
	internal class GetInBoatRouteAction : RouteAction
	{
		private Sim mRoutingSim;
		private ObjectGuid mLastFoundBoatId;
		private Route mOriginalRoute;
		private ObjectGuid mLastFoundObstruction;
		/// <summary>
		/// Continue means the point is clear and the boat should be placed. ContinueAndFollowPath
		/// means a replan lets the sim go on without placing the boat here. Default means the wait
		/// timed out or was cancelled.
		/// </summary>
		private ActionResult mStandAndWaitResult;
		private Vector3 mBoatAppearingPt;

		/// <summary>
		/// Both start at 1 so the cycle handler's modulo is defined even before random values are
		/// chosen.
		/// </summary>
		private int mnReplanFrequency = 1, mnReplanOffset = 1;
		public override GameObject RoutingObject
		{
			get
			{
				return mRoutingSim;
			}
		}

		private GetInBoatRouteAction()
		{
		}

		public GetInBoatRouteAction(Sim routingSim, Route r)
		{
			mRoutingSim = routingSim;
			mOriginalRoute = r;
		}

		public override ActionResult PerformAction()
		{
			Boat boat = null;
			try
			{
				mRoutingSim.SimRoutingComponent.DisallowBeingPushed = true;
				if (mRoutingSim.HasExitReason((ExitReason)mOriginalRoute.ExitReasonsInterrupt))
				{
					AddFailureExplanation(FailureExplanation.CancelledByScript);
					return ActionResult.Terminate;
				}
				Lot lot;
				// Looks for the boat on the lot at the route's original start point, or on the
				// sim's current lot when there is no route.
				if (mOriginalRoute != null)
				{
					lot = Sims3.Gameplay.Core.LotManager.GetLotAtPoint(mOriginalRoute.GetOriginalStartPoint());
				}
				else
				{
					lot = mRoutingSim.LotCurrent;
				}
				boat = mRoutingSim.GetBoatForGetInBoatRouteAction(lot);
				if (boat != null)
				{
					mLastFoundBoatId = boat.ObjectId;
					mOriginalRoute.GetSegmentStartPoint(0u, out var pStartPt);
					mOriginalRoute.GetSegmentStartDirection(0u, out var direction);
					// The cycle handler checks this point for obstructions. The boat itself is
					// placed at pStartPt, facing the segment's start direction.
					mBoatAppearingPt = pStartPt;
					mnReplanFrequency = RandomUtil.GetInt(SimRoutingComponent.AvoidanceReplanCheckFrequencyMin, SimRoutingComponent.AvoidanceReplanCheckFrequencyMax);
					mnReplanOffset = RandomUtil.GetInt(SimRoutingComponent.AvoidanceReplanCheckOffsetMin, SimRoutingComponent.AvoidanceReplanCheckOffsetMax);
					new StandAndWaitController
					{
						AllowZeroCycle = true,
						Duration = SimRoutingComponent.DefaultStandAndWaitDuration,
						OnCycle = StandAndWaitCycleHandler
					}.Run(mRoutingSim);
					// The wait timed out or was cancelled. If an obstruction is still recorded, a
					// failure reaction may play, and the default result is returned.
					if (mStandAndWaitResult == default(ActionResult))
					{
						if (mLastFoundObstruction.IsValid && mOriginalRoute.DoRouteFail)
						{
							GameObject gameObject = mLastFoundObstruction.ObjectFromId<GameObject>();
							mRoutingSim.SimRoutingComponent.PlayRouteFailureIfAppropriate(gameObject);
						}
						return mStandAndWaitResult;
					}
					if (mStandAndWaitResult == ActionResult.ContinueAndFollowPath)
					{
						return mStandAndWaitResult;
					}
					// Only a Continue result reaches here. The boat is detached from any inventory
					// and mooring spot before it is placed.
					ItemComponent itemComp = boat.ItemComp;
					if (itemComp != null && itemComp.InventoryParent != null)
					{
						itemComp.InventoryParent.RemoveByForce(boat);
					}
					MooringPost mooringPost = boat.Parent as MooringPost;
					if (mooringPost != null)
					{
						mooringPost.UnReserveSpot(boat);
					}
					boat.PlaceAt(pStartPt, direction, mRoutingSim);
					BoatRoutingComponent boatRoutingComponent = boat.RoutingComponent as BoatRoutingComponent;
					if (boatRoutingComponent != null)
					{
						// The footprint is refreshed right after placement, so later routing sees
						// the boat where it now stands.
						boatRoutingComponent.ForceUpdateDynamicFootprint();
						boatRoutingComponent.EnableDynamicFootprint();
					}
				}
				else
				{
					AddFailureExplanation(FailureExplanation.VehicleSequenceFailure);
					return ActionResult.Terminate;
				}
				// The sim fades out before boarding. If the boat refuses the wait, the sim is
				// shown again at once and the action terminates.
				mRoutingSim.FadeOut(true, 0.5f, null);
				if (!boat.HaveSimWaitBeforeGettingIn(mRoutingSim))
				{
					mRoutingSim.FadeIn(false, 0f);
					return ActionResult.Terminate;
				}
				boat.SimIsGettingIn = true;
				// The first sim to board a boat with no driver becomes the driver, and later ones
				// become passengers.
				if (boat.Driver == null)
				{
					boat.PutInDriver(mRoutingSim);
				}
				else
				{
					boat.PutInPassenger(mRoutingSim);
				}
				boat.SimIsGettingIn = false;
				// Sims getting into a BoatTaxi are not faded back in here.
				if (!(boat is BoatTaxi))
				{
					mRoutingSim.FadeIn(true, 0.5f);
				}
				GameObject objectInRightHand = mRoutingSim.GetObjectInRightHand();
				// A held object is hidden into the sim inventory, unless it is a sim.
				if (objectInRightHand != null && !(objectInRightHand is Sim))
				{
					objectInRightHand.SetHiddenFlags(HiddenFlags.SimInventory);
				}
				mRoutingSim.SimRoutingComponent.ClearPush();
				// From here the route is followed by the boat: the follower, its species flags,
				// the boat-route options and the turn-helper option all change, and pushing on
				// exit is turned off.
				mOriginalRoute.FollowerAgeGenderSpecies = (uint)boat.GetBoatSpecies();
				mOriginalRoute.Follower = boat.Proxy;
				mOriginalRoute.SetOption2(Route.RouteOption2.IsBoatRoute, true);
				mOriginalRoute.SetOption2(Route.RouteOption2.UsesTurnHelperSize, boat.UsesTurnHelperFootprint());
				mOriginalRoute.SetOption(Route.RouteOption.CanPushOnExit, false);
				return ActionResult.ContinueAndPopPathAndReplan;
			}
			catch
			{
				// On any exception, a boat that is meant to be destroyed on release is destroyed,
				// and the exception is rethrown.
				if (boat != null && boat.DestroyOnRelease)
				{
					boat.Destroy();
				}
				throw;
			}
			finally
			{
				mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
			}
		}

		private bool StandAndWaitCycleHandler(StandAndWaitController controller, object userData)
		{
			// The route's interrupt exit reasons plus one extra flag bit end the wait as
			// cancelled.
			if (mRoutingSim.HasExitReason((ExitReason)(mOriginalRoute.ExitReasonsInterrupt | 1048576)))
			{
				mLastFoundObstruction = ObjectGuid.InvalidObjectGuid;
				AddFailureExplanation(FailureExplanation.CancelledByScript);
				return false;
			}
			mLastFoundObstruction = mOriginalRoute.GetObstructionAtWorldOrLotPoint(mBoatAppearingPt);
			// The point is free, or is occupied only by this sim or by the boat itself, so the
			// boat can be placed.
			if (!mLastFoundObstruction.IsValid || mLastFoundObstruction == mRoutingSim.ObjectId || mLastFoundObstruction == mLastFoundBoatId)
			{
				mStandAndWaitResult = ActionResult.Continue;
				return false;
			}
			GameObject gameObject = GameObject.GetObject(mLastFoundObstruction);
			// Only sims and boats make the sim wait; any other kind of blocker counts as clear.
			if (!(gameObject is Sim) && !(gameObject is Boat))
			{
				mStandAndWaitResult = ActionResult.Continue;
				return false;
			}
			// Unlike the destination-obstruction interrupt, there is no forced replan on cycle 0.
			// Example: frequency 4 and offset 1 give replans on cycles 3, 7, 11.
			if (((long)controller.CurrentCycleIndex + mnReplanOffset) % mnReplanFrequency == 0L)
			{
				mOriginalRoute.Replan();
				if (mOriginalRoute.PlanResult.Succeeded())
				{
					// If the new plan still starts a boat leg at path 1, the appear point moves to
					// that leg's start, and the wait ends only once that point is clear. A plan
					// without that leg resumes the path right away.
					if (mOriginalRoute.GetNumPaths() > 1 && mOriginalRoute.GetPathData(1u).PathType == PathType.Boat)
					{
						mOriginalRoute.GetPathStartPoint(1u, ref mBoatAppearingPt);
						ObjectGuid obstructionAtWorldOrLotPoint = mOriginalRoute.GetObstructionAtWorldOrLotPoint(mBoatAppearingPt);
						if (!obstructionAtWorldOrLotPoint.IsValid)
						{
							mStandAndWaitResult = ActionResult.ContinueAndFollowPath;
							return false;
						}
					}
					else
					{
						mStandAndWaitResult = ActionResult.ContinueAndFollowPath;
						return false;
					}
				}
			}
			return true;
		}

		public override void OnLoad()
		{
			// Replans from the sim's current position with the route briefly marked as a boat
			// route, then puts the saved flag back.
			bool option = mOriginalRoute.GetOption2(Route.RouteOption2.IsBoatRoute);
			mOriginalRoute.SetOption2(Route.RouteOption2.IsBoatRoute, true);
			mOriginalRoute.ReplanFromPoint(mRoutingSim.Position);
			mOriginalRoute.SetOption2(Route.RouteOption2.IsBoatRoute, option);
		}
	}
}
