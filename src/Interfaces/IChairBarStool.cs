/*
 * Extends IGameObject with no further members; it serves as a tag.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IChairBarStool : IGameObject
    {
    }
}
