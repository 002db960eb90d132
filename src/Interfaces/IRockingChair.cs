namespace Sims3.Gameplay.Interfaces
{
    // A rocking chair.
    public interface IRockingChair : IGameObject
    {
    }
}
