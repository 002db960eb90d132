/*
 * A buff for the Sim receiving a bio boost. Every kMotivesUpdateFrequency Sim minutes it adds 5 to
 * Fun, Social, Energy and Hygiene through the shared base update. ShouldAdd refuses the buff while
 * the Sim is already boosted or drained, so a Sim carries at most one of those two. OnAddition
 * installs the motive tables before the base class stamps the start time.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBeingBioBoosted : BuffAlienBoostDrain
	{
		public class BuffInstanceBeingBioBoosted : BuffAlienBoostDrain.BuffInstanceAlienBoostDrain
		{
			public BuffInstanceBeingBioBoosted()
			{
			}

			public BuffInstanceBeingBioBoosted(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceBeingBioBoosted(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void OnTimeOutUpdated()
			{
				// Checked on every timeout tick. For example, with a stamp at 10:00, a tick at
				// 10:02 does nothing and a tick at 10:03 updates. The stamp is reset to the
				// current time, not advanced by three minutes, so a late tick at 10:04 makes the
				// next update due at 10:07.
				if (SimClock.ElapsedTime(TimeUnit.Minutes, base.LastTimeUpdated) >= kMotivesUpdateFrequency)
				{
					UpdateAlienBoostDrain();
					base.LastTimeUpdated = SimClock.CurrentTime();
				}
			}
		}

		[Tunable]
		[TunableComment("Update motives every X Sim minutes.")]
		private static int kMotivesUpdateFrequency = 3;

		[Tunable]
		[TunableComment("List of motives to modify.")]
		private static CommodityKind[] kMotivesToModify = new CommodityKind[4]
		{
			CommodityKind.Fun,
			CommodityKind.Social,
			CommodityKind.Energy,
			CommodityKind.Hygiene
		};

		[Tunable]
		[TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
		private static float[] kMotivesValues = new float[4]
		{
			5f,
			5f,
			5f,
			5f
		};

		public BuffBeingBioBoosted(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBeingBioBoosted(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Blocks a second boost and a boost on a Sim being drained.
			if (bm.HasAnyElement(BuffNames.BeingBioBoosted, BuffNames.BeingBioDrained))
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceBeingBioBoosted buffInstanceBeingBioBoosted = bi as BuffInstanceBeingBioBoosted;
			// The static tunable arrays themselves are assigned, not copies, so every instance
			// shares them.
			buffInstanceBeingBioBoosted.MotivesToMod = kMotivesToModify;
			buffInstanceBeingBioBoosted.MotivesToModValue = kMotivesValues;
			base.OnAddition(bm, bi, travelReaddition);
		}
	}
}
