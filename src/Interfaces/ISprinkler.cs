namespace Sims3.Gameplay.Interfaces
{
    // Marks a sprinkler.
    public interface ISprinkler : IGameObject
    {
    }
}
