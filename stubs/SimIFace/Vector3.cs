// Stand-in for the engine's Vector3: a point or direction in world space, with its arithmetic.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public const float kEpsilon = 0.001f;

        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 Empty = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 Origin = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 Invalid = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        public static readonly Vector3 OutOfWorld = new Vector3(-100000f, -100000f, -100000f);

        public float x;
        public float y;
        public float z;

        public Vector3(float value)
        {
            x = value;
            y = value;
            z = value;
        }

        public Vector3(Vector3 other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector4 P4
        {
            get { return new Vector4(x, y, z, 1f); }
        }

        public Vector4 V4
        {
            get { return new Vector4(x, y, z, 0f); }
        }

        public void Set(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float LengthSqr()
        {
            return x * x + y * y + z * z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(LengthSqr());
        }

        public Vector3 Normalize()
        {
            float length = Length();
            if (length > 0f)
            {
                x /= length;
                y /= length;
                z /= length;
            }
            return this;
        }

        public bool IsSimilarTo(Vector3 other)
        {
            return Math.Abs(x - other.x) < kEpsilon && Math.Abs(y - other.y) < kEpsilon && Math.Abs(z - other.z) < kEpsilon;
        }

        public static Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 Reflect(Vector3 v, Vector3 normal)
        {
            return v - 2f * (v * normal) * normal;
        }

        public static Vector3 CreateWorldVector3FromVector2(Vector2 v)
        {
            return new Vector3(v.x, 0f, v.y);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a, float s)
        {
            return new Vector3(a.x - s, a.y - s, a.z - s);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, float s)
        {
            return new Vector3(a.x * s, a.y * s, a.z * s);
        }

        public static Vector3 operator *(float s, Vector3 a)
        {
            return new Vector3(a.x * s, a.y * s, a.z * s);
        }

        public static float operator *(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 operator /(Vector3 a, float s)
        {
            return new Vector3(a.x / s, a.y / s, a.z / s);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
