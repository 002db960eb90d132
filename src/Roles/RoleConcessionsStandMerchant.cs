/*
 * Dresses a location merchant in a season-dependent concession cashier outfit and keeps the Sim
 * from acting autonomously while the role runs. StartRole and EndRole wrap the base merchant
 * behaviour in a matched pair of autonomy-disable calls, and UniformKey builds the outfit resource
 * key from the Sim's age, gender and the current season.
 */
using Sims3.Gameplay;
using Sims3.UI.Controller;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Seasons;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Roles
{
	public class RoleConcessionsStandMerchant : RoleLocationMerchant
	{
		public RoleConcessionsStandMerchant()
		{
		}

		public RoleConcessionsStandMerchant(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{
		}

		protected override void StartRole()
		{
			// The outfit is invalidated before the base start runs, so the uniform key is computed
			// again for the Sim's current age, gender and season.
			InvalidateOutfit();
			base.StartRole();
			Sim createdSim = mSim.CreatedSim;
			if (createdSim != null)
			{
				// This is an increment, so it must be balanced by the single decrement in EndRole,
				// or the Sim stays non-autonomous.
				createdSim.Autonomy.IncrementAutonomyDisabled();
			}
		}

		protected override void EndRole()
		{
			Sim createdSim = mSim.CreatedSim;
			if (createdSim != null)
			{
				createdSim.Autonomy.DecrementAutonomyDisabled();
			}
			base.EndRole();
		}

		protected override ResourceKey UniformKey()
		{
			// Without a Sim or a role-giving object there is no uniform, and the invalid key is
			// returned.
			if (mSim == null || RoleGivingObject == null)
			{
				return ResourceKey.kInvalidResourceKey;
			}
			string outfitNameForSeason = GetOutfitNameForSeason();
			return ResourceKey.CreateOutfitKeyFromProductVersion(outfitNameForSeason, ProductVersion.EP8);
		}

		private string GetOutfitNameForSeason()
		{
			// For example, an elder female with seasons disabled gives
			// "ef_role_festivalConcessionCashierSummer".
			string text = (mSim.Elder ? "e" : "a");
			text = text + (mSim.IsFemale ? "f" : "m");
			text += "_role_festivalConcessionCashier";
			return text + (SeasonsManager.Enabled ? SeasonsManager.CurrentSeason.ToString() : "Summer");
		}
	}
}
