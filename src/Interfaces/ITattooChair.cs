/*
 * Game object that pushes linked tattoo interactions onto an actor and target with priority and
 * run flags, and whose GetTattooerActor returns a string.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Interfaces
{
    public interface ITattooChair : IGameObject
    {
        void PushLinkedTattooInteractions(Sim actor, Sim target, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, bool mustRun, bool remove);
        string GetTattooerActor();
    }
}
