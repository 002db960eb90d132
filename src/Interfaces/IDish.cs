namespace Sims3.Gameplay.Interfaces
{
    // A dish a Sim has cooked.
    public interface IDish : IGameObject
    {
    }
}
