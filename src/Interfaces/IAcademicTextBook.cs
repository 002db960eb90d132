/*
 * Combines IGameObject and ICanStudyFromObject and adds no members of its own.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IAcademicTextBook : IGameObject, ICanStudyFromObject
    {
    }
}
