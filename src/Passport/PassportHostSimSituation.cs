/*
 * Runs a situation that brings a performer Sim to the player's home in a limo driven by an NPC.
 * The constructor gives the performer this situation's role and enters CreateCarAndRoute, which
 * spawns the car and driver and forces EnterHostsWorld on the driver. That interaction seats the
 * performer, teleports the car to the lot farthest from the active household's home, loops until
 * done, then drives home. On completion the performer gets out and the child state exits; on
 * failure it just exits. The parent owns the car and destroys it in Dispose.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Passport
{
    public class PassportHostSimSituation : RootSituation
    {
        /// <summary>
        /// The Sim being delivered; set in the private constructor, so the public parameterless one
        /// leaves it null.
        /// </summary>
        public Sim Performer;

        /// <summary>
        /// Set by CreateCarAndRoute.Init and stays null when no car could be created.
        /// </summary>
        public CarNpcWithNpcDriver Car;

        public PassportHostSimSituation()
        {
        }

        private PassportHostSimSituation(Lot lot, Sim performer)
            : base(lot)
        {
            performer.AssignRole(this);
            Performer = performer;
            SetState(new CreateCarAndRoute(this));
        }

        public static PassportHostSimSituation Create(Lot lot, Sim performer)
        {
            return new PassportHostSimSituation(lot, performer);
        }

        /// <summary>
        /// While there is no car, any participant deletion ends the situation; once a car exists,
        /// only the driver's deletion does.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (Car == null || participant == Car.Driver)
            {
                Exit();
            }
        }

        public override void Dispose()
        {
            // Car is cleared after destruction, so a second Dispose skips it.
            if (Car != null)
            {
                Car.Destroy();
                Car = null;
            }
            base.Dispose();
        }

        private class CreateCarAndRoute : ChildSituation<PassportHostSimSituation>
        {

            protected CreateCarAndRoute()
            {
            }

            public CreateCarAndRoute(PassportHostSimSituation parent)
                : base(parent)
            {
            }

            public override void Init(PassportHostSimSituation parent)
            {
                // If no limo can be created, this state exits at once.
                CarNpcWithNpcDriver carNpcWithNpcDriver = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Limo);
                if (carNpcWithNpcDriver != null)
                {
                    Parent.Car = carNpcWithNpcDriver;
                    Sim driver = carNpcWithNpcDriver.Driver;
                    driver.AssignRole(parent);
                    // The driver runs EnterHostsWorld on itself at high priority. The definition
                    // carries the parent, so the interaction can reach Car and Performer.
                    base.ForceSituationSpecificInteraction(driver, driver, new EnterHostsWorld.Definition(Parent), null, new Callback(OnCompletion),
                                    new Callback(OnFailure), new InteractionPriority(InteractionPriorityLevel.High));
                }
                else
                {
                    Exit();
                }
            }

            private void OnCompletion(Sim actor, float x)
            {
                Sim performer = Parent.Performer;
                // The performer was placed in the car as a passenger, so it is taken out here when
                // the driver's interaction completes.
                Parent.Car.GetOut(performer);
                Exit();
            }

            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        public sealed class EnterHostsWorld : Interaction<Sim, IGameObject>
        {
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, EnterHostsWorld>
            {
                public PassportHostSimSituation hostSituation;

                public Definition()
                { }
                public Definition(PassportHostSimSituation situation)
                {
                    hostSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:PickUpPerformerInteractionName", a, a);
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private Sim mPerformer;

            private CarNpcWithNpcDriver mCar;

            /// <summary>
            /// Seats the performer directly and moves the car to the farthest lot. It then loops
            /// until LoopDel adds Finished, and only after a successful loop drives back to the
            /// active household's home lot.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                mCar = definition.hostSituation.Car;
                mPerformer = definition.hostSituation.Performer;
                Lot farthestLot = LotManager.GetFarthestLot(Household.ActiveHousehold.LotHome);
                Lot lotHome = Household.ActiveHousehold.LotHome;
                mCar.PutInPassenger(mPerformer);
                if (mCar != null)
                {
                    CarNpcManager.Singleton.TeleportCarToLot(mCar, mCar.Driver, farthestLot);
                }
                bool result = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                if (result)
                {
                    // Clears the Finished reason that ended the loop before the drive home starts.
                    Actor.ClearExitReasons();
                    CarNpcManager.Singleton.DriveToLotInCar(mCar, mCar.Driver, lotHome, false);
                }
                return result;
            }

            private void LoopDel(StateMachineClient smc, LoopData ld)
            {
                // The loop ends once the car holds more than one passenger, or the performer is
                // null or destroyed.
                if (mCar.Passengers.Length > 1 || mPerformer == null || mPerformer.HasBeenDestroyed)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    mPerformer.InteractionQueue.HasInteractionOfType(GetInCar.Singleton);
                }
            }
        }

        /// <summary>
        /// Routes the actor into the host car, or places it there directly when routing fails. It
        /// then pushes a non-cancellable wait as a continuation. When that push succeeds, Finished
        /// is added to the driver, which ends the driver's EnterHostsWorld loop.
        /// </summary>
        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public PassportHostSimSituation hostSituation;

                public Definition()
                { }
                public Definition(PassportHostSimSituation situation)
                {
                    hostSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Passport/Passport:GetInCarInteractionName", a, a);
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("Broadcaster for reacting to the Sim leaving for boarding school.")]
            private static ReactionBroadcasterParams kLeaveForAnotherWorldBroadcasterParams = new ReactionBroadcasterParams();

            private ReactionBroadcaster mLeaveForAnotherWorldBroadcaster;

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                CarNpcWithNpcDriver mCar = definition.hostSituation.Car;
                // The broadcaster lives for the length of this interaction and is disposed in
                // Cleanup.
                mLeaveForAnotherWorldBroadcaster = new ReactionBroadcaster(Actor, kLeaveForAnotherWorldBroadcasterParams, OnEnterCallback);
                if (!mCar.RouteToAndGetIn(Actor, false))
                {
                    mCar.PutInPassenger(Actor);
                }
                InteractionInstance interaction = PoliceSituation.Wait.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), isAutonomous: false, cancellableByPlayer: false);
                if (Actor.InteractionQueue.PushAsContinuation(interaction, true))
                {
                    mCar.Driver.AddExitReason(ExitReason.Finished);
                    return true;
                }
                return false;
            }

            public override void Cleanup()
            {
                if (mLeaveForAnotherWorldBroadcaster != null)
                {
                    mLeaveForAnotherWorldBroadcaster.Dispose();
                }
                base.Cleanup();
            }

            private void OnEnterCallback(Sim s, ReactionBroadcaster rb)
            {
            }
        }
    }

}
