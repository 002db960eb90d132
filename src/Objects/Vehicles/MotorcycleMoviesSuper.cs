/*
 * Motorcycle subclass that gives the base vehicle code its own tuning settings and fixed resource
 * names through overrides: engine sound loops, headlight and taillight effects, state machine,
 * sitting posture and tune-exhaust text keys.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class MotorcycleMoviesSuper : Motorcycle
    {
        /// <summary>
        /// Static, so every instance of this motorcycle shares one tuning object through CarTuning.
        /// </summary>
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        public override Vehicle.CarTunables CarTuning => kCarTuning;

        protected override string GetRouteSoundSpecString()
        {
            // Once the exhaust has been tuned, the modified racing loop replaces the stock loop
            // for route sounds.
            if (HasBeenTuned)
            {
                return "veh_sp9_mcycle_racing_mod_loop";
            }
            return "veh_sp9_mcycle_racing_loop";
        }

        public override string TuneExhaustInteractionLocalizationKey => "Gameplay/Objects/Vehicles/MotorcycleMoviesSuper:TuneExhaustInteractionName";

        public override string TuneExhaustTNSLocalizationKey => "Gameplay/Objects/Vehicles/MotorcycleMoviesSuper:TuneExhaustTNS";

        protected override string GetHeadlightVfxName()
        {
            return "sp9MotorcycleLights";
        }

        protected override string GetTaillightVfxName()
        {
            return "sp9MotorcycleTailLight";
        }

        public override string GetObjectStateMachineName()
        {
            return "entermotorcyclemoviessuper";
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingOnMotorcycleMoviesSuper";
        }
    }
}
