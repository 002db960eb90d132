/*
 * Supplies a classic spiral staircase whose environment tuning comes from its own tunable static
 * motive instead of any shared value.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public class StaircaseSpiralClassic : StaircaseSpiral
	{

		[Tunable]
		private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

		#region Methods
		public override GameObject.EnvironmentMotive EnvironmentTuning
		{
			get
			{
				return kEnvironmentTuning;
			}
		}
		#endregion
	}
}
