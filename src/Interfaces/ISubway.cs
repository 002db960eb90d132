namespace Sims3.Gameplay.Interfaces
{
    // Marks a subway station.
    public interface ISubway : IGameObject
    {
    }
}
