// Stand-in for the engine's Rect: an axis-aligned rectangle given by its top-left and bottom-right corners.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct Rect
    {
        public Vector2 TopLeft;
        public Vector2 BottomRight;

        public Rect(Vector2 topLeft, Vector2 bottomRight)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
        }

        public Rect(float left, float top, float right, float bottom)
        {
            TopLeft = new Vector2(left, top);
            BottomRight = new Vector2(right, bottom);
        }

        public float Width
        {
            get { return BottomRight.x - TopLeft.x; }
            set { BottomRight.x = TopLeft.x + value; }
        }

        public float Height
        {
            get { return BottomRight.y - TopLeft.y; }
            set { BottomRight.y = TopLeft.y + value; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= TopLeft.x && point.x <= BottomRight.x && point.y >= TopLeft.y && point.y <= BottomRight.y;
        }

        public void Set(float left, float top, float right, float bottom)
        {
            TopLeft = new Vector2(left, top);
            BottomRight = new Vector2(right, bottom);
        }

        public Vector2 Center()
        {
            return (TopLeft + BottomRight) * 0.5f;
        }

        public override string ToString()
        {
            return "[" + TopLeft + " - " + BottomRight + "]";
        }
    }
}
