namespace Sims3.Gameplay.Interfaces
{
    // Marks a power cell object.
    public interface IPowerCell : IGameObject
    {
    }
}
