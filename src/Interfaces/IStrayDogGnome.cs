namespace Sims3.Gameplay.Interfaces
{
    public interface IStrayDogGnome : IGameObject
    {
        bool AllowStrayPets { get; }
        float ChanceOfStrayGoingToLotFromGnome { get; }
    }
}
