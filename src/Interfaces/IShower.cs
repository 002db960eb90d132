/*
 * Empty interface over IGameObject, so only game objects can implement it.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IShower : IGameObject
    {
    }
}
