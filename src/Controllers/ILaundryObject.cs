/*
 * Persistable game-object contract for laundry items, which exposes a read-only 64-bit owner id.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public interface ILaundryObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        ulong LaundryOwnerId { get; }
    }
}
