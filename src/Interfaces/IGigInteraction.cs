namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that performs a gig.
    public interface IGigInteraction
    {
    }
}
