// Stand-in for the engine's PathType: the kinds of paths a route can follow. Walk and Portal carry the values the
// gameplay's routing reads them under (RoutingComponent's kPathTypeWalk and kPathTypePortal).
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
        Walk = 1584002891,
        Run = 8,
        SpiralStaircase = 9,
        LocalIndoorsRouteOffLot = 10,
        RouteToVehicle = 11,
        Custom = 12,
        PathType_Car = 13,
        Portal = 1348865362,
        Ladder = 15,
        BoardVehicle = 16,
        MultiZonePortal = 17,
        Slide = 18
    }
}
