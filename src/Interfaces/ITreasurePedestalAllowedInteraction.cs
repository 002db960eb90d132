namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction definition that stays available while its target stands on a treasure pedestal.
    public interface ITreasurePedestalAllowedInteraction
    {
    }
}
