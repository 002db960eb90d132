// Stand-in for the engine's LookAtJointFilter: which joints a look-at turns.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum LookAtJointFilter : uint
    {
        Default = 0u,
        All = 0xFFFFFFFFu,
        TorsoBones = 1u << 0,
        HeadBones = 1u << 1,
        Head = 1u << 2,
        Neck = 1u << 3,
        Face = 1u << 4,
        Eyes = 1u << 5,
        RelaxedLookAt = 1u << 6,
        ReactionLookAt = 1u << 7,
        HeadAndEyes = 1u << 8,
        EyeBones = 1u << 9
    }
}
