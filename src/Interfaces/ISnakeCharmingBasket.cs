namespace Sims3.Gameplay.Interfaces
{
    // Marks a snake charming basket.
    public interface ISnakeCharmingBasket : IGameObject
    {
    }
}
