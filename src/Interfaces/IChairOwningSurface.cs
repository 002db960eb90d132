namespace Sims3.Gameplay.Interfaces
{
    // A surface that owns the chairs around it.
    public interface IChairOwningSurface : IGameObject
    {
    }
}
