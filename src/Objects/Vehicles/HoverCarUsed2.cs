/*
 * Defines an owned hover car with one passenger slot that answers false for ShouldAddNewCarSmell.
 * Static fields shared by all instances supply its audio suffix, drive tuning, slots and chirp
 * names. The hover-effect tuning is chosen on every read from the world state CauseEffectService
 * reports. Dystopian and Rainbow get dedicated tunings, and any other state, or a missing service,
 * gets kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarUsed2 : HoverCarOwnable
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
        /// A single slot in a static array that is returned directly, so every instance shares it.
        /// </summary>
        public static Slot[] mPassengerSlots = new Slot[1] { Slot.RideAlongInLeft };

        protected override string CarAudioSuffix => kCarAudioSuffix;

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // A null instance skips both checks and yields the default tuning.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Re-read on each access and never cached.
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
        /// This override returns false, whereas most hover cars here return true.
        /// </summary>
        protected override bool ShouldAddNewCarSmell => false;
    }
}
