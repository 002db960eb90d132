namespace Sims3.Gameplay.Interfaces
{
    // Marks a business rabbit hole.
    public interface IBusinessRabbitHole : IGameObject
    {
    }
}
