/*
 * Runs a pizza delivery visit as a chain of child states that take turns as the current state:
 * WaitToRoute, then RouteToLot, then Waiting, then either HangAroundBeforeLeaving and Leave, or
 * Leave straight away. The parent situation holds the state they share: the service car, the pizza
 * box and the DeliveredPizza flag. The nested interactions drive the visit forward.
 * RouteToFrontDoor walks the worker to the door and offers the pizza to a household sim,
 * ReceivePizza hands it over and charges, and LeaveThePizza drops it on the floor when nobody took
 * it. Each state's alarms are removed in CleanUp when the state is replaced.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
    public class PizzaDeliverySituation : ServiceSituation
    {
        /// <summary>
        /// The car made in RouteToLot.Init, stored here so Leave can drive away in the same car.
        /// </summary>
        private CarService mCarService;
        /// <summary>
        /// Null until the worker finishes driving and OnDrove creates the box.
        /// </summary>
        public IPizzaBox PizzaBox;

        /// <summary>
        /// Set by ReceivePizza.Run before the hand-over and set back to false if the social fails
        /// to start. Waiting.TimeToLeave and Leave.Init both choose their path from it.
        /// </summary>
        public bool DeliveredPizza;
        public PizzaDeliverySituation()
        {
        }

        /// <summary>
        /// Maxes all motives and freezes decay of every motive except Social. It also blocks meta
        /// autonomy, hides socials and disables autonomy once, then enters WaitToRoute and
        /// schedules the outfit switch.
        /// </summary>
        public PizzaDeliverySituation(Service service, Lot lot, Sim worker, int cost) : base(service, lot, worker, cost)
		{
			
			worker.AssignRole(this);
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[]
			{
				CommodityKind.Social
			});

			Worker.Autonomy.AllowedToRunMetaAutonomy = false;
			Worker.SimDescription.ShowSocialsOnSim = false;
			// Later code calls DecrementAutonomyDisabled in HangAroundBeforeLeaving.Init,
			// Leave.Init and RestoreMotives.
			Worker.Autonomy.IncrementAutonomyDisabled();
			base.SetState(new PizzaDeliverySituation.WaitToRoute(this));
			base.ScheduleSwitchWorkerToServiceOutfit();
		}

        public override string NotEnoughFundsMessage()
        {
            return "Gameplay/Services/PizzaDelivery:NotEnoughFunds";
        }

        public override void SetToLeave()
        {
            base.SetState(new Leave(this));
        }

        /// <summary>
        /// Re-enables autonomy and socials and restores motives, then posts the leaving message and
        /// charges with no follow-up callback before ending the service.
        /// </summary>
        public override void SetToSocializing()
        {
            Worker.Autonomy.DecrementAutonomyDisabled();
            Worker.SimDescription.ShowSocialsOnSim = true;
            RestoreMotives();
            NPCLeavingMessage(LeavingReason.NPCJobDone);
            ChargeForService(null);
            EndService();
        }

        /// <summary>
        /// Adds an autonomy decrement on top of the base restore, so any caller of RestoreMotives
        /// also lowers the disabled count.
        /// </summary>
        public override void RestoreMotives()
        {
            base.RestoreMotives();
            Worker.Autonomy.DecrementAutonomyDisabled();
        }

        /// <summary>
        /// Detaches the worker from the service and clears mDestroyWorkerOnExit before exiting.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            mDestroyWorkerOnExit = false;
            Exit();
        }

        #region WaitToRoute
        
        /// <summary>
        /// First state: it only waits DelayBeforeArriving game hours before switching to
        /// RouteToLot.
        /// </summary>
        public class WaitToRoute : ChildSituation<PizzaDeliverySituation>
		{
            private AlarmHandle mAlarmHandle;
			private WaitToRoute()
			{
			}
			public WaitToRoute(PizzaDeliverySituation parent) : base(parent)
			{
			}

            public override void Init(PizzaDeliverySituation parent)
            {
                // The alarm is owned by the worker and deleted on reset. Its handle is kept so
                // CleanUp can cancel it if the state is replaced early.
                mAlarmHandle = AlarmManager.AddAlarm(PizzaDelivery.DelayBeforeArriving, TimeUnit.Hours, new AlarmTimerCallback(TimeToRoute), "PizzaDelivery waiting to route", AlarmType.DeleteOnReset, parent.Worker);
            }

            private void TimeToRoute()
            {
                Parent.SetState(new RouteToLot(Parent));
            }
            
			/// <summary>
			/// Removing the alarm here keeps TimeToRoute from firing after another state has
			/// already taken over.
			/// </summary>
			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}
		}

		#endregion
		#region RouteToLot

		/// <summary>
		/// Starts the service, creates a service car and forces the drive to the lot. Success, or a
		/// failure that still ends on the lot, leads to spawning the box and walking to the door.
		/// </summary>
		public class RouteToLot : ChildSituation<PizzaDeliverySituation>
		{
			private RouteToLot()
			{
			}

			public RouteToLot(PizzaDeliverySituation parent) : base(parent)
			{
			}

			public override void Init(PizzaDeliverySituation parent)
			{
                Sim worker = parent.Worker;
                parent.OnServiceStarting();
				// With no Lot nothing is forced, so the situation stays in this state.
				if (Lot != null)
				{
                    parent.mCarService = CarNpcManager.Singleton.CreateServiceCar(ServiceType.PizzaDelivery);
                    Parent.Car = parent.mCarService;
                    // True when the worker has no virtual home lot; passed as the first flag of
                    // the drive definition.
                    bool flag = worker.SimDescription.VirtualLotHome == null;
                    ForceSituationSpecificInteraction(Lot, worker, new DriveToLotInServiceCar.Definition(parent.mCarService, flag,false), null, new Callback(OnDrove), new Callback(OnDroveFailed));
				}
			}
            
			private void OnDrove(Sim actor, float x)
			{
                // The box is created outside the world, so it is added to the world before the
                // worker picks it up. If creation or the cast gives null, Exit is called and no
                // next state is set.
                Parent.PizzaBox = GlobalFunctions.CreateObjectOutOfWorld("FoodPizza") as IPizzaBox;
                    if (Parent.PizzaBox == null)
                    {
                        Exit();
                        return;
                    }
                Parent.PizzaBox.AddToWorld();
                CarrySystem.PickUpFromSimInventory(actor, Parent.PizzaBox, false);
                // The carrying posture meets the CarryingObject precondition that
                // PizzaDelivery_RouteToFrontDoor sets on its instances.
                actor.Posture = new SimCarryingObjectPosture(actor, Parent.PizzaBox);
					// Success and failure both call OnRoute, so Waiting follows whether or not the
					// door walk finished.
					ForceSituationSpecificInteraction(Lot, actor, PizzaDelivery_RouteToFrontDoor.Singleton, null, new Callback(OnRoute), new Callback(OnRoute), InteractionPriorityLevel.NonCriticalNPCBehavior);
                }

			private void OnDroveFailed(Sim actor, float x)
			{
				// A failed drive is still treated as arrival when the worker is already standing
				// on the target lot.
				if (actor.LotCurrent == Parent.Lot)
					{
                    OnDrove(actor, x);
                    return;
                }
                Exit();
            }

			private void OnRoute(Sim actor, float x)
			{
				Parent.SetState(new PizzaDeliverySituation.Waiting(Parent));
			}
		}

		#endregion

		#region Waiting

		/// <summary>
		/// Makes ReceivePizza available on the worker and gives the household ServiceLength game
		/// hours to take the pizza.
		/// </summary>
		public class Waiting : ChildSituation<PizzaDeliverySituation>
		{
			private AlarmHandle mHandle;

			private Waiting()
			{
			}

			public Waiting(PizzaDeliverySituation parent) : base(parent)
			{
			}

			public override void Init(PizzaDeliverySituation parent)
			{
				parent.Worker.AddInteraction(ReceivePizza.Singleton, true);
                // Unlike the other alarms in this file, this one is always persisted.
                mHandle = AlarmManager.AddAlarm(PizzaDelivery.ServiceLength, TimeUnit.Hours, new AlarmTimerCallback(TimeToLeave), "Time for pizza guy to leave", AlarmType.AlwaysPersisted, parent.Worker);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mHandle);
				base.CleanUp();
			}
            
			/// <summary>
			/// With no delivery the worker leaves and drops the pizza. After a delivery the alarm
			/// is re-armed for another ServiceLength, because ReceivePizza's charge callback moves
			/// the situation to HangAroundBeforeLeaving, whose switch runs this state's CleanUp.
			/// </summary>
			private void TimeToLeave()
			{
				if (!Parent.DeliveredPizza)
					{
						Parent.SetState(new Leave(Parent));
                    return;
                }
				AlarmManager.RemoveAlarm(this.mHandle);
				this.mHandle = AlarmManager.AddAlarm(PizzaDelivery.ServiceLength, TimeUnit.Hours, new AlarmTimerCallback(TimeToLeave), "Time for pizza guy to leave", AlarmType.AlwaysPersisted, Parent.Worker);
			}
		}
		#endregion

        #region HangAroundBeforeLeaving

        /// <summary>
        /// Entered once the pizza is paid for. It re-enables autonomy and socials so household sims
        /// can chat, then leaves after DelayBeforeLeaving hours.
        /// </summary>
        public class HangAroundBeforeLeaving : ChildSituation<PizzaDeliverySituation>
		{
			AlarmHandle mAlarmHandle;

			private HangAroundBeforeLeaving()
			{
			}

			public HangAroundBeforeLeaving(PizzaDeliverySituation parent) : base(parent)
			{
			}
            
			public override void Init(PizzaDeliverySituation parent)
			{
                base.Parent.Worker.Autonomy.DecrementAutonomyDisabled();
                parent.Worker.SimDescription.ShowSocialsOnSim = true;
				mAlarmHandle = AlarmManager.AddAlarm(PizzaDelivery.DelayBeforeLeaving, TimeUnit.Hours, new AlarmTimerCallback(TimeToRoute), "PizzaDelivery waiting to leave", AlarmType.DeleteOnReset, parent.Worker);
			}

            private void TimeToRoute()
			{
				Parent.SetState(new Leave(Parent));
                }

            protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

            /// <summary>
            /// Keeps at least Repairman.ExtraWaitTimeAfterSocializing hours on the alarm after a
            /// social. With an extra of 2 and 0.5 hours left, 1.5 is passed to UpdateAlarmTime;
            /// with 3 hours left nothing changes.
            /// </summary>
            public override void OnSocializedWith(Sim sim)
			{
				float timeLeft = AlarmManager.GetTimeLeft(mAlarmHandle, TimeUnit.Hours);
				if (timeLeft < Repairman.ExtraWaitTimeAfterSocializing)
				{
					float delay = Repairman.ExtraWaitTimeAfterSocializing - timeLeft;
					AlarmManager.UpdateAlarmTime(mAlarmHandle, delay, TimeUnit.Hours);
				}
			}
		}

		#endregion

		#region Leave

        /// <summary>
        /// Final state. An undelivered pizza is pulled from offer, dropped, announced and charged
        /// before driving away; a delivered one goes straight to driving away.
        /// </summary>
        public class Leave : ChildSituation<PizzaDeliverySituation>
		{
			public Leave()
			{
			}

			public Leave(PizzaDeliverySituation parent) : base(parent)
			{
			}

			public override void Init(PizzaDeliverySituation parent)
			{
                base.Parent.Worker.Autonomy.DecrementAutonomyDisabled();
				if (!parent.DeliveredPizza)
				{
					Parent.Worker.RemoveInteractionByType(ReceivePizza.Singleton);
					// Both callbacks are LeftThePizza, so the message and charge happen whether or
					// not the drop succeeds.
					ForceSituationSpecificInteraction(parent.PizzaBox, parent.Worker, LeaveThePizza.Singleton, null, new Callback(LeftThePizza), new Callback(LeftThePizza));
				}
				else
				{
                    // Called directly with a zero value because the payment was already made in
                    // ReceivePizza.
                    OnServiceDone(parent.Worker, 0f);
				}
			}

			private void LeftThePizza(Sim actor, float x)
			{
                Parent.NPCLeavingMessage(LeavingReason.NPCJobDone);
                Parent.ChargeForService(new Callback(OnServiceDone));
			}

			private void OnServiceDone(Sim actor, float x)
			{
				// Uses the car stored by RouteToLot; Exit follows whether the drive succeeds or
				// fails.
				ForceSituationSpecificInteraction(Lot, Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.mCarService), null, new Callback(OnRoute), new Callback(OnRouteFailed));
			}

            private void OnRoute(Sim actor, float x)
			{
				Exit();
			}

            private void OnRouteFailed(Sim actor, float x)
			{
				Exit();
			}
		}

		#endregion

		#region PizzaDelivery_RouteToFrontDoor
        /// <summary>
        /// Forced on the worker with the lot as target. It routes to the front door or mailbox,
        /// rings the bell when a door is found, then forces ReceivePizza from the chosen household
        /// sim toward the worker. It returns false only when routing fails.
        /// </summary>
        public class PizzaDelivery_RouteToFrontDoor : Interaction<Sim, Lot>
        {
            public static readonly InteractionDefinition Singleton = new PizzaDelivery_RouteToFrontDoor.Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Lot, PizzaDelivery_RouteToFrontDoor>
            {
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    InteractionInstance result = base.CreateInstance(ref parameters);
                    // The worker must be in a CarryingObject posture, so the box stays in hand
                    // while routing.
                    PosturePreconditionSetData preconData = new PosturePreconditionSetData(CommodityKind.CarryingObject, 1f);
                    PosturePreconditionOptionsData preconOptions = new PosturePreconditionOptionsData();
                    preconOptions.AddOption(preconData);
                    result.PosturePreconditions = new PreconditionOptions(preconOptions);
                    return result;
                }
                
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                
                protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
                {
                    return PizzaDelivery_RouteToFrontDoor.LocalizeString("WalkToFrontDoorToDeliverPizza", new object[0]);
                }
            }

            private const string sLocalizationKey = "Gameplay/Services/PizzaDeliverySituation/PizzaDelivery_RouteToFrontDoor";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Services/PizzaDeliverySituation/PizzaDelivery_RouteToFrontDoor" + ":" + name, parameters);
            }
            
            protected override bool Run()
            {
                Door door=null;
                bool result = false;
                Sim pizzaCustomer = this.Actor;
                // The routing call may leave door null, which is why it is checked before ringing.
                result = this.Target.RouteToFrontDoorOrMailbox(this.Actor, Sim.MinDistanceFromDoorWhenVisiting, Sim.MaxDistanceFromDoorWhenVisiting, ref door, true, true, null, Service.kMaxDistanceToRouteFromServiceCarToLotWithoutTeleporting);
                if (result)
                {
                    if (door != null)
                    {
                        door.RingBell();
                    }


                Sim simForPizza = this.FindSimForPizza(pizzaCustomer);
                    if (simForPizza != null)
                    {
                        // The worker's own service situation forces the hand-over, with the chosen
                        // sim as actor and the worker as target.
                        Situation situation = ServiceSituation.FindServiceSituationInvolving(pizzaCustomer);
                        if (situation != null)
                        {
                            situation.ForceSituationSpecificInteraction(pizzaCustomer, simForPizza, new ReceivePizza.Definition(), null, null, null);
                        }
                    }
                    // Played after a successful route whether or not a receiver was found.
                    Actor.PlayReaction(ReactionTypes.Bored, ReactionSpeed.Immediate);
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// Picks, among household sims who are at home, awake and child or older, the one whose
            /// current interaction has the lowest priority. No interaction counts as Zero, and ties
            /// go to the nearest sim. For example, an idle sim 10 m away beats a busy sim 2 m away.
            /// A sim running above ESRB priority is never chosen. It returns null when there is no
            /// lot, no household or no match.
            /// </summary>
            private Sim FindSimForPizza(Sim pizzaGuy)
            {
                Sim result = null;
                // Large starting distance so the first sim at the starting priority always wins
                // the distance tie-break.
                float num = 500000f;
                InteractionPriorityLevel interactionPriorityLevel = InteractionPriorityLevel.ESRB;
                Lot lotCurrent = pizzaGuy.LotCurrent;
                if (lotCurrent != null)
                {
                    Household household = lotCurrent.Household;
                    if (household != null)
                    {
                        foreach (Sim current in household.Sims)
                        {
                            if (current.IsAtHome && !current.IsSleeping && current.SimDescription.ChildOrAbove)
                            {
                                InteractionInstance currentInteraction = current.InteractionQueue.GetCurrentInteraction();
                                InteractionPriorityLevel interactionPriorityLevel2 = (currentInteraction == null) ? InteractionPriorityLevel.Zero : currentInteraction.GetPriority().Level;
                                float distanceToObject = current.GetDistanceToObject(pizzaGuy);
                                if (interactionPriorityLevel2 < interactionPriorityLevel)
                                {
                                    num = distanceToObject;
                                    interactionPriorityLevel = interactionPriorityLevel2;
                                    result = current;
                                }
                                else if (interactionPriorityLevel2 == interactionPriorityLevel && distanceToObject < num)
                                {
                                    num = distanceToObject;
                                    interactionPriorityLevel = interactionPriorityLevel2;
                                    result = current;
                                }
                            }
                        }
                    }
                }
                return result;
            }
        }
		#endregion
		#region ReceivePizza

        /// <summary>
        /// Run by the household sim (Actor) on the delivery worker (Target).
        /// </summary>
        public class ReceivePizza : SocialInteraction
        {
            public static readonly InteractionDefinition Singleton = new ReceivePizza.Definition();

            public sealed class Definition : InteractionDefinition<Sim, Sim, ReceivePizza>
            {
                /// <summary>
                /// The target must be in a pizza delivery situation and hold a pizza box in the
                /// right hand. The actor must either be socializing on that lot or belong to the
                /// household that owns it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    PizzaDeliverySituation pizzaDeliverySituation = ServiceSituation.FindServiceSituationInvolving(target) as PizzaDeliverySituation;
                    if (pizzaDeliverySituation == null)
                    {
                        return false;
                    }
                    if (!(target.GetObjectInRightHand() is IPizzaBox))
                    {
                        return false;
                    }
                    return (a.LotCurrent == pizzaDeliverySituation.Lot && VisitSituation.IsSocializing(a)) || a.HouseholdOwnsResidentialLot(pizzaDeliverySituation.Lot);
                }
            }

            public sealed class HandOverPizzaDef : SocialInteractionB.Definition
            {
                public HandOverPizzaDef(string key, string name, bool allowCarryChild) : base(key, name, allowCarryChild)
                {
                }

                public HandOverPizzaDef()
                {
                }
            }

            private const string sLocalizationKey = "Gameplay/Services/PizzaDeliverySituation/ReceivePizza";
            private PizzaDeliverySituation mSituation;
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Services/PizzaDeliverySituation/ReceivePizza" + ":" + name, parameters);
            }
            
            protected override bool Run()
            {
                mSituation = ServiceSituation.FindServiceSituationInvolving(Target) as PizzaDeliverySituation;
                if (mSituation == null)
                {
                    return false;
                }
                // Set before the social starts and reset with the interaction restored if it
                // fails, so a failed hand-over lets the sim try again.
                mSituation.DeliveredPizza = true;
                // Taken off the worker so no second sim can queue a hand-over.
                Target.RemoveInteractionByType(Singleton);
                Actor.SynchronizationLevel = Sim.SyncLevel.NotStarted;
                Target.SynchronizationLevel = Sim.SyncLevel.NotStarted;

                // BeginSocialInteraction has to succeed before the animation runs; otherwise every
                // earlier change is undone.
                if (!BeginSocialInteraction(new HandOverPizzaDef(null, LocalizeString("HandOverThePizza", new object[0]), false), true, 1.25f, false))
                {
                    Target.AddInteraction(Singleton);
                    Actor.ClearSynchronizationData();
                    Target.ClearSynchronizationData();
                    mSituation.DeliveredPizza = false;
                    return false;
                }
                else
                {
                    RunDeliveryAnimation();
                }

                // The actor now holds the box, so the worker's use, carry state and posture are
                // cleared.
                mSituation.PizzaBox.RemoveFromUseList(Target);
                Target.CarryStateMachine = null;
                Target.Posture = null;
                Actor.ClearSynchronizationData();
                Target.ClearSynchronizationData();
                // A receiver who stepped off the lot is routed back into it before serving.
                if (Actor.LotCurrent != mSituation.Lot)
                {
                    Route route = Actor.CreateRoute();
                    mSituation.Lot.PlanRouteIntoLot(route,true,Actor);
                    Actor.DoRoute(route);
                }
                // Continues the actor into the box's serve interaction.
                Actor.InteractionQueue.PushAsContinuation(mSituation.PizzaBox.GetServeInteractionDefinition(), mSituation.PizzaBox, false);
                mSituation.NPCLeavingMessage(LeavingReason.NPCJobDone);
                // Payment completes asynchronously; its callback moves the situation on to
                // HangAroundBeforeLeaving.
                mSituation.ChargeForService(new Callback(OnServiceDone));
                return true;
            }
            private void OnServiceDone(Sim actor, float x)
            {
                mSituation.SetState(new PizzaDeliverySituation.HangAroundBeforeLeaving(mSituation));
            }
            /// <summary>
            /// Plays the shared hand-over clip with the worker as "x", the receiver as "y" and the
            /// box as a third actor. Only the box's exit request waits, and the actor then takes
            /// the box into a holding carry.
            /// </summary>
            private void RunDeliveryAnimation()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(Target, "pizza_delivery");
                stateMachineClient.SetActor("x", Target);
                stateMachineClient.SetActor("y", Actor);
                stateMachineClient.SetActor("pizzabox", mSituation.PizzaBox);
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.EnterState("y", "Enter");
                stateMachineClient.EnterState("pizzabox", "Enter");
                stateMachineClient.RequestState(false, "x", "Exit");
                stateMachineClient.RequestState(false, "y", "Exit");
                stateMachineClient.RequestState(true, "pizzabox", "Exit");
                stateMachineClient.Dispose();
                stateMachineClient = null;
                CarrySystem.EnterWhileHolding(Actor, mSituation.PizzaBox);
            }
        }

        #endregion


		#region LeaveThePizza

        /// <summary>
        /// Clears the worker's posture and puts the carried box on the floor; its test accepts
        /// every case.
        /// </summary>
        private sealed class LeaveThePizza : Interaction<Sim, IPizzaBox>
        {
            public static readonly InteractionDefinition Singleton = new LeaveThePizza.Definition();
            private sealed class Definition : InteractionDefinition<Sim, IPizzaBox, LeaveThePizza>
            {
                protected override bool Test(Sim a, IPizzaBox target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            protected override bool Run()
            {
                Actor.Posture = null;
                CarrySystem.PutDownOnFloor(Actor);
                return true;
            }
        }

        #endregion
    }
}
