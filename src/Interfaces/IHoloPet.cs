namespace Sims3.Gameplay.Interfaces
{
    // The holographic pet of a holo disc.
    public interface IHoloPet : IGameObject
    {
    }
}
