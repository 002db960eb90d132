// Stand-in for the engine's Quaternion: a rotation (vector part v, scalar part n), with its maths.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct Quaternion
    {
        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        public Vector3 v;
        public float n;

        public Quaternion(float x, float y, float z, float w)
        {
            v = new Vector3(x, y, z);
            n = w;
        }

        public Quaternion(Vector3 v, float n)
        {
            this.v = v;
            this.n = n;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(b.v * a.n + a.v * b.n + Vector3.CrossProduct(a.v, b.v), a.n * b.n - a.v * b.v);
        }

        public static Quaternion operator ~(Quaternion q)
        {
            return new Quaternion(-q.v, q.n);
        }

        public static Quaternion MakeFromAxisAngle(Vector3 axis, float angle)
        {
            axis.Normalize();
            float half = angle * 0.5f;
            return new Quaternion(axis * (float)Math.Sin(half), (float)Math.Cos(half));
        }

        public static Quaternion MakeFromEulerAngles(float x, float y, float z)
        {
            return MakeFromAxisAngle(Vector3.UnitY, y) * MakeFromAxisAngle(Vector3.UnitX, x) * MakeFromAxisAngle(Vector3.UnitZ, z);
        }

        public static Quaternion MakeFromForwardVector(Vector3 forward)
        {
            float length = forward.Length();
            if (length <= 0f)
            {
                return Identity;
            }
            float yaw = (float)Math.Atan2(forward.x, forward.z);
            float pitch = -(float)Math.Asin(Math.Clamp(forward.y / length, -1f, 1f));
            return MakeFromEulerAngles(pitch, yaw, 0f);
        }

        public static Vector3 VRotate(Quaternion q, Vector3 vec)
        {
            Vector3 t = 2f * Vector3.CrossProduct(q.v, vec);
            return vec + q.n * t + Vector3.CrossProduct(q.v, t);
        }

        public static float GetAngle(Quaternion q)
        {
            Vector3 forward = VRotate(q, Vector3.UnitZ);
            return (float)Math.Atan2(forward.x, forward.z);
        }

        public Matrix44 ToMatrix()
        {
            return new Matrix44(VRotate(this, Vector3.UnitX).V4, VRotate(this, Vector3.UnitY).V4, VRotate(this, Vector3.UnitZ).V4, new Vector4(0f, 0f, 0f, 1f));
        }

        public override string ToString()
        {
            return "(" + v + ", " + n + ")";
        }
    }
}
