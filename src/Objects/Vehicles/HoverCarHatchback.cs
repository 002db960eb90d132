/*
 * Defines an owned hover car with three passenger slots that NPCs may always use in
 * WorldName.SunsetValley. Drive tuning, audio suffix, slots and chirp names are static and shared
 * by all instances. Each read of the hover-effect tuning asks CauseEffectService for the world
 * state. Dystopian and Rainbow select their own tuning, and any other state or a missing service
 * gives kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarHatchback : HoverCarOwnable
    {
        public static string kCarAudioSuffix = "fut_sedan";

        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        /// <summary>
        /// Three passenger slots. GetPassengerSlots hands back this static array itself, so changes
        /// to it reach every instance.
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
                // When GetInstance yields null, both comparisons are skipped and the default
                // tuning is used.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Fetched on every get, so the result tracks the current world state, not the
                    // state at startup.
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

        protected override string GetInChirpSoundName => "veh_keys_car_open_fut_sedan";

        protected override string GetOutChirpSoundName => "veh_keys_car_close_fut_sedan";

        protected override bool ShouldAddNewCarSmell => true;

        /// <summary>
        /// This override only widens permission. WorldName.SunsetValley forces true, while every
        /// other world returns whatever the base class decides.
        /// </summary>
        public override bool IsPermittedForNPCUseInCurrentWorld()
        {
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            if (currentWorld == WorldName.SunsetValley)
            {
                return true;
            }
            return base.IsPermittedForNPCUseInCurrentWorld();
        }
    }
}
