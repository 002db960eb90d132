// Stand-in for the engine's HandToolPlacementMode: where the hand tool is placing the object it holds.
namespace Sims3.SimIFace
{
    public enum HandToolPlacementMode
    {
        Floor,
        Wall,
        Surface
    }
}
