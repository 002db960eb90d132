namespace Sims3.Gameplay.Interfaces
{
    // Marks the rabbit hole of the criminal career.
    public interface ICriminalRabbitHole : IGameObject
    {
    }
}
