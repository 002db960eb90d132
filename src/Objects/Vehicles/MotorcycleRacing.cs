/*
 * Defines the racing motorcycle as a chopper variant with its own tuning set, stock and tuned
 * engine loops, entry animation, posture and headlight effect; the taillight and all other
 * behaviour come from MotorcycleChopper.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class MotorcycleRacing : MotorcycleChopper
    {
        /// <summary>
        /// A separate static set from the chopper's, because each class declares its own.
        /// </summary>
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return kCarTuning;
            }
        }

        protected override string GetRouteSoundSpecString()
        {
            if (HasBeenTuned)
            {
                return "veh_mcycle_racing_mod_loop";
            }
            return "veh_mcycle_racing_loop";
        }

        public override string GetObjectStateMachineName()
        {
            return "entermotorcyclesport";
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingOnMotorcycleRacing";
        }

        protected override string GetHeadlightVfxName()
        {
            return "sp2motorcycleRacingHeadLight";
        }
    }
}
