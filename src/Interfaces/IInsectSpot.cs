/*
 * Declares an insect-spot contract whose single method force-spawns insects and returns a game
 * object.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInsectSpot : IGameObject, IScriptObject
    {
        IGameObject ForceSpawnInsects();
    }
}
