/*
 * Gives raccoons a PetManager of their own with no added behavior: the SimDescription constructor
 * passes straight to the base, and the private parameterless constructor is empty.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class RaccoonManager : PetManager
    {

        private RaccoonManager()
        {
        }

        public RaccoonManager(SimDescription desc)
            : base(desc)
        {
        }

    }
}
