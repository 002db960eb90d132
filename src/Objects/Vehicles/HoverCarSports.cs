/*
 * Defines an owned hover car with one passenger slot. Its static fields, shared by all instances,
 * supply the base car with audio suffix, drive tuning, slots and key chirp names. On each read,
 * the hover-effect tuning is chosen from the world state CauseEffectService reports. Dystopian and
 * Rainbow return their own tuning, and any other state, or a missing service, returns
 * kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarSports : HoverCarOwnable
    {
        public static string kCarAudioSuffix = "fut_car_exp";

        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        /// <summary>
        /// One passenger slot. This static array is handed out as is, so writing into it affects
        /// every instance.
        /// </summary>
        public static Slot[] mPassengerSlots = new Slot[1] { Slot.RideAlongInLeft };

        protected override string CarAudioSuffix => kCarAudioSuffix;

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // With no service instance, the default tuning is returned.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // The state is read on every access and never stored, so a world-state change
                    // shows at the next read.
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
        /// Both chirp names end in the same suffix as kCarAudioSuffix.
        /// </summary>
        protected override string GetInChirpSoundName => "veh_keys_car_open_fut_car_exp";

        protected override string GetOutChirpSoundName => "veh_keys_car_close_fut_car_exp";

        protected override bool ShouldAddNewCarSmell => true;
    }
}
