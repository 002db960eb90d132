/*
 * Handles a Sim caught cheating. Adding the buff removes five listed buffs and lowers the Sim's
 * academic performance motive by a tunable amount.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffCaughtCheating : Buff
	{
		#region Constructor

		public BuffCaughtCheating(Buff.BuffData info)
			: base(info)
		{
		}

		#endregion // Constructor

		#region Overrides

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// These five buffs are removed first, so none of them stays active alongside this one.
			bm.RemoveElement(BuffNames.StolenTestAnswers);
			bm.RemoveElement(BuffNames.GotAwayWithIt);
			bm.RemoveElement(BuffNames.CheatSheet);
			bm.RemoveElement(BuffNames.GeniusIQ);
			bm.RemoveElement(BuffNames.HerbWonderpetal);

			// This subtracts kAcademicPerformanceRemoved (10 by default) from the current academic
			// performance value.
			bm.Actor.Motives.SetValue(CommodityKind.AcademicPerformance, bm.Actor.Motives.GetValue(CommodityKind.AcademicPerformance) - kAcademicPerformanceRemoved);
		}

		#endregion // Overrides

		/// <summary>
		/// The amount is subtracted on every OnAddition call. travelReaddition is not checked, so a
		/// re-addition subtracts it again.
		/// </summary>
		[Tunable, TunableComment("Amount of academic performance motive to remove when this buff is applied")]
		public static float kAcademicPerformanceRemoved = 10.0f;
	}
}
