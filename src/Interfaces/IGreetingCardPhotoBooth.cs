namespace Sims3.Gameplay.Interfaces
{
    // Marks a photo booth that takes photos for greeting cards.
    public interface IGreetingCardPhotoBooth : IGameObject
    {
    }
}
