namespace Sims3.Gameplay.Interfaces
{
    public interface IStrayCatGnome : IGameObject
    {
        bool AllowStrayPets { get; }
        float ChanceOfStrayGoingToLotFromGnome { get; }
    }
}
