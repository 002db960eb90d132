/*
 * Pairs an idle chance type with an integer probability and exposes that probability as the float
 * Weight that IWeightable requires.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.ActorSystems
{
    public class IdleChance : IWeightable
    {
        public IdleChanceType IdleType;
        public int Probability;

        public IdleChance( )
        {
        }

        public IdleChance( IdleChanceType type, int probability )
        {
            IdleType = type;
            Probability = probability;
        }
      
        #region IWeightable Members

        public float Weight
        {
            // The int converts implicitly, so a Probability of 5 gives a Weight of 5.0.
            get { return Probability; }
        }

        #endregion
    }
}
