// Stand-in for the engine's RouteInterestPoint: a point of interest along a route segment and the event it raises.
namespace Sims3.SimIFace
{
    public struct RouteInterestPoint
    {
        public RouteEvent.tEventType mEventType;
        public Vector3 mPosition;
    }
}
