/*
 * Joins IViewableBase with IGameObject, so any viewable is also a game object.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.InteractionsShared
{
    public interface IViewable : IViewableBase, IGameObject
    {
    }
}
