using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    // The kinds of route legs the steering code tells apart, numbered as the engine's PathData reports them.
    public class Path
    {
        public enum PathType : uint
        {
            kPath_Walk = Sims3.SimIFace.PathType.Walk,
            kPath_Transition = Sims3.SimIFace.PathType.Portal
        }
    }
}
