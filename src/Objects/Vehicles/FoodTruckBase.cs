/*
 * Gives a food truck two states: parked with the awning open and fan effect running, or closed on
 * the road. It also drives the truck between lots. BeginRoute, RouteToNewLot and EndService set or
 * keep mDestinationLot and queue a single OneShotFunction that runs OneShotRouteToLot on the
 * simulator. With no destination, that routine picks another lot, drives there and fades the truck
 * out. MoveToNewLot tells the manager when the stay measured from mTimeAtCurrentLot is over, and
 * OrderFood lets a sim buy a tuned recipe, pay and carry it off to eat.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class FoodTruckBase : CarNpc
    {
        public abstract FoodTruckTunables FoodTruckTuning
        {
            get;
        }

        public const Slot kFXSlot2 = (Slot)0x36F3D261;

        /// <summary>
        /// Set before a route is queued and set back to null at the end of each OneShotRouteToLot
        /// run that gets past its routing check; null at run time means the truck is leaving
        /// service.
        /// </summary>
        protected Sims3.Gameplay.Core.Lot mDestinationLot;
        /// <summary>
        /// Set by TruckParked; MoveToNewLot measures the stay from it.
        /// </summary>
        protected DateAndTime mTimeAtCurrentLot;
        /// <summary>
        /// Read by InitTruck to choose which state to restore at startup.
        /// </summary>
        bool mbOpenAwning;

        /// <summary>
        /// Pending route job: RouteTruckToLot replaces it and OneShotRouteToLot clears it when
        /// done, so IsRoutingToLot is true in between.
        /// </summary>
        protected OneShotFunction mRouteToLot;
        protected VisualEffect mFanEffect;
        public bool IsRoutingToLot
        {
            get
            {
                return mRouteToLot != null;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
            mbOpenAwning = true;
            SetGeometryState("truckOpen");
        }

        public override void OnStartup()
        {
            InitTruck();
            AddInteraction(OrderFood.Singleton);
        }

        /// <summary>
        /// The parked branch calls TruckParked, which also resets mTimeAtCurrentLot to now, so
        /// every startup restarts the stay counted by MoveToNewLot.
        /// </summary>
        public void InitTruck()
        {
            base.OnStartup();

            if (mbOpenAwning)
            {
                TruckParked();
            }
            else
            {
                TruckOnRoad();
            }
        }

        protected override bool ShouldRelease()
        {
            return false;
        }

        protected override string CarAudioSuffix
        {
            get { return "pickup"; }
        }

        public override Slot[] GetPassengerSlots()
        {
            return new Slot[0];
        }

        public override void Dispose()
        {
            if (mRouteToLot != null)
            {
                mRouteToLot.Destroy();
                mRouteToLot = null;
            }
            base.Dispose();

            if (mFanEffect != null)
            {
                mFanEffect.Dispose();
                mFanEffect = null;
            }
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            // Only a truck whose current lot is the world lot is sent off service by a reset; one
            // on a regular lot keeps its place.
            if (LotCurrent.IsWorldLot)
            {
                EndService();
            }
        }

        public override void OnHandToolPlacement()
        {
            // Dropping the truck with the hand tool opens it and restarts its stay timer before
            // the base placement logic runs.
            TruckParked();
            base.OnHandToolPlacement();
        }

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            // Placement is allowed only where the truck would have a parent object.
            return Parent != null;
        }

        public override bool HandToolAllowUserPickup()
        {
            Sims3.Gameplay.CAS.Household activeHousehold = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            // Trucks on the active household's home lot cannot be picked up by the player.
            if (activeHousehold != null && LotCurrent == activeHousehold.LotHome)
            {
                return false;
            }
            return base.HandToolAllowUserPickup();
        }

        protected override bool ShouldTurnHeadlightsOn()
        {
            return IsValidTimeToTurnHeadlightsOn();
        }

        /// <summary>
        /// While parked in a ParkingSpace, lights are shown through geometry: 'openWithLights' when
        /// it is a valid time for headlights, 'truckOpen' otherwise; the base call still follows
        /// either way.
        /// </summary>
        protected override void TurnHeadlightsOff()
        {
            if (Parent is ParkingSpace)
            {
                if (IsValidTimeToTurnHeadlightsOn())
                {
                    SetGeometryState("openWithLights");
                }
                else
                {
                    SetGeometryState("truckOpen");
                }
            }
            base.TurnHeadlightsOff();
        }

        protected override void TurnHeadlightsOn()
        {
            // A parked truck shows its lights only through the geometry state and skips the base
            // headlight logic; a truck outside a ParkingSpace uses the base logic.
            if (Parent is ParkingSpace)
            {
                SetGeometryState("openWithLights");
            }
            else
            {
                base.TurnHeadlightsOn();
            }
        }

        /// <summary>
        /// A subclass returning false gets no fan effect from TruckParked, and TruckOnRoad then
        /// leaves mFanEffect alone.
        /// </summary>
        public virtual bool UseTruckEffect
        {
            get
            {
                return true; // default, need to turn it off if it is causing problems
            }
        }


        protected void TruckOnRoad()
        {
            mbOpenAwning = false;
            SetGeometryState("truckClosed");
            if (UseTruckEffect && mFanEffect != null)
            {
                mFanEffect.Dispose();
                mFanEffect = null;
            }
        }

        protected void TruckParked()
        {
            mbOpenAwning = true;

            // Called for its geometry: inside a ParkingSpace it picks 'truckOpen' or
            // 'openWithLights' by time of day.
            TurnHeadlightsOff();

            mTimeAtCurrentLot = SimClock.CurrentTime();

            // just check for the potential, specific truck can choose to turn the effects off...
            if (UseTruckEffect && mFanEffect == null)
            {
                // Created only when none exists, so repeated parking keeps a single effect;
                // TruckOnRoad and Dispose release it.
                mFanEffect = VisualEffect.Create("ep3FoodTruckSteamFans");
                mFanEffect.ParentTo(this, FoodTruckBase.kFXSlot2);
                mFanEffect.Start();
            }
        }

        public class FoodTruckTunables
        {
            [TunableComment("Range: float Description: Num Hours to stay on the lot")]
            public float HoursToStayOnLot = 4;

            [TunableComment("Range:  recipe names  Description:  This is recipe names food truck can make")]
            public string[] RecipeNames = { "HotDog" };

        }

        /// <summary>
        /// Keeps the order of RecipeNames and leaves out names that map to null; OrderFood filters
        /// and chooses from this list.
        /// </summary>
        public List<Recipe> RecipesAvailable()
        {
            List<Recipe> recipes = new List<Recipe>();
            Recipe recipe;
            foreach (string recipeName in FoodTruckTuning.RecipeNames)
            {
                recipe = Recipe.NameToRecipeHash[recipeName];
                if (recipe != null) recipes.Add(recipe);
            }

            return (recipes);
        }

        public void BeginRoute(Sims3.Gameplay.Core.Lot lot)
        {
            // A new truck starts on the road rather than in a ParkingSpace, so it is closed here;
            // RouteToNewLot needs no such call because OneShotRouteToLot closes a truck as it
            // leaves a space.
            TruckOnRoad();
            mDestinationLot = lot;
            RouteTruckToLot();
        }

        public void RouteToNewLot(Sims3.Gameplay.Core.Lot lot)
        {
            mDestinationLot = lot;
            RouteTruckToLot();
        }

        /// <summary>
        /// Leaves mDestinationLot as it is; when it is null, as it is after a finished route,
        /// OneShotRouteToLot picks a lot through FindLotToEndService and fades the truck out there.
        /// </summary>
        public void EndService()
        {
            RouteTruckToLot();
        }


        public virtual bool MoveToNewLot()
        {
            // A truck on the world lot is always free to be sent elsewhere, and one with entries
            // in ReferenceList never moves.
            if (LotCurrent.IsWorldLot)
            {
                return (true);
            }
            if (ReferenceList.Count > 0)
            {
                return (false);
            }

            // Example: parked at 10:00 with HoursToStayOnLot 4, this is 3.5 at 13:30 and gives
            // false; from 14:00 on it gives true.
            float hours = SimClock.ElapsedTime(TimeUnit.Hours, mTimeAtCurrentLot);

            return (hours >= FoodTruckTuning.HoursToStayOnLot);
        }

        public void FindLotToEndService()
        {
            List<Sims3.Gameplay.Core.Lot> lotList = new List<Sims3.Gameplay.Core.Lot>();
            Sims3.Gameplay.Core.Lot currentLot = null;

            Sims3.Gameplay.CAS.Household activeHousehold = Sims3.Gameplay.CAS.Household.ActiveHousehold;
            if (activeHousehold != null)
            {
                currentLot = activeHousehold.LotHome;
            }

            Sims3.Gameplay.Core.Lot worldLot = Sims3.Gameplay.Core.LotManager.ActiveLot;
            foreach (Sims3.Gameplay.Core.Lot lot in Sims3.Gameplay.Core.LotManager.AllLots)
            {
                // Leaves out lots whose LotId is 0xffffffffffffffff, the active lot and the active
                // household's home, so the truck does not end service on either of those two lots.
                if (lot.LotId != 0xffffffffffffffff && lot != worldLot && lot != currentLot)
                {
                    lotList.Add(lot);

                }
            }
            // With no candidate, mDestinationLot is unchanged, which in the leaving path means
            // null and an immediate fade out.
            if (lotList.Count > 0)
            {
                mDestinationLot = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList(lotList);
            }
        }

        /// <summary>
        /// bFailedToFindDestination marks a trip that ends in fading out instead of parking: it is
        /// set when no destination was given, and later when a route that starts on the road fails.
        /// </summary>
        internal virtual void OneShotRouteToLot()
        {
            // While already routing, the job returns and leaves mRouteToLot and mDestinationLot as
            // they are.
            if (RoutingComponent != null && RoutingComponent.IsRouting)
            {
                return;
            }

            bool bFailedToFindDestination = false;
            if (mDestinationLot == null)
            {
                bFailedToFindDestination = true;
                FindLotToEndService();
                if (mDestinationLot == null)
                {
                    FadeOut(false, true);
                    mRouteToLot = null;
                    return;
                }
            }

            // A parked truck is first moved onto its current lot's street parking spot and closed,
            // and that street spot is released, so the route starts from the road.
            ParkingSpace parkingSpace = Parent as ParkingSpace;
            if (parkingSpace != null)
            {
                Matrix44 spot = new Matrix44();
                LotCurrent.StreetParking.GetParkingSpotForCar(this, ref spot);
                PlaceAt(spot.pos.V3, spot.at.V3, null);
                TruckOnRoad();
                parkingSpace.LotCurrent.StreetParking.FreeParkingSpotForCar(this);
            }

            Matrix44 parkingSpotForCar = new Matrix44();
            mDestinationLot.StreetParking.GetParkingSpotForCar(this, ref parkingSpotForCar);
            Vector3 pos = Position;
            // Planned from the truck's present position to the destination lot's street parking
            // spot.
            Route route = CarRoutingComponent.CreateRoute();
            route.PlanToMatrixFromPoint(ref pos, ref parkingSpotForCar);

            // A failed route from a parking space puts the truck back into that space; a failed
            // route from the road counts as not arriving. A truck being sent away still fades out.
            if (!DoRoute(route))
            {
                if (parkingSpace != null)
                {
                    parkingSpace.ParkVehicle(this);
                    if (!bFailedToFindDestination)
                    {
                        TruckParked();
                        mDestinationLot.StreetParking.FreeParkingSpotForCar(this);
                        mDestinationLot = null;
                        mRouteToLot = null;
                        return;
                    }
                }
                else
                {
                    bFailedToFindDestination = true;
                }
            }
            else if (parkingSpace != null)
            {
                // After a successful drive the old space's reservation is dropped.
                parkingSpace.UnReserveSpot(this);
            }

            // The destination street spot served only as a route target, so it is released whether
            // the truck then parks or fades out.
            mDestinationLot.StreetParking.FreeParkingSpotForCar(this);

            if (!bFailedToFindDestination)
            {
                // On arrival the truck takes the nearest unreserved WideParkingSpace on the
                // destination lot; if none is free it fades out instead of waiting.
                WideParkingSpace[] spaces = mDestinationLot.GetObjects<WideParkingSpace>();
                ParkingSpace space = GetClosestUnreservedParkingSpace(spaces, this);
                if (space != null)
                {
                    space.ParkVehicle(this);
                    TruckParked();
                }
                else
                {
                    FadeOut(false, true);
                }
            }
            else
            {
                FadeOut(false, true);
            }

            // Clearing both fields ends the trip: IsRoutingToLot turns false and a later
            // EndService is treated as leaving.
            mDestinationLot = null;
            mRouteToLot = null;
        }

        private void RouteTruckToLot()
        {
            // Keeps at most one pending job: a queued one is destroyed before its replacement is
            // added, so the latest call's destination is the one used.
            if (mRouteToLot != null)
            {
                mRouteToLot.Destroy();
            }

            mRouteToLot = new OneShotFunction(OneShotRouteToLot);
            Simulator.AddObject(mRouteToLot);
        }

        /// <summary>
        /// The sim routes to a slot on the truck, picks and pays for a recipe, receives a single
        /// plate of Nice quality and is pushed to eat it.
        /// </summary>
        private sealed class OrderFood : Interaction<Sim, FoodTruckBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private VisualEffect mOrderEffect;
            private ISingleServingContainer mContainer;

            protected override bool Run()
            {
                bool ret = false;
                // Returns false, with no commodity updates started, if the sim cannot reach the
                // ordering slot.
                if (Actor.RouteToSlot(Target, (Slot)0x31229A4F))
                {
                    BeginCommodityUpdates();
                    EnterStateMachine("FoodTruckOrder", "Enter", "x");
                    // Event 201 in the ordering animation starts the order effect on the truck's
                    // FX slot; event 101 later moves the plate from the truck into the sim's right
                    // hand.
                    AddOneShotScriptEventHandler(201u, OrderFoodEventHandler);
                    AnimateSim("OrderFood");
                    Sims3.Gameplay.Objects.FoodObjects.Recipe recipe = ShowBuyFoodDialog();
                    if (recipe != null)
                    {
                        ret = true;
                        // ret becomes true as soon as a recipe is returned, before the plate is
                        // created or eating is pushed.
                        mContainer = recipe.CreateFinishedFood(Recipe.MealQuantity.Single, Quality.Nice) as ISingleServingContainer;
                        if (mContainer != null)
                        {
                            mContainer.ParentToSlot(Target, (Slot)0xA820F8A2);
                            SetActor("Plate", mContainer);
                            AddOneShotScriptEventHandler(101u, EventHandlerSwipe);
                            AnimateSim("Take Plate");
                            AnimateSim("Exit - Carry");
                            CarrySystem.EnterWhileHolding(Actor, mContainer as ICarryable);
                            if (mContainer.PushEatFromFoodTruck(Actor, GetPriority(), Autonomous, true) == false)
                            {
                                mContainer.Destroy();
                            }
                        }
                    }
                    EndCommodityUpdates(ret);
                }

                return ret;
            }

            public override void Cleanup()
            {
                if (mOrderEffect != null)
                {
                    mOrderEffect.Dispose();
                    mOrderEffect = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Returns null when nothing is chosen or payment fails, which makes Run end without
            /// food.
            /// </summary>
            private Sims3.Gameplay.Objects.FoodObjects.Recipe ShowBuyFoodDialog()
            {
                Sims3.Gameplay.Objects.FoodObjects.Recipe recipe = null;

                List<Sims3.Gameplay.Objects.FoodObjects.Recipe> recipes = Target.RecipesAvailable();

                // NPCs and autonomous sims choose without a dialog. The first recipe in list order
                // that is the sim's favorite, or BloodFruitChowder for a vampire, is returned
                // before later entries are filtered. Otherwise a random survivor of the filters is
                // used, or null if none remain.
                if (Actor.IsNPC || Autonomous)
                {
                    bool isVegetarian = Actor.HasTrait(TraitNames.Vegetarian);
                    bool isVampire = Actor.SimDescription.IsVampire;

                    // i advances only when nothing is removed, because RemoveAt shifts the next
                    // recipe into index i.
                    for (int i = 0; i < recipes.Count; )
                    {
                        // no filtering for favorite food

                        if (recipes[i].Favorite == Actor.SimDescription.FavoriteFood      // always buy favorite food
                            || (isVampire && recipes[i].Key == "BloodFruitChowder"))       // or blood food for vamps
                        {
                            return recipes[i];
                        }

                        // if vegetarian Sim, filter out non Vegetarian dishes
                        // and always filter out blood food for non vampires

                        if((isVegetarian && !recipes[i].IsVegetarian)
                            || (!isVampire && recipes[i].Key == "BloodFruitChowder"))
                        {
                            recipes.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    if (recipes.Count > 0)
                    {
                        recipe = RandomUtil.GetRandomObjectFromList(recipes);
                    }
                }
                else
                {
                    List<RowInfo> rows = new List<RowInfo>();

                    // Vegetarian sims see only vegetarian recipes, under their vegetarian names;
                    // each row carries the recipe as its item and its RegisterValue as the price.
                    foreach (Sims3.Gameplay.Objects.FoodObjects.Recipe recp in recipes)
                    {
                        bool isVegetarian = Actor.TraitManager.HasElement(TraitNames.Vegetarian);

                        if (isVegetarian == false || recp.IsVegetarian == true)
                        {
                            List<ColumnInfo> columns = new List<ColumnInfo>();
                            String name = isVegetarian ? recp.GenericVegetarianName : recp.GenericName;

                            columns.Add(new ThumbAndTextColumn(recp.GetThumbnailKey(ThumbnailSize.Medium), name));
                            columns.Add(new MoneyColumn(recp.RegisterValue));

                            RowInfo row = new RowInfo(recp, columns);

                            rows.Add(row);

                        }
                    }

                    List<HeaderInfo> header = new List<HeaderInfo>();
                    List<TabInfo> tabs;

                    header.Add(new HeaderInfo("Gameplay/Objects/Register/ShoppingRegister:BuyFoodColumnName", "Gameplay/Objects/Register/ShoppingRegister:BuyFoodColumnTooltip", 200));
                    header.Add(new HeaderInfo("Ui/Caption/Shopping/Cart:Price", "Ui/Tooltip/Shopping/Cart:Price"));

                    tabs = new List<TabInfo>();
                    tabs.Add(new TabInfo("coupon", Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:AvailableFoods"), rows));

                    List<RowInfo> rowss = SimplePurchaseDialog.Show(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:BuyFoodTitle"), Actor.FamilyFunds, tabs, header, true);

                    // A null result or any count other than one leaves recipe null.
                    if (rowss != null && rowss.Count == 1)
                    {
                        recipe = rowss[0].Item as Sims3.Gameplay.Objects.FoodObjects.Recipe;
                    }
                }

                // Only selectable sims pay, with any celebrity discount applied; other sims get
                // the recipe without a charge in this method.
                if (recipe != null && Actor.IsSelectable && CelebrityManager.TryModifyFundsWithCelebrityDiscount(Actor, Target, recipe.RegisterValue, true) == false)
                {
                    // transaction failed or was cancelled, abort the whole shopping process...
                    return null;
                }

                return recipe;
            }

            private void EventHandlerSwipe(StateMachineClient sender, IEvent evt)
            {
                if (mContainer != null)
                {
                    mContainer.UnParent();
                    Actor.ParentToRightHand(mContainer);
                }
            }

            private void OrderFoodEventHandler(StateMachineClient sender, IEvent evt)
            {
                // Created at most once per interaction and disposed in Cleanup.
                if (mOrderEffect == null)
                {
                    mOrderEffect = VisualEffect.Create("zzz");
                    mOrderEffect.ParentTo(Target, Sims3.Gameplay.Objects.Vehicles.FoodTruckBase.kFXSlot2);
                    mOrderEffect.Start();
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, FoodTruckBase, FoodTruckBase.OrderFood>
            {
                /// <summary>
                /// Ordering is offered only while the truck has a routing component that is not
                /// routing, so a moving truck cannot serve.
                /// </summary>
                protected override bool Test(Sim a, FoodTruckBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    RoutingComponent routingcomponent = target.RoutingComponent;
                    return ((routingcomponent != null) && !routingcomponent.IsRouting);
                }
            }
        }


    }
}
