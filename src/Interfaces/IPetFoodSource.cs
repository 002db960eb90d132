/*
 * Declares a pet-food-source contract that exposes fill and eat interaction definitions and
 * whether food remains.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPetFoodSource : IGameObject, IScriptObject
    {
        InteractionDefinition FillInteractionDef
        {
            get;
        }

        InteractionDefinition EatInteractionDef
        {
            get;
        }

        bool HasFood
        {
            get;
        }
    }
}
