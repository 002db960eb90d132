/*
 * Implements the shared behaviour of rideable bicycles: inventory handling, driver entry and exit,
 * parking, tooltips, lights and weather tire effects. A ride ends in OnRouteFinished. It calls
 * GetOut to take the driver off and drop them at a nearby valid spot, then Park, which tries a
 * bike rack on the chosen lot through TryParkBikeInRack and otherwise puts the bike in the
 * driver's inventory. Driver is the shared state: ShouldRelease, fade priority and the release
 * path all read it, so ReleaseSim clears it before Release runs. Subclasses change sounds,
 * effects, age rules and how parking places are counted through the virtual members.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class Bicycle : Vehicle
    {
        private const string sLocalizationKey = "Gameplay/Objects/Vehicles/Bicycle";

        /// <summary>
        /// Prefixes the name with the bicycle table key and a colon, so "NoBikeRacksTns" becomes
        /// "Gameplay/Objects/Vehicles/Bicycle:NoBikeRacksTns".
        /// </summary>
        protected static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Objects/Vehicles/Bicycle:" + name, parameters);
        }

        /// <summary>
        /// Static, so it is shared by every bicycle. DoParkingLocationCheck clears it after one
        /// check, and the no-parking notice stays silent until something sets it true again.
        /// </summary>
        public static bool sCanShowBikeTns;

        /// <summary>
        /// Set while a sim is about to use the bike. Park clears it, and HandToolAllowUserPickup
        /// refuses pickup from a rack or inventory while it is set.
        /// </summary>
        protected bool mPendingUse;

        /// <summary>
        /// The lot the bike stood on just before PlaceAt moved it; AdultBicycle exposes it through
        /// PreviousLot.
        /// </summary>
        public Lot mPreviousLot;

        /// <summary>
        /// Recorded at hand-tool placement and used by DoReset as the lot to park on.
        /// </summary>
        public Lot LotHome;

        private VisualEffect mVfxHeadlight;

        private VisualEffect mVfxTaillight;

        private static Slot kFrontWheelSlot = (Slot)3622700440u;

        private static Slot kRearWheelSlot = (Slot)1635745759u;

        public bool PendingUse
        {
            get
            {
                return mPendingUse;
            }
            set
            {
                mPendingUse = value;
            }
        }

        public override bool AddSavingTheEnvironmentBuff
        {
            get
            {
                return true;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
            // The check runs only when the new bike is the one held by the hand tool, so bikes
            // created any other way raise no notice.
            if (World.HandToolGetObjectHeld() == ObjectId)
            {
                DoParkingLocationCheck();
            }
        }

        public override void OnStartup()
        {
            // Components and flags are added before base.OnStartup so the later startup code finds
            // ItemComp and NameComponent present; the inventory delegate is hooked once ItemComp
            // exists.
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddFlags(FlagField.DoesNotStack);
            AddComponent<NameComponent>(new object[0]);
            ItemComp.CanAddToInventoryDelegate = CanAddToInventory;
            base.OnStartup();
            // The loop name comes from the virtual GetRouteSoundSpecString, so subclasses choose
            // their sound; TuneExhaust rebuilds the spec the same way after tuning.
            string text = GetRouteSoundSpecString();
            RouteSoundSpec carSoundSpec = new RouteSoundSpec(text, null);
            SetCarSoundSpec(carSoundSpec);
            UpdateFadePriority();
        }

        public override void OnReservingSimDisposed(Sim sim)
        {
            // When the reserving sim is disposed, the bike goes to a rack on that sim's home lot.
            // If no rack has room, it is sold, with a notice only for selectable sims. A null home
            // lot counts as parked, so nothing is sold.
            if (true != TryParkBikeInRack(sim.LotHome))
            {
                if (sim.IsSelectable)
                {
                    string localizedText = LocalizeString("BikeSoldDueToSimDeath", this, sim, Value);
                    StyledNotification.Format notificationEntry = new StyledNotification.Format(localizedText, ObjectId, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
                    StyledNotification.Show(notificationEntry);
                }
                SellBase();
            }
        }

        public override void Dispose()
        {
            // Clears the reservation from the first sim in the owner lot's household that holds
            // this bike, before the base disposal, so that sim keeps no reference to it.
            Lot ownerLot = GetOwnerLot();
            if (ownerLot != null)
            {
                Household household = ownerLot.Household;
                if (household != null)
                {
                    foreach (Sim sim in household.Sims)
                    {
                        if (sim.GetReservedVehicle() == this)
                        {
                            sim.SetReservedVehicle(null);
                            break;
                        }
                    }
                }
            }
            base.Dispose();
        }

        protected virtual string GetRouteSoundSpecString()
        {
            return "veh_bicycle_loop";
        }

        public override string GetObjectStateMachineName()
        {
            return "enterBike";
        }

        public override void SetStateMachineParameters(Sim mSim, StateMachineClient CurrentStateMachine, Slot mSeatSlot)
        {
            // Routing slot index 0 plays the mirrored enter animation; any other index plays it
            // unmirrored.
            bool flag = mChosenRoutingSlotIndex == 0;
            CurrentStateMachine.SetParameter("IsMirrored", flag);
        }

        public List<Sim> GetSimsThatGoHomeWithActor(Sim sim)
        {
            return null;
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            // A bike in a rack or an inventory is left where it is. Any other bike is parked on
            // LotHome, with the current driver, before the base reset.
            if (!(Parent is BikeRack) && ItemComp.InventoryParent == null)
            {
                Park(LotHome, Driver);
            }
            base.DoReset(resetInformation);
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingOnBike";
        }

        public override string ToTooltipString()
        {
            Sim selectedActor = PlumbBob.SelectedActor;
            string text = string.Empty;
            // The owner wording is used only when the selected sim prefers this bike; any custom
            // name from NameComponent is then appended as "text (name)".
            if (selectedActor != null && selectedActor.GetPreferredVehicle() == this)
            {
                text = LocalizeString("TooltipTextBikeAndOwner", this, selectedActor);
            }
            else
            {
                text = base.ToTooltipString();
            }
            string name = NameComponent.Name;
            if (!string.IsNullOrEmpty(name))
            {
                text = text + " (" + name + ")";
            }
            return text;
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(ToTooltipString(), false);
        }

        protected override Slot AddToVehicleDriver(Sim a)
        {
            Driver = a;
            // Marks the route object as a player object only for active-household drivers, which
            // ReleaseSim undoes. Fade priority is recomputed because it depends on the new driver.
            if (a.IsInActiveHousehold)
            {
                Route.SetIsPlayerObject(ObjectId, true);
            }
            UpdateFadePriority();
            return DriverSlot;
        }

        protected void UpdateFadePriority()
        {
            // Adds one for an active-household driver and one more if that driver is the active
            // actor. A base of B becomes B+2 for the player's current sim, B+1 for another
            // household member, and stays B with no driver.
            uint priority = BaseFadePriority();
            if (Driver != null && Driver.IsInActiveHousehold)
            {
                priority += 1u;
            }
            if (Driver != null && Driver == Sim.ActiveActor)
            {
                priority += 1u;
            }
            Route.SetFadePriority(ObjectId, priority);
        }

        protected override Slot AddToVehiclePassenger(Sim a)
        {
            // No passenger seat is assigned; every request gets the zero slot.
            return (Slot)0u;
        }

        public override void GetOut(Sim a, bool bOnReset)
        {
            bool bReleased = false;
            try
            {
                // Acts only when the sim's posture is contained by this bike. The finally block
                // makes sure the sim is released even if placement throws.
                if (a != null && a.Posture != null && a.Posture.Container == this)
                {
                    a.RoutingComponent.RoutingParent = null;
                    a.FadeOut(false, 0f, null);
                    a.UnParent();
                    Matrix44[] array;
                    // Asks for one sidewalk spot beside the bike as the drop-off point.
                    GetSidewalkPositions(a, 1, out array);
                    if (Sims3.SimIFace.Objects.IsValid(a.ObjectId))
                    {
                        Vector3 v = array[0].pos.V3;
                        Vector3 outPos;
                        World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(v);
                        fglParams.PlacementCheckFunc = IsValidGetOutPosition;
                        fglParams.BooleanConstraints |= (FindGoodLocationBooleans)1408;
                        // If the search finds a different valid spot, the sim is moved there and
                        // the current route is told to replan when done, since its path started
                        // from the old point.
                        if (GlobalFunctions.FindGoodLocationOnWorld(a, fglParams, out v, out outPos) && v != array[0].pos.V3)
                        {
                            array[0].pos.V3 = v;
                            VehicleFollowSubPathRouteAction vehicleFollowSubPathRouteAction = a.RoutingComponent.GetCurrentRouteAction() as VehicleFollowSubPathRouteAction;
                            if (vehicleFollowSubPathRouteAction != null)
                            {
                                vehicleFollowSubPathRouteAction.ReplanWhenFinished = true;
                            }
                        }
                        a.SetPosition(array[0].pos.V3);
                        Vector3 forwardVector = a.ForwardVector;
                        // Pitch is removed so the sim stands upright.
                        forwardVector.y = 0f;
                        a.SetForward(forwardVector);
                        a.AddToWorld();
                    }
                    ReleaseSim(a, bOnReset);
                    // bReleased stops the finally block from releasing the sim a second time.
                    bReleased = true;
                    a.PopPosture();
                    // On reset the animation restart is skipped.
                    if (!bOnReset)
                    {
                        Animation.StopAllAnimation(a.ObjectId);
                        a.StartDefaultPose();
                        a.LoopIdle();
                    }
                    if (PlumbBob.SelectedActor == a)
                    {
                        PlumbBob.SelectActor(a);
                    }
                    a.FadeIn(false);
                }
            }
            finally
            {
                // A sim that was never released is released here; otherwise the bike itself is
                // released if it has no driver.
                if (a != null && !bReleased)
                {
                    ReleaseSim(a, bOnReset);
                }
                else if (ShouldRelease())
                {
                    Release(!bOnReset);
                }
            }
        }

        public override void ReleaseSimRef(Sim s)
        {
            // Clears Driver whatever sim is passed.
            Driver = null;
        }

        protected override void ReleaseSim(Sim s, bool bOnReset)
        {
            // The driver-dependent cleanup runs only while a driver is set, so a second call skips
            // it; ShouldRelease then sees the cleared Driver.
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

        protected override void OnCarEntered(Sim s)
        {
            // Only ownable bikes become the rider's reserved vehicle; Dispose and OnRouteFinished
            // later clear that reservation.
            if (this is IOwnableVehicle)
            {
                s.SetReservedVehicle(this);
            }
            base.OnCarEntered(s);
        }

        public override bool HandToolAllowUserPickup()
        {
            // A parked bike (in a rack, a motorcycle in a parking space, or in an inventory) can
            // be picked up unless a use is pending. A loose bike can be picked up only in
            // build/buy mode on a non-world lot, and otherwise never.
            if (Parent is BikeRack || (this is Motorcycle && Parent is ParkingSpace) || ItemComp.InventoryParent != null)
            {
                if (!mPendingUse)
                {
                    return base.HandToolAllowUserPickup();
                }
            }
            else if (LotManager.sIsBuildBuyModeOn && !LotCurrent.IsWorldLot)
            {
                return base.HandToolAllowUserPickup();
            }
            return false;
        }

        protected override bool ShouldTurnHeadlightsOn()
        {
            // No lights while racked.
            return !(Parent is BikeRack) && base.ShouldTurnHeadlightsOn();
        }

        protected override void TurnHeadlightsOff()
        {
            if (mVfxHeadlight != null)
            {
                mVfxHeadlight.Stop();
                mVfxHeadlight.Dispose();
                mVfxHeadlight = null;
            }
            if (mVfxTaillight != null)
            {
                mVfxTaillight.Stop();
                mVfxTaillight.Dispose();
                mVfxTaillight = null;
            }
        }

        protected override void TurnHeadlightsOn()
        {
            // Turning off first means a repeated call replaces the effects rather than stacking
            // new ones on old ones.
            TurnHeadlightsOff();
            mVfxHeadlight = VisualEffect.Create(GetHeadlightVfxName());
            mVfxHeadlight.ParentTo(this, Vehicle.VehicleFx0);
            mVfxHeadlight.Start();
            mVfxTaillight = VisualEffect.Create(GetTaillightVfxName());
            mVfxTaillight.ParentTo(this, Vehicle.VehicleFx1);
            mVfxTaillight.Start();
        }

        protected virtual string GetHeadlightVfxName()
        {
            return "bicycleHeadLightAdult";
        }

        protected virtual string GetTaillightVfxName()
        {
            return "bicycleTailLightAdult";
        }

        public override bool IsPermittedForNPCUseInCurrentWorld()
        {
            return GameUtils.GetCurrentWorld() != (WorldName)140106568;
        }
        public List<Sim> GetValidFollowers(IActor actor, out int numSelectableSims)
        {
            // Returns an empty list with zero selectable sims.
            numSelectableSims = 0;
            return new List<Sim>(0);
        }

        protected virtual string RainEffectName
        {
            get
            {
                return "ep8TireCycleRain";
            }
        }

        protected virtual string SnowEffectName
        {
            get
            {
                return "ep8TireCycleSnow";
            }
        }

        protected override bool HasTireEffects
        {
            get
            {
                return true;
            }
        }

        protected override string[] SnowEffectNames
        {
            get
            {
                // One effect name serves both wheels, paired in order with the two
                // TireEffectSlots.
                return new string[] { SnowEffectName, SnowEffectName };
            }
        }

        protected override string[] RainEffectNames
        {
            get
            {
                return new string[] { RainEffectName, RainEffectName };
            }
        }

        protected override Slot[] TireEffectSlots
        {
            get
            {
                // Front then rear, matched by index with the rain and snow effect arrays.
                return new Slot[] { kFrontWheelSlot, kRearWheelSlot };
            }
        }

        public bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive)
        {
            // False while the player is dragging this bike. Otherwise the sim must be of usable
            // age and live on the lot that owns the bike.
            if (LiveDragHelperModel.Singleton.TopDraggedObject == this)
            {
                return false;
            }
            return ValidAgeToUse(s.SimDescription, bIgnoreCanDrive) && GetOwnerLot() == s.LotHome;
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            if (pickupType == (ePickupTypeHandTool)1 || pickupType == (ePickupTypeHandTool)2)
            {
                DoParkingLocationCheck();
            }
        }

        public override void OnHandToolPlacement()
        {
            base.OnHandToolPlacement();
            // Placement sets LotHome, which DoReset later parks on.
            LotHome = LotCurrent;
        }

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            // Placement is allowed only when the bike ends up with a parent object.
            return Parent != null;
        }

        public bool CanAddToInventory(Inventory inventory)
        {
            // Only sims can hold the bike, and only if old enough; the drive flag is passed as
            // true.
            Sim sim = (inventory.Owner as Sim);
            return sim != null && ValidAgeToUse(sim.SimDescription, true);
        }

        protected virtual string GetLocalizedNoPlaceToParkTnsText()
        {
            return LocalizeString("NoBikeRacksTns", new object[0]);
        }

        protected virtual uint GetNumberOfParkingLocation()
        {
            // Counts racks on the active lot; Motorcycle counts parking spaces instead.
            return Queries.CountObjects<BikeRack>(LotManager.ActiveLot);
        }

        protected sealed class SetOwner : ImmediateInteraction<Sim, Bicycle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Actor.SetPreferredVehicle(Target as IOwnableVehicle);
                return true;
            }

            protected override bool RunFromInventory()
            {
                return Run();
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, Bicycle, SetOwner>
            {
                protected override bool Test(Sim a, Bicycle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when the bike is not already the sim's preferred vehicle,
                    // belongs to the sim's home lot, and sits in a rack or an inventory;
                    // IsOwnershipMeaningful has the final say.
                    if (target == a.GetPreferredVehicle())
                    {
                        return false;
                    }
                    if (target.GetOwnerLot() == a.LotHome)
                    {
                        if (target.Parent is BikeRack || target.ItemComp.InventoryParent != null)
                        {
                            return target.IsOwnershipMeaningful(a);
                        }
                    }
                    return false;
                }
            }
        }

        private void DoParkingLocationCheck()
        {
            // Shows the notice when the active lot has zero parking locations. The static flag is
            // cleared whenever a check runs with an active lot, whether or not a notice was shown.
            if (LotManager.ActiveLot != null && sCanShowBikeTns)
            {
                uint numberOfParkingLocation = GetNumberOfParkingLocation();
                if (numberOfParkingLocation == 0u)
                {
                    string text = GetLocalizedNoPlaceToParkTnsText();
                    StyledNotification.Format notificationEntry = new StyledNotification.Format(text, ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                    StyledNotification.Show(notificationEntry);
                }
                sCanShowBikeTns = false;
            }
        }

        public override void PlaceAt(Vector3 bikePos, Vector3 bikeFwd, Sim sim)
        {
            // Records the lot before moving, and takes the bike out of the sim's inventory first
            // so it is not held in two places.
            mPreviousLot = LotCurrent;
            if (InInventory)
            {
                sim.Inventory.TryToRemove(this);
            }
            base.PlaceAt(bikePos, bikeFwd, sim);
        }

        protected override bool ShouldRelease()
        {
            // The bike is released once no driver remains.
            return Driver == null;
        }

        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            base.OnRouteFinished(r, routeSuccess, atDestination);
            if (Driver != null)
            {
                // Driver is copied before GetOut, because GetOut clears it through ReleaseSim. The
                // reservation is dropped only when parking at home, so a bike left elsewhere stays
                // reserved by the sim.
                Sim driver = Driver;
                GetOut(driver);
                Lot lotToParkAt = GetLotToParkAt(driver, r, routeSuccess);
                if (lotToParkAt == driver.LotHome)
                {
                    driver.SetReservedVehicle(null);
                }
                Park(lotToParkAt, driver);
                NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
            }
        }

        private bool TryParkBikeInRack(Lot targetlot)
        {
            // A rack that already holds a reservation for this bike wins, using the reserved slot;
            // otherwise the nearest rack with a free slot is used. Returns false only when the lot
            // has no rack with room.
            if (targetlot == null)
            {
                return true;
            }
            BikeRack[] array = Queries.GetObjects<BikeRack>(targetlot);
            int num;
            BikeRack reservedBikeRack = GetReservedBikeRack(array, out num);
            if (reservedBikeRack == null)
            {
                reservedBikeRack = GetClosestUnreservedBikeRack(array, out num);
            }
            if (reservedBikeRack != null)
            {
                reservedBikeRack.ParkBike(this, num);
                return true;
            }
            return false;
        }

        public virtual void Park(Lot targetlot, Sim driver)
        {
            // Lights go off and any pending use is cleared in every case. If no rack takes the
            // bike, it goes to the driver's inventory unless already there. With neither a lot nor
            // a driver, it stays where it is.
            TurnHeadlightsOff();
            mPendingUse = false;
            if (targetlot != null && TryParkBikeInRack(targetlot))
            {
                return;
            }
            if (driver != null && !driver.Inventory.Contains(this))
            {
                driver.Inventory.TryToAdd(this);
            }
        }

        public BikeRack GetReservedBikeRack(BikeRack[] bikeRacks, out int bikeSlotIndex)
        {
            // The slot index is the bike's position in a rack's reservation list, counted afresh
            // for each rack. If the second rack reserves [A, this], that rack is returned with
            // index 1. Not found gives null and -1.
            foreach (BikeRack bikeRack in bikeRacks)
            {
                bikeSlotIndex = 0;
                foreach (Bicycle other in bikeRack.ReservedBikes)
                {
                    if (other == this)
                    {
                        return bikeRack;
                    }
                    bikeSlotIndex++;
                }
            }
            bikeSlotIndex = -1;
            return null;
        }

        public BikeRack GetClosestUnreservedBikeRack(BikeRack[] bikeRacks, out int bikeSlotIndex)
        {
            BikeRack result = null;
            bikeSlotIndex = -1;
            // Compares squared distances, which rank the same as true distances without a square
            // root; ties keep the earlier rack. Racks at 9 and 4 squared units pick the second. No
            // free space anywhere gives null and -1.
            float num = float.MaxValue;
            foreach (BikeRack bikeRack in bikeRacks)
            {
                int num2;
                if (bikeRack.FindSpace(out num2))
                {
                    float num3 = (bikeRack.Position - Position).LengthSqr();
                    if (num3 < num)
                    {
                        result = bikeRack;
                        bikeSlotIndex = num2;
                        num = num3;
                    }
                }
            }
            return result;
        }
    }
}
