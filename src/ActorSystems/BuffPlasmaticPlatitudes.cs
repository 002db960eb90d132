/*
 * Makes a Sim with the plasmatic platitudes buff faint at random. OnAddition stores the Sim and
 * starts an alarm. Each firing of Faint rolls against a tunable percentage, pushes the
 * coward-trait faint interaction on success, and schedules the next alarm. OnRemoval disposes the
 * instance, which removes the pending alarm and ends the chain.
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
	public class BuffPlasmaticPlatitudes : Buff
	{
		#region BuffInstancePlasmaticPlatitudes
		public class BuffInstancePlasmaticPlatitudes : BuffInstance
		{
			public BuffInstancePlasmaticPlatitudes()
			{
			}
			public BuffInstancePlasmaticPlatitudes(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				// The copy keeps the Sim reference. Its mFaintAlarm starts at kInvalidHandle.
				BuffInstancePlasmaticPlatitudes ePeriodicMode = new BuffInstancePlasmaticPlatitudes(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				ePeriodicMode.mSim = mSim;
				return ePeriodicMode;
			}
			public override void Dispose(BuffManager bm)
			{
				// Resetting the handle after removal makes repeated Dispose calls do nothing.
				if (mFaintAlarm != AlarmHandle.kInvalidHandle)
				{
					bm.Actor.RemoveAlarm(mFaintAlarm);
					mFaintAlarm = AlarmHandle.kInvalidHandle;
				}
			}
			public void Faint()
			{
				// With the default of 50, a roll from GetFloat(100) below 50 pushes the faint, so
				// about half of the checks lead to one. A value of 0 disables fainting.
				if (RandomUtil.GetFloat(100) < kPercentageChanceOfFainting)
				{
					// Reuses the faint interaction from TraitFunctions instead of defining one for
					// this buff.
					mSim.InteractionQueue.AddNext(TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, false));
				}

				mSim.RemoveAlarm(mFaintAlarm);
				// The lower bound is read from the field and the upper bound from the property.
				// With the defaults of 10 and 20, the next check comes 10 to 20 Sim minutes later.
				mFaintAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforePossibleFaint - kMinTimeBeforePossibleFaint) + kMinTimeBeforePossibleFaint,
					TimeUnit.Minutes, Faint, "Buff Plasmatic Platitudes: Time until faint", AlarmType.DeleteOnReset);
			}
			public Sim mSim;
			public AlarmHandle mFaintAlarm = AlarmHandle.kInvalidHandle;
		}
		#endregion // BuffInstancePlasmaticPlatitudes

		 #region Constructor

		 public BuffPlasmaticPlatitudes(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstancePlasmaticPlatitudes buffInstancePlasmaticPlatitudes = bi as BuffInstancePlasmaticPlatitudes;
			if (buffInstancePlasmaticPlatitudes != null)
			{
				// Create the faint alarm
				buffInstancePlasmaticPlatitudes.mSim = bm.Actor;
				// The first alarm uses the same formula as Faint. mSim is set first because Faint
				// reads it when the alarm fires.
				buffInstancePlasmaticPlatitudes.mFaintAlarm = buffInstancePlasmaticPlatitudes.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforePossibleFaint - kMinTimeBeforePossibleFaint) + kMinTimeBeforePossibleFaint,
					TimeUnit.Minutes, buffInstancePlasmaticPlatitudes.Faint, "Buff Plasmatic Platitudes: Time until faint", AlarmType.DeleteOnReset);
			}
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstancePlasmaticPlatitudes(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}


		/// <summary>
		/// Disposing cancels the pending alarm. Without it, Faint would keep scheduling new alarms
		/// after the buff is gone.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Always dispose the instance
			bi.Dispose(bm);
		}


        #endregion // Overrides

		[Tunable, TunableComment("Range: Sim minutes.  Description:  Min time before possibly fainting.")]
		private static float kMinTimeBeforePossibleFaint = 10.0f;
		[Tunable, TunableComment("Range: Sim minutes.  Description:  Max time before possibly fainting.")]
		private static float kMaxTimeBeforePossibleFaint = 20.0f;
		[Tunable, TunableComment("Percentage: 0-100 Description:  Percentage chance of fainting.")]
		private static float kPercentageChanceOfFainting = 50; // Percentage (0-100)

		#region Properties

		public static float MinTimeBeforePossibleFaint
		{
			get
			{
				return BuffPlasmaticPlatitudes.kMinTimeBeforePossibleFaint;
			}
		}
		public static float MaxTimeBeforePossibleFaint
		{
			get
			{
				return BuffPlasmaticPlatitudes.kMaxTimeBeforePossibleFaint;
			}
		}
		public static float PercentageChanceOfFainting
		{
			get
			{
				return BuffPlasmaticPlatitudes.kPercentageChanceOfFainting;
			}
		}

		#endregion
	}
}
