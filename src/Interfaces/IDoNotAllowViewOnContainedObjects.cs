namespace Sims3.Gameplay.Interfaces
{
    // Marks a container whose contained objects cannot be viewed.
    public interface IDoNotAllowViewOnContainedObjects : IGameObject
    {
    }
}
