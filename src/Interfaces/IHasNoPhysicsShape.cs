namespace Sims3.Gameplay.Interfaces
{
    // Marks an object without a physics shape of its own; its parent stands in for it.
    public interface IHasNoPhysicsShape : IGameObject
    {
    }
}
