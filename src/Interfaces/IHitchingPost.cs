/*
 * Declares a hitching-post contract that supplies a standing transition interaction and the untie
 * and mounted tie-up definitions, and detaches a given horse Sim from the post.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHitchingPost : IGameObject, IScriptObject
    {
        InteractionInstance GetStandingTransition(IGameObject target, IActor sim, InteractionPriority priority, bool autonomous, bool cancellable);

        InteractionDefinition GetUntieDefinition();

        InteractionDefinition GetTieUpMountedDefinition();

        void RemoveHorseFromPost(Sim s);
    }
}
