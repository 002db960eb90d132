/*
 * Defines hover-styled and service variants of the game's vehicles as subclasses of
 * CarpoolWithDriver or CarNpc. Each one overrides a few virtual hooks to supply sound names,
 * tuning objects, passenger seat slots, NPC driver types and posture keys. Every hover class
 * chooses its hover-effect tuning each time the property is read, from the CauseEffectService
 * world state. It falls back to a default when the service is absent or the state is neither
 * Dystopia nor Rainbow. The hover carpool classes reuse the static car tuning and passenger slots
 * of the matching ground car classes. All fields are static and shared by every instance of their
 * class.
 */
using System;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.TuningValues;
using Vehicle = Sims3.Gameplay.Objects.Vehicles.Vehicle;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Limo carpool vehicle with an NPC limo driver. It takes two parking spots, has its own
	/// headlight effect and posture, and defines separate door slots.
	/// </summary>
	public class HoverCarLimo : CarpoolWithDriver
	{
		/// <summary>
		/// Public and static, so whatever value is assigned here is seen by every HoverCarLimo
		/// through CarAudioSuffix.
		/// </summary>
		public static string kCarAudioSuffix = "fut_car_exp";
		
		/// <summary>
		/// Car tuning for this class alone; the initializer only supplies a default instance.
		/// </summary>
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new CarTunables();

		/// <summary>
		/// Default hover tuning, used whenever the world state is not Dystopia or Rainbow, or no
		/// CauseEffectService exists.
		/// </summary>
		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		/// <summary>
		/// Three seats. The same array instance is returned to every caller, so a change to its
		/// contents affects every limo.
		/// </summary>
		private static Slot[] mPassengerSlots = new Slot[]
		{
			Slot.SittingDownPointHC1,
			Slot.SittingDownPointHC2,
			Slot.SittingDownPointHC3,
		};

		protected override string CarAudioSuffix
		{
			get
			{
				return kCarAudioSuffix;
			}
		}

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		/// <summary>
		/// Reads the world state on every access rather than caching it, so a change of world state
		/// takes effect the next time the tuning is read.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
        {
			get
            {
                CauseEffectService service = CauseEffectService.GetInstance();
                // When there is no service instance, the chain of state checks is skipped and the
                // default tuning is used.
                if (service != null)
                {
                    // Example: Dystopia returns kDystopiaHoverTuning, Rainbow returns
                    // kRainbowHoverTuning, and any other state falls through to kHoverTuning.
                    CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
                    if (worldName == CauseEffectWorldState.Dystopia)
                    {
                        return kDystopiaHoverTuning;
                    }
                    if (worldName == CauseEffectWorldState.Rainbow)
                    {
                        return kRainbowHoverTuning;
                    }
                }
                return kHoverTuning;
            }
		}

		public override String HonkSound
		{
		    get { return "veh_horn_fut_car_exp"; }
		}

		/// <summary>
		/// The limo reserves two parking spots instead of one.
		/// </summary>
		public override uint NumParkingSpotsOccupied
		{
			get
			{
				return 2;
			}
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
        }

        /// <summary>
        /// Two drive-point attachment slots. Unlike the passenger slots, a new array is allocated
        /// on each call.
        /// </summary>
        protected override Slot[] GetCarDoorSlots()
        {
            return new Slot[] { Slot.AttachmentSTDrivePoint0, Slot.AttachmentSTDrivePoint1 };
        }

		/// <summary>
		/// Asks the shared NPC driver manager for a driver of the Limo kind; the result is whatever
		/// that manager returns.
		/// </summary>
		public override Sim CreateDriver()
		{
			return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Limo);
		}

		/// <summary>
		/// The posture key is a resource path string looked up elsewhere, so a typo here would not
		/// be caught at compile time.
		/// </summary>
		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingInLimo";
		}

		protected override string HeadlightEffectName
		{
			get
			{
				return "limoHeadLight";
			}
		}

		/// <summary>
		/// Always returns true, regardless of state.
		/// </summary>
		public override bool PackForMovingOverride()
		{
			return true;
		}
	}

	/// <summary>
	/// Ground school bus with an NPC bus driver. It seats three, occupies two parking spots and
	/// uses the bus posture and audio.
	/// </summary>
	public class CarBusSchool : CarpoolWithDriver
	{
		/// <summary>
		/// Private static, so HoverCarBusSchool cannot see this field and declares its own tuning
		/// instead.
		/// </summary>
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
		
		/// <summary>
		/// The three passenger seats shared by every school bus instance.
		/// </summary>
		private static Slot[] mPassengerSlots = new Slot[]
		{
			Slot.SittingDownPointHC1,
			Slot.SittingDownPointHC2,
			Slot.SittingDownPointHC3,
		};

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		public override String HonkSound
		{
		    get { return "veh_horn_bus"; }
		}

		/// <summary>
		/// Reserves two parking spots, matching the limo.
		/// </summary>
		public override uint NumParkingSpotsOccupied
		{
			get
			{
				return 2;
			}
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		/// <summary>
		/// Requests a Bus-type NPC driver from the shared driver manager.
		/// </summary>
		public override Sim CreateDriver()
		{
			return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Bus);
		}

		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingInBus";
		}

		/// <summary>
		/// The audio suffix is hard-coded, unlike HoverCarLimo, which reads a public static field.
		/// </summary>
		protected override string CarAudioSuffix
		{
			get
			{
				return "bus";
			}
		}
	}

	/// <summary>
	/// Hover version of the school bus. It inherits from CarBusSchool but overrides every member
	/// that reads a static field, so that its own tuning and seat array are used.
	/// </summary>
	public class HoverCarBusSchool : CarBusSchool
	{
		/// <summary>
		/// Independent of CarBusSchool.kCarTuning; tuning the ground bus does not change the hover
		/// bus.
		/// </summary>
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		/// <summary>
		/// A separate array with the same three seats, so that edits to the ground bus seats do not
		/// leak into this class.
		/// </summary>
		private static Slot[] mPassengerSlots = new Slot[]
		{
			Slot.SittingDownPointHC1,
			Slot.SittingDownPointHC2,
			Slot.SittingDownPointHC3,
		};
		
		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_truck";
			}
		}

		public override String HonkSound
		{
		    get { return "veh_horn_fut_truck"; }
		}

		/// <summary>
		/// Same world-state selection as the other hover vehicles, but it reads this class's own
		/// three hover tunings.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}

		/// <summary>
		/// Restated here with the same value as the base, two spots.
		/// </summary>
		public override uint NumParkingSpotsOccupied
		{
			get
			{
				return 2;
			}
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		/// <summary>
		/// Still a Bus-type driver; only the look, sound and tuning differ from the ground bus.
		/// </summary>
		public override Sim CreateDriver()
		{
			return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Bus);
		}

		/// <summary>
		/// Same seating posture key as the ground bus.
		/// </summary>
		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingInBus";
		}
	}

	/// <summary>
	/// Hover carpool whose handling and seating come from CarExpensive1, while its sound and hover
	/// effect are its own.
	/// </summary>
	public class HoverCarpoolExpensive1 : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
	        // Returns the ground car's static tuning object itself, so tuning CarExpensive1 also
	        // tunes this hover car.
	        get { return CarExpensive1.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_car_exp";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_car_exp";
            }
        }

		/// <summary>
		/// The world-state switch here only picks among this class's hover tunings; the car tuning
		/// above stays the same in every world state.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Shares CarExpensive1's seat array, so the seat count and layout follow that class.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarExpensive1.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Same pattern as HoverCarpoolExpensive1, with handling and seats taken from CarExpensive2.
    /// </summary>
    public class HoverCarpoolExpensive2 : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarExpensive2's tuning instance, not a copy of it.
            get { return CarExpensive2.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_car_exp";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_car_exp";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns CarExpensive2's shared passenger slot array.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarExpensive2.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover hatchback carpool that borrows CarHatchback's tuning and seats and uses the sedan horn
    /// and audio.
    /// </summary>
    public class HoverCarpoolHatchback : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Any change made to CarHatchback.kCarTuning is visible here.
            get { return CarHatchback.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_sedan";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_sedan";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Seats follow CarHatchback.mPassengerSlots.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarHatchback.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover carpool built on CarNormal1's tuning and seats, with sedan sound names.
    /// </summary>
    public class HoverCarpoolNormal1 : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarNormal1's tuning instance.
            get { return CarNormal1.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_sedan";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_sedan";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns the seat array of CarNormal1.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarNormal1.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover two-door pickup carpool that uses CarPickup2door's tuning and seats with truck sounds.
    /// HoverCarpoolFirefighterPickUp builds on it.
    /// </summary>
    public class HoverCarpoolPickup2door : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Through inheritance, the firefighter pickup also reads this same tuning.
            get { return CarPickup2door.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_truck";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_truck";
            }
        }

		/// <summary>
		/// Its three hover tunings are private, yet the firefighter subclass still uses them
		/// because this getter is not overridden there.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns the ground pickup's seat array.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarPickup2door.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover sedan carpool that takes its tuning and seats from CarSedan.
    /// </summary>
    public class HoverCarpoolSedan : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarSedan's tuning instance.
            get { return CarSedan.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_sedan";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_sedan";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns CarSedan's passenger slots.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarSedan.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover sports carpool that takes handling and seats from CarSports and uses the expensive-car
    /// sound names.
    /// </summary>
    public class HoverCarpoolSports : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarSports' tuning instance.
            get { return CarSports.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_car_exp";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_car_exp";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Seats come from CarSports.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarSports.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover version of the used car CarUsed1, with the cheap-car horn and audio.
    /// </summary>
    public class HoverCarpoolUsed1 : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarUsed1's tuning instance.
            get { return CarUsed1.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_car_chp";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_car_chp";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns CarUsed1's seat array.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarUsed1.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover version of CarUsed2, with the same cheap-car sound names as HoverCarpoolUsed1.
    /// </summary>
    public class HoverCarpoolUsed2 : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarUsed2's tuning instance.
            get { return CarUsed2.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_car_chp";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_car_chp";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns CarUsed2's seat array.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarUsed2.mPassengerSlots;
        }
        #endregion Methods
    }

    /// <summary>
    /// Hover four-door van carpool that takes tuning and seats from CarVan4door and uses truck
    /// sounds.
    /// </summary>
    public class HoverCarpoolVan4door : CarpoolWithDriver
    {
        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        #region Overrides

        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarVan4door's tuning instance.
            get { return CarVan4door.kCarTuning; }
        }

        public override String HonkSound
        {
            get
            {
                return "veh_horn_fut_truck";
            }
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return "fut_truck";
            }
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
        #endregion Overrides

        #region Methods

        /// <summary>
        /// Returns CarVan4door's seat array.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return CarVan4door.mPassengerSlots;
        }
        #endregion Methods
    }

	/// <summary>
	/// Firefighter variant of the hover pickup. Tuning, seats and hover effects are inherited from
	/// HoverCarpoolPickup2door; only the driver type changes.
	/// </summary>
	public class HoverCarpoolFirefighterPickUp : HoverCarpoolPickup2door
	{
		/// <summary>
		/// Returns the same horn name as the parent class.
		/// </summary>
		public override String HonkSound
		{
			get
			{
				return "veh_horn_fut_truck";
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_truck";
			}
		}

	    /// <summary>
	    /// This is the one real difference from the parent: the driver manager is asked for a
	    /// Firefighter NPC driver.
	    /// </summary>
	    public override Sim CreateDriver()
	    {
	      return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Firefighter);
        }
	}

	/// <summary>
	/// Abstract base for service vehicles driven by NPCs. Subclasses must still supply the car
	/// tuning and audio suffix the base vehicle needs.
	/// </summary>
	public abstract class CarService : CarNpc
	{
		/// <summary>
		/// Default of three seats. HoverCarServiceMaidVan replaces it with a single seat.
		/// </summary>
		private static Slot[] mPassengerSlots = new Slot[]
		{
			Slot.SittingDownPointHC1,
			Slot.SittingDownPointHC2,
			Slot.SittingDownPointHC3
		};

		public CarService()
		{
		}
		
		/// <summary>
		/// Returns false in every case, so this class never asks to be released through this hook.
		/// </summary>
		protected override bool ShouldRelease()
		{
			return false;
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		/// <summary>
		/// Adds 10 to the base priority. Example: a base value of 5 gives 15 for every service car
		/// unless a subclass overrides it again.
		/// </summary>
		protected override uint BaseFadePriority()
		{
			return base.BaseFadePriority() + 10;
		}
	}

	/// <summary>
	/// Hover service sedan with its own car and hover tuning. Seats, release rule and fade priority
	/// are inherited from CarService.
	/// </summary>
	public class HoverCarServiceSedan : CarService
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_sedan";
			}
		}

		/// <summary>
		/// Picks among this class's three hover tunings by world state, with kHoverTuning as the
		/// fallback.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
	}
	
	/// <summary>
	/// Hover service limo. Its code matches the service sedan, including the fut_sedan audio, but
	/// it has its own tunable fields.
	/// </summary>
	public class HoverCarServiceLimo : CarService
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		/// <summary>
		/// Sedan audio is used here, not the fut_car_exp suffix that HoverCarLimo uses.
		/// </summary>
		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_sedan";
			}
		}

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
	}
	
	/// <summary>
	/// Hover handyman pickup service vehicle with truck audio and its own tuning.
	/// </summary>
	public class HoverCarServiceHandymanPickup : CarService
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_truck";
			}
        }

		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
	}
	
	/// <summary>
	/// Hover maid van service vehicle. It is the only service car here that overrides the seat
	/// list.
	/// </summary>
	public class HoverCarServiceMaidVan : CarService
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		/// <summary>
		/// One seat only, so this van offers a single passenger slot instead of CarService's three.
		/// </summary>
		private static Slot[] mPassengerSlots = new Slot[]
		{
			Slot.SittingDownPointHC1,
		};
		
		[Tunable]
		private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_truck";
			}
		}

		/// <summary>
		/// Overrides CarService.GetPassengerSlots so this class's one-seat array is used.
		/// </summary>
		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		/// <summary>
		/// Same Dystopia, Rainbow and default selection as the other hover vehicles, using this
		/// class's fields.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService service = CauseEffectService.GetInstance();
				if (service != null)
				{
					CauseEffectWorldState worldName = service.GetCurrentCauseEffectWorldState();
					if (worldName == CauseEffectWorldState.Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (worldName == CauseEffectWorldState.Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}
	}
}
