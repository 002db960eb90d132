namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that takes a Sim to jail.
    public interface IGoToJail
    {
    }
}
