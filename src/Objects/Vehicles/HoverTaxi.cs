/*
 * Defines an NPC-driven hover taxi built on CarNpcWithNpcDriver rather than on the owned hover-car
 * base. It supplies private static drive tuning and three passenger slots, and it gets its driver
 * through CarNpcManager.Singleton.NpcDriversManager. Like the owned hover cars, it picks its
 * hover-effect tuning on every read from the CauseEffectService world state, with kHoverTuning as
 * the fallback.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverTaxi : CarNpcWithNpcDriver
    {
        [Tunable]
        private static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        /// <summary>
        /// RideAlongWithDriver comes first here, so the order differs from the owned hover cars.
        /// The static array is returned directly to callers.
        /// </summary>
        private static Slot[] mPassengerSlots = new Slot[3]
        {
            Slot.RideAlongWithDriver,
            Slot.RideAlongInRight,
            Slot.RideAlongInLeft
        };

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // A null service skips both checks and gives the default tuning.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Read fresh on each get, so the taxi follows world-state changes.
                    CauseEffectWorldState currentCauseEffectWorldState = instance.GetCurrentCauseEffectWorldState();
                    if (currentCauseEffectWorldState == CauseEffectWorldState.Dystopian)
                    {
                        return kDystopiaHoverTuning;
                    }
                    if (currentCauseEffectWorldState == CauseEffectWorldState.Rainbow)
                    {
                        return kRainbowHoverTuning;
                    }
                }
                return kHoverTuning;
            }
        }

        public override Slot[] GetPassengerSlots()
        {
            return mPassengerSlots;
        }

        /// <summary>
        /// Here the suffix is a literal with no static field behind it, so it cannot be changed at
        /// run time.
        /// </summary>
        protected override string CarAudioSuffix => "fut_sedan";

        /// <summary>
        /// Asks the shared NPC driver manager for a driver of kind NpcDrivers.Taxi and returns it
        /// unchanged.
        /// </summary>
        public override Sim CreateDriver()
        {
            return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriver(NpcDriversManager.NpcDrivers.Taxi);
        }
    }
}
