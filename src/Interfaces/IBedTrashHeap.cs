/*
 * Tuning for a trash heap bed: a net worth threshold for autonomous use and a scoring multiplier.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBedTrashHeap
	{
		int NetWorthThresholdForAutonomousUse
		{
			get;
		}

		float ScoringMultiplierForNonPoorOrSlobSims
		{
			get;
		}
	}
}
