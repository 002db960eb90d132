namespace Sims3.Gameplay.Interfaces
{
    // Marks an object that counts towards a lot being a beach.
    public interface IBeachObject : IGameObject
    {
    }
}
