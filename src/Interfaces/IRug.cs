/*
 * Extends IGameObject without adding members; it serves only as a type tag.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IRug : IGameObject
    {
    }
}
