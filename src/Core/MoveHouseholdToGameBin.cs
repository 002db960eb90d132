/*
 * A debug interaction that sends the household of the clicked lot to the game bin and moves sims
 * off the lot, leaving the lot itself in place. Like the bulldoze cheat, it credits the household
 * with the worth of its objects before binning it. Unlike that cheat, it first strips the
 * ensorcelled buff from any sim that has it and leaves those sims out of the relocation. The
 * remaining sims are reset, a yield follows, and then each is placed on a road or outside the lot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;


namespace Sims3.Gameplay.Core
{
	class MoveHouseholdToGameBin : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, MoveHouseholdToGameBin>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Move Household To Game Bin";
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);

			mLot = LotManager.GetLot(parameters.Hit.mId);
		}

		protected override bool Run()
		{
			if (mLot != null)
			{
				if (mLot.Household != null)
				{
					Household primaryHousehold = mLot.Household;
					int netWorthOfObjects = primaryHousehold.ComputeNetWorthOfObjectsInHousehold(true);
					primaryHousehold.ModifyFamilyFunds(netWorthOfObjects);
					Bin.Singleton.StoreHousehold(primaryHousehold);
				}

				List<Sim> actors = mLot.GetAllActors();
				// Remove any ensorcelled actors from the array.
				for (int index = actors.Count - 1; index > -1; index--)
				{
					// An ensorcelled sim loses the buff and is then neither reset nor moved.
					if (actors[index].BuffManager.HasElement(BuffNames.Ensorcelled))
					{
						actors[index].BuffManager.RemoveElement(BuffNames.Ensorcelled);
						actors.Remove(actors[index]);
					}
				}

				// Place them out of lot for a while
				uint findPlaceCounter = 0;

				foreach (Sim actor1 in actors)
				{
					actor1.SetObjectToReset();
				}

				// Yields once so the resets and the repositioning happen in separate steps.
				Simulator.Sleep(0);

				foreach (Sim actor2 in actors)
				{
					Vector3 entryPoint = Vector3.Zero;
					Quaternion rotation = Quaternion.Identity;
					// A road spot near the sim is tried first; the outside-lot search is the
					// fallback, and it shares one counter across all sims.
					if (!World.FindPlaceOnRoad(actor2.Proxy, actor2.Position, 4u, ref entryPoint, ref rotation))
					{
						LotManager.FindPlaceOutsideLot(mLot, ref findPlaceCounter, ref entryPoint);
					}

					actor2.SetPosition(entryPoint);
				}
				Simulator.Sleep(0);
			}
			return true;
		}

		protected Lot mLot;
	}
}
