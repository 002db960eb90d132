/*
 * Declares a memberless interface; implementing it just tags the class.
 */
namespace Sims3.Gameplay.Interactions
{
    public interface IOnlineInteraction
    {
    }
}
