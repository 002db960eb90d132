/*
 * Declares an empty marker interface; implementing it adds no members to a type.
 */
namespace Sims3.Gameplay.Abstracts
{
    public interface IAmNotAFrontDoor
    {
    }
}
