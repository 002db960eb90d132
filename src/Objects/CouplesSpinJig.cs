/*
 * Subclasses Jig and exposes two fixed slot identifiers as static properties, one for the master
 * position and one for the slave position, so callers can place the two participants without
 * repeating raw slot values.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects {
    public class CouplesSpinJig : Jig {
        public static Slot MasterSlot {
            get {
                return (Slot)824351308u;
            }
        }

        /// <summary>
        /// Returns a fixed value distinct from MasterSlot.
        /// </summary>
        public static Slot SlaveSlot {
            get {
                return (Slot)824351309u;
            }
        }
    }
}
