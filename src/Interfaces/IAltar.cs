namespace Sims3.Gameplay.Interfaces
{
    // An altar.
    public interface IAltar : IGameObject
    {
    }
}
