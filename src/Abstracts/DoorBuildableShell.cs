/*
 * Two shell door bases, one double and one single, that share the same overrides. Players cannot
 * pick them up with the hand tool, they always count as being in a public residential room, and
 * both carry the IAmNotAFrontDoor marker.
 */
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Store;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorBuildableShell

    public abstract class DoorBuildableShell : DoorDouble, IAmNotAFrontDoor
    {
        /// <summary>
        /// Returning false here is what blocks user pickup; the single version below does the same.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            return false;
        }

        public override bool IsInPublicResidentialRoom
        {
            get
            {
                return true;
            }
        }
    }
    #endregion

    #region DoorSingleBuildableShell

    public abstract class DoorSingleBuildableShell : DoorSingle, IAmNotAFrontDoor
    {
        public override bool HandToolAllowUserPickup()
        {
            return false;
        }

        public override bool IsInPublicResidentialRoom
        {
            get
            {
                return true;
            }
        }
    }
    #endregion
}
