namespace Sims3.Gameplay.Interfaces
{
    // Marks a magic gnome that falls over.
    public interface IMagicGnomeFall : IGameObject
    {
    }
}
