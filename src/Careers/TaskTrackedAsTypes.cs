/*
 * Task progress kinds: either a count out of a total, or a check mark.
 */
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Careers
{
	public enum TaskTrackedAsTypes
	{
		CountOutOfTotal,
		CheckMark
	}
}
