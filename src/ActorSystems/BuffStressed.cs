/*
 * Stressed buff whose addition can force a werewolf to transform and shows a trait tip to Childish
 * Sims.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffStressed : Buff
	{
		public BuffStressed(BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// The transformation is tried only for werewolves without WhatJustHappened, and the
			// event is sent only when ForceTransformation returns true.
			if (bm.Actor.OccultManager.HasOccultType(OccultTypes.Werewolf) && !bm.HasElement(BuffNames.WhatJustHappened) && OccultWerewolf.ForceTransformation(bm.Actor))
			{
				EventTracker.SendEvent(EventTypeId.kMoodTransformation, bm.Actor);
			}
			// The base addition runs after the werewolf step and before the tip.
			base.OnAddition(bm, bi, travelReaddition);
			if (bm.Actor.HasTrait(TraitNames.Childish))
			{
				TraitTipsManager.ShowTraitTip(13271263770231521760uL, bm.Actor, TraitTipsManager.TraitTipCounterIndex.Childish, TraitTipsManager.kChildishCountOfStressedBuffsAdded);
			}
		}
	}
}
