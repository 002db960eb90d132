/*
 * Allergy haze buff that is never added to Sims immune to allergies and sickness. Its instance
 * shortens the remaining timeout while the Sim is indoors and restores it outside.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAllergyHaze : Buff
	{
		public class BuffInstanceAllergyHaze : BuffInstance
		{
			private bool mIsIndoors;

			public bool IsIndoors
			{
				set
				{
					if (mIsIndoors != value)
					{
						mIsIndoors = value;
						// Only a change of state rescales the timeout. Going indoors multiplies
						// the remaining minutes by kIndoorDurationMutliplier, and going out
						// divides by it again, so 100 becomes 70 and then 100. Setting the same
						// value twice does nothing.
						if (value)
						{
							mTimeoutCount = TimeoutCount * BuffAllergyHaze.kIndoorDurationMutliplier;
							return;
						}
						mTimeoutCount = TimeoutCount / BuffAllergyHaze.kIndoorDurationMutliplier;
					}
				}
			}

            public BuffInstanceAllergyHaze()
			{
			}
			public BuffInstanceAllergyHaze(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				// The indoor flag is carried over so that the copy's timeout, which is already
				// scaled, is not scaled again on the next IsIndoors set.
				return new BuffAllergyHaze.BuffInstanceAllergyHaze(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
				{
					mIsIndoors = this.mIsIndoors
				};
			}
		}
		[Tunable, TunableComment("duration modifer when sim is indoors")]
		private static float kIndoorDurationMutliplier = 0.7f;
		public BuffAllergyHaze(Buff.BuffData info) : base(info)
		{
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			return !bm.Actor.SimDescription.IsImmuneToAllergiesAndSickness() && base.ShouldAdd(bm, axisEffected, moodValue);
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffAllergyHaze.BuffInstanceAllergyHaze(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}
	}
}
