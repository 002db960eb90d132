/*
 * A buff for the Sim being bio drained. It mirrors the boosted buff but subtracts 5 from Fun,
 * Social, Energy and Hygiene every kMotivesUpdateFrequency Sim minutes through the shared base
 * update. ShouldAdd rejects it when the Sim already has either the boosted or the drained buff, so
 * the two never coexist and neither doubles up. OnAddition sets the motive tables before calling
 * base, which records the start time.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBeingBioDrained : BuffAlienBoostDrain
	{
		public class BuffInstanceBeingBioDrained : BuffAlienBoostDrain.BuffInstanceAlienBoostDrain
		{
			public BuffInstanceBeingBioDrained()
			{
			}

			public BuffInstanceBeingBioDrained(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceBeingBioDrained(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void OnTimeOutUpdated()
			{
				// The elapsed time is measured from the last update, and the stamp is set to now.
				// For example, an update at 10:00 followed by a tick at 10:05 applies one -5 step,
				// and the next step is due at 10:08.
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
			-5f,
			-5f,
			-5f,
			-5f
		};

		public BuffBeingBioDrained(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBeingBioDrained(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Both names are checked, so a drain cannot stack on an existing drain or replace an
			// active boost.
			if (bm.HasAnyElement(BuffNames.BeingBioBoosted, BuffNames.BeingBioDrained))
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceBeingBioDrained buffInstanceBeingBioDrained = bi as BuffInstanceBeingBioDrained;
			// These arrays are shared by reference with the static tunables.
			buffInstanceBeingBioDrained.MotivesToMod = kMotivesToModify;
			buffInstanceBeingBioDrained.MotivesToModValue = kMotivesValues;
			base.OnAddition(bm, bi, travelReaddition);
		}
	}
}
