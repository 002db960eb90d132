/*
 * Negligent buff that schedules a medium-priority distress idle each time it is added and disposes
 * its instance when it is removed. Its instance carries a list of missed Sims that nothing in this
 * class fills or reads.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffNegligent : Buff
	{
		public BuffNegligent(BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceNegligent(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			// Fixed, whatever the remaining timeout.
			return IdleAnimationPriority.DistressMedium;
		}

		public class BuffInstanceNegligent : BuffInstance
		{
			/// <summary>
			/// Starts empty for each new instance; a clone also gets a fresh empty list, because
			/// only the base fields are copied.
			/// </summary>
			public List<SimDescription> MissedSims = new List<SimDescription>();

			public BuffInstanceNegligent()
			{
			}

			public BuffInstanceNegligent(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceNegligent(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				base.Dispose(bm);
			}
		}
	}
}
