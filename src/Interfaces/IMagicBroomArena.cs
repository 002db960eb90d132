using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The interface for accessing MagicBroomArena.
    /// </summary>
    public interface IMagicBroomArena
    {
        /// <summary>
        /// Checks if a Sim can use the arena
        /// </summary>
        /// <param name="sim">The Sim instance being checked</param>
        /// <param name="stunt">A boolean value to indicate whether the Sim is performing a stunt</param>
        /// <param name="tipping">A boolean value to indicate whether the Sim is tipping</param>
        /// <returns>A boolean value to indicate whether the Sim can use the arena in the stated context.</returns>
        bool CanUseMagicBroomArena(Sim sim, bool stunt, bool tipping);

        /// <summary>
        /// Gets the definition for stunt rides.
        /// </summary>
        /// <returns>The definition for stunt rides.</returns>
        InteractionDefinition StuntRideDef();

        /// <summary>
        /// Gets the definition for tip rides.
        /// </summary>
        /// <returns>The definition for tip rides.</returns>
        InteractionDefinition TipRideDef();

        /// <summary>
        /// Gets the definition for joy rides.
        /// </summary>
        /// <returns>The definition for joy rides.</returns>
        InteractionDefinition JoyRideDef();
    }
}
