/*
 * Short-backed reward kinds. Values 0 to 3 are implicit, then 5 to 7 are set explicitly, so 4 has
 * no name.
 */
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Careers
{
    public enum XpBasedCareerRewardType : short
    {
        Invalid,
        Object,
        HiddenTrait,
        Cash,
        SimObject = 5,
        CareerPromotion = 6,
        SimPoints = 7
    }
}
