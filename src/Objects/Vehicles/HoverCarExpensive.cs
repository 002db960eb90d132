/*
 * Defines an owned hover car with one passenger slot that also gains a SyphonableComponent at
 * startup. Its static fields, shared by all instances, supply drive tuning, audio suffix, slots
 * and chirp names. On each read, the hover-effect tuning is chosen from the CauseEffectService
 * world state. Dystopian and Rainbow map to their own tunings, and anything else, or a null
 * service, maps to kHoverTuning.
 */
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarExpensive : HoverCarOwnable
    {
        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

        [Tunable]
        private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

        public static string kCarAudioSuffix = "fut_car_exp";
        /// <summary>
        /// A single passenger slot. The array is static and returned directly, so every instance
        /// sees the same entries.
        /// </summary>
        public static Slot[] mPassengerSlots = new Slot[1] { Slot.RideAlongInLeft };

        public override CarTunables CarTuning => kCarTuning;

        protected override HoverEffectTunables HoverEffectTuning
        {
            get
            {
                // With no service instance, control goes straight to the default tuning.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Not cached: a later world-state change alters what the next read returns.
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

        protected override string CarAudioSuffix => kCarAudioSuffix;

        public override Slot[] GetPassengerSlots()
        {
            return mPassengerSlots;
        }

        /// <summary>
        /// The base startup runs first and the component is added afterwards. As a result, none of
        /// the base setup sees the SyphonableComponent, and moving the call above base.OnStartup
        /// would change that.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddComponent<SyphonableComponent>();
        }

        protected override string GetInChirpSoundName => "veh_keys_car_open_fut_car_exp";

        protected override string GetOutChirpSoundName => "veh_keys_car_close_fut_car_exp";

        protected override bool ShouldAddNewCarSmell => true;
    }
}
