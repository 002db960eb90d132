namespace Sims3.Gameplay.Interfaces
{
    // Marks a bot making station.
    public interface IBotMakingStation : IGameObject
    {
    }
}
