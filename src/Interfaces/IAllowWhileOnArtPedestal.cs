namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction definition that stays available while its target stands on an art pedestal.
    public interface IAllowWhileOnArtPedestal
    {
    }
}
