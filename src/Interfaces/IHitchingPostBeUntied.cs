namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that a horse tied to a hitching post may receive.
    public interface IHitchingPostBeUntied
    {
    }
}
