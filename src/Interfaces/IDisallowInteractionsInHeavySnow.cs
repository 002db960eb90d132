namespace Sims3.Gameplay.Interfaces
{
    // Marks an object whose interactions autonomy skips while deep snow lies and the object is not sheltered.
    public interface IDisallowInteractionsInHeavySnow
    {
    }
}
