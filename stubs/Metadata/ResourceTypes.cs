// Stand-in for the engine's kinds of CAS pet genetics resources.
namespace Sims3.Metadata
{
    public enum ResourceTypes
    {
        CurlShape,
        FacialBlend
    }
}
