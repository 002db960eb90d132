/*
 * A buff on the Sim performing a bio boost. At each interval it lowers its own Fun, Social, Energy
 * and Hygiene by 5 and raises liking toward the linked partner by kLTRChange. The interval and the
 * motive tables work the same way as in the other boost and drain buffs, with OnAddition filling
 * the tables before the base stamps the time. The donor loses what the boosted Sim gains.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBioBoostAnother : BuffAlienBoostDrain
	{
		public class BuffInstanceBioBoostAnother : BuffAlienBoostDrain.BuffInstanceAlienBoostDrain
		{
			public BuffInstanceBioBoostAnother()
			{
			}

			public BuffInstanceBioBoostAnother(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceBioBoostAnother(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void OnTimeOutUpdated()
			{
				// Each qualifying tick applies the motive step and the liking step together. For
				// example, over 9 minutes of ticks, three updates give -15 to each listed motive
				// and +3 liking.
				if (SimClock.ElapsedTime(TimeUnit.Minutes, base.LastTimeUpdated) >= kMotivesUpdateFrequency)
				{
					UpdateAlienBoostDrain();
					// Only the partner's SimDescription is needed here, so liking still changes
					// while the partner is not instantiated; it is skipped only when Find returns
					// null.
					SimDescription simDescription = SimDescription.Find(LinkedSimID);
					if (simDescription != null)
					{
						// The relationship is fetched with this buff's Sim and the partner.
						Relationship relationship = Relationship.Get(TargetSim, simDescription, true);
						relationship.LTR.UpdateLiking(kLTRChange);
					}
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

		[Tunable]
		[TunableComment("LTR change between the two Sims.  Happens at the frequency defined in kMotivesUpdateFrequency.")]
		private static int kLTRChange = 1;

		public BuffBioBoostAnother(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBioBoostAnother(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceBioBoostAnother buffInstanceBioBoostAnother = bi as BuffInstanceBioBoostAnother;
			buffInstanceBioBoostAnother.MotivesToMod = kMotivesToModify;
			buffInstanceBioBoostAnother.MotivesToModValue = kMotivesValues;
			base.OnAddition(bm, bi, travelReaddition);
		}
	}
}
