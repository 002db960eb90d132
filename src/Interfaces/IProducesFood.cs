namespace Sims3.Gameplay.Interfaces
{
    // Marks an object that produces food, counted as a fridge in the lot metrics.
    public interface IProducesFood : IGameObject
    {
    }
}
