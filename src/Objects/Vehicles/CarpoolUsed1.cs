/*
 * Carpool variant of the CarUsed1 car. Tuning, passenger slots and audio suffix are read from
 * CarUsed1's static members, and only the horn key is set here.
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
    public class CarpoolUsed1 : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            get { return CarUsed1.kCarTuning; }
        }

        public override string HonkSound
        {
            // The same horn key as CarpoolUsed2, so both used-car carpools honk alike.
            get { return "veh_horn_chp"; }
        }
                
        public override Slot[] GetPassengerSlots()
        {
            // The array is CarUsed1's static one, shared rather than copied.
            return CarUsed1.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarUsed1.kCarAudioSuffix;
            }
        }
    }    
}
