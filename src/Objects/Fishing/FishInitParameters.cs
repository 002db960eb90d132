/*
 * Carries the settings used to create a fish: its type, its weight, the sim who caught it and
 * whether it was born in a tank. The shorter constructors fill in a weight of 0, no sim and not
 * tank-born. Every public constructor ends in the four-argument one, which replaces FishType.Box
 * with Goldfish.
 */
using Sims3.Gameplay.CAS;
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Objects.Fishing
{
    public class FishInitParameters : ObjectInitParameters
    {
        public FishType Type;
        public float Weight;
        public SimDescription FishingSim;
        public bool IsBornInTank;

        /// <summary>
        /// The private parameterless constructor leaves all fields at their defaults and skips the
        /// Box replacement.
        /// </summary>
        private FishInitParameters() { }

        public FishInitParameters(FishType type) : this(type, 0, null) {}
        public FishInitParameters(FishType type, float weight) : this(type, weight, null) { }
        public FishInitParameters(FishType type, float weight, SimDescription fishingSim) : this (type, weight, fishingSim, false) { }
        public FishInitParameters(FishType type, float weight, SimDescription fishingSim, bool isBornInTank) 
        {
            // Cannot create a Box type, since it isnt real - replace it with a normal shy fish
            if (type == FishType.Box)
            {
                type = FishType.Goldfish;
            }

            Type = type;
            Weight = weight;
            FishingSim = fishingSim;
            IsBornInTank = isBornInTank;
            
        }
    }
}
