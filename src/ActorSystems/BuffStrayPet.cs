/*
 * Ties a stray-pet motive and a "Stray Pet" conversation topic to the buff's lifetime, adding them
 * on addition and removing them on removal; when the buff times out, the sim is sent home.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffStrayPet : Buff
	{
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			// Created before the base OnAddition runs, and removed in OnRemoval before the base
			// removal runs.
			actor.Motives.CreateMotive(CommodityKind.BeStrayPet);
			ActiveTopic.AddToSim(actor, "Stray Pet");
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			Sim actor = bm.Actor;
			actor.Motives.RemoveMotive(CommodityKind.BeStrayPet);
			ActiveTopic.RemoveTopicFromSim(actor, "Stray Pet");
			base.OnRemoval(bm, bi);
		}
		public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
		{
			Sim.MakeSimGoHome(bm.Actor, false);
		}
		public BuffStrayPet(Buff.BuffData info) : base(info)
		{
		}
	}
}
