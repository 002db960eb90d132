/*
 * Puts a sim into a vehicle as one step of a route. The vehicle the sim returns for the route's
 * starting lot is placed at the route's first segment, and the sim is seated as driver or
 * passenger. A vehicle follow-path action is then queued right after this one, so the rest of the
 * trip happens in the car. Being pushed is blocked for the duration of PerformAction, and OnLoad
 * replans the stored route from where the sim stands.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    internal class GetInVehicleRouteAction : RouteAction
    {
        // Fields
        private Sim mRoutingSim;
		/// <summary>
		/// Route this action serves: it supplies the interrupt exit reasons, the start point and
		/// first segment, and is passed on to the follow-path action.
		/// </summary>
		Route mOriginalRoute;

        // Properties
        public override GameObject RoutingObject
        {
            get
            {
                return this.mRoutingSim;
            }
        }


        // Constructors
        private GetInVehicleRouteAction()
        {
        }

        public GetInVehicleRouteAction(Sim routingSim, Route r)
        {
            this.mRoutingSim = routingSim;
            this.mOriginalRoute = r;
        }

        // Methods
        public override RouteAction.ActionResult PerformAction()
        {
            Vehicle vehicle = null;           
            try
            {
                this.mRoutingSim.PopHoverboardPostureIfNecessary();
                this.mRoutingSim.SimRoutingComponent.DisallowBeingPushed = true;
                this.mRoutingSim.SimRoutingComponent.TriggerOnCarSequenceStartedEvent();

                // Stops before the vehicle is fetched or moved if the sim already has one of the
                // route's interrupt exit reasons.
                if (this.mRoutingSim.HasExitReason((ExitReason)this.mOriginalRoute.ExitReasonsInterrupt))
                {
                    base.AddFailureExplanation(RouteAction.FailureExplanation.CancelledByScript);

                    return RouteAction.ActionResult.Terminate;
                }

                Lot lotAtPoint;

                // The lot is taken from the route's original start point, so the vehicle is looked
                // up for where the route began rather than where the sim is now; the sim's current
                // lot is the fallback.
                if (mOriginalRoute != null)
                {
                    lotAtPoint = LotManager.GetLotAtPoint(mOriginalRoute.GetOriginalStartPoint());
                }
                else
                {
                    lotAtPoint = mRoutingSim.LotCurrent;
                }

                vehicle = this.mRoutingSim.GetVehicle(lotAtPoint, false);
                if ((vehicle != null) && !vehicle.HasBeenDestroyed)
                {
                    CarNpcWithNpcDriver carNpcWithNpcDriver = vehicle as CarNpcWithNpcDriver;
                    // A selectable sim entering a driverless NPC car gets a generated driver
                    // first, so the check on the vehicle's driver further down seats the sim as a
                    // passenger.
                    if (((carNpcWithNpcDriver != null) && this.mRoutingSim.IsSelectable) && (vehicle.Driver == null))
                    {
                        Sim item = carNpcWithNpcDriver.CreateDriver();
                        if (item != null)
                        {
                            carNpcWithNpcDriver.PutInDriver(item);
                        }
                    }
                    Vector3 pos;
                    Vector3 forward;
                    // Segment 0's start point and direction place the vehicle where the route
                    // begins, facing along it.
                    this.mOriginalRoute.GetSegmentStartPoint(0, out pos);
                    this.mOriginalRoute.GetSegmentStartDirection(0, out forward);

                    ItemComponent itemComp = vehicle.ItemComp;
                    // A vehicle still held in an inventory is forcibly removed from it before
                    // being placed in the world.
                    if ((itemComp != null) && (itemComp.InventoryParent != null))
                    {
                        itemComp.InventoryParent.RemoveByForce(vehicle);
                    }
                    vehicle.PlaceAt(pos, forward, mRoutingSim);
                }
                else
                {
                    base.AddFailureExplanation(RouteAction.FailureExplanation.VehicleSequenceFailure);

                    return RouteAction.ActionResult.Terminate;
                }
                // A sim carrying something runs its standing transition before mounting a bicycle.
                if ((vehicle is Bicycle) && this.mRoutingSim.Posture.Satisfies(CommodityKind.CarryingObject, null))
                {
                    InteractionInstance standingTransition = this.mRoutingSim.Posture.GetStandingTransition();
                    if (standingTransition != null)
                    {
                        standingTransition.RunInteraction();                        
                    }                 
                }

                // Backpack posture and plant-sim routing effects are handled only when that
                // expansion is installed.
                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    mRoutingSim.PopBackpackPostureIfNecessary();
                    if (mRoutingSim.SimDescription.IsPlantSim)
                    {
                        SimRoutingComponent sRC = mRoutingSim.RoutingComponent as SimRoutingComponent;
                        sRC.StopPlantSimRoutingVFX();
                    }
                }

                mRoutingSim.PopJetpackPostureIfNecessary();
                float fadeRate = 0.5f;
                // The sim fades out and back in at the same rate around the seating call, hiding
                // the switch into the seat.
                this.mRoutingSim.FadeOut(true, fadeRate, null);

                // The first sim to board becomes the driver; once a driver is set, later sims go
                // in as passengers.
                if (vehicle.Driver == null)
                {
                    vehicle.PutInDriver(mRoutingSim);
                }
                else
                {
                    vehicle.PutInPassenger(this.mRoutingSim);
                }

                this.mRoutingSim.FadeIn(true, fadeRate);

                // A held object's model is hidden while riding, but a carried sim is left visible.
                GameObject heldObject = mRoutingSim.GetObjectInRightHand();
                if ((heldObject != null) && (heldObject is Sim == false)) {
                    heldObject.SetHiddenFlags(HiddenFlags.Model);
                }

                this.mRoutingSim.SimRoutingComponent.ClearPush();

                // Inserting the follow-path action directly after this one makes it the next step
                // of the route, driving the same route with this vehicle.
                FollowSubPathRouteAction nextAction =
                        new VehicleFollowSubPathRouteAction(vehicle, mOriginalRoute);
                nextAction.AssociatedSim = this.mRoutingSim;
                this.mRoutingSim.RoutingComponent.InsertRouteActionAfter(this, nextAction);

                return RouteAction.ActionResult.Continue;
            }
            catch
            {
                // On any exception, a vehicle marked to be destroyed on release is destroyed
                // before the exception is rethrown.
                if ((vehicle != null) && vehicle.DestroyOnRelease)
                {
                    vehicle.Destroy();
                }
                throw;
            }
            finally
            {
                // Runs on every exit, including both early Terminate returns, so the sim can be
                // pushed again.
                this.mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
            }
        }

        public override void OnLoad()
        {
            // The destination-is-car option is forced on only for the replan from the sim's
            // position, then restored to its earlier value.
            bool wasDestinationCar = this.mOriginalRoute.GetOption(Route.RouteOption.DestinationIsCar);
            this.mOriginalRoute.SetOption(Route.RouteOption.DestinationIsCar, true);
            this.mOriginalRoute.ReplanFromPoint(this.mRoutingSim.Position);
            this.mOriginalRoute.SetOption(Route.RouteOption.DestinationIsCar, wasDestinationCar);
        }
    }
}
