/*
 * A debug interaction that stores the clicked lot, with its terrain and objects, in the game bin,
 * then moves every sim off the lot and bulldozes it. Storing comes first. If storing fails,
 * nothing else happens and Run returns false. On success, sims are reset and relocated before the
 * lot is cleared.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using System.Collections.Generic;


namespace Sims3.Gameplay.Core
{
	class MoveLotToGameBin : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, MoveLotToGameBin>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Move Lot To Game Bin";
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
				// Get the entire lot, its terrain and all objects in it.
				if (!Bin.Singleton.StoreLot(mLot))
				{
					return false;
				}

				// Place them out of lot for a while
				List<Sim> actors = mLot.GetAllActors();
				// The counter is shared by all outside-lot searches in the loop below.
				uint findPlaceCounter = 0;

				foreach (Sim actor1 in actors)
				{
					actor1.SetObjectToReset();
				}

				Simulator.Sleep(0);

				foreach (Sim actor2 in actors)
				{
					Vector3 entryPoint = Vector3.Zero;
					Quaternion rotation = Quaternion.Identity;
					if (!World.FindPlaceOnRoad(actor2.Proxy, actor2.Position, 4u, ref entryPoint, ref rotation))
					{
						LotManager.FindPlaceOutsideLot(mLot, ref findPlaceCounter, ref entryPoint);
					}

					actor2.SetPosition(entryPoint);
				}

				Simulator.Sleep(0);

				// Bulldozing happens only after the lot has been stored and all sims were moved.
				mLot.Bulldoze();
			}
			return true;
		}

		protected Lot mLot;
	}
}
