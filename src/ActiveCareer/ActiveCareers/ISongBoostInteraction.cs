/*
 * Marker interface with no members; it adds no behavior to the types that implement it.
 */
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public interface ISongBoostInteraction
    {
    }
}
