/*
 * Carries the FishType of a sea-life object into object creation; the protected constructor leaves
 * it at its default.
 */
using Sims3.Gameplay.Abstracts;
using static Sims3.SimIFace.Simulator;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.Abstracts
{
    public class SeaLifeInitParameters : ObjectInitParameters
    {
        public FishType SeaLifeType;

        protected SeaLifeInitParameters()
        {
        }
        public SeaLifeInitParameters(FishType seaLifeType)
        {
            SeaLifeType = seaLifeType;
        }
    }
}
