/*
 * Gives a Sim the stride-of-pride walk while away from the home lot. ShouldAdd requires the base
 * check to pass and the current lot to differ from the home lot. OnAddition removes WalkOfShame
 * before requesting the stride walk style, and OnRemoval withdraws that style.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffStrideOfPride : Buff
	{
		public BuffStrideOfPride(BuffData info) : base(info)
		{
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (base.ShouldAdd(bm, axisEffected, moodValue))
			{
				Sim actor = bm.Actor;
				return actor.LotCurrent != actor.LotHome;
			}
			return false;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			Sim actor = bm.Actor;
			// Removing WalkOfShame first keeps the two opposite walk styles from both being
			// requested. BuffWalkOfShame removes this buff in the same way.
			actor.BuffManager.RemoveElement(BuffNames.WalkOfShame);
			actor.RequestWalkStyle(Sim.WalkStyle.StrideOfPrideWalk);
		}
		
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			Sim actor = bm.Actor;
			actor.UnrequestWalkStyle(Sim.WalkStyle.StrideOfPrideWalk);
			base.OnRemoval(bm, bi);
		}
	}

}
