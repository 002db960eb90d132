/*
 * Three explicit values: Undefined 0, Default 1 and Occupation 2, with Undefined as the default.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Rewards
{
    public enum DreamRewardType
    {
        Undefined = 0,
        Default = 1,
        Occupation = 2
    }
}
