/*
 * Ties a FollowRouteAction to its Route. Init sets the route's follower to the routing object, and
 * for boats also its species. It tessellates local routes for sims and subscribes to footprint and
 * part-availability changes on the destination object. Those callbacks force the action to replan.
 * Replan plans again from a point, to a free routing slot when the route targets the closest
 * available part. It kills the action on failure. For an active route it inserts a route action
 * for the new sub path after the current one, then kills the current one. PostRoute and Kill
 * unsubscribe the callbacks.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Routing
{
	[Persistable]
	public class PathAdaptor
	{
		private FollowRouteAction mRouteAction;

		private Route mRoute;

		/// <summary>
		/// The single object whose events are subscribed. It is null when nothing is subscribed.
		/// </summary>
		private GameObject mCallbackObject;

		public Route Route
		{
			get
			{
				return mRoute;
			}
		}

		public PathAdaptor()
		{
		}

		public void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
		{
			mRouteAction = routeAction;
			mRoute = r;
			// The follower, and for boats the species flags, are rewritten only when the route's
			// follower differs from the routing object.
			if (mRoute.Follower != routingObject.Proxy)
			{
				mRoute.Follower = routingObject.Proxy;
				IBoat boat = routingObject as IBoat;
				if (boat != null)
				{
					mRoute.FollowerAgeGenderSpecies = (uint)boat.GetBoatSpecies();
				}
			}
			if (mRoute.PlanResult.Succeeded() && routingObject is Sim)
			{
				mRoute.GetDestPoint();
				if (mRoute.GetOption(Route.RouteOption.RouteLocally))
				{
					// Only successfully planned, locally routed sim routes are tessellated, with a
					// threshold of 1.
					float threshold = 1f;
					mRoute.Tesselate(threshold);
				}
			}
			// If DestObj is not a GameObject, this only removes the earlier subscription.
			AddObjectCallbacks(mRoute.DestObj as GameObject);
		}

		public void PreRoute(Route r)
		{
			if (!mRoute.PlanResult.Succeeded())
			{
				// A route whose plan failed kills the action as RouteFail, with no stop animation.
				mRouteAction.Kill(FollowRouteAction.KillType.RouteFail, StopMode.NoAnimation);
			}
		}

		public void PostRoute(FollowRouteAction.KillType killType)
		{
			RemoveObjectCallbacks();
		}

		public void Kill(FollowRouteAction.KillType killType)
		{
			RemoveObjectCallbacks();
		}

		private void AddObjectCallbacks(GameObject destObj)
		{
			// Unsubscribing first means calling Init again never leaves handlers on the old object
			// or adds them twice.
			RemoveObjectCallbacks();
			mCallbackObject = destObj;
			if (mCallbackObject != null)
			{
				mCallbackObject.OnFootprintChangedCallback += FootprintReplanCallback;
				PartComponent partComponent = mCallbackObject.PartComponent;
				if (partComponent != null)
				{
					partComponent.OnPartAvailabilityChangedCallback += PartReplanCallback;
				}
			}
		}

		private void RemoveObjectCallbacks()
		{
			if (mCallbackObject != null)
			{
				mCallbackObject.OnFootprintChangedCallback -= FootprintReplanCallback;
				PartComponent partComponent = mCallbackObject.PartComponent;
				if (partComponent != null)
				{
					partComponent.OnPartAvailabilityChangedCallback -= PartReplanCallback;
				}
				mCallbackObject = null;
			}
		}

		public static bool ValidReplanPoint(Vector3 point)
		{
			LotLocation lotLocation = default(LotLocation);
			World.GetLotLocation(point, ref lotLocation);
			// A level of -1 from the lot lookup marks the point as not valid for replanning.
			return lotLocation.mLevel != -1;
		}

		public void Replan(Vector3 fromPt, bool allowKill)
		{
			RoutePlanResult routePlanResult;
			if (mRoute.GetOption(Route.RouteOption.RouteToClosestAvailablePart))
			{
				routePlanResult = ReplanToOpenPart(fromPt);
			}
			else
			{
				routePlanResult = mRoute.ReplanFromPoint(fromPt);
			}
			// With allowKill false the result is ignored and the current action keeps running.
			if (!allowKill)
			{
				return;
			}
			if (!routePlanResult.Succeeded())
			{
				mRouteAction.AddFailureExplanation(RouteAction.FailureExplanation.ReplanFailure);
				mRouteAction.Kill(FollowRouteAction.KillType.RouteFail, StopMode.NoAnimation);
				return;
			}
			// For an active route, an action for sub path 0 is queued after this one. The lookup
			// goes first through the sim tied to the action, then through the routing object. The
			// current action is killed even when no action was inserted.
			if (mRoute.IsActive)
			{
				Sim associatedSim = mRouteAction.ScriptAdaptor.GetAssociatedSim(mRouteAction);
				if (associatedSim != null && associatedSim.RoutingComponent != null && associatedSim.RoutingComponent.IsRouting && associatedSim.RoutingComponent.ContainsRouteAction(mRouteAction))
				{
					RouteAction routeActionForSubPath = associatedSim.RoutingComponent.GetRouteActionForSubPath(mRoute, 0u, mRoute);
					if (routeActionForSubPath != null)
					{
						associatedSim.RoutingComponent.InsertRouteActionAfter(mRouteAction, routeActionForSubPath);
					}
				}
				else if (mRouteAction.RoutingObject != null && mRouteAction.RoutingObject.RoutingComponent != null && mRouteAction.RoutingObject.RoutingComponent.IsRouting && mRouteAction.RoutingObject.RoutingComponent.ContainsRouteAction(mRouteAction))
				{
					RouteAction routeActionForSubPath2 = mRouteAction.RoutingObject.RoutingComponent.GetRouteActionForSubPath(mRoute, 0u, mRoute);
					if (routeActionForSubPath2 != null)
					{
						mRouteAction.RoutingObject.RoutingComponent.InsertRouteActionAfter(mRouteAction, routeActionForSubPath2);
					}
				}
				mRouteAction.Kill(FollowRouteAction.KillType.Kill, StopMode.NoAnimation);
			}
		}

		private RoutePlanResult ReplanToOpenPart(Vector3 fromPt)
		{
			RoutePlanResult result = default(RoutePlanResult);
			// PlanNotRequested is returned when there is no destination GameObject with a
			// PartComponent.
			result.mType = RoutePlanResultType.PlanNotRequested;
			if (mRoute != null)
			{
				GameObject gameObject = mRoute.DestObj as GameObject;
				if (gameObject != null)
				{
					PartComponent partComponent = gameObject.PartComponent;
					if (partComponent != null)
					{
						result = mRoute.PlanToSlotFromPoint(fromPt, gameObject, partComponent.GetRoutingSlotsNotBeingUsed());
					}
				}
			}
			return result;
		}

		protected void FootprintReplanCallback(IGameObject obj, uint footprinNameHash, bool enabled)
		{
			// If the adaptor is no longer bound to a route or action, the handler removes itself
			// from the object that raised it.
			if (mRoute == null || mRouteAction == null || mRouteAction.RoutingObject == null)
			{
				GameObject gameObject = obj as GameObject;
				if (gameObject != null)
				{
					gameObject.OnFootprintChangedCallback -= FootprintReplanCallback;
				}
			}
			else if (mRoute != null)
			{
				mRouteAction.ForceReplan(false);
			}
		}

		protected void PartReplanCallback(IGameObject obj, PartData part)
		{
			if (mRoute == null || mRouteAction == null || mRouteAction.RoutingObject == null)
			{
				obj.PartComponent.OnPartAvailabilityChangedCallback -= PartReplanCallback;
			}
			else if (mRoute != null && part != null)
			{
				bool flag = false;
				Slot[] routingSlot = part.RoutingSlot;
				foreach (Slot slot in routingSlot)
				{
					// Forces a replan only when the changed part contains the slot the current
					// plan is heading for, matched by name hash.
					if ((uint)slot == mRoute.PlanResult.mDestSlotNameHash)
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					mRouteAction.ForceReplan(false);
				}
			}
		}

		private string GetPathToOriginAssertString(GameObject routingObject, Route r)
		{
			// Builds diagnostic text naming the routing object, the sim's current interaction and
			// the destination object.
			string text = string.Empty;
			if (routingObject is Sim)
			{
				Sim sim = routingObject as Sim;
				object obj = text;
				text = string.Concat(obj, "Sim is routing to origin.  Sim is ", routingObject, ".");
				text += "\nCurrent interaction is ";
				if (sim.InteractionQueue.GetCurrentInteraction() != null)
				{
					text = text + sim.InteractionQueue.GetCurrentInteraction().ToString() + ".";
				}
				else
				{
					text += "<No Interaction>.";
				}
			}
			else if (routingObject is Vehicle)
			{
				object obj2 = text;
				text = string.Concat(obj2, "Vehicle is routing to origin.  Vehicle is ", routingObject, ".");
			}
			if (r.DestObj != null)
			{
				object obj3 = text;
				text = string.Concat(obj3, "\nDestination object is ", r.DestObj, ".");
			}
			else
			{
				text += "\nDestination object is <No destination object>.";
			}
			return text;
		}
	}
}
