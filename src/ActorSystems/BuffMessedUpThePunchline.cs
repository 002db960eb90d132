/*
 * Makes the messed up the punchline buff exclusive with foot in mouth, missed the opportune moment
 * and accidental compliment. It removes those three from the Sim when it is added.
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
	public class BuffMessedUpThePunchline : Buff
	{
		#region Constructor

		 public BuffMessedUpThePunchline(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// The three rival buffs are cleared before base.OnAddition runs. Each rival removes
			// this buff in turn when it is added.
			bm.RemoveElement(BuffNames.FootInMouth);
			bm.RemoveElement(BuffNames.MissedTheOpportuneMoment);
			bm.RemoveElement(BuffNames.AccidentalCompliment);
			base.OnAddition(bm, bi, travelReaddition);
		}
	}
}
