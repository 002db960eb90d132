using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The interface for Outdoor Garbage Cans
    /// </summary>
    [Persistable]
    public interface IOutdoorAcceptsGarbage : IAcceptsGarbage, IGameObject, IScriptObject
    {
        /// <summary>
        /// Gets a boolean value to indicate whether the Garbage Can has been rummaged.
        /// </summary>
        bool HasBeenRummagedByPlayer
        {
            // Writable so rummaging can mark it after the player rummages.
            get;
            set;
        }

        /// <summary>
        /// Gets the Rummaging interval.
        /// </summary>
        int RevealItemEveryXMinutes
        {
            // One item is revealed per this many minutes of rummaging.
            get;
        }

        /// <summary>
        /// Gives an object of the given net worth to the Sim.
        /// </summary>
        /// <param name="netWorth">The item's Networth.</param>
        /// <param name="actor">A Sim.</param>
        void GiveObject(float netWorth, Sim actor);

        /// <summary>
        /// Gets the rummaging Sim
        /// </summary>
        /// <returns></returns>
        Sim GetRummagingSim();

        /// <summary>
        /// Sets the rummaging Sim.
        /// </summary>
        /// <param name="value">A Sim instance.</param>
        void SetRummagingSim(Sim value);

        /// <summary>
        /// Creates any broadcasters this should have during rummaging
        /// </summary>
        void RummageBroadcasterCreate();

        /// <summary>
        /// Destroys any broadcasters this Outdoor Garbage can has during rummaging.
        /// </summary>
        void RummageBroadcasterDestroy();

        /// <summary>
        /// Gets the value for the SelfConfidenceModifier for Rummaging.
        /// </summary>
        float RummageSTCInsultingChange
        {
            get;
        }
    }
}
