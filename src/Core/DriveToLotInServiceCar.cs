/*
 * Moves a Sim, and optionally a group of worker Sims, to a target lot in a CarService vehicle
 * supplied through the nested Definition, whose fields Run copies out at the start. Run first
 * decides whether the driver boards the car, either by finding a car segment in a planned route or
 * by starting offscreen. It then loads the other workers as passengers, hands the car to
 * CarNpcManager for a timed drive, and unloads everyone on arrival. When nobody ends up in the
 * car, the group walks instead: followers get GoToLot continuations and the driver routes to the
 * front door or mailbox.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    public class DriveToLotInServiceCar : Interaction<Sim, Lot>
    {
        /// <summary>
        /// Stores the number of seconds that the CarService should take to drive the Sim to
        /// the destination.  DriveToLotInServiceCar.Definition.DriveTime can be used to override
        /// this value.
        /// </summary>
        public const float kDefaultDriveTime = 30;

        /// <summary>
        /// Returns true after a successful timed drive, or in the walking fallback when the driver
        /// reaches the door or at least one follower was queued; a failed drive returns false.
        /// </summary>
        protected override bool Run()
        {
            DriveToLotInServiceCar.Definition def = base.InteractionDefinition as DriveToLotInServiceCar.Definition;
            CarService car = def.Car;
            bool bStartOffscreen = def.StartOffscreen;
            bool bRouteToFrontDoor = def.RouteToFrontDoor;
            bool bGetOutOfCar = def.GetOutOfCar;
            List<Sim> workers = def.Workers;
            float driveTime = def.DriveTime;
            bool forceCar = def.ForceCar;
            List<Sim> simsDroppedOffAtLot = new List<Sim>();
            bool allRouteToFrontDoor = true;

            // A null or empty worker list becomes one holding the actor, so later steps can count
            // on the actor being in workers.
            if (workers == null)
            {
                workers = new List<Sim>();
            }
            if (workers.Count == 0)
            {
                workers.Add(Actor);
            }

            //have the driver start out the car and get in
            if (Actor.HasBeenDestroyed == false)
            {
                // Offscreen starts plan no route: the actor is counted as dropped off directly and
                // allRouteToFrontDoor stays true, so the other workers are loaded too.
                if (bStartOffscreen == false)
                {
                    Route r = Actor.CreateRoute();
                    r.SetOption(Route.RouteOption.UseRoutePeek, true);
                    if (forceCar)
                    {
                        // special case for lots near the edge of world, where it sometimes won't drive there
                        Route.SetMinimumDistanceForCarTravel(10f);
                        // The minimum distance is lowered only around this PlanToLot call and
                        // restored on the next line, so routes planned later use the world's
                        // normal car-travel threshold.
                        Target.PlanToLot(r);
                        Route.SetMinimumDistanceForCarTravel(Car.GetWorldDrivingMinimumDistance());
                    }
                    else
                    {
                        Target.PlanToLot(r);
                    }
                    
                    
                    // From here the flag records whether the planned route has a car segment; with
                    // zero paths it stays false and the actor is not faded in.
                    allRouteToFrontDoor = false;

                    // Owner drives route to front door...
                    uint numPaths = r.GetNumPaths();
                    if (numPaths > 0)
                    {
                        // Declared outside the loop so that after the break it still holds the
                        // first car path's index; e.g. paths [walk, car, walk] leave it at 1, and
                        // the car is placed at the start of path 1.
                        uint numPathsIndex = 0;
                        // first, check if car route fails
                        for (numPathsIndex = 0; numPathsIndex < numPaths; numPathsIndex++)
                        {
                            // Can the driver pick up on the starting path?
                            if (r.GetPathData(numPathsIndex).PathType == PathType.PathType_Car)
                            {
                                allRouteToFrontDoor = true;
                                break;
                            }
                        }

                        if (allRouteToFrontDoor)
                        {
                            //place and route car
                            Vector3 v = Vector3.Zero;
                            r.GetPathStartPoint(numPathsIndex, ref v);
                            Vector3 dir = Vector3.Zero;
                            r.GetPathStartDirection(numPathsIndex, ref dir);
                            car.PlaceAt(v, dir, Actor);
                            Actor.FadeIn(true);
                            car.RouteToAndGetIn(Actor, true);

                            simsDroppedOffAtLot.Add(Actor);
                        }
                        else
                        {
                            // No car segment: the actor is only made visible and not counted as
                            // dropped off, which sends the group into the walking branch.
                            Actor.FadeIn(true);
                        }
                    }
                }
                else
                {
                    //ignore car route if starting offscreen
                    simsDroppedOffAtLot.Add(Actor);
                }
            }
            
            // Iterating a copy means the enumerator does not depend on workers staying unchanged
            // while Simulator.Sleep yields inside the loop.
            List<Sim> simsToProcess = new List<Sim>(workers);
            //have other workers meet the driver by getting in
            foreach (Sim s in simsToProcess)
            {
                if (s.HasBeenDestroyed) continue;
                if (s == this.Actor) continue;

                // Workers already on the target lot, and every worker when the car is not used,
                // are not loaded but are still faded in below.
                if (s.LotCurrent != this.Target)
                {
                    if (allRouteToFrontDoor)
                    {
                        // Offscreen starts skip routing to the car; otherwise a failed
                        // route-and-board falls back to placing the worker straight into a
                        // passenger seat, followed by a sleep of 30.
                        if (bStartOffscreen || !car.RouteToAndGetIn(s, false))
                        {
                            car.PutInPassenger(s);
                            Simulator.Sleep(30);
                        }
                        simsDroppedOffAtLot.Add(s);
                    }
                }
                s.FadeIn(false);
            }

            Lot.ValidateFollowers(workers);
            
            if (simsDroppedOffAtLot.Count > 0)
            {
                // A failed drive skips all unloading and falls through to return false.
                if (CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(car,
                    (allRouteToFrontDoor)? this.Actor : null, this.Target, driveTime, bStartOffscreen))
                {
                    Lot.ValidateFollowers(workers);
                    if (bGetOutOfCar)
                    {
                        // Only the Sims counted as dropped off are unloaded, so workers that were
                        // already on the lot are not asked to get out.
                        car.GetOut(simsDroppedOffAtLot.ToArray());

                        if (Target.IsCommunityLot == false)
                        {
                            if (bRouteToFrontDoor)
                            {
                                // On a residential lot, a group gets one GoToLot continuation per
                                // Sim, limited by the service car route distance, while a lone Sim
                                // routes to the front door or mailbox directly.
                                if (simsDroppedOffAtLot.Count > 1)
                                {
                                    foreach (Sim s in simsDroppedOffAtLot)
                                    {
                                        GoToLot gotolotHostHistory = GoToLot.Singleton.CreateInstance(Target, s, s.InheritedPriority(), false, false) as GoToLot;
                                        gotolotHostHistory.MaxDistanceToRoute = Service.kMaxDistanceToRouteFromServiceCarToLotWithoutTeleporting;
                                        s.InteractionQueue.PushAsContinuation(gotolotHostHistory, true);
                                    }
                                }
                                else if (simsDroppedOffAtLot.Count == 1)
                                {
                                    Door door = null;
                                    (Target as Lot).RouteToFrontDoorOrMailbox(simsDroppedOffAtLot[0], Sim.MinDistanceFromDoorWhenVisiting,
                                        Sim.MaxDistanceFromDoorWhenVisiting, ref door, true, true, null,
                                        Service.kMaxDistanceToRouteFromServiceCarToLotWithoutTeleporting);
                                }
                            }
                        }
                    }
                    // Reports success after unloading whether or not the follow-up routing
                    // succeeds.
                    return true;
                }
            }
            else
            {
                // Walking fallback, reached when nobody boarded, e.g. no car segment or a
                // destroyed actor; success only records that a follower was queued.
                bool success = false;
                //tell others to follow us after entering the lot if we route to front door
                if (workers.Count > 1)
                {
                    foreach (Sim s in workers)
                    {
                        if (s == this.Actor) continue;
                        GoToLot gotolotHostHistory = GoToLot.Singleton.CreateInstance(Target, s, s.InheritedPriority(), false, false) as GoToLot;
                        s.InteractionQueue.PushAsContinuation(gotolotHostHistory, true);
                        success = true;
                    }
                }
                
                Door routeDoor = null;
                if (!(Target as Lot).RouteToFrontDoorOrMailbox(Actor as Sim, Sim.MinDistanceFromDoorWhenVisiting,
                        Sim.MaxDistanceFromDoorWhenVisiting, ref routeDoor, true, true))
                {
                    // If the actor's own route fails, the run still succeeds when at least one
                    // follower was sent ahead.
                    return success;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the settings for one run; every public constructor chains to the seven-argument
        /// one, and an omitted setting defaults to true for StartOffscreen, RouteToFrontDoor and
        /// GetOutOfCar, kDefaultDriveTime for DriveTime and false for ForceCar.
        /// </summary>
        public class Definition : InteractionDefinition<Sim, Lot, DriveToLotInServiceCar>, IUsableDuringFire
        {
            public CarService Car;
            public bool StartOffscreen;
            public bool RouteToFrontDoor;
            public bool GetOutOfCar;
            /// <summary>
            /// May be null or empty; when an empty list is passed, Run adds the actor to that same
            /// list object.
            /// </summary>
            public List<Sim> Workers;
            public float DriveTime;
            public bool ForceCar;

            private Definition()
            {}

            public Definition(CarService carService)
                : this(carService, true, true, true, null, kDefaultDriveTime) { }

            public Definition(CarService carService, List<Sim> workers)
                : this(carService, true, true, true, workers, kDefaultDriveTime) { }

            public Definition(CarService carService, bool bStartOffscreen, bool bRouteToFrontDoor)
                : this(carService, bStartOffscreen, bRouteToFrontDoor, true, null, kDefaultDriveTime) { }

            public Definition(CarService carService, bool bStartOffscreen, bool bRouteToFrontDoor, List<Sim> workers, float driveTime)
                : this(carService, bStartOffscreen, bRouteToFrontDoor, true, workers, driveTime) { }

            public Definition(CarService carService, bool bStartOffscreen, bool bRouteToFrontDoor, bool bGetOutOfCar, List<Sim> workers, float driveTime)
                : this(carService, bStartOffscreen, bRouteToFrontDoor, bGetOutOfCar, workers, driveTime, false) { }

            public Definition(CarService carService, bool bStartOffscreen, bool bRouteToFrontDoor, bool bGetOutOfCar, List<Sim> workers, float driveTime, bool forceCar)
            {
                Car = carService;
                StartOffscreen = bStartOffscreen;
                RouteToFrontDoor = bRouteToFrontDoor;
                GetOutOfCar = bGetOutOfCar;
                Workers = workers;
                DriveTime = driveTime;
                ForceCar = forceCar;
            }

            /// <summary>
            /// No conditions are checked; the interaction is always available.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
