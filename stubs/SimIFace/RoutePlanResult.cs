// Stand-in for the engine's RoutePlanResult: the outcome of planning a route (kind, destination, length, blocker).
namespace Sims3.SimIFace
{
    public struct RoutePlanResult
    {
        public RoutePlanResultType mType;
        public Vector3 mDestination;
        public float mDistanceTotal;
        public uint mDestSlotNameHash;
        public ulong mBlockerObjectId;
        public Vector3 mBlockerLocation;
        public uint mBlockerType;

        public bool Succeeded()
        {
            return mType == RoutePlanResultType.Succeeded || mType == RoutePlanResultType.Success;
        }

        public override string ToString()
        {
            return mType + " to " + mDestination;
        }
    }
}
