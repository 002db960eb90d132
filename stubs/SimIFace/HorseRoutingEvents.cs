// Stand-in for the engine's HorseRoutingEvents: the ids the engine puts in RouteEvent.Data when a horse's hoof lands during a route.
namespace Sims3.SimIFace
{
    public enum HorseRoutingEvents : uint
    {
        RightMid2 = 1u,
        LeftMid2 = 2u,
        RightToe2 = 3u,
        LeftToe2 = 4u
    }
}
