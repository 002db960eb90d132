/*
 * Raises OnSwitchPosture once the actor has stayed idle through a random delay, counted by an
 * alarm on that actor. ResetMonitor cancels any pending alarm and schedules SwitchIdle after a
 * delay drawn from the tuning range. When the alarm fires with no current interaction and at least
 * one subscriber, the event is raised and no new alarm is set, so the subscriber has to call
 * ResetMonitor to get another switch. StopMonitoring cancels the pending alarm.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    [Persistable]
	public class PostureSwitcherTuning
	{
		[TunableComment("Posture will switch at a random time between kSwitchTimeMinutesMin and kSwitchTimeMinutesMax")]
		public float kSwitchTimeMinutesMin = 20.0f;

		[TunableComment("Posture will switch at a random time between kSwitchTimeMinutesMin and kSwitchTimeMinutesMax")]
		public float kSwitchTimeMinutesMax = 30.0f;
	}

    [Persistable]
    public class PostureSwitcher
	{
        public delegate void SwitchPostureCallback();
		public event SwitchPostureCallback OnSwitchPosture;

		private Sim mActor;
		private Posture mPosture;
		private PostureSwitcherTuning mTuning;
		private AlarmHandle mAlarmHandleSwitchPostures;

		private PostureSwitcher()
		{ }

		public PostureSwitcher(Sim actor, Posture posture, PostureSwitcherTuning tuning)
		{
			this.mActor = actor;
			this.mPosture = posture;
			this.mTuning = tuning;
			// kInvalidHandle means no alarm is pending, which StopMonitoring checks before
			// removing one.
			this.mAlarmHandleSwitchPostures = AlarmHandle.kInvalidHandle;
		}

		public void StopMonitoring()
		{
			if (this.mAlarmHandleSwitchPostures != AlarmHandle.kInvalidHandle)
			{
				this.mActor.RemoveAlarm(this.mAlarmHandleSwitchPostures);
				this.mAlarmHandleSwitchPostures = AlarmHandle.kInvalidHandle;
			}
		}

		public void ResetMonitor()
		{
			StopMonitoring();

			// With the default tuning the delay is a float between 20 and 30 minutes.
			float num = RandomUtil.GetFloat(this.mTuning.kSwitchTimeMinutesMin, this.mTuning.kSwitchTimeMinutesMax);
			// The alarm is registered as never persisted.
			this.mAlarmHandleSwitchPostures = this.mActor.AddAlarm(num, TimeUnit.Minutes, SwitchIdle, "PostureSwitcher:SwitchIdle", AlarmType.NeverPersisted);
			this.mActor.AlarmWillYield(this.mAlarmHandleSwitchPostures);
		}

		private void SwitchIdle()
		{
			if (this.mActor.CurrentInteraction == null && this.OnSwitchPosture != null)
			{
				this.OnSwitchPosture();
				// Returning skips the re-arm below.
				return;
			}
			// The actor is busy or nobody is subscribed, so this tries again after a new random
			// delay.
			ResetMonitor();
		}
	}
}
