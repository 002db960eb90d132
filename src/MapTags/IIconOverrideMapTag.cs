/*
 * Interface in the map tag namespace exposing one read-only ResourceKey, IconKey.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.MapTags
{
    public interface IIconOverrideMapTag
    {
        ResourceKey IconKey { get; }
    }
}
