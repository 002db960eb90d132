using System;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Bit flags with bit 0 unused; All is 6, which is Autonomous 2 OR UserDirected 4.
	/// </summary>
	[Flags]
	public enum InteractionsDisabledType
	{
		None = 0x0,
		Autonomous = 0x2,
		UserDirected = 0x4,
		All = 0x6
	}
}
