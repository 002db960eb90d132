/*
 * Game object exposing a free-space query and a call that adds one clothing pile.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IHamper : IGameObject
    {
        bool HasSpaceLeft();
        void AddClothingPile();
    }
}
