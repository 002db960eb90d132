/*
 * Declares a carryable pizza-box contract with a route radius that supplies its serve interaction
 * definition.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPizzaBox : ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject
    {
        InteractionDefinition GetServeInteractionDefinition();
    }
}
