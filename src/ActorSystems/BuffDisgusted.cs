/*
 * Disgusted buff with a range that other code can read, age and trait gating, and a mood value
 * that depends on the Sim. ShouldAdd keeps the base checks, then refuses Sims who are toddlers or
 * younger and Slob Sims. OnAddition gives Neat Sims a conversation topic when the disgust came
 * from food. The nested instance type swaps in a Proper-trait mood value.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffDisgusted : Buff
	{
		/// <summary>
		/// Exposed through DisgustedBuffRange; this class does not read it itself.
		/// </summary>
		[TunableComment("Range: Positive integers.  Description:  Distance at which Sims next to other Sims with the Smelly buff get the Disgusted buff."), Tunable]
		private static int kDisgustedBuffRange = 20;

		public BuffDisgusted(BuffData info) : base(info)
		{
		}

		public static int DisgustedBuffRange
		{
			get { return BuffDisgusted.kDisgustedBuffRange; }
		}

		public override BuffInstance CreateBuffInstance()
		{
			// Returns the subclass so that EffectValueForSim below applies to this buff.
			return new BuffInstanceDisgusted(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (!base.ShouldAdd(bm, axisEffected, moodValue))
			{
				return false;
			}
			Sim actor = bm.Actor;
			return !actor.SimDescription.ToddlerOrBelow && !bm.Actor.TraitManager.HasElement(TraitNames.Slob);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Needs both the Neat trait and the disgusting-food origin; any other origin adds no
			// topic.
			if (bm.Actor.TraitManager.HasElement(TraitNames.Neat) && bi.BuffOrigin == Origin.FromDisgustingFood)
			{
				ActiveTopic.AddToSim(bm.Actor, "Disgusted By Mess");
			}
		}

		public class BuffInstanceDisgusted : BuffInstance
		{
			public BuffInstanceDisgusted()
			{
			}

			public BuffInstanceDisgusted(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override int EffectValueForSim(Sim actor)
			{
				if (actor.HasTrait(TraitNames.Proper))
				{
					return TraitTuning.ProperMoodForDisgustedBuff;
				}
				return base.EffectValueForSim(actor);
			}

			public override BuffInstance Clone()
			{
				// Builds a new instance carrying the same buff, guid, effect value and remaining
				// timeout.
				return new BuffInstanceDisgusted(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}
		}
	}
}
