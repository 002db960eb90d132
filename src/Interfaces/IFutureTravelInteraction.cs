namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that travels to or from the future.
    public interface IFutureTravelInteraction
    {
    }
}
