/*
 * Runs a looping crowd scene: every Sim within 150 units of a fixed world point gets its own
 * BusyCrowd, which sends that Sim from trash pile to trash pile forever. Create builds one
 * situation per Sim from a shared pile list and registers it in sList. Each Route state sends the
 * Sim to the first pile in its list and requeues that pile near the back. Route then replaces
 * itself with a fresh Route when the walk ends, whether it succeeded or failed. Toggle alternates
 * between Create and Destroy.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;
namespace Sims3.Gameplay.Situations
{
	internal class BusyCrowd : RootSituation
	{
		public class Route : ChildSituation<BusyCrowd>
		{
			private Route()
			{
			}

			public Route(BusyCrowd parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Takes the head pile, sends the Sim to it, and reinserts it either just before the
			/// last element or at the end. With piles A,B,C, removing A leaves B,C, and A goes to
			/// B,A,C or B,C,A, so the next target is never the pile just visited. Create requires
			/// at least two piles, so Count-1 is never negative.
			/// </summary>
			public override void Init(BusyCrowd parent)
			{
				TrashPile trashPile = parent.mObjects[0];
				ForceSituationSpecificInteraction(trashPile, parent.mActor, TrashPile.DEBUG_GoToObject.Singleton, null,OnRoute, OnRouteFailed);
				parent.mObjects.RemoveAt(0);
				if (RandomGen.NextDouble() > 0.5)
				{
					parent.mObjects.Insert(parent.mObjects.Count - 1, trashPile);
				}
				else
				{
					parent.mObjects.Insert(parent.mObjects.Count, trashPile);
				}
			}

			/// <summary>
			/// Success and failure both start a new Route, so the Sim keeps walking until the
			/// situation exits.
			/// </summary>
			private void OnRoute(Sim actor, float value)
			{
				base.Parent.SetState(new Route(base.Parent));
			}

			private void OnRouteFailed(Sim actor, float value)
			{
				base.Parent.SetState(new Route(base.Parent));
			}
		}

		private static bool sCreated = false;

		private static List<BusyCrowd> sList = new List<BusyCrowd>();

		private Sim mActor;

		private List<TrashPile> mObjects;

		public static void Toggle()
		{
			if (!sCreated)
			{
				Create();
			}
			else
			{
				Destroy();
			}
			// Flips even when Create returned early for lack of piles, so the next call runs
			// Destroy on an empty sList.
			sCreated = !sCreated;
		}

		public static void Create()
		{
			Vector3 position = new Vector3(985f, 43f, 1058f);
			List<TrashPile> list = new List<TrashPile>(Queries.GetObjects<TrashPile>(position, 150f));
			if (list.Count < 2)
			{
				return;
			}
			Sim[] objects = Queries.GetObjects<Sim>(position, 150f);
			foreach (Sim sim in objects)
			{
				List<TrashPile> objects2 = new List<TrashPile>(list);
				BusyCrowd item = new BusyCrowd(sim, objects2, LotManager.GetWorldLot());
				sList.Add(item);
				// Rotates the master list by one per Sim after taking a copy, so Sims start at
				// different piles.
				TrashPile item2 = list[0];
				list.RemoveAt(0);
				list.Add(item2);
			}
		}

		public static void Destroy()
		{
			foreach (BusyCrowd s in sList)
			{
				if (s.mActor != null && s.mActor.CurrentInteraction != null)
				{
					// Cancels only the head of the queue, which is the forced walk, before
					// exiting.
					s.mActor.InteractionQueue.CancelNthInteraction(0);
				}
				s.Exit();
			}
			sList.Clear();
		}

		private BusyCrowd()
		{
		}

		public BusyCrowd(Sim actor, List<TrashPile> objects, Lot lot)
			: base(lot)
		{
			mActor = actor;
			mObjects = objects;
			SetState(new Route(this));
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			if (participant == mActor)
			{
				Exit();
			}
		}
	}
}
