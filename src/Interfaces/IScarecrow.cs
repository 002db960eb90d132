namespace Sims3.Gameplay.Interfaces
{
    // Marks a scarecrow.
    public interface IScarecrow : IGameObject
    {
    }
}
