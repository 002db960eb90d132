/*
 * Declares an empty marker interface, so implementing it requires no members.
 */
namespace Sims3.Gameplay.Utilities
{
    public interface IAlarmOwner
    {
    }
}
