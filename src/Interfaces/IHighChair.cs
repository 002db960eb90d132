/*
 * Declares a high-chair contract: a check for whether the chair is empty, plus two methods that
 * return interaction instances for seating a child and feeding a toddler in the chair.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHighChair : IGameObject, IScriptObject
    {
        bool IsEmpty();

        InteractionInstance PutInChair(Sim actor, Autonomy.Callback onCompletionCallback);

        InteractionInstance FeedToddlerInChair(Sim actor);
    }
}
