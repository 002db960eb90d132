// Stand-in for the engine's GameObjectHit: what a pick or ray hit (its kind, the point, and the object's id if any).
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct GameObjectHit : IEquatable<GameObjectHit>
    {
        public static readonly GameObjectHit NoHit = new GameObjectHit(GameObjectHitType.NoHit);

        public GameObjectHitType mType;
        public Vector3 mPoint;
        public ulong mId;

        public GameObjectHit(GameObjectHitType type)
        {
            mType = type;
            mPoint = Vector3.Invalid;
            mId = 0uL;
        }

        public bool Equals(GameObjectHit other)
        {
            return mType == other.mType && mPoint == other.mPoint && mId == other.mId;
        }

        public override bool Equals(object obj)
        {
            return obj is GameObjectHit && Equals((GameObjectHit)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(mType, mId);
        }

        public static bool operator ==(GameObjectHit a, GameObjectHit b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GameObjectHit a, GameObjectHit b)
        {
            return !a.Equals(b);
        }
    }
}
