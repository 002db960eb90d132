/*
 * Runs two chauffeured pickups for passport travel: one collects a Sim to take them away, the
 * other brings a returned Sim back to their home lot. Each root situation assigns the performer a
 * role and enters a CreateCarAndRoute child state. That state spawns a taxi or limo and forces a
 * driving interaction on its driver. The driving interaction brings the car to a lot, queues
 * GetInCar on the performer and loops until the car holds more than one passenger, then drives
 * off. The child's completion or failure callback then resets the performer's passport state and
 * exits, and Dispose destroys the car.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Responder = Sims3.Gameplay.UI.Responder;
using Simulator = Sims3.SimIFace.Simulator;
using Button = Sims3.UI.Button;

namespace Sims3.Gameplay.Passport
{
    /// <summary>
    /// Situation that sends a hired car to collect the performer for passport travel; the performer
    /// and the spawned car's driver both take roles in it.
    /// </summary>
    public class PassportPickupSituation : RootSituation
    {
        /// <summary>
        /// Read by the child state and by GoToFriendsWorld and GetInCar through their definitions,
        /// so it must be set before the child state starts.
        /// </summary>
        public Sim Performer = null;
        /// <summary>
        /// Stays null until CreateCarAndRoute.Init creates a car; OnParticipantDeleted and Dispose
        /// both treat null as no car yet.
        /// </summary>
        public CarNpcWithNpcDriver Car = null;
        public PassportPickupSituation()
        {}
        /// <summary>
        /// Private; callers go through Create, which supplies the lot.
        /// </summary>
        private PassportPickupSituation(Lot lot, Sim performer) : base(lot)
        {            
            // The role is assigned before the child state is set, so the performer already belongs
            // to the situation when the car is created.
            performer.AssignRole(this);
            this.Performer = performer;

            // This flag stays set until the pickup state clears it.
            performer.SimDescription.IsTravelingForPassport = true;

            // Setting this state runs CreateCarAndRoute.Init, which creates the car and starts the
            // drive.
            this.SetState(new CreateCarAndRoute(this));            
        }

        public static PassportPickupSituation Create(Sim performer)
        {            
            // The situation is anchored to whichever lot is nearest the performer's current
            // position, not to their home lot.
            return new PassportPickupSituation(LotManager.GetNearestLot(performer.Position), performer);
        }

        /// <summary>
        /// Ends the whole situation if any participant is deleted before a car exists, or if the
        /// car's driver is deleted; after the car exists, deleting the performer alone does not end
        /// it here.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {            
            if ((this.Car == null) || (participant == this.Car.Driver))
            {                
                this.Exit();
            }
        }

        /// <summary>
        /// Runs later from a one-shot simulator object and refreshes the HUD for the performer's
        /// description as if their current world had changed.
        /// </summary>
        private static void OneShotHack_UpdateHousehold(object performer)
        {
            HudModel hudModel = Responder.Instance.HudModel as HudModel;
            hudModel.OnSimCurrentWorldChanged(false, (SimDescription)performer);
        }

        public override void Dispose()
        {
            // Schedules the HUD refresh first and passes only the performer's SimDescription, so
            // the deferred call does not depend on this situation once it is disposed.
            Simulator.AddObject(new OneShotFunctionWithParams(OneShotHack_UpdateHousehold, this.Performer.SimDescription, StopWatch.TickStyles.StopWatchTick, 3));

            // Rebuilds the performer's DnPExportData from their description as it stands when the
            // pickup ends.
            this.Performer.SimDescription.DnPExportData = new DnPExportData(this.Performer.SimDescription);

            if (this.Car != null)
            {
                // Clearing Car after Destroy means later checks, including OnParticipantDeleted,
                // see that no car is left.
                this.Car.Destroy();
                this.Car = null;                
            }

            base.Dispose();
        }


        /// <summary>
        /// Child state that creates the car and hands control to the driver's GoToFriendsWorld
        /// interaction; its callbacks run when that interaction finishes or fails.
        /// </summary>
        private class CreateCarAndRoute : ChildSituation<PassportPickupSituation>
        {
            protected CreateCarAndRoute()
            { }

            public CreateCarAndRoute(PassportPickupSituation parent) : base(parent)
            { }

            public override void Init(PassportPickupSituation parent)
            {
                CarNpcWithNpcDriver car;
                // Occupation level decides the vehicle: a performer at level 5 gets a taxi, and
                // one at level 6 gets a limo.
                if (this.Parent.Performer.Occupation.Level <= 5)
                {
                    car = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Taxi);
                }
                else
                {
                    car = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Limo);                    
                }

                if (car != null)
                {
                    // Car is stored before the interaction is forced, because GoToFriendsWorld
                    // reads it from the situation carried in its definition.
                    Parent.Car = car;
                    Sim carDriver = car.Driver;
                    // Making the driver a participant is what lets OnParticipantDeleted react when
                    // the driver is deleted.
                    carDriver.AssignRole(parent);

                    // The driver acts on itself; the definition carries Parent so the interaction
                    // can reach the performer and the car, and the two callbacks below end this
                    // state.
                    ForceSituationSpecificInteraction(carDriver, carDriver, new GoToFriendsWorld.Definition(Parent), null, OnCompletion, OnFailure, new Sims3.Gameplay.Interactions.InteractionPriority(InteractionPriorityLevel.High));             
                }
                else
                {                    
                    // No car could be made, so the situation clears IsTravelingForPassport
                    // and ends.
                    this.Parent.Performer.SimDescription.IsTravelingForPassport = false;
                    this.Exit();
                }
            }

            /// <summary>
            /// On success it arms the passport alarm when PassportInfo exists, clears the traveling
            /// flag set in the constructor, and exits.
            /// </summary>
            private void OnCompletion(Sim actor, float x)
            {
                Sim s = Parent.Performer;
                if (Parent.Performer.SimDescription.PassportInfo != null)
                {
                    Parent.Performer.SimDescription.PassportInfo.SetUpPassportAlarmSend();
                }
                s.SimDescription.IsTravelingForPassport = false;
                
                this.Exit();
            }

            /// <summary>
            /// Does the same alarm setup and flag reset as OnCompletion, and also undoes the
            /// pending challenge when the trip did not happen.
            /// </summary>
            private void OnFailure(Sim actor, float x)
            {
                Sim s = Parent.Performer;
                if (Parent.Performer.SimDescription.PassportInfo != null)
                {
                    Parent.Performer.SimDescription.PassportInfo.SetUpPassportAlarmSend();
                }
                s.SimDescription.IsTravelingForPassport = false;

                // Only a Sim not yet away loses the current challenge ID and return alarm; a Sim
                // already away keeps both.
                if (!s.SimDescription.IsAwayForPassport)
                {
                    s.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                    s.SimDescription.DestroyReturnAlarm();
                }

                this.Exit();
            }
        }

        /// <summary>
        /// Driver's interaction: drives to the performer, waits until they are aboard, then drives
        /// off toward a far lot.
        /// </summary>
        public sealed class GoToFriendsWorld : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToFriendsWorld>
            {
                /// <summary>
                /// Carries the pickup situation into the interaction; the parameterless Singleton
                /// leaves it null and is used only as a type marker in queue checks.
                /// </summary>
                public PassportPickupSituation pickUpSituation = null;

                public Definition() { }

                public Definition(PassportPickupSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:PickUpPerformerInteractionName", new object[] { a, a });
                }

                /// <summary>
                /// The interaction is only ever forced by the situation, so the test always passes.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            private Sim mPerformer = null;
            private CarNpcWithNpcDriver mCar = null;

            /// <summary>
            /// Returns true only after the performer is aboard and the outbound drive has been
            /// issued; every early exit and any exception give false.
            /// </summary>
            protected override bool Run()
            {
                try
                {

                    Definition dpData = InteractionDefinition as Definition;
                    mCar = dpData.pickUpSituation.Car;
                    mPerformer = dpData.pickUpSituation.Performer;

                    // GetInCar has to be queued on the performer, so a performer with no
                    // interaction queue ends the run.
                    if ((mPerformer != null) && (mPerformer.InteractionQueue == null))
                    {
                        return false;
                    }

                    // The target is the lot nearest the performer, which can differ from the
                    // situation's own lot if the performer has moved.
                    Lot myLot = LotManager.GetNearestLot(mPerformer.Position);

                    // Fails when there is no car or when the service-car drive to the performer's
                    // lot does not succeed.
                    if ((mCar == null) || (!CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(mCar, mCar.Driver, myLot, 10f, true)))
                    {
                        return false;
                    }

                    GetInCar.Definition getIn = new GetInCar.Definition(dpData.pickUpSituation);
                    // GetInCar is created with the performer as both actor and target at MaxDeath
                    // priority; if the queue rejects it, the pickup fails.
                    InteractionInstance interaction = getIn.CreateInstance(mPerformer, mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    if (!mPerformer.InteractionQueue.Add(interaction))
                    {
                        return false;
                    }

                    // LoopDel runs each tick of the loop; DoLoop returns true once LoopDel or
                    // GetInCar has added ExitReason.Finished to the driver.
                    if (DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine))
                    {

                        // Clears the Finished reason that ended the wait so it does not also stop
                        // the drive that follows.
                        Actor.ClearExitReasons();

                        // Averages the positions of all non-null lots to get a rough town centre;
                        // for lots at x = 0, 30 and 60 the centre x is 30.
                        Dictionary<ulong, Lot>.ValueCollection lotList = LotManager.Lots;

                        Vector3 center = new Vector3(0, 0, 0);
                        float count = 0f;
                        foreach (Lot l in lotList)
                        {

                            Lot lot = l;
                            if (lot != null)
                            {
                                center += lot.Position;
                                count += 1f;
                            }
                        }

                        Vector3 averagePos = new Vector3(center.x / count, center.y / count, center.z / count);
                        Lot nearestLot = LotManager.GetNearestLot(averagePos);
                        // The car heads for the lot farthest from the lot nearest that centre, so
                        // it drives well away with the performer aboard.
                        Lot farthestLot = LotManager.GetFarthestLot(nearestLot);

                        CarNpcManager.Singleton.DriveToLotInCar(mCar, mCar.Driver, farthestLot, false);

                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Ends the wait once the car has more than one passenger or the performer is gone;
            /// otherwise keeps a GetInCar queued on the performer.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if ((mCar.Passengers.Length > 1) || (mPerformer == null) || (mPerformer.HasBeenDestroyed))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                // If the performer's GetInCar was cancelled or dropped, a fresh one is queued; if
                // the queue refuses it, the wait ends.
                if (!mPerformer.InteractionQueue.HasInteractionOfType(GetInCar.Singleton))
                {
                    Definition dpData = InteractionDefinition as Definition;
                    GetInCar.Definition getIn = new GetInCar.Definition(dpData.pickUpSituation);
                    InteractionInstance interaction = getIn.CreateInstance(mPerformer, mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    if (!mPerformer.InteractionQueue.Add(interaction))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }
        }

        /// <summary>
        /// Performer's interaction: boards the car, holds them there with a Wait continuation, and
        /// releases the driver's wait loop.
        /// </summary>
        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public PassportPickupSituation pickUpSituation = null;

                public Definition() { }

                public Definition(PassportPickupSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:GetInCarInteractionName", new object[] { a, a });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Fails without acting if the actor, definition, situation or car is missing.
                if ((Actor == null) || ((InteractionDefinition as Definition) == null) || ((InteractionDefinition as Definition).pickUpSituation == null) || ((InteractionDefinition as Definition).pickUpSituation.Car == null))
                {
                    return false;
                }

                CarNpcWithNpcDriver car = (InteractionDefinition as Definition).pickUpSituation.Car;
                // The broadcaster is created before boarding and lives until Cleanup disposes it.
                mLeaveForAnotherWorldBroadcaster = new ReactionBroadcaster(Actor, kLeaveForAnotherWorldBroadcasterParams, OnEnterCallback);
                // If routing to the car and getting in fails, the performer is placed directly
                // into a passenger seat instead.
                if (!car.RouteToAndGetIn(Actor, false))
                {
                    car.PutInPassenger(Actor);
                }

                InteractionInstance interaction = PoliceSituation.Wait.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                // The Wait continuation keeps the performer in the car; only when it is pushed
                // does the driver get Finished, which ends the DoLoop in GoToFriendsWorld.
                if (Actor.InteractionQueue.PushAsContinuation(interaction, true))
                {
                    if (car.Driver != null)
                    {
                        car.Driver.AddExitReason(ExitReason.Finished);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Disposes the broadcaster, if one was created, before base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mLeaveForAnotherWorldBroadcaster != null)
                {
                    mLeaveForAnotherWorldBroadcaster.Dispose();
                }
                base.Cleanup();
            }

            [TunableComment("Broadcaster for reacting to the Sim leaving for boarding school.")]
            [Tunable]
            private static ReactionBroadcasterParams kLeaveForAnotherWorldBroadcasterParams = new ReactionBroadcasterParams();
            ReactionBroadcaster mLeaveForAnotherWorldBroadcaster;

            private void OnEnterCallback(Sim s, ReactionBroadcaster rb)
            {
                IGameObject broadcasterObject = rb.BroadcastingObject;
            }
        }
    }


    /// <summary>
    /// Situation that fetches a Sim returning from passport travel and drives them to their home
    /// lot.
    /// </summary>
    public class PassportPickupReturnedSimSituation : RootSituation
    {
        public Sim Performer = null;
        public CarNpcWithNpcDriver Car = null;
        public PassportPickupReturnedSimSituation()
        { }
        private PassportPickupReturnedSimSituation(Lot lot, Sim performer)
            : base(lot)
        {
            // Makes sure the performer's interaction queue is usable before the role is assigned
            // and the child state starts.
            performer.EnsurePassportSimInteractionQueueIsOK();
            performer.AssignRole(this);
            this.Performer = performer;

            this.SetState(new CreateCarAndRoute(this));
        }

        /// <summary>
        /// Unlike the outbound pickup, the caller chooses the situation's lot.
        /// </summary>
        public static PassportPickupReturnedSimSituation Create(Lot lot, Sim performer)
        {
            return new PassportPickupReturnedSimSituation(lot, performer);
        }

        /// <summary>
        /// Same rule as the outbound situation: any deletion before a car exists, or deletion of
        /// the driver, ends the situation.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if ((this.Car == null) || (participant == this.Car.Driver))
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Only destroys the car; the HUD refresh and export-data rebuild of the outbound situation
        /// are not done here.
        /// </summary>
        public override void Dispose()
        {
            if (this.Car != null)
            {
                this.Car.Destroy();
                this.Car = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Child state that creates the car and forces GoHomeFromPassport on its driver.
        /// </summary>
        private class CreateCarAndRoute : ChildSituation<PassportPickupReturnedSimSituation>
        {
            protected CreateCarAndRoute()
            { }

            public CreateCarAndRoute(PassportPickupReturnedSimSituation parent)
                : base(parent)
            { }

            public override void Init(PassportPickupReturnedSimSituation parent)
            {
                // A performer still without an interaction queue cannot be given GetInCar, so they
                // are moved straight to their home lot and the state fails without creating a car.
                if (parent != null && parent.Performer != null && parent.Performer.InteractionQueue == null)
                {
                    parent.Performer.SetPosition(parent.Performer.LotHome.Position);
                    OnFailure(parent.Performer, 0);
                    return;
                }


                CarNpcWithNpcDriver car;

                // Same vehicle rule as the outbound pickup: level 5 or below gets a taxi, above
                // that a limo.
                if (this.Parent.Performer.Occupation.Level <= 5)
                {
                    car = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Taxi);
                }
                else
                {
                    car = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Limo);
                }

                if (car != null)
                {
                    Parent.Car = car;
                    Sim carDriver = car.Driver;
                    carDriver.AssignRole(parent);

                    // Car is stored first because GoHomeFromPassport reads it through the
                    // definition's situation.
                    ForceSituationSpecificInteraction(carDriver, carDriver, new GoHomeFromPassport.Definition(Parent), null, OnCompletion, OnFailure, new Sims3.Gameplay.Interactions.InteractionPriority(InteractionPriorityLevel.High));
                }
                else
                {
                    this.Exit();
                }
            }

            /// <summary>
            /// Runs after the drive home: unloads the performer, clears their posture, resets them,
            /// and sends the empty car to the lot farthest from their home.
            /// </summary>
            private void OnCompletion(Sim actor, float x)
            {
                Sim s = Parent.Performer;

                Parent.Car.GetOut(s);

                // Clearing the posture after GetOut means the performer no longer holds a
                // seated-in-car posture when reset.
                s.Posture = null;

                s.SetObjectToReset();                

                CarNpcManager.Singleton.DriveToLotInCar(Parent.Car, Parent.Car.Driver, LotManager.GetFarthestLot(s.LotHome), false);
                
                this.Exit();
            }

            /// <summary>
            /// Failure needs no cleanup of its own; the car is destroyed when the situation is
            /// disposed.
            /// </summary>
            private void OnFailure(Sim actor, float x)
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Driver's interaction for the return trip: places car and performer at a community lot,
        /// waits for boarding, then drives to the performer's home lot.
        /// </summary>
        public sealed class GoHomeFromPassport : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoHomeFromPassport>
            {
                public PassportPickupReturnedSimSituation pickUpSituation = null;

                public Definition() { }

                public Definition(PassportPickupReturnedSimSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:TakingPerformerHome", new object[] { a, a });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            private Sim mPerformer = null;
            private CarNpcWithNpcDriver mCar = null;

            /// <summary>
            /// The method returns true only from the path where boarding finished; every other
            /// exit, including a caught exception, returns false.
            /// </summary>
            protected override bool Run()
            {
                bool result = false;
                try
                {
                    Definition dpData = InteractionDefinition as Definition;
                    this.mCar = dpData.pickUpSituation.Car;
                    this.mPerformer = dpData.pickUpSituation.Performer;

                    if (mCar == null || mPerformer == null)
                    {
                        return false;
                    }

                    mPerformer.EnsurePassportSimInteractionQueueIsOK();

                    Sims3.Gameplay.Core.Lot addressLot = mPerformer.LotHome;
                    Sims3.Gameplay.Core.Lot returnLot = addressLot;

                    Sims3.SimIFace.Route route;
                    float nearestDistSq = float.MaxValue;

                    // Picks the nearest community lot that is not the world lot and that the
                    // performer can route to; if none qualifies, returnLot stays the home lot.
                    foreach (Sims3.Gameplay.Core.Lot l in Sims3.Gameplay.Core.LotManager.AllLots)
                    {
                        if (l.IsWorldLot || !l.IsCommunityLot)
                        {
                            continue;
                        }

                        // Squared distance avoids a square root; a lot at 10 units (100) beats one
                        // at 20 units (400), which is then skipped without planning a route.
                        float distSq = (mPerformer.Position - l.Position).LengthSqr();
                        if (distSq < nearestDistSq)
                        {
                            route = mPerformer.CreateRoute();
                            if (route != null)
                            {
                                // nearestDistSq is only lowered when route planning succeeds, so
                                // an unreachable near lot does not block a farther reachable one.
                                Sims3.SimIFace.RoutePlanResult rpr = l.PlanToLot(route);
                                if (rpr.Succeeded())
                                {
                                    returnLot = l;
                                    nearestDistSq = distSq;
                                }
                            }
                        }
                    }

                    Sims3.Gameplay.Core.Lot myLot = returnLot;

                    mPerformer.EnsurePassportSimInteractionQueueIsOK();

                    // The home lot is kept so the car can drive there once the performer is
                    // aboard.
                    Sims3.Gameplay.Core.Lot originalLot = mPerformer.LotHome;
                    // Performer and car are both teleported to the chosen lot, so no drive is
                    // needed before boarding.
                    mPerformer.SetPosition(myLot.Position);

                    CarNpcManager.Singleton.TeleportCarToLot(mCar, mCar.Driver, myLot);



                    // Queues this situation's GetInCar on the performer at MaxDeath priority; if
                    // the queue refuses it, the run fails.
                    PassportPickupReturnedSimSituation.GetInCar.Definition getIn = new PassportPickupReturnedSimSituation.GetInCar.Definition(dpData.pickUpSituation);
                    Sims3.Gameplay.Interactions.InteractionInstance interaction = getIn.CreateInstance(mPerformer, mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    if (!mPerformer.InteractionQueue.Add(interaction))
                    {
                        return false;
                    }

                    // The loop ends when LoopDel or GetInCar adds ExitReason.Finished to the
                    // driver; the reason is then cleared before the drive home.
                    if (DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine))
                    {
                        Actor.ClearExitReasons();

                        // Once this drive is issued the run returns true, and the child state's
                        // OnCompletion unloads the performer.
                        CarNpcManager.Singleton.DriveToLotInCar(mCar, mCar.Driver, originalLot, false);

                        return true;
                    }
                }
                catch (Exception)
                {
                }

                return result;
            }

            /// <summary>
            /// Re-checks the performer's queue every tick before reading it, ends once the car has
            /// more than one passenger, and re-queues GetInCar if it has gone.
            /// </summary>
            private void LoopDel(Sims3.SimIFace.StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                mPerformer.EnsurePassportSimInteractionQueueIsOK();

                if (mCar.Passengers.Length > 1)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                if (!mPerformer.InteractionQueue.HasInteractionOfType(GetInCar.Singleton))
                {                                        
                    PassportPickupReturnedSimSituation.GetInCar.Definition getIn = new Sims3.Gameplay.Passport.PassportPickupReturnedSimSituation.GetInCar.Definition((InteractionDefinition as Definition).pickUpSituation);
                    Sims3.Gameplay.Interactions.InteractionInstance interaction = getIn.CreateInstance(mPerformer, mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    // If a replacement GetInCar cannot be queued, the wait ends instead of looping
                    // forever.
                    if (!mPerformer.InteractionQueue.Add(interaction))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }
        }

        /// <summary>
        /// Performer's interaction for the return trip; it works like the outbound GetInCar but
        /// creates no broadcaster.
        /// </summary>
        [DoesntRequireTuning]
        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public PassportPickupReturnedSimSituation pickUpSituation = null;

                public Definition() { }

                public Definition(PassportPickupReturnedSimSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:GetInCarReturnHomeInteractionName", new object[] { a, a });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Boards the car, falls back to placing the performer directly as a passenger, then
            /// holds them with a Wait continuation.
            /// </summary>
            protected override bool Run()
            {
                Definition dpData = InteractionDefinition as Definition;
                CarNpcWithNpcDriver car = dpData.pickUpSituation.Car;
                if (!car.RouteToAndGetIn(Actor, false))
                {
                    car.PutInPassenger(Actor);
                }

                InteractionInstance interaction = PoliceSituation.Wait.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                if (Actor.InteractionQueue.PushAsContinuation(interaction, true))
                {
                    // Giving the driver Finished releases the DoLoop in GoHomeFromPassport so the
                    // drive home can begin.
                    car.Driver.AddExitReason(ExitReason.Finished);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Only base cleanup is needed, since this interaction holds no broadcaster.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
            }
        }
    }
}
