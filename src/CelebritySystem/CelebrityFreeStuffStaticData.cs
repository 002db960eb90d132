/*
 * Holds one celebrity free-stuff entry. It implements IWeightable by returning WeightedProbability
 * as Weight, so code that works with IWeightable reads that field as the entry's weight.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    [Persistable(false)]
    internal class CelebrityFreeStuffStaticData : IWeightable
    {
        internal string MedatorName;
        internal ProductVersion ProductVersion;
        internal float WeightedProbability;

        public float Weight
        {
            get
            {
                return WeightedProbability;
            }
        }
    }
}
