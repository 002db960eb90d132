/*
 * A game object that reports whether it has space left and accepts an added clothing pile.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems
{
    public interface IClothingPile : IGameObject
    {
        bool HasSpaceLeft();
        void AddClothingPile();
    }
}
