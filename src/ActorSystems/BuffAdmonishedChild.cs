/*
 * Ties the AdmonishedChild motive to this buff's lifetime: adding the buff creates the motive on
 * the Sim, and removing the buff removes that motive again.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAdmonishedChild : Buff
	{
		public BuffAdmonishedChild(BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.Motives.CreateMotive(CommodityKind.AdmonishedChild);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.Actor.Motives.RemoveMotive(CommodityKind.AdmonishedChild);
		}
	}
}
