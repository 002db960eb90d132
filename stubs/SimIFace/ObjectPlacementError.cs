// Stand-in for the engine's ObjectPlacementError: one problem found when testing a placement (mData: the id of the object in the way, if any).
namespace Sims3.SimIFace
{
    public struct ObjectPlacementError
    {
        public uint mType;
        public ulong mData;
    }
}
