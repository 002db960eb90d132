/*
 * Adds to the general piecewise curve an inverse lookup that finds an x giving a wanted y,
 * choosing the candidate nearest a given x. It also adds two helpers that support motive decay:
 * one appends a point at x = 24 that copies the last y, and one builds a curve of per-segment
 * decay slopes laid out as near-flat steps.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Autonomy
{
    public class MotiveSatisfactionCurve : Sims3.Gameplay.Utilities.Curve
    {
        public MotiveSatisfactionCurve(float[] xValues, float[] yValues)
            : base(xValues, yValues)
        {
        }

        public MotiveSatisfactionCurve()
        {
        }

        /// <summary>
        /// Each segment whose y rises strictly across yValue gives an interpolated x, and the
        /// candidate nearest xValue is kept. For example, with points (0,0) and (10,100), yValue 50
        /// and xValue 3, the code gets t = 0.5 and returns x 5. An exact hit sets closestYValue to
        /// 0, so afterwards an endpoint wins only if its y equals yValue exactly and it is closer
        /// in x. With fewer than two points the loop never runs and MinX is returned.
        /// </summary>
        public float TrySetXToValueForY(float xValue, float yValue)
        {
            float bestDiffX = float.MaxValue;
            float closestYValue = float.MaxValue;
            float foundX = MinX;

            for (int i = 0; i < m_points.Count - 1; i++)
            {
                Vector2 pointA = m_points[i];
                Vector2 pointB = m_points[i + 1];
                if (pointA.y < yValue && pointB.y > yValue)
                {
                    // Calculate what x should be to produce the value
                    float t = (yValue - pointA.y) / (pointB.y - pointA.y);
                    // Each interpolation writes m_x, so the curve's stored x ends at the last
                    // interpolated value, not necessarily at the returned one.
                    m_x = pointA.x + (t * (pointB.x - pointA.x));

                    // Check if this value of x is greater or less than we need.
                    float diff = Math.Abs(m_x - xValue);
                    if (diff < bestDiffX)
                    {
                        bestDiffX = diff;
                        foundX = m_x;
                        closestYValue = 0;
                    }
                }
                else
                {
                    // Segments that fall across yValue, and segments that miss it, are handled
                    // here. The endpoint with the smallest y distance is chosen, and ties go to
                    // the one nearer in x.
                    float ay = Math.Abs(pointA.y - yValue);
                    float by = Math.Abs(pointB.y - yValue);

                    float ax = Math.Abs(pointA.x - xValue);
                    float bx = Math.Abs(pointB.x - xValue);

                    if (ay <= closestYValue)
                    {
                        if ((ay < closestYValue) || (ax < bestDiffX))
                        {
                            closestYValue = ay;
                            bestDiffX = ax;
                            foundX = pointA.x;
                        }
                    }

                    if (by <= closestYValue)
                    {
                        if ((by < closestYValue) || (bx < bestDiffX))
                        {
                            closestYValue = by;
                            bestDiffX = bx;
                            foundX = pointB.x;
                        }
                    }
                }
            }
            return foundX;
        }
        #region AutonomyContextServices

        // Adding a point at the default "far point" of 24 hours keeps the decay table from having a huge step after a certain number of hours.
        internal void AddPointFor24Hours()
        {
            // Copies the last point's y to x = 24; this needs at least one point, and an existing
            // x = 24 is replaced.
            Vector2 lastPoint = m_points[m_points.Count - 1];
            lastPoint.x = 24f;
            Add(lastPoint);
        }

        /// <summary>
        /// For each segment the code emits two points carrying the slope: one at the segment's
        /// start and one 0.01 before its end. Slope is recomputed only when y drops, so a flat or
        /// rising segment repeats the previous slope, starting from 0. For example, points (0,100),
        /// (4,60) and (24,60) give slope -10 from 0 to 3.99, and -10 again from 4 to 23.99 and at
        /// 24.
        /// </summary>
        internal Sims3.Gameplay.Utilities.Curve GetMotiveDecayCurve()
        {
            Sims3.Gameplay.Utilities.Curve curve = new Sims3.Gameplay.Utilities.Curve();
            Vector2 pointA = new Vector2();
            Vector2 pointB = new Vector2();
            float width = 0f;
            float height = 0f;
            float slope = 0f;
            for (int i = 0; i < m_points.Count - 1; i++)
            {
                pointA = m_points[i];
                pointB = m_points[i + 1];
                width = pointB.x - pointA.x;
                if (pointB.y - pointA.y < 0f)
                {
                    height = pointB.y - pointA.y;
                    slope = height / width;
                }
                curve.Add(new Vector2(pointA.x, slope));
                curve.Add(new Vector2(pointB.x - 0.01f, slope));
            }
			// Closes the last step at the final point's x so the curve covers the whole range.
			curve.Add(new Vector2(pointB.x, slope));
			curve.Loops = Loops;
            return curve;
        }
        #endregion
    }

}
