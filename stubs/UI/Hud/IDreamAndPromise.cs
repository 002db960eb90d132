// Stand-in for the engine UI's view of a wish (dream or promise) shown in the wishes panel.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IDreamAndPromise
    {
        ThumbnailKey PrimaryIcon { get; }
    }
}
