// Stand-in for the engine's PathData: what kind of path one leg of a route is, and the portal it goes through.
namespace Sims3.SimIFace
{
    public struct PathData
    {
        public PathType PathType;
        public ObjectGuid ObjectId;
        public Vector3 PortalStartPos;
    }
}
