/*
 * Carries a RockGemMetal value and a weight into object creation.
 */
using System;
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Abstracts
{
    public class RgmInitParameters : ObjectInitParameters
    {
        public RockGemMetal Guid;
        public float Weight;

        protected RgmInitParameters()
        {
        }

        public RgmInitParameters(RockGemMetal guid)
        {
            Guid = guid;
            // When no weight is given, Weight starts at float.MinValue instead of 0.
            Weight = float.MinValue;
        }
        public RgmInitParameters(RockGemMetal guid, float weight)
        {
            Guid = guid;
            Weight = weight;
        }
    }
}
