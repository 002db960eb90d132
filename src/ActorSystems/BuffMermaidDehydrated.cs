using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// The dehydration stage for a mature mermaid. At timeout the mermaid dies, or is held at
	/// minimum hydration if it cannot be killed.
	/// </summary>
	public class BuffMermaidDehydrated : Buff
	{
		public BuffMermaidDehydrated(BuffData info)
			: base(info)
		{
		}

      #region Override Methods

      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// don't shouldadd buff if sim is not a mermaid(this can happen when converting a mermaid sim into another sim type
			if (!bm.Actor.SimDescription.IsMatureMermaid)
				return false;

			// Not added again to a mermaid who is already dehydrated or already dying.
			if (OccultMermaid.IsDehydrated(bm.Actor) || bm.Actor.IsDying())
				return false;

			return base.ShouldAdd(bm, axisEffected, moodValue);
		}
		public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
		{
			Sim actor = bm.Actor;
			if (actor.CanBeKilled())
			{
				// Sims that can be killed die at timeout.
				OccultMermaid.DieFromDehydration(actor);
			}
			else
			{
				// keep them at a dehydrated state if they can't die
				actor.Motives.SetValue(CommodityKind.MermaidDermalHydration, Motive.kHydrationMinValueSimWhoCantDehydrate);
			}

			base.OnTimeout(bm, bi, reason);
		}
      #endregion
   }
}
