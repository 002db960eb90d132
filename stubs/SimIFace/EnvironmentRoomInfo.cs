// Stand-in for the engine's EnvironmentRoomInfo: what the engine measured about a room (size, flags, floor cover, mess).
namespace Sims3.SimIFace
{
    public struct EnvironmentRoomInfo
    {
        public struct RoomData
        {
            public uint sizeInTileQuadrants;
            public uint flags;
            public float percentageOfCoveredFloorTiles;
            public uint puddleCount;
            public uint burntTileCount;
        }

        public RoomData roomData;
    }
}
