/*
 * A mooring post variant with no tether effect and an empty pathing footprint name, so its
 * footprint is never toggled; it also allows come-and-see.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class BoatTrailer : MooringPost
	{
		protected override void StartTetherEffect()
		{
		}
		protected override void StopTetherEffect()
		{
		}
		public override string GetPathingFootprintName()
		{
			return "";
		}
		public override bool ShouldComeAndSeeBeAllowed()
		{
			return true;
		}
	}
}
