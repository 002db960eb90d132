/*
 * Knocks a sim out by queuing a pass-out interaction whose length is the buff's timeout, and
 * cancels it when the buff is removed. Vampires aged young adult and up get a different
 * description key. Re-adding the buff reruns the addition step on the existing instance, so a
 * fresh knockout queues a pass-out if none is pending.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffKnockedOut : Buff
	{
		public const string kKnockedOutBuffVampireDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:KnockedOutDescription";

		public BuffKnockedOut(Buff.BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			if (bm.Actor.SimDescription.YoungAdultOrAbove && bm.Actor.SimDescription.IsVampire)
			{
				bi.mDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:KnockedOutDescription";
			}
			// Keeps a second pass-out from being queued when one is already in the queue.
			if (!bm.Actor.InteractionQueue.HasInteractionOfType(BuffExhausted.PassOut.Singleton))
			{
				InteractionInstance interactionInstance = BuffExhausted.PassOut.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false);
				BuffExhausted.PassOut passOut = interactionInstance as BuffExhausted.PassOut;
				// These flags let PassOut run without the exhausted buff and mark it as a
				// knockout, and its length is taken from the instance's remaining timeout.
				passOut.IgnoreExhaustedBuff = true;
				passOut.IsKnockedOut = true;
				passOut.PassOutMinutesOverride = bi.TimeoutCount;
				bm.Actor.InteractionQueue.AddNext(interactionInstance);
			}
		}

		public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
		{
			// The addition step is repeated only when the base accepts the re-addition, and it
			// runs on the existing instance, not the new one.
			bool result = base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
			if (result)
			{
				this.OnAddition(bm, existingBuff, false);
			}
			return result;
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Cancels any PassOut the sim is currently running, whichever code queued it.
			if (bm.Actor.CurrentInteraction != null && bm.Actor.CurrentInteraction is BuffExhausted.PassOut)
			{
				bm.Actor.AddExitReason(ExitReason.CanceledByScript);
			}
		}

		public class BuffInstanceBuffKnockedOut : BuffInstance
		{
			/// <summary>
			/// Set through SetTargetSim and copied by Clone; the Description property reads it.
			/// </summary>
			SimDescription mTargetSim;

			public BuffInstanceBuffKnockedOut()
			{
			}

			public BuffInstanceBuffKnockedOut(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				BuffKnockedOut.BuffInstanceBuffKnockedOut clone = new BuffKnockedOut.BuffInstanceBuffKnockedOut(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				clone.mTargetSim = this.mTargetSim;
				return clone;
			}

			public override void SetTargetSim(SimDescription targetSim)
			{
				this.mTargetSim = targetSim;
			}

			public override SimDescription TargetSim
			{
				get
				{
					return this.mTargetSim;
				}
			}

			public override string Description
			{
				get
				{
					// Gives the vampire description for a target who is a vampire aged young adult
					// or above, otherwise the base text.
					if (this.TargetSim.YoungAdultOrAbove && this.TargetSim.IsVampire)
					{
						return "Gameplay/ActorSystems/OccultVampire/Buffs:KnockedOutDescription";
					}
					return base.Description;
				}
			}
		}
	}
}
