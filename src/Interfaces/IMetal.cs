using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The Interface for Metals.
    /// </summary>
    [Persistable]
    public interface IMetal : IGameObject, IScriptObject
    {
        /// <summary>
        /// Smelts a metal.
        /// </summary>
        /// <param name="actor">The Sim who's at the Cauldron, using its actions.</param>
        void SmeltMetal(Sim actor);

        /// <summary>
        /// Checks if a metal has been collected by a Sim.
        /// </summary>
        bool HasBeenCollected
        {
            // Collected and smelt flags gate smelting, so a metal is smelted once.
            get;
        }

        /// <summary>
        /// Increments the glow of the Woohooium.
        /// </summary>
        void IncrementWoohooiumGlow();

        /// <summary>
        /// Decrements the glow of the Woohooium.
        /// </summary>
        void DecrementWoohooiumGlow();

        /// <summary>
        /// Checks if a metal has been smelt with the Cauldron.
        /// </summary>
        bool HasBeenSmelt
        {
            get;
        }

        /// <summary>
        /// Gets the under lying <see cref="RockGemMetal"/>.
        /// </summary>
        RockGemMetal Guid
        {
            // Named Guid but holds the RockGemMetal kind.
            get;
        }
    }
}
