// Stand-in for the engine's RadialRangeDestination: a goal anywhere on the ring between two radii around a point,
// optionally within a cone; the goal offered is the point of the ring nearest the start.
using System;

namespace Sims3.SimIFace.RouteDestinations
{
    public class RadialRangeDestination : RouteDestination
    {
        public Vector3 mCenterPoint;
        public float mfMinRadius;
        public float mfMaxRadius;
        public float mfPreferredRadius;
        public float mfPreferredSpacing;
        public Vector3 mConeVector;
        public float mfConeAngle = 360f;
        public float mfRayCastVerticalOffset;
        public RouteOrientationPreference mFacingPreference;

        public override Vector3 GetGoalPoint(Vector3 start)
        {
            Vector3 away = start - mCenterPoint;
            away.y = 0f;
            if (away.LengthSqr() < 0.0001f)
            {
                away = mConeVector.LengthSqr() > 0f ? mConeVector : Vector3.UnitZ;
            }
            away.Normalize();
            if (mConeVector.LengthSqr() > 0f && mfConeAngle < 2f * (float)Math.PI)
            {
                Vector3 cone = mConeVector;
                cone.y = 0f;
                cone.Normalize();
                double halfAngle = mfConeAngle * 0.5;
                if (Math.Acos(Math.Clamp(away * cone, -1f, 1f)) > halfAngle)
                {
                    away = cone;
                }
            }
            float radius = mfPreferredRadius > 0f ? mfPreferredRadius : Math.Clamp((start - mCenterPoint).Length(), mfMinRadius, Math.Max(mfMinRadius, mfMaxRadius));
            return mCenterPoint + away * radius;
        }
    }
}
