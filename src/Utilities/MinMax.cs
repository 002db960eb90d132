/*
 * A float interval, [0, 1] by default, giving its midpoint, width, random samples, clamping and
 * normalization. No check keeps Min at or below Max. With Min equal to Max, the two fraction
 * methods divide by zero and give infinity or NaN.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Utilities
{
	public class MinMax
	{
		/// <summary>
		/// One shared generator, seeded from clock ticks, serves every instance.
		/// </summary>
		public static Random rand = new Random((int)DateTime.Now.Ticks);
		float m_min;
		public float Min
		{
			get { return m_min; }
			set { m_min = value; }
		}
		float m_max = 1.0f;
		public float Max
		{
			get { return m_max; }
			set { m_max = value; }
		}
		public float Mid
		{
			// For example, Min 2 and Max 6 give Mid 4 and Range 4.
			get { return (m_max - m_min) / 2.0f + m_min; }
		}
		public float Range
		{
			get { return m_max - m_min; }
		}
		public MinMax(float min, float max)
		{
			m_min = min;
			m_max = max;
		}
		public MinMax()
		{
		}
		public float GetRandom()
		{
			// NextDouble lies in [0, 1), so the result lies in [Min, Max).
			return ((float)rand.NextDouble() * this.Range) + m_min;
		}
		public void AssureInBounds(ref float number)
		{
			if (number > m_max)
			{
				number = m_max;
			}
			else if (number < m_min)
			{
				number = m_min;
			}
		}
		public bool IsInBounds(float number)
		{
			if (number > m_max || number < m_min)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		public float GetFractionOfMinMax(float number)
		{
			// Maps Min to 0 and Max to 1; for example, 5 within [2, 6] gives 0.75.
			return ((number - m_min) / this.Range);
		}
		
		public float GetFractionOfRange(float span)
		{
			// Treats span as a width, not a position; for example, 2 within [2, 6] gives 0.5.
			return (((float)span) / this.Range);
		}
	}
}
