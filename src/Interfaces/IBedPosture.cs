namespace Sims3.Gameplay.Interfaces
{
    // Marks a posture of lying or sitting in a bed.
    public interface IBedPosture
    {
    }
}
