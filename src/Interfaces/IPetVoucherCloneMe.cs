namespace Sims3.Gameplay.Interfaces
{
    // Marks a voucher for cloning a pet.
    public interface IPetVoucherCloneMe : IGameObject
    {
    }
}
