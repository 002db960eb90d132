using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Gardening
{
    // HarvestPlantFrostable extends HarvestPlant so that it behaves like one,
    //  and supplies the material state name used when the plant is frosted
    public class HarvestPlantFrostable : HarvestPlant
    {

        /// <summary>
        /// This name must match a material state on the plant model for frost to display.
        /// </summary>
        protected override string GetFrostedMaterialStateName()
        {
            return "Frosted";
        }
    }
}
