namespace Sims3.Gameplay.Interfaces
{
    // A rocking toy a child rides, such as a rocking horse.
    public interface IRockingRider : IGameObject
    {
    }
}
