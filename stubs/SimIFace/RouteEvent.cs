// Stand-in for the engine's RouteEvent: what happened while a route was followed, handed to route callbacks.
using System;

namespace Sims3.SimIFace
{
    public class RouteEvent : IDisposable
    {
        public enum tEventType
        {
            kEventTypeNone,
            kEventTypeRouteStarted,
            kEventTypeSegmentComplete,
            kEventTypeAtDestination,
            kEventTypeRoad,
            TravellingEvent,
            WasInDeepSnowOffSimPose,
            WasInDeepSnowOnSimPose
        }

        private readonly tEventType mType;
        private readonly Vector3 mPosition;
        private readonly Vector3 mSource;
        private readonly Vector3 mDirection;
        private readonly float mTravelled;
        private readonly float mRemaining;
        private readonly ObjectGuid mObject;
        private readonly uint mData;
        private readonly uint mData2;

        protected RouteEvent()
        {
        }

        public RouteEvent(tEventType type, Vector3 position, Vector3 source, Vector3 direction, float travelled, float remaining, ObjectGuid objectId, uint data, uint data2)
        {
            mType = type;
            mPosition = position;
            mSource = source;
            mDirection = direction;
            mTravelled = travelled;
            mRemaining = remaining;
            mObject = objectId;
            mData = data;
            mData2 = data2;
        }

        public virtual tEventType EventType { get { return mType; } }
        public virtual Vector3 EventPosition { get { return mPosition; } }
        public virtual Vector3 EventSource { get { return mSource; } }
        public virtual Vector3 EventDirection { get { return mDirection; } }
        public virtual float DistanceTravelled { get { return mTravelled; } }
        public virtual float DistanceRemaining { get { return mRemaining; } }
        public virtual ObjectGuid ObjectID { get { return mObject; } }
        public virtual uint Data { get { return mData; } }
        public virtual uint Data2 { get { return mData2; } }

        public virtual void Dispose()
        {
        }
    }
}
