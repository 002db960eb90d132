/*
 * Shared base for the bio boost and bio drain buffs. An instance keeps the Sim it sits on, the ID
 * of the linked partner Sim, and two parallel arrays of motives and per-update deltas that
 * subclasses fill in OnAddition. It also keeps the time of the last update. Subclasses call
 * UpdateAlienBoostDrain from their timeout ticks, and OnAddition stamps the start time so the
 * first update waits a full interval. On removal, all four boost and drain buffs are stripped from
 * the partner Sim, which ends the pairing on that side as well.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAlienBoostDrain : Buff
	{
		public class BuffInstanceAlienBoostDrain : BuffInstance
		{
			/// <summary>
			/// Set through SetTargetSim and read back through TargetSim. It is the Sim whose
			/// motives are changed.
			/// </summary>
			private SimDescription mOwningSim;

			public DateAndTime LastTimeUpdated = DateAndTime.Invalid;

			/// <summary>
			/// The partner Sim, resolved with SimDescription.Find when needed.
			/// </summary>
			public ulong LinkedSimID;

			public CommodityKind[] MotivesToMod;

			/// <summary>
			/// Index i holds the delta for MotivesToMod[i], so this array must be at least as long
			/// as MotivesToMod.
			/// </summary>
			public float[] MotivesToModValue;

			public BuffInstanceAlienBoostDrain()
			{
			}

			public BuffInstanceAlienBoostDrain(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				return new BuffInstanceAlienBoostDrain(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void SetTargetSim(SimDescription targetSim)
			{
				mOwningSim = targetSim;
			}

			public override SimDescription TargetSim
			{
				get
				{
					return mOwningSim;
				}
			}

			/// <summary>
			/// Adds each delta to the matching motive, skipping motives the Sim lacks. For example,
			/// Fun at 40 with a delta of 5 becomes 45. Nothing happens while the Sim is not
			/// instantiated. MotivesToMod must already be set by a subclass's OnAddition.
			/// </summary>
			public void UpdateAlienBoostDrain()
			{
				Sim createdSim = TargetSim.CreatedSim;
				if (createdSim == null)
				{
					return;
				}
				CommodityKind[] array = MotivesToMod;
				for (int i = 0; i < array.Length; i++)
				{
					CommodityKind commodityKind = array[i];
					if (createdSim.Motives.HasMotive(commodityKind))
					{
						createdSim.Motives.SetValue(commodityKind, createdSim.Motives.GetValue(commodityKind) + MotivesToModValue[i]);
					}
				}
			}
		}

		public BuffAlienBoostDrain(Buff.BuffData info)
			: base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceAlienBoostDrain(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceAlienBoostDrain buffInstanceAlienBoostDrain = bi as BuffInstanceAlienBoostDrain;
			buffInstanceAlienBoostDrain.LastTimeUpdated = SimClock.CurrentTime();
			base.OnAddition(bm, bi, travelReaddition);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffInstanceAlienBoostDrain buffInstanceAlienBoostDrain = bi as BuffInstanceAlienBoostDrain;
			SimDescription simDescription = SimDescription.Find(buffInstanceAlienBoostDrain.LinkedSimID);
			// The partner may be gone or not instantiated; in that case only this Sim's buff is
			// removed.
			if (simDescription != null && simDescription.CreatedSim != null)
			{
				BuffManager buffManager = simDescription.CreatedSim.BuffManager;
				buffManager.RemoveElement(BuffNames.BeingBioBoosted);
				buffManager.RemoveElement(BuffNames.BeingBioDrained);
				buffManager.RemoveElement(BuffNames.BioBoostAnother);
				buffManager.RemoveElement(BuffNames.BioDrainAnother);
			}
			base.OnRemoval(bm, bi);
		}
	}
}
