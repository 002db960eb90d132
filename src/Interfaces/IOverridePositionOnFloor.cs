namespace Sims3.Gameplay.Interfaces
{
    // Marks an object that places itself on a floor instead of taking the default floor position.
    public interface IOverridePositionOnFloor : IGameObject
    {
    }
}
