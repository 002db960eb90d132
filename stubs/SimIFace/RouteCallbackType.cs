// Stand-in for the engine's RouteCallbackType: the kinds of route callbacks.
namespace Sims3.SimIFace
{
    public enum RouteCallbackType
    {
        None = 0,
        ScriptCallback = 1,
        ScriptIntervention = 2,
        Boat = 3,
        SegmentStart = 4,
        TriggerOnce = 5,
        AnimationEvents = 6,
        PathAlteringEvent = 7,
        OnEvent = 8,
        RouteEvent = 9,
        PostRoute = 10,
        AtStart = 11,
        RouteStart = 12
    }
}
