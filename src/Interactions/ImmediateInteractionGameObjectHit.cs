/*
 * Base class for immediate game-object-hit interactions. Its sealed ConfigureInteraction sets
 * Actor to null whenever the definition is actorless, and subclasses cannot replace this
 * behaviour.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Interactions
{
    public abstract class ImmediateInteractionGameObjectHit<TActor, TTarget> : InteractionGameObjectHit<TActor, TTarget>, IImmediateInteraction
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        public sealed override void ConfigureInteraction()
        {
            if (InteractionDefinition is IActorlessDefinition)
            {
                this.Actor = null;
            }
        }
    }
}
