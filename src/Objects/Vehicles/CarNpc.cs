/*
 * Builds the NPC car hierarchy. CarNpc carries tunables for how NPCs choose vehicles and raises
 * fade priority. CarNpcWithNpcDriver has its NPC driver take the car off the lot, then destroys
 * both, and CarpoolWithDriver adds entry and dispose callbacks plus a taxi-kind driver. After a
 * route, a car with an NPC driver unloads only passengers; once none remain, ShouldRelease allows
 * release, and Release queues ReleaseNpcCar, whose Run calls DriveOffscreenAndRelease. The four
 * carpool classes reuse tuning, seat slots and audio suffix from matching car classes and differ
 * only in horn sound.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class CarNpc : Car
    {
        /// <summary>
        /// Per the tuning text, 0.05 is a 5 percent taxi chance, and the limo value below gives 1
        /// percent.
        /// </summary>
        [Tunable, TunableComment("The percent chance a npc Sim will call a taxi instead of using a generated ownable car based on career level.")]
        private static float kTaxiChance = 0.05f;

        [Tunable, TunableComment("The percent chance a npc Sim will call a limo instead of using a generated ownable car based on career level.")]
        private static float kLimoChance = 0.01f;
        
        /// <summary>
        /// With the defaults, career levels below 4 use a cheap car, 4 through 6 a normal car, and
        /// 7 and up an expensive one.
        /// </summary>
        [Tunable, TunableComment("The career level at which npc Sims will start using a normal car instead of a cheap car.")]
        private static int kStartingCareerLevelNpcUsesNormalCar = 4;
        
        [Tunable, TunableComment("The career level at which npc Sims will start using an expensive car instead of a normal car.")]
        private static int kStartingCareerLevelNpcUsesExpensiveCar = 7;

        /// <summary>
        /// The weights are relative: {4, 2, 1, 1} sums to 8, so the first entry gets 4 in 8, the
        /// second 2 in 8, and each of the last two 1 in 8.
        /// </summary>
        [Tunable, TunableComment("Comma-separated list of weighted relative chances of NPCs using various vehicles.  "
            + "Format: (WeightedRandomScooter, WeightedRandomBicycle, WeightedRandomCarUsed1, WeightedRandomHatchback)."
            + "  These are floats (so feel free to use decimals or integers or both).")]
        public static float[] FranceNpcVehicleChanceWeights = new float[] { 4, 2, 1, 1 };

        public static float TaxiChance
        {
            get
            {
                return kTaxiChance;
            }
        }
        public static float LimoChance
        {
            get
            {
                return kLimoChance;
            }
        }
        public static int StartingCareerLevelNpcUsesNormalCar
        {
            get
            {
                return kStartingCareerLevelNpcUsesNormalCar;
            }
        }
        public static int StartingCareerLevelNpcUsesExpensiveCar
        {
            get
            {
                return kStartingCareerLevelNpcUsesExpensiveCar;
            }
        }

        /// <summary>
        /// Adds 10 plus the parking-spot count on top of Car's own 10, so an NPC car using one spot
        /// sits 21 above the vehicle base before any player-sim bonus.
        /// </summary>
        protected override uint BaseFadePriority()
        {
            return base.BaseFadePriority() + 10 + NumParkingSpotsOccupied;
        }
    }

    public abstract class CarNpcWithNpcDriver : CarNpc
    {
        public abstract Sim CreateDriver();

        /// <summary>
        /// Release is allowed only with no passengers, a live manager, and either no driver or an
        /// NPC driver; any other driver keeps the car.
        /// </summary>
        protected override bool ShouldRelease()
        {
            if (mPassengers.Count == 0)
            {
                if (CarNpcManager.Singleton != null && (Driver == null || CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(Driver)))
                {
                    return true;
                }
            }
            return false;
        }
        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            base.OnRouteFinished(r, routeSuccess, atDestination);
            // With an NPC driver only the passengers get out, leaving the driver in to drive away;
            // with any other driver everyone gets out, including the driver.
            bool isFakeCar = CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(Driver);
            if (!isFakeCar)
            {
                GetOut(Occupants);
            }
            else
            {
                GetOut(Passengers);
            }
        }

        /// <summary>
        /// The car should drive off the lot, dispose and destroy itself, and also destroy the Npc driver.
        /// </summary>
        protected override void Release(bool fadeOut)
        {
            // With a driver, release is deferred to an interaction placed next in the driver's
            // queue at critical NPC priority; without one, the car is released and destroyed at
            // once.
            if (Driver != null)
            {
                var interaction = ReleaseNpcCar.Singleton.CreateInstance(this, Driver,
                    new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false);
                Driver.InteractionQueue.AddNext(interaction);
            }
            else
            {
                base.Release(fadeOut);
                Destroy();
            }
        }

        private sealed class ReleaseNpcCar : Interaction<Sim, CarNpcWithNpcDriver>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.DriveOffscreenAndRelease();
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, CarNpcWithNpcDriver, ReleaseNpcCar>
            {
                /// <summary>
                /// The interaction has no preconditions.
                /// </summary>
                protected override bool Test(Sim a, CarNpcWithNpcDriver target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts from the lot the car is currently on.
        /// </summary>
        public void DriveOffscreenAndRelease()
        {
            DriveOffscreenAndRelease(LotCurrent);
        }

        public void DriveOffscreenAndRelease(Lot startLot)
        {
            // The driver is captured before release and destruction, so the final task check still
            // refers to the sim that was driving.
            Sim driver = Driver;

            // drive off the lot
            CarNpcManager.Singleton.DriveAwayInNpcCar(this, Driver, startLot);

            // Calling base.Release directly keeps this class's Release override from running again
            // and queuing another ReleaseNpcCar.
            base.Release(false);

            // Only an NPC driver is destroyed along with the car.
            if (Driver != null && CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(Driver))
            {
                CarNpcManager.Singleton.NpcDriversManager.ReleaseNpcDriver(Driver);
                Driver.Destroy();
            }

            Destroy();

            // When the driver captured above owns the running task, the task yields with Sleep(0).
            if (driver != null && driver.ObjectId == Simulator.CurrentTask)
            {
                Simulator.Sleep(0);
            }
        }
    }

    public abstract class CarpoolWithDriver : CarNpcWithNpcDriver, IDeletedIfOutOfWorldOnLoad
    {
        /// <summary>
        /// Only one entry callback is kept; setting it again replaces the previous one.
        /// </summary>
        public delegate void OnCarEnteredDelegate(Sim s, CarpoolWithDriver car, Sim driver);
        public void SetOnCarEnteredDelegate(OnCarEnteredDelegate del)
        {
            mOnEnteredDelegate = del;
        }

        public abstract string HonkSound { get; }

        OnCarEnteredDelegate mOnEnteredDelegate;

        /// <summary>
        /// The flag is set when the creation parameters are CarpoolCarInitParams and cleared for
        /// any other parameters.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            Simulator.ObjectInitParameters param = Simulator.GetObjectInitParameters(ObjectId);
            CarpoolCarInitParams carpoolCarParams = param as CarpoolCarInitParams;
            if (carpoolCarParams != null)
            {
                mbCreatedFromCarpoolManager = true;
            }
            else
            {
                mbCreatedFromCarpoolManager = false;
            }
        }

        public bool CreatedFromCarpoolManager
        {
            get
            {
                return mbCreatedFromCarpoolManager;
            }
        }

        /// <summary>
        /// The callback runs after the base handling and receives the entering sim, this car and
        /// the car's current driver.
        /// </summary>
        protected override void OnCarEntered(Sim s)
        {
            base.OnCarEntered(s);
            if (mOnEnteredDelegate != null)
            {
                mOnEnteredDelegate(s, this, Driver);
            }
        }

        public delegate void OnDisposedDelegate();
        public void SetOnDisposedDelegate(OnDisposedDelegate del)
        {
            mOnDisposedDelegate = del;
        }

        OnDisposedDelegate mOnDisposedDelegate;

        /// <summary>
        /// The dispose callback, if one was set, runs after base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (mOnDisposedDelegate != null)
            {
                mOnDisposedDelegate();
            }
        }

        /// <summary>
        /// Carpool cars get a taxi-kind NPC driver, created by a retrying call that may yield.
        /// </summary>
        public override Sim CreateDriver()
        {
            return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Taxi);
        }

        private bool mbCreatedFromCarpoolManager;
    }

    /// <summary>
    /// Takes tuning, passenger slots and audio suffix from CarNormal1, so it drives, seats and
    /// sounds like that car; only the horn is its own.
    /// </summary>
    public class CarpoolNormal1 : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return CarNormal1.kCarTuning;
            }
        }

        public override string HonkSound
        {
            get
            {
                return "veh_horn_sedan";
            }
        }

        public override SimIFace.Slot[] GetPassengerSlots()
        {
            return CarNormal1.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarNormal1.kCarAudioSuffix;
            }
        }
    }

    /// <summary>
    /// Follows the same pattern with CarHatchback's data and the hatchback horn.
    /// </summary>
    public class CarpoolHatchback : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return CarHatchback.kCarTuning;
            }
        }

        public override string HonkSound
        {
            get
            {
                return "veh_horn_hatch";
            }
        }

        public override SimIFace.Slot[] GetPassengerSlots()
        {
            return CarHatchback.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarHatchback.kCarAudioSuffix;
            }
        }
    }

    /// <summary>
    /// Follows the same pattern with CarExpensive1's data.
    /// </summary>
    public class CarpoolExpensive1 : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return CarExpensive1.kCarTuning;
            }
        }

        public override string HonkSound
        {
            get
            {
                return "veh_horn_exp";
            }
        }

        public override SimIFace.Slot[] GetPassengerSlots()
        {
            return CarExpensive1.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarExpensive1.kCarAudioSuffix;
            }
        }
    }

    /// <summary>
    /// Follows the same pattern with CarExpensive2's data and shares its horn with
    /// CarpoolExpensive1.
    /// </summary>
    public class CarpoolExpensive2 : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return CarExpensive2.kCarTuning;
            }
        }

        public override string HonkSound
        {
            get
            {
                return "veh_horn_exp";
            }
        }

        public override SimIFace.Slot[] GetPassengerSlots()
        {
            return CarExpensive2.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarExpensive2.kCarAudioSuffix;
            }
        }
    }
}
