using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The interface of Meteor Magnets.
    /// </summary>
    [Persistable]
    public interface IMeteorMagnet : IGameObject, IScriptObject
    {
        /// <summary>
        /// Gets the attract interaction for a Sim.
        /// </summary>
        /// <param name="s">A Sim.</param>
        /// <returns>The attract interaction.</returns>
        InteractionInstance GetAttractInteraction(Sim s);
    }
}
