using System;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The Interface for Juicification Kegs.
    /// </summary>
    [Persistable]
    public interface IJuiceKeg : IGameObject, IScriptObject
    {
        /// <summary>
        /// Checks if a keg is empty.
        /// </summary>
        /// <returns>A Boolean value to indicate whether there are more units of Juice in the keg.</returns>
        bool IsKegEmpty();

        /// <summary>
        /// Gets the keg stand interaction of the keg.
        /// </summary>
        InteractionDefinition KegStandInteraction
        {
            // Reused by callers to push a keg stand on this keg.
            get;
        }

        /// <summary>
        /// Changes the intended Sim target based on the other Sims using it.
        /// </summary>
        /// <param name="simId">A 64-bit integer as the Sim's universal identification.</param>
        void SetTargetSim(ulong simId);
    }
}
