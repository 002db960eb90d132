/*
 * Defines a parasol as a kind of Umbrella whose only change is overriding IsParasol to report
 * true, inheriting everything else from Umbrella.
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
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects {
    public class Parasol : Umbrella {
        /// <summary>
        /// Constant, so every Parasol reports true whatever its state.
        /// </summary>
        protected override bool IsParasol {
            get {
                return true;
            }
        }
    }
}
