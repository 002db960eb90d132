/*
 * Gives a Sim the walk-of-shame walk while away from home and ends the buff when the Sim reaches
 * the home lot. OnAddition removes StrideOfPride, requests the walk style and hooks OnLotChanged
 * to the static Sim.OnLotChangedEvent. OnRemoval unhooks the handler only when no other Sim still
 * holds the buff.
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
	public class BuffWalkOfShame : Buff
	{
		public BuffWalkOfShame(BuffData info) : base(info)
		{
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (base.ShouldAdd(bm, axisEffected, moodValue))
			{
				return !bm.Actor.IsAtHome;
			}
			return false;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			Sim actor = bm.Actor;
			actor.BuffManager.RemoveElement(BuffNames.StrideOfPride);
			actor.RequestWalkStyle(Sim.WalkStyle.WalkOfShameWalk);
			// Unsubscribing first leaves exactly one handler attached even when several Sims gain
			// the buff. Both delegates wrap the same method on this buff object.
			Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnLotChanged);
			Sim.OnLotChangedEvent += new Sim.OnLotChanged(OnLotChanged);
		}
		
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// The shared handler must stay attached while any other Sim has the buff. The removed
			// Sim is skipped because it can still hold the buff during this call.
			if (!AnotherSimHasBuff(bm.Actor))
			{
				Sim.OnLotChangedEvent -= new Sim.OnLotChanged(OnLotChanged);
			}
			Sim actor = bm.Actor;
			actor.UnrequestWalkStyle(Sim.WalkStyle.WalkOfShameWalk);
			base.OnRemoval(bm, bi);
		}

		private static bool AnotherSimHasBuff(Sim actor)
		{
			foreach (Sim sim in Queries.GetObjects<Sim>())
			{
				if (sim != actor && sim.BuffManager != null && sim.BuffManager.HasElement(BuffNames.WalkOfShame))
				{
					return true;
				}
			}
			return false;
		}

		private void OnLotChanged(Sim sim, Lot oldLot, Lot newLot)
		{
			BuffManager buffManager = sim.BuffManager;
			// The event fires for every Sim. This check limits removal to Sims that hold the buff
			// and have arrived at their home lot.
			if (sim.LotHome == newLot && buffManager.HasElement(BuffNames.WalkOfShame))
			{
				buffManager.RemoveElement(BuffNames.WalkOfShame);
			}
		}
	}

}
