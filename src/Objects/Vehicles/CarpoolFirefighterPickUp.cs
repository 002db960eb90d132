/*
 * Pickup carpool that changes only which driver it spawns: a Firefighter NPC from the shared car
 * NPC manager, with all else inherited from CarpoolPickup2door.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// An automatic carpool vehicle that supplies Firefighters.
    /// </summary>
    public class CarpoolFirefighterPickUp : CarpoolPickup2door
    {
        public override Sim CreateDriver()
        {
            // Delegates to the singleton's driver manager, passing the Firefighter driver kind.
            return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Firefighter);
        }
    }
}
