/*
 * Clears the good-nectar buff whenever the bad-nectar buff is added, so the two never stand
 * together on one sim.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBadNectar : Buff
	{
		public BuffBadNectar(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.RemoveElement(BuffNames.GoodNectar);
		}
	}
}
