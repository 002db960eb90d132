/*
 * A debug interaction that sends the household of the clicked lot to the game bin, moves every sim
 * off the lot and then bulldozes it. Init resolves the lot from the hit id into mLot, and Run
 * reads it. Before binning, Run credits the household with the net worth of its objects. It then
 * resets each sim, places each one on a nearby road or outside the lot, and clears the lot last.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Core
{
	internal class BulldozeThisLot : ImmediateInteraction<Sim, GameObject>
	{
		/// <summary>
		/// Test always returns true, so this entry is offered on any target for any sim.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, BulldozeThisLot>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Bulldoze This Lot";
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
					// The worth of the household's objects is added to family funds before the
					// household is stored, so the bulldozing below does not cost it that value.
					int netWorthOfObjects = primaryHousehold.ComputeNetWorthOfObjectsInHousehold(true);
					primaryHousehold.ModifyFamilyFunds(netWorthOfObjects);
					Bin.Singleton.StoreHousehold(primaryHousehold);
				}

				// Place them out of lot for a while
				List<Sim> actors = mLot.GetAllActors();
				// One counter is shared by all sims and passed by reference to each
				// FindPlaceOutsideLot call, so any change a call makes carries over to the next
				// sim.
				uint findPlaceCounter = 0;

				foreach (Sim actor1 in actors)
				{
					actor1.SetObjectToReset();
				}

				// Yields this task once between resetting the sims and repositioning them.
				Simulator.Sleep(0);

				foreach (Sim actor2 in actors)
				{
					Vector3 entryPoint = Vector3.Zero;
					Quaternion rotation = Quaternion.Identity;
					// A road spot near the sim's current position is tried first; the outside-lot
					// search is used only when that fails.
					if (!World.FindPlaceOnRoad(actor2.Proxy, actor2.Position, 4u, ref entryPoint, ref rotation))
					{
						LotManager.FindPlaceOutsideLot(mLot, ref findPlaceCounter, ref entryPoint);
					}

					actor2.SetPosition(entryPoint);
				}

				Simulator.Sleep(0);

				mLot.Bulldoze();
			}
			return true;
		}

		protected Lot mLot;
	}
}
