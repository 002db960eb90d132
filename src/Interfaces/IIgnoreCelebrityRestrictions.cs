namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that ignores the celebrity level gap between the Sims.
    public interface IIgnoreCelebrityRestrictions
    {
    }
}
