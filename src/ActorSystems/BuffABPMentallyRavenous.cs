/*
 * A buff that, while active on a Sim, runs a reaction broadcaster and a randomly timed alarm. The
 * broadcaster gives nearby non-alien Sims a Mind Static buff whose timeout is paused while they
 * stay in range and resumed when they leave. When the alarm fires and the owner is not at work, it
 * queues an alien shockwave interaction to run next; if the owner is at work, it re-arms with a
 * new random delay instead. OnAddition creates the broadcaster and alarm only if they are missing.
 * OnRemoval calls Dispose to tear both down. ResetMentallyRavenousAlarm records the owning Sim
 * that the callback and Dispose depend on.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffABPMentallyRavenous : Buff
	{
		public class BuffInstanceABPMentallyRavenous : BuffInstance
		{
			/// <summary>
			/// Created in OnAddition and disposed and nulled in Dispose; it reacts around the
			/// owning Sim.
			/// </summary>
			public ReactionBroadcaster MentallyRavenousBroadcaster;

			/// <summary>
			/// Holds kInvalidHandle when no alarm is pending, so OnAddition and Dispose can tell
			/// whether one needs creating or removing.
			/// </summary>
			public AlarmHandle MentallyRavenousAlarm = AlarmHandle.kInvalidHandle;

			/// <summary>
			/// Set only by ResetMentallyRavenousAlarm, just before the alarm is added, so it is
			/// non-null whenever MentallyRavenousAlarm is valid.
			/// </summary>
			public Sim OwningSim;

			public BuffInstanceABPMentallyRavenous()
			{
			}

			public BuffInstanceABPMentallyRavenous(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// The clone gets no broadcaster, alarm or owner, so OnAddition builds fresh ones
				// for it.
				return new BuffInstanceABPMentallyRavenous(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				if (MentallyRavenousBroadcaster != null)
				{
					MentallyRavenousBroadcaster.Dispose();
					MentallyRavenousBroadcaster = null;
				}
				// The alarm has to be removed through the Sim that added it, which is why
				// OwningSim is kept on the instance.
				if (MentallyRavenousAlarm != AlarmHandle.kInvalidHandle)
				{
					OwningSim.RemoveAlarm(MentallyRavenousAlarm);
					MentallyRavenousAlarm = AlarmHandle.kInvalidHandle;
				}
				base.Dispose(bm);
			}

			public void MentallyRavenousAlarmCallback()
			{
				// A Sim with no occupation counts as not at work.
				if (OwningSim.Occupation == null || !OwningSim.Occupation.IsAtWork)
				{
					// Skips queuing when a shockwave is already queued, so repeated firings do not
					// stack duplicates.
					if (!OwningSim.InteractionQueue.HasInteractionOfType(AlienUtils.AlienShockwave.Singleton))
					{
						// The owner is both actor and target, and the interaction runs at high
						// priority.
						InteractionInstance entry = AlienUtils.AlienShockwave.Singleton.CreateInstance(OwningSim, OwningSim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
						OwningSim.InteractionQueue.AddNext(entry);
					}
				}
				else
				{
					// At work the failure is deferred rather than dropped: a new random delay is
					// drawn and the alarm is added again.
					BuffABPMentallyRavenous.ResetMentallyRavenousAlarm(this, OwningSim);
				}
			}
		}

		[Tunable]
		[TunableComment("Reaction Broadcaster tuning to give nearby Sims the Mind Static buff.")]
		private static ReactionBroadcasterParams kReactionParamsMentallyRavenous = new ReactionBroadcasterParams();

		[Tunable]
		[TunableComment("The effect value of the Mind Static buff when given from the Mentally Ravenous broadcaster.")]
		private static int kMentallyRavenousBroadcasterMindStaticEffectValue = -25;

		[Tunable]
		[TunableComment("The time out length in minutes of the Mind Static buff when given from the Mentally Ravenous broadcaster.")]
		private static int kMentallyRavenousBroadcasterMindStaticTimeOut = 30;

		[Tunable]
		[TunableComment("Range:  Sim minutes.  Description:  Starting range of gaussian distribution for number of minutes for alarm to fire to force Sim to enter mentally ravenous failure.")]
		private static float kMentallyRavenousAlarmMinutesStart = 20f;

		[Tunable]
		[TunableComment("Range:  Sim minutes.  Description:  End range of gaussian distribution for number of minutes for alarm to fire to force Sim to enter mentally ravenous failure.")]
		private static float kMentallyRavenousAlarmMinutesEnd = 200f;

		public BuffABPMentallyRavenous(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceABPMentallyRavenous(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			BuffInstanceABPMentallyRavenous buffInstanceABPMentallyRavenous = bi as BuffInstanceABPMentallyRavenous;
			// The null and invalid-handle checks keep a re-addition, such as after travel, from
			// creating a second broadcaster or alarm.
			if (buffInstanceABPMentallyRavenous.MentallyRavenousBroadcaster == null)
			{
				buffInstanceABPMentallyRavenous.MentallyRavenousBroadcaster = new ReactionBroadcaster(actor, kReactionParamsMentallyRavenous, OnEnterBroadcastCallback, OnExitBroadcastCallback);
			}
			if (buffInstanceABPMentallyRavenous.MentallyRavenousAlarm == AlarmHandle.kInvalidHandle)
			{
				ResetMentallyRavenousAlarm(buffInstanceABPMentallyRavenous, actor);
			}
			actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
			base.OnAddition(bm, bi, travelReaddition);
		}

		/// <summary>
		/// Base OnRemoval is not called here; cleanup goes through the instance's Dispose, which
		/// ends with base.Dispose.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			return IdleAnimationPriority.DistressHigh;
		}

		private static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// Aliens are never affected by the broadcast.
			if (!s.SimDescription.IsAlien)
			{
				if (s.BuffManager.HasElement(BuffNames.MindStatic))
				{
					BuffInstance element = s.BuffManager.GetElement(BuffNames.MindStatic);
					// An already paused Mind Static is left as it is, including its timeout.
					// Otherwise the timeout is paused and raised to at least
					// kMentallyRavenousBroadcasterMindStaticTimeOut. For example, 12 minutes left
					// becomes 30, and 45 stays 45.
					if (!element.mTimeoutPaused)
					{
						element.mTimeoutPaused = true;
						if (element.mTimeoutCount < (float)kMentallyRavenousBroadcasterMindStaticTimeOut)
						{
							element.mTimeoutCount = kMentallyRavenousBroadcasterMindStaticTimeOut;
						}
					}
				}
				else if (s.BuffManager.AddElement(BuffNames.MindStatic, kMentallyRavenousBroadcasterMindStaticEffectValue, kMentallyRavenousBroadcasterMindStaticTimeOut, Origin.FromAlienBrainWaves))
				{
					BuffInstance element2 = s.BuffManager.GetElement(BuffNames.MindStatic);
					// Pausing right after adding means the buff does not count down while the Sim
					// is still within range.
					element2.mTimeoutPaused = true;
				}
			}
		}

		/// <summary>
		/// Resumes the Mind Static countdown from whatever remains. No alien check is needed here
		/// because aliens never receive the buff from the enter callback.
		/// </summary>
		private static void OnExitBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			s.BuffManager.UnpauseBuff(BuffNames.MindStatic);
		}

		private static void ResetMentallyRavenousAlarm(BuffInstanceABPMentallyRavenous instance, Sim s)
		{
			// Draws a delay between the start and end tunables, in Sim minutes.
			float time = RandomUtil.RandomFloatGaussianDistribution(kMentallyRavenousAlarmMinutesStart, kMentallyRavenousAlarmMinutesEnd);
			instance.OwningSim = s;
			instance.MentallyRavenousAlarm = s.AddAlarm(time, TimeUnit.Minutes, instance.MentallyRavenousAlarmCallback, "Buff Exhausted: Pass Out", AlarmType.DeleteOnReset);
		}
	}
}
