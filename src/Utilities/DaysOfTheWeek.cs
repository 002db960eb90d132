/*
 * Days are single bits from Sunday (1) to Saturday (64), so they combine.
 */
using System;

namespace Sims3.Gameplay.Utilities
{
	[Flags]
	public enum DaysOfTheWeek
	{
		None = 0,
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 0x10,
		Friday = 0x20,
		Saturday = 0x40,
		/// <summary>
		/// -1 sets every bit, so All contains each day; Any is the same value.
		/// </summary>
		All = -1,
		Any = All
	}
}
