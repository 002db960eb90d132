namespace Sims3.Gameplay.Interfaces
{
    // Marks a vibrating bed.
    public interface IVibratingBed : IGameObject
    {
    }
}
