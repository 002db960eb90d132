namespace Sims3.Gameplay.Interfaces
{
    // A service that sends a Sim to a lot: maid, mail carrier, repairman and the others. Service
    // implements it.
    public interface IService
    {
    }
}
