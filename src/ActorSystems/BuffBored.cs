/*
 * Buff with no behaviour of its own; both hooks are overridden empty and never call the base
 * class, so base handling does not run.
 */
using Sims3;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.SimIFace;


namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBored : Buff
	{
		public BuffBored(BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
		}
	}
}
