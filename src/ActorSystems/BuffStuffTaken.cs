/*
 * Buff for a Sim whose belongings were taken. It is refused for Sims who are toddlers or younger.
 * Its instance gives Snob Sims a fixed tunable mood value instead of the normal one, and removal
 * disposes the instance.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffStuffTaken : Buff
	{
		[TunableComment("Range:  Mood value.  Description:  Mood value penalty for Snobs when they get stuff stolen."), Tunable]
		private static int kSnobTraitMoodPenalty = -20;

		public BuffStuffTaken(BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			// The subclass is needed so that the Snob override in EffectValueForSim applies.
			return new BuffInstanceStuffTaken(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (bm.Actor.SimDescription.ToddlerOrBelow)
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public class BuffInstanceStuffTaken : BuffInstance
		{
			public BuffInstanceStuffTaken()
			{
			}

			public BuffInstanceStuffTaken(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceStuffTaken(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}

			/// <summary>
			/// Example: with the default tuning a Snob gets -20, whatever this buff's usual effect
			/// value is; other Sims get the base value.
			/// </summary>
			public override int EffectValueForSim(Sim actor)
			{
				if (actor.HasTrait(TraitNames.Snob))
				{
					return BuffStuffTaken.kSnobTraitMoodPenalty;
				}
				return base.EffectValueForSim(actor);
			}
		}
	}
}
