/*
 * An ice cream truck vehicle that drives between lots playing music and serves ice cream once it
 * is parked. OnStartup creates the looping music and the music-note effect, and registers the
 * order interaction. OneShotRouteToLot claims a street parking spot, drives there with the music
 * and notes running, then parks or fades out. MoveToNewLot uses the shared Flagged field and the
 * time spent on the lot to decide whether the truck should leave. OrderIceCream sets Flagged while
 * a Sim is being served and walks the Sim to the service slot through RouteToTruck. It then
 * charges for a recipe, hands the Sim the item and queues eating as a continuation.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.StoryProgression;

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// Gets its car and food-truck tuning from the static tunables below through the CarTuning and
    /// FoodTruckTuning overrides, so every truck shares one set of values.
    /// </summary>
    public class IceCreamTruck : FoodTruckBase
    {
        /// <summary>
        /// Map tag for the truck that swaps the usual car icon for a fixed ice cream truck icon.
        /// </summary>
        private class IceCreamTruckMapTag : CarMapTag, IIconOverrideMapTag
        {
            protected IceCreamTruckMapTag()
            {
            }

            public IceCreamTruckMapTag(IceCreamTruck vehicle, Sim owner) :
                base(vehicle, owner)
            {
            }

            public ResourceKey IconKey
            {
                get
                {
                    // Builds the key from the fixed resource name with instance 0 on every read;
                    // no value is cached.
                    return ResourceKey.CreatePNGKey("hud_mt_i_icecreamtruck", 0);
                }
            }
        }

        /// <summary>
        /// Lets a Sim buy one ice cream at the truck and start eating it. Also gives riders a
        /// dismount point next to the truck.
        /// </summary>
        private sealed class OrderIceCream : Interaction<Sim, IceCreamTruck>, Sim.IHasCustomDismountLocation
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private VisualEffect mOrderEffect;

            protected override bool Run()
            {
                // Marks the truck as busy so MoveToNewLot returns false while it is parked.
                // Cleanup clears the mark whatever the outcome.
                Target.Flagged = true;

                RoutingComponent routingComponent = Target.RoutingComponent;

                // If the truck is still driving, the manager is asked to reroute it and the Sim
                // waits, polling every 10 ticks. The interaction ends with false as soon as the
                // actor has an exit reason, without ordering.
                if (routingComponent != null && routingComponent.IsRouting)
                {
                    if (IceCreamTruckManager.Singleton != null)
                    {
                        IceCreamTruckManager.Singleton.RouteToNextBestSpot(Target, null);
                    }
                    while (routingComponent.IsRouting)
                    {
                        if (Actor.HasExitReason())
                        {
                            return false;
                        }
                        Simulator.Sleep(10u);
                    }
                }

                // When the Sim cannot reach the service slot, the whole order fails and nothing is
                // charged.
                if (Target.RouteToTruck(Actor))
                {
                    BeginCommodityUpdates();

                    // The animation steps must run in this order: enter, order, then either grab
                    // the ice cream or exit. SetActor binds the truck, and later the ice cream, to
                    // names the state machine uses.
                    EnterStateMachine("BuyIceCream", "EnterIceCream", "x");
                    SetActor("truck", Target);
                    AnimateSim("OrderIceCream");
                    Recipe recipe3 = ShowBuyFoodDialog();
                    // A null recipe comes from a cancelled or empty dialog or from there being no
                    // recipes. Both that case and a recipe costing more than FamilyFunds play the
                    // exit animation with no purchase.
                    if ((recipe3 != null) && (Actor.FamilyFunds >= recipe3.RegisterValue))
                    {
                        Actor.ModifyFunds(-recipe3.RegisterValue);
                        // The item is created out of the world and bound as the "icecream" actor
                        // so that GrabIceCream places it in the right hand. EnterWhileHolding then
                        // registers that held object with the carry system, and eating is pushed
                        // as a continuation of this interaction.
                        IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(recipe3.Key, recipe3.CodeVersion);
                        SetActor("icecream", gameObject);
                        AnimateSim("GrabIceCream");
                        CarrySystem.EnterWhileHolding(Actor, Actor.GetObjectInRightHand() as ICarryable);
                        Actor.InteractionQueue.PushAsContinuation(IceCreamItem.EatIceCreamMorsel.Singleton, gameObject, true);
                        EndCommodityUpdates(true);
                        return true;
                    }
                    else
                    {
                        AnimateSim("ExitIceCream");
                        EndCommodityUpdates(false);
                    }
                }
                return false;
            }

            /// <summary>
            /// When the interaction is cancelled after the eat continuation has been queued, the
            /// object in the right hand is taken out of carry, unparented and destroyed.
            /// </summary>
            public override void Cleanup()
            {
                if (Cancelled)
                {
                    if ((Actor.InteractionQueue != null) &&
                        Actor.InteractionQueue.HasInteractionOfType(IceCreamItem.EatIceCreamMorsel.Singleton))
                    {
                        IGameObject objectInRightHand = Actor.GetObjectInRightHand();
                        if (objectInRightHand != null)
                        {
                            CarrySystem.ExitCarry(Actor);
                            objectInRightHand.UnParent();
                            DestroyObject(objectInRightHand);
                        }
                    }
                }
                if (mOrderEffect != null)
                {
                    mOrderEffect.Dispose();
                    mOrderEffect = null;
                }

                // Always cleared here, so the truck can become free to leave once the order ends.
                Target.Flagged = false;
                base.Cleanup();
            }

            /// <summary>
            /// For NPCs and autonomous orders it picks a random available recipe, or returns null
            /// when none exist. For a player it shows a purchase picker with one row per recipe,
            /// holding its thumbnail, name and RegisterValue as price.
            /// </summary>
            private Recipe ShowBuyFoodDialog()
            {
                Recipe recipe = null;
                List<Recipe> avail = Target.IceCreamRecipesAvailable();
                if (Actor.IsNPC || Autonomous)
                {
                    if (avail.Count > 0)
                    {
                        recipe = RandomUtil.GetRandomObjectFromList(avail);
                    }
                    return recipe;
                }

                List<RowInfo> rows = new List<RowInfo>();
                foreach (Recipe rcp in avail)
                {
                    string Name = rcp.GenericName;
                    List<ColumnInfo> columns3 = new List<ColumnInfo>();
                    columns3.Add(new ThumbAndTextColumn(rcp.GetThumbnailKey(ThumbnailSize.Medium), Name));
                    columns3.Add(new MoneyColumn(rcp.RegisterValue));
                    RowInfo row = new RowInfo(rcp, columns3);
                    rows.Add(row);
                }

                {
                    List<HeaderInfo> headers = new List<HeaderInfo>();
                    List<TabInfo> tabs = new List<TabInfo>();
                    headers.Add(new HeaderInfo("Gameplay/Objects/Register/ShoppingRegister:BuyFoodColumnName", "Gameplay/Objects/Register/ShoppingRegister:BuyFoodColumnTooltip", 200));
                    headers.Add(new HeaderInfo("Ui/Caption/Shopping/Cart:Price", "Ui/Tooltip/Shopping/Cart:Price"));
                    tabs.Add(new TabInfo("coupon", Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:AvailableFoods"), rows));
                    List<RowInfo> selection = SimplePurchaseDialog.Show(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:BuyFoodTitle"), Actor.FamilyFunds, tabs, headers, true);
                    // Only a selection of exactly one row yields a recipe; a cancel or any other
                    // count returns null.
                    if (selection != null && selection.Count == 1)
                    {
                        recipe = selection[0].Item as Recipe;
                    }
                }

                return recipe;
            }

            #region IHasCustomDismountLocation Members

            /// <summary>
            /// Places the rider at the truck routing slot nearest to the rider's current position,
            /// with a fixed distanceAway of 2.
            /// </summary>
            public Vector3 GetDismountLocation(Sim rider, Sim horse, out float distanceAway, ref GameObject footprintToIgnore)
            {
                distanceAway = 2f;
                Slot slot = Target.GetNearestRoutingSlot(rider.Position);
                return Target.GetPositionOfSlot(slot);
            }

            #endregion

            private sealed class Definition :
                InteractionDefinition<Sim, IceCreamTruck, OrderIceCream>
            {
                /// <summary>
                /// Allowed only within the hours of operation. The summer table is used when
                /// seasons are enabled and it is summer, otherwise the normal table. Entry 0 is the
                /// opening hour and entry 1 the closing hour.
                /// </summary>
                protected override bool Test(Sim a, IceCreamTruck target,
                                             bool isAutonomous,
                                             ref GreyedOutTooltipCallback
                                                 greyedOutTooltipCallback)
                {
                    int[] store_hours = (SeasonsManager.Enabled && (SeasonsManager.CurrentSeason == Season.Summer)
                                             ? IceCreamTruckManager.kHoursOfOperationSummer
                                             : IceCreamTruckManager.kHoursOfOperation);
                    if (SimClock.IsTimeBetweenTimes(store_hours[0], store_hours[1]))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        #region Tunables

        /// <summary>
        /// Returned by CarTuning.
        /// </summary>
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        /// <summary>
        /// Returned by FoodTruckTuning, which also supplies RecipeNames and HoursToStayOnLot.
        /// </summary>
        [Tunable]
        private static FoodTruckBase.FoodTruckTunables kFoodTruckTuning = new FoodTruckBase.FoodTruckTunables();

        // Fields
        [Tunable, TunableComment(
            "Range:  0-1  Description:  Chance sim will get Yummy Goodness buff")
        ]
        public static float kChanceYummyGoodness = 0.5f;

        [Tunable, TunableComment(
            "Range:  0-1  Description:  Chance sim will get Freezer Burn if it did not get any other buff")
        ]
        public static float kChanceToGetFreezerBurnBuff = 0.5f;

        [Tunable, TunableComment(
            "Range:  0-1  Description:  Chance sim will get Brain Freeze if it did not get any other buff")
        ]
        public static float kChanceToGetBrainFreezBuff = 0.5f;

        [Tunable, TunableComment(
            "Range:  0-1  Description:  addition to chance of getting Brain Freeze buff if slob")
        ]
        public static float kChanceIncreaseToGetBrainFreezBuff = 0.15f;

        [Tunable, TunableComment(
            "Range:  0-1  Description:  Chance of dropping IceCream")
        ]
        public static float kChanceOfDroppingIceCream = 0.15f;

        [Tunable, TunableComment(
            "Range:  0-1  Description:  Increased chance of dropping IceCream for slob sims")
        ]
        public static float kChanceIncreaseOfDroppingIceCream = 0.15f;

        [Tunable, TunableComment(
            "The min distance a Sim will wander before eating while standing up.")
        ]
        public static float kStandingWanderDistanceMin = 3f;

        [Tunable, TunableComment(
            "The max distance a Sim will wander before eating while standing up.")
        ]
        public static float kStandingWanderDistanceMax = 6f;
        #endregion

        public override CarTunables CarTuning
        {
            get
            {
                return IceCreamTruck.kCarTuning;
            }
        }

        public override FoodTruckTunables FoodTruckTuning
        {
            get
            {
                return IceCreamTruck.kFoodTruckTuning;
            }
        }

        /// <summary>
        /// Always false; this truck uses the music-note effect created in OnStartup.
        /// </summary>
        public override bool UseTruckEffect
        {
            get
            {
                return false;
            }
        }

        // Fields
        private ObjectSound mSoundHandle;

        public Queue<Lot> TruckQueue = new Queue<Lot>();

        /// <summary>
        /// Set by OrderIceCream for the length of an order and read by MoveToNewLot.
        /// </summary>
        public bool Flagged;

        public bool InteractionTriggered;

        /// <summary>
        /// The street parking whose spot this truck currently holds. It is freed before a new spot
        /// is claimed and again on Dispose.
        /// </summary>
        public StreetParking StreetParkingBeingUsed;

        // Methods
        public List<Recipe> IceCreamRecipesAvailable()
        {
            // Tuned names that are missing from Recipe.NameToRecipeHash are skipped, so the list
            // can be shorter than RecipeNames or even empty.
            List<Recipe> list = new List<Recipe>();
            foreach (string text1 in this.FoodTruckTuning.RecipeNames)
            {
                Recipe recipe;
                if (Recipe.NameToRecipeHash.TryGetValue(text1,
                                                        out recipe))
                {
                    list.Add(recipe);
                }
            }
            return list;
        }

        /// <summary>
        /// InitTruck runs before the sound and effect are created. OneShotRouteToLot later starts
        /// and stops both around each drive, so they must exist before the first move.
        /// </summary>
        public override void OnStartup()
        {
            this.InitTruck();
            this.mSoundHandle =
                new ObjectSound(this.ObjectId,
                                "icecreamtruck_music_lp");
            this.mFanEffect =
                VisualEffect.Create(
                    "ep5icecreammusicnotes_main");
            // The notes are attached to the BelowRoof slot so that they follow the truck as it
            // moves.
            this.mFanEffect.ParentTo(this,
                                     Slot.BelowRoof);
            this.AddInteraction(
                IceCreamTruck.OrderIceCream.Singleton);
        }

        /// <summary>
        /// Releases the music, gives back any held street spot and tells the manager this truck is
        /// gone.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.mSoundHandle != null)
            {
                this.mSoundHandle.Dispose();
                this.mSoundHandle = null;
            }
            if (this.StreetParkingBeingUsed != null)
            {
                this.StreetParkingBeingUsed.
                    FreeParkingSpotForCar(this);
            }
            IceCreamTruckManager.TruckDisposed(this);
        }

        public override MapTag CreateMapTag(Sim simOwner)
        {
            return new IceCreamTruck.IceCreamTruckMapTag(this,
                                                         simOwner);
        }

        /// <summary>
        /// Adds the truck tag, or refreshes it if already present, for each human child-or-older
        /// Sim in the active household that has a MapTagManager. Does nothing when there is no
        /// active household.
        /// </summary>
        public void AddMapTags()
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (Sim sim in
                    Household.ActiveHousehold.Sims)
                {
                    if (sim.IsHuman &&
                        sim.SimDescription.ChildOrAbove)
                    {
                        MapTagManager mapTagManager =
                            sim.MapTagManager;
                        if (mapTagManager != null)
                        {
                            if (mapTagManager.HasTag(this))
                            {
                                mapTagManager.RefreshTag(this);
                            }
                            else
                            {
                                mapTagManager.AddTag(
                                    this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike AddMapTags, removes the tag of the given truck from every active-household Sim
        /// regardless of species or age.
        /// </summary>
        private void RemoveMapTags(IceCreamTruck truck)
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (Sim sim in
                    Household.ActiveHousehold.Sims)
                {
                    if (sim.MapTagManager != null)
                    {
                        sim.MapTagManager.
                            RemoveTag(truck);
                    }
                }
            }
        }

        #region Movement

        /// <summary>
        /// Returns at once while a route is already running. When no destination is set, flag
        /// records that this is a trip to end service. A destination is then looked up, and if none
        /// is found the truck fades out without driving.
        /// </summary>
        internal override void OneShotRouteToLot()
        {
            if ((this.RoutingComponent != null) &&
                this.RoutingComponent.IsRouting)
            {
                return;
            }
            bool flag = false;
            if (this.mDestinationLot == null)
            {
                flag = true;
                this.FindLotToEndService();
                if (this.mDestinationLot == null)
                {
                    this.FadeOut(false, true);
                    this.mRouteToLot = null;
                    return;
                }
            }
            // Filled in by GetParkingSpotForCar with the position and facing of the claimed street
            // spot. The spot is used both as the route goal and as the placement target.
            Matrix44 slotMatrix = new Matrix44();
            // The old street spot is released before a spot on the destination lot is claimed, so
            // the truck never holds two.
            if (this.StreetParkingBeingUsed != null)
            {
                this.StreetParkingBeingUsed.
                    FreeParkingSpotForCar(this);
            }
            this.StreetParkingBeingUsed =
                this.mDestinationLot.StreetParking;
            this.StreetParkingBeingUsed.
                GetParkingSpotForCar(this,
                                     ref slotMatrix);
            
            Vector3 position = this.Position;
            
            Route route3 =
                this.CarRoutingComponent.CreateRoute();
            route3.PlanToMatrixFromPoint(ref position,
                                         ref slotMatrix);
            
            // Music and notes play only for the length of the drive.
            this.mSoundHandle.StartLoop();
            this.mFanEffect.Start();
            
            if (!this.DoRoute(route3))
            {
                this.TruckParked();                
            }
            this.mSoundHandle.Stop();
            this.mFanEffect.Stop();
            
            // On a normal trip, a community lot with a free ParkingSpace gets the truck parked in
            // the closest one. Any other case snaps the truck onto the street spot and calls
            // TruckParked. An end-of-service trip fades the truck out instead.
            if (!flag)
            {
                if (this.mDestinationLot.IsCommunityLot)
                {
                    ParkingSpace parkingSpace1 =
                        Vehicle.
                            GetClosestUnreservedParkingSpace(
                            this.mDestinationLot.
                                GetObjects<ParkingSpace>(),
                            this);
                    if (parkingSpace1 != null)
                    {
                        parkingSpace1.ParkVehicle(this);
                        this.mDestinationLot = null;
                        this.mRouteToLot = null;
                        return;
                    }
                }
                this.PlaceAt(slotMatrix.pos.V3,
                             slotMatrix.at.V3, null);
                this.TruckParked();
            }
            else
            {
                this.FadeOut(false, true);
            }
            // Cleared so that the next call chooses a new destination.
            this.mDestinationLot = null;
            this.mRouteToLot = null;
        }

        /// <summary>
        /// While driving, it reports Flagged. Once stopped, it returns false if Flagged, and
        /// otherwise true when at least HoursToStayOnLot hours have passed since mTimeAtCurrentLot.
        /// For example, with 3 hours to stay and 2 elapsed it returns false.
        /// </summary>
        public override bool MoveToNewLot()
        {
            if ((this.RoutingComponent != null) &&
                this.RoutingComponent.IsRouting)
            {
                return this.Flagged;
            }
            if (this.Flagged)
            {
                return false;
            }
            return
                (SimClock.ElapsedTime(TimeUnit.Hours,
                                      this.mTimeAtCurrentLot) >=
                 this.FoodTruckTuning.HoursToStayOnLot);
        }

        /// <summary>
        /// Only on a world lot does it consider approaching around the truck body. A squared
        /// distance over 100, meaning more than 10 units away, always goes around. Between 1 and
        /// 100, the sign of the cross product of left→right with left→Sim decides. For example,
        /// left (0,0), right (2,0) in x,z and a Sim at (1,3) give 2·3 − 0·1 = 6 &gt; 0, so the Sim
        /// goes around. Anything else routes straight to ServiceWorker.
        /// </summary>
        public bool RouteToTruck(Sim sim)
        {
            if (this.LotCurrent.IsWorldLot)
            {
                float sidex = this.GetDistanceToObjectSquared(sim);
                bool approachAroundTruck = false;
                if (sidex > 100f)
                {
                    approachAroundTruck = true;
                }
                else if (sidex > 1f)
                {
                    Vector3 left = this.GetPositionOfSlot(Slot.TruckLeft);
                    Vector3 right = this.GetPositionOfSlot(Slot.TruckRight);
                    sidex = (right.x - left.x) * (sim.Position.z - left.z) -
                            (right.z - left.z) * (sim.Position.x - left.x);
                    approachAroundTruck = sidex > 0f;
                }

                if (approachAroundTruck)
                {
                    Route r = sim.CreateRoute();
                    if (r.PlanToSlot(this, new Slot[]
                                               {
                                                   Slot.FrontLeft,
                                                   Slot.FrontRight, Slot.TruckLeft,
                                                   Slot.TruckRight
                                               }).Succeeded())
                    {
                        // The goal list is cleared so the planned path is kept as it is. Sub-paths
                        // chained from the reached slot are then appended. Front slots pass the
                        // matching side slot first, and every chain ends at ServiceWorker.
                        r.ClearDestinationList();
                        switch ((Slot)r.PlanResult.mDestSlotNameHash)
                        {
                            case Slot.FrontLeft:
                                if (
                                    this.AttachSubPath(sim, r, Slot.FrontLeft,
                                                       Slot.TruckLeft) &&
                                    this.AttachSubPath(sim, r, Slot.TruckLeft,
                                                       Slot.ServiceWorker))
                                {
                                    return this.RunRoute(sim, r);
                                }
                                break;
                            case Slot.FrontRight:
                                if (
                                    this.AttachSubPath(sim, r, Slot.FrontRight,
                                                       Slot.TruckRight) &&
                                    this.AttachSubPath(sim, r, Slot.TruckRight,
                                                       Slot.ServiceWorker))
                                {
                                    return this.RunRoute(sim, r);
                                }
                                break;
                            case Slot.TruckLeft:
                                if (this.AttachSubPath(sim, r, Slot.TruckLeft,
                                                       Slot.ServiceWorker))
                                {
                                    return this.RunRoute(sim, r);
                                }
                                break;
                            case Slot.TruckRight:
                                if (this.AttachSubPath(sim, r, Slot.TruckRight,
                                                       Slot.ServiceWorker))
                                {
                                    return this.RunRoute(sim, r);
                                }
                                break;
                        }
                    }
                }
            }
            // Also the fallback when the multi-slot plan or any appended leg fails.
            return sim.RouteToSlot(this, Slot.ServiceWorker);
        }

        /// <summary>
        /// Smooths the joins between the appended sub-paths before the Sim follows the combined
        /// route.
        /// </summary>
        private bool RunRoute(Sim sim, Route r)
        {
            r.SmoothenSubPathConnections();
            return sim.DoRoute(r);
        }

        /// <summary>
        /// Plans a separate leg from the start slot position to the end slot position and facing,
        /// then appends its paths to the end of r. Returns false when the leg cannot be planned,
        /// which leaves r as it was.
        /// </summary>
        private bool AttachSubPath(Sim sim, Route r, Slot startSlot, Slot endSlot)
        {
            Route route = sim.CreateRoute();
            // With this option off, the leg is not checked against LIFO goals in between.
            route.SetOption(Route.RouteOption.CheckLifoGoalsInBetween,
                            false);
            RouteDestinations.PointDestination pointDestination1 =
                new RouteDestinations.PointDestination();
            pointDestination1.mPoint = this.GetPositionOfSlot(endSlot);
            pointDestination1.mFacingDirection =
                this.GetForwardOfSlot(endSlot);
            route.AddDestination(pointDestination1);
            if (route.PlanFromPoint(this.GetPositionOfSlot(startSlot)).
                Succeeded())
            {
                r.InsertRouteSubPathsAtIndex(r.GetNumPaths(), route);
                // The temporary route's paths are cleared once they have been inserted into r.
                route.ClearPaths();
                return true;
            }
            return false;
        }
        #endregion
    }
}
