/*
 * Defines a buff whose homework, reading and meditation tunables are read elsewhere through static
 * properties. The one effect it applies itself is on martial arts skill gain: while the buff is
 * active it adds (multiplier - 1) to the Sim's modifier, and removal subtracts the same amount.
 */
using System;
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
	public class BuffZen : Buff
	{
		
		#region Zen Buff Tunables
		[Tunable, TunableComment("Range: Additive float multiplier.  Description:  Increased rate of completing homework if the Sim has Zen buff.")]
		static float kZenHomeworkRateMultiplier = 1.0f;

		[Tunable, TunableComment("Range: Positive floats.  Description:  Marital Arts Skill Gain increase when sim has buff")]
		private static float kMartialArtsSkillMultiplier = 1.0f;

        /// <summary>
        /// The TunableComment allows only 0 to 1, so this value shortens meditation timing; at
        /// 0.75, a 40-minute meditation becomes 30 minutes.
        /// </summary>
        [Tunable, TunableComment("Tunable for meditation timing is multiplied with this tunable. Positive float. Range: [0, 1]. Initial GPE Default: 0.75f")]
        static float kMultiplierToSpeedUpMeditation = 0.75f;

		[Tunable, TunableComment("Range: Additive float multiplier.  Description:  Bonus number of pages sim can read per minute")]
		static float kZenReadPPMBonus = 1.0f;

		public static float ZenHomeworkRateMultiplier { get { return kZenHomeworkRateMultiplier; } }
		public static float ZenReadPPMBonus { get { return kZenReadPPMBonus; } }
		public static float MultiplierToSpeedUpMeditation { get { return kMultiplierToSpeedUpMeditation; } }
		#endregion

		#region Buff Implementation


		public BuffZen(Buff.BuffData info) : 
			base(info)
		{ }

			/// <summary>
			/// At the default of 1.0 the adjustment is zero. With 1.5, addition adds 0.5 and
			/// removal adds -0.5. Addition and removal must stay paired so the modifier returns to
			/// its starting value.
			/// </summary>
			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.MartialArts, kMartialArtsSkillMultiplier - 1.0f);
		}
        
		/// <summary>
		/// Recomputes the amount from the current tunable value, which matches the amount added
		/// only if the tunable is unchanged in between.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.MartialArts, -(kMartialArtsSkillMultiplier - 1.0f));
		}
		#endregion
	}
}
