// Stand-in for the engine's LotCorners: the four corner points of a lot as the engine reports them.
namespace Sims3.SimIFace
{
    public struct LotCorners
    {
        public Vector3 mCorner0;
        public Vector3 mCorner1;
        public Vector3 mCorner2;
        public Vector3 mCorner3;
    }
}
