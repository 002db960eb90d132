namespace Sims3.Gameplay.Interfaces
{
    // Marks a hospital rabbit hole.
    public interface IHospital : IGameObject
    {
    }
}
