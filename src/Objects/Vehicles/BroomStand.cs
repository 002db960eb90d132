/*
 * Holds one MagicBroom in a single containment slot and tracks which broom has reserved it. The
 * hand-tool check refuses anything but the reserved broom, any other slot, and lots that
 * Vehicle.IsValidLotToPlace rejects. Slotting a broom records the reservation and links the broom
 * back to this stand, and unslotting clears it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class BroomStand : GameObject
    {
		/// <summary>
		/// Every broom gets the same slot, and the argument is never read.
		/// </summary>
		public static Slot GetContainmentSlot(MagicBroom broom)
		{
			return (Slot)2820733094u;
		}

		public MagicBroom ReservedBroom
		{
			get
			{
				return this.mReservedBroom;
			}
			set
			{
				this.mReservedBroom = value;
			}
		}

		/// <summary>
		/// With bYield the broom fades out before the geometry swap and reparenting. In both cases
		/// it fades back in once it is in the slot.
		/// </summary>
		public void ParkBroom(MagicBroom broom, bool bYield)
		{
			if (bYield)
			{
				broom.FadeOut(true);
			}
			broom.SetGeometryState("broomForStand");
			broom.ParentToSlot(this, GetContainmentSlot(broom));
			broom.FadeIn(false);
		}

		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			// While one broom is reserved, every other object is refused, so the hand tool can put
			// at most one broom here.
			if (this.mReservedBroom != null && this.mReservedBroom != objectToPlaceInSlot)
			{
				return false;
			}
			if (slot != (Slot)2820733094u)
			{
				return false;
			}
			MagicBroom magicBroom = objectToPlaceInSlot as MagicBroom;
			if (magicBroom != null)
			{
				checks.IgnoreSlotPlacementFlags = true;
			}
			return magicBroom != null && Vehicle.IsValidLotToPlace(GetOwnerLot());
		}

		public override void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
		{
			MagicBroom magicBroom = objectPlacedInSlot as MagicBroom;
			this.mReservedBroom = magicBroom;
			magicBroom.mBroomStand = this;
		}

		public override void OnHandToolChildUnslotted(IGameObject objectRemovedFromSlot, Slot slot)
		{
			MagicBroom magicBroom = objectRemovedFromSlot as MagicBroom;
			// Only removing the reserved broom clears the reservation.
			if (magicBroom == this.mReservedBroom)
			{
				this.mReservedBroom = null;
			}
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(BroomStand.sLocalizationKey + ":" + name, parameters);
		}
		/// <summary>
		/// Substring(6) drops "Sims3." and the dots become slashes, giving
		/// "Gameplay/Objects/Vehicles/BroomStand".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.Vehicles".Substring(6).Replace('.', '/') + "/BroomStand";
		private MagicBroom mReservedBroom;
	}
}
