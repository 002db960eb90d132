/*
 * Creation parameters for a combo rabbit hole's contained venues, carrying a reference back to the
 * combo that creates them.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public class ComboInitParams : Simulator.ObjectInitParameters
    {
        public ComboRabbitHole ComboRabbitHoleRef;
        public ComboInitParams()
        {
        }
        public ComboInitParams(ComboRabbitHole hole)
        {
            ComboRabbitHoleRef = hole;
        }
    }
}
