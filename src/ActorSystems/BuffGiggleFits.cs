/*
 * Gives a Sim random giggle fits while the buff lasts. OnAddition binds the instance to the Sim
 * and starts an alarm. Each time it fires, DoGiggleFit rolls against a tunable percentage, queues
 * the solo GiggleFit animation on success, and always schedules the next alarm. The chain ends
 * only when OnRemoval disposes the instance, which cancels the pending alarm.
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
	public class BuffGiggleFits : Buff
	{
		#region GiggleFit
		/// <summary>
		/// A solo interaction that plays the GiggleFit state machine once. DoGiggleFit pushes it
		/// when the roll succeeds.
		/// </summary>
		public class GiggleFit : Interaction<Sim, Sim>
		{
			#region Singleton
			public static readonly ISoloInteractionDefinition Singleton = new Definition();
			#endregion
			#region LocalizedStrings
			private const string sLocalizationKey = "Gameplay/ActorSystems/BuffGiggleFits/GiggleFit";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(BuffGiggleFits.GiggleFit.sLocalizationKey + ":" + name, parameters);
			}
			#endregion
			#region Definition
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<BuffGiggleFits.GiggleFit>, ISoloInteractionDefinition
			{
				#region LocalizationKey
				private const string sLocalizationKey = "Gameplay/ActorSystems/BuffGiggleFits/GiggleFit";
				private static string LocalizeString(string name, params object[] parameters)
				{
					return Localization.LocalizeString(BuffGiggleFits.GiggleFit.Definition.sLocalizationKey + ":" + name, parameters);
				}
				#endregion
								
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return BuffGiggleFits.GiggleFit.Definition.LocalizeString("GiggleFit", new object[0]);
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

				// Enters the GiggleFit state machine at Enter with the Sim bound as x, then plays
				// Exit. Run always returns true.
				EnterStateMachine("GiggleFit", "Enter", "x");
				AnimateSim("Exit");

				StandardExit();

				return true;
			}
		}
		#endregion // GiggleFit
		#region BuffInstanceGiggleFits
		public class BuffInstanceGiggleFits : BuffInstance
		{
			public BuffInstanceGiggleFits()
			{
			}
			public BuffInstanceGiggleFits(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// The copy keeps the Sim reference. Its mFitAlarm starts at kInvalidHandle instead of
			/// the original's handle.
			/// </summary>
			public override BuffInstance Clone()
			{
				BuffInstanceGiggleFits ePeriodicMode = new BuffInstanceGiggleFits(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				ePeriodicMode.mSim = mSim;
				return ePeriodicMode;
			}
			public override void Dispose(BuffManager bm)
			{
				// Guarded so that a repeated Dispose, or one made before any alarm exists, does
				// nothing.
				if (mFitAlarm != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(mFitAlarm);
					mFitAlarm = AlarmHandle.kInvalidHandle;
				}
			}
			public void DoGiggleFit()
			{
				// A roll from GetFloat(100) is compared with kPercentageChanceOfFit. With the
				// default of 50, rolls below 50 queue a fit, so about half of the alarms produce
				// one. A value of 0 never queues a fit.
				if (RandomUtil.GetFloat(100) < kPercentageChanceOfFit)
				{
					mSim.InteractionQueue.AddNext(GiggleFit.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));
				}

				// Rescheduling happens whether or not a fit was queued, so a failed roll only
				// skips that one check.
				mSim.RemoveAlarm(mFitAlarm);
				// With the defaults of 10 and 20, GetFloat(10) + 10 schedules the next check 10 to
				// 20 Sim minutes later.
				mFitAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforePossibleFit - MinTimeBeforePossibleFit) + MinTimeBeforePossibleFit,
					TimeUnit.Minutes, DoGiggleFit, "Buff Giggle Fits: Time until next giggle fit", AlarmType.DeleteOnReset);
			}
			public Sim mSim;
			public AlarmHandle mFitAlarm = AlarmHandle.kInvalidHandle;
		}
		#endregion // BuffInstanceGiggleFits

		 #region Constructor

		 public BuffGiggleFits(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceGiggleFits buffInstanceGiggleFits = bi as BuffInstanceGiggleFits;
			if (buffInstanceGiggleFits != null)
			{
				// Create the fit alarm
				buffInstanceGiggleFits.mSim = bm.Actor;
				// The first check uses the same delay formula as DoGiggleFit. mSim is stored first
				// because DoGiggleFit reads it when the alarm fires.
				buffInstanceGiggleFits.mFitAlarm = buffInstanceGiggleFits.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforePossibleFit - MinTimeBeforePossibleFit) + MinTimeBeforePossibleFit,
					TimeUnit.Minutes, buffInstanceGiggleFits.DoGiggleFit, "Buff Giggle Fits: Time until next giggle fit", AlarmType.DeleteOnReset);
			}
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceGiggleFits(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}


		/// <summary>
		/// Disposing removes the pending alarm. Without it, DoGiggleFit would keep rescheduling
		/// after the buff ends.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Always dispose the instance
			bi.Dispose(bm);
		}

		#endregion // Overrides

		[Tunable, TunableComment("Range: Sim minutes.  Description:  Min time before possibly having a giggle fit.")]
		private static float kMinTimeBeforePossibleFit = 10.0f;
		[Tunable, TunableComment("Range: Sim minutes.  Description:  Max time before possibly having a giggle fit.")]
		private static float kMaxTimeBeforePossibleFit = 20.0f;
		/// <summary>
		/// This value is compared with a roll from GetFloat(100), so it acts as a percentage from 0
		/// to 100.
		/// </summary>
		[Tunable, TunableComment("Percentage: 0-100 Description:  Percentage chance of having a giggle fit.")]
		private static float kPercentageChanceOfFit = 50; // Percentage (0-100)

		#region Properties

		public static float MinTimeBeforePossibleFit
		{
			get
			{
				return BuffGiggleFits.kMinTimeBeforePossibleFit;
			}
		}
		public static float MaxTimeBeforePossibleFit
		{
			get
			{
				return BuffGiggleFits.kMaxTimeBeforePossibleFit;
			}
		}
		public static float PercentageChanceOfFit
		{
			get
			{
				return BuffGiggleFits.kPercentageChanceOfFit;
			}
		}

		#endregion
	}
}
