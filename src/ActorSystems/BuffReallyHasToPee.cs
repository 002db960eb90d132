/*
 * Escalated bladder warning: schedules a high-priority distress idle and, for Sims who are not
 * pets, runs the same potty-training check as BuffHasToPee.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffReallyHasToPee : Buff
	{
		public BuffReallyHasToPee(Buff.BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			bm.Actor.IdleManager.ScheduleIdle(GetDistressIdlePriority(bi.mTimeoutCount), bi);
			if (!actor.IsPet)
			{
				BuffHasToPee.ToddlerPeeSelf(bm, true);
			}
		}
		/// <summary>
		/// Returns DistressHigh whatever the timeout count passed in.
		/// </summary>
		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			return IdleAnimationPriority.DistressHigh;
		}
	}
}
