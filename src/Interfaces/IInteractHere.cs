/*
 * Declares a contract for objects that build an interaction instance from supplied interaction
 * parameters.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInteractHere : IGameObject, IScriptObject
    {
        InteractionInstance InteractHere(InteractionInstanceParameters parameters);
    }
}
