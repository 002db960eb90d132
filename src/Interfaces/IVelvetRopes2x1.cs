/*
 * Empty interface with no base; it carries no members, only its type.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IVelvetRopes2x1
    {
    }
}
