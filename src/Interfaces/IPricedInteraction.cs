/*
 * Declares a priced-interaction contract with an integer cost, a settable coupon, and the original
 * interaction name for each actor.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Interfaces
{
    public interface IPricedInteraction
    {
        int Cost
        {
            get;
        }

        Coupon Coupon
        {
            get;
            set;
        }

        string GetOriginalInteractionName(IActor actor);
    }
}
