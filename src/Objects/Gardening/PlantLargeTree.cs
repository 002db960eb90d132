/*
 * Overrides two HarvestPlant hooks so that a large tree's fall-color material state is named
 * "Fall" and its leafless one "Winter"; all other behavior is inherited from HarvestPlant.
 */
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

namespace Sims3.Gameplay.Objects.Gardening
{
    // PlantLargeTree
    //  contains the seasonal material state names for trees
    public class PlantLargeTree : HarvestPlant
    {
        protected override string GetFallColorMaterialStateName()
        {
            return "Fall";
        }

        protected override string GetLeaflessMaterialStateName()
        {
            return "Winter";
        }
    }
}
