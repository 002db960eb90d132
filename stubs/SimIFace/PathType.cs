// Stand-in for the engine's PathType: the kinds of paths a route can follow.
namespace Sims3.SimIFace
{
    public enum PathType : uint
    {
        Ghost = 0,
        Boat = 1,
        Vehicle = 2,
        Hover = 3,
        GoHere = 4,
        OnWater = 5,
        LocalIndoors = 6,
        Walk = 7,
        Run = 8,
        SpiralStaircase = 9,
        LocalIndoorsRouteOffLot = 10,
        RouteToVehicle = 11,
        Custom = 12,
        PathType_Car = 13,
        Portal = 14,
        Ladder = 15,
        BoardVehicle = 16,
        MultiZonePortal = 17,
        Slide = 18
    }
}
