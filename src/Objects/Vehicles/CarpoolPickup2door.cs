/*
 * Two-door pickup carpool that reads its tuning, passenger slots and audio suffix from
 * CarPickup2door's static members, so the two stay in step. Only the horn sound key is its own
 * literal.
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
    public class CarpoolPickup2door : CarpoolWithDriver
    {
        public override Vehicle.CarTunables CarTuning
        {
            // Every instance returns the same static tuning value held by CarPickup2door.
            get { return CarPickup2door.kCarTuning; }
        }

        public override string HonkSound
        {
            get { return "veh_horn_pickup"; }
        }
                
        public override Slot[] GetPassengerSlots()
        {
            // Hands back the static array itself, not a copy, so changes a caller makes are seen
            // through CarPickup2door too.
            return CarPickup2door.mPassengerSlots;
        }

        protected override string CarAudioSuffix
        {
            get
            {
                return CarPickup2door.kCarAudioSuffix;
            }
        }
    }    
}
