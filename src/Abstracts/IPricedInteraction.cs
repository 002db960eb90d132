/*
 * Contract for an interaction with a cost, a settable coupon and an original name for a given
 * actor.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Abstracts
{
    public interface IPricedInteraction
    {
        int Cost { get; }
        Coupon Coupon { get; set; }

        string GetOriginalInteractionName(IActor actor);
    }
}
