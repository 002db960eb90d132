// Stand-in for the engine UI's view of a life event in a sim's memories.
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    public interface ILifeEvent
    {
        uint Id { get; }
        ResourceKey Snapshot { get; }
        bool IsVisible { get; }
        string GetLocalizedName(ISimDescription actor);
        string GetLocalizedDescription(ISimDescription actor);
    }
}
