using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The Interface for the Bookcase where Metal Detectors, Gem Tumblers, and MagicalMirrors are placed.
    /// </summary>
    [Persistable]
    public interface IMetalMineralPotionDisplayCase : IGameObject, IScriptObject
    {
        /// <summary>
        /// Called when an object is removed from the shelf.
        /// </summary>
        /// <param name="obj">The object that was removed from the shelf.</param>
        void OnObjectRemovedFromShelf(IGameObject obj);
    }
}
