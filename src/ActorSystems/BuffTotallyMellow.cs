/*
 * Declares a buff with no behavior beyond the base buff. Its two tunable rate multipliers stay
 * private and are read through static properties by code that decays fun and stress while the buff
 * is active.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTotallyMellow : Buff
	{
		
		#region TotallyMellow Buff Tunables

		/// <summary>
		/// At the default of 1.5, stress moves toward zero half again as fast as it would without
		/// the buff.
		/// </summary>
		[Tunable, TunableComment("Stress loss rate multiplier (rate at which it trends toward zero).  This is a multiplier, thus set to 1.0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!.")]
		static float kStressLossMultiplier = 1.5f;
		
		[Tunable, TunableComment("Fun loss rate multiplier (rate at which it trends toward zero).  This is a multiplier, thus set to 1.0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!.")]
		static float kFunLossMultiplier = 1.5f;

		
        /// <summary>
        /// These getters return the current tunable values, so callers pick up any retuning
        /// directly.
        /// </summary>
        public static float FunLossMultiplier { get { return kFunLossMultiplier; } }
        public static float StressLossMultiplier { get { return kStressLossMultiplier; } }
		#endregion

		#region Buff Implementation
		public BuffTotallyMellow(Buff.BuffData info) : 
			base(info)
		{ }
		#endregion
	}
}
