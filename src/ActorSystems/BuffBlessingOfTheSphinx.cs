/*
 * Makes the sphinx blessing guard against fear and the mummy's curse. Adding it strips either buff
 * if the sim has it, and while it is active ShouldBlock returns true for both.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.Controller;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBlessingOfTheSphinx : Buff
	{
		public BuffBlessingOfTheSphinx(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			if (bm.HasElement(BuffNames.Fear))
			{
				bm.RemoveElement(BuffNames.Fear);
			}
			if (bm.HasElement(BuffNames.MummysCurse))
			{
				bm.RemoveElement(BuffNames.MummysCurse);
			}
		}
		/// <summary>
		/// Returns true for Fear or MummysCurse, and leaves every other buff to the base rule.
		/// </summary>
		public override bool ShouldBlock(Buff b)
		{
			return b.BuffGuid == BuffNames.Fear || b.BuffGuid == BuffNames.MummysCurse || base.ShouldBlock(b);
		}
	}
}
