namespace Sims3.Gameplay.Interfaces
{
    // Marks a service whose placeholder Sim is not in the world during the tutorial.
    public interface ITutorialNPCService
    {
    }
}
