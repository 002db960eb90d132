/*
 * Holds fixed per-level settings for random customer jobs: job ids and job counts, each with its
 * own weight array, plus cooldown and spawn-window times. Values are set once by the internal
 * constructor and exposed as readonly fields. The arrays are stored by reference with no null or
 * length check.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Careers
{
	[Persistable(false)]
	public class OccupationLevelStaticData
	{
		public readonly JobId[] RandomCustomerJobIds;

		public readonly int[] RandomCustomerJobIdWeights;

		public readonly int[] RandomJobCounts;

		public readonly int[] RandomJobCountWeights;

		public readonly float RandomJobCooldownTime;

		public readonly float RandomJobSpawnDurationFromStartTime;

		public readonly float RandomJobSpawnDurationCap;

		internal OccupationLevelStaticData(JobId[] randomCustomerJobIds, int[] randomCustomerJobIdWeights, int[] randomJobCounts, int[] randomJobCountWeights, float randomJobCooldownTime, float randomJobSpawnDurationFromStartTime, float randomJobSpawnDurationCap)
		{
			RandomCustomerJobIds = randomCustomerJobIds;
			RandomCustomerJobIdWeights = randomCustomerJobIdWeights;
			RandomJobCounts = randomJobCounts;
			RandomJobCountWeights = randomJobCountWeights;
			RandomJobCooldownTime = randomJobCooldownTime;
			RandomJobSpawnDurationFromStartTime = randomJobSpawnDurationFromStartTime;
			RandomJobSpawnDurationCap = randomJobSpawnDurationCap;
		}
	}
}
