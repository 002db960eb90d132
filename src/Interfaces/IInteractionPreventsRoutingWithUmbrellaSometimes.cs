/*
 * Declares a contract that reports whether an umbrella may be started during the interaction.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInteractionPreventsRoutingWithUmbrellaSometimes
    {
        bool CanStartUsingUmbrella();
    }
}
