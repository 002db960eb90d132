/*
 * Defines an owned hover car with three passenger slots. Its static fields, shared by every
 * instance, give the base car its audio suffix, drive tuning, slot list and key chirp names. The
 * hover-effect tuning is re-evaluated on each read from the CauseEffectService world state.
 * Dystopian and Rainbow return their own tunings, and all other states, or a null service, return
 * kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarVan4door : HoverCarOwnable
    {
        public static string kCarAudioSuffix = "fut_truck";

        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        /// <summary>
        /// Three slots, in the order they are listed here. GetPassengerSlots returns this shared
        /// array rather than a copy.
        /// </summary>
        public static Slot[] mPassengerSlots = new Slot[3]
        {
            Slot.RideAlongInLeft,
            Slot.RideAlongInRight,
            Slot.RideAlongWithDriver
        };

        protected override string CarAudioSuffix => kCarAudioSuffix;

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // Without a service instance, the default tuning is returned.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Queried on every get; for example, Dystopian yields kDystopiaHoverTuning
                    // without testing Rainbow.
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
                // The fallback for a null service or any unmatched state.
                return kHoverTuning;
            }
        }

        public override Slot[] GetPassengerSlots()
        {
            return mPassengerSlots;
        }

        protected override string GetInChirpSoundName => "veh_keys_car_open_fut_truck";

        protected override string GetOutChirpSoundName => "veh_keys_car_close_fut_truck";

        protected override bool ShouldAddNewCarSmell => true;
    }
}
