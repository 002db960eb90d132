/*
 * Adds ownership and mooring to a boat: it can sit in a sim's inventory, be tied to a MooringPost,
 * remember a home lot, and be reserved or preferred by a sim. Park is the hub. After trips, resets
 * and owner death, it moors the boat on the target lot through TryMoorBoat, which prefers a post
 * reserved for this boat and then the nearest free one; failing that, the boat goes into the
 * driver's or a household member's inventory. Sims who leave the boat into the water are recorded
 * for reseating, and that record is cleared whenever the boat parks or resets.
 */
using Sims3.Gameplay.Autonomy;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class BoatOwnable : Boat, IOwnableVehicle, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, GameObject.IDoNotDuplicateOnClone
    {
        /// <summary>
        /// One-shot gate for the no-mooring-post notification. DoMooringPostCheck clears it after a
        /// single check on an active lot.
        /// </summary>
        public static bool sCanShowBoatTns;

        /// <summary>
        /// Lot the boat stood on just before its last PlaceAt.
        /// </summary>
        public Lot mPreviousLot;

        /// <summary>
        /// Home lot used when parking on reset. It is set from the lot where the hand tool places
        /// the boat, or at startup from a residential, non-world owner lot.
        /// </summary>
        public Lot LotHome;

        /// <summary>
        /// When true, and the driver is an NPC or absent, Park skips mooring and the boat goes into
        /// an inventory instead.
        /// </summary>
        public bool GeneratedOwnableForNpc;

        /// <summary>
        /// While true, the user cannot pick up a moored or inventoried boat; Park sets it back to
        /// false.
        /// </summary>
        public bool mPendingUse;

        /// <summary>
        /// Riders of the last trip and the sims they carried, kept for GetSimsThatGoHomeWithActor.
        /// The multiple-occupancy subclass fills these when a route ends.
        /// </summary>
        protected Sim[] mPreviousPassengers;

        protected List<Sim> mPreviousCarriedPassengers;

        /// <summary>
        /// Id of a driver who left the boat into the water, or 0 when there is none. It is cleared
        /// on park and reset.
        /// </summary>
        protected ulong mDriverInTheWaterSimId;

        /// <summary>
        /// Maps a passenger's SimDescriptionId to the seat slot it left when going into the water.
        /// It is created lazily by Lazy.Set and set to null on park and reset, so it may be null.
        /// </summary>
        protected PairedListDictionary<ulong, Sims3.SimIFace.Slot> mPassengersInTheWater;

        public Lot PreviousLot()
        {
            return mPreviousLot;
        }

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

        public override ulong DriverInTheWaterSimId
        {
            get
            {
                return mDriverInTheWaterSimId;
            }

            set
            {
                mDriverInTheWaterSimId = value;
            }
        }

        public override PairedListDictionary<ulong, Slot> PassengersInTheWater
        {
            get
            {
                return mPassengersInTheWater;
            }

            set
            {
                mPassengersInTheWater = value;
            }
        }

        public void TryRemoveSimAsPassengerInTheWater(ulong simId)
        {
            Lazy.RemoveKey<PairedListDictionary<ulong, Slot>, ulong, Slot>(ref mPassengersInTheWater, simId);
        }

        protected BoatOwnable()
        {
        }

        public override void OnCreation()
        {
            // Checked only while the new boat is held by the hand tool.
            if (World.HandToolGetObjectHeld() == ObjectId)
            {
                DoMooringPostCheck();
            }
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Components are added before base.OnStartup and before ItemComp is used on the next
            // line. The event restarts the boat's idle when it leaves an inventory, and the
            // delegate limits which inventories may take it.
            this.AddComponent<Sims3.Gameplay.ObjectComponents.ItemComponent>(new object[] { Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem });
            ItemComp.OnRemoveFromInventoryEvent += new Sims3.Gameplay.ObjectComponents.ItemComponent.OnRemoveFromInventoryCallback(ItemComp_OnRemoveFromInventoryEvent);
            AddFlags(Sims3.Gameplay.Abstracts.GameObject.FlagField.DoesNotStack);
            this.AddComponent<Sims3.Gameplay.ObjectComponents.NameComponent>(new object[] { });
            ItemComp.CanAddToInventoryDelegate = new ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
            base.OnStartup();

            AddInteraction(Sims3.Gameplay.Objects.Vehicles.BoatOwnable.SetOwner.Singleton);
            AddInventoryInteraction(Sims3.Gameplay.Objects.Vehicles.BoatOwnable.SetOwner.Singleton);
            AddInteraction(Sims3.Gameplay.Objects.Vehicles.Boat.PickUpBoat.Singleton);
            // A boat without a home adopts its owner lot, but only if that lot is residential and
            // not the world lot.
            if (LotHome == null && mOwnerLot != null && mOwnerLot.IsResidentialLot && !mOwnerLot.IsWorldLot)
            {
                LotHome = mOwnerLot;
            }
        }

        void ItemComp_OnRemoveFromInventoryEvent(IGameObject objRemoved, Inventory inventory)
        {
            Boat b = objRemoved as Boat;
            if (b != null)            
                b.StartBoatIdle(false);            
        }

        void DoMooringPostCheck()
        {
            // Windsurfboards need no mooring post, so they never trigger the warning.
            if (this is Sims3.Gameplay.Objects.Vehicles.WindSurfboard)
                return;

            if (Sims3.Gameplay.Core.LotManager.ActiveLot != null && sCanShowBoatTns)
            {
                uint count = Queries.CountObjects<Sims3.Gameplay.Objects.Vehicles.MooringPost>(Sims3.Gameplay.Core.LotManager.ActiveLot);

                if (count == 0)
                {
                    string text = Localization.LocalizeString("Gameplay/Objects/Vehicles/Boat:NoParkingSpacesTns", new object[] { });
                    StyledNotification.Format format = new StyledNotification.Format(text, this.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
                // Cleared whether or not posts exist, so the check runs once until something sets
                // the flag again.
                sCanShowBoatTns = false;
            }
            
        }

        public override void Dispose()
        {
            Lot ownerLot = GetOwnerLot();
            if (ownerLot != null)
            {
                Household household = ownerLot.Household;
                if (household != null)
                {
                    // Only the first household sim found reserving this boat is released; then the
                    // loop stops.
                    foreach (Sim s in household.AllActors)
                    {
                        if (s.GetReservedBoat() == this)
                        {
                            s.SetReservedBoat(null);
                            break;
                        }
                    }
                }
            }
            base.Dispose();
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            mDriverInTheWaterSimId = 0;
            mPassengersInTheWater = null;
            // A boat that is neither moored nor in an inventory is parked at LotHome. onReset true
            // makes Park ignore occupants and passes false as ParkVehicle's second argument.
            if ((Parent is Sims3.Gameplay.Objects.Vehicles.MooringPost) == false && ItemComp != null && ItemComp.InventoryParent == null)
            {
                Park(LotHome, Driver, true);
            }
            base.DoReset(resetInformation);
        }

        public override string ToTooltipString()
        {
            Sim preferredOwner = PlumbBob.SelectedActor;

            string text = string.Empty;

            // The owner wording is used only when the selected sim prefers this boat. A custom
            // name is then appended; for example, "Boat" and "Sea Dog" give "Boat (Sea Dog)".
            if (preferredOwner != null && preferredOwner.GetPreferredBoat() == this)
            {
                text = Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable:TooltipTextCarAndOwner", new object[]
				{
					this, 
					preferredOwner
				});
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

        public override void OnHandToolPlacement()
        {
            base.OnHandToolPlacement();

            UpdateHeadlights();
            StartBoatIdle(true);
            // The lot where the boat is placed becomes its home.
            LotHome = LotCurrent;
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // Only pickups in build/buy mode trigger the mooring warning, while idle stops on
            // every pickup.
            if (pickupType == ePickupTypeHandTool.InventoryInBuildBuy || pickupType == ePickupTypeHandTool.InBuildBuy)
            {
                DoMooringPostCheck();
            }
            StopBoatIdle(true);
            base.OnHandToolPickup(pickupType);
        }

        public override bool HandToolAllowUserPickup()
        {
            // A moored, inventoried or windsurfboard boat can be picked up only when it is not
            // pending use. Any other boat can be picked up only in build/buy mode on a non-world
            // lot. Every other case returns false.
            if(Parent is Sims3.Gameplay.Objects.Vehicles.MooringPost || ItemComp.InventoryParent != null || this is Sims3.Gameplay.Objects.Vehicles.WindSurfboard)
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

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
           // Windsurfboards follow the base placement rules. Other boats may be placed only while
           // they have a parent object.
           if(this is Sims3.Gameplay.Objects.Vehicles.WindSurfboard)
           {
               return base.HandToolAllowPlacement(ref errorStr);
           }

            return Parent != null ? true : false;
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        public override void SetOwnerLot(Lot lot)
        {
            // LotHome follows the new owner lot only when it is already set, so a boat without a
            // home keeps none.
            if (LotHome != null)
            {
                LotHome = lot;
            }
            base.SetOwnerLot(lot);
        }

        public override bool IsPermittedForNPCUseInCurrentWorld()
        {
            return true;
        }

        public override void OnReservingSimDisposed(Sim sim)
        {
            // An owner who is not selectable and has no home leaves nowhere to keep the boat. It
            // is faded out when the current context can yield and destroyed outright when it
            // cannot.
            if(!sim.IsSelectable && sim.LotHome == null)
            {
                if (Simulator.CheckYieldingContext(false))
                {
                    FadeOut(false, true);
                }
                else
                {
                    Destroy();
                }

                return;
            }


            // TryMoorBoat returns true for a null lot, so a homeless selectable sim's boat is left
            // as is. Otherwise, failing to find a post sells the boat, with a notice only for
            // selectable owners.
            if (!TryMoorBoat(sim.LotHome, this, true))
            {
                if (sim.IsSelectable)
                {
                    string text = Localization.LocalizeString("Gameplay/Objects/Vehicles/CarKeys:CarSoldDueToSimDeath",new object[] { this, sim, Value });
                    StyledNotification.Format format = new StyledNotification.Format(text, ObjectId, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
                SellBase();
            }
        }

        protected override void OnCarEntered(Sim s)
        {
            // Only the driver reserves the boat, and subclasses can refuse through
            // CanSetReservedBoat.
            if (s == Driver && CanSetReservedBoat())
            {
                s.SetReservedBoat(this);
            }
            base.OnCarEntered(s);
        }

        public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
        {
            // Recorded before base.PlaceAt changes LotCurrent.
            mPreviousLot = LotCurrent;
            base.PlaceAt(carPos, carFwd, sim);
        }

        public List<Sim> GetValidFollowers(IActor actor, out int numSelectableSims)
        {
            // numSelectableSims is always -1, so callers get no count from this method.
            numSelectableSims = -1;
            return Terrain.GoHereWith.GetValidFollowers(actor);
        }

        protected override void OnSimGetOutIntoWater(Sim a, Slot seatSlot)
        {
            // A driver is tracked only by id. A passenger's seat slot is kept so
            // AddToVehiclePassenger in the subclass can return it to the same seat.
            if (a == Driver)
            {
                mDriverInTheWaterSimId = a.SimDescription.SimDescriptionId;
                return;
            }
            Lazy.Set<PairedListDictionary<ulong, Slot>, ulong, Slot>(ref mPassengersInTheWater, a.SimDescription.SimDescriptionId, seatSlot);
        }

        protected virtual bool CanSetReservedBoat()
        {
            return true;
        }

        public virtual bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive)
        {
            // Besides the age and drag checks, the sim's home must be the boat's owner lot.
            return OwnableCarCanBeUsedBy(s,bIgnoreCanDrive) && GetOwnerLot() == s.LotHome;
        }

        public bool CanAddToInventory(Inventory inventory)
        {
            Sim owner = inventory.Owner as Sim;
            return owner != null && owner.SimDescription.ChildOrAbove;
        }

        public bool OwnableCarCanBeUsedBy(Sim s, bool bIgnoreCanDrive)
        {
            // A boat being dragged by the player cannot be used.
            if (LiveDragHelperModel.Singleton.TopDraggedObject == this)
            {
                return false;
            }
            return ValidAgeToUse(s.SimDescription, bIgnoreCanDrive);
        }

        public void Park(Lot targetlot, Sim driver)
        {
            Park(targetlot, driver, false);
        }

        public virtual void DoSpecificAfterParkingBehavior()
        {
        }

        public virtual void Park(Lot targetlot, Sim driver, bool onReset)
        {
            // Parking is skipped while anyone is aboard unless this is a reset, which is why
            // route-end code takes occupants out first.
            if (!onReset && HasAnyOccupants())
            {
                return;
            }
            mPendingUse = false;
            TurnHeadlightsOff();
            IdleAudio(false);
            StopBoatIdle(true);
            // Trip state is cleared here, including the water records, so sims left swimming lose
            // their remembered seats.
            RoutingComponent.UpdateDynamicFootprint(this, false);
            mDriverInTheWaterSimId = 0;
            mPassengersInTheWater = null;
            if (targetlot != null)
            {
                // Mooring is tried when a non-NPC driver parks or the boat was not generated for
                // an NPC. An NPC driver of an NPC-generated boat goes straight to the inventory
                // fallback, and a driver may not moor on a residential lot other than their home.
                if ((driver != null && driver.IsNPC == false) || GeneratedOwnableForNpc == false)
                {
                    bool flag = true;

                    if (driver != null)
                    {
                        if (targetlot.IsResidentialLot && targetlot != driver.LotHome)
                        {
                            flag = false;
                        }
                    }
                    if (flag && TryMoorBoat(targetlot, this, onReset))
                    {
                        DoSpecificAfterParkingBehavior();
                        return;
                    }
                }
            }
            // Fallback order is the driver's inventory first. With no driver, the boat goes to the
            // first household member of the target lot whose inventory accepts it. With neither a
            // lot nor a driver, nothing is done.
            if (driver != null)
            {
                if (!driver.Inventory.Contains(this))
                {
                    driver.Inventory.TryToAdd(this);
                }
                return;
            }
            if (targetlot != null && targetlot.Household != null)
            {
                foreach (SimDescription sd in targetlot.Household.SimDescriptions)
                {
                    Sim sim = sd.CreatedSim;
                    if (sim != null && !sim.Inventory.Contains(this) && sim.Inventory.TryToAdd(this))
                    {
                        return;
                    }
                }
            }
        }

        public List<Sim> GetSimsThatGoHomeWithActor(Sim sim)
        {
            Lot lotCurrent = sim.LotCurrent;
            List<Sim> list = new List<Sim>();
            // Keeps only riders and carried sims who are on the actor's current lot. The actor
            // itself is included if it rode as a passenger.
            if (mPreviousPassengers != null)
            {
                foreach (Sim s in mPreviousPassengers)
                {
                    if (s.LotCurrent == lotCurrent)
                    {
                        list.Add(s);
                    }
                }
            }
            if (mPreviousCarriedPassengers != null)
            {
                foreach (Sim s2 in mPreviousCarriedPassengers)
                {
                    if (s2.LotCurrent == lotCurrent)
                    {
                        list.Add(s2);
                    }
                }
            }
            return list;
        }

        public bool TryMoorBoat(Lot targetlot, Boat boat, bool onReset)
        {
            // A null lot counts as success without mooring anything.
            if (targetlot == null)
            {
                return true;
            }
            MooringPost[] objects = Queries.GetObjects<MooringPost>(targetlot);
            // A post already reserved for this boat wins over any nearer free post.
            MooringPost reservedMooringPost = GetReservedMooringPost(objects, boat);
            if (reservedMooringPost == null)
            {
                reservedMooringPost = GetClosestUnreservedMooringPost(objects, boat);
            }
            if (reservedMooringPost != null)
            {
                // The second argument is true except on reset.
                reservedMooringPost.ParkVehicle(boat, !onReset);
                return true;
            }
            return false;
        }

        public static MooringPost GetReservedMooringPost(MooringPost[] mooringPosts, Boat boat)
        {
            foreach (MooringPost mooringPost in mooringPosts)
            {
                if (mooringPost.ReservedVehicle == boat)
                {
                    return mooringPost;
                }
            }
            return null;
        }

        public static MooringPost GetClosestUnreservedMooringPost(MooringPost[] mooringPosts, Boat boat)
        {
            MooringPost result = null;
            float num = float.MaxValue;
            Vector3 position = boat.Position;
            foreach (MooringPost mooringPost in mooringPosts)
            {
                // A post is free when it has no reservation and no parked boat. The strict < keeps
                // the first post on equal distance, and null is returned when no post is free.
                if (mooringPost.ReservedVehicle == null && mooringPost.GetParkedBoat() == null)
                {
                    float num2 = (mooringPost.Position - position).LengthSqr();
                    if (num2 < num)
                    {
                        result = mooringPost;
                        num = num2;
                    }
                }
            }
            return result;
        }

        public sealed class SetOwner : ImmediateInteraction<Sim, IOwnableVehicle>
        {
            protected override bool Run()
            {
                // Toggles ownership: a sim whose preferred boat is already this one clears it;
                // otherwise this boat becomes preferred.
                Actor.SetPreferredBoat((Target == Actor.GetPreferredBoat()) ? null : Target);
                return true;
            }

            protected override bool RunFromInventory()
            {
                return Run();
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : ImmediateInteractionDefinition<Sim, IOwnableVehicle, SetOwner>
            {
                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to sims living on the boat's owner lot, and only when ownership
                    // matters to the actor. The boat must be a windsurfboard not in use, a moored
                    // boat, or one in an inventory.
                    return ((IGameObject)target).GetOwnerLot() == a.LotHome && (((target is WindSurfboard) && !((IGameObject)target).InUse) || ((IGameObject)target).Parent is MooringPost || ((IGameObject)target).ItemComp.InventoryParent != null) && target.IsOwnershipMeaningful(a);
                }

                protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
                {
                    // The label flips to UnSetOwner when the boat is already the actor's preferred
                    // boat.
                    return Boat.LocalizeString(actor.IsFemale, (target == actor.GetPreferredBoat()) ? "UnSetOwner" : "SetOwner", new object[0]);
                }
            }
        }
    }
}
