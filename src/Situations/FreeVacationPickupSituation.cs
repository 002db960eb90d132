/*
 * Sends an NPC taxi to collect a group of adults on behalf of a ParentsLeavingTownSituation. The
 * constructor gives each adult this role and enters CreateCarAndRoute. That state creates the taxi
 * and forces GoToAdultsLot on its driver. GoToAdultsLot drives to the first adult's home lot,
 * starts the pickup alarm, queues GetInCar for every adult and waits until the passenger count
 * reaches the adult count before driving away. The situation exits when the alarm fires, when the
 * driver is deleted or when the state finishes. Dispose then follows one of two paths, chosen by
 * ParentSituationIsCancelled. If the parent was cancelled, the passengers are put back into the
 * world. Otherwise the adults' inventories and trait chips are saved into the parent's static
 * tables and the adults are destroyed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Situations
{
    public class FreeVacationPickupSituation : RootSituation
    {
        /// <summary>
        /// StartPickupAlarm measures this in TimeUnit.Minutes, counting from when the taxi arrives.
        /// </summary>
        private static float kPickupMaxTime = 60f;

        /// <summary>
        /// The constructor keeps the caller's list by reference. GoToAdultsLot reads it, with
        /// element 0 giving the destination, and Dispose may remove dying adults from it or set it
        /// to null.
        /// </summary>
        public List<Sim> Adults;
        /// <summary>
        /// CreateCarAndRoute.Init sets this. GetInCar and GoToAdultsLot reach it through the
        /// situation stored in their definitions.
        /// </summary>
        public CarNpcWithNpcDriver Car;
        /// <summary>
        /// kInvalidHandle means no alarm is pending. StartPickupAlarm, the alarm callback and
        /// Dispose all keep to this rule.
        /// </summary>
        private AlarmHandle mPickupAlarm = AlarmHandle.kInvalidHandle;
        private ParentsLeavingTownSituation mParentSituation;

        /// <summary>
        /// Dispose reads this to choose between restoring the passengers and removing the adults.
        /// GetInCar reads it to decide whether a failed route should end boarding.
        /// </summary>
        public bool ParentSituationIsCancelled;

        private FreeVacationPickupSituation()
        {
        }

        private FreeVacationPickupSituation(Lot lot, List<Sim> adults, ParentsLeavingTownSituation parentSituation)
            : base(lot)
        {
            // Each adult takes this situation as its role before the list is stored.
            IEnumerator<Sim> enumerator = adults.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Sim current = enumerator.Current;
                current.AssignRole(this);
            }
            Adults = adults;
            mParentSituation = parentSituation;
            // Entering the child state right away means the taxi is created during construction.
            SetState(new CreateCarAndRoute(this));
        }

        public static FreeVacationPickupSituation Create(Lot lot, List<Sim> adults, ParentsLeavingTownSituation parentSituation)
        {
            return new FreeVacationPickupSituation(lot, adults, parentSituation);
        }

        public void StartPickupAlarm()
        {
            // Any pending alarm is removed first, so re-arming never leaves two alarms running.
            if (mPickupAlarm != AlarmHandle.kInvalidHandle)
            {
                Lot.RemoveAlarm(mPickupAlarm);
            }
            mPickupAlarm = Lot.AddAlarm(kPickupMaxTime, TimeUnit.Minutes, OnMaxPickupTimeCallback, "Pickup the Parents", AlarmType.AlwaysPersisted);
        }

        protected override void CleanUp()
        {
            // Before the base cleanup, each adult's boarding interactions and the Wait pushed by
            // GetInCar are cancelled.
            IEnumerator<Sim> enumerator = Adults.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Sim current = enumerator.Current;
                current.InteractionQueue.CancelAllInteractionsByType(GetInCar.Singleton);
                current.InteractionQueue.CancelAllInteractionsByType(GetInCarPassenger.Singleton);
                current.InteractionQueue.CancelAllInteractionsByType(PoliceSituation.Wait.Singleton);
            }
            base.CleanUp();
        }

        private void OnMaxPickupTimeCallback()
        {
            // The handle is reset before Exit so that Dispose won't try to remove an alarm that
            // has already fired.
            mPickupAlarm = AlarmHandle.kInvalidHandle;
            Exit();
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // The situation ends if no taxi was ever created or if the deleted participant is the
            // driver. Deleting anyone else is ignored.
            if ((Car == null) || (participant == Car.Driver))
            {
                Exit();
            }
        }

        public override void Dispose()
        {
            if (mPickupAlarm != AlarmHandle.kInvalidHandle)
            {
                Lot.RemoveAlarm(mPickupAlarm);
                mPickupAlarm = AlarmHandle.kInvalidHandle;
            }
            // Cancelled path: every passenger is taken out, unparented, moved to a safe spot and
            // reset, and then the taxi is destroyed.
            if (ParentSituationIsCancelled)
            {
                if (Car != null)
                {
                    IEnumerator<Sim> enumerator = ((IEnumerable<Sim>)Car.Passengers).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Sim current = enumerator.Current;
                        Car.GetOut(current);
                        current.UnParent();
                        current.AttemptToPutInSafeLocation(true);
                        current.SetObjectToReset();
                    }
                    Car.Destroy();
                    Car = null;
                }
                // Each adult's Wait is cancelled, and Adults is then set to null, so nothing may
                // read it after this path.
                IEnumerator<Sim> enumerator2 = Adults.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    Sim current2 = enumerator2.Current;
                    current2.InteractionQueue.CancelInteractionByType(PoliceSituation.Wait.Singleton);
                }
                Adults = null;
            }
            else
            {
                // Normal path: adults are handled only when a taxi exists.
                // ParentsAreGettingPickedUp is cleared either way.
                if (Car != null)
                {
                    // Control moves to the first active household sim that isn't one of the
                    // leaving adults, before those adults are destroyed.
                    IEnumerator<Sim> enumerator3 = Household.ActiveHousehold.Sims.GetEnumerator();
                    while (enumerator3.MoveNext())
                    {
                        Sim current3 = enumerator3.Current;
                        if (!Adults.Contains(current3))
                        {
                            PlumbBob.SelectActor(current3);
                            break;
                        }
                    }
                    List<Sim> list = null;
                    IEnumerator<Sim> enumerator4 = Adults.GetEnumerator();
                    while (enumerator4.MoveNext())
                    {
                        Sim current4 = enumerator4.Current;
                        // Dying adults are collected into a separate list rather than removed
                        // here, because Adults can't be changed while it is being enumerated.
                        if (current4.IsDying())
                        {
                            if (list == null)
                            {
                                list = new List<Sim>();
                            }
                            list.Add(current4);
                        }
                        else
                        {
                            ulong simDescriptionId = current4.SimDescription.SimDescriptionId;
                            // The inventory is stored only when the parent already holds an entry
                            // for this description id. The stored list replaces the old value.
                            if (ParentsLeavingTownSituation.sAdultsInventories.ContainsKey(simDescriptionId))
                            {
                                ParentsLeavingTownSituation.sAdultsInventories[simDescriptionId] = current4.Inventory.DestroyInventoryAndStoreInList();
                            }
                            // For bots that already have an entry, a new chip is created from each
                            // chip's name and slot, and the new list replaces the stored value.
                            if (current4.IsEP11Bot && ParentsLeavingTownSituation.sAdultBotsTraitChips.ContainsKey(simDescriptionId))
                            {
                                List<TraitChip> list2 = new List<TraitChip>();
                                IEnumerator<TraitChip> enumerator5 = current4.SimDescription.TraitChipManager.List.GetEnumerator();
                                while (enumerator5.MoveNext())
                                {
                                    TraitChip current5 = enumerator5.Current;
                                    TraitChip item = TraitChipManager.CreateTraitChip(current5.TraitChipName);
                                    item.TraitChipSlot = current5.TraitChipSlot;
                                    list2.Add(item);
                                }
                                ParentsLeavingTownSituation.sAdultBotsTraitChips[simDescriptionId] = list2;
                            }
                            // The adult is destroyed only after its inventory and chips have been
                            // captured above.
                            current4.Destroy();
                        }
                    }
                    if (list != null)
                    {
                        IEnumerator<Sim> enumerator6 = list.GetEnumerator();
                        while (enumerator6.MoveNext())
                        {
                            Sim current6 = enumerator6.Current;
                            // Each dying adult is removed from both the parent's pending list and
                            // Adults once the enumeration has ended.
                            mParentSituation.RemoveFromAdultsBeforeLeaving(current6);
                            Adults.Remove(current6);
                        }
                    }
                    Car.Destroy();
                    Car = null;
                }
                mParentSituation.ParentsAreGettingPickedUp = false;
            }
            base.Dispose();
        }

        private class CreateCarAndRoute : ChildSituation<FreeVacationPickupSituation>
        {
            protected CreateCarAndRoute()
            {
            }

            public CreateCarAndRoute(FreeVacationPickupSituation parent)
                : base(parent)
            {
            }

            public override void Init(FreeVacationPickupSituation parent)
            {
                // If no taxi can be created, the child state exits at once.
                CarNpcWithNpcDriver car = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Taxi);
                if (car != null)
                {
                    Parent.Car = car;
                    Sim driver = car.Driver;
                    // The driver takes the role so that OnParticipantDeleted is called when the
                    // driver is deleted.
                    driver.AssignRole(parent);
                    // GoToAdultsLot is forced on the driver at High priority. Both OnCompletion
                    // and OnFailure exit this state.
                    base.ForceSituationSpecificInteraction(driver, driver, new GoToAdultsLot.Definition(Parent), null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.High));
                }
                else
                {
                    Exit();
                }
            }

            private void OnCompletion(Sim actor, float x)
            {
                Exit();
            }

            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        /// <summary>
        /// Run by each adult to board the taxi. It ends by pushing a Wait so the adult stays seated
        /// until the situation cancels it.
        /// </summary>
        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public FreeVacationPickupSituation pickUpSituation;

                public Definition()
                {
                }

                public Definition(FreeVacationPickupSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Situations/TeenParty/ParentsOutOfTown/OutOfTown:InteractionName", new object[]
                    {
                        a,
                        a
                    });
                }

                /// <summary>
                /// No conditions are checked. The interaction is always available once it is
                /// queued.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// This Singleton carries no situation. GoToAdultsLot queues instances from a
            /// definition that holds the situation, and CleanUp uses this Singleton to cancel them
            /// by type.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new GetInCar.Definition();

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                CarNpcWithNpcDriver car = definition.pickUpSituation.Car;
                // When routing fails, the adult is placed straight into the car, unless the parent
                // situation was cancelled, in which case boarding fails.
                if (!car.RouteToAndGetIn(Actor, false))
                {
                    if (definition.pickUpSituation.ParentSituationIsCancelled)
                    {
                        return false;
                    }
                    car.PutInPassenger(Actor);
                }
                // If the adult was interrupted with a Default exit reason, the adult gets out
                // again and the interaction fails.
                if (Actor.HasExitReason(ExitReason.Default))
                {
                    car.GetOut(Actor);
                    return false;
                }
                // Wait is pushed as a continuation at MaxDeath priority to keep the adult in the
                // car. CleanUp and Dispose cancel it by type.
                InteractionInstance instance = PoliceSituation.Wait.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                return Actor.InteractionQueue.PushAsContinuation(instance, true);
            }
        }

        public sealed class GoToAdultsLot : Interaction<Sim, IGameObject>
        {
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToAdultsLot>
            {
                public FreeVacationPickupSituation pickUpSituation;

                public Definition()
                {
                }

                public Definition(FreeVacationPickupSituation situation)
                {
                    pickUpSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Situations/TeenParty/ParentsOutOfTown/OutOfTown:PickupParents", new object[]
                    {
                        a,
                        a
                    });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new GoToAdultsLot.Definition();

            /// <summary>
            /// These are cached from the definition in Run so that LoopDel can compare them.
            /// </summary>
            private List<Sim> mAdults;
            private CarNpcWithNpcDriver mCar;

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                mCar = definition.pickUpSituation.Car;
                mAdults = definition.pickUpSituation.Adults;
                // The destination is the home lot of the first adult, so the list must contain at
                // least one sim.
                Lot lotHome = mAdults[0].LotHome;
                // Pickup starts only if the taxi exists and the drive succeeds. Otherwise Run
                // returns false without queuing anything.
                if ((mCar != null) && CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(mCar, mCar.Driver, lotHome, 10f, true))
                {
                    // The alarm starts on arrival, so kPickupMaxTime limits the wait at the lot
                    // and not the drive.
                    definition.pickUpSituation.StartPickupAlarm();
                    GetInCar.Definition definition2 = new FreeVacationPickupSituation.GetInCar.Definition(definition.pickUpSituation);
                    foreach (Sim current in mAdults)
                    {
                        InteractionInstance instance = definition2.CreateInstance(current, current, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                        // If any adult's queue refuses, Run fails at once. Adults queued earlier
                        // keep their GetInCar.
                        if (!current.InteractionQueue.Add(instance))
                        {
                            return false;
                        }
                    }
                    // The loop calls LoopDel repeatedly until an exit reason matching
                    // ExitReason.Default is set. LoopDel sets Finished once everyone has boarded.
                    bool flag = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                    if (flag)
                    {
                        // The Finished reason set by LoopDel is cleared before the driver drives
                        // away toward the driver's own home lot.
                        Actor.ClearExitReasons();
                        CarNpcManager.Singleton.DriveAwayInNpcCar(mCar, mCar.Driver, Actor.LotHome);
                    }
                    return flag;
                }
                return false;
            }

            private void LoopDel(SimIFace.StateMachineClient smc, LoopData ld)
            {
                // Example: with 3 adults, looping continues while there are 2 passengers and ends
                // when there are 3.
                if (mCar.Passengers.Length >= mAdults.Count)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }
    }
}
