/*
 * Makes a Sim with the cotton mouth buff lick its lips at random intervals. OnAddition binds the
 * instance to the Sim and schedules the first alarm. Each time the alarm fires, DoLickLips queues
 * the solo LickLips interaction and schedules the next alarm. The chain continues until OnRemoval
 * disposes the instance, which cancels the pending alarm.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffCottonMouth : Buff
	{
		#region LickLips
		/// <summary>
		/// A solo animation interaction that plays the CottonMouth state machine once. DoLickLips
		/// pushes it onto the Sim's queue.
		/// </summary>
		public class LickLips : Interaction<Sim, Sim>
		{
			#region Singleton
			public static readonly ISoloInteractionDefinition Singleton = new Definition();
			#endregion
			#region LocalizedStrings
			private const string sLocalizationKey = "Gameplay/ActorSystems/BuffCottonMouth/LickLips";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(LickLips.sLocalizationKey + ":" + name, parameters);
			}
			#endregion
			#region Definition
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<BuffCottonMouth.LickLips>, ISoloInteractionDefinition
			{
				#region LocalizationKey
				private const string sLocalizationKey = "Gameplay/ActorSystems/BuffCottonMouth/CottonMouth";
				private static string LocalizeString(string name, params object[] parameters)
				{
					return Localization.LocalizeString(BuffCottonMouth.LickLips.Definition.sLocalizationKey + ":" + name, parameters);
				}
				#endregion
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return BuffCottonMouth.LickLips.Definition.LocalizeString("LickLips", new object[0]);
				}
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Short circuit because this is solo
					if (a == target)
					{
						// Passes only autonomous requests where the actor and target are the same
						// Sim, so a player-directed request fails the test.
						return isAutonomous;
					}

					return false;
				}
			}
			#endregion // Definition
			protected override bool Run()
			{
				StandardEntry();

				// Enters the state machine at its Enter state with the Sim bound as x, then plays
				// Exit. Run reports success whatever the animation does.
				EnterStateMachine("CottonMouth", "Enter", "x");
				AnimateSim("Exit");

				StandardExit();

				return true;
			}
		}
		#endregion // LickLips
		#region BuffInstanceCottonMouth
		public class BuffInstanceCottonMouth : BuffInstance
		{
			public BuffInstanceCottonMouth()
			{
			}
			public BuffInstanceCottonMouth(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// The copy keeps the Sim reference but not the alarm handle. The new instance's handle
			/// starts at kInvalidHandle.
			/// </summary>
			public override BuffInstance Clone()
			{
				BuffInstanceCottonMouth ePeriodicMode = new BuffInstanceCottonMouth(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				ePeriodicMode.mSim = mSim;
				return ePeriodicMode;
			}
			public override void Dispose(BuffManager bm)
			{
				// Resetting the handle makes a second Dispose do nothing. A Dispose called before
				// any alarm was set also does nothing.
				if (mLickLipsAlarm != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(mLickLipsAlarm);
					mLickLipsAlarm = AlarmHandle.kInvalidHandle;
				}
			}
			public void DoLickLips()
			{
				mSim.InteractionQueue.AddNext(LickLips.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));

				// The alarm that just fired is removed and its handle replaced, so the instance
				// holds one pending alarm at a time.
				mSim.RemoveAlarm(mLickLipsAlarm);
				// With the defaults of 5 and 10, GetFloat(5) + 5 gives a delay of 5 to 10 Sim
				// minutes.
				mLickLipsAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBetweenLickLips - MinTimeBetweenLickLips) + MinTimeBetweenLickLips,
					TimeUnit.Minutes, DoLickLips, "Buff Cotton Mouth: Time until next Lick Lips", AlarmType.DeleteOnReset);
			}
			public Sim mSim;
			public AlarmHandle mLickLipsAlarm = AlarmHandle.kInvalidHandle;
		}
		#endregion // BuffInstanceCottonMouth

		 #region Constructor

		 public BuffCottonMouth(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceCottonMouth buffInstanceCottonMouth = bi as BuffInstanceCottonMouth;
			if (buffInstanceCottonMouth != null)
			{
				// Create the lick lips alarm
				buffInstanceCottonMouth.mSim = bm.Actor;
				// The first alarm uses the same delay formula as DoLickLips. mSim is set first
				// because DoLickLips reads it when the alarm fires.
				buffInstanceCottonMouth.mLickLipsAlarm = buffInstanceCottonMouth.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBetweenLickLips - MinTimeBetweenLickLips) + MinTimeBetweenLickLips,
					TimeUnit.Minutes, buffInstanceCottonMouth.DoLickLips, "Buff Cotton Mouth: Time until next Lick Lips", AlarmType.DeleteOnReset);
			}
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceCottonMouth(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}


		/// <summary>
		/// Disposing cancels the pending alarm. Without this call, DoLickLips would keep
		/// rescheduling itself after the buff is gone.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Always dispose the instance
			bi.Dispose(bm);
		}

		#endregion // Overrides

		/// <summary>
		/// This is the lower bound of the random delay. Keep it at or below kMaxTimeBetweenLickLips
		/// so the GetFloat argument is not negative.
		/// </summary>
		[Tunable, TunableComment("Range: Sim minutes.  Description:  Min time between lick lips.")]
		private static float kMinTimeBetweenLickLips = 5.0f;
		[Tunable, TunableComment("Range: Sim minutes.  Description:  Max time between lick lips.")]
		private static float kMaxTimeBetweenLickLips = 10.0f;

		#region Properties

		public static float MinTimeBetweenLickLips
		{
			get
			{
				return BuffCottonMouth.kMinTimeBetweenLickLips;
			}
		}
		public static float MaxTimeBetweenLickLips
		{
			get
			{
				return BuffCottonMouth.kMaxTimeBetweenLickLips;
			}
		}

		#endregion
	}
}
