// Stand-in for the engine's RouteCallbackConditions: the conditions under which a route callback fires, as ready-made
// RouteCallbackCondition values (some take a segment index or a distance).
namespace Sims3.SimIFace
{
    public static class RouteCallbackConditions
    {
        public static RouteCallbackCondition SegmentComplete { get { return new RouteCallbackCondition("SegmentComplete", 0f); } }
        public static RouteCallbackCondition EnteringLastSegment { get { return new RouteCallbackCondition("EnteringLastSegment", 0f); } }
        public static RouteCallbackCondition Ended { get { return new RouteCallbackCondition("Ended", 0f); } }
        public static RouteCallbackCondition AnimationTriggeredEvent { get { return new RouteCallbackCondition("AnimationTriggeredEvent", 0f); } }
        public static RouteCallbackCondition RoomChanged { get { return new RouteCallbackCondition("RoomChanged", 0f); } }
        public static RouteCallbackCondition InShallowSnow { get { return new RouteCallbackCondition("InShallowSnow", 0f); } }
        public static RouteCallbackCondition InDeepSnow { get { return new RouteCallbackCondition("InDeepSnow", 0f); } }

        public static RouteCallbackCondition EnteringSegment(uint segment)
        {
            return new RouteCallbackCondition("EnteringSegment", segment);
        }

        public static RouteCallbackCondition LessThan(float distance)
        {
            return new RouteCallbackCondition("LessThan", distance);
        }
    }
}
