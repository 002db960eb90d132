// Stand-in for the engine's MathUtils: plain numeric helpers (clamping, angles, bit tricks, closest points).
using System;

namespace Sims3.SimIFace
{
    public static class MathUtils
    {
        public const float PI = (float)Math.PI;
        public const float kPi = (float)Math.PI;
        public const float kPiOver2 = (float)(Math.PI / 2.0);
        public const float kEpsilon = 0.0001f;

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static uint Clamp(uint value, uint min, uint max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float Degree2Radian(float degrees)
        {
            return degrees * kPi / 180f;
        }

        public static float Radian2Degree(float radians)
        {
            return radians * 180f / kPi;
        }

        public static bool IsSimilar(float a, float b)
        {
            return IsSimilar(a, b, kEpsilon);
        }

        public static bool IsSimilar(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        public static float Floor(float value)
        {
            return (float)Math.Floor(value);
        }

        public static int CountBits(uint value)
        {
            return CountBits((ulong)value);
        }

        public static int CountBits(ulong value)
        {
            int count = 0;
            for (; value != 0uL; value &= value - 1uL)
            {
                count++;
            }
            return count;
        }

        public static uint IsolateLowestBit(uint value)
        {
            return value & (~value + 1u);
        }

        public static ulong IsolateLowestBit(ulong value)
        {
            return value & (~value + 1uL);
        }

        public static uint TurnOffLowestBit(uint value)
        {
            return value & (value - 1u);
        }

        public static ulong TurnOffLowestBit(ulong value)
        {
            return value & (value - 1uL);
        }

        public static Vector3 ClosestPointOnLineSegment(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 segment = end - start;
            float lengthSqr = segment.LengthSqr();
            if (lengthSqr <= 0f)
            {
                return start;
            }
            float t = Clamp(((point - start) * segment) / lengthSqr, 0f, 1f);
            return start + segment * t;
        }
    }
}
