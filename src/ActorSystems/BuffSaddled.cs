/*
 * Gives a saddled horse a one-shot alarm that adds the UnsaddleMe buff after a delay, which is
 * shorter for untrained horses. OnAddition starts the alarm and stores the buff manager on the
 * instance for the callback to use. OnRemoval and the instance's Dispose both remove UnsaddleMe,
 * and Dispose also cancels a pending alarm.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSaddled : Buff
	{
		public class BuffInstanceBuffSaddled : BuffInstance
		{
			/// <summary>
			/// Set in OnAddition; the callback does nothing while this field is null.
			/// </summary>
			public BuffManager mBuffManager;
			public AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;
			public BuffInstanceBuffSaddled()
			{
			}
			public BuffInstanceBuffSaddled(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

            public void SaddledCallback()
			{
				if (mBuffManager != null)
				{
					mBuffManager.AddElement(BuffNames.UnsaddleMe, Origin.FromSaddle);
				}
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceBuffSaddled(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			public override void Dispose(BuffManager bm)
			{
				if (mAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(mAlarmHandle);
					mAlarmHandle = AlarmHandle.kInvalidHandle;
				}
				// Also removes UnsaddleMe here, so the buff goes when the instance is disposed,
				// not only in OnRemoval.
				bm.RemoveElement(BuffNames.UnsaddleMe);
				base.Dispose(bm);
			}
		}
		[TunableComment("Time in minutes to get the unsaddled buff")]
		[Tunable]
		public static float kUnsaddledTime = 120f;
		[Tunable]
		[TunableComment("Time in minutes to get the unsaddled buff for an untrained horse")]
		public static float kUntrainedUnsaddledTime = 60f;
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			BuffInstanceBuffSaddled instance = bi as BuffInstanceBuffSaddled;
			Sim actor = bm.Actor;
			// The delay is kUnsaddledTime (120 minutes by default), or kUntrainedUnsaddledTime
			// (60) for a horse with UntrainedHorse.
			instance.mAlarmHandle = actor.AddAlarm((!actor.HasTrait(TraitNames.UntrainedHorse)) ? kUnsaddledTime : kUntrainedUnsaddledTime, TimeUnit.Minutes, instance.SaddledCallback, "saddledAlarm", AlarmType.AlwaysPersisted);
			// Assigned after the alarm is added, which works because the callback fires only once
			// the delay has passed.
			instance.mBuffManager = bm;
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			base.OnRemoval(bm, bi);
			bm.RemoveElement(BuffNames.UnsaddleMe);
		}
		public BuffSaddled(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBuffSaddled(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
	}
}
