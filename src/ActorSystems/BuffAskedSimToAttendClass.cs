/*
 * Tracks a Sim who asked another Sim to attend class, and hands that request's data to a
 * taking-the-day-off buff when it ends. CreateBuffInstance makes the buff use a custom instance
 * holding the asked Sim's academic performance and relationship value. OnRemoval adds
 * TakingTheDayOff and copies both values into that buff's instance.
 */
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
	public class BuffAskedSimToAttendClass : Buff
	{
		#region Nested Types

		#region BuffInstanceAskedSimToAttendClass
		/// <summary>
		/// This instance type carries the two asked-Sim values. Nothing in this class assigns them;
		/// they are only copied in Clone and read in OnRemoval.
		/// </summary>
		public class BuffInstanceAskedSimToAttendClass : BuffInstance
		{
			public BuffInstanceAskedSimToAttendClass()
			{
			}
			public BuffInstanceAskedSimToAttendClass(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// The clone copies the academic performance and relationship fields.
			/// </summary>
			public override BuffInstance Clone()
			{
				BuffInstanceAskedSimToAttendClass clone = new BuffInstanceAskedSimToAttendClass(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				clone.mAcademicPerformanceOfAskedSim = mAcademicPerformanceOfAskedSim;
				clone.mLTRWithAskedSim = mLTRWithAskedSim;
				return clone;
			}


			public float mAcademicPerformanceOfAskedSim;
			public float mLTRWithAskedSim;

		}
		#endregion // InstanceAskedSimToAttendClass

		#endregion


		 #region Constructor

		 public BuffAskedSimToAttendClass(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceAskedSimToAttendClass(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// TakingTheDayOff must be added before the GetElement call below. The two values are
			// copied into the instance this call creates, so reversing the order would find
			// nothing to copy into.
			bm.AddElement(BuffNames.TakingTheDayOff, Origin.FromSocialization);

			BuffInstanceAskedSimToAttendClass buffAskedSimToAttendClass = bi as BuffInstanceAskedSimToAttendClass;
			// If the removed instance is not the custom type, the day-off buff is still added, but
			// both of its values stay at zero.
			if (buffAskedSimToAttendClass != null)
			{
				BuffTakingTheDayOff.BuffInstanceTakingTheDayOff takingTheDayOff
					= bm.GetElement(BuffNames.TakingTheDayOff) as BuffTakingTheDayOff.BuffInstanceTakingTheDayOff;
				if (takingTheDayOff != null)
				{
					takingTheDayOff.mAcademicPerformanceOfAskedSim = buffAskedSimToAttendClass.mAcademicPerformanceOfAskedSim;
					takingTheDayOff.mLTRWithAskedSim = buffAskedSimToAttendClass.mLTRWithAskedSim;
				}
			}
		}

		#endregion // Overrides
	}
}
