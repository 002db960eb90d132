/*
 * A routing component for vehicles. It builds routes with a fixed set of vehicle options and turns
 * the owner's idle audio off while a route is being followed, turning it back on when DoRoute
 * returns. It can also hook the global route-planning events and pass vehicle routes to the static
 * profiling callbacks. CarStartup and CarShutdown add and remove those handlers, each only when
 * the matching callback field is set at the time of the call.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class CarRoutingComponent : RoutingComponent
	{
		public static void CarStartup()
		{
			// A callback assigned after CarStartup runs is never hooked up.
			if (sPrePlanProfileCallback != null)
			{
				Sims3.SimIFace.Route.AboutToPlanCallback += new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
			}

			if (sPostPlanProfileCallback != null)
			{
				Sims3.SimIFace.Route.PostPlanCallback += new Route.PostPlanDelegate(PostPlanRouteCallback);
			}
		}

		public static void CarShutdown()
		{
			if (sPrePlanProfileCallback != null)
			{
				// The newly built delegate names the same static method, so removing it takes out
				// the one CarStartup added.
				Sims3.SimIFace.Route.AboutToPlanCallback -= new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
			}

			if (sPostPlanProfileCallback != null)
			{
				Sims3.SimIFace.Route.PostPlanCallback -= new Route.PostPlanDelegate(PostPlanRouteCallback);
			}
		}

		/// <summary>
		/// Only the GameObject constructor sets mOwnerVehicle. The audio overrides dereference it.
		/// </summary>
		public CarRoutingComponent()
		{
		}
		public CarRoutingComponent(GameObject o)
			: base(o)
		{
			// An owner that is not a Vehicle leaves mOwnerVehicle null.
			mOwnerVehicle = o as Vehicle;
		}

		private Vehicle mOwnerVehicle;

		public Vehicle OwnerVehicle
		{
			get { return mOwnerVehicle; }
		}

		#region Overrides

		public override Route CreateRoute()
		{
			// Interaction ID 0 means the route is not tied to any interaction.
			uint interactionID = 0;
			Route r = Route.Create(Owner.Proxy, interactionID);
			r.SetOption(Route.RouteOption.DisableFGLTransitions, true);
			r.SetOption(Route.RouteOption.RouteFXRequired, true);
			r.SetOption(Route.RouteOption.RampGraphPathDoesPoseTransitions, true);
			r.SetOption(Route.RouteOption.AvoidOccupiedSlots, true);
			r.SetOption(Route.RouteOption.StopMotionBeforePathNodeUpdate, true);
			// Route failure handling is switched off, and the interrupt exit reasons are set to a
			// fixed mask.
			r.DoRouteFail = false;
			r.ExitReasonsInterrupt = -5652481;
			return r;

		}

		protected override void OnAboutToStartFollowingRoute(Route r)
		{
			// Runs before the base start so the idle loop stops as motion begins.
			mOwnerVehicle.IdleAudio(false);
			base.OnAboutToStartFollowingRoute(r);
		}

		public override bool DoRoute(Route r)
		{
			bool result = base.DoRoute(r);

			// Restored whatever DoRoute returns, which pairs with the call in
			// OnAboutToStartFollowingRoute.
			mOwnerVehicle.IdleAudio(true);

			return result;
		}

		#endregion

		#region Route Callbacks

		public static void AboutToPlanRouteCallback(Route r, string routeType, Vector3 point)
		{
			// Only routes whose follower target is a Vehicle are forwarded. The callback gets the
			// driver's current lot, the lot holding the planned point, and the label "drive" in
			// place of routeType.
			if (r.Follower != null)
			{
				Vehicle v = r.Follower.Target as Vehicle;
				if (v != null && sPrePlanProfileCallback != null)
				{
						LotLocation pointLocation = LotLocation.Invalid;
						// The world reports the lot ID at the point, and LotManager turns it into
						// a Lot.
						ulong pointLotID = Sims3.SimIFace.World.GetLotLocation(point, ref pointLocation);
						Lot lot = v.Driver.LotCurrent;
						Lot pointLot = LotManager.GetLot(pointLotID);
						sPrePlanProfileCallback( r, point, v.Driver, "drive", lot, pointLot);
				}
			}
		}

		public static void PostPlanRouteCallback(Route r, string routeType, string result)
		{
			if (r.Follower != null)
			{
				Vehicle v = r.Follower.Target as Vehicle;
				if (v != null && sPostPlanProfileCallback != null)
				{
					// routeType and result are passed through unchanged.
					sPostPlanProfileCallback(r, routeType, result);
				}
			}
		}

		#endregion
	}
}
