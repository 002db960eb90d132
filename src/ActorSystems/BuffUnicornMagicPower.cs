/*
 * Restores a unicorn's magic points when this buff times out; actors without an OccultUnicorn
 * entry are unaffected.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffUnicornMagicPower : Buff
	{
		public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
		{
			Sim actor = bm.Actor;
			// A timeout with no actor is ignored.
			if (actor == null)
			{
				return;
			}
			// The as-cast gives null unless the result is an OccultUnicorn.
			OccultUnicorn occultUnicorn = actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
			if (occultUnicorn != null)
			{
				occultUnicorn.MagicPoints.RestorePoints();
			}
		}
		public BuffUnicornMagicPower(Buff.BuffData info) : base(info)
		{
		}
	}
}
