/*
 * Persistable game-object contract for holding clothing piles: one method adds a pile, and another
 * reports whether room remains.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public interface IClothingPileContainer : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        void AddClothingPile();

        bool HasSpaceLeft();
    }
}
