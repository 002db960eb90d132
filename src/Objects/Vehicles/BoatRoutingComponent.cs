/*
 * Routes a boat either through its driver or through its own proxy, and manages a dynamic
 * footprint for the boat. For every boat type but one, a driver with a routing component builds
 * the route; otherwise a route is created for the boat with its species as routing context.
 * IsRouting also reports true while the driver is routing. The footprint is created lazily and is
 * only enabled at startup or refreshed on load when the boat is not routing, has no parent and is
 * not in an inventory. PreUpdateDynamicFootprint can switch it off temporarily, and
 * PostUpdateDynamicFootprint restores the earlier state.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class BoatRoutingComponent : RoutingComponent
	{
		public BoatRoutingComponent()
		{
		}

		public BoatRoutingComponent(GameObject o)
			: base(o)
		{
			// Stays null when the owner does not implement IBoat; the startup, load,
			// route-following and IsRouting paths check for that before using it.
			mOwnerVehicle = o as IBoat;
		}

		public override void OnStartup()
		{
			if (!base.IsRouting && mOwnerVehicle != null && ((IGameObject)mOwnerVehicle).Parent == null && !((IGameObject)mOwnerVehicle).InInventory)
			{
				EnableDynamicFootprint();
			}
		}

		public override void OnLoad()
		{
			if (!base.IsRouting && mOwnerVehicle != null && ((IGameObject)mOwnerVehicle).Parent == null && !((IGameObject)mOwnerVehicle).InInventory)
			{
				// On load the footprint is refreshed rather than switched on; see
				// ForceUpdateDynamicFootprint for what that does to a footprint that is off.
				ForceUpdateDynamicFootprint();
			}
		}

		public IBoat OwnerVehicle
		{
			get
			{
				return mOwnerVehicle;
			}
		}

		public override Route CreateRoute()
		{
			IBoat boat = Owner as IBoat;
			if (boat != null && boat.GetBoatType() != (BoatType)4)
			{
				Sim driver = boat.GetDriver();
				if (driver != null && driver.SimRoutingComponent != null)
				{
					// The driver's routing component builds the route, so the boat follows the
					// driver's routing rather than the options set below.
					return driver.SimRoutingComponent.CreateRoute();
				}
			}
			// Reached when the boat is of the excluded type or has no driver with a routing
			// component; the boat's species value becomes the routing context.
			uint routingContext = (uint)(Owner as IBoat).GetBoatSpecies();
			Route route = Route.Create(Owner.Proxy, routingContext);
			route.SetOption2((Route.RouteOption2)2L, true);
			route.SetOption2((Route.RouteOption2)8L, true);
			route.SetOption2((Route.RouteOption2)16L, true);
			route.SetOption2((Route.RouteOption2)1L, true);
			route.SetOption((Route.RouteOption)2097152L, true);
			route.SetOption((Route.RouteOption)1152921504606846976L, true);
			route.SetOption((Route.RouteOption)35184372088832L, true);
			route.DoRouteFail = false;
			route.ExitReasonsInterrupt = -5652481;
			return route;
		}

		public bool IsDynamicFootprintEnabled()
		{
			return mDynamicFootprint != null && mDynamicFootprint.Enabled;
		}

		public void EnableDynamicFootprint()
		{
			if (mDynamicFootprint == null)
			{
				mDynamicFootprint = new DynamicSimFootprint(Owner);
			}
			mDynamicFootprint.Enabled = true;
		}

		public void DisableDynamicFootprint()
		{
			if (mDynamicFootprint != null)
			{
				mDynamicFootprint.Enabled = false;
			}
		}

		/// <summary>
		/// Toggling Enabled off and on refreshes a footprint that is already enabled; a disabled
		/// one is created if needed but left off.
		/// </summary>
		public void ForceUpdateDynamicFootprint()
		{
			if (mDynamicFootprint == null)
			{
				mDynamicFootprint = new DynamicSimFootprint(Owner);
			}
			if (mDynamicFootprint.Enabled)
			{
				mDynamicFootprint.Enabled = false;
				mDynamicFootprint.Enabled = true;
			}
		}

		/// <summary>
		/// Must be paired with PostUpdateDynamicFootprint. This call saves the current enabled
		/// state and turns the footprint off, and the post call restores that saved state; calling
		/// this twice before the post call would save the already-disabled state.
		/// </summary>
		public void PreUpdateDynamicFootprint()
		{
			mbInUpdate = true;
			if (mDynamicFootprint != null)
			{
				mbLastEnabledState = mDynamicFootprint.Enabled;
				mDynamicFootprint.Enabled = false;
			}
		}

		public void PostUpdateDynamicFootprint()
		{
			mbInUpdate = false;
			if (mDynamicFootprint != null)
			{
				mDynamicFootprint.Enabled = mbLastEnabledState;
			}
		}

		protected override void OnAboutToStartFollowingRoute(Route r)
		{
			// The flag prevents the species adjustment from running again while one is in
			// progress, and the finally block clears it even if the adjustment throws.
			if (!mbModifyingRouteForSpecies && OwnerVehicle != null && OwnerVehicle.GetDriver() != null)
			{
				try
				{
					mbModifyingRouteForSpecies = true;
					Terrain.ModifyRouteForSpecies(r, OwnerVehicle.GetDriver());
				}
				finally
				{
					mbModifyingRouteForSpecies = false;
				}
			}
			base.OnAboutToStartFollowingRoute(r);
		}

		public override bool DoRoute(Route r)
		{
			return base.DoRoute(r);
		}

		/// <summary>
		/// Reports routing while the driver is routing, even if the boat's own routing component is
		/// idle.
		/// </summary>
		public override bool IsRouting
		{
			get
			{
				if (mOwnerVehicle != null)
				{
					Sim driver = mOwnerVehicle.GetDriver();
					if (driver != null)
					{
						RoutingComponent routingComponent = driver.RoutingComponent;
						if (routingComponent != null && routingComponent.IsRouting)
						{
							return true;
						}
					}
				}
				return base.IsRouting;
			}
		}

		private IBoat mOwnerVehicle;

		private DynamicSimFootprint mDynamicFootprint;

		private bool mbLastEnabledState;

		private bool mbInUpdate;

		private bool mbModifyingRouteForSpecies;
	}
}
