/*
 * Base behaviour for posts that hold a boat in one of several containment slots. A parked boat is
 * found by scanning those slots. Parking, hand-tool slotting and the world-load fixup each record
 * the boat as the reserved vehicle, start a tether visual effect from boat to post, and enable a
 * pathing footprint; unreserving and unslotting undo these steps. Parking with a fade hides the
 * boat and schedules an alarm that fades it back in. Subclasses choose the tether effect name, the
 * footprint name and whether come-and-see is allowed.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public abstract class MooringPost : GameObject, INotHauntable, IVehicleContainer, ISupportsBuyingVehicles, IHasComeAndSeeTest
	{
		protected static Slot kMooringPostFXSlot = (Slot)831137836;
		private Boat mReservedVehicle = null;
		private VisualEffect mTetherEffect = null;
		/// <summary>
		/// Static, so every post shares it; GetPurchasableVehicleInfo returns this same list.
		/// </summary>
		public static List<Vehicle.VehicleInfo> sPurchasableVehicleInfo = new  List<Vehicle.VehicleInfo>();
		/// <summary>
		/// The array order sets the search order in GetParkedBoat, and the first boat found wins.
		/// </summary>
		private static readonly Slot[] sPossibleContainmentSlots = { (Slot)2820733094, (Slot)2820733095, (Slot)2820733092, (Slot)2820733093, (Slot)2820733090 };
		public Boat ReservedVehicle
		{
			get
			{
				return this.mReservedVehicle;
			}
		}
		protected virtual string TetherEffectName
		{
			get
			{
				return string.Empty;
			}
		}
		public override void OnStartup()
		{
			base.OnStartup();
			this.StartTetherEffect();
			this.AddInteraction(Vehicle.BuyVehicleFromISupportsBuyingVehicles.Singleton);
		}
		public static void PostWorldLoadFixup()
		{
			MooringPost[] objects = Queries.GetObjects<MooringPost>();
			MooringPost[] array = objects;
			for (int i = 0; i < array.Length; i++)
			{
				MooringPost mooringPost = array[i];
				Boat parkedBoat = mooringPost.GetParkedBoat();
				if (parkedBoat != null)
				{
					if (parkedBoat !=  mooringPost.mReservedVehicle)
					{
						mooringPost.mReservedVehicle = parkedBoat;
					}
					// A boat found in a slot becomes the reservation even if a different one was
					// recorded, and its idle, tether and footprint are restored without pushing
					// sims. Posts with no boat have their footprint disabled.
					parkedBoat.StartBoatIdle(true);
					mooringPost.StartTetherEffect();
					mooringPost.EnableWaterFootprint(false);
				}
				else
				{
					mooringPost.DisableWaterFootprint();
				}
			}
		}
		private void EnableWaterFootprint(bool doPush)
		{
			string pathingFootprintName = GetPathingFootprintName();
			// An empty footprint name, as a subclass may return, leaves footprints untouched.
			if (pathingFootprintName != string.Empty)
			{
				if (doPush)
				{
					base.EnableFootprintAndPushSims(ResourceUtils.HashString32(pathingFootprintName), null);
				}
				else
				{
					base.EnableFootprint(pathingFootprintName);
				}
			}
		}
		private void DisableWaterFootprint()
		{
			string pathingFootprintName = GetPathingFootprintName();
			if (pathingFootprintName != string.Empty)
			{
				base.DisableFootprint(pathingFootprintName);
			}
		}
		public virtual bool ShouldComeAndSeeBeAllowed()
		{
			return false;
		}
		public List<Vehicle.VehicleInfo> GetPurchasableVehicleInfo()
		{
			return MooringPost.sPurchasableVehicleInfo;
		}
		public Vehicle GetContainedVehicle()
		{
			return  GetParkedBoat();
		}
		public bool TryParkVehicle(Vehicle vehicle)
		{
			Boat boat = vehicle as Boat;
			if (boat != null)
			{
				this.ParkVehicle(boat, false);
				return true;
			}
			return false;
		}
		protected virtual void StartTetherEffect()
		{
			// The previous effect is stopped first, so restarting does not stack effects on this
			// post.
			this.StopTetherEffect();
			Boat parkedBoat = this.GetParkedBoat();
			if (parkedBoat != null)
			{
				Slot mooringSlot = parkedBoat.FXMooringSlot;
				// The effect is parented to the boat's mooring slot and aimed at the post's FX
				// slot.
				this.mTetherEffect = VisualEffect.Create(this.TetherEffectName);
				this.mTetherEffect.ParentTo(parkedBoat, mooringSlot);
				this.mTetherEffect.SetTargetObjectAndSlotOrBone( this, kMooringPostFXSlot, false);
				this.mTetherEffect.Start();
			}
		}
		protected virtual void StopTetherEffect()
		{
			if (this.mTetherEffect != null)
			{
				this.mTetherEffect.Stop();
				this.mTetherEffect.Dispose();
				this.mTetherEffect = null;
			}
		}
		public override void Dispose()
		{
			this.StopTetherEffect();
			base.Dispose();
		}
		public virtual Boat GetParkedBoat()
		{
			Boat result = null;
			Slot[] array = MooringPost.sPossibleContainmentSlots;
			for (int i = 0; i < array.Length; i++)
			{
				Slot slot = array[i];
				result = (GetContainedObject(slot) as Boat);
				if (result != null)
				{
					break;
				}
			}
			return result;
		}
		public IOwnableVehicle GetContainedOwnableBoat()
		{
			return  GetParkedBoat() as IOwnableVehicle;
		}
		public virtual string GetPathingFootprintName()
		{
			return "pathingToggle";
		}
		public void ParkVehicle(Boat vehicle)
		{
			ParkVehicle(vehicle, true);
		}
		public void ParkVehicle(Boat vehicle, bool doFade)
		{
			Boat parkedBoat =  GetParkedBoat();
			// If a boat is already parked, the call does nothing, and the given boat is neither
			// reserved nor slotted.
			if (parkedBoat == null)
			{
				EnableWaterFootprint(true);
				if (doFade)
				{
					vehicle.FadeOut(false);
				}
				mReservedVehicle = vehicle;
				// The slot is chosen by boat type through GetSlot; for example, a Speedboat uses
				// the same slot as a NormalBoat.
				vehicle.ParentToSlot((IGameObject)this, GetSlot(vehicle));
				BoatOwnable boat = vehicle as BoatOwnable;
				if (boat != null)
				{
					boat.DoSpecificAfterParkingBehavior();
				}
				StartTetherEffect();
				if (doFade)
				{
					// FadeBoatIn runs kGlobalObjectFadeTime minutes later to add the reserved boat
					// back to the world and fade it in.
					base.AddAlarm(GameObject.kGlobalObjectFadeTime, TimeUnit.Minutes, FadeBoatIn, "Fade Boat In", AlarmType.AlwaysPersisted);
				}
			}
		}
		public void UnReserveSpot(Boat vehicle)
		{
			StopTetherEffect();
			// Only a matching reservation is cleared, but the tether is stopped and the footprint
			// disabled in every case.
			if (mReservedVehicle ==  vehicle)
			{
				mReservedVehicle = null;
			}
			DisableWaterFootprint();
		}
		public Slot GetSlot(Boat boat)
		{
			// Boat types without a case return slot 0.
			Slot result = (Slot)0u;
			switch (boat.GetBoatType())
			{
			case BoatType.Raft:
				result = (Slot)2820733094;
				break;
			case BoatType.NormalBoat:
			case BoatType.Speedboat:
				result = (Slot)2820733095;
				break;
			case BoatType.FishingBoat:
				result = (Slot)2820733092;
				break;
			case BoatType.Kayak:
				result = (Slot)2820733093;
				break;
			default:
				return result;
			}
			return result;
		}
		private void FadeBoatIn()
		{
			Boat boat = mReservedVehicle;
			if ( boat != null)
			{
				 boat.AddToWorld();
				 boat.FadeIn(false);
				StartTetherEffect();
				BoatOwnable boatOwnable =  boat as BoatOwnable;
				// The reservation is kept only for an ownable boat whose home lot is this post's
				// current lot. Any other boat is released once it has faded in.
				if (boatOwnable ==  null || boatOwnable.LotHome !=  LotCurrent)
				{
					mReservedVehicle = null;
				}
			}
		}
		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			Vector3 position =  Position;
			TerrainType terrainType = (TerrainType)World.GetTerrainType(position.x, position.z, 0);
			// Placement is refused on two terrain types, read at the post's x and z. Other terrain
			// falls through to the base check.
			if (terrainType == (TerrainType)64 || terrainType == (TerrainType)128)
			{
				return false;
			}
			return base.HandToolAllowPlacement(ref errorStr);
		}
		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			Boat boat = objectToPlaceInSlot as Boat;
			if (boat ==  null)
			{
				return false;
			}
			Boat parkedBoat =  GetParkedBoat();
			// A slot is accepted only for a boat, only if the post is empty or already holds that
			// same boat, and only for the slot matching the boat's type. The owner lot must then
			// be valid for vehicles.
			if (parkedBoat != null && parkedBoat !=  boat)
			{
				return false;
			}
			if (GetSlot(boat) != slot)
			{
				return false;
			}
			checks.IgnoreSlotPlacementFlags = true;
			return Vehicle.IsValidLotToPlace(GetOwnerLot());
		}
		public override void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
		{
			Boat boat = objectPlacedInSlot as Boat;
			this.mReservedVehicle = boat;
			this.StartTetherEffect();
			this.EnableWaterFootprint(true);
		}
		public override void OnHandToolChildUnslotted(IGameObject objectRemovedFromSlot, Slot slot)
		{
			this.StopTetherEffect();
			this.mReservedVehicle = null;
			this.DisableWaterFootprint();
		}
	}
}
