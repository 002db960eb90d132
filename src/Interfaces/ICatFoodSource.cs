namespace Sims3.Gameplay.Interfaces
{
    // Marks an object that holds food a cat or raccoon can eat.
    public interface ICatFoodSource : IGameObject
    {
    }
}
