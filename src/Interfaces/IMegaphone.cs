/*
 * Declares a megaphone contract that exposes its owning object and returns, for a given Sim, all
 * interaction pairs for a self interaction.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMegaphone : IGameObject, IScriptObject
    {
        IGameObject Owner
        {
            get;
        }

        List<InteractionObjectPair> GetAllInteractionsForSelfInteraction(Sim s);
    }
}
