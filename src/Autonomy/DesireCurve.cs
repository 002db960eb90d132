/*
 * Represents a piecewise-linear curve through an array of points and answers value, slope, change
 * and area queries on it. Initialize precomputes one slope per segment, and GetYFromX, GetDYFromDX
 * and SlopeAt reuse those slopes. Lookups assume the points are in ascending x order, and the
 * curve is flat before its first point and after its last. Delta walks two curves together through
 * MergeRecord cursors and builds a new curve that is the scaled difference of the two, treating
 * each curve as zero outside its own range.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Our basic curve definition
	/// </summary>
	public class DesireCurve
	{
		private Vector2[] mPoints;

		/// <summary>
		/// mDYDX[i] is the slope from point i to point i+1. The last entry is 0, and so is any
		/// segment whose two points share an x, so a vertical step adds no slope.
		/// </summary>
		private float[] mDYDX;

		public DesireCurve(Vector2[] points)
		{
			this.Initialize(points);
		}

		private void Initialize(Vector2[] points)
		{
			this.mPoints = points;
			this.mDYDX = new float[this.mPoints.Length];
			for (int i = 0; i < this.mPoints.Length; i++)
			{
				if (i < this.mPoints.Length - 1)
				{
					if (this.mPoints[i + 1].x == this.mPoints[i].x)
					{
						this.mDYDX[i] = 0f;
					}
					else
					{
						this.mDYDX[i] = (this.mPoints[i + 1].y - this.mPoints[i].y) / (this.mPoints[i + 1].x - this.mPoints[i].x);
					}
				}
				else
				{
					this.mDYDX[i] = 0f;
				}
			}
		}

		/// <summary>
		/// Builds a ramp: flat at y1 from x=-100 to x1, straight up or down to (x2,y2), then flat
		/// to x=100. For (0,0,1,1), GetYFromX(0.5) is 0.5 and GetYFromX(5) is 1.
		/// </summary>
		public DesireCurve(float x1, float y1, float x2, float y2)
		{
			const float HUGE = 100f;
			Vector2[] vectors = new Vector2[4];
			vectors[0].x = -HUGE;
			vectors[0].y = y1;
			vectors[1].x = x1;
			vectors[1].y = y1;
			vectors[2].x = x2;
			vectors[2].y = y2;
			vectors[3].x = HUGE;
			vectors[3].y = y2;
			this.Initialize(vectors);
		}

		/// <summary>
		/// Below the first x this returns the first y, and at or past the last x it returns the
		/// last y. An empty point array makes the indexing throw, which yields 0.
		/// </summary>
		public float GetYFromX(float x)
		{
			try
			{
				if (x < this.mPoints[0].x)
				{
					return this.mPoints[0].y;
				}
				for (int i = 1; i < this.mPoints.Length; i++)
				{
					if (x < this.mPoints[i].x)
					{
						int num = i - 1;
						float num2 = this.mPoints[num].y + this.mDYDX[num] * (x - this.mPoints[num].x);
						return num2;
					}
				}
				return this.mPoints[this.mPoints.Length - 1].y;
			}
			catch (System.Exception)
			{
				return 0f;
			}
		}

		/// <summary>
		/// For each segment inside [min(x,x+dx), max(x,x+dx)], adds the slope times the overlap,
		/// which gives y(x+dx) - y(x). For points (0,0),(1,1),(2,1) with x=0.5 and dx=1, segment 0
		/// adds 1*(1-0.5)=0.5 and segment 1 adds 0, so the result is 0.5. Parts outside the curve's
		/// range add nothing.
		/// </summary>
		public float GetDYFromDX(float x, float dx)
		{
			if (this.mPoints.Length == 0)
			{
				return 0f;
			}
			float num = 0f;
			float num2 = x + dx;
			float num3 = System.Math.Min(x, num2);
			float num4 = System.Math.Max(x, num2);
			float num5 = this.mPoints[0].x;
			int num6 = this.mPoints.Length - 1;
			for (int i = 0; i < num6; i++)
			{
				float num7 = num5;
				num5 = this.mPoints[i + 1].x;
				if (num3 <= num7)
				{
					if (num4 <= num7)
					{
						break;
					}
					if (num4 <= num5)
					{
						num += this.mDYDX[i] * (num4 - num7);
						break;
					}
					num += this.mDYDX[i] * (num5 - num7);
				}
				else if (num3 < num5)
				{
					if (num4 <= num5)
					{
						num += this.mDYDX[i] * (num4 - num3);
						break;
					}
					num += this.mDYDX[i] * (num5 - num3);
				}
			}
			// The sum is always taken from left to right, so a negative dx needs it negated.
			if (dx > 0f)
			{
				return num;
			}
			return -num;
		}

		public float SlopeAt(float x)
		{
			if (x < this.mPoints[0].x)
			{
				return 0f;
			}
			for (int i = 1; i < this.mPoints.Length; i++)
			{
				float x2 = this.mPoints[i].x;
				if (x <= x2)
				{
					// At an interior breakpoint the slopes on both sides are averaged. At the last
					// point the right-hand slope is the stored 0, so the result is half the final
					// segment's slope.
					if (x == x2)
					{
						return (this.mDYDX[i - 1] + this.mDYDX[i]) * 0.5f;
					}
					return this.mDYDX[i - 1];
				}
			}
			return 0f;
		}

		/// <summary>
		/// Sums trapezoids to get the signed area between the curve and y=0 over its x range;
		/// stretches with negative y subtract from it.
		/// </summary>
		public float RegionUnder()
		{
			float num = 0f;
			int num2 = this.mPoints.Length;
			for (int i = 0; i + 1 < num2; i++)
			{
				Vector2 vector = this.mPoints[i];
				Vector2 vector2 = this.mPoints[i + 1];
				float num3 = vector2.x - vector.x;
				float num5 = (vector2.y + vector.y) * 0.5f;
				num += num3 * num5;
			}
			return num;
		}

		public float RegionUnderHeightSquared()
		{
			float num = 0f;
			int num2 = this.mPoints.Length;
			for (int i = 0; i + 1 < num2; i++)
			{
				Vector2 vector = this.mPoints[i];
				Vector2 vector2 = this.mPoints[i + 1];
				num += DesireCurve.AreaHeightSquared(vector.x, vector.y, vector2.x, vector2.y);
			}
			return num;
		}

		/// <summary>
		/// Gives the exact integral of y squared over one straight segment: width times
		/// (y0²+y0·y1+y1²)/3. For width 1, y0=0 and y1=3 it gives 3.
		/// </summary>
		private static float AreaHeightSquared(float x0, float y0, float x1, float y1)
		{
			return (x1 - x0) * (y0 * (y0 + y1) + y1 * y1) * 0.333333343f;
		}

		/// <summary>
		/// Produces scaleA*a - scaleB*b at every x where either curve has a point, moving both
		/// cursors in x order. Each cursor reports its first and last points twice, once with y 0
		/// and once with its value, so the result steps where a curve starts or ends. The first
		/// item produced is dropped. The loop also stops before adding the item whose moves finish
		/// both cursors.
		/// </summary>
		private static DesireCurve Delta(DesireCurve a, DesireCurve b, float scaleA, float scaleB)
		{
			DesireCurve.MergeRecord merge1 = new DesireCurve.MergeRecord(a, scaleA);
			DesireCurve.MergeRecord merge2 = new DesireCurve.MergeRecord(b, scaleB);
			List<Vector2> list = new List<Vector2>(merge1.Length + merge2.Length);
			bool flag = true;
			while (true)
			{
				Vector2 nextPoint = merge1.NextPoint;
				Vector2 nextPoint2 = merge2.NextPoint;
				Vector2 item;
				if (nextPoint.x < nextPoint2.x)
				{
					item = nextPoint;
					// Only a has a point at this x, so b's value here is interpolated from its
					// current segment.
					item.y -= merge2.Evaluate(item.x);
					merge1.MoveNext();
				}
				else if (nextPoint2.x < nextPoint.x)
				{
					item = nextPoint2;
					item.y = merge1.Evaluate(item.x) - item.y;
					merge2.MoveNext();
				}
				else
				{
					item = nextPoint;
					item.y -= nextPoint2.y;
					merge1.MoveNext();
					merge2.MoveNext();
				}
				bool flag2 = merge1.Done && merge2.Done;
				if (flag2)
				{
					break;
				}
				if (!flag)
				{
					list.Add(item);
				}
				else
				{
					flag = false;
				}
			}
			return new DesireCurve(list.ToArray());
		}

		public DesireCurve Distance(DesireCurve other, float scale, float otherScale)
		{
			return DesireCurve.Delta(this, other, scale, otherScale);
		}

		public float MinX
		{
			get
			{
				return this.mPoints[0].x;
			}
		}

		public float MaxX
		{
			get
			{
				return this.mPoints[this.mPoints.Length - 1].x;
			}
		}

		public float MinY
		{
			get
			{
				return this.mPoints[0].y;
			}
		}

		public float MaxY
		{
			get
			{
				return this.mPoints[this.mPoints.Length - 1].y;
			}
		}

		public Vector2[] Points
		{
			get
			{
				return this.mPoints;
			}
		}

		/// <summary>
		/// Cursor over one curve's points for Delta, holding the scale applied to their y values.
		/// </summary>
		private class MergeRecord
		{
			private IndexState mState;

			private Vector2[] mPoints;

			private int mNumPoints;

			private int mIndex;

			private float mScale;

			public MergeRecord(DesireCurve curve, float scale)
			{
				this.mPoints = curve.mPoints;
				this.mNumPoints = this.mPoints.Length;
				// Index -1 with state Before means point 0 comes next but has not been entered
				// yet. In the Before and Last states the cursor reports y 0; in InRange it reports
				// the scaled value.
				this.mIndex = -1;
				this.mScale = scale;
				if (this.mNumPoints > 0)
				{
					this.mState = IndexState.Before;
				}
				else
				{
					this.mState = IndexState.After;
				}
			}

			public float Evaluate(float input)
			{
				if (this.mState == IndexState.InRange)
				{
					Vector2 vector = this.mPoints[this.mIndex];
					Vector2 vector2 = this.mPoints[this.mIndex + 1];
					return this.mScale * MathHelpers.LinearInterpolate(vector.x, vector2.x, vector.y, vector2.y, input);
				}
				return 0f;
			}

			/// <summary>
			/// Gets the next point in the curve
			/// </summary>
			public Vector2 NextPoint
			{
				get
				{
					if (this.mState != IndexState.After && this.mIndex + 1 < this.mNumPoints)
					{
						Vector2 result = this.mPoints[this.mIndex + 1];
						if (this.mState == IndexState.InRange)
						{
							result.y *= this.mScale;
						}
						else
						{
							result.y = 0f;
						}
						return result;
					}
					return Vector2.Invalid;
				}
			}

			public void MoveNext()
			{
				switch (this.mState)
				{
					case IndexState.Before:
						{
							if (this.mNumPoints > 1)
							{
								this.mState = IndexState.InRange;
							}
							else
							{
								this.mState = IndexState.After;
							}
							break;
						}
					case IndexState.InRange:
						{
							// Advances to the next segment while one remains. At the final point
							// the cursor enters Last instead, so that point is reported once more
							// with y 0.
							if (this.mIndex + 2 < this.mNumPoints)
							{
								this.mIndex = this.mIndex + 1;
							}
							else
							{
								this.mState = IndexState.Last;
							}
							break;
						}
					case IndexState.Last:
					case IndexState.After:
						{
							this.mState = IndexState.After;
							break;
						}
				}
			}

			public bool Done
			{
				get
				{
					return this.mState == IndexState.After;
				}
			}

			public int Length
			{
				get
				{
					return this.mNumPoints;
				}
			}

			private enum IndexState
			{
				Before = 0,
				InRange = 1,
				Last = 2,
				After = 3,
			}
		}
	}
}
