/*
 * Models a piecewise-linear function over points kept sorted by x, along with cached x and y
 * bounds. Add inserts a point or replaces one at an exactly equal x, then refreshes the sort and
 * the bounds. Fx evaluates the curve: it interpolates inside the point range, extends the first or
 * last segment outside it, and can first wrap x into the range when looping is on. Fx also records
 * its input in m_x, which the parameterless Fx and subclasses reuse. ExtrapolatedDifference
 * estimates a y change between two x values even when both land on a flat stretch.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    public class Curve
    {
        protected List<Vector2> m_points = new List<Vector2>();

        protected string m_name = "curve";

        protected string m_xAxisLabel = "x";

        protected string m_yAxisLabel = "y";
        private bool m_loops;

        /// <summary>
        /// Holds the last x passed to Fx, after any wrapping. The parameterless Fx evaluates the
        /// curve at it.
        /// </summary>
        protected float m_x;
        protected float m_maxX;
        protected float m_maxY;
        protected float m_minX;
        protected float m_minY;
        /// <summary>
        /// Returned by XAfterWhichCurveIsFlat, but no code in this class assigns it.
        /// </summary>
        protected float m_xAfterWhichCurveIsFlat;
        public List<Vector2> Points { get { return m_points; } set { m_points = value; } }
        public bool Loops { get { return m_loops; } set { m_loops = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string XAxisLabel { get { return m_xAxisLabel; } set { m_xAxisLabel = value; } }
        public string YAxisLabel { get { return m_yAxisLabel; } set { m_yAxisLabel = value; } }
        public float X { get { return m_x; } set { m_x = value; } }
        public float MinX { get { return m_minX; } }
        public float MinY { get { return m_minY; } }
        public float MaxX { get { return m_maxX; } }
        public float MaxY { get { return m_maxY; } }
        public float XAfterWhichCurveIsFlat { get { return m_xAfterWhichCurveIsFlat; } }

        public Curve(float[] xValues, float[] yValues)
        {
            Add(xValues, yValues);
        }

        public Curve()
        {
        }

        public void Add(float x, float y)
        {
            Add(new Vector2(x, y));
        }

        public void Add(Vector2 point)
        {
            // An existing x has its y replaced; x order stays the same, so no resort is done, and
            // only min and max y are recomputed.
            int index = IndexOfX(point.x);
            if (index == -1)
            {
                m_points.Add(point);
                Sort();
                SetMaxesAndMins();
            }
            else
            {
                m_points[index] = point;
                SetMinY();
                SetMaxY();
            }
        }

        public void Add(float[] xValues, float[] yValues)
        {
            // Arrays of different lengths add nothing. A repeated x inside the arrays keeps its
            // later y.
            if (xValues.Length != yValues.Length)
            {
                return;
            }
            for (int i = 0; i < xValues.Length; i++)
            {
                Add(xValues[i], yValues[i]);
            }
        }

        protected void Sort() // sort from x low to x high
        {
            m_points = Vector2Sorter.SortAscending(m_points);
        }

        protected int IndexOfX(float x)
        {
            // Matches only on exact float equality, so a near-equal x becomes a separate point.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i].x == x)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the segment with x in [x_i, x_i+1) and returns its start or its end. For points at
        /// x 0, 5 and 10, x = 5 gives 1 (less) or 2 (greater). Any x outside those half-open
        /// segments, including x = 10 or x = 12, gives 0 (less) or the last index (greater).
        /// </summary>
        public int NearestIndex(float x, bool lessFlag)
        {
            for (int i = 0; i < m_points.Count - 1; i++)
            {
                if (m_points[i].x <= x && m_points[i + 1].x > x)
                {
                    if (lessFlag)
                    {
                        return i;
                    }
                    else
                    {
                        return i + 1;
                    }
                }
            }
            if (lessFlag)
            {
                return 0;
            }
            else
            {
                return m_points.Count - 1;
            }
        }

        public float ExtrapolatedDifference(float x1, float x2)
        {
            float y1 = Fx(x1);
            float y2 = Fx(x2);

            // On a sloped part the plain difference of the curve values is enough. The walk below
            // runs only when both x values give the same y.
            if (y1 != y2) // The difference can be determined just from the y value
            {
                return y2 - y1;
            }

            // Given that, we can just use the X values to determine the difference
            bool lessFlag = x2 < x1;
            // Steps from the nearest point toward x2 until it reaches a y that differs, then
            // scales that rise by how far x2 goes toward it. For points (0,0), (10,0) and (20,10)
            // with x1 = 2 and x2 = 4, the walk reaches (20,10), and the result is 10 × 2 / 18 ≈
            // 1.11. If the walk runs off the end, the y values are equal and 0 is returned.
            int pointIndex = NearestIndex(x1, lessFlag);
            Vector2 point = m_points[pointIndex];
            while (y2 == point.y)
            {
                if (lessFlag)
                {
                    pointIndex--;
                }
                else
                {
                    pointIndex++;
                }
                if (pointIndex < 0 || pointIndex >= m_points.Count)
                {
                    break;
                }
                point = m_points[pointIndex];
            }
            float amountToReachChangeOfY = point.x - x1;
            if (amountToReachChangeOfY == 0)
            {
                return 0f;
            }
            float offset = point.y - y1;
            float inputDelta = x2 - x1;
            float multiplier = inputDelta / amountToReachChangeOfY;
            return offset * multiplier;
        }

        public float Fx()
        {
            return Fx(m_x);
        }

        public float Fx(float x)
        {
            // Wrapping maps x into the range by whole widths. With MinX 0 and MaxX 10, x = 23
            // becomes 3 and x = -4 becomes 6. An x exactly at MaxX or MinX is not moved, and a
            // zero-width curve never wraps.
            if (m_loops)
            {
                float inputWidth = MaxX - MinX;
                if (inputWidth > 0)
                {
                    if (x < MinX)
                    {
                        int numExtraLoops = ((int)((MinX - x) / inputWidth)) + 1;
                        x += numExtraLoops * inputWidth;
                    }
                    else if (x > MaxX)
                    {
                        int numExtraLoops2 = ((int)((x - MaxX) / inputWidth)) + 1;
                        x -= numExtraLoops2 * inputWidth;
                    }
                }
            }
            m_x = x;
            for (int i = 0; i < m_points.Count - 1; i++)
            {
                Vector2 pointA = m_points[i];
                Vector2 pointB = m_points[i + 1];
                // Segments entirely left of x are skipped. The first segment that is not skipped
                // either contains x, has x at one end, or lies wholly to the right of x. That last
                // case happens only for the first segment, and x is then extrapolated along it.
                if (pointA.x < x && pointB.x < x)
                {
                    continue;
                }
                if (pointA.x < x && pointB.x > x)
                {
                    return LerpPoints(pointA, pointB, x);
                }
                if (pointA.x == x)
                {
                    return pointA.y;
                }
                if (pointB.x == x)
                {
                    return pointB.y;
                }
                return LerpPoints(pointA, pointB, x);
            }
            // Reached only when x lies past the last point, or when there are fewer than two
            // points. The last segment's line is extended, one point gives a constant value, and
            // no points give 0.
            if (m_points.Count >= 2)
            {
                Vector2 pointA2 = m_points[m_points.Count - 2];
                Vector2 pointB2 = m_points[m_points.Count - 1];
                return LerpPoints(pointA2, pointB2, x);
            }
            if (m_points.Count == 1)
            {
                return m_points[0].y;
            }
            return 0f;
        }

        protected void SetMaxesAndMins()
        {
            SetMinX();
            SetMinY();
            SetMaxX();
            SetMaxY();
        }

        protected void SetMinY()
        {
            // With no points the sentinel stays in place: MinY becomes float.MaxValue, and SetMaxY
            // leaves float.MinValue.
            float num = float.MaxValue;
            foreach (Vector2 point in m_points)
            {
                if (point.y < num)
                {
                    num = point.y;
                }
            }
            m_minY = num;
        }


        protected void SetMaxY()
        {
            float max = float.MinValue;
            foreach (Vector2 point in m_points)
            {
                if (point.y > max)
                {
                    max = point.y;
                }
            }
            m_maxY = max;
        }

        public void SetMaxX()
        {
            if (m_points.Count == 0)
            {
                m_maxX = 0f;
                return;
            }
            // Relies on the list being sorted, so the last point has the largest x and, in
            // SetMinX, the first has the smallest.
            m_maxX = m_points[m_points.Count - 1].x;
        }

        public void SetMinX()
        {
            if (m_points.Count == 0)
            {
                m_minX = 0f;
                return;
            }
            m_minX = m_points[0].x;
        }

        /// <summary>
        /// Evaluates the straight line through both points at any x, inside or outside the segment.
        /// For example, A(0,0) and B(10,20) at x = 15 give a slope of 2 and a result of 20 − (−5 ×
        /// 2) = 30.
        /// </summary>
        public static float LerpPoints(Vector2 pointA, Vector2 pointB, float atPointX)
        {
            float slope = pointB.y - pointA.y;
            float divBy = pointB.x - pointA.x;
            slope /= divBy;
            float dif = pointB.x - atPointX;
            return pointB.y - (dif * slope);
        }
    }
}
