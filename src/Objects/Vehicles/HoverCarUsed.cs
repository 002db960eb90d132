/*
 * Defines an owned hover car with one passenger slot that, unlike a car reporting true, answers
 * false for ShouldAddNewCarSmell. Its audio suffix, drive tuning, slots and chirp names are static
 * and shared by every instance. Each read of the hover-effect tuning asks CauseEffectService for
 * the world state. Dystopian and Rainbow map to their own tunings, and anything else maps to
 * kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarUsed : HoverCarOwnable
    {
        public static string kCarAudioSuffix = "fut_car_chp";

        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        /// <summary>
        /// One slot. The same static array goes to every caller.
        /// </summary>
        public static Slot[] mPassengerSlots = new Slot[1] { Slot.RideAlongInLeft };

        protected override string CarAudioSuffix => kCarAudioSuffix;

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // If the service is null, the default tuning is returned.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // The state is fetched on every get, so the tuning follows world-state
                    // changes.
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

        protected override string GetInChirpSoundName => "veh_keys_car_open_fut_car_chp";

        protected override string GetOutChirpSoundName => "veh_keys_car_close_fut_car_chp";

        /// <summary>
        /// This override returns false, whereas the other hover cars here return true.
        /// </summary>
        protected override bool ShouldAddNewCarSmell => false;
    }
}
