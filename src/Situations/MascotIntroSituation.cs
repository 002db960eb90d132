/*
 * Runs a one-off visit in which a university mascot comes to the active household's home lot and
 * leaves a welcome kit. The constructor creates the kit out of the world and stores its guid. The
 * situation then moves through child states: wait to route, arrive and ring the door, place the
 * kit, wait to be greeted, and finally go inside or leave. Static flags and alarms set up after
 * world load decide when the first visit and the phone dialog are triggered. A shared timestamp
 * keeps repeat visits apart. CleanUp makes sure an undelivered kit ends up in the family inventory
 * or is destroyed.
 */
using System;
using System.Reflection;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.UI.Controller;
using System.Collections.Generic;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// The situation for one visit; its child states pass control to each other through SetState
    /// and interaction callbacks.
    /// </summary>
    public class MascotIntroSituation : UniversityMascotSituation
    {
        /// <summary>
        /// Length of the MascotWait alarm. At 0.35 hours, a mascot that nobody invites in leaves
        /// the lot about 21 game minutes after placing the kit.
        /// </summary>
        [TunableComment("Hours the mascot will wait outside the player's house to be greeted")]
        [Tunable]
        public static float kHoursToWaitForGreet = .35f;

        [Tunable, TunableComment("Hours the mascot will wait around the player's home after placing the welcome kit.")]
        public static float kHoursToIdle = .5f;

        [TunableComment("The number of seconds it will take to zoom the camera on the players lot when the mascot arrives.")]
        [Tunable]
        public static float kCameraCenterOnLotTime = 2;

        [Tunable, TunableComment("Boolean to toggle the forced camera zoom to the mascot on a player's home lot. true means do the zoom")]
        public static bool kDoCameraZoom = true;

        /// <summary>
        /// The persisted flags stop the first dialog and the first situation from firing again
        /// after a save and load. The first situation's flag is set only when the lot introduction
        /// completes.
        /// </summary>
        [PersistableStatic]
        static bool sHasTriggeredInitialSituation = false;
        [PersistableStatic]
        static bool sHasTriggeredInitialDialog = false;

        /// <summary>
        /// Set only by PlaceWelcomeKit.Run, after the kit has actually been put down.
        /// </summary>
        [PersistableStatic]
        public static bool sIntroSituationCompleted = false;

        /// <summary>
        /// Compared in TryCreate against the hours elapsed since sGlobalLastSituationTime.
        /// </summary>
        [TunableComment("Minimum amount of time between triggers of the MascotIntroSituation in Hours")]
        [Tunable]
        public static float kGlobalMascotTimeout = 24;
        /// <summary>
        /// Starts far in the past so that the first TryCreate passes the timeout check.
        /// </summary>
        [PersistableStatic]
        public static long sGlobalLastSituationTime = -10000000000L;

        /// <summary>
        /// These static alarm handles are not persisted. PostWorldInit and SetupAlarms set them up
        /// again each session.
        /// </summary>
        static AlarmHandle sInitialSituationAlarm = AlarmHandle.kInvalidHandle;
        static AlarmHandle sRepeatUntilNoTutorialAlarm = AlarmHandle.kInvalidHandle;
        
        /// <summary>
        /// Resets the persisted statics. It moves the last situation time back into the past so
        /// TryCreate can fire again.
        /// </summary>
        public static void ClearStatics()
        {
            sGlobalLastSituationTime = -1000000000L;
            sHasTriggeredInitialSituation = false;
            sHasTriggeredInitialDialog = false;
            sIntroSituationCompleted = false;
        }        

        [TunableComment("Time in Sim Minutes to wait before triggering the initial mascot intro situation")]
        [Tunable]
        public static float kInitialWaitTime = 30;

        /// <summary>
        /// Becomes true once the place-kit step finishes, whether it succeeded or failed. CleanUp
        /// reads it to decide what happens to the kit.
        /// </summary>
        bool mHasDeliveredWelcomeKit = false;
        /// <summary>
        /// Guid of the kit made in the constructor; it stays invalid if creation returned null.
        /// </summary>
        ObjectGuid mWelcomeKitGuid = ObjectGuid.InvalidObjectGuid;

        public bool HasDeliveredWelcomKit
        {
            get
            {
                return mHasDeliveredWelcomeKit;
            }
            set
            {
                mHasDeliveredWelcomeKit = value;
            }
        }

        public ObjectGuid WelcomeKitGuid
        {
            get
            {
                return mWelcomeKitGuid;
            }
            set
            {
                mWelcomeKitGuid = value;
            }
        }

        /// <summary>
        /// The arrival state. The mascot runs the hidden lot introduction; if that completes, the
        /// kit-placing state comes next, and if it fails, this child situation exits.
        /// </summary>
        class MascotIntroduction : ChildSituation<MascotIntroSituation>
        {
            protected MascotIntroduction() //default constructor for serialization, do not use
            {
            }

            public MascotIntroduction(MascotIntroSituation parent) : base(parent)
            {
            }

            public override void Init(MascotIntroSituation parent)
            {
                ForceSituationSpecificInteraction(parent.Lot, parent.Worker, MascotLotIntroduction.Singleton, null, OnCompletion, OnFailure);
            }

            /// <summary>
            /// Recording the time here is what TryCreate measures the timeout from.
            /// </summary>
            public void OnCompletion(Sim sim, float x)
            {
                MascotIntroSituation.sHasTriggeredInitialSituation = true;
                MascotIntroSituation.sGlobalLastSituationTime = SimClock.CurrentTicks;
                // MascotWait is given as the type argument, so the wait state follows kit
                // placement.
                Parent.SetState(new MascotPlaceWelcomeKit<MascotWait>(Parent));
            }
            public void OnFailure(Sim sim, float x)
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Used only by serialization.
        /// </summary>
        private MascotIntroSituation()
        {
            //default constructor for serialization, do not use
            this.mHasDeliveredWelcomeKit = false;
        }

        /// <summary>
        /// The kit is created before the mascot arrives, so PlaceWelcomeKit and CleanUp can both
        /// find it later through WelcomeKitGuid.
        /// </summary>
        public MascotIntroSituation(Service service, Lot lot, Sim worker, int cost, ObjectGuid objectGuid)
            : base(service, lot, worker, cost, objectGuid)
        {
            mHasDeliveredWelcomeKit = false;
            IGameObject welcomeKit = GlobalFunctions.CreateObjectOutOfWorld("universityWelcomeKit", ProductVersion.EP9);
            if (welcomeKit != null)
            {
                this.WelcomeKitGuid = welcomeKit.ObjectId;
            }
        }

        /// <summary>
        /// WaitToRoute is given MascotIntroduction as the child state that runs once routing is
        /// due.
        /// </summary>
        protected override void InitializeStartingState()
        {
            SetState(new ServiceSituation.WaitToRoute<MascotIntroSituation, MascotIntroduction>(this, this.GetGeneralTuning));
        }        

        /// <summary>
        /// Waits after the kit is down. If RegisterInviteIn does not replace this state before the
        /// alarm fires, the mascot leaves the lot.
        /// </summary>
        class MascotWait : ChildSituation<MascotIntroSituation>
        {
            AlarmHandle mAutoplaceAlarm = AlarmHandle.kInvalidHandle;

            protected MascotWait() //default constructor for serialization, do not use
            {
            }

            public MascotWait(MascotIntroSituation parent)
                : base(parent)
            {
            }

            public override void Init(MascotIntroSituation parent)
            {
                // The alarm is persisted and tied to the worker, so the countdown survives a save
                // and load.
                mAutoplaceAlarm = AlarmManager.AddAlarm(kHoursToWaitForGreet, TimeUnit.Hours, AutoPlace, "Mascot Auto Leave Alarm", AlarmType.AlwaysPersisted, parent.Worker);
            }

            /// <summary>
            /// The handle is cleared before the state change, so CleanUp does not try to remove an
            /// alarm that has already fired.
            /// </summary>
            private void AutoPlace()
            {
                mAutoplaceAlarm = AlarmHandle.kInvalidHandle;
                ((MascotIntroSituation)this.Parent).SetState(new ServiceSituation.LeaveLot<MascotIntroSituation>(this.Parent));
            }

            /// <summary>
            /// Removes a pending alarm when the state is replaced, for example by MascotGoInside,
            /// so the mascot does not leave afterward.
            /// </summary>
            protected override void CleanUp()
            {
                if (mAutoplaceAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mAutoplaceAlarm);
                    mAutoplaceAlarm = AlarmHandle.kInvalidHandle;
                }
                base.CleanUp();
            }
        }

        /// <summary>
        /// Entered when a household sim invites the mascot in. Both sims go inside, and the mascot
        /// then starts its performing state.
        /// </summary>
        class MascotGoInside : ChildSituation<MascotIntroSituation>
        {
            Sim mGreetingSim;
            protected MascotGoInside() //default constructor for serialization, do not use
            {
            }

            public MascotGoInside(MascotIntroSituation parent, Sim greetingSim)
                : base(parent)
            {
                mGreetingSim = greetingSim;
            }

            public override void Init(MascotIntroSituation parent)
            {
                // The greeting sim is forced into GoInsideLot. The mascot gets its own
                // high-priority GoInsideLot with a delay of 2, and the next state is reached from
                // either its completion or its failure callback.
                this.Parent.Worker.GreetSimOnLot(this.Lot);
                this.ForceSituationSpecificInteraction(this.Lot, mGreetingSim, GoInsideLot.Singleton);
                GoInsideLot instance = this.CreateSituationSpecificInteraction(
                    this.Lot, parent.Worker, GoInsideLot.Singleton, new InteractionPriority(InteractionPriorityLevel.High), null, GoToPlaceSituation, GoToPlaceSituation) as GoInsideLot;
                instance.Delay = 2;
                this.ForceSituationSpecificInteraction(parent.Worker, instance);
            }

            /// <summary>
            /// Used as both the success and the failure callback, so the performing state follows
            /// however the go-inside interaction ends.
            /// </summary>
            private void GoToPlaceSituation(Sim sim, float x)
            {
                this.Parent.SetState(new UniversityMascotSituation.PerformingChildSituation<MascotIntroSituation>(this.Parent));
            }
        }

        /// <summary>
        /// The kit-placing state is generic over the state that follows it. The follow-up is built
        /// by reflection from a constructor that takes the parent situation.
        /// </summary>
        class MascotPlaceWelcomeKit<NextChildSituation> : ChildSituation<MascotIntroSituation> where NextChildSituation : ChildSituation<MascotIntroSituation>
        {
            /// <summary>
            /// Looked up once per closed generic type. The chosen NextChildSituation type needs a
            /// constructor taking one MascotIntroSituation, which MascotWait has.
            /// </summary>
            static ConstructorInfo sNewNextSituation = typeof(NextChildSituation).GetConstructor(new System.Type[] { typeof(MascotIntroSituation) });

            protected MascotPlaceWelcomeKit() //default constructor for serialization, do not use
            {
            }

            public MascotPlaceWelcomeKit(MascotIntroSituation parent)
                : base(parent)
            {
            }

            public override void Init(MascotIntroSituation parent)
            {
                ForceSituationSpecificInteraction(Parent.Worker, Parent.Worker, PlaceWelcomeKit.Singleton, null, OnPlaceSuccess, onPlaceFailure);
            }

            void OnPlaceSuccess(Sim sim, float x)
            {
                Parent.HasDeliveredWelcomKit = true;
                // Invokes the cached constructor with the parent. For MascotWait this is
                // equivalent to new MascotWait(Parent).
                Parent.SetState(sNewNextSituation.Invoke(new object[] { Parent }) as NextChildSituation);
            }

            /// <summary>
            /// When placement fails, the kit is offered to the active household's shared inventory
            /// and a notice is shown if the add works.
            /// </summary>
            void onPlaceFailure(Sim sim, float x)
            {
                IGameObject welcomeKitObject = GameObject.GetObject(Parent.WelcomeKitGuid);
                if (welcomeKitObject != null && CAS.Household.ActiveHousehold.SharedFamilyInventory.Inventory.TryToAdd(welcomeKitObject))
                {
                    Format statusMessage = new Format(Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:WelcomeKitToFamilyInventory"), welcomeKitObject.ObjectId, NotificationStyle.kSystemMessage);
                    StyledNotification.Show(statusMessage);
                }
                // Continues exactly as on success. The kit is marked delivered so CleanUp leaves
                // it alone, and the visit moves on to the wait state.
                OnPlaceSuccess(sim, x);
            }
        }

        /// <summary>
        /// Asks the mascot service for a mascot-intro visit to the lot. Returns false only when no
        /// mascot service instance exists.
        /// </summary>
        public static bool Create(Lot lot)
        {
            if (UniversityMascot.Instance != null)
            {
                UniversityMascot.Instance.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid,
                    UniversityMascot.UniversityMascotServiceInformation.SituationType.kMascotIntro);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create runs only when more hours than kGlobalMascotTimeout have passed since the last
        /// completed introduction. With the default of 24, a visit that completed 30 hours ago
        /// allows a new one, and one from 10 hours ago does not.
        /// </summary>
        public static bool TryCreate(Lot lot)
        {
            if (SimClock.ConvertFromTicks(SimClock.CurrentTicks - sGlobalLastSituationTime, TimeUnit.Hours) > kGlobalMascotTimeout)
            {
                return Create(lot);
            }
            return false;
        }

        /// <summary>
        /// Delivering the kit is the last thing to happen in the situation. If it was not delivered, it goes to the family inventory or is destroyed
        /// </summary>
        protected override void CleanUp()
        {
            // Runs for any exit before delivery, such as a cancelled or failed arrival.
            if (!this.mHasDeliveredWelcomeKit)
            {
                //player cancelled or failed to deliver the kit, 
                IGameObject welcomeKit = GameObject.GetObject(WelcomeKitGuid);
                if (welcomeKit != null && CAS.Household.ActiveHousehold.SharedFamilyInventory.Inventory.TryToAdd(welcomeKit))
                {
                    Format statusMessage = new Format(Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:WelcomeKitToFamilyInventory"), welcomeKit.ObjectId, NotificationStyle.kSystemMessage);
                    StyledNotification.Show(statusMessage);
                }
                else if (welcomeKit != null)
                {
                    // Reached when the kit exists but the inventory would not take it.
                    welcomeKit.Destroy();
                }
            }
            base.CleanUp();
        }

        /// <summary>
        /// Delay until IntroTutorial is done. Will repeat until so. When created, setup the alarms
        /// to attempt the initial dialog and situation.
        /// </summary>
        public static void PostWorldInit()
        {
            // Waits one game minute after world load before the first check. The alarm is not
            // persisted, so this chain is rebuilt every session.
            sRepeatUntilNoTutorialAlarm = AlarmManager.Global.AddAlarm(1, TimeUnit.Minutes, SetupAlarms, "RepeatMascotPhoneDialogAlarm", AlarmType.NeverPersisted, null);
        }

        /// <summary>
        /// While the intro tutorial runs, it re-schedules through PostWorldInit, so checks come
        /// about every eleven minutes. Once the tutorial is not running, it queues the phone dialog
        /// and starts the timer for the first visit, unless the current world is travel-based.
        /// </summary>
        private static void SetupAlarms()
        {
            if (!IntroTutorial.IsRunning)
            {
                if (!GameUtils.IsAnyTravelBasedWorld())
                {
                    if (!sHasTriggeredInitialDialog)
                    {
                        Simulator.AddObject(new OneShotFunction(TriggerInitialDialogOneshot));
                    }
                    if (!sHasTriggeredInitialSituation)
                    {
                        sInitialSituationAlarm = AlarmManager.Global.AddAlarm(kInitialWaitTime, TimeUnit.Minutes, TriggerInitialSituation, "Initial Mascot Situation", AlarmType.AlwaysPersisted, null);
                    }
                }
                // The repeat chain ends here, whether or not anything was queued.
                sRepeatUntilNoTutorialAlarm = AlarmHandle.kInvalidHandle;
            }
            else
            {
                sRepeatUntilNoTutorialAlarm = AlarmManager.Global.AddAlarm(10, TimeUnit.Minutes, PostWorldInit, "RepeatMascotPhoneDialogAlarm", AlarmType.NeverPersisted, null);
            }
        }

        /// <summary>
        /// Runs on a one-shot simulator task, and shows the phone message dialog with the simulator
        /// paused.
        /// </summary>
        private static void TriggerInitialDialogOneshot()
        {
            sHasTriggeredInitialDialog = true;
            SimpleMessageDialog.ShowSocialGroup(Localization.LocalizeString("Ui/Caption/HUD/AcademicCareer:SmartPhoneMessageTitle"), Localization.LocalizeString("Ui/Caption/HUD/AcademicCareer:SmartPhoneMessageBody"), ModalDialog.PauseMode.PauseSimulator);
        }

        /// <summary>
        /// Sends the first visit to the active household's home lot, subject to the timeout. The
        /// handle is cleared whether or not a visit was made.
        /// </summary>
        private static void TriggerInitialSituation()
        {
            if (!sHasTriggeredInitialSituation)
            {
                TryCreate(CAS.Household.ActiveHousehold.LotHome);
            }
            sInitialSituationAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// An interaction on a service lot will call into this to inform the situation that it has occured.
        /// The situation will then check the source sim and process accordingly.
        /// </summary>
        /// <param name="actor"></param>
        public bool RegisterInviteIn(Sim actor, Sim target)
        {
            //make sure this is targeting the right Situation
            if (this.Worker == target && this.Child is MascotWait)
            {
                // Only the MascotWait state accepts an invite, and the invite has to target this
                // situation's worker. Any other case returns false, so the caller can try another
                // situation.
                this.SetState(new MascotGoInside(this, actor));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Special interaction to bring the mascot to the players house
        /// </summary>
        public sealed class MascotLotIntroduction : Interaction<Sim, Lot>
        {
            /// <summary>
            /// Hidden interaction that brings the mascot from the street to the house.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Lot, MascotLotIntroduction>
            {
                public Definition()
                {
                }
                protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
                {
                    return "*Not Player Visible* MascotLotIntroduction";
                }
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public override void ConfigureInteraction()
            {
                Hidden = true;
                base.ConfigureInteraction();
            }

            protected override bool Run()
            {
                // Does nothing unless the lot belongs to the active household.
                if (Target.Household != CAS.Household.ActiveHousehold)
                {
                    return false;
                }
                if (kDoCameraZoom)
                {
                    Camera.FocusOnSim(Actor);
                }
                // The notification is shown only when a sim is selected.
                if (PlumbBob.SelectedActor != null)//only do this if the game has been active, if the player has it selected
                {
                    Format StatusMessage = new Format(Localization.LocalizeString("Gameplay/Academics/UniversityMascot:IntroTNS"),
                            Actor.ObjectId, ObjectGuid.InvalidObjectGuid, NotificationStyle.kSystemMessage);
                    StyledNotification.Show(StatusMessage);
                }
                Audio.StartObjectSound(Actor.ObjectId, "sting_ep9_mascot", false);
                Situation currentSituation = null;
                // The first MascotIntroSituation on this lot is picked by lot id. If none exists,
                // the interaction fails.
                foreach (Situation situation in Situation.sAllSituations)
                {
                    if (situation is MascotIntroSituation && situation.Lot.LotId == Target.LotId)
                    {
                        currentSituation = situation;
                        break;
                    }
                }
                if (currentSituation == null)
                {
                    return false;
                }
                Door door = Target.FindFrontDoor();
                // Goes to the front door only when there is a door and no adult or teen human
                // member is outside at home. Otherwise the mascot waits at the mailbox instead.
                if (!IsOutsideHost() && door != null)
                {
                    // Routes to a free routing slot on the door's outdoor side. If no slot can be
                    // reached, the interaction fails.
                    List<Slot> routingSlots = door.GetRoutingSlotsOnSide(door.GetOutdoorSide());
                    Slot usedSlot;
                    if (!Actor.RouteToSlotListAndCheckInUse(door, routingSlots.ToArray(), out usedSlot))
                    {
                        return false;
                    }
                    // Electronic gates have their own ring interaction, which is run directly
                    // instead of the doorbell animation.
                    if (door is IElectronicGate)
                    {
                        IElectronicGate gate = door as IElectronicGate;
                        InteractionDefinition RingSingleton = gate.GetRingSingleton();
                        InteractionInstance ringInteraction = RingSingleton.CreateInstance(gate, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                        ringInteraction.RunInteraction();
                    }
                    else
                    {
                        // Plays the doorbell animation. Script event 1001 in that animation calls
                        // RingBell, so the bell sounds in time with the press.
                        this.EnterStateMachine("ringDoorbell", "Enter", "x");
                        this.AddOneShotScriptEventHandler(1001u, RingBell);
                        this.AnimateSim("Exit");
                        Route route = null;
                        // After ringing, the mascot backs off to the usual stand-back range from
                        // the door and turns to face it.
                        Target.RouteToFrontDoor(this.Actor, Sim.MinStandBackFromDoorDistance, Sim.MaxStandBackFromDoorDistance, ref door, true, ref route, true);
                        if (door != null)
                        {
                            this.Actor.RouteTurnToFace(door.Position);
                        }
                    }
                }
                else
                {
                    Route route = null;
                    this.Target.RouteToMailbox(this.Actor, Lot.kMailboxRouteMin, Lot.kMailboxRouteMax, ref route, true);
                }
                return true;
            }

            void RingBell(StateMachineClient sender, IEvent evt)
            {
                Target.FindFrontDoor().RingBell();
            }
            /// <summary>
            /// True if any household member is a human above child age who is at home and outside.
            /// </summary>
            public bool IsOutsideHost()
            {
                if (Target.Household != null)
                {
                    foreach (Sim member in Target.Household.AllActors)
                    {
                        if (member.IsHuman && !member.SimDescription.ChildOrBelow && member.IsAtHome && member.IsOutside)
                            return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Hidden interaction in which the mascot puts down the kit belonging to its current intro
        /// situation. Its result drives the success and failure callbacks in MascotPlaceWelcomeKit.
        /// </summary>
        public class PlaceWelcomeKit : Interaction<Sim, Sim>
        {
            public static readonly Definition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, PlaceWelcomeKit>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public override void ConfigureInteraction()
            {
                Hidden = true;
                base.ConfigureInteraction();
            }
            public override string GetInteractionName()
            {
                return "*Not Player Visible* Placing Welcome Kit";
            }
            /// <summary>
            /// Fails if the actor has no MascotIntroSituation or if the kit object no longer
            /// exists.
            /// </summary>
            protected override bool Run()
            {
                MascotIntroSituation introSituation = Actor.GetSituationOfType<MascotIntroSituation>();
                if (introSituation == null)
                {
                    return false;
                }

                IGameObject welcomeKitObject = GameObject.GetObject(introSituation.WelcomeKitGuid);
                if (welcomeKitObject == null)
                {
                    return false;
                }

                InteractionInstance putdownInstance = PutDown.DisallowCarryButSameRoomSingleton.CreateInstance(
                    welcomeKitObject, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                // The put-down is limited to the same room and no carry. If it fails, the kit is
                // destroyed and false is returned, which sends control to onPlaceFailure.
                if (!putdownInstance.RunInteraction())
                {
                    //destroy the welcome kit if we cannot place it
                    welcomeKitObject.Destroy();
                    return false;
                }
                if (welcomeKitObject is IWelcomeKit)
                {
                    (welcomeKitObject as IWelcomeKit).StartWelcomeKitFX();
                }
                // Only a successful put-down starts the kit effects, triggers the enrollment
                // lesson, and marks the intro as completed.
                Tutorialette.TriggerLesson(Lessons.EnrollmentToUniversity, null);
                MascotIntroSituation.sIntroSituationCompleted = true;
                return true;
            }
        }
    }
}
