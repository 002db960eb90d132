/*
 * Defines a buff with its own instance type whose hooks hand off to the base Buff, except for
 * timeout. OnAddition, OnRemoval and the instance's Dispose only call their base versions.
 * OnTimeout is overridden with an empty body, so the base class's timeout handling does not run
 * for this buff.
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
	public class BuffNewIdentity : Buff
	{
		#region BuffInstanceNewIdentity
		public class BuffInstanceNewIdentity : BuffInstance
		{
			public BuffInstanceNewIdentity()
			{
			}
			public BuffInstanceNewIdentity(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// Copies only the base fields, since this instance adds no state of its own.
			/// </summary>
			public override BuffInstance Clone()
			{
				return new BuffInstanceNewIdentity(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}


			public override void Dispose(BuffManager bm)
			{
				base.Dispose(bm);
			}

		}
		#endregion // InstanceNewIdentity


		 #region Constructor

		 public BuffNewIdentity(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override BuffInstance CreateBuffInstance()
		{
			// Returns the custom instance type so that Clone and Dispose resolve to the overrides
			// above.
			return new BuffInstanceNewIdentity(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}


		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			base.OnRemoval(bm, bi);
		}

		/// <summary>
		/// The body is empty, so base timeout handling is skipped. Any timeout behavior for this
		/// buff has to be written here.
		/// </summary>
		public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
		{
		}
		#endregion // Overrides
	}
}
