/*
 * Implements a magic broom as an ownable vehicle that alternates between being stowed, in a
 * BroomStand slot or a sim's inventory, and being ridden. PlaceAt takes it out of storage and
 * switches on the ride geometry and footprint. OnRouteStarted then starts the trail effect and the
 * skill timer, and OnRouteFinished dismounts the rider through GetOut, parks the broom via Park
 * and grants BroomRiding skill for the elapsed minutes. The reservation fields and mBroomStand tie
 * a broom to the sim who reserved it and the stand it occupies. OnStartup registers ownership and
 * travel interactions plus three proxies that hand the broom to a broom arena on the sim's lot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;


namespace Sims3.Gameplay.Objects.Vehicles
{
	public abstract class MagicBroom : Vehicle

	{
		#region Tuning

		[Tunable]
		[TunableComment("CarTunables for the default Magic Broom")]
		public static CarTunables kBroomCarTuning = new CarTunables();

		[Tunable]
		[TunableComment("Environment tuning for the default Magic Broom")]
		public static GameObject.EnvironmentMotive kBroomEnvironTuning = new GameObject.EnvironmentMotive();

		/// <summary>
		/// Multiplied by ride length in sim minutes in OnRouteFinished; at the default of 10, a
		/// 30-minute ride yields 300 skill points.
		/// </summary>
		[Tunable]
		[TunableComment("Amount of BroomRiding skill a sim earns per sim minute when using the MagicBroom for routing.")]
		public static float kBroomRidingSkillRate = 10.0f;

		#endregion
		//-----------------------------------------------------------------------------------------------------------------------------------

		static readonly string sLocalizationKey =
			typeof(MagicBroom).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(MagicBroom).Name;


		/// <summary>
		/// Set by PlaceAt to the lot the broom stood on before a ride, and returned by PreviousLot.
		/// </summary>
		public Lot mPreviousLot = null;
		/// <summary>
		/// Lot the broom counts as home, used by DoReset when it has to park a stray broom; updated
		/// on hand-tool placement and when Park takes a new stand.
		/// </summary>
		public Lot mLotHome = null;
		/// <summary>
		/// True while a ride is pending; it blocks user pickup from a stand or inventory, and every
		/// parking path in Park clears it.
		/// </summary>
		private bool mPendingUse = false;
		/// <summary>
		/// Stand the broom is slotted in or last used. PlaceAt keeps this reference so Park can
		/// return the broom to the same stand.
		/// </summary>
		public BroomStand mBroomStand = null;
		/// <summary>
		/// Elapsed sim minutes recorded at route start; OnRouteFinished subtracts it from the
		/// current time to find the ride length.
		/// </summary>
		private float mSkillStartTime;
		/// <summary>
		/// Sim that reserved the broom on mounting; cleared when the rider parks back at their home
		/// lot.
		/// </summary>
		public Sim mReservingSim = null;

		private VisualEffect mBroomEffects;
		/// <summary>
		/// Keys are the namespace minus its first six characters with dots turned into slashes,
		/// plus the class name and entry, e.g.
		/// "Gameplay/Objects/Vehicles/MagicBroom:NoBroomStandTns". The key comes from
		/// typeof(MagicBroom), so every subclass shares it.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public override string GetObjectStateMachineName()
		{
			return "enterBroom";
		}

		public override void SetStateMachineParameters(Sim mSim, StateMachineClient CurrentStateMachine, Slot mSeatSlot)
		{

		}
		
		/// <summary>
		/// Puts a reset broom back into a resting state before the base reset runs, and stops any
		/// trail effect in either case.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			if (Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				// Off Lot
				if (((Parent is BroomStand)==false) && (ItemComp.InventoryParent == null))
				{
					SetGeometryState("broomForStand");
					FootprintOff();
					// Park returns without acting when Driver is null, so a broom reset with no
					// rider keeps its stand geometry where it is.
					Park(mLotHome, Driver);
				}
				else if (Parent is BroomStand)
				{
					// if the broom is in its stand, reslot it into the stand
					BroomStand nBroomStand = Parent as BroomStand;
					if (nBroomStand != null)
					{
						// Unparenting and reparenting into the stand's containment slot re-seats
						// the broom in its proper slot after the reset.
						UnParent();
						ParentToSlot(nBroomStand, BroomStand.GetContainmentSlot(this));
						SetGeometryState("broomForStand");
					}
				}
				TurnVFXOff();
			}

			base.DoReset(resetInformation);
		}

		public bool Reserved
		{
			get
			{
				// The check goes both ways: the sim must still report this broom as its reserved
				// vehicle, since that sim may have reserved something else since.
				return ((mReservingSim != null) && (mReservingSim.GetReservedVehicle() == this));
			}
		}

		public override Slot DriverSlot
		{
			get
			{
				return (Slot)0xA820F8A6u;
			}
		}

		public override GameObject.EnvironmentMotive EnvironmentTuning
		{
			get
			{
				return kBroomEnvironTuning;
			}
		}

		public override CarTunables CarTuning
		{
			get
			{
				return kBroomCarTuning;
			}
		}

		public override void Dispose()
		{
			// Clean up the reserved broom if its still reserved (ie we're in a lot load/unload scenario)
			Lot ownerLot = base.GetOwnerLot();
			if (ownerLot != null)
			{
				Sims3.Gameplay.CAS.Household ownerHousehold = ownerLot.Household;
				if (ownerHousehold != null)
				{
					foreach (Sim sim in ownerHousehold.Sims)
					{
						if (sim.GetReservedVehicle() == this)
						{
							sim.SetReservedVehicle(null);
							break;
						}
					}
				}
			}

			// The effect is stopped and disposed before the base disposal so it is not left
			// attached to a removed object.
			TurnVFXOff();
			base.Dispose();
		}

		public virtual string BroomVfxName
		{
			get { return "ep7BroomEpicRocket_main"; }
		}
		public virtual string BroomLongVfxName
		{
			get { return "ep7BroomEpicRocket_main"; }
		}
		public virtual Slot VFXSlot
		{
			get { return (Slot)0x318A282Cu; }
		}
		/// <summary>
		/// Replaces any running effect rather than stacking a second one, attaches the new one to
		/// VFXSlot, and returns whether it started.
		/// </summary>
		public bool TurnVFXOn(string vfxName)
		{
			if (mBroomEffects != null)
			{
				// Drop any current broom effect
				mBroomEffects.Dispose();
				mBroomEffects = null;
			}
			mBroomEffects = VisualEffect.Create(vfxName);
			mBroomEffects.ParentTo(this, VFXSlot);
			return mBroomEffects.Start();
		}
		/// <summary>
		/// Returns the result of stopping the effect, or false when none was running.
		/// </summary>
		public bool TurnVFXOff()
		{
			if (mBroomEffects != null)
			{
				bool flag = mBroomEffects.Stop();
				mBroomEffects.Dispose();
				mBroomEffects = null;
				return flag;
			}
			return false;
		}

		/// <summary>
		/// Tells the stand the broom has left its slot before the base deletion.
		/// </summary>
		public override void OnHandToolDeleted()
		{
			if (mBroomStand != null)
			{
				mBroomStand.OnHandToolChildUnslotted(this, (Slot)0U);
			}
			base.OnHandToolDeleted();
		}
		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			// Only pick-up and move actions warn about a lot with no stands.
			if (pickupType == ePickupTypeHandTool.PickUpObject || pickupType == ePickupTypeHandTool.MoveObject)
			{
				// Check for parking location when the broom is picked up
				DoParkingLocationCheck();
			}
			// The broom always leaves its stand on pickup: it is unparented, the stand is notified
			// and the stand link is dropped.
			UnParent();
			if (mBroomStand != null)
			{
				mBroomStand.OnHandToolChildUnslotted(this, (Slot)0U);
			}
			mBroomStand = null;
			SetGeometryState("broomForStand");
		}

		/// <summary>
		/// After base placement, a broom dropped onto a stand is reseated into the stand's
		/// containment slot. Wherever it lands becomes its home lot.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			base.OnHandToolPlacement();
			BroomStand nBroomStand = Parent as BroomStand;
			if (nBroomStand != null)
			{
				UnParent();
				ParentToSlot(nBroomStand, BroomStand.GetContainmentSlot(this));
				SetGeometryState("broomForStand");
			}
			mLotHome = base.LotCurrent;
		}

		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			// Placement is allowed only when the broom would end up with a parent object.
			return (Parent != null);
		}

		/// <summary>
		/// Stowed brooms may be picked up unless a ride is pending. Loose brooms may be picked up
		/// only in build/buy mode on a lot that is not the world lot. Both paths still defer to the
		/// base rule.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			if ((Parent is BroomStand) || (ItemComp.InventoryParent != null))
			{
				// Normally, always return true (but there are exceptions...)
				if (!PendingUse)
				{
					return base.HandToolAllowUserPickup();
				}
			}
			else if (LotManager.sIsBuildBuyModeOn)
			{
				if (!LotCurrent.IsWorldLot)
				{
					return base.HandToolAllowUserPickup();
				}
			}
			return false;
		}

		/// <summary>
		/// Installed as the inventory delegate in OnStartup: only a sim's inventory accepts the
		/// broom, and only if that sim passes the age rule with driving ability ignored.
		/// </summary>
		public bool CanAddToInventory(Inventory inventory)
		{
			Sim sim = inventory.Owner as Sim;
			return (sim != null) && ValidAgeToUse(sim.SimDescription, true);
		}

		protected string GetLocalizedNoPlaceToParkTnsText()
		{
			return LocalizeString("NoBroomStandTns");
		}

		protected uint GetNumberOfParkingLocation()
		{
			return Queries.CountObjects<BroomStand>(LotManager.ActiveLot);
		}

		/// <summary>
		/// Counts BroomStands on the active lot and shows a system notification when there are
		/// none; it does nothing when there is no active lot.
		/// </summary>
		private void DoParkingLocationCheck()
		{
			if (LotManager.ActiveLot != null)
			{
				uint loc = GetNumberOfParkingLocation();
				if (loc == 0u)
				{
					string localizedText = GetLocalizedNoPlaceToParkTnsText();
					StyledNotification.Format format = new StyledNotification.Format(localizedText, this.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(format);
				}
			}
		}
		public override bool IsPermittedForNPCUseInCurrentWorld()
		{
			return true;
		}

		protected override bool ShouldRelease()
		{
			// The broom can be released once no one is riding it and its object still exists.
			return Driver == null && Sims3.SimIFace.Objects.IsValid(ObjectId);
		}

		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingOnBroom";
		}

		/// <summary>
		/// Routing treats the broom as a player object only while a sim from the active household
		/// rides it; ReleaseSim turns this off again.
		/// </summary>
		protected override Slot AddToVehicleDriver(Sim a)
		{
			Driver = a;
			if (a.IsInActiveHousehold)
			{
				Route.SetIsPlayerObject(ObjectId, true);
			}
			return DriverSlot;
		}

		protected override Slot AddToVehiclePassenger(Sim a)
		{
			// We don't have passenger slots
			return (Slot)0;
		}

		/// <summary>
		/// Dismounts sim a if its posture belongs to this broom. The sim is faded out, unparented
		/// and moved to a sidewalk position, nudged to a better spot if possible, then released
		/// from the broom and returned to its default pose.
		/// </summary>
		public override void GetOut(Sim a, bool bOnReset)
		{

			bool bDismountedSuccess = false;
			try
			{
				if (a != null && a.Posture != null)
				{
					if (a.Posture.Container == this)
					{

						a.RoutingComponent.RoutingParent = null;
						a.FadeOut(false, 0f, null);
						a.UnParent();
						Matrix44[] array;
						// Only the first of the requested positions is used.
						GetSidewalkPositions(a, 1, out array);
						if (Sims3.SimIFace.Objects.IsValid(a.ObjectId))
						{
							Vector3 position = array[0].pos.V3;
							Vector3 vector;
							// Adding PutGoodLocation's WorldConstraints, along with far lenient
							// places this broom consistently just outside the back of the car.
							World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
							fglParams.PlacementCheckFunc = IsValidGetOutPosition;
							fglParams.BooleanConstraints |= FindGoodLocationBooleans.Farther | FindGoodLocationBooleans.NeedsValidPosition;
                            // If a better spot differs from the sidewalk position, the sim is
                            // moved there and any vehicle sub-path route in progress is replanned
                            // when it finishes.
                            if (GlobalFunctions.FindGoodLocationOnWorld(a, fglParams, out position, out vector) && position != array[0].pos.V3)
							{
								array[0].pos.V3 = position;
								VehicleFollowSubPathRouteAction vehicleFollowSubPathRouteAction = a.RoutingComponent.GetCurrentRouteAction() as VehicleFollowSubPathRouteAction;
								if (vehicleFollowSubPathRouteAction != null)
								{
									vehicleFollowSubPathRouteAction.ReplanWhenFinished = true;
								}
							}

							a.SetPosition(array[0].pos.V3);
							Vector3 forwardVector = a.ForwardVector;
							// Zeroing the y component keeps the sim upright, facing only along the
							// ground plane.
							forwardVector.y = 0f;
							a.SetForward(forwardVector);
							a.AddToWorld();
						}
						ReleaseSim(a, bOnReset);
						bDismountedSuccess = true;
						a.PopPosture();
						if (!bOnReset)
						{
							Sims3.SimIFace.Animation.StopAllAnimation(a.ObjectId);
							a.StartDefaultPose();
							a.LoopIdle();
						}
						// Reselecting the selected sim after the posture change refreshes its
						// selection.
						if (PlumbBob.SelectedActor == a)
						{
							PlumbBob.SelectActor(a);
						}
						a.FadeIn(false);
					}
				}
			}
			finally
			{
				// If sim a was given but not dismounted, it is still released from the broom.
				// Otherwise the broom itself is released once nobody rides it.
				if ((a != null) && (!bDismountedSuccess))
				{
					// Should throw an exception, but we'll be on the safe side instead
					ReleaseSim(a, bOnReset);
				}
				else if (ShouldRelease())
				{
					Release(!bOnReset);
				}
			}
		}

		/// <summary>
		/// Clears Driver whichever sim is passed, then releases the broom if nothing else holds it.
		/// </summary>
		protected override void ReleaseSim(Sim s, bool bOnReset)
		{
			// If it's null, we aren't in the vehicle (which is OK)
			if (Driver != null)
			{
				ReleaseSimRef(s);
				Route.SetIsPlayerObject(ObjectId, false);
				OnRemoveSimFromVehicle(s);
			}
			if (ShouldRelease())
			{
				Release(!bOnReset);
			}
		}
		public override void ReleaseSimRef(Sim s)
		{
			Driver = null;
		}

		protected override void OnCarEntered(Sim s)
		{
			// Reserving broom happens during routing - allocating the broom later on can cause problems if the right broom isn't available
			// this is important for the house swap case, so you can't steal another sims broom that they still want
			// it could also leave the broom floating

			if (!(this is HiddenAdultBroom) && !(this is HiddenChildBroom))
			{
				s.SetReservedVehicle(this);
				mReservingSim = s;
			}
			base.OnCarEntered(s);
		}

		protected override bool ShouldTurnHeadlightsOn()
		{
			return false;
		}

		/// <summary>
		/// Ends a ride. The rider is captured before GetOut clears Driver, then the broom is parked
		/// and skill, visited-lot and event updates are credited to that rider.
		/// </summary>
		public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
		{
			base.OnRouteFinished(r, routeSuccess, atDestination);
			// If we completed or cancelled (but exited cleanly) go home
			TurnVFXOff();
			Sim driver = Driver;
			if (driver != null)
			{
				this.GetOut(driver);
				// The routeSuccess flag, while altered in routing methods, doesn't change anything here.  Always check the map.
				Lot lotToParkAt = GetLotToParkAt(driver, r, routeSuccess);
				// The reservation is dropped only when the broom goes back to the rider's home
				// lot; parked elsewhere, it stays reserved to that sim.
				if (lotToParkAt == driver.LotHome)
				{
					driver.SetReservedVehicle(null);
					mReservingSim = null;
				}
				SetGeometryState("broomForStand");
				FootprintOff();
				Park(lotToParkAt, driver);
				NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);

				// Regardless of where we ride to, count the time toward to BroomRiding skill.
				float elapsedSimMinutes = SimClock.ElapsedTime(TimeUnit.Minutes) - mSkillStartTime;
				// Adding the skill element first ensures the sim has the skill before points are
				// added.
				driver.SkillManager.AddElement(SkillNames.BroomRiding);
				driver.SkillManager.AddSkillPoints(SkillNames.BroomRiding, elapsedSimMinutes * kBroomRidingSkillRate);

				// Also we check for a unique lot.
				BroomRidingSkill skill = driver.SkillManager.GetSkill<BroomRidingSkill>(SkillNames.BroomRiding);
				if (skill != null)
				{
					skill.AddLotVisited(driver.RoutingComponent.GetDestinationLot());
				}

				// Send event for broom ride.
				EventTracker.SendEvent(EventTypeId.kRideBroomToLot, driver);
			}
		}

		/// <summary>
		/// Starts the short-ride effect and stamps the start time used for skill credit in
		/// OnRouteFinished.
		/// </summary>
		public override void OnRouteStarted()
		{
			base.OnRouteStarted();
			TurnVFXOn(BroomVfxName);
			mSkillStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);
		}

		/// <summary>
		/// Takes the broom out of storage for a ride. It comes out of the sim's inventory, or its
		/// stand reservation is cleared while mBroomStand is kept. Because the reservation is null,
		/// Park can put it back in the same stand unless another broom has reserved it.
		/// </summary>
		public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
		{
			mPreviousLot = mLotCurrent;
			if (base.InInventory)
			{
				sim.Inventory.TryToRemove(this);
			}
			else if (mBroomStand != null)
			{
				// Unreserve the park spot, if it was reserved
				mBroomStand.ReservedBroom = null;
			}

			FootprintOn();
			SetGeometryState("BroomForRide");
			base.PlaceAt(carPos, carFwd, sim);
		}

		protected override void TurnHeadlightsOff()
		{
			// Do nothing here since we don't need headlights anyway
		}
		protected override void TurnHeadlightsOn()
		{
			// Do nothing here since we don't need headlights anyway
		}

		#region IOwnableVehicle

		public bool PendingUse
		{
			get { return mPendingUse; }
			set { mPendingUse = value; }
		}

		/// <summary>
		/// A broom being dragged by the player cannot be used; otherwise only the age rule decides.
		/// </summary>
		public bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive)
		{
			// Can't use while being dragged
			if (LiveDragHelperModel.Singleton.TopDraggedObject == this)
			{
				return false;
			}
			return ValidAgeToUse(s.SimDescription, bIgnoreCanDrive);
		}

		/// <summary>
		/// Parks in this order: back into the known stand on the target lot, then into the first
		/// unreserved stand on that lot, then into the driver's inventory. Hidden brooms and a null
		/// target lot skip straight to the inventory. Nothing happens with no driver or an invalid
		/// object.
		/// </summary>
		public void Park(Lot targetlot, Sim driver)
		{
			// Sanity checks first
			if (driver == null || !Sims3.SimIFace.Objects.IsValid(ObjectId))
			{ return; }

			// Priority #1: If the targetlot isn't null, try parking it at it's park spot.
			if (targetlot != null && !(this is HiddenAdultBroom) && !(this is HiddenChildBroom))
			{

				// If we already know of a park spot, and that spot is on the 
				// destination lot, and that spot is reserved by us, then it's 
				// the spot we came from.  Park back in it.
				if ((mBroomStand != null) && (mBroomStand.LotCurrent == targetlot))
				{
					// The known stand is reused if it is unreserved or already reserved by this
					// broom.
					if ((mBroomStand.ReservedBroom == null) || (mBroomStand.ReservedBroom == this))
					{
						mBroomStand.ReservedBroom = this;
						mBroomStand.ParkBroom(this, Simulator.CheckYieldingContext(false));
						PendingUse = false;
						return;
					}
				}
				// If we knew about a park spot but couldn't park in it, then 
				// ditch the broom stand and setup from scratch.
				if (mBroomStand != null)
				{
					// Only a reservation this broom holds is released; another broom's claim is
					// left intact.
					if (mBroomStand.ReservedBroom == this)
					{
						mBroomStand.ReservedBroom = null;
					}
					mBroomStand = null;
				}

				// Find all our park spots
				BroomStand[] potentialBroomStands = Sims3.Gameplay.Queries.GetObjects<BroomStand>(targetlot);
				// Stands are taken in the order the query returns them, and taking one also makes
				// its lot the broom's home.
				foreach (BroomStand nBroomStand in potentialBroomStands)
				{
					// And park in the first unreserved one.
					if (nBroomStand.ReservedBroom == null)
					{
						nBroomStand.ReservedBroom = this;
						mBroomStand = nBroomStand;
						mLotHome = mBroomStand.LotCurrent;
						nBroomStand.ParkBroom(this, Simulator.CheckYieldingContext(false));
						PendingUse = false;
						return;
					}
				}
			}

			// Priority #2: If we've failed the previous check for some reason, 
			// park the broom in the driver's inventory.
			if (!driver.Inventory.Contains(this))
			{
				driver.Inventory.TryToAdd(this);
			}
			PendingUse = false;
		}

		#endregion

		#region Unimplemented IOwnableVehicle methods

		// included IOwnableVehicle methods that might not be used for this implementation
		public List<Sim> GetValidFollowers(IActor actor, out int numSelectableSims)
		{
			// Brooms have no followers: the count is zero and the list is empty.
			numSelectableSims = 0;
			return new List<Sim>(0);
		}
		public Lot PreviousLot()
		{
			return mPreviousLot;
		}
		/// <summary>
		/// Returns null rather than an empty list.
		/// </summary>
		public List<Sim> GetSimsThatGoHomeWithActor(Sim sim)
		{
			return null;
		}

		#endregion

		/// <summary>
		/// Instance field, so it is hashed for each broom. ChildMagicBroom overrides both footprint
		/// methods to use its own shape.
		/// </summary>
		private uint sFootprintHash = ResourceUtils.HashString32("magicBroom_ftp_pathingPlacementShape");
		public virtual bool FootprintOn()
		{
			return EnableFootprint(sFootprintHash);
		}
		public virtual bool FootprintOff()
		{
			return DisableFootprint(sFootprintHash);
		}

		/// <summary>
		/// A new broom starts in stand geometry with its footprint off. The no-stand warning
		/// appears only if the hand tool is holding this broom, as when it is placed by the player.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			SetGeometryState("broomForStand");
			FootprintOff();
			if (Sims3.SimIFace.World.HandToolGetObjectHeld() == ObjectId)
			{
				DoParkingLocationCheck();
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			// Makes the broom a sim inventory item, limits which inventories accept it and keeps
			// copies from stacking.
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			ItemComp.CanAddToInventoryDelegate = CanAddToInventory;
			AddFlags(GameObject.FlagField.DoesNotStack);

			#region Update ownership interactions
			// Each interaction is registered twice, so it is offered on the broom in the world and
			// from an inventory.
			AddInteraction(Sims3.Gameplay.Objects.Vehicles.MagicBroom.SetOwner.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.MagicBroom.SetOwner.Singleton);

			AddInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoHome.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoHome.Singleton);

			AddInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoShopping.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoShopping.Singleton);

			AddInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitLot.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitLot.Singleton);

			AddInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitCommunityLot.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitCommunityLot.Singleton);

			AddInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoToWorkOrSchoolProxy.Singleton);
			AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoToWorkOrSchoolProxy.Singleton);
			#endregion
			#region Highjacking Arena interactions into Broom interactions

            AddInteraction(BroomProxyStuntRide.Singleton);
			AddInventoryInteraction(BroomProxyStuntRide.Singleton);

			AddInteraction(BroomProxyJoyRide.Singleton);
			AddInventoryInteraction(BroomProxyJoyRide.Singleton);

			AddInteraction(BroomProxyStuntRideTips.Singleton);
			AddInventoryInteraction(BroomProxyStuntRideTips.Singleton);

			#endregion
		}

		protected sealed class SetOwner : ImmediateInteraction<Sim, MagicBroom>
		{
			protected override bool Run()
			{
				Actor.SetPreferredVehicle(Target as IOwnableVehicle);
				return true;
			}
			protected override bool RunFromInventory()
			{
				Actor.SetPreferredVehicle(Target as IOwnableVehicle);
				return true;
			}


			public static readonly InteractionDefinition Singleton = new Definition();
			private sealed class Definition : ImmediateInteractionDefinition<Sim, MagicBroom, SetOwner>
			{
				protected override bool Test(Sim a, MagicBroom target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target == a.GetPreferredVehicle())
					{
						// nothing to do, we're already the preferred broom
						return false;
					}
					if ((target.GetOwnerLot() == a.LotHome))
					{
						// and we can be the preferred broom :)
						if ((target.Parent is BroomStand) || (target.ItemComp.InventoryParent != null))
						{
							return target.IsOwnershipMeaningful(a);
						}
					}
					return false;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return LocalizeString("SetOwnerInteraction");
				}
			}
		}

		#region MagicCarpet ArenaProxies
		#region ProxyJoyRide
		/// <summary>
		/// Forwards to the broom arena's joy ride: Run creates the arena's interaction with this
		/// sim's priority and pushes it as a continuation. The broom and its source are attached so
		/// the arena uses them.
		/// </summary>
		private sealed class BroomProxyJoyRide : Interaction<Sim, MagicBroom>
		{
			private bool mFromInventory = false;
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Run the arena joy ride interaction
			/// </summary>
			protected override bool Run()
			{
				IMagicBroomArena arena = MagicBroom.GetBroomArena(Actor.LotCurrent);

				// Run looks the arena up again with the same rule the Test used, so it normally
				// gets the arena that passed the test.
				IRideBroomArenaInteraction joyRideInteraction = arena.JoyRideDef().CreateInstance(arena as IGameObject, Actor, this.GetPriority(), base.Autonomous, CancellableByPlayer) as IRideBroomArenaInteraction;
				joyRideInteraction.SetMagicBroom(base.Target, mFromInventory);
				Actor.InteractionQueue.PushAsContinuation(joyRideInteraction as InteractionInstance, true);

				return true;
			}
			protected override bool RunFromInventory()
			{
				// The flag tells the arena interaction the broom came from the inventory.
				mFromInventory = true;
				return Run();
			}

			private sealed class Definition : InteractionDefinition<Sim, MagicBroom, BroomProxyJoyRide>
			{
				/// <summary>
				/// Offered only if the sim's lot has an arena that is not in use, the sim passes
				/// the age rule and the arena accepts the sim with both flags false.
				/// </summary>
				protected override bool Test(Sim a, MagicBroom target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					IMagicBroomArena broomArena = MagicBroom.GetBroomArena(a.LotCurrent);

					if (broomArena == null)
					{
						return false;
					}

					return ((target.ValidAgeToUse(a.SimDescription, true)) && 
						    (!(broomArena as IGameObject).InUse) && 
						    (broomArena.CanUseMagicBroomArena(a, false, false)));
				}
			}
		}
		#endregion
		#region ProxyStuntRide
		/// <summary>
		/// Same forwarding as the joy ride proxy, using the arena's stunt ride definition.
		/// </summary>
		private sealed class BroomProxyStuntRide : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, MagicBroom>
		{
			private bool mFromInventory = false;
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Run the arena stunt ride interaction
			/// </summary>
			protected override bool Run()
			{
				IMagicBroomArena arena = MagicBroom.GetBroomArena(Actor.LotCurrent);

				IRideBroomArenaInteraction joyRideInteraction = arena.StuntRideDef().CreateInstance(arena as Sims3.Gameplay.Interfaces.IGameObject, Actor, this.GetPriority(), base.Autonomous, CancellableByPlayer) as IRideBroomArenaInteraction;
				joyRideInteraction.SetMagicBroom(base.Target, mFromInventory);
				Actor.InteractionQueue.PushAsContinuation(joyRideInteraction as InteractionInstance, true);

				return true;
			}
			protected override bool RunFromInventory()
			{
				mFromInventory = true;
				return Run();
			}

			private sealed class Definition : InteractionDefinition<Sim, MagicBroom, BroomProxyStuntRide>
			{
				protected override bool Test(Sim a, MagicBroom target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					IMagicBroomArena broomArena = MagicBroom.GetBroomArena(a.LotCurrent);

					// Differs from the joy ride test only in the first arena flag, which is true
					// here.
					return (broomArena != null) && 
						   (target.ValidAgeToUse(a.SimDescription, true)) && (!(broomArena as IGameObject).InUse) &&
						   (broomArena.CanUseMagicBroomArena(a, true, false));
				}
			}
		}
		#endregion
		#region ProxyStuntTips
		/// <summary>
		/// Same forwarding as the other proxies, using the arena's tip ride definition.
		/// </summary>
		private sealed class BroomProxyStuntRideTips : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, MagicBroom>
		{
			private bool mFromInventory = false;
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Run the arena stunt tips interaction
			/// </summary>
			protected override bool Run()
			{
				IMagicBroomArena arena = MagicBroom.GetBroomArena(Actor.LotCurrent);

				IRideBroomArenaInteraction joyRideInteraction = arena.TipRideDef().CreateInstance(arena as Sims3.Gameplay.Interfaces.IGameObject, Actor, this.GetPriority(), base.Autonomous, CancellableByPlayer) as IRideBroomArenaInteraction;
				joyRideInteraction.SetMagicBroom(base.Target, mFromInventory);
				Actor.InteractionQueue.PushAsContinuation(joyRideInteraction as InteractionInstance, true);

				return true;
			}
			protected override bool RunFromInventory()
			{
				mFromInventory = true;
				return Run();
			}

			private sealed class Definition : InteractionDefinition<Sim, MagicBroom, BroomProxyStuntRideTips>
			{
				protected override bool Test(Sim a, MagicBroom target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					IMagicBroomArena broomArena = MagicBroom.GetBroomArena(a.LotCurrent);

					// Passes true for both arena flags, the only proxy that does.
					return (broomArena != null) && 
						(target.ValidAgeToUse(a.SimDescription, true)) && (!(broomArena as IGameObject).InUse) &&
						(broomArena.CanUseMagicBroomArena(a, true, true));
				}
			}
		}
		#endregion

		#region Arena Interop Functions
		/// <summary>
		/// Picks the first arena not in use (else the first) when the lot has several, so Test and
		/// Run pick the same one; null when it has none.
		/// </summary>
		protected static IMagicBroomArena GetBroomArena(Lot lot)
		{
			IMagicBroomArena[] objects = lot.GetObjects<IMagicBroomArena>();
			if (objects.Length == 0)
			{
				return null;
			}
			foreach (IMagicBroomArena arena in objects)
			{
				if (!(arena as IGameObject).InUse)
				{
					return arena;
				}
			}
			// When every arena is busy, the first one is returned; its InUse check then fails in
			// the proxy tests, so none of the proxies are offered.
			return objects[0];
		}
		/// <summary>
		/// Can a sim of this description use the broom?
		/// </summary>
		public bool CanUse(CAS.SimDescription simDescription)
		{
			if (!ValidAgeToUse(simDescription, true)) return false;

			return true;
		}
		#endregion
		#endregion
	}
}
