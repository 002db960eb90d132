// Stand-in for the engine's RoutePlanResultType: the outcome of planning a route.
namespace Sims3.SimIFace
{
    public enum RoutePlanResultType
    {
        NoValidStartPoints = 0,
        Success = 1,
        LockedRoom = 2,
        NoPath = 3,
        PlanNotRequested = 4,
        Succeeded = 5
    }
}
