/*
 * Declares a police-station contract that supplies the go-to-jail interaction definition.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPoliceStation : IGameObject, IScriptObject
    {
        InteractionDefinition GetGoToJailDefinition();
    }
}
