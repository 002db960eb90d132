// Stand-in for the engine's RouteDestination: the base of the goals a route can be planned to (a point, a ring around a
// point, slots of an object); each answers the goal point it offers from a given start.
using System;

namespace Sims3.SimIFace
{
    public abstract class RouteDestination
    {
        public enum ScoreFunctionType
        {
            kDistance,
            kPreferredRadius,
            kAngleFromCone,
            kCount
        }

        public enum DestinationScore
        {
            Distance,
            PreferredRadius,
            AngleFromCone,
            FoundationNearToTarget
        }

        public static class ScoreWeight
        {
            public const int Distance = 0;
            public const int PreferredRadius = 1;
            public const int AngleFromCone = 2;
        }

        public float[] ScoreFunctionWeights = new float[8];
        public float Weight = 1f;
        public uint Tag;
        public IHasScriptProxy mTargetObject;

        public virtual uint SlotNameHash
        {
            get { return 0u; }
        }

        public abstract Vector3 GetGoalPoint(Vector3 start);
    }
}
