// Stand-in for the engine's Matrix44: a 4x4 transform stored as its right, up, at and position rows.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct Matrix44
    {
        public static readonly Matrix44 Identity = new Matrix44(Vector4.UnitX, Vector4.UnitY, Vector4.UnitZ, new Vector4(0f, 0f, 0f, 1f));
        public static readonly Matrix44 Invalid = new Matrix44(Vector4.Zero, Vector4.Zero, Vector4.Zero, new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1f));

        public Vector4 right;
        public Vector4 up;
        public Vector4 at;
        public Vector4 pos;

        public Matrix44(Vector4 right, Vector4 up, Vector4 at, Vector4 pos)
        {
            this.right = right;
            this.up = up;
            this.at = at;
            this.pos = pos;
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return right.V3 * v.x + up.V3 * v.y + at.V3 * v.z;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return TransformVector(p) + pos.V3;
        }

        // The inverse of the rotation part is its transpose, so the axes' dot products give the local coordinates.
        public Vector3 InverseTransformVector(Vector3 v)
        {
            return new Vector3(right.V3 * v, up.V3 * v, at.V3 * v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            return InverseTransformVector(p - pos.V3);
        }

        public static Vector3 operator *(Matrix44 m, Vector3 p)
        {
            return m.TransformPoint(p);
        }

        public void DebugDrawMatrixTimed(float duration)
        {
            Vector3 origin = pos.V3;
            DebugDraw.DrawLineTimed(origin, origin + right.V3, Color.Preset.Red, duration);
            DebugDraw.DrawLineTimed(origin, origin + up.V3, Color.Preset.Green, duration);
            DebugDraw.DrawLineTimed(origin, origin + at.V3, Color.Preset.Blue, duration);
        }

        public override string ToString()
        {
            return "[" + right + ", " + up + ", " + at + ", " + pos + "]";
        }
    }
}
