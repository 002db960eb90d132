// Stand-in for the engine's DebugDraw: the debug renderer's list of lines, circles and boxes, each known by an id until removed.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class DebugDraw
    {
        public sealed class Shape
        {
            public string Kind;
            public Vector3 A;
            public Vector3 B;
            public float Radius;
            public Color Color;
            /// <summary>
            /// Duration is stored but nothing in this stub counts it down, so a timed shape stays
            /// in Shapes until RemoveTimedDebugDraw is called, whereas the engine's timed draws go
            /// away once their duration ends.
            /// </summary>
            public float Duration;
        }

        private static readonly Dictionary<ulong, Shape> sShapes = new Dictionary<ulong, Shape>();
        private static ulong sNextId = 1uL;

        public static ICollection<Shape> Shapes
        {
            get { return sShapes.Values; }
        }

        public static ulong DrawLineTimed(Vector3 start, Vector3 end, Color color, float duration)
        {
            return Add(new Shape { Kind = "line", A = start, B = end, Color = color, Duration = duration });
        }

        public static ulong DrawCircleTimed(Vector3 center, float radius, Color color, float duration)
        {
            return Add(new Shape { Kind = "circle", A = center, Radius = radius, Color = color, Duration = duration });
        }

        public static void DrawCircle(Vector3 center, float radius, Color color)
        {
            Add(new Shape { Kind = "circle", A = center, Radius = radius, Color = color });
        }

        // A box is drawn as its twelve edges.
        public static ulong[] DrawBoxTimed(BoundingBox box, Color color, float duration)
        {
            Vector3 n = box.min;
            Vector3 x = box.max;
            Vector3[] c = { n, new Vector3(x.x, n.y, n.z), new Vector3(x.x, n.y, x.z), new Vector3(n.x, n.y, x.z),
                            new Vector3(n.x, x.y, n.z), new Vector3(x.x, x.y, n.z), x, new Vector3(n.x, x.y, x.z) };
            ulong[] ids = new ulong[12];
            for (int i = 0; i < 4; i++)
            {
                ids[i] = DrawLineTimed(c[i], c[(i + 1) % 4], color, duration);
                ids[i + 4] = DrawLineTimed(c[i + 4], c[(i + 1) % 4 + 4], color, duration);
                ids[i + 8] = DrawLineTimed(c[i], c[i + 4], color, duration);
            }
            return ids;
        }

        public static void RemoveTimedDebugDraw(ulong id)
        {
            sShapes.Remove(id);
        }

        private static ulong Add(Shape shape)
        {
            ulong id = sNextId++;
            sShapes[id] = shape;
            return id;
        }
    }
}
