using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    // Override the default "Carry" interaction name with a more
    // specific name if desired.

    public interface IOverrideGetSlaveInteractionName
    {
        /// <summary>
        /// Replaces the default carry name with a more specific one.
        /// </summary>
        string GetSlaveInteractionName();
    }
}
