// Stand-in for the engine's PondInfo: a pond on a lot (its id, owning object, bounds, best rectangle and water height).
namespace Sims3.SimIFace
{
    public struct PondInfo
    {
        public static readonly PondInfo Invalid = new PondInfo();

        public uint mID;
        public ulong mObjectID;
        public Vector3 mBoundCorner0;
        public Vector3 mBoundCorner1;
        public Vector3 mBoundCorner2;
        public Vector3 mBoundCorner3;
        public Vector3 mBestRectCorner0;
        public Vector3 mBestRectCorner1;
        public Vector3 mBestRectCorner2;
        public Vector3 mBestRectCorner3;
        public float mfWaterHeight;
    }
}
