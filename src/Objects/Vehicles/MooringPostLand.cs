/*
 * A land mooring post that differs from the base only in the name of the tether visual effect
 * started between the post and its parked boat.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class MooringPostLand : MooringPost
	{
		private static string kTetherEffectName = "ep10MooringPostLand";
		protected override string TetherEffectName
		{
			get
			{
				return MooringPostLand.kTetherEffectName;
			}
		}
	}
}
