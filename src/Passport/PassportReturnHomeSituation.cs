/*
 * Sends a Sim away from the current lot in a hired car with an NPC driver. Create builds the
 * situation, which gives the performer its role and enters CreateCarAndRoute. That state picks a
 * taxi or limo, stores it in the shared Car field and forces GoToHomeWorld on the driver.
 * GoToHomeWorld drives to the performer's lot, queues GetInCar on the performer and loops until
 * the performer is aboard, then drives toward the farthest lot. GetInCar boards the performer and
 * sets the driver's Finished exit reason, which ends that loop; disposal destroys the car and
 * calls Passport.CleanupHostedSim.
 */
namespace Sims3.Gameplay.Passport
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Vehicles;
    using static Sims3.Gameplay.Services.PoliceSituation;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;

    public class PassportReturnHomeSituation : RootSituation
    {
        /// <summary>
        /// The Sim being sent away; the interactions reach it through their Definition's situation
        /// reference rather than their own target.
        /// </summary>
        public Sim Performer;
        /// <summary>
        /// Set only once CreateCarAndRoute obtains a car, so it stays null if car creation fails;
        /// Dispose nulls it again after destroying the car.
        /// </summary>
        public CarNpcWithNpcDriver Car;

        public PassportReturnHomeSituation()
        {
        }

        private PassportReturnHomeSituation(Lot lot, Sim performer) : base(lot)
        {
            performer.AssignRole(this);
            this.Performer = performer;
            // Entering CreateCarAndRoute last means Performer is already set when that state reads
            // the performer's occupation level.
            SetState(new CreateCarAndRoute(this));
        }

        public static PassportReturnHomeSituation Create(Lot lot, Sim performer)
        {
            return new PassportReturnHomeSituation(lot, performer);
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // Before a car exists any participant deletion ends the situation; afterwards only the
            // driver's deletion does, since the trip cannot go on without a driver.
            if ((this.Car == null) || (participant == this.Car.Driver))
            {
                this.Exit();
            }
        }

        public override void Dispose()
        {
            if (this.Car != null)
            {
                // The car is destroyed and the field cleared before base disposal, so a repeated
                // Dispose finds no car to destroy twice.
                this.Car.Destroy();
                this.Car = null;
            }
            base.Dispose();
            Passport.CleanupHostedSim();
        }

        private class CreateCarAndRoute : ChildSituation<PassportReturnHomeSituation>
        {
            public CreateCarAndRoute(PassportReturnHomeSituation parent) : base(parent)
            {
            }

            protected CreateCarAndRoute()
            {
            }

            public override void Init(PassportReturnHomeSituation parent)
            {
                CarNpcWithNpcDriver item;
                // Occupation level picks the vehicle: a performer at level 5 gets a taxi, one at
                // level 6 gets a limo.
                if (base.Parent.Performer.Occupation.Level <= 5)
                {
                    item = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Taxi);
                }
                else
                {
                    item = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Limo);
                }
                if (item != null)
                {
                    base.Parent.Car = item;
                    Sim driver = item.Driver;
                    // The driver joins the same situation as the performer, which is how a deleted
                    // driver reaches OnParticipantDeleted.
                    driver.AssignRole(parent);
                    // The driver runs GoToHomeWorld with itself as target; OnCompletion is passed
                    // for both the success and failure callbacks, so this state exits whichever
                    // way the drive ends.
                    base.ForceSituationSpecificInteraction(driver, driver, new PassportReturnHomeSituation.GoToHomeWorld.Definition(base.Parent), null, new Callback(this.OnCompletion), new Callback(this.OnCompletion), new InteractionPriority(InteractionPriorityLevel.High));
                }
                else
                {
                    // No car could be made, so the state ends and Car stays null.
                    base.Exit();
                }
            }

            private void OnCompletion(Sim actor, float x)
            {
                base.Exit();
            }
        }

        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();

            [Tunable, TunableComment("Broadcaster for reacting to the Sim leaving for boarding school.")]
            private static ReactionBroadcasterParams kLeaveForAnotherWorldBroadcasterParams = new ReactionBroadcasterParams();
            private ReactionBroadcaster mLeaveForAnotherWorldBroadcaster;

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public PassportReturnHomeSituation returnHomeSituation;

                public Definition()
                {
                }

                public Definition(PassportReturnHomeSituation situation)
                {
                    this.returnHomeSituation = situation;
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

            public override void Cleanup()
            {
                if (this.mLeaveForAnotherWorldBroadcaster != null)
                {
                    this.mLeaveForAnotherWorldBroadcaster.Dispose();
                }
                base.Cleanup();
            }

            private void OnEnterCallback(Sim s, ReactionBroadcaster rb)
            {
                IGameObject broadcastingObject = rb.BroadcastingObject;
            }

            protected override bool Run()
            {
                Definition definition = base.InteractionDefinition as Definition;
                CarNpcWithNpcDriver car = definition.returnHomeSituation.Car;
                // The broadcaster is centred on the boarding Sim with the tunable parameters and
                // is disposed in Cleanup when the interaction ends.
                this.mLeaveForAnotherWorldBroadcaster = new ReactionBroadcaster(base.Actor, kLeaveForAnotherWorldBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(this.OnEnterCallback));
                // If routing to the car and getting in fails, the Sim is placed straight into a
                // passenger seat instead.
                if (!car.RouteToAndGetIn(base.Actor, false))
                {
                    car.PutInPassenger(base.Actor);
                }
                // The passenger then waits on the driver at MaxDeath priority as a continuation;
                // if that push is refused the interaction fails without signalling the driver.
                InteractionInstance interactionInstance = Wait.Singleton.CreateInstance(car.Driver, base.Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                if (!base.Actor.InteractionQueue.PushAsContinuation(interactionInstance, true))
                {
                    return false;
                }
                // Setting Finished on the driver is what stops the DoLoop inside the driver's
                // GoToHomeWorld.
                car.Driver.AddExitReason(ExitReason.Finished);
                return true;
            }
        }

        public sealed class GoToHomeWorld : Interaction<Sim, IGameObject>
        {
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
            private Sim mPerformer;
            private CarNpcWithNpcDriver mCar;

            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToHomeWorld>
            {
                public PassportReturnHomeSituation returnHomeSituation;

                public Definition()
                {
                }

                public Definition(PassportReturnHomeSituation situation)
                {
                    this.returnHomeSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:ReturnHomeInteractionName", new object[] { a, a });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // The loop ends once the car holds more than one passenger, or when the performer
                // is missing or destroyed.
                if ((this.mCar.Passengers.Length > 1) || ((this.mPerformer == null) || this.mPerformer.HasBeenDestroyed))
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
                else if (!this.mPerformer.InteractionQueue.HasInteractionOfType(GetInCar.Singleton))
                {
                    InteractionInstance instance;
                    // If the performer's GetInCar has left its queue, for example after being
                    // cancelled, a fresh one targeting the driver is queued on this tick; if the
                    // queue refuses it the loop ends.
                    PassportReturnHomeSituation returnHomeSituation = (base.InteractionDefinition as Definition).returnHomeSituation;
                    GetInCar.Definition definition2 = new GetInCar.Definition(returnHomeSituation);
                    instance = definition2.CreateInstance(this.mCar.Driver, this.mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    if (!this.mPerformer.InteractionQueue.Add(instance))
                    {
                        base.Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }

            protected override bool Run()
            {
                Definition definition = base.InteractionDefinition as Definition;
                // Any missing link from definition to situation, performer or car makes the
                // interaction fail before the car moves.
                if (((definition == null) || (definition.returnHomeSituation == null)) || ((definition.returnHomeSituation.Performer == null) || (definition.returnHomeSituation.Car == null)))
                {
                    return false;
                }
                if ((definition.returnHomeSituation.Car.Driver == null) || (definition.returnHomeSituation.Performer.LotCurrent == null))
                {
                    return false;
                }
                this.mCar = definition.returnHomeSituation.Car;
                this.mPerformer = definition.returnHomeSituation.Performer;
                Lot lotCurrent = this.mPerformer.LotCurrent;
                // The car first drives to the lot the performer stands on, with 10f passed as the
                // time bound; if that drive fails the interaction ends without queuing GetInCar.
                if ((this.mCar == null) || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(this.mCar, this.mCar.Driver, lotCurrent, 10f, true))
                {
                    return false;
                }
                GetInCar.Definition definition2 = new GetInCar.Definition(definition.returnHomeSituation);
                // GetInCar is created with the driver as target and the performer as actor, so the
                // performer is the one who boards.
                InteractionInstance pi = definition2.CreateInstance(this.mCar.Driver, this.mPerformer, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                if ((this.mPerformer.InteractionQueue == null) || !this.mPerformer.InteractionQueue.Add(pi))
                {
                    return false;
                }
                // DoLoop calls LoopDel repeatedly until an exit reason is set, either by LoopDel
                // itself or by GetInCar on the driver.
                bool flag = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopDel), base.mCurrentStateMachine);
                if (flag)
                {
                    // The exit reason that ended the loop is cleared so it does not stay on the
                    // driver during the drive away.
                    base.Actor.ClearExitReasons();
                    // The destination is the lot farthest from the pickup lot; this drive's result
                    // is not checked, so flag alone decides the return value.
                    CarNpcManager.Singleton.DriveToLotInCar(this.mCar, this.mCar.Driver, LotManager.GetFarthestLot(lotCurrent), false);
                }
                return flag;
            }
        }
    }
}
