/*
 * Declares a play-catch object contract that pushes catch interactions for two players and can
 * later remove them.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPlayCatchObject : IGameObject, IScriptObject
    {
        void PushCatchInteractions(Sim player1, Sim player2, InteractionPriority priority, bool isAutonomous, bool userCanCancel);

        void RemovePlayers();
    }
}
