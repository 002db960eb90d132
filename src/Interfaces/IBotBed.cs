namespace Sims3.Gameplay.Interfaces
{
    // Marks a bed for bots.
    public interface IBotBed : IGameObject
    {
    }
}
