namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that is a jealous reaction.
    public interface IJealousReaction
    {
    }
}
