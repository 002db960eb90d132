/*
 * When this buff times out on a genie, the genie's magic points are restored; sims without an
 * OccultGenie entry are left unchanged.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffGenieMagicPower : Buff
	{

		public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
		{
			Sim actor = bm.Actor;
			// A timeout arriving for a buff manager with no actor is ignored.
			if (actor == null)
			{
				return;
			}
			OccultGenie occultGenie = actor.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
			if (occultGenie != null)
			{
				occultGenie.MagicPoints.RestorePoints();
			}
		}
		public BuffGenieMagicPower(Buff.BuffData info) : base(info)
		{
		}
	}
}
