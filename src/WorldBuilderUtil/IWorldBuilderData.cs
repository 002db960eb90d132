namespace Sims3.Gameplay.WorldBuilderUtil
{
    // Marks a value that the world-builder data store keeps as it is. WorldBuilderData wraps any
    // other value in a private stub that implements this interface.
    public interface IWorldBuilderData
    {
    }
}
