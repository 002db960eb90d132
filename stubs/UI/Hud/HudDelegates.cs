// Stand-in for the engine UI's HUD callbacks: a map tag was added or removed, the wishes panel must refresh or be verified.
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public delegate void MapTagChangedDelegate(IMapTag tag);

    public delegate void DreamAndPromiseRefreshDelegate(IDreamAndPromise[] promises, List<IDreamAndPromise> dreams);

    public delegate void DreamsAndPromisesVerifyDelegate(out IDreamAndPromise[] promises, out List<IDreamAndPromise> dreams);
}
