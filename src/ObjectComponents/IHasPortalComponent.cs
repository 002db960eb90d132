/*
 * Declares an empty interface; implementing it requires no members.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    public interface IHasPortalComponent
    {
    }
}
