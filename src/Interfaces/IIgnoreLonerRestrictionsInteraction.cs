namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that lets a loner Sim socialize autonomously anyway.
    public interface IIgnoreLonerRestrictionsInteraction
    {
    }
}
