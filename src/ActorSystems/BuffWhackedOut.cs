/*
 * Adds the WhackedOut motive while this buff is active and removes it when the buff goes, skipping
 * both steps when the actor or its motives are null.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffWhackedOut : Buff
	{
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			if (actor != null)
			{
				Motives motives = actor.Motives;
				if (motives != null)
				{
					actor.Motives.CreateMotive(CommodityKind.WhackedOut);
				}
			}
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			Sim actor = bm.Actor;
			if (actor != null)
			{
				Motives motives = actor.Motives;
				if (motives != null)
				{
					// Mirrors OnAddition so the motive doesn't outlive the buff.
					actor.Motives.RemoveMotive(CommodityKind.WhackedOut);
				}
			}
		}
		public BuffWhackedOut(Buff.BuffData info) : base(info)
		{
		}
	}
}
