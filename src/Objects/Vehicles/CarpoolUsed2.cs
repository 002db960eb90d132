/*
 * Carpool counterpart of CarUsed2. It differs from CarpoolUsed1 only in which car class supplies
 * its static tuning, passenger slots and audio suffix; the horn key is identical.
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
    public class CarpoolUsed2 : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            // Each call yields the one static value held by CarUsed2.
            get { return CarUsed2.kCarTuning; }
        }

        public override string HonkSound
        {
            get { return "veh_horn_chp"; }
        }
                
        public override Slot[] GetPassengerSlots()
        {
            return CarUsed2.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                // The suffix comes from CarUsed2, so the audio suffix matches the owned car.
                return CarUsed2.kCarAudioSuffix;
            }
        }
    }    
}
