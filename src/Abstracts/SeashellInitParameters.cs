/*
 * Carries a seashell type and a price into object creation; the protected constructor leaves both
 * at their defaults.
 */
using Sims3.Gameplay.Abstracts;
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Abstracts
{
    public class SeashellInitParameters : ObjectInitParameters
    {
        public SeashellTypes SeashellType;
        public int Price;

        protected SeashellInitParameters()
        {
        }

        public SeashellInitParameters(SeashellTypes seashellType, int price)
        {
            SeashellType = seashellType;
            Price = price;
        }
    }
}
