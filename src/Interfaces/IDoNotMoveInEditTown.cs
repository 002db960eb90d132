namespace Sims3.Gameplay.Interfaces
{
    // Marks an object that edit town and lot clean-up leave where it is.
    public interface IDoNotMoveInEditTown : IGameObject
    {
    }
}
