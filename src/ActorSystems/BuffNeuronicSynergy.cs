/*
 * Declares a buff with no behavior beyond the base buff. Its three tunable rate modifiers stay
 * private and are exposed through read-only static properties, so other gameplay code can apply
 * one as a multiplier and two as additive bonuses while the buff is active.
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
	public class BuffNeuronicSynergy : Buff
	{
		
		#region NeuronicSynergy Buff Tunables

		/// <summary>
		/// At the default of 1.5, meditation progresses half again as fast. For example, a
		/// 60-minute focus time at the plain rate takes about 40 minutes.
		/// </summary>
		[Tunable, TunableComment("Meditation speed increase (to achieve Meditative Focus more quickly).  This is a multiplier so set to 1.0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!")]
		static float kMultiplierToSpeedUpMeditation = 1.5f;

		[Tunable, TunableComment("Skill gain rate increase (to learn skills more quickly).  This is an adder so set to 0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!")]
		static float kSkillGainRateModifier = .5f;

		[Tunable, TunableComment("Homework completion rate increase (similar to the increase one gets from doing homework in a library).  This is an adder, not a multiplier, thus set to 0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!.")]
		static float kHomeworkCompletionRateModifier = .5f;

		/// <summary>
		/// These getters return the current tunable values, so a retuned value takes effect without
		/// any code change in the callers.
		/// </summary>
		public static float MultiplierToSpeedUpMeditation { get { return kMultiplierToSpeedUpMeditation; } }
		public static float SkillGainRateModifier { get { return kSkillGainRateModifier; } }
		public static float HomeworkCompletionRateModifier { get { return kHomeworkCompletionRateModifier; } }
		#endregion

		#region Buff Implementation
		public BuffNeuronicSynergy(Buff.BuffData info) : 
			base(info)
		{ }
		#endregion
	}
}
