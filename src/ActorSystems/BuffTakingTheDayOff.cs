/*
 * Stops a Sim's academic career from automatically pushing its perform-job action while the buff
 * lasts. OnAddition turns AutoPushPerformJob off, and OnRemoval turns it back on. The instance
 * also carries the asked Sim's academic performance and relationship value.
 * BuffAskedSimToAttendClass.OnRemoval copies those values in right after adding this buff.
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
	public class BuffTakingTheDayOff : Buff
	{
		#region BuffInstanceTakingTheDayOff
		public class BuffInstanceTakingTheDayOff : BuffInstance
		{
			public BuffInstanceTakingTheDayOff()
			{
			}
			public BuffInstanceTakingTheDayOff(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// Clone builds the copy from the base fields only. The two asked-Sim values are not
			/// carried over.
			/// </summary>
			public override BuffInstance Clone()
			{
				return new BuffInstanceTakingTheDayOff(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			public float mAcademicPerformanceOfAskedSim;
			public float mLTRWithAskedSim;

		}
		#endregion // InstanceTakingTheDayOff


		 #region Constructor

		 public BuffTakingTheDayOff(Buff.BuffData info)
			 : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceTakingTheDayOff(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			AcademicCareer academicCareer = bm.Actor.OccupationAsAcademicCareer;
			// Sims without an academic career are left untouched, both here and on removal.
			if (academicCareer != null)
			{
				academicCareer.AutoPushPerformJob = false;
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			AcademicCareer academicCareer = bm.Actor.OccupationAsAcademicCareer;
			if (academicCareer != null)
			{
				// Removal always sets the flag to true, whatever it held before the buff was
				// added.
				academicCareer.AutoPushPerformJob = true;
			}
		}

		#endregion // Overrides
	}
}
