/*
 * Defines an owned hover car with three passenger slots. Its static fields, shared by all
 * instances, give the base car its audio suffix, drive tuning, slots and key chirp names. The
 * hover-effect tuning is re-chosen on each read from the world state reported by
 * CauseEffectService. Dystopian and Rainbow each return a dedicated tuning, and everything else
 * returns kHoverTuning.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class HoverCarNormal : HoverCarOwnable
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
        /// Three slots. The same static array is returned to every caller, so editing an entry
        /// affects all instances.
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
                // A missing service falls through to the default tuning.
                CauseEffectService instance = CauseEffectService.GetInstance();
                if (instance != null)
                {
                    // Read on every access; for example, Dystopian returns kDystopiaHoverTuning
                    // before Rainbow is ever tested.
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
                // Used for a null service or any state other than Dystopian and Rainbow.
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
    }
}
