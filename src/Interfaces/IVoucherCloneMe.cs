namespace Sims3.Gameplay.Interfaces
{
    // Marks a voucher for cloning a Sim.
    public interface IVoucherCloneMe : IGameObject
    {
    }
}
