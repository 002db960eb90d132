// Stand-in for the engine's SurfaceTypes: the kinds of surfaces an object offers to place things on.
namespace Sims3.SimIFace.CustomContent
{
    public enum SurfaceTypes
    {
        Default,
        Counter,
        Table,
        Floor
    }
}
