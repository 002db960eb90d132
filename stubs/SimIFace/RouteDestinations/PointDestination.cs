// Stand-in for the engine's PointDestination: a goal at one point, with the facing wanted there.
namespace Sims3.SimIFace.RouteDestinations
{
    public class PointDestination : RouteDestination
    {
        public Vector3 mPoint;
        public Vector3 mFacingDirection;

        public override Vector3 GetGoalPoint(Vector3 start)
        {
            return mPoint;
        }
    }
}
