namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction definition available on a player-owned resort without checking in.
    public interface IDontNeedToBeCheckedInResort
    {
    }
}
