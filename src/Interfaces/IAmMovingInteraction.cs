namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that moves a Sim out of the household or world.
    public interface IAmMovingInteraction
    {
    }
}
