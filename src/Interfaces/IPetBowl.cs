/*
 * Declares a pet-bowl contract with an owning Sim and a hook, returning a bool, that runs after a
 * pet begs for food.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPetBowl : IGameObject, IScriptObject
    {
        Sim Owner
        {
            get;
        }

        bool OnAfterPetBegForFood(Sim actor, Sim target, string interaction, ActiveTopic topic, Interactions.InteractionInstance i);
    }
}
