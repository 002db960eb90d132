/*
 * Declares a pet-house contract that pushes a woohoo interaction between two Sims with a given
 * priority and autonomy and cancel flags.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPetHouse : IGameObject, IScriptObject
    {
        void PushWoohoo(Sim actor, Sim target, InteractionPriority priority, bool autonomus, bool userCancelable);
    }
}
