// Stand-in for the engine's RouteCallbackConditions: when a route callback fires.
namespace Sims3.SimIFace
{
    public enum RouteCallbackConditions
    {
        SegmentComplete = 0,
        EnteringSegment = 1,
        LessThan = 2,
        AnimationTriggeredEvent = 3,
        Ended = 4,
        InDeepSnow = 5,
        RoomChanged = 6,
        EnteringLastSegment = 7,
        InShallowSnow = 8
    }
}
