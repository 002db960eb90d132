/*
 * Runs a police visit to a caught sim as a chain of states. Each nested ChildSituation replaces
 * the previous one through SetState. CreateCopAndRoute takes a free officer from the police pool,
 * creates a service car and drives to the culprit. A culprit found on their home lot is lectured
 * and fined. A culprit found elsewhere is arrested, put in the car, driven home and then fined.
 * Both paths end in RideOffIntoTheSunset, which shows a notification and drives the cop away. The
 * states share the parent's Cop, CopCar, SimToArrest, FineAmount and TNSName, and the parent
 * destroys the car when disposed.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Root situation that owns the shared state read by every nested state and interaction; the
    /// states reach it through Parent or the Init argument, and the interactions reach it through
    /// their Definition.
    /// </summary>
    public class CaughtSituation : RootSituation
    {
        /// <summary>
        /// Factory for the public entry point; the constructor it calls already sets the first
        /// state, so creating the situation starts the whole chain.
        /// </summary>
        public static CaughtSituation Create(Lot lot, Sim streaker, TNSNames tnsName)
        {
            return new CaughtSituation(lot, streaker, tnsName);
        }

        /// <summary>
        /// Collects every pool member that Police does not report as assigned and returns one at
        /// random; it returns null when Police.Instance is null, the pool is empty, or every member
        /// is assigned.
        /// </summary>
        public static SimDescription CreateNewCopFromPool()
        {
            List<SimDescription> list = new List<SimDescription>();
            Police instance = Police.Instance;
            if (instance != null)
            {
                foreach (SimDescription current in instance.Pool)
                {
                    if (!Police.Instance.IsServiceAssigned(current))
                    {
                        list.Add(current);
                    }
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList(list);
            }
            return null;
        }

        /// <summary>
        /// Only losing the cop ends the situation early, because every later state needs it;
        /// deletion of any other participant is ignored here.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (participant == Cop)
            {
                Exit();
            }
        }

        /// <summary>
        /// The car is created by this situation, so it is destroyed here before the base cleanup;
        /// clearing the field keeps a second Dispose call from destroying it again.
        /// </summary>
        public override void Dispose()
        {
            if (CopCar != null)
            {
                CopCar.Destroy();
                CopCar = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Leaves all fields at their defaults and enters no state.
        /// </summary>
        private CaughtSituation()
        {
        }

        /// <summary>
        /// The fine is copied from the tunable when the situation is created, so a later change to
        /// kCostOfFine does not alter a running situation; the fields are assigned before SetState
        /// so the first state finds them in place.
        /// </summary>
        private CaughtSituation(Lot lot, Sim streaker, TNSNames tnsName) : base(lot)
        {
            FineAmount = CaughtSituation.kCostOfFine;
            TNSName = tnsName;
            SimToArrest = streaker;
            SetState(new CaughtSituation.CreateCopAndRoute(this));
        }

        /// <summary>
        /// Its enum name is appended to the notification key in RideOffIntoTheSunset, so each value
        /// needs a matching localized string.
        /// </summary>
        public TNSNames TNSName = TNSNames.None;
        public Sim SimToArrest;
        /// <summary>
        /// Stays null until CreateCopAndRoute finds an officer; the later states read it without
        /// checking.
        /// </summary>
        public Sim Cop;
        /// <summary>
        /// Created in CreateCopAndRoute and owned by this situation until Dispose destroys it.
        /// </summary>
        public CarService CopCar;
        [Tunable, TunableComment("Cost Of a Fine")]
        private static int kCostOfFine = 100;
        /// <summary>
        /// Per-situation fine, taken from funds in PresentFine and passed to the notification in
        /// RideOffIntoTheSunset.
        /// </summary>
        public int FineAmount;

        /// <summary>
        /// First state: chooses and spawns the officer, creates the car and sends the cop to
        /// wherever the culprit is now.
        /// </summary>
        private class CreateCopAndRoute : ChildSituation<CaughtSituation>
        {
            protected CreateCopAndRoute()
            {
            }

            public CreateCopAndRoute(CaughtSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// An officer who already exists in the world is reused and changed into the Special
            /// outfit; otherwise the officer is instantiated at their home lot, in Special outfit 0
            /// when one exists and in the default outfit when it does not.
            /// </summary>
            public override void Init(CaughtSituation parent)
            {
                SimDescription simDescription = CaughtSituation.CreateNewCopFromPool();

                // This situation can get made even if there are no cops on the lot, or if all cops are busy.
                // In this case, break out of the situation.
                if (simDescription == null)
                {
                    Exit();
                    return;
                }

                if (simDescription.CreatedSim != null)
                {
                    parent.Cop = simDescription.CreatedSim;
                    parent.Cop.SwitchToOutfitWithoutSpin(OutfitCategories.Special);
                }
                else
                {
                    SimOutfit outfit = simDescription.GetOutfit(OutfitCategories.Special, 0);
                    if (outfit == null)
                    {
                        parent.Cop = simDescription.Instantiate(simDescription.LotHome);
                    }
                    else
                    {
                        parent.Cop = simDescription.Instantiate(simDescription.LotHome, outfit.Key);
                    }
                }
                // The car has to exist before the forced interaction starts, because
                // GoToCulpritsLocation fails at once when CopCar is null.
                parent.CopCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
                // The cop is the actor and the culprit is the target, at High priority; the
                // definition carries the parent so the interaction can reach Cop and CopCar.
                ForceSituationSpecificInteraction(parent.SimToArrest, parent.Cop, new GoToCulpritsLocation.Definition(Parent), null, new Callback(OnCompletion), new Callback(OnFailure), new InteractionPriority(InteractionPriorityLevel.High));
            }

            /// <summary>
            /// Chooses the branch by where the cop found the culprit: at home the fine is issued on
            /// the spot, and anywhere else the arrest path runs first.
            /// </summary>
            private void OnCompletion(Sim actor, float x)
            {
                // Check to see whether the culprit is on his own lot.
                if (Parent.SimToArrest.LotCurrent == Parent.SimToArrest.LotHome)
                {
                    Parent.SetState(new CaughtSituation.PresentFine(Parent));
                }
                else
                {
                    Parent.SetState(new CaughtSituation.MakeArrest(Parent));
                }
            }

            /// <summary>
            /// If the cop cannot reach the culprit, the situation ends without any notification.
            /// </summary>
            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        /// <summary>
        /// Arrest state for a culprit who is away from home: the cop runs in and plays the arrest
        /// social.
        /// </summary>
        private class MakeArrest : ChildSituation<CaughtSituation>
        {
            protected MakeArrest()
            {
            }

            public MakeArrest(CaughtSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// The cop runs, gets the arrest topic and is greeted on the culprit's current lot
            /// before the social is forced on them.
            /// </summary>
            public override void Init(CaughtSituation parent)
            {
                Sim cop = parent.Cop;
                RequestWalkStyle(cop, Sim.WalkStyle.Run);
                ActiveTopic.AddToSim(cop, "Policeman Arrest Burglar", (SimDescription)null);
                cop.GreetSimOnLot(parent.SimToArrest.LotCurrent);
                SituationSocial.Definition definition = new SituationSocial.Definition("Policeman Arrest Burglar", new string[0], null, false);
                InteractionInstance interactionInstance = ForceSituationSpecificInteraction(Parent.SimToArrest, cop, definition, null, new Callback(ArrestFinished), new Callback(ArrestFailure));
                // The arrest is made non-cancellable and raised to RequiredNPCBehavior priority,
                // so neither the player nor ordinary queue priority can drop it.
                interactionInstance.CancellableByPlayer = false;
                interactionInstance.SetPriority(new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior));
            }

            /// <summary>
            /// The walk style goes back to Walk and the cop is sent toward the car, and the state
            /// changes to GetCulpritInCar at once without waiting for the cop's route to finish.
            /// </summary>
            private void ArrestFinished(Sim actor, float x)
            {
                RequestWalkStyle(actor, Sim.WalkStyle.Walk);
                ForceSituationSpecificInteraction(Parent.CopCar, Parent.Cop, CaughtSituation.GoToPoliceCar.Singleton, null, null, null);
                Parent.SetState(new CaughtSituation.GetCulpritInCar(Parent));
            }

            /// <summary>
            /// A failed arrest releases the Run request and skips the car, the ride home and the
            /// fine, going straight to the notification and the drive away.
            /// </summary>
            private void ArrestFailure(Sim actor, float x)
            {
                UnrequestWalkStyle(actor, Sim.WalkStyle.Run);
                Parent.SetState(new CaughtSituation.RideOffIntoTheSunset(Parent));
            }

            private void OnRoute(Sim sim, float x)
            {
            }
        }

        /// <summary>
        /// Fine state, reached directly when the culprit is caught at home or after TakeSuspectHome
        /// on the arrest path.
        /// </summary>
        private class PresentFine : ChildSituation<CaughtSituation>
        {
            protected PresentFine()
            {
            }

            public PresentFine(CaughtSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// The lecture social has the cop as actor and the culprit as target; it uses the same
            /// callback for success and failure.
            /// </summary>
            public override void Init(CaughtSituation parent)
            {
                Sim cop = parent.Cop;
                RequestWalkStyle(cop, Sim.WalkStyle.Run);
                cop.GreetSimOnLot(parent.SimToArrest.LotCurrent);
                SituationSocial.Definition definition = new SituationSocial.Definition("Cop Lecture Getting Caught", new string[0], null, false);
                ForceSituationSpecificInteraction(Parent.SimToArrest, cop, definition, null, new Callback(Finished), new Callback(Finished));
            }

            /// <summary>
            /// The fine is charged whether the lecture finished or failed; with the default
            /// FineAmount of 100 the culprit's funds drop by 100, and then the situation moves on
            /// to the drive away.
            /// </summary>
            private void Finished(Sim actor, float x)
            {
                Parent.SimToArrest.ModifyFunds(-Parent.FineAmount);
                Parent.SetState(new CaughtSituation.RideOffIntoTheSunset(Parent));
            }
        }

        /// <summary>
        /// Puts the arrested culprit into the police car, with the culprit as actor and CopCar as
        /// target.
        /// </summary>
        private class GetCulpritInCar : ChildSituation<CaughtSituation>
        {
            protected GetCulpritInCar()
            {
            }

            public GetCulpritInCar(CaughtSituation parent) : base(parent)
            {
            }

            public override void Init(CaughtSituation parent)
            {
                ForceSituationSpecificInteraction(Parent.CopCar, Parent.SimToArrest, new GetInPoliceCar.Definition(Parent), null, new Callback(OnCompletion), new Callback(OnFailure), new InteractionPriority(InteractionPriorityLevel.High));
            }

            /// <summary>
            /// Once the culprit is seated, the cop drives them home.
            /// </summary>
            private void OnCompletion(Sim actor, float x)
            {
                Parent.SetState(new CaughtSituation.TakeSuspectHome(Parent));
            }

            /// <summary>
            /// If the culprit cannot get in, the situation ends without a fine or notification.
            /// </summary>
            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        /// <summary>
        /// Final state on the fine path and after a failed arrest: notifies the player and sends
        /// the cop away in the car.
        /// </summary>
        private class RideOffIntoTheSunset : ChildSituation<CaughtSituation>
        {
            protected RideOffIntoTheSunset()
            {
            }

            public RideOffIntoTheSunset(CaughtSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// The key is the notification table prefix plus the enum name of TNSName; the
            /// culprit's first name and FineAmount are the format arguments, whether or not
            /// PresentFine actually charged the fine.
            /// </summary>
            public override void Init(CaughtSituation parent)
            {
                string text = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:" + Parent.TNSName, new object[]
                {
                    Parent.SimToArrest.FirstName,
                    Parent.FineAmount
                });
                // The notification is shown only if the culprit is selectable, and it is tied to
                // the cop's ObjectId.
                Parent.SimToArrest.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kDebugAlert, Parent.Cop.ObjectId);
                // The drive away targets the situation's lot; both its success and its failure end
                // the situation.
                ForceSituationSpecificInteraction(Parent.Lot, Parent.Cop, new DriveAwayInServiceCar.Definition(Parent.CopCar), null, new Callback(ExitSituation), new Callback(ExitSituation));
            }

            private void ExitSituation(Sim actor, float x)
            {
                Exit();
            }
        }

        /// <summary>
        /// Arrest-path state after the culprit is seated: the cop drives to the culprit's home lot.
        /// </summary>
        private class TakeSuspectHome : ChildSituation<CaughtSituation>
        {
            protected TakeSuspectHome()
            {
            }

            public TakeSuspectHome(CaughtSituation parent) : base(parent)
            {
            }

            public override void Init(CaughtSituation parent)
            {
                // The cop is the actor and the culprit is the target, so GoToCulpritsHome reads
                // the destination from the culprit's LotHome.
                ForceSituationSpecificInteraction(Parent.SimToArrest, Parent.Cop, new GoToCulpritsHome.Definition(Parent), null, new Callback(ExitSituation), new Callback(ExitSituation));
            }

            /// <summary>
            /// In spite of its name, this callback serves both success and failure and moves on to
            /// PresentFine, so the fine is presented even if the drive home failed.
            /// </summary>
            private void ExitSituation(Sim actor, float x)
            {
                Parent.SetState(new CaughtSituation.PresentFine(Parent));
            }
        }

        /// <summary>
        /// State that waits Police.FollowDelay minutes and then routes the cop near the lot and on
        /// to it with socials disabled; the alarm is persisted with saves.
        /// </summary>
        public class GoToCar : ChildSituation<CaughtSituation>
        {
            private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/GoToCar";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Services/PoliceSituation/GoToCar:" + name, parameters);
            }

            public GoToCar()
            {
            }

            public GoToCar(CaughtSituation parent) : base(parent)
            {
            }

            public override void Init(CaughtSituation parent)
            {
                RequestWalkStyle(parent.Cop, Sim.WalkStyle.Walk);
                // StartFollow runs from the alarm, not from Init, so the cop only walks during the
                // delay.
                parent.Cop.AddAlarm(Police.FollowDelay, TimeUnit.Minutes, new AlarmTimerCallback(StartFollow), "Police follow alarm", AlarmType.AlwaysPersisted);
            }

            private void StartFollow()
            {
                ForceSituationSpecificInteraction(Parent.Lot, Parent.Cop, CaughtSituation.GoToPoliceCar.Singleton, null, new Callback(OnRoute), new Callback(OnRoute));
            }

            /// <summary>
            /// After the cop reaches the spot near the lot, socials are disabled on the cop and
            /// GoToLot is forced; both of its callbacks lead to the empty AtHouse.
            /// </summary>
            private void OnRoute(Sim sim, float x)
            {
                sim.DisableSocialsOnSim();
                ForceSituationSpecificInteraction(Parent.Lot, Parent.Cop, GoToLot.Singleton, null, new Callback(AtHouse), new Callback(AtHouse));
            }

            private void AtHouse(Sim sim, float x)
            {
            }
        }

        /// <summary>
        /// Gathers cop and culprit beside the car, then locks the culprit into walking to it before
        /// moving to GetCulpritInCar.
        /// </summary>
        public class WaitByCar : ChildSituation<CaughtSituation>
        {
            public WaitByCar()
            {
            }

            public WaitByCar(CaughtSituation parent) : base(parent)
            {
            }

            public override void Init(CaughtSituation parent)
            {
                RequestWalkStyle(parent.SimToArrest, Sim.WalkStyle.Walk);
                Vector3[] list;
                Quaternion[] list2;
                // Two road places are requested beside the car; on success the cop takes the first
                // and the culprit the second, and otherwise each routes to a point 3 to 7 units
                // from the car.
                if (World.FindPlacesOnRoad(Parent.Cop.Proxy, null, Parent.CopCar.Position, FindPlaceOnRoadOption.MaintainLaneOffsetFromReference, 2u, 1f, out list, out list2))
                {
                    Parent.Cop.RouteToPoint(list[0]);
                    Parent.SimToArrest.RouteToPoint(list[1]);
                }
                else
                {
                    Parent.Cop.RouteToPointRadialRange(Parent.CopCar.Position, 3f, 7f);
                    Parent.SimToArrest.RouteToPointRadialRange(Parent.CopCar.Position, 3f, 7f);
                }
                // Autonomy is disabled through a counter and the culprit's queue is cleared, so
                // nothing the culprit was doing competes with the forced walk.
                parent.SimToArrest.Autonomy.IncrementAutonomyDisabled();
                parent.SimToArrest.InteractionQueue.CancelAllInteractions();
                // Success and failure of the walk both lead to GetCulpritInCar.
                ForceSituationSpecificInteraction(parent.Lot, parent.SimToArrest, CaughtSituation.GoToPoliceCar.Singleton, null, new Callback(OnRoute), new Callback(OnRoute));
            }

            private void OnRoute(Sim sim, float x)
            {
                Parent.SetState(new CaughtSituation.GetCulpritInCar(Parent));
            }
        }

        /// <summary>
        /// Interaction run by the cop on the culprit: drives the service car to the culprit's
        /// current lot and gets the cop out.
        /// </summary>
        public sealed class GoToCulpritsLocation : Interaction<Sim, Sim>
        {
            protected override bool Run()
            {
                CaughtSituation.GoToCulpritsLocation.Definition definition = this.InteractionDefinition as CaughtSituation.GoToCulpritsLocation.Definition;
                Sim cop = definition.caughtSituation.Cop;
                CarService copCar = definition.caughtSituation.CopCar;
                // This fails when there is no car or when the drive to Target.LotCurrent, bounded
                // by 10, does not succeed; in that case the cop stays in the car.
                if (copCar == null || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(copCar, cop, Target.LotCurrent, 10f, true))
                {
                    return false;
                }
                copCar.GetOut(cop);
                return true;
            }

            /// <summary>
            /// The definition holds the situation reference that Run reads; the constructor with a
            /// situation fills it, and the parameterless one leaves it null.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, CaughtSituation.GoToCulpritsLocation>
            {
                public CaughtSituation caughtSituation;

                public Definition()
                {
                }

                public Definition(CaughtSituation situation)
                {
                    this.caughtSituation = situation;
                }
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "PickUpCulprit";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Interaction run by the cop on the culprit: drives both to the culprit's home lot, lets
        /// the culprit out and plays the uncuff animation.
        /// </summary>
        public sealed class GoToCulpritsHome : Interaction<Sim, Sim>
        {
            protected override bool Run()
            {
                CaughtSituation.GoToCulpritsHome.Definition definition = this.InteractionDefinition as CaughtSituation.GoToCulpritsHome.Definition;
                Sim cop = definition.caughtSituation.Cop;
                CarService copCar = definition.caughtSituation.CopCar;
                if (copCar != null)
                {
                    if (CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(copCar, cop, Target.LotHome, 10f, false))
                    {
                        // The culprit leaves the car and their queue is cleared before the Uncuff
                        // state machine takes them as its actor, moving from Enter to Exit.
                        copCar.GetOut(Target);
                        Target.InteractionQueue.CancelAllInteractions();
                        mCurrentStateMachine = StateMachineClient.Acquire(cop, "Uncuff", AnimationPriority.kAP_High);
                        mCurrentStateMachine.SetActor("x", Target);
                        mCurrentStateMachine.EnterState("x", "Enter");
                        mCurrentStateMachine.RequestState("x", "Exit");
                        return true;
                    }
                }
                // This fails when there is no car or when the timed drive fails; TakeSuspectHome
                // handles both outcomes alike.
                return false;
            }

            /// <summary>
            /// Like GoToCulpritsLocation's definition, it carries the situation for Run; only
            /// instances built with a situation have it set.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, CaughtSituation.GoToCulpritsHome>
            {
                public Definition()
                {
                }
                public Definition(CaughtSituation situation)
                {
                    this.caughtSituation = situation;
                }
                public CaughtSituation caughtSituation;

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "PickUpCulprit";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Routes the actor toward the target object, used with the car or the lot as target.
        /// </summary>
        public class GoToPoliceCar : Interaction<Sim, GameObject>
        {
            protected override bool Run()
            {
                Vector3[] list;
                Quaternion[] list2;
                // Asks for two places on the road near the target and routes to the first; if none
                // are found, it routes to a point 3 to 7 units from the target, and Run returns
                // the route's result.
                if (World.FindPlacesOnRoad(Actor.Proxy, null, Target.Position, FindPlaceOnRoadOption.MaintainLaneOffsetFromReference, 2u, 1f, out list, out list2))
                {
                    return Actor.RouteToPoint(list[0]);
                }
                return Actor.RouteToPointRadialRange(Target.Position, 3f, 7f);
            }

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, GameObject, GoToPoliceCar>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    return "***GoToPoliceCar***";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Gets a sim into the police car; it is marked non-cancellable in ConfigureInteraction so
        /// the player cannot drop it.
        /// </summary>
        public sealed class GetInPoliceCar : Interaction<Sim, IGameObject>
        {
            public override void ConfigureInteraction()
            {
                CancellableByPlayer = false;
            }
            protected override bool Run()
            {
                CaughtSituation.GetInPoliceCar.Definition definition = this.InteractionDefinition as CaughtSituation.GetInPoliceCar.Definition;
                CaughtSituation caughtSituation = definition.caughtSituation;
                CarService copCar = caughtSituation.CopCar;
                Sim simToArrest = caughtSituation.SimToArrest;
                // The culprit is the expected actor; if the culprit gets in, PoliceSituation's
                // Wait is pushed as this interaction's continuation at High priority.
                if (Actor == simToArrest)
                {
                    Actor.PopCanePostureIfNecessary();
                    if (copCar.RouteToAndGetIn(simToArrest, false))
                    {
                        InteractionInstance interactionInstance = PoliceSituation.Wait.Singleton.CreateInstance(simToArrest, simToArrest, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                        simToArrest.InteractionQueue.PushAsContinuation(interactionInstance, true);
                    }
                }
                else
                {
                    // Any other actor gets in as the cop and drives the car toward the lot
                    // farthest from the culprit's home.
                    copCar.RouteToAndGetIn(definition.caughtSituation.Cop, true);
                    CarNpcManager.Singleton.DriveToLotInCar(copCar, definition.caughtSituation.Cop, LotManager.GetFarthestLot(simToArrest.LotHome), false);
                }
                // Run reports success whether or not RouteToAndGetIn succeeded.
                return true;
            }

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, CaughtSituation.GetInPoliceCar>
            {
                public CaughtSituation caughtSituation;

                public Definition()
                {
                }

                public Definition(CaughtSituation situation)
                {
                    this.caughtSituation = situation;
                }
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    // The name is the localized jail string, gendered by the actor.
                    return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/RabbitHoles/PoliceStation/GoToJail:InteractionName", new object[0]);
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }
    }
}
