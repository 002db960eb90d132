/*
 * Schedules recurring and one-off carpools that collect riders from a start lot and carry them to
 * a destination lot in a car with an NPC driver. CarpoolManager keeps a static list of scheduled
 * CarpoolData entries and builds cars and drivers on request. Callers with identical schedules
 * share one entry through reference counting. Each scheduled entry sets a daily alarm for its
 * departure. When the alarm fires, PickupSims queues DoPickup on the simulator; DoPickup asks the
 * rider delegate for sims, builds a car and driver, and pushes DoCarpoolPickupAndDropoff onto the
 * driver, which offers GetInCarpool to the riders and then drives the passengers away. Startup
 * must run first, because CreateCarAndDriver builds nothing while Singleton is null.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// Holds carpool scheduling for the whole game. The instance has no fields of its own; the
    /// schedule list and the tunables are static, and the instance only supplies the car-building
    /// methods.
    /// </summary>
    [Persistable]
    public class CarpoolManager
    {
        /// <summary>
        /// Assigned by Startup and cleared by Shutdown. CarpoolData.CreateCarAndDriver checks it,
        /// so no car or driver is built while it is null.
        /// </summary>
        public static CarpoolManager Singleton = null;

        /// <summary>
        /// Private, so Startup is the only place an instance is made.
        /// </summary>
        private CarpoolManager()
        {
        }

        public static void Startup()
        {
            // Replaces any earlier instance and leaves sScheduledCarpools untouched, so entries
            // scheduled or loaded before this call stay registered.
            CarpoolManager.Singleton = new CarpoolManager();
        }

        public static void Shutdown()
        {
            // If Startup never ran, nothing is disposed and the static list keeps its entries.
            if (CarpoolManager.Singleton != null)
            {
                // Dispose does not change the list, so iterating it here is fine. Dispose removes
                // each entry's alarm and destroys its car, driver and pending pickup function
                // before the list is emptied.
                foreach (CarpoolManager.CarpoolData carpoolData in CarpoolManager.sScheduledCarpools)
                {
                    carpoolData.Dispose();
                }
                CarpoolManager.sScheduledCarpools.Clear();
                CarpoolManager.Singleton = null;
            }
        }

        /// <summary>
        /// Runs over the active household after a world load and repairs carpool delegates that
        /// still point at an occupation which no longer owns a pickup carpool.
        /// </summary>
        public static void PostWorldFixup()
        {
            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold != null)
            {
                foreach (Sim sim in activeHousehold.Sims)
                {
                    Occupation occupation = sim.Occupation;
                    // Only occupations whose pickup carpool has a rider delegate are examined.
                    // Sims with no occupation, or whose pickup carpool has no delegate, are
                    // skipped entirely, including their game-day carpools.
                    if (occupation != null && occupation.PickUpCarpool != null && occupation.PickUpCarpool.RiderDelegate != null)
                    {
                        // When a carpool is shared, its rider delegate can belong to another sim's
                        // occupation. If that owner has since lost its pickup carpool, this
                        // occupation takes over both the pickup and take-home delegates.
                        Occupation delegateOwner = occupation.PickUpCarpool.RiderDelegate.Target as Occupation;
                        if (delegateOwner != null && delegateOwner.PickUpCarpool == null)
                        {
                            occupation.FixupCarpoolDelegates(occupation.PickUpCarpool, true);
                            occupation.FixupCarpoolDelegates(occupation.TakeHomeCarpool, false);
                        }
                        // The ProSports game-day carpools are re-pointed for each qualifying
                        // ProSports occupation. This happens whether or not the regular carpools
                        // needed repair.
                        ProSports proSports = occupation as ProSports;
                        if (proSports != null)
                        {
                            proSports.FixupGameDayCarpools(proSports.GameDayPickupCarpool, true);
                            proSports.FixupGameDayCarpools(proSports.GameDayTakeHomeCarpool, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the caller while the actor rides in a car built by this manager. It then takes
        /// the actor out and returns true only if the ride ended with no exit reason left. An actor
        /// not in such a car returns true at once.
        /// </summary>
        public static bool WaitForCarpool(IActor actor)
        {
            // The actor is cast to IGameObject without a check, so callers must pass an actor that
            // has a routing component.
            CarpoolWithDriver parent = (actor as IGameObject).RoutingComponent.RoutingParent as CarpoolWithDriver;
            if (parent == null || !parent.CreatedFromCarpoolManager)
            {
                return true;
            }

            DateAndTime currentTime = SimClock.CurrentTime();

            // Loops until the actor leaves its routing parent or HasExitReason(ExitReason.Default)
            // reports true. Once more than kMaxCarpoolRouteWaitInMinutes have passed since the
            // start (360 by default), CanceledByScript is added so the next check ends the loop.
            while (!actor.HasExitReason(ExitReason.Default) && (actor as IGameObject).RoutingComponent.RoutingParent != null)
            {
                // Sleep(0) yields to other simulator tasks on each pass, so the car can move while
                // this thread waits.
                Simulator.Sleep(0u);
                if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) > CarpoolManager.kMaxCarpoolRouteWaitInMinutes)
                {
                    actor.AddExitReason(ExitReason.CanceledByScript);
                }
            }

            // Finished is removed before the result is judged. The pickup interaction adds
            // Finished to passengers with queued work on arrival, so a normal arrival does not
            // count as failure.
            actor.RemoveExitReason(ExitReason.Finished);

            // A sim still seated in the vehicle is taken out before returning. This applies to a
            // timed-out ride as well as a completed one.
            SittingInVehicle sittingInVehicle = actor.Posture as SittingInVehicle;
            if (sittingInVehicle != null)
            {
                Vehicle vehicle = sittingInVehicle.Container as Vehicle;
                vehicle.GetOut(actor as Sim);
            }

            // Any remaining reason, such as the timeout's CanceledByScript, makes the result
            // false. All reasons are then cleared so they do not carry over to the next
            // interaction.
            bool failure = actor.HasExitReason();

            actor.ClearExitReasons();

            return !failure;
        }

        /// <summary>
        /// Gets a sim out of its current posture. If the posture has a standing transition, it is
        /// queued next as hidden and must-run. If there is none, the sim is reset.
        /// </summary>
        public static void PushGetOut(Sim sim)
        {
            InteractionInstance standingTransition = sim.Posture.GetStandingTransition();
            if (standingTransition != null)
            {
                standingTransition.Hidden = true;
                standingTransition.MustRun = true;
                sim.InteractionQueue.AddNext(standingTransition);
                return;
            }
            sim.SetObjectToReset();
        }

        /// <summary>
        /// Returns a GetInCarpool instance only for a selectable sim on the carpool's start lot,
        /// using the first GetInCarpool definition the car offers that sim. Returns null when any
        /// check fails or the car offers no such definition.
        /// </summary>
        public static InteractionInstance TryCreateGetInCarpool(Sim sim, CarpoolManager.CarpoolData data, InteractionPriority priority)
        {
            if (sim != null && sim.IsSelectable && data != null && data.Car != null)
            {
                // The start lot is looked up by id and compared by reference with the sim's
                // current lot.
                Lot startLot = LotManager.GetLot(data.StartLotId);
                if (startLot == sim.LotCurrent)
                {
                    List<InteractionObjectPair> interactions = data.Car.GetAllInteractionsForActor(sim);
                    foreach (InteractionObjectPair pair in interactions)
                    {
                        if (pair.InteractionDefinition is CarpoolManager.GetInCarpool.Definition)
                        {
                            InteractionInstanceParameters parameters = new InteractionInstanceParameters(pair, sim, priority, false, true, default(GameObjectHit), null);
                            return pair.InteractionDefinition.CreateInstanceFromParameters(ref parameters);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an entry and merges it into the schedule. The returned object may be an existing
        /// shared entry rather than the new one, so callers must keep and later release exactly
        /// what is returned.
        /// </summary>
        public CarpoolManager.CarpoolData ScheduleCarpool(CarNpcManager.NpcCars carType, DaysOfTheWeek daysOfWeek, RiderListDelegate riderDelegate, CarpoolTuning tuning, Lot startLot, Lot destLot, OnArrivedDelegate arrivedDelegate, string interactionNameKey)
        {
            CarpoolManager.CarpoolData info = CarpoolManager.CarpoolData.CreateScheduledCarpool(carType, daysOfWeek, riderDelegate, tuning, startLot, destLot, arrivedDelegate, interactionNameKey);
            return AddScheduledCarpool(info);
        }

        /// <summary>
        /// When an equal entry exists, the new one is disposed (which also removes its alarm) and
        /// the existing entry gains a reference. For example, two occupations scheduling the same
        /// car, hours, lots and days end up sharing one entry with a count of 2.
        /// </summary>
        private CarpoolManager.CarpoolData AddScheduledCarpool(CarpoolManager.CarpoolData info)
        {
            foreach (CarpoolManager.CarpoolData existingData in CarpoolManager.sScheduledCarpools)
            {
                if (existingData.IsEqualTo(info))
                {
                    // Dispose comes before AddRef so the duplicate's alarm never fires. The
                    // duplicate's delegates are dropped, and the existing entry keeps its own
                    // delegates.
                    info.Dispose();
                    existingData.AddRef();
                    return existingData;
                }
            }
            CarpoolManager.sScheduledCarpools.Add(info);
            return info;
        }

        /// <summary>
        /// Releases one reference held by the given occupation. Returns false only when the data is
        /// null, so true does not mean the carpool was removed.
        /// </summary>
        public bool RemoveCarpool(CarpoolManager.CarpoolData info, Occupation occupation)
        {
            if (info != null)
            {
                info.RemoveRef(occupation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a car and seats a driver in it, or returns null if no driver can be made.
        /// </summary>
        private CarpoolWithDriver CreateCarpoolCarWithDriver(CarNpcManager.NpcCars car)
        {
            CarpoolWithDriver carpoolCarWithDriver = this.CreateCarpoolCar(car);
            Sim sim = carpoolCarWithDriver.CreateDriver();
            // The car created above is destroyed when the driver cannot be made.
            if (sim == null)
            {
                carpoolCarWithDriver.Destroy();
                return null;
            }
            // The driver's motives stop decaying (the exception list is empty) and its autonomy is
            // disabled, so it acts only on what the carpool queues for it.
            sim.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
            sim.Autonomy.IncrementAutonomyDisabled();
            carpoolCarWithDriver.PutInDriver(sim);
            return carpoolCarWithDriver;
        }

        /// <summary>
        /// Uses hover models in the future world and regular carpool models everywhere else.
        /// </summary>
        private CarpoolWithDriver CreateCarpoolCar(CarNpcManager.NpcCars car)
        {
            if (!GameUtils.IsFutureWorld())
            {
                return this.CreateCarpoolCarInternal(car);
            }
            return this.CreateHoverCarpoolCarInternal(car);
        }

        /// <summary>
        /// Maps the car type to a carpool class name and builds the car off-world, with a product
        /// key made from the enum's numeric value.
        /// </summary>
        private CarpoolWithDriver CreateCarpoolCarInternal(CarNpcManager.NpcCars car)
        {
            string text = null;
            // Car types with no case in this switch pass a null class name to
            // CreateObjectOutOfWorld.
            switch (car)
            {
                case CarNpcManager.NpcCars.CarNormal1:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolNormal1";
                    break;
                case CarNpcManager.NpcCars.CarExpensive1:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolExpensive1";
                    break;
                case CarNpcManager.NpcCars.CarExpensive2:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolExpensive2";
                    break;
                case CarNpcManager.NpcCars.CarSports:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolSports";
                    break;
                case CarNpcManager.NpcCars.CarUsed1:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolUsed1";
                    break;
                case CarNpcManager.NpcCars.CarUsed2:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolUsed2";
                    break;
                case CarNpcManager.NpcCars.CarPickup2door:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolPickup2door";
                    break;
                case CarNpcManager.NpcCars.CarServiceFiretruck:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolFirefighterPickUp";
                    break;
                // The sedan and police types use the same sedan carpool class.
                case CarNpcManager.NpcCars.CarSedan:
                case CarNpcManager.NpcCars.CarPolice:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolSedan";
                    break;
                case CarNpcManager.NpcCars.CarVan4door:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolVan4door";
                    break;
                case CarNpcManager.NpcCars.CarHatchback:
                    text = "Sims3.Gameplay.Objects.Vehicles.CarpoolHatchback";
                    break;
            }
            // The enum value itself is cast to the key's instance number, so each car type's
            // numeric value is what selects the object resource.
            ResourceKey key = GlobalFunctions.CreateProductKey((ulong)car);
            return GlobalFunctions.CreateObjectOutOfWorld(key, text, new CarpoolCarInitParams()) as CarpoolWithDriver;
        }

        /// <summary>
        /// Maps the car type to a hover model name and a class. Some model names are shared, such
        /// as one used model for both used-car types. The school bus has a case only in this hover
        /// mapping.
        /// </summary>
        private CarpoolWithDriver CreateHoverCarpoolCarInternal(CarNpcManager.NpcCars car)
        {
            string text = null;
            string family = null;
            switch (car)
            {
                case CarNpcManager.NpcCars.CarNormal1:
                    text = "HoverCarNormal";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolNormal1";
                    break;
                case CarNpcManager.NpcCars.CarExpensive1:
                    text = "HoverCarExpensive";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolExpensive1";
                    break;
                case CarNpcManager.NpcCars.CarExpensive2:
                    text = "HoverCarExpensive";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolExpensive2";
                    break;
                case CarNpcManager.NpcCars.CarSports:
                    text = "HoverCarSports";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolSports";
                    break;
                case CarNpcManager.NpcCars.CarPickup2door:
                    text = "HoverCarPickup2door";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolPickup2door";
                    break;
                case CarNpcManager.NpcCars.CarServiceFiretruck:
                    text = "HoverCarPickup2door";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolFirefighterPickUp";
                    break;
                case CarNpcManager.NpcCars.CarSedan:
                case CarNpcManager.NpcCars.CarPolice:
                    text = "HoverCarSedan";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolSedan";
                    break;
                case CarNpcManager.NpcCars.CarVan4door:
                    text = "HoverCarVan4door";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolVan4door";
                    break;
                case CarNpcManager.NpcCars.CarHatchback:
                    text = "HoverCarHatchback";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolHatchback";
                    break;
                case CarNpcManager.NpcCars.CarUsed1:
                    text = "HoverCarUsed";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolUsed1";
                    break;
                case CarNpcManager.NpcCars.CarUsed2:
                    text = "HoverCarUsed";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarpoolUsed2";
                    break;
                case CarNpcManager.NpcCars.CarBusSchool:
                    text = "HoverCarTaxi";
                    family = "Sims3.Gameplay.Objects.Vehicles.HoverCarBusSchool";
                    break;
            }
            // Unlike the regular path, the key here is built from the model name and the expansion
            // version rather than from the enum value.
            ResourceKey key = GlobalFunctions.CreateProductKey(text, ProductVersion.EP11);
            return GlobalFunctions.CreateObjectOutOfWorld(key, family, new CarpoolCarInitParams()) as CarpoolWithDriver;
        }

        /// <summary>
        /// Used in DoCarpoolPickupAndDropoff.Run as the limit for two waits: one for riders still
        /// running GetInCarpool, and one for extra references to let go of the car.
        /// </summary>
        [Tunable]
        [TunableComment("Amount of extra time in sim minutes to wait before leaving to give sims extra time to get in the car.")]
        public static float kExtraMinutesToWait = 15f;

        /// <summary>
        /// WaitForCarpool checks this on every pass. The default of 360 minutes equals six sim
        /// hours.
        /// </summary>
        [TunableComment("A failsafe max time in minutes that a sim will wait in a routing carpool. Should be long, as this is an emergency measure.")]
        [Tunable]
        public static float kMaxCarpoolRouteWaitInMinutes = 360f;

        /// <summary>
        /// Static, so it outlives any single CarpoolManager instance. PickupSims disposes a
        /// scheduled entry that is no longer in this list, and PersistPostLoad re-adds loaded
        /// entries to it.
        /// </summary>
        public static List<CarpoolManager.CarpoolData> sScheduledCarpools = new List<CarpoolManager.CarpoolData>();

        /// <summary>
        /// Carpool timing inputs. CarpoolData copies the values when it is created and does not
        /// keep a reference to this object.
        /// </summary>
        public class CarpoolTuning
        {
            /// <summary>
            /// Read as an hour of the day. The constructor subtracts the travel time, converted to
            /// hours, from this value to get the departure time.
            /// </summary>
            [TunableComment("Hour of day this carpool should pick up.")]
            public float TimeOfPickUp = 8f;

            [TunableComment("Hour of day this carpool should drop off.")]
            public float TimeOfDropOff = 9f;

            /// <summary>
            /// Passed to CarNpcManager as the time limit for reaching the start lot.
            /// </summary>
            [TunableComment("The travel time in minutes for this carpool. The car will teleport to ensure the travel time is no longer than this value.")]
            public float TravelTimeInMinutes = 15f;
        }

        /// <summary>
        /// One carpool, either a recurring schedule with its own daily alarm or a single trip. It
        /// has a share count and at most one car and driver at a time.
        /// </summary>
        [Persistable]
        public class CarpoolData : IPersistPostLoad
        {
            public bool IsOneShot
            {
                get
                {
                    return this.mbIsOneShot;
                }
            }

            public CarNpcManager.NpcCars CarType
            {
                get
                {
                    return this.mCarType;
                }
            }

            public float PickupTime
            {
                get
                {
                    return this.mPickupTime;
                }
            }

            public float DropoffTime
            {
                get
                {
                    return this.mDropoffTime;
                }
            }

            public float TravelTimeInMinutes
            {
                get
                {
                    return this.mTravelTimeInMinutes;
                }
            }

            public ulong StartLotId
            {
                get
                {
                    return this.mStartLotId;
                }
            }

            public ulong DestLotId
            {
                get
                {
                    return this.mDestLotId;
                }
            }

            public DaysOfTheWeek GoToLotDays
            {
                get
                {
                    return this.mGoToLotDays;
                }
            }

            /// <summary>
            /// Replaces the rider and arrival callbacks. The alarm, the count and the car are left
            /// as they are.
            /// </summary>
            public void SetDelegates(RiderListDelegate riderList, OnArrivedDelegate onArrived)
            {
                this.RiderDelegate = riderList;
                this.mArrivedDelegate = onArrived;
            }

            public CarpoolWithDriver Car
            {
                get
                {
                    return this.mCar;
                }
            }

            /// <summary>
            /// Adds one sharer and returns the new count. The count starts at 1 for the creator.
            /// </summary>
            public int AddRef()
            {
                this.mRefCount++;
                return this.mRefCount;
            }

            /// <summary>
            /// Drops one sharer. At zero, the entry leaves the schedule list and is disposed,
            /// either now or once its live car is disposed. Otherwise, if the departing occupation
            /// owned the rider delegate, the first other household sim whose occupation still
            /// points at this carpool takes the delegates over.
            /// </summary>
            public void RemoveRef(Occupation occupation)
            {
                // Only an exact drop to zero triggers removal. Each extra call past that point
                // pushes the count negative without removing anything again.
                this.mRefCount--;
                if (this.mRefCount == 0)
                {
                    CarpoolManager.sScheduledCarpools.Remove(this);
                    this.TryDispose();
                    return;
                }
                // Compares the delegate's target object with the departing occupation, so
                // delegates owned by another occupation are left alone.
                if (this.RiderDelegate.Target == occupation)
                {
                    Household activeHousehold = Household.ActiveHousehold;
                    if (activeHousehold != null)
                    {
                        foreach (Sim sim in activeHousehold.Sims)
                        {
                            // For each sim, the regular pickup slot is checked before the
                            // take-home slot and then the game-day slots. The search stops at the
                            // first match, so only one occupation takes over.
                            if (sim.Occupation != null && sim.Occupation != occupation)
                            {
                                if (sim.Occupation.PickUpCarpool == this)
                                {
                                    sim.Occupation.FixupCarpoolDelegates(this, true);
                                    break;
                                }
                                if (sim.Occupation.TakeHomeCarpool == this)
                                {
                                    sim.Occupation.FixupCarpoolDelegates(this, false);
                                    break;
                                }
                                if (sim.Occupation is ProSports)
                                {
                                    ProSports proSports = sim.Occupation as ProSports;
                                    if (proSports.GameDayPickupCarpool == this)
                                    {
                                        proSports.FixupGameDayCarpools(this, true);
                                        break;
                                    }
                                    if (proSports.GameDayTakeHomeCarpool == this)
                                    {
                                        proSports.FixupGameDayCarpools(this, false);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            private CarpoolData()
            {
            }

            /// <summary>
            /// Works out the departure time and days that get the car to the start lot by the
            /// pickup hour. It then sets a daily alarm, which is not saved, for that departure.
            /// </summary>
            private CarpoolData(CarNpcManager.NpcCars carType, DaysOfTheWeek daysOfWeek, RiderListDelegate riderDelegate, CarpoolManager.CarpoolTuning tuning, Lot startLot, Lot destLot, OnArrivedDelegate arrivedDelegate, string interactionNameKey)
            {
                this.mPickupTime = tuning.TimeOfPickUp;
                // Example: a pickup at 8 with 15 travel minutes gives 8 - 15/60 = 7.75, so the car
                // leaves at 7:45 on the requested days.
                this.mGoToLotTime = tuning.TimeOfPickUp - tuning.TravelTimeInMinutes / 60f;
                // Example: a pickup at 0.1 with 15 minutes gives -0.15. Each requested day is
                // moved back one, and the time becomes (-0.15 + 24) % 24 = 23.85 on the previous
                // evening.
                if (this.mGoToLotTime < 0f)
                {
                    List<DaysOfTheWeek> list = new List<DaysOfTheWeek>();
                    foreach (DaysOfTheWeek daysOfTheWeek in ParserFunctions.ParseDayFlagFieldToDayList(daysOfWeek))
                    {
                        list.Add(SimClock.DayBefore(daysOfTheWeek));
                    }
                    this.mGoToLotDays = ParserFunctions.ParseListOfDaysToFlagEnum(list);
                    this.mGoToLotTime = (this.mGoToLotTime + 24f) % 24f;
                }
                else if (this.mGoToLotTime >= 24f)
                {
                    // A time of 24 or more moves each day forward one and subtracts 24. For
                    // example, 24.5 becomes 0.5 on the following days.
                    List<DaysOfTheWeek> list2 = new List<DaysOfTheWeek>();
                    foreach (DaysOfTheWeek daysOfTheWeek2 in ParserFunctions.ParseDayFlagFieldToDayList(daysOfWeek))
                    {
                        list2.Add(SimClock.DayAfter(daysOfTheWeek2));
                    }
                    this.mGoToLotDays = ParserFunctions.ParseListOfDaysToFlagEnum(list2);
                    this.mGoToLotTime = (this.mGoToLotTime - 24f) % 24f;
                }
                else
                {
                    // The usual case: departure falls on the same days as the pickup.
                    this.mGoToLotDays = daysOfWeek;
                }
                this.mCarType = carType;
                this.mStartLotId = startLot.LotId;
                this.mDestLotId = destLot.LotId;
                this.RiderDelegate = riderDelegate;
                this.mArrivedDelegate = arrivedDelegate;
                this.InteractionNameKey = interactionNameKey;
                this.mDropoffTime = tuning.TimeOfDropOff;
                this.mTravelTimeInMinutes = tuning.TravelTimeInMinutes;
                // Set to 3, matching kCurrentVersion. PersistPostLoad re-registers only saved
                // entries that carry this version.
                this.mVersion = 3;
                // The alarm is NeverPersisted, so after a load PersistPostLoad rebuilds it from
                // mGoToLotTime and mGoToLotDays.
                this.mGoToLotAlarm = AlarmManager.Global.AddAlarmDay(this.mGoToLotTime, this.mGoToLotDays, new AlarmTimerCallback(this.PickupSims), "Carpool alarm", AlarmType.NeverPersisted, null);
            }

            /// <summary>
            /// Builds a single trip with no pickup hour, days or alarm. mGoToLotTime keeps its
            /// default of -1, so PersistPostLoad sets no alarm for a loaded one-shot.
            /// </summary>
            private CarpoolData(CarNpcManager.NpcCars carType, RiderListDelegate riderDelegate, CarpoolManager.CarpoolTuning tuning, Lot startLot, Lot destLot, OnArrivedDelegate arrivedDelegate, string interactionNameKey)
            {
                this.mCarType = carType;
                this.mStartLotId = startLot.LotId;
                this.mDestLotId = destLot.LotId;
                this.RiderDelegate = riderDelegate;
                this.mArrivedDelegate = arrivedDelegate;
                this.InteractionNameKey = interactionNameKey;
                this.mDropoffTime = tuning.TimeOfDropOff;
                this.mTravelTimeInMinutes = tuning.TravelTimeInMinutes;
                this.mVersion = 3;
                this.mbIsOneShot = true;
            }

            /// <summary>
            /// Matches only when this entry is a scheduled one and the car type, pickup, dropoff,
            /// travel time, both lots and departure days are all equal. Delegates and the name key
            /// are not compared, so sharers see the first entry's interaction name.
            /// </summary>
            public bool IsEqualTo(CarpoolManager.CarpoolData other)
            {
                return !this.mbIsOneShot && (this.mCarType == other.CarType && this.mPickupTime == other.PickupTime && this.mDropoffTime == other.DropoffTime && this.mTravelTimeInMinutes == other.TravelTimeInMinutes && this.mStartLotId == other.StartLotId && this.mDestLotId == other.DestLotId && this.mGoToLotDays == other.GoToLotDays);
            }

            /// <summary>
            /// Shows at most one notice per pickup cycle, since PickupSims clears the flag each
            /// time. The sim's school supplies the icon.
            /// </summary>
            public void TryShowTNS(Sim sim, string tnsSingle, string tnsMany)
            {
                if (!this.mbHasShownTNS)
                {
                    this.mbHasShownTNS = true;
                    // The single-rider text is used when exactly one sharer holds the carpool. Any
                    // other count, including more sharers, uses the plural text.
                    if (this.mRefCount == 1)
                    {
                        StyledNotification.Format format = new StyledNotification.Format(tnsSingle, StyledNotification.NotificationStyle.kSimTalking);
                        StyledNotification.Show(format, sim.School.CareerIconColored);
                        return;
                    }
                    StyledNotification.Format format2 = new StyledNotification.Format(tnsMany, StyledNotification.NotificationStyle.kSimTalking);
                    StyledNotification.Show(format2, sim.School.CareerIconColored);
                }
            }

            /// <summary>
            /// Runs after a load. It puts valid scheduled entries back into the static list and
            /// recreates the departure alarm.
            /// </summary>
            public void PersistPostLoad()
            {
                // The saved car type must still be one of the enum's defined values, otherwise the
                // entry is not registered.
                Array values = Enum.GetValues(typeof(CarNpcManager.NpcCars));
                List<CarNpcManager.NpcCars> list = new List<CarNpcManager.NpcCars>();
                foreach (object obj in values)
                {
                    CarNpcManager.NpcCars item = (CarNpcManager.NpcCars)obj;
                    list.Add(item);
                }
                // One-shots and entries saved with another version are left out of the list. A
                // scheduled entry that is left out disposes itself the first time its alarm fires
                // in PickupSims.
                if (!this.mbIsOneShot && this.mVersion == 3 && list.Contains(this.mCarType))
                {
                    CarpoolManager.sScheduledCarpools.Add(this);
                }
                // A departure time of -1, the value for one-shots and disposed entries, means no
                // alarm is set.
                if (this.mGoToLotTime >= 0f)
                {
                    this.mGoToLotAlarm = AlarmManager.Global.AddAlarmDay(this.mGoToLotTime, this.mGoToLotDays, new AlarmTimerCallback(this.PickupSims), "Carpool alarm", AlarmType.NeverPersisted, null);
                }
            }

            /// <summary>
            /// Does nothing when a car already exists or the manager has not started. If building
            /// fails, both mCar and mDriver stay null.
            /// </summary>
            private void CreateCarAndDriver(CarNpcManager.NpcCars carType)
            {
                if (this.mCar == null && CarpoolManager.Singleton != null)
                {
                    this.mCar = CarpoolManager.Singleton.CreateCarpoolCarWithDriver(carType);
                    if (this.mCar != null)
                    {
                        this.mDriver = this.mCar.Driver;
                    }
                }
            }

            /// <summary>
            /// Returns an entry that is not yet in the schedule list. ScheduleCarpool adds it or
            /// merges it.
            /// </summary>
            public static CarpoolManager.CarpoolData CreateScheduledCarpool(CarNpcManager.NpcCars carType, DaysOfTheWeek daysOfWeek, RiderListDelegate riderDelegate, CarpoolManager.CarpoolTuning tuning, Lot startLot, Lot destLot, OnArrivedDelegate arrivedDelegate, string interactionNameKey)
            {
                CarpoolManager.CarpoolData carpoolData = new CarpoolManager.CarpoolData(carType, daysOfWeek, riderDelegate, tuning, startLot, destLot, arrivedDelegate, interactionNameKey);
                return carpoolData;
            }

            /// <summary>
            /// Starts the pickup at once instead of waiting for an alarm. The entry never joins the
            /// schedule list.
            /// </summary>
            public static CarpoolManager.CarpoolData CreateOneShotCarpool(CarNpcManager.NpcCars carType, RiderListDelegate riderDelegate, CarpoolManager.CarpoolTuning tuning, Lot startLot, Lot destLot, OnArrivedDelegate arrivedDelegate, string interactionNameKey)
            {
                CarpoolManager.CarpoolData carpoolData = new CarpoolManager.CarpoolData(carType, riderDelegate, tuning, startLot, destLot, arrivedDelegate, interactionNameKey);
                carpoolData.PickupSims();
                return carpoolData;
            }

            /// <summary>
            /// While a car and driver exist, disposal is deferred to the car's disposed callback,
            /// so a trip in progress can finish first. Otherwise the entry is disposed now.
            /// </summary>
            public void TryDispose()
            {
                if (this.mCar != null && this.mDriver != null)
                {
                    this.mCar.SetOnDisposedDelegate(new CarpoolWithDriver.OnDisposedDelegate(this.Dispose));
                    return;
                }
                this.Dispose();
            }

            /// <summary>
            /// Uses the same deferral as TryDispose but only releases the car, driver and pickup
            /// function. The alarm stays in place for the next scheduled day.
            /// </summary>
            public void Cleanup()
            {
                if (this.mCar != null && this.mDriver != null)
                {
                    this.mCar.SetOnDisposedDelegate(new CarpoolWithDriver.OnDisposedDelegate(this.DestroyCarpoolReferences));
                    return;
                }
                this.DestroyCarpoolReferences();
            }

            /// <summary>
            /// Destroys the driver and the car only if their objects are still valid, then clears
            /// both fields in either case.
            /// </summary>
            public void NullCarAndDriver()
            {
                if (this.mDriver != null)
                {
                    if (Sims3.SimIFace.Objects.IsValid(this.mDriver.ObjectId))
                    {
                        this.mDriver.Destroy();
                    }
                    this.mDriver = null;
                }
                if (this.mCar != null)
                {
                    if (Sims3.SimIFace.Objects.IsValid(this.mCar.ObjectId))
                    {
                        this.mCar.Destroy();
                    }
                    this.mCar = null;
                }
            }

            /// <summary>
            /// Frees everything tied to one trip. The alarm and schedule data are left untouched.
            /// </summary>
            public void DestroyCarpoolReferences()
            {
                this.NullCarAndDriver();
                if (this.mPickupFunction != null)
                {
                    Simulator.DestroyObject(this.mPickupFunction.ObjectId);
                    this.mPickupFunction = null;
                }
            }

            /// <summary>
            /// Besides the trip objects, removes the alarm and sets the departure time to -1, which
            /// PersistPostLoad reads as having no alarm.
            /// </summary>
            public void Dispose()
            {
                this.DestroyCarpoolReferences();
                AlarmManager.Global.RemoveAlarm(this.mGoToLotAlarm);
                this.mGoToLotAlarm = AlarmHandle.kInvalidHandle;
                this.mGoToLotTime = -1f;
            }

            /// <summary>
            /// Alarm callback, and the direct start for one-shots. The real work runs later on the
            /// simulator in a OneShotFunction rather than inside the alarm.
            /// </summary>
            public void PickupSims()
            {
                this.mbHasShownTNS = false;
                // A scheduled entry that is no longer in the list disposes itself, which removes
                // its alarm so it stops firing.
                if (!this.IsOneShot && !CarpoolManager.sScheduledCarpools.Contains(this))
                {
                    this.Dispose();
                    return;
                }
                // Kept in a field so DestroyCarpoolReferences can destroy it if it has not yet
                // run.
                this.mPickupFunction = new OneShotFunction(new Function(this.DoPickup));
                Simulator.AddObject(this.mPickupFunction);
            }

            /// <summary>
            /// Builds a trip only when the rider delegate returns at least one sim. With no
            /// delegate or no riders, the cycle ends with no car.
            /// </summary>
            public void DoPickup()
            {
                if (this.RiderDelegate == null)
                {
                    this.mPickupFunction = null;
                    return;
                }
                Lot lot = LotManager.GetLot(this.mStartLotId);
                // The third argument is true when the start lot is not residential.
                List<Sim> list = this.RiderDelegate(lot, LotManager.GetLot(this.mDestLotId), !(lot.LotType == LotType.Residential));
                if (list.Count == 0)
                {
                    this.mPickupFunction = null;
                    return;
                }
                // A car or driver left from an earlier cycle is destroyed first, so each cycle
                // uses a new pair.
                if (this.mCar != null || this.mDriver != null)
                {
                    this.NullCarAndDriver();
                }
                this.CreateCarAndDriver(this.mCarType);
                // If no car could be built, there is no trip this cycle.
                if (this.mCar == null)
                {
                    return;
                }
                // A high-priority, must-run interaction is placed next on the driver's queue with
                // the car as target. It carries this entry and the rider list.
                InteractionInstance interactionInstance = new CarpoolManager.CarpoolData.DoCarpoolPickupAndDropoff.Definition(this, list).CreateInstance(this.mCar, this.mDriver, new InteractionPriority(InteractionPriorityLevel.High), true, false);
                interactionInstance.MustRun = true;
                this.mDriver.InteractionQueue.AddNext(interactionInstance);
                this.mPickupFunction = null;
            }

            /// <summary>
            /// Called when a sim enters the car. If the arrival delegate returns false, the sim is
            /// pushed straight back out; if it returns true, the sim's other interactions on this
            /// car are purged. Without an arrival delegate, nothing happens.
            /// </summary>
            public void SimEnteredCarpool(Sim sim, CarpoolWithDriver car, Sim driver)
            {
                Lot lot = LotManager.GetLot(this.mDestLotId);
                if (this.mArrivedDelegate != null)
                {
                    // The true argument marks a sim that entered the car. Run passes false for
                    // sims that missed the ride.
                    if (!this.mArrivedDelegate(sim, lot, true))
                    {
                        CarpoolManager.PushGetOut(sim);
                        return;
                    }
                    sim.InteractionQueue.PurgeInteractions(car);
                }
            }

            /// <summary>
            /// Shows both lot ids as 16-digit hexadecimal, along with the alarm, car and driver.
            /// </summary>
            public override string ToString()
            {
                return string.Format("CarpoolData - goAlarm: ({0}), sLot: {1}, dLot: {2}, car: {3}, driver: {4}", new object[]
                {
                    this.mGoToLotAlarm,
                    this.mStartLotId.ToString("X16"),
                    this.mDestLotId.ToString("X16"),
                    (this.mCar != null) ? this.mCar.ToString() : "Null car",
                    (this.mDriver != null) ? this.mDriver.ToString() : "Null driver"
                });
            }

            /// <summary>
            /// Not saved; PickupSims resets it each cycle.
            /// </summary>
            [Persistable(false)]
            private bool mbHasShownTNS;

            private readonly ulong mStartLotId;

            private readonly ulong mDestLotId;

            /// <summary>
            /// Not saved, because the alarm it refers to is NeverPersisted and is rebuilt after a
            /// load.
            /// </summary>
            [Persistable(false)]
            private AlarmHandle mGoToLotAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// A value of -1 means no departure alarm. It stays -1 for one-shots and is reset to -1
            /// by Dispose.
            /// </summary>
            private float mGoToLotTime = -1f;

            /// <summary>
            /// Returns the sims who should ride, given the start lot, the destination lot and a
            /// flag. It is public so the owning occupation can be changed, and RemoveRef compares
            /// its target with the departing occupation.
            /// </summary>
            public RiderListDelegate RiderDelegate;

            /// <summary>
            /// Called with true when a sim enters the car, and with false for sims left behind when
            /// the car leaves.
            /// </summary>
            private OnArrivedDelegate mArrivedDelegate;

            private readonly CarNpcManager.NpcCars mCarType;

            private readonly float mPickupTime;

            private readonly float mDropoffTime;

            private readonly float mTravelTimeInMinutes;

            private readonly bool mbIsOneShot;

            public readonly string InteractionNameKey;

            private const int kCurrentVersion = 3;

            private readonly int mVersion;

            /// <summary>
            /// Starts at 1 for the creator. AddRef and RemoveRef adjust it, and TryShowTNS reads
            /// it.
            /// </summary>
            private int mRefCount = 1;

            /// <summary>
            /// The departure days. They can be one day before or after the requested pickup days.
            /// </summary>
            private DaysOfTheWeek mGoToLotDays;

            private CarpoolWithDriver mCar;

            private Sim mDriver;

            /// <summary>
            /// A pickup that is pending but has not run yet. It is cleared on each exit path of
            /// DoPickup except when no car could be built.
            /// </summary>
            private OneShotFunction mPickupFunction;

            /// <summary>
            /// The driver's interaction that carries out one trip: reach the start lot, gather
            /// riders, wait, then drive the passengers to the destination.
            /// </summary>
            private sealed class DoCarpoolPickupAndDropoff : Interaction<Sim, CarpoolWithDriver>
            {
                public override void ConfigureInteraction()
                {
                    base.ConfigureInteraction();
                    CarpoolManager.CarpoolData.DoCarpoolPickupAndDropoff.Definition definition = this.InteractionDefinition as CarpoolManager.CarpoolData.DoCarpoolPickupAndDropoff.Definition;
                    this.mData = definition.Data;
                    this.mRiderList = definition.RiderList;
                }

                /// <summary>
                /// Used with RemoveAll to drop the driver from the car's reference list.
                /// </summary>
                private bool IsDriver(Sim s)
                {
                    return s == this.Actor;
                }

                /// <summary>
                /// Called on each DoLoop pass. It ends the waiting phase early when every rider
                /// still listed by the delegate is aboard and nothing else holds the car, or when
                /// the wait set in Run has run out.
                /// </summary>
                private void LoopUpdate(StateMachineClient smc, InteractionInstance.LoopData loopData)
                {
                    Lot lot = LotManager.GetLot(this.mData.StartLotId);
                    Lot lot2 = LotManager.GetLot(this.mData.DestLotId);
                    List<Sim> list = this.mData.RiderDelegate(lot, lot2, true);
                    foreach (Sim item in this.Target.Passengers)
                    {
                        list.Remove(item);
                    }
                    // Needs at least one passenger, no listed rider still outside, and at most one
                    // unique reference on the car.
                    if (this.Target.Passengers.Length > 0 && list.Count == 0 && this.Target.GetNumUniqueReferences() <= 1)
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                    }
                    // The elapsed minutes since mStartTime are compared with mTimeToLeave, the
                    // number of minutes until the dropoff hour.
                    if (SimClock.ElapsedTime(TimeUnit.Minutes) - this.mStartTime > this.mTimeToLeave)
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                    }
                }

                /// <summary>
                /// If a get-in offer was active when the game was saved, it is re-added to the car
                /// after the load.
                /// </summary>
                public override bool OnLoadFixup()
                {
                    bool flag = base.OnLoadFixup();
                    if (flag && this.mGetInDefinition != null)
                    {
                        this.Target.AddInteraction(this.mGetInDefinition);
                    }
                    return flag;
                }

                /// <summary>
                /// Releases the car and driver through CarpoolData.Cleanup, which may wait for the
                /// car to be disposed. It also removes the honk reminder.
                /// </summary>
                public override void Cleanup()
                {
                    this.mData.Cleanup();
                    this.Actor.RemoveAlarm(this.mHonkReminder);
                    this.mHonkReminder = AlarmHandle.kInvalidHandle;
                    base.Cleanup();
                }

                /// <summary>
                /// Plays the car's horn as an object sound, without looping.
                /// </summary>
                private void Honk()
                {
                    Audio.StartObjectSound(this.Target.ObjectId, this.Target.HonkSound, false);
                }

                /// <summary>
                /// Returns false only if the car cannot reach the start lot. Every later path,
                /// including an empty car driving off, returns true.
                /// </summary>
                protected override bool Run()
                {
                    Lot lot = LotManager.GetLot(this.mData.StartLotId);
                    Lot lot2 = LotManager.GetLot(this.mData.DestLotId);

                    bool success = false;
                    List<Sim> list = null;
                    // If the car does not reach the start lot within the travel time, no one is
                    // offered the ride.
                    if (CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(this.Target, this.Actor, lot, this.mData.TravelTimeInMinutes, true))
                    {
                        this.Honk();
                        // The rider set combines a fresh delegate call, made with false here, and
                        // the list captured when the pickup began. Duplicates and destroyed sims
                        // are left out.
                        List<Sim> list2 = this.mData.RiderDelegate(lot, LotManager.GetLot(this.mData.DestLotId), false);
                        foreach (Sim sim in this.mRiderList)
                        {
                            bool flag = sim.LotCurrent == lot;
                            // Skip conditions: a sim on the start lot that is its home lot and can
                            // gallop on a horse skips the car. So does a sim on the start lot for
                            // whom CheckIfSimShouldSkipCarpool returns true.
                            bool flag2 = RidingPosture.SimIsRidingHorseAndCanGallop(sim) && lot == sim.LotHome && flag;
                            if (!flag2 && flag)
                            {
                                flag2 = this.CheckIfSimShouldSkipCarpool(sim, lot, lot2);
                            }
                            if (!sim.HasBeenDestroyed && !list2.Contains(sim) && !flag2)
                            {
                                list2.Add(sim);
                            }
                            // Skipped sims are removed from the rider set, remembered in list, and
                            // given their occupation's or school's own interaction to get to work,
                            // if it has one.
                            if (flag2 && list2.Contains(sim))
                            {
                                list2.Remove(sim);
                                Lazy.Add<List<Sim>, Sim>(ref list, sim);
                                InteractionInstance interactionToTakeSimToWork = sim.OccupationOrSchool.GetInteractionToTakeSimToWork();
                                if (interactionToTakeSimToWork != null)
                                {
                                    sim.InteractionQueue.AddNext(interactionToTakeSimToWork);
                                }
                            }
                        }
                        // With no riders left, the car leaves empty and the trip counts as
                        // successful.
                        if (list2.Count == 0)
                        {
                            this.Target.DriveOffscreenAndRelease(lot);
                            return true;
                        }
                        // The third argument, true when the start lot is the active sim's home,
                        // makes GetInCarpool treat the trip as a pickup and change outfits.
                        this.mGetInDefinition = new CarpoolManager.GetInCarpool.Definition(list2, this.mData.InteractionNameKey, lot == Sim.ActiveActor.LotHome);
                        this.Target.AddInteraction(this.mGetInDefinition);
                        // Boarding riders are reported to SimEnteredCarpool, which decides through
                        // the arrival delegate whether they stay.
                        this.Target.SetOnCarEnteredDelegate(new CarpoolWithDriver.OnCarEnteredDelegate(this.mData.SimEnteredCarpool));
                        foreach (Sim sim2 in this.mRiderList)
                        {
                            if (!sim2.HasBeenDestroyed && !Lazy.Contains<List<Sim>, Sim>(list, sim2))
                            {
                                // flag3 is true when the start lot is not this rider's home. Such
                                // riders get a lower-priority offer and are queued only when their
                                // queue is nearly empty.
                                bool flag3 = lot != sim2.LotHome;
                                InteractionInstance interactionInstance = this.mGetInDefinition.CreateInstance(this.Target, sim2, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);

                                // For the school bus, the get-in is marked as taking the sim to
                                // work. Riders on a field trip, who also get StageComplete and
                                // cannot cancel, and riders with a school visit set get the offer
                                // next and skip the rules below.
                                if (this.mData.CarType == CarNpcManager.NpcCars.CarBusSchool)
                                {
                                    (interactionInstance as CarpoolManager.GetInCarpool).SetTakingSimToWork();
                                    if (FieldTripSituation.GetFieldTripSituation(sim2) != null)
                                    {
                                        sim2.AddExitReason(ExitReason.StageComplete);
                                        interactionInstance.CancellableByPlayer = false;
                                        sim2.InteractionQueue.AddNext(interactionInstance);
                                        continue;
                                    }
                                    if (sim2.School != null && (sim2.School.SimToVisit != null || sim2.School.SimToBringOver != null))
                                    {
                                        sim2.InteractionQueue.AddNext(interactionInstance);
                                        continue;
                                    }
                                }

                                // LowerPriority is applied before any of the queuing branches
                                // below.
                                if (flag3)
                                {
                                    interactionInstance.LowerPriority();
                                }
                                // A rider at home on the start lot gets the offer next. A rider
                                // whose home is the start lot but who is elsewhere is instead
                                // given the school or work interaction, if none is already queued.
                                if (!flag3 && sim2.LotCurrent == lot)
                                {
                                    sim2.InteractionQueue.AddNext(interactionInstance);
                                }
                                else if (!flag3 && sim2.LotCurrent != lot)
                                {
                                    if (this.mData.CarType == CarNpcManager.NpcCars.CarBusSchool && !sim2.InteractionQueue.HasInteractionOfType(GoToSchoolInRabbitHole.Singleton) && sim2.School != null)
                                    {
                                        sim2.InteractionQueue.Add(sim2.School.CreateWorkInteractionInstance());
                                    }
                                    else if (this.mData.CarType != CarNpcManager.NpcCars.CarBusSchool && !sim2.InteractionQueue.HasInteractionOfType(WorkInRabbitHole.Singleton) && sim2.OccupationAsCareer != null)
                                    {
                                        sim2.InteractionQueue.Add(sim2.OccupationAsCareer.CreateWorkInteractionInstance());
                                    }
                                }
                                else if (flag3)
                                {
                                    // Away from home, a rider with an active career gets the offer
                                    // only with an empty queue or a single autonomous visible
                                    // interaction. Other riders get it when they have at most one
                                    // visible interaction.
                                    if (sim2.OccupationAsActiveCareer != null)
                                    {
                                        InteractionInstance headInteraction = null;
                                        int numAndHeadVisibleInteraction = sim2.InteractionQueue.GetNumAndHeadVisibleInteraction(out headInteraction);
                                        if (numAndHeadVisibleInteraction == 0)
                                        {
                                            sim2.InteractionQueue.Add(interactionInstance);
                                        }
                                        else if (numAndHeadVisibleInteraction == 1 && headInteraction.GetPriority().Level == InteractionPriorityLevel.Autonomous)
                                        {
                                            sim2.InteractionQueue.Add(interactionInstance);
                                        }
                                    }
                                    else if (sim2.InteractionQueue.GetNumVisibleInteractions() <= 1)
                                    {
                                        sim2.InteractionQueue.Add(interactionInstance);
                                    }
                                }
                            }
                        }
                        // The wait lasts until the dropoff hour, and the reminder honk fires
                        // halfway. Example: at 7:45 with dropoff at 9, HoursUntil gives 1.25, so
                        // the wait is 75 minutes and the honk comes after 37.5.
                        this.mTimeToLeave = SimClock.HoursUntil(this.mData.DropoffTime) * 60f;
                        this.mHonkReminder = this.Actor.AddAlarm(this.mTimeToLeave / 2f, TimeUnit.Minutes, new AlarmTimerCallback(this.Honk), "Carpool honk reminder", AlarmType.DeleteOnReset);
                        this.mStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                        // DoLoop runs LoopUpdate until the driver gets an exit reason.
                        base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopUpdate), null);
                        // The clock restarts for a second wait of up to kExtraMinutesToWait (15 by
                        // default) for riders still in GetInCarpool.
                        this.mStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);

                        bool ridersStillGettingIn;
                        // Checks the car's references on each pass and stops at the first sim
                        // still running GetInCarpool. The loop ends when none are left or the time
                        // limit passes.
                        do
                        {
                            ridersStillGettingIn = false;
                            foreach (Sim rider in this.Target.ReferenceList)
                            {
                                if (rider.CurrentInteraction is CarpoolManager.GetInCarpool)
                                {
                                    ridersStillGettingIn = true;
                                    break;
                                }
                            }
                            Simulator.Sleep(1u);
                        }
                        while (!(SimClock.ElapsedTime(TimeUnit.Minutes) - this.mStartTime > CarpoolManager.kExtraMinutesToWait) && ridersStillGettingIn);

                        // The offer is withdrawn after the waits so no new rider can start getting
                        // in.
                        this.Actor.RemoveAlarm(this.mHonkReminder);
                        this.mHonkReminder = AlarmHandle.kInvalidHandle;
                        this.Target.RemoveInteractionByType(this.mGetInDefinition);
                        this.mGetInDefinition = null;
                        // Anyone who still references the car but is neither an occupant nor the
                        // driver missed the ride. Their interactions on the car are purged, a
                        // get-in in progress is cancelled, and the arrival delegate is told false.
                        List<Sim> list3 = new List<Sim>(this.Target.GetUniqueReferenceList());
                        foreach (Sim item in this.Target.Occupants)
                        {
                            list3.Remove(item);
                        }
                        // The driver references the car too, so it is removed here.
                        list3.RemoveAll(new Predicate<Sim>(this.IsDriver));
                        foreach (IActor actor in list3)
                        {
                            Sim sim3 = actor as Sim;
                            bool flag4 = sim3.CurrentInteraction is CarpoolManager.GetInCarpool;
                            sim3.InteractionQueue.PurgeInteractions(this.Target);
                            if (flag4)
                            {
                                sim3.AddExitReason(ExitReason.Canceled);
                            }
                            this.mData.mArrivedDelegate(sim3, lot2, false);
                        }
                        // A third wait, also capped at kExtraMinutesToWait, gives those sims time
                        // to let go of the car.
                        this.mStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                        while (this.Target.GetNumUniqueReferences() > 1)
                        {
                            Simulator.Sleep(1u);
                            if (SimClock.ElapsedTime(TimeUnit.Minutes) - this.mStartTime > CarpoolManager.kExtraMinutesToWait)
                            {
                                break;
                            }
                        }

                        // Passengers with nothing queued are pushed out before departure.
                        foreach (Sim sim4 in this.Target.Passengers)
                        {
                            if (sim4.InteractionQueue.Count == 0)
                            {
                                CarpoolManager.PushGetOut(sim4);
                            }
                        }
                        // The exit reasons left over from the waiting loop are cleared before the
                        // car drives.
                        this.Actor.ClearExitReasons();
                        bool flag5 = false;
                        // An empty car leaves from the start lot. Otherwise the car drives to the
                        // destination, or is teleported there if driving fails, and both cases
                        // count as arrival.
                        if (this.Target.Passengers.Length == 0)
                        {
                            this.Target.DriveOffscreenAndRelease(lot);
                        }
                        else if (CarNpcManager.Singleton.DriveToLotInCar(this.Target, this.Actor, lot2, false))
                        {
                            flag5 = true;
                        }
                        else
                        {
                            CarNpcManager.Singleton.TeleportCarToLot(this.Target, this.Actor, lot2);
                            flag5 = true;
                        }
                        if (flag5)
                        {
                            // On arrival, the car's street parking spot at the start lot is freed.
                            if (lot.StreetParking != null)
                            {
                                lot.StreetParking.FreeParkingSpotForCar(this.Target);
                            }
                            // Passengers with queued work get Finished, which WaitForCarpool
                            // removes before judging success. Passengers with nothing queued are
                            // pushed out.
                            foreach (Sim sim5 in this.Target.Passengers)
                            {
                                if (sim5.InteractionQueue.Count != 0)
                                {
                                    sim5.AddExitReason(ExitReason.Finished);
                                }
                                else
                                {
                                    CarpoolManager.PushGetOut(sim5);
                                }
                            }
                        }
                        // Reached only after the car got to the start lot, whatever happened to
                        // the passengers afterward.
                        success = true;
                    }
                    return success;
                }

                /// <summary>
                /// Returns true when the two lots are joined by land and the start lot has no
                /// street parking on the same piece of land as the lot.
                /// </summary>
                private bool CheckIfSimShouldSkipCarpool(Sim sim, Lot startLot, Lot destLot)
                {
                    // Lots not joined by land always return false, so those riders keep the
                    // carpool.
                    if (Terrain.ArePointsConnectedByLand(startLot.Position, destLot.Position))
                    {
                        StreetParking streetParking = startLot.StreetParking;
                        if (streetParking == null || !streetParking.ParkingIsOnSamePieceOfLand(startLot.Position))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Removed in Cleanup and after the waits. Its type is DeleteOnReset, so a reset
                /// driver drops it.
                /// </summary>
                private AlarmHandle mHonkReminder = AlarmHandle.kInvalidHandle;

                private CarpoolManager.CarpoolData mData;

                /// <summary>
                /// The riders captured when the pickup began. Run merges them with a fresh delegate
                /// result.
                /// </summary>
                private List<Sim> mRiderList;

                /// <summary>
                /// Minutes from the start of the wait until the dropoff hour.
                /// </summary>
                private float mTimeToLeave;

                /// <summary>
                /// Restarted before each of the three waits in Run.
                /// </summary>
                private float mStartTime;

                /// <summary>
                /// The per-trip get-in definition added to the car. It is kept so Run can remove it
                /// and OnLoadFixup can re-add it.
                /// </summary>
                private InteractionDefinition mGetInDefinition;

                /// <summary>
                /// Carries the CarpoolData and rider list into the interaction through
                /// ConfigureInteraction. Its Test always passes.
                /// </summary>
                public sealed class Definition : InteractionDefinition<Sim, CarpoolWithDriver, CarpoolManager.CarpoolData.DoCarpoolPickupAndDropoff>
                {
                    public Definition()
                    {
                    }

                    public Definition(CarpoolManager.CarpoolData data, List<Sim> riderList)
                    {
                        this.Data = data;
                        this.RiderList = riderList;
                    }

                    protected override string GetInteractionName(Sim a, CarpoolWithDriver target, InteractionObjectPair interaction)
                    {
                        return "DoCarpoolPickup";
                    }

                    protected override bool Test(Sim a, CarpoolWithDriver target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }

                    public CarpoolManager.CarpoolData Data;

                    public List<Sim> RiderList;
                }
            }
        }

        /// <summary>
        /// The rider's interaction. It changes outfits for pickups, teleports the rider to the car
        /// if there is no land path, then runs the regular passenger get-in. While it runs,
        /// socializing is allowed only with selectable sims.
        /// </summary>
        public class GetInCarpool : Interaction<Sim, CarNpc>, IPreventSocialization, ITakeSimToWorkLocation, Sim.IHasCustomDismountLocation
        {
            private string mInteractionKey;

            private bool mbIsPickUp;

            private bool mbTakingSimToWorkLocation;

            /// <summary>
            /// Set by Run for school bus riders and read through ITakeSimToWorkLocation.
            /// </summary>
            public void SetTakingSimToWork()
            {
                this.mbTakingSimToWorkLocation = true;
            }

            public bool IsTakingSimToWork()
            {
                return this.mbTakingSimToWorkLocation;
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                CarpoolManager.GetInCarpool.Definition definition = this.InteractionDefinition as CarpoolManager.GetInCarpool.Definition;
                this.mInteractionKey = definition.InteractionName;
                this.mbIsPickUp = definition.IsPickUp;
            }

            public override string GetInteractionName()
            {
                return Localization.LocalizeString(this.mInteractionKey, new object[0]);
            }

            /// <summary>
            /// Outfits change only for pickups: the prom outfit comes first, then school clothing,
            /// then occupation clothing.
            /// </summary>
            protected override bool Run()
            {
                if (this.mbIsPickUp)
                {
                    if (PromSituation.IsHeadedToProm(this.Actor))
                    {
                        PromSituation.SwitchIntoPromOutfit(this.Actor);
                    }
                    else if (this.Actor.School != null)
                    {
                        // A standing sim changes on the spot with a spin. Otherwise the chosen
                        // outfit is stored for when the sim routes off the lot.
                        if (this.Actor.Posture == this.Actor.Standing)
                        {
                            this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSchool);
                        }
                        else
                        {
                            OutfitCategories outfitCategoryToChangeTo;
                            this.Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToSchool, out outfitCategoryToChangeTo);
                            this.Actor.OutfitCategoryToUseForRoutingOffLot = outfitCategoryToChangeTo;
                        }
                    }
                    else
                    {
                        this.Actor.Occupation.EnsureSimHasOccupationOutfit();
                        if (this.Actor.Posture == this.Actor.Standing)
                        {
                            this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
                        }
                        else
                        {
                            OutfitCategories outfitCategoryToChangeTo2;
                            this.Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToWork, out outfitCategoryToChangeTo2);
                            this.Actor.OutfitCategoryToUseForRoutingOffLot = outfitCategoryToChangeTo2;
                        }
                    }
                }
                Vector3 targetPosition = this.Target.Position;
                // A rider with no land path to the car is teleported to the car's position. If no
                // teleport instance is created, the get-in is tried anyway.
                if (!Terrain.ArePointsConnectedByLand(this.Actor.Position, targetPosition))
                {
                    InteractionInstance interactionInstance = this.Actor.CreateTeleportInstanceToPosition(targetPosition, null, null);
                    if (interactionInstance != null)
                    {
                        interactionInstance.RunInteraction();
                    }
                }
                // The result comes from GetInCarPassenger, which inherits this interaction's
                // cancellability.
                InteractionInstance interactionInstance2 = GetInCarPassenger.Singleton.CreateInstance(this.Target, this.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, base.CancellableByPlayer);
                return interactionInstance2.RunInteraction();
            }

            /// <summary>
            /// A student on a pickup who has the Germy buff and cancels it on a school day takes
            /// one paid day off and sees the sick-day notice.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mbIsPickUp && this.Actor.School != null)
                {
                    if (this.Actor.BuffManager.HasElement(BuffNames.Germy) && this.Actor.HasExitReason(ExitReason.UserCanceled) && !this.Actor.School.IsDayOff)
                    {
                        this.Actor.School.TakePaidTimeOff(1);
                        this.Actor.ShowTNSIfSelectable(TNSNames.SickDayTNS);
                    }
                }
                base.Cleanup();
            }

            /// <summary>
            /// Socializing is allowed only when simB is selectable. GreyedOutTooltipText supplies
            /// the reason shown when it is not.
            /// </summary>
            public bool SocializationAllowed(Sim simA, Sim simB)
            {
                return simB.IsSelectable;
            }

            /// <summary>
            /// Localized with simB's gender and simB as the argument.
            /// </summary>
            public string GreyedOutTooltipText(Sim simA, Sim simB)
            {
                string stringKey = "Gameplay/Socializing/SocialInteractionA:CannotSocializeInCarpool";
                return Localization.LocalizeString(simB.IsFemale, stringKey, new object[]
                {
                    simB
                });
            }

            /// <summary>
            /// Horse riders dismount toward the car's position, with a distance of 3.
            /// </summary>
            public Vector3 GetDismountLocation(Sim rider, Sim horse, out float distanceAway, ref GameObject objFootprintToIgnore)
            {
                distanceAway = 3f;
                return this.Target.Position;
            }

            /// <summary>
            /// A parameterless definition with an empty rider list, so its Test fails for every
            /// sim.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new CarpoolManager.GetInCarpool.Definition();

            /// <summary>
            /// A per-trip definition built by DoCarpoolPickupAndDropoff with the riders it offers
            /// the car to.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, CarNpc, CarpoolManager.GetInCarpool>
            {
                public Definition()
                {
                }

                public Definition(List<Sim> riders, string interactionName, bool bIsPickUp)
                {
                    this.Riders = riders;
                    this.InteractionName = interactionName;
                    this.IsPickUp = bIsPickUp;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString(this.InteractionName, new object[0]);
                }

                /// <summary>
                /// Refuses boarding-school students who are at home, students on a sick day (with a
                /// tooltip), sims not using the bus who have no occupation and are not headed to
                /// prom, and sims already aboard.
                /// </summary>
                protected override bool Test(Sim a, CarNpc target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool flag = target is CarBusSchool;
                    if (flag && a.SimDescription.IsEnrolledInBoardingSchool() && a.LotCurrent == a.LotHome)
                    {
                        return false;
                    }
                    School school = a.School;
                    if (flag && school != null && school.IsHavingSickDay)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Excel/Notifications/Notifications:CallInSickApprovedTNS", new object[0]));
                        return false;
                    }
                    if (!flag && a.Occupation == null && !PromSituation.IsHeadedToProm(a))
                    {
                        return false;
                    }
                    foreach (Sim sim in target.Passengers)
                    {
                        if (sim == a)
                        {
                            return false;
                        }
                    }
                    // Finally, the sim must be on this trip's rider list and the car must not be
                    // routing, so the offer stops once the car starts moving.
                    return this.Riders.Contains(a) && target.CarRoutingComponent != null && !target.CarRoutingComponent.IsRouting;
                }

                /// <summary>
                /// A localization key that is resolved each time the name is shown.
                /// </summary>
                public string InteractionName;

                public bool IsPickUp;

                /// <summary>
                /// Empty by default, which is why the static Singleton never passes Test.
                /// </summary>
                public List<Sim> Riders = new List<Sim>();
            }
        }
    }
}
