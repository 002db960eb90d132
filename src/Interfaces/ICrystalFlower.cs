namespace Sims3.Gameplay.Interfaces
{
    // Marks a crystal flower.
    public interface ICrystalFlower : IGameObject
    {
    }
}
