/*
 * Ranks interaction priorities by level first and by a float value second, exposing that order
 * through CompareTo and the relational operators, while equality and hashing require both fields
 * to match.
 */
using System;

namespace Sims3.Gameplay.Interactions
{
	public struct InteractionPriority : IComparable<InteractionPriority>, IEquatable<InteractionPriority>
	{
		public InteractionPriorityLevel Level;
		public float Value;

		/// <summary>
		/// Value defaults to 0, which places this priority below any positive value and above any
		/// negative value at the same level.
		/// </summary>
		public InteractionPriority(InteractionPriorityLevel level)
		{
			Level = level;
			Value = 0f;
		}

		public InteractionPriority(InteractionPriorityLevel level, float value)
		{
			Level = level;
			Value = value;
		}

		/// <summary>
		/// Level decides on its own and Value only breaks ties, so (lower level, 100) still ranks
		/// below (higher level, -5). A NaN Value passes none of the tests and so ties with anything
		/// at its level.
		/// </summary>
		public int CompareTo(InteractionPriority other)
		{
			if (other.Level < Level)
			{
				return 1;
			}
			if (other.Level > Level)
			{
				return -1;
			}
			if (other.Value < Value)
			{
				return 1;
			}
			if (other.Value > Value)
			{
				return -1;
			}
			return 0;
		}

		public bool Equals(InteractionPriority other)
		{
			return Level == other.Level && Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			if (obj is InteractionPriority)
			{
				InteractionPriority interactionPriority = (InteractionPriority)obj;
				return Value == interactionPriority.Value && Level == interactionPriority.Level;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return (int)Level ^ Value.GetHashCode();
		}

		public static bool operator ==(InteractionPriority x, InteractionPriority y)
		{
			return x.Level == y.Level && x.Value == y.Value;
		}

		public static bool operator !=(InteractionPriority x, InteractionPriority y)
		{
			return x.Level != y.Level || x.Value != y.Value;
		}

		public static bool operator >(InteractionPriority x, InteractionPriority y)
		{
			return x.CompareTo(y) > 0;
		}

		public static bool operator >=(InteractionPriority x, InteractionPriority y)
		{
			return x.CompareTo(y) >= 0;
		}

		public static bool operator <(InteractionPriority x, InteractionPriority y)
		{
			return x.CompareTo(y) < 0;
		}

		public static bool operator <=(InteractionPriority x, InteractionPriority y)
		{
			return x.CompareTo(y) <= 0;
		}

		public override string ToString()
		{
			string text = Level.ToString();
			// Positive values get an explicit plus, giving "<level> +1.5". Negative values already
			// carry their own minus sign, and zero shows only the level.
			if (Value > 0f)
			{
				return text + " +" + Value;
			}
			if (Value < 0f)
			{
				return text + " " + Value;
			}
			return text;
		}
	}
}
