using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Vehicles
{
	[Persistable]
	public class CarNpcManager
	{
		/// <summary>
		/// Helpers stay in these lists while their alarm is pending, so they are saved along with
		/// the alarm.
		/// </summary>
		private List<TeleportCarHelper> mTeleportCarHelpers = new List<TeleportCarHelper>();
		private List<StopCarHelper> mStopCarHelpers = new List<StopCarHelper>();
		[TunableComment("Amount of time a car will pause before driving off, to let sims get out of the car.  In minutes.")]
		[Tunable]
		public static float kWaitTimeBeforeDrivingOff = 3f;
		[PersistableStatic]
		public static CarNpcManager Singleton;
		public NpcDriversManager NpcDriversManager;

		[Persistable]
		private class TeleportCarHelper
		{
			/// <summary>
			/// Stores the guid, not the car, so the callback does nothing if the car has been
			/// destroyed by the time the alarm fires.
			/// </summary>
			private ObjectGuid mCarGuid;
			private Matrix44 mTargetMatrix;

			private TeleportCarHelper()
			{
			}

			public TeleportCarHelper(Car car, Matrix44 targetMat)
			{
				if (car != null)
				{
					mCarGuid = car.ObjectId;
				}
				mTargetMatrix = targetMat;
			}

			// we need the car to drive partly off-screen when we're at the service provider, to make it seem that it takes a few minutes for them
			// to drive to the sim's lot
			// this function restores the car to being back on sim.
			public void Callback()
			{
				Car car = GameObject.GetObject<Car>(mCarGuid);
				if (car != null)
				{
					car.Transform = mTargetMatrix;
					car.AddToWorld();
					car.FadeIn(false);

					// we are probably routing right now, so turn off our routing
					// (it will interrupt the drive to off-screen which may have happened in the meantime)
					if (car.RoutingComponent != null)
					{
						car.RoutingComponent.KillRoute(true);
					}
				}
			}
		}

		private CarNpcManager()
		{
		}

		public static void Startup()
		{
			// Reuses a Singleton loaded from a save and only fills in what is missing.
			if (Singleton == null)
			{
				Singleton = new CarNpcManager();
			}

			if (Singleton.NpcDriversManager == null)
			{
				Singleton.NpcDriversManager = new NpcDriversManager();
			}

			Singleton.NpcDriversManager.Startup();

			Car.Startup();
			Boat.Startup();
		}

		public static void Shutdown()
		{
			if (Singleton != null)
			{
				Singleton.NpcDriversManager.Shutdown();
				Singleton = null;
			}

			Car.Shutdown();
		}

		public CarService CreateServiceCar(ServiceType type)
		{
			// Future world always gets a hover model from the EP11 set, whatever else is
			// installed.
			if (GameUtils.IsFutureWorld())
			{
				return CreateHoverServiceCarInternal(type);
			}
			else
			{
				return CreateServiceCarInternal(type);
			}
		}

		protected CarService CreateServiceCarInternal(ServiceType type)
		{
			// The sedan key is the fallback for any service type not listed below.
			string key = "CarServiceSedan";

			ProductVersion productVersion = ProductVersion.BaseGame;
			string scriptOverride = null;

			switch (type)
			{
				case ServiceType.Repairman:
					key = "CarServiceHandymanPickup";
					break;

				case ServiceType.Maid:
					key = "CarServiceMaid";
					break;

				case ServiceType.Police:
					key = "CarPolice";
					break;

				case ServiceType.Firefighter:
					key = "CarServiceFireTruck";
					// The fire engine model replaces the base fire truck only when EP2 is
					// installed. It also needs its own product version and script class.
					if (GameUtils.IsInstalled(ProductVersion.EP2))
					{
						key = "carFireEngine";
						productVersion = ProductVersion.EP2;
						scriptOverride = typeof(CarServiceFireEngine).FullName;
					}
					break;

				case ServiceType.Repoman:
					key = "CarServiceRepomanPickup";
					break;

				case ServiceType.SocialWorkerChildProtection:
				case ServiceType.SocialWorkerAdoption:
				case ServiceType.Magician:
				case ServiceType.PerformanceArtist:
				case ServiceType.Singer:
				case ServiceType.SingAGram:
				case ServiceType.DJ:
					key = "CarServiceSedan";
					break;

				case ServiceType.Psychic:
					key = "CarServiceHatchback";
					break;

				default:
					break;
			}

			CarService carService = GlobalFunctions.CreateObjectOutOfWorld(key, productVersion, scriptOverride, null) as CarService;
			return carService;
		}

		protected CarService CreateHoverServiceCarInternal(ServiceType type)
		{
			string key = "HoverCarServiceSedan";

			ProductVersion productVersion = ProductVersion.EP11;
			string scriptOverride = null;

			switch (type)
			{
				case ServiceType.Repairman:
					key = "HoverCarServiceHandymanPickup";
					break;

				case ServiceType.Maid:
					key = "HoverCarServiceMaid";
					break;

				case ServiceType.Police:
					key = "HoverCarPolice";
					break;

				case ServiceType.Firefighter:
					key = "HoverCarServiceFireTruck";
					break;

				case ServiceType.Repoman:
					key = "HoverCarServiceRepomanPickup";
					break;

				case ServiceType.SocialWorkerChildProtection:
				case ServiceType.SocialWorkerAdoption:
				case ServiceType.Magician:
				case ServiceType.PerformanceArtist:
				case ServiceType.Singer:
				case ServiceType.SingAGram:
				case ServiceType.DJ:
					key = "HoverCarServiceSedan";
					break;

				case ServiceType.Psychic:
					key = "HoverCarServiceHatchback";
					break;

				default:
					break;
			}

			CarService carService = GlobalFunctions.CreateObjectOutOfWorld(key, productVersion, scriptOverride, null) as CarService;
			return carService;
		}

		public enum NpcCars : ulong
		{
			/// <summary>
			/// Values are product resource ids, cast straight to ulong in CreateNpcCarInternal;
			/// renumbering them changes which object is created.
			/// </summary>
			Taxi = 18399044902373593161ul,
			Limo = 13474548924710663504ul,
			CarBusSchool = 13907083090699003025ul,
			CarExpensive1 = 11270398110799086425ul,
			CarExpensive2 = 11270398110799086426ul,
			CarHatchback = 7732483332801406820ul,
			CarLimoBlue = 12872021872623356708ul,
			CarLimoPink = 1641738747899020692ul,
			CarLimoWhite = 1566416633754800015ul,
			CarNormal1 = 11463170070111573121ul,
			CarPickup2door = 1258477402206589901ul,
			CarSedan = 6827277349465769514ul,
			CarSports = 17547622306876788196ul,
			CarUsed1 = 8804028753858264143ul,
			CarUsed2 = 8804028753858264140ul,
			CarVan4door = 15106653450355351748ul,
			CarPolice = 1602093553466928543ul,
			CarServiceFiretruck = 14602820119082111835ul
		};

		public ProductVersion GetProductVersionForNpcCar(NpcCars car)
		{
			if (GameUtils.IsFutureWorld())
			{
				return GetProductVersionForNpcHoverCarInternal(car);
			}
			else
			{
				return GetProductVersionForNpcCarInternal(car);
			}
		}

		protected ProductVersion GetProductVersionForNpcCarInternal(NpcCars car)
		{
			return ProductVersion.BaseGame;
		}

		protected ProductVersion GetProductVersionForNpcHoverCarInternal(NpcCars car)
		{
			return ProductVersion.EP11;
		}

		public CarNpcWithNpcDriver CreateNpcCarWithDriver(NpcCars car)
		{
			// The car can come back null if creation fails or the object is not a
			// CarNpcWithNpcDriver. This caller does not check for that.
			CarNpcWithNpcDriver carNpc = CreateNpcCar(car);

			Sim driver = carNpc.CreateDriver();

			if (driver != null)
			{
				carNpc.PutInDriver(driver);
			}
			return carNpc;
		}

		public CarNpcWithNpcDriver CreateNpcCar(NpcCars car)
		{
			if (GameUtils.IsFutureWorld())
			{
				return CreateNpcHoverCar(car);
			}
			else
			{
				return CreateNpcCarInternal(car);
			}
		}

		protected CarNpcWithNpcDriver CreateNpcCarInternal(NpcCars car)
		{
			ProductVersion productVersion = GetProductVersionForNpcCar(car);
			ResourceKey key = GlobalFunctions.CreateProductKey((ulong)car, productVersion);

			IGameObject result = GlobalFunctions.CreateObjectOutOfWorld(key, null, null);

			CarNpcWithNpcDriver carNpc = result as CarNpcWithNpcDriver;

			return carNpc;
		}

		protected CarNpcWithNpcDriver CreateNpcHoverCar(NpcCars car)
		{
			// An NpcCars value missing from the switch leaves the key empty, so the cast below can
			// give null.
			string key = "";

			ProductVersion productVersion = ProductVersion.EP11;
			string scriptOverride = null;

			switch (car)
			{
				case NpcCars.Taxi:
					key = "HoverCarTaxi";
					break;
				case NpcCars.CarLimoBlue:
				case NpcCars.CarLimoPink:
				case NpcCars.Limo:
				case NpcCars.CarLimoWhite:
					key = "HoverCarLimo";
					break;
				// The school bus has no hover model, so it uses the taxi model.
				case NpcCars.CarBusSchool:
					key = "HoverCarTaxi";
					break;
				case NpcCars.CarExpensive1:
				case NpcCars.CarExpensive2:
					key = "HoverCarExpensive";
					break;
				case NpcCars.CarHatchback:
					key = "HoverCarHatchback";
					break;
				case NpcCars.CarNormal1:
					key = "HoverCarNormal";
					break;
				case NpcCars.CarPickup2door:
					key = "HoverCarPickup2dood";
					break;
				case NpcCars.CarSedan:
					key = "HoverCarHatchback";
					break;
				case NpcCars.CarSports:
					key = "HoverCarSports";
					break;
				case NpcCars.CarUsed1:
				case NpcCars.CarUsed2:
					key = "HoverCarUsed";
					break;
				case NpcCars.CarVan4door:
					key = "HoverCarVan4door";
					break;
				case NpcCars.CarPolice:
					key = "HoverCarPolice";
					break;
				case NpcCars.CarServiceFiretruck:
					key = "HoverCarPickup2dood";
					break;
				default:
					break;
			}

			IGameObject result = GlobalFunctions.CreateObjectOutOfWorld(key, productVersion, scriptOverride, null);

			CarNpcWithNpcDriver carNpc = result as CarNpcWithNpcDriver;

			return carNpc;
		}

		/// <summary>
		/// Figure out what parking space to drive to, and where to start the drive from.
		/// </summary>
		private bool InitCarForLotRoute(Car car, Sim sim, Lot targetLot, float distance, bool bStartOffscreen, out Vector3 startPoint, out Matrix44 targetMat)
		{
			startPoint = Vector3.Zero;
			targetMat = new Matrix44();

			Lot houseLot = null;
			// A houseboat lot has no street parking of its own, so it parks at the nearest lot to
			// the boat.
			if (targetLot.IsHouseboatLot())
			{
				// houseboats use the docks of another lot
				houseLot = LotManager.GetNearestLot(targetLot.GetHouseboat().Position, (List<Lot>)null, true);
			}
			else if (!targetLot.HasValidStreetParking())
			{
				// sometimes stuff just doesn't get hooked up right in the loading process... so if we can't get non-null parkings here, we have to track
				// down a lot that will work
				houseLot = LotManager.GetNearestLot(targetLot.Position, (List<Lot>)null, true);
			}
			else
			{
				houseLot = targetLot;
			}

			if ((houseLot != null) && (houseLot.StreetParking != null))
			{
				if (car != null)
				{
					if (houseLot.StreetParking.GetParkingSpotForCar(car, ref targetMat))
					{
						if (sim != null)
						{
							car.PutInDriver(sim);
						}

						if (bStartOffscreen)
						{
							// Hidden and out of the world before the start point is read, so the
							// player never sees the car at its parked spot.
							car.SetOpacity(0, 0);
							car.RemoveFromWorld();
						}

						startPoint = car.Position;
						// With bStartOffscreen false the start point is the car's current
						// position, and this returns true at once.
						if (bStartOffscreen && !FindOffScreenPlaceOnRoad(car, targetMat.pos.V3, distance, ref startPoint))
						{
							// found a parking spot, but we don't know where to start from
							houseLot.StreetParking.FreeParkingSpotForCar(car);
						}
						else
						{
							// we're all set, found a parking spot and can start from somewhere
							return true;
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Have a car drive to the lot within a given amount of time.
		/// </summary>
		public bool DriveToLotInServiceCarWithinTime(CarNpc carService, Sim serviceSim, Lot targetLot, float travelTimeInMinutes, bool bStartOffscreen)
		{
			if (carService != null)
			{
				float carSpeed = carService.CarSpeed;
				// Distance to start from. For example, 30 minutes at a CarSpeed of 2 gives a start
				// 60 units away.
				float distance = travelTimeInMinutes * carSpeed;

				Vector3 startPoint;
				Matrix44 targetMat;
				if (InitCarForLotRoute(carService, serviceSim, targetLot, distance, bStartOffscreen, out startPoint, out targetMat))
				{
					return DriveFromPointToMatrixWithinTime(carService, startPoint, targetMat, travelTimeInMinutes);
				}
			}

			return false;
		}

		/// <summary>
		/// Drive from start of lot's road to parking place or from current position.
		/// </summary>
		public bool DriveToLotInCar(Car car, Sim sim, Lot targetLot, bool bStartOffscreen)
		{
			Vector3 startPoint;
			Matrix44 targetMat;
			// Distance 0 is passed, so with bStartOffscreen the start is the nearest off-screen
			// road point.
			if (InitCarForLotRoute(car, sim, targetLot, 0, bStartOffscreen, out startPoint, out targetMat))
			{
				return DriveFromPointToMatrix(car, startPoint, targetMat);
			}

			return false;
		}

		/// <summary>
		/// Have a car drive to a specified worldloc position. This is a WorldLocation, not a lot location.
		/// </summary>
		public bool DriveToWorldLotPositionInServiceCar(CarNpc carService, Sim serviceSim, Vector3 targetPosition, float travelTimeInMinutes)
		{
			if (carService != null)
			{
				Matrix44 targetMat = new Matrix44();

				Vector3 lotEntryPosition = Vector3.Invalid;
				Quaternion lotEntryRotation = Quaternion.Identity;
				// Snaps the world position to a road point and heading. The nearest lot is the
				// fallback when nothing is found there.
				bool bFoundCarPosition = World.FindPlaceOnRoad(carService.Proxy, targetPosition, 0U, ref lotEntryPosition, ref lotEntryRotation);

				if (!bFoundCarPosition)
				{
					// if the target position is invalid, find the nearest lot and send the car there
					Lot nearestLot = LotManager.GetNearestLot(targetPosition, (List<Lot>)null, true);
					if (nearestLot != null)
					{
						bFoundCarPosition = World.FindPlaceOnRoad(carService.Proxy, nearestLot.Position, 0U, ref lotEntryPosition, ref lotEntryRotation);
					}
				}

				if (bFoundCarPosition)
				{
					if (serviceSim != null)
					{
						// A car not yet in the world would otherwise show the driver standing
						// visible before the car fades in.
						if (!carService.InWorld)
						{
							serviceSim.SetOpacity(0f, 0f);
						}
						carService.PutInDriver(serviceSim);
					}

					// SEND THE CAR OFF THE SIDE OF THE SCREEN
					// if far away, the loading screen covers things up, so show at start location a bit so you can see it is okay, then go away
					// otherwise it looks like the car just magically appears at the parking space
					Vector3 startPoint = Vector3.Invalid;

					float distance = travelTimeInMinutes * carService.CarSpeed;
					if (FindOffScreenPlaceOnRoad(carService, lotEntryPosition, distance, ref startPoint))
					{
						targetMat = lotEntryRotation.ToMatrix();
						targetMat.pos = lotEntryPosition.P4;

						return DriveFromPointToMatrixWithinTime(carService, startPoint, targetMat, travelTimeInMinutes);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Helper, drive car to a point, as slowly as we can and take minimum of a given amount of time
		/// </summary>
		private bool DriveFromPointToMatrixWithinTime(CarNpc carService, Vector3 startPoint, Matrix44 targetMat, float travelTimeInMinutes)
		{
			DateAndTime startTime = SimClock.CurrentTime();

			// have a teleport alarm so that we can teleport the car after the time is up
			TeleportCarHelper teleportCarHelper = new TeleportCarHelper(carService, targetMat);
			mTeleportCarHelpers.Add(teleportCarHelper);

			// If the drive is still running when the travel time is up, the alarm teleports the
			// car to the target. This caps the trip at travelTimeInMinutes.
			AlarmHandle alarm = AlarmManager.Global.AddAlarm(travelTimeInMinutes, TimeUnit.Minutes, new AlarmTimerCallback(teleportCarHelper.Callback), "Teleport Car " + carService, AlarmType.AlwaysPersisted, carService);

			bool success = DriveFromPointToMatrix(carService, startPoint, targetMat);

			// Removed before the teleport below, so the callback never runs twice for one drive.
			AlarmManager.Global.RemoveAlarm(alarm);
			mTeleportCarHelpers.Remove(teleportCarHelper);

			if (!success)
			{
				// teleport the car instantly if the simple drive failed
				teleportCarHelper.Callback();
			}
			else
			{
				// it may be offscreen, restore it onscreen
				carService.Transform = targetMat;
			}

			// Returns true even when the route failed, because the car has been teleported to the
			// target by then.
			return true;
		}

		public void TeleportCarToLot(Car car, Sim sim, Lot targetLot)
		{
			Vector3 startPoint;
			Matrix44 targetMat;
			if (!InitCarForLotRoute(car, sim, targetLot, 0, false, out startPoint, out targetMat))
			{
				return;
			}

			car.Transform = targetMat;
			car.AddToWorld();

			car.FadeIn(false);

			// we are probably routing right now, so turn off our routing
			// (it will interrupt the drive to off-screen which may have happened in the meantime)
			if (car.RoutingComponent != null)
			{
				car.RoutingComponent.KillRoute(true);
			}
		}

		/// <summary>
		/// Helper, drive car from a point to a target matrix
		/// </summary>
		private bool DriveFromPointToMatrix(Car car, Vector3 startPoint, Matrix44 targetMat)
		{
			Route route = car.CarRoutingComponent.CreateRoute();
			route.PlanToMatrixFromPoint(ref startPoint, ref targetMat);

			if (route.PlanResult.Succeeded())
			{
				Vector3 startPos, startDir;
				route.GetSegmentStartPoint(0, out startPos);
				route.GetSegmentStartDirection(0, out startDir);

				// Placed at the route's own first point and heading, which can differ from
				// startPoint once planning snaps it to the road.
				car.PlaceAt(startPos, startDir, car.Driver);
				return car.DoRoute(route);
			}

			return false;
		}

		[Persistable]
		private class StopCarHelper
		{
			private ObjectGuid mCarGuid;

			private StopCarHelper()
			{
			}

			public StopCarHelper(Car car)
			{
				if (car != null)
				{
					mCarGuid = car.ObjectId;
				}
			}

			public void Callback()
			{
				Car car = GameObject.GetObject<Car>(mCarGuid);
				if (car != null)
				{
					// Cancels the driver only once the car is off screen. A car still in view
					// keeps driving, and this check runs again every minute.
					if (!World.IsObjectOnScreen(car))
					{
						if (car.Driver != null)
						{
							car.Driver.AddExitReason(ExitReason.CanceledByScript);
						}
					}
				}
			}
		}

		// Drive car off lot and destroy it once it's offscreen
		public bool DriveAwayInNpcCar(CarNpc carNpc, Sim serviceSim, Lot lot)
		{
			bool success = false;
			if (carNpc != null)
			{
				try
				{
					// Blocks the calling script for the wait time. It sleeps in 5-tick steps and
					// checks game minutes each time.
					if (kWaitTimeBeforeDrivingOff > 0)
					{
						// wait for sim to stand up in the car for a bit
						DateAndTime startTime = SimClock.CurrentTime();
						while (SimClock.ElapsedTime(TimeUnit.Minutes, startTime) < kWaitTimeBeforeDrivingOff)
						{
							Simulator.Sleep(5);
						}
					}

					// Success is true from here on. It is false only when the sim fails to get in
					// or is canceled.
					success = true;

					Vector3 targetPosition = Vector3.Invalid;
					bool foundOffscreenSpot = false;
					if (serviceSim != null)
					{
						if (!carNpc.RouteToAndGetIn(serviceSim, true) || serviceSim.HasExitReason(ExitReason.Canceled))
						{
							return false;
						}

						// Drives toward the sim's virtual home when it has one. Otherwise it picks
						// any off-screen road point within 100 units.
						if (serviceSim.SimDescription.VirtualLotHome != null)
						{
							Quaternion tempRotation = Quaternion.Identity;
							foundOffscreenSpot = World.FindPlaceOnRoad(carNpc.Proxy, serviceSim.SimDescription.VirtualLotHome.EntryPoint(), 0, ref targetPosition, ref tempRotation);
						}
					}

					if (!foundOffscreenSpot)
					{
						foundOffscreenSpot = FindOffScreenPlaceOnRoad(carNpc, carNpc.Position, 100, ref targetPosition);
					}

					if (foundOffscreenSpot)
					{
						// if our sim didn't get out, then drive wherever related to where you are currently (but make this the destination):
						Route route = carNpc.CarRoutingComponent.CreateRoute();
						route.PlanToPoint(targetPosition);

						StopCarHelper stopCarHelper = new StopCarHelper(carNpc);
						mStopCarHelpers.Add(stopCarHelper);
						// Fires at once, then every game minute, so the drive is cut short as soon
						// as the car leaves the screen.
						AlarmHandle alarm = AlarmManager.Global.AddAlarmRepeating(0, TimeUnit.Minutes, new AlarmTimerCallback(stopCarHelper.Callback), 1, TimeUnit.Minutes, "Stop Car " + carNpc, AlarmType.AlwaysPersisted, carNpc);

						// Drive it!
						carNpc.DoRoute(route);

						AlarmManager.Global.RemoveAlarm(alarm);
						mStopCarHelpers.Remove(stopCarHelper);
					}
				}
				finally
				{
					// Always frees the parking spot, including on an early return or an exception.
					if (lot != null && lot.StreetParking != null)
					{
						lot.StreetParking.FreeParkingSpotForCar(carNpc);
					}
				}
			}
			return success;
		}

		private bool FindOffScreenPlaceOnRoad(Car car, Vector3 targetPosition, float distance, ref Vector3 outPosition)
		{
			Vector3[] outPositions;
			Quaternion[] outRotations;
			if (World.FindPlaceOnRoadOffScreen(car.Proxy, targetPosition, FindPlaceOnRoadOption.Default, distance, out outPositions, out outRotations))
			{
				// Only the first candidate is used. The other positions and all rotations are
				// dropped.
				outPosition = outPositions[0];
				return true;
			}
			return false;
		}

	}
}
