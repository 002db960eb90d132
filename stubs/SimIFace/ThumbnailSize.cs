// Stand-in for the engine's thumbnail sizes, the masks of sizes to generate, and the thumbnail techniques and cameras.
using System;

namespace Sims3.SimIFace
{
    public enum ThumbnailSize
    {
        Small = 0,
        Medium = 1,
        Large = 2,
        ExtraLarge = 3,
        Normal = Medium
    }

    [Flags]
    public enum ThumbnailSizeMask : uint
    {
        None = 0x0u,
        Small = 0x1u,
        Medium = 0x2u,
        Large = 0x4u,
        ExtraLarge = 0x8u,
        MediumAndSmall = Small | Medium
    }

    public enum ThumbnailTechnique : uint
    {
        Default = 0u,
        Standard = 1u,
        Posture = 2u
    }

    public enum ThumbnailCamera : uint
    {
        Default = 0u,
        Auto = 1u,
        Medium = 2u,
        Portrait = 3u,
        Paperdoll_Nopose_seFocus = 4u
    }
}
