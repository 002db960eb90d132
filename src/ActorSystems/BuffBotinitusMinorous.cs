/*
 * Defines a buff that can only land on ordinary Sims and that, when it ends, queues an interaction
 * turning the Sim into a plant Sim. ShouldAdd filters out the Grim Reaper, occult Sims, aliens and
 * pregnant Sims before deferring to the base rules. OnRemoval checks occult status again at the
 * moment of removal.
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
	public class BuffBotinitusMinorous : Buff
	{
		#region BuffInstanceBotinitusMinorous
		public class BuffInstanceBotinitusMinorous : BuffInstance
		{
			public BuffInstanceBotinitusMinorous()
			{
			}
			public BuffInstanceBotinitusMinorous(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceBotinitusMinorous(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
		}
		#endregion // InstanceBotinitusMinorous


		 #region Constructor

		 public BuffBotinitusMinorous(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBotinitusMinorous(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Occult status is read at removal time, not at addition. A Sim with any occult type
			// by then simply loses the buff with no transformation.
			if(!bm.Actor.OccultManager.HasAnyOccultType())
			{
				// The transformation is created with CriticalNPCBehavior priority. AddNext places
				// it next in the Sim's interaction queue.
				InteractionInstance becomePlant = Sim.BecomePlantSim.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
				bm.Actor.InteractionQueue.AddNext(becomePlant);
			}
			base.OnRemoval(bm, bi);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// The OccultManager is null-checked here before it is queried.
			if(bm.Actor.Service is Services.GrimReaper || (bm.Actor.OccultManager != null && bm.Actor.OccultManager.HasAnyOccultType()) || bm.Actor.SimDescription.IsAlien)
			{
				return false;
			}
			// Both pregnancy paths are blocked: the description's IsPregnant flag and the
			// MalePregnancy buff.
			if(bm.Actor.SimDescription.IsPregnant || bm.Actor.BuffManager.HasElement(BuffNames.MalePregnancy))
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		#endregion // Overrides
	}
}
