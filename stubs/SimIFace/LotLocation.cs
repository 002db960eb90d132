// Stand-in for the engine's LotLocation: a tile of a lot (x, z, floor level, room).
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct LotLocation : IEquatable<LotLocation>
    {
        public static readonly LotLocation Invalid = new LotLocation(int.MinValue, int.MinValue, int.MinValue, -1);

        public int mX;
        public int mZ;
        public int mLevel;
        public int mRoom;

        public LotLocation(int x, int z, int level, int room)
        {
            mX = x;
            mZ = z;
            mLevel = level;
            mRoom = room;
        }

        public bool Equals(LotLocation other)
        {
            return mX == other.mX && mZ == other.mZ && mLevel == other.mLevel && mRoom == other.mRoom;
        }

        public override bool Equals(object obj)
        {
            return obj is LotLocation && Equals((LotLocation)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(mX, mZ, mLevel, mRoom);
        }

        public static bool operator ==(LotLocation a, LotLocation b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(LotLocation a, LotLocation b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "(" + mX + ", " + mZ + ", level " + mLevel + ", room " + mRoom + ")";
        }
    }
}
