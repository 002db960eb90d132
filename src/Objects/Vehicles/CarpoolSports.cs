/*
 * Sports-car carpool that answers CarpoolWithDriver's vehicle members with CarSports's static
 * tuning, seating and audio suffix, plus its own horn key, so it matches the owned sports car.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Routing;

using BoundingBox = Sims3.SimIFace.BoundingBox;
using Slot = Sims3.SimIFace.Slot;
using Vector3 = Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class CarpoolSports : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            // Returns CarSports's static tuning, so both vehicles draw on one source of values.
            get { return CarSports.kCarTuning; }
        }

        public override string HonkSound
        {
            get { return "veh_horn_sports"; }
        }

        public override Slot[] GetPassengerSlots()
        {
            // Callers get the shared static array itself.
            return CarSports.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarSports.kCarAudioSuffix;
            }
        }
    }
}
