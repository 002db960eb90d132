/*
 * A water mooring post whose only change from the base is the tether effect name, which
 * StartTetherEffect passes to VisualEffect.Create when a boat is parked.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class MooringPostWater : MooringPost
	{
		private static string kTetherEffectName = "ep10MooringPost";
		protected override string TetherEffectName
		{
			get
			{
				return MooringPostWater.kTetherEffectName;
			}
		}
	}
}
