// Stand-in for the engine's eObjectGhostFlags: how an object drawn as a ghost is rendered.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum eObjectGhostFlags : uint
    {
        kObjectGhostFlag_noshadow = 1u,
        kObjectGhostFlag_notattachable = 2u,
        kObjectGhostFlags_TransparentMaterial = 4u
    }
}
