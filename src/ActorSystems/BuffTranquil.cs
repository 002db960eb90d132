/*
 * Calms a Sim by clearing negative anger and stress buffs and raising a negative Fun value to
 * zero. ShouldBlock also keeps new negative anger or stress buffs out while this buff is active,
 * except for the two guids it lists. BuffCompletelyAtEase and BuffRejuvinated inherit all of this
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTranquil : Buff
	{
		public BuffTranquil(Buff.BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// The guids are collected first and removed after the loop, so bm.List is not changed
			// while it is being enumerated.
			List<BuffNames> list = new List<BuffNames>();
			foreach (BuffInstance buffInstance in bm.List)
			{
				// The sign test reads the matched buff, so only negative anger or stress buffs
				// are removed.
				if ((buffInstance.mAxisEffected == MoodAxis.Angry || buffInstance.mAxisEffected == MoodAxis.Stressed) && buffInstance.EffectValueForSim(bm.Actor) < 0)
				{
					list.Add(buffInstance.mBuffGuid);
				}
			}
			foreach (BuffNames guid in list)
			{
				bm.RemoveElement(guid);
			}
			float value = bm.Actor.Motives.GetValue(CommodityKind.Fun);
			// Adding the negated value lifts Fun exactly to zero: at -30, ChangeValue adds 30 to
			// give 0. Fun that is already zero or above is left alone.
			if (value < 0f)
			{
				bm.Actor.Motives.ChangeValue(CommodityKind.Fun, -value);
			}
		}

		public override bool ShouldBlock(Buff b)
		{
			// The two listed guids are exempt. Any other buff is blocked only if its axis is Angry
			// or Stressed and its base effect value is below zero.
			return ((BuffNames)b.Guid != (BuffNames)13069727813687623584UL && (BuffNames)b.Guid != (BuffNames)13069727813687623568UL) && (b.AxisEffected == MoodAxis.Angry || b.AxisEffected == MoodAxis.Stressed) && b.EffectValue < 0;
		}
	}
}
