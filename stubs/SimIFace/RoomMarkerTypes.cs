// Stand-in for the engine's RoomMarkerTypes: the kinds of room markers a light or tomb object seeds.
namespace Sims3.SimIFace
{
    public enum RoomMarkerTypes
    {
        Black = 0,
        HiddenRoomMarker = 1,
        kRoomMarker_Explorable = 2,
        Sphere = 3
    }
}
