namespace Sims3.Gameplay.Interfaces
{
    // The helm of a houseboat; every houseboat lot keeps one.
    public interface IHelm : IGameObject
    {
    }
}
