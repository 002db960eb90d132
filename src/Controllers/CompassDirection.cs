/*
 * Four compass points plus None, which is 0 and so the default.
 */
namespace Sims3.Gameplay.Controllers
{
    public enum CompassDirection
    {
        None,
        North,
        South,
        West,
        East,
    }
}
