namespace Sims3.Gameplay.Interfaces
{
    // Marks a military base rabbit hole.
    public interface IMilitaryBase : IGameObject
    {
    }
}
