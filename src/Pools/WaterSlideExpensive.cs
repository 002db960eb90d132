/*
 * Exists only as a distinct type; WaterSlide checks for it to pick the _exp sound variants.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Pools
{
    public class WaterSlideExpensive : WaterSlide
    {
    }
}
