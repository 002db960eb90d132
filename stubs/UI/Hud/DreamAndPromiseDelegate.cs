// Stand-in for the engine UI's wishes panel callback: a wish was added or removed.
namespace Sims3.UI.Hud
{
    public delegate void DreamAndPromiseDelegate(IDreamAndPromise dream);
}
