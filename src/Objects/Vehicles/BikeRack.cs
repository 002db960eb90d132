/*
 * Tracks which bicycle each rack slot is reserved for, next to the object actually parented in
 * that slot. ParkBike fades a bike out, records the reservation, attaches it to the slot and sets
 * a persisted alarm whose FadeBikeIn callback adds the bike back to the world and fades it in.
 * FindSpace treats a slot as free only when it is neither reserved nor occupied. The hand-tool
 * overrides decide what may be dropped on the rack and keep the reservation array in step with
 * manual placement and removal. PostWorldLoadFixup rebuilds the array from slot contents after a
 * world load.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class BikeRack : GameObject, IVehicleContainer
	{
		/// <summary>
		/// Holds the rack, bike and slot for the delayed fade-in, so the alarm callback can carry
		/// them across a save.
		/// </summary>
		[Persistable]
		private class FadeBikeIn
		{
			private FadeBikeIn()
			{}

			public FadeBikeIn(BikeRack rack, Bicycle bike, int slotIndex)
			{
				mRack = rack;
				mBike = bike;
				mSlotIndex = slotIndex;
			}

			public void Callback()
			{
				mBike.AddToWorld();
				mBike.FadeIn(false);
				// A bike away from its home lot keeps its slot but loses the reservation once it
				// reappears. On its home lot the reservation stays.
				if (mBike.LotHome != mBike.LotCurrent)
				{
					mRack.mReservedBikes[mSlotIndex] = null;
				}
			}

			BikeRack mRack;
			Bicycle mBike;
			int mSlotIndex;
		}

		/// <summary>
		/// Indexed like kBikeSlots. An entry is set from the moment ParkBike starts parking, before
		/// the fade-in alarm fires.
		/// </summary>
		private Bicycle[] mReservedBikes = new Bicycle[sBikeSlots];

		public Bicycle[] ReservedBikes
		{
			get { return mReservedBikes; }
		}

		/// <summary>
		/// Passed as both offset arguments of AttachToSlot, shifting scooters 0.19 along x.
		/// </summary>
		private static Vector3 kScooterOffset = new Vector3(0.19f, 0.0f, 0.0f);
		private static Slot[] kBikeSlots = new Slot[] { Slot.ContainmentSlot_0 };
		/// <summary>
		/// With the one slot listed, every loop over the slots runs once and 0 is the only valid
		/// slot index.
		/// </summary>
		private static int sBikeSlots = kBikeSlots.Length;

		#region Post World Load Stuff

		public static void PostWorldLoadFixup()
		{
			BikeRack[] bikeRacks = Queries.GetObjects<BikeRack>();

			foreach (BikeRack rack in bikeRacks)
			{
				// i keeps mReservedBikes aligned with kBikeSlots. A slot holding a non-Bicycle
				// object, or nothing, is recorded as null.
				int i = 0;
				foreach (Slot s in kBikeSlots)
				{
					Bicycle bike = rack.GetContainedObject(s) as Bicycle;

					rack.mReservedBikes[i] = bike;

					i++;
				}
			}
		}

		#endregion

		/// <summary>
		/// slotIndex must be a valid index into kBikeSlots, such as one returned by FindSpace. If
		/// the slot is already occupied, nothing happens and the reservation is left unchanged.
		/// </summary>
		public void ParkBike(Bicycle bike, int slotIndex)
		{
			IGameObject objInExitSlot = GetContainedObject(kBikeSlots[slotIndex]);
			if (objInExitSlot == null)
			{
				bike.FadeOut(false);
				mReservedBikes[slotIndex] = bike;

				if (bike is Scooter)
				{
					Slots.AttachToSlot(bike.ObjectId, ObjectId, (uint)kBikeSlots[slotIndex], true, ref kScooterOffset, ref kScooterOffset, 0);
				}
				else
				{
					bike.ParentToSlot(this, kBikeSlots[slotIndex]);
				}
				FadeBikeIn callbackObject = new FadeBikeIn(this, bike, slotIndex);
				AddAlarm(kGlobalObjectFadeTime, TimeUnit.Minutes, callbackObject.Callback, "Fade Bike In", AlarmType.AlwaysPersisted);
			}
		}
		/// <summary>
		/// Gathers the occupant of each slot, in slot order, cast to Bicycle.
		/// </summary>
		public List<Bicycle> GetContainedBikes()
		{
			List<Bicycle> containedBikes = new List<Bicycle>();
			for (int i = 0; i < sBikeSlots; i++)
			{
				IGameObject bikeInSlot = GetContainedObject(kBikeSlots[i]);
				if (bikeInSlot != null)
				{
					containedBikes.Add(bikeInSlot as Bicycle);
				}
			}
			return containedBikes;
		}

		/// <summary>
		/// Looks for an empty slot on this rack.
		/// </summary>
		/// <param name="slotIndex">Returns the index of the slot that we have found, or -1 if we do not find one.</param>
		/// <returns>true if we found a slot.</returns>
		public bool FindSpace(out int slotIndex)
		{
			for (int i = 0; i < sBikeSlots; i++)
			{
				if (mReservedBikes[i] == null && GetContainedObject(kBikeSlots[i]) == null)
				{
					slotIndex = i;
					return true;
				}
			}
			slotIndex = -1;
			return false;

		}

		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			// When the target is one of the rack's bike slots, slot placement flags are ignored.
			// The final answer also requires the owner lot to pass Vehicle.IsValidLotToPlace.
			bool ret = objectToPlaceInSlot is Bicycle && !(objectToPlaceInSlot is Motorcycle);
			if (ret)
			{
				for (int i = 0; i < sBikeSlots; i++)
				{
					if (slot == kBikeSlots[i])
					{
						checks.IgnoreSlotPlacementFlags = ret;
						break;
					}
				}
			}
			return ret && Vehicle.IsValidLotToPlace(GetOwnerLot());
		}

		public override void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
		{
			Bicycle bike = objectPlacedInSlot as Bicycle;
			// A scooter is reattached with the same offset ParkBike uses. The reservation is then
			// set for whichever rack slot received the object.
			if(bike is Scooter)
			{
				Slots.AttachToSlot(bike.ObjectId, ObjectId, (uint)slot, true, ref kScooterOffset, ref kScooterOffset, 0);
			}
			for (int i = 0; i < sBikeSlots; i++)
			{
				if (slot == kBikeSlots[i])
				{
					mReservedBikes[i] = bike;
					return;
				}
			}
		}

		/// <summary>
		/// Clears the reservation for that slot, whichever object was removed.
		/// </summary>
		public override void OnHandToolChildUnslotted(IGameObject objectRemovedFromSlot, Slot slot)
		{
			for (int i = 0; i < sBikeSlots; i++)
			{
				if (slot == kBikeSlots[i])
				{
					mReservedBikes[i] = null;
					return;
				}
			}
		}

	}
}
