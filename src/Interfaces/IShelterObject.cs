namespace Sims3.Gameplay.Interfaces
{
    // Marks an object a Sim can shelter in.
    public interface IShelterObject : IGameObject
    {
    }
}
