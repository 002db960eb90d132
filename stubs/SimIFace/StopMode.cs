// Stand-in for the engine's StopMode: how a route or animation stops.
namespace Sims3.SimIFace
{
    public enum StopMode
    {
        NoAnimation = 0,
        GoalObject = 1,
        StopWhenClose = 2,
        StopAtNearestEndPoint = 3,
        StopNow = 4,
        Move = 5,
        NoStandardNodes = 6,
        PlayEnd = 7,
        UberNormal = 8,
        Soft = 9,
        CancelRoute = 10,
        FailFidget = 11,
        StopAfterLastSegment = 12,
        Hard = 13,
        StopAfterSegmentMirrored = 14,
        BeAtPosition = 15,
        CurrentAction = 16,
        StopAtEndOfCurrentSegment = 17,
        Smooth = 18,
        Abort = 19,
        AbruptlyTerminate = 20,
        NoStop = 21
    }
}
