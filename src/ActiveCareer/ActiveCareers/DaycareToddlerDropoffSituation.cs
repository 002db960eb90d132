/*
 * Drives an adult who carries a toddler to the daycare owner's home lot through a chain of child
 * states. Init takes the next shared dropoff index and starts SnapToddlerToAdult. That state
 * resets both sims, has the adult pick the toddler up, greets the adult on the daycare lot and
 * waits a staggered time before teleporting to it. A successful teleport enters RouteIn, where the
 * adult visits and waits to be greeted. A greeting starts PutDownInside, which can fall back to
 * PutDownAtCaregiver and then PutDownAnywhere. A successful put-down hands the toddler to the
 * lot's workday situation and moves to MakeAdultSimGoHome; Retry and Fail choose the next state by
 * the type of the current one.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using static Sims3.Gameplay.ActorSystems.Pregnancy;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class DaycareToddlerDropoffSituation : DaycareToddlerTransportSituation
    {
        /// <summary>
        /// Construction and Init are paired here, because the constructor alone sets no state,
        /// takes no dropoff index and starts no snap.
        /// </summary>
        public static DaycareToddlerDropoffSituation CreateSituation(Daycare daycare, SimDescription childSimDesc)
        {
            DaycareToddlerDropoffSituation daycareToddlerDropoffSituation = new DaycareToddlerDropoffSituation(daycare, childSimDesc);
            daycareToddlerDropoffSituation.Init();
            return daycareToddlerDropoffSituation;
        }

        protected DaycareToddlerDropoffSituation()
        {
        }

        protected DaycareToddlerDropoffSituation(Daycare daycare, SimDescription childSimDesc) : base(daycare, childSimDesc)
        {
        }

        /// <summary>
        /// Each dropoff copies the current static DropoffIndex as its own index and then advances
        /// the counter. OnSnapSuccessful multiplies this index into the wait, so successive
        /// dropoffs arrive staggered. Example: with DropoffIndex at 2, this dropoff gets 2 and the
        /// next one gets 3.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            CurrentTransportSituationIndex = DropoffIndex;
            DropoffIndex++;
            SetState(new SnapToddlerToAdult(this));
        }

        /// <summary>
        /// Only resets of the adult matter here. During any put-down state, the reset is treated as
        /// a finished put-down, which hands the toddler over. In any other state the snap state
        /// restarts. The exception is a reset started by SnapToddlerAlarmCallback itself: that
        /// state's own reset must not replace the state that caused it.
        /// </summary>
        public override void OnReset(Sim s)
        {
            base.OnReset(s);
            if (s == AdultSim)
            {
                if (Child is PutDownAnywhere || Child is PutDownAtCaregiver || Child is PutDownInside)
                {
                    // The 0 only fills the Callback signature; OnPutDownChildSucceeded ignores it.
                    OnPutDownChildSucceeded(s, 0f);
                    return;
                }
                SnapToddlerToAdult snapToddlerToAdult = Child as SnapToddlerToAdult;
                if (snapToddlerToAdult == null || !snapToddlerToAdult.IsResettingForSnapTo)
                {
                    SetState(new SnapToddlerToAdult(this));
                }
            }
        }

        protected override bool RequireAdultCreationOnSameLotAsChild
        {
            get
            {
                return true;
            }
        }

        public override bool OverrideActorInteractions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Paired with OverrideActorInteractions returning true, this leaves actors with no
        /// interactions to choose while the situation applies.
        /// </summary>
        public override List<InteractionObjectPair> GetAllInteractionsForActor(Sim actor, Sim target)
        {
            return new List<InteractionObjectPair>();
        }

        /// <summary>
        /// Success callback of the wait-then-teleport interaction queued in OnSnapSuccessful. Once
        /// the adult has teleported to the lot, RouteIn starts the visit and the wait for a
        /// greeting.
        /// </summary>
        private void OnTeleportSuccessful(Sim s, float x)
        {
            AddDebugEventLogEntry("interaction completed TeleportMeHere");
            SetState(new RouteIn(this));
        }

        /// <summary>
        /// A greeting at the door moves straight to putting the toddler down just inside the front
        /// door.
        /// </summary>
        public override void OnGreeted()
        {
            Sim childSim = ChildSim;
            SetState(new PutDownInside(this));
        }

        /// <summary>
        /// Runs when the adult was not greeted in time. The notification names the adult, and the
        /// appointment counts as missed. The adult is then sent home; the situation exits through
        /// ExitOnCompleted when that trip ends, and a failed trip goes to OnStateFailed.
        /// </summary>
        public override void OnStormOff()
        {
            Sim adultSim = AdultSim;
            SimDescription simDescription = adultSim.SimDescription;
            Daycare.OwnerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ParentStormedOffDueToNotBeingGreetedAtDoorInTime",
                simDescription,
                ChildSimDesc,
                Daycare.OwnerDescription), StyledNotification.NotificationStyle.kSimTalking, simDescription, Daycare.OwnerDescription, string.Empty);
            Daycare.OnMissedAppointment();
            AddDebugEventLogEntry("toddler dropoff situation on storm off (child not added to workday situation)");
            Sim.MakeSimGoHome(adultSim, false, Daycare.kDaycareInteractionPriority, Sim.WalkStyle.AutoSelect, null, new Callback(ExitOnCompleted), new Callback(OnStateFailed));
        }

        /// <summary>
        /// With both sims valid, this enters a fresh instance of the current state's type. Any
        /// state not matched falls through to PutDownAnywhere. Example: a retry during
        /// PutDownAtCaregiver reaches the last branch and puts the toddler down near the adult
        /// instead. If either sim is invalid, a still-valid adult is sent home.
        /// </summary>
        protected override void Retry()
        {
            if (SimDescription.ValidateSim(mChildSimDescId) && SimDescription.ValidateSim(mAdultSimDescId))
            {
                if (Child is SnapToddlerToAdult)
                {
                    SetState(new SnapToddlerToAdult(this));
                    return;
                }
                if (Child is RouteIn)
                {
                    SetState(new RouteIn(this));
                    return;
                }
                if (Child is MakeAdultSimGoHome)
                {
                    SetState(new MakeAdultSimGoHome(this));
                    return;
                }
                if (Child is PutDownInside)
                {
                    SetState(new PutDownInside(this));
                    return;
                }
                SetState(new PutDownAnywhere(this));
                return;
            }
            else
            {
                AddDebugEventLogEntry("invalid adult or child sim");
                if (SimDescription.ValidateSim(mAdultSimDescId))
                {
                    Sim.MakeSimGoHome(AdultSim, false, Daycare.kDaycareInteractionPriority, Sim.WalkStyle.AutoSelect, null, new Callback(ExitOnCompleted), new Callback(OnStateFailed));
                }
                // Exit runs right after queuing the trip home, without waiting for
                // ExitOnCompleted.
                Exit();
                return;
            }
        }

        /// <summary>
        /// When routing in or PutDownAnywhere fails, the lot counts as unusable: the owner is
        /// notified, a missed appointment is counted and the adult is sent home. A failed
        /// PutDownInside falls back to the caregiver. Every other state, going home included,
        /// terminates the situation. If either sim is invalid, nothing happens.
        /// </summary>
        protected override void Fail()
        {
            if (SimDescription.ValidateSim(mChildSimDescId) && SimDescription.ValidateSim(mAdultSimDescId))
            {
                if (Child is RouteIn || Child is PutDownAnywhere)
                {
                    Daycare.OwnerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ParentStormedOffDueToNonRoutingAccessibleLot",
                        AdultSim.SimDescription,
                        ChildSim.SimDescription,
                        Daycare.OwnerDescription), StyledNotification.NotificationStyle.kSimTalking, AdultSim.SimDescription, Daycare.OwnerDescription, string.Empty);
                    Daycare.OnMissedAppointment();
                    SetState(new MakeAdultSimGoHome(this));
                    return;
                }
                if (Child is PutDownInside)
                {
                    SetState(new PutDownAtCaregiver(this));
                    return;
                }
                if (Child is MakeAdultSimGoHome)
                {
                    TerminateSituation();
                    return;
                }
                TerminateSituation();
            }
        }

        /// <summary>
        /// Builds a PutDownChild on the container of the adult's carry posture, so the adult must
        /// be carrying the toddler when this runs. Success always goes to OnPutDownChildSucceeded.
        /// Each caller passes its own failure callback, which is how every put-down state picks its
        /// fallback.
        /// </summary>
        private void PutDownChildAtPosition(Vector3 pos, Callback onFailed, ChildUtils.Where where, GlobalFunctions.FindGoodLocationStrategies strategies)
        {
            Sim adultSim = AdultSim;
            PutDownChild putDownChild = 
                PutDownChild.Singleton.CreateInstanceWithCallbacks(adultSim.CarryingChildPosture.Container, adultSim, 
                Daycare.kDaycareInteractionPriority, false, true, null, 
                new Callback(OnPutDownChildSucceeded), onFailed) as PutDownChild;
            // Where, the target position and the search strategies are set on the instance before
            // it is queued, so the interaction can read them when it runs.
            putDownChild.PutDownType = where;
            putDownChild.PutDownTargetLocation = pos;
            putDownChild.FindGoodLocationStrategies = strategies;
            adultSim.InteractionQueue.Add(putDownChild);
        }

        /// <summary>
        /// Runs after a successful put-down, and also from OnReset when the adult is reset during a
        /// put-down state. If the adult has a home lot, the owner-adult relationship is fetched,
        /// with true passed so it can be created.
        /// </summary>
        private void OnPutDownChildSucceeded(Sim s, float x)
        {
            Sim childSim = ChildSim;
            Sim adultSim = AdultSim;
            if (adultSim.LotHome != null)
            {
                Relationship.Get(Daycare.OwnerSim, adultSim, true);
            }
            VisitSituation.OnInvitedIn(childSim);
            childSim.SocialComponent.SetInvitedOver(Daycare.OwnerDescription.LotHome);
            // The workday situation is looked up by lot. If there is none, the toddler stays in
            // this situation and only a log entry records it, yet the adult still heads home.
            DaycareWorkdaySituation daycareWorkdaySituationForLot = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(Daycare.OwnerDescription.LotHome);
            if (daycareWorkdaySituationForLot != null)
            {
                RemovePerson(childSim);
                daycareWorkdaySituationForLot.AddPerson(childSim);
                AddDebugEventLogEntry("toddler dropoff situation on greeted (added child to workday situation)");
            }
            else
            {
                AddDebugEventLogEntry("toddler dropoff situation on greeted (workday situation was null, child not added)");
            }
            SetState(new MakeAdultSimGoHome(this));
        }

        public class SnapToddlerToAdult : ChildSituation<DaycareToddlerDropoffSituation>
        {
            /// <summary>
            /// True only while SnapToddlerAlarmCallback resets the two sims, so OnReset can tell
            /// those resets apart and keep this state.
            /// </summary>
            public bool IsResettingForSnapTo;

            /// <summary>
            /// Holds the pending zero-delay alarm. It is set to kInvalidHandle once the alarm fires
            /// or is removed, and CleanUp checks that value.
            /// </summary>
            private AlarmHandle mSnapToAlarmHandle;

            public SnapToddlerToAdult()
            {
            }

            public SnapToddlerToAdult(DaycareToddlerDropoffSituation parent) : base(parent)
            {
            }

            public override void Init(DaycareToddlerDropoffSituation parent)
            {
                Sim adultSim = Parent.AdultSim;
                // A zero-minute persisted alarm tied to the adult moves the snap out of Init into
                // the alarm callback. AlarmWillYield marks it as one whose callback yields, which
                // that callback does through Simulator.Sleep.
                mSnapToAlarmHandle = AlarmManager.Global.AddAlarm(0f, TimeUnit.Minutes, new AlarmTimerCallback(SnapToddlerAlarmCallback), string.Concat(new object[]
                {
                    "SnapToddlerToAdult - snapping ",
                    Parent.ChildSimDesc,
                    " to ",
                    adultSim
                }), AlarmType.AlwaysPersisted, adultSim);
                AlarmManager.Global.AlarmWillYield(mSnapToAlarmHandle);
            }

            /// <summary>
            /// Removes the alarm only if it has not fired yet, so leaving the state early cancels
            /// the pending snap.
            /// </summary>
            protected override void CleanUp()
            {
                if (mSnapToAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mSnapToAlarmHandle);
                    mSnapToAlarmHandle = AlarmHandle.kInvalidHandle;
                }
                base.CleanUp();
            }

            private void SnapToddlerAlarmCallback()
            {
                // The alarm has already fired here, so the handle is cleared first; CleanUp then
                // will not try to remove it.
                mSnapToAlarmHandle = AlarmHandle.kInvalidHandle;
                Sim adultSim = Parent.AdultSim;
                Sim childSim = Parent.ChildSim;
                // Both sims are reset to drop what they were doing. Sleeping one tick lets the
                // resets happen while the flag stops OnReset from entering a new snap state.
                IsResettingForSnapTo = true;
                adultSim.SetObjectToReset();
                childSim.SetObjectToReset();
                Simulator.Sleep(0u);
                IsResettingForSnapTo = false;
                // The adult is the actor and the toddler the target. The interaction's own success
                // callback is null; success arrives through SuccessCallBack, set below, with the
                // running instance.
                SnapToddler snapToddler = 
                    SnapToddler.Singleton.CreateInstanceWithCallbacks(childSim, adultSim, 
                    Daycare.kDaycareInteractionPriority, false, false, null, null, 
                    new Callback(Parent.OnStateFailed)) as SnapToddler;
                snapToddler.SuccessCallBack = OnSnapSuccessful;
                // AddNext puts the snap at the front of the adult's queue. If it cannot be added,
                // the state fails at once.
                bool flag = adultSim.InteractionQueue.AddNext(snapToddler);
                if (!flag)
                {
                    Parent.OnStateFailed(adultSim, 0f);
                }
            }

            /// <summary>
            /// Greets the adult on the daycare lot and chains WaitBeforeTeleport after the snap.
            /// The wait in minutes is 30 + index × minimum offset + a random amount up to (maximum
            /// − minimum). Example: with minimum 10, maximum 20 and index 2, the wait is 30 + 20 +
            /// 0 to 10, so 50 to 60.
            /// </summary>
            private void OnSnapSuccessful(DaycareToddlerDropoffSituation.SnapToddlerToAdult.SnapToddler snapInstance)
            {
                Sim adultSim = Parent.AdultSim;
                Lot lotHome = Parent.Daycare.OwnerDescription.LotHome;
                adultSim.GreetSimOnLot(lotHome);
                Parent.AddDebugEventLogEntry("interaction completed SnapToddlerToActor");
                float num = 30f + Parent.CurrentTransportSituationIndex * Daycare.kDaycareToddlerDropoffMinimumTimeOffset 
                    + RandomUtil.GetFloat(Daycare.kDaycareToddlerDropoffMaximumTimeOffset - Daycare.kDaycareToddlerDropoffMinimumTimeOffset);
                DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport waitBeforeTeleport = 
                    DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport.WaitBeforeTeleportSingleton.CreateInstanceWithCallbacks(Terrain.Singleton, adultSim, 
                    Daycare.kDaycareInteractionPriority, false, false, null, 
                    new Callback(Parent.OnTeleportSuccessful), new Callback(Parent.OnStateFailed)) as DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport;
                waitBeforeTeleport.TargetLot = lotHome;
                waitBeforeTeleport.MinutesToWaitBeforeTeleporting = num;
                // If the wait cannot follow the snap as a continuation, failure goes through
                // OnAttemptFailed, not OnStateFailed.
                if (!adultSim.InteractionQueue.TryPushAsContinuation(snapInstance, waitBeforeTeleport))
                {
                    Parent.OnAttemptFailed();
                }
            }

            private sealed class SnapToddler : Interaction<Sim, Sim>
            {
                public SnapToddlerCallback SuccessCallBack;

                /// <summary>
                /// Queues a placeholder interaction on the toddler. It then sleeps until the
                /// placeholder is current or has left the queue, so the toddler is settled when
                /// CarryChild puts it in the adult's arms. Afterwards the placeholder is cancelled
                /// and the success callback gets this instance. Run returns true in every case.
                /// </summary>
                protected override bool Run()
                {
                    InteractionInstance interactionInstance = PregnancyPlaceholderInteraction.Singleton.CreateInstance(Actor, Target, 
                        Daycare.kDaycareInteractionPriority, false, false);
                    Target.InteractionQueue.Add(interactionInstance);
                    while (Target.CurrentInteraction != interactionInstance && Target.InteractionQueue.HasInteraction(interactionInstance))
                    {
                        Simulator.Sleep(0u);
                    }
                    ChildUtils.CarryChild(Actor, Target, false);
                    Target.InteractionQueue.CancelAllInteractionsByType(PregnancyPlaceholderInteraction.Singleton);
                    if (SuccessCallBack != null)
                    {
                        SuccessCallBack(this);
                    }
                    return true;
                }

                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, Sim, SnapToddler>
                {
                    /// <summary>
                    /// The test always passes.
                    /// </summary>
                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }

                    protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                    {
                        return Localization.LocalizeString("Gameplay/Actors/Sim/PickUpToddler:InteractionName", new object[0]);
                    }
                }

                public delegate void SnapToddlerCallback(SnapToddler instance);
            }
        }

        public class RouteIn : ChildSituation<DaycareToddlerDropoffSituation>
        {
            public RouteIn()
            {
            }

            public RouteIn(DaycareToddlerDropoffSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Queues the visit-and-wait interaction for the adult at the front of its queue,
            /// toward the owner's home lot. Its success only logs; moving past this state comes
            /// through the parent's OnGreeted or OnStormOff.
            /// </summary>
            public override void Init(DaycareToddlerDropoffSituation parent)
            {
                Sim childSim = Parent.ChildSim;
                Lot lot = childSim.LotCurrent;
                Sim adultSim = Parent.AdultSim;
                DaycareTransportSituation.VisitLotAndWaitForDaycareGreeting visitLotAndWaitForDaycareGreeting =
                    DaycareTransportSituation.VisitLotAndWaitForDaycareGreeting.
                    VisitLotAndWaitForDaycareGreetingSingleton.CreateInstanceWithCallbacks(
                    Parent.Daycare.OwnerSim.LotHome, adultSim, 
                    Daycare.kDaycareInteractionPriority, false, false, null, 
                    new Callback(Parent.LogInteractionCompleted), new Callback(Parent.OnStateFailed)) 
                    as DaycareTransportSituation.VisitLotAndWaitForDaycareGreeting;
                adultSim.InteractionQueue.AddNext(visitLotAndWaitForDaycareGreeting);
            }
        }

        public class PutDownInside : ChildSituation<DaycareToddlerDropoffSituation>
        {
            public PutDownInside()
            {
            }

            public PutDownInside(DaycareToddlerDropoffSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Puts the toddler at the door's inside slot, searching indoors for a location. A
            /// failure is reported through OnStateFailed, and Fail maps a failed PutDownInside to
            /// PutDownAtCaregiver. With no usable door, the caregiver fallback starts directly.
            /// </summary>
            public override void Init(DaycareToddlerDropoffSituation parent)
            {
                Vector3 frontDoorPosition = GetFrontDoorPosition();
                if (frontDoorPosition != Vector3.Invalid)
                {
                    Parent.PutDownChildAtPosition(frontDoorPosition, 
                        new Callback(Parent.OnStateFailed), ChildUtils.Where.SpecificSpot, 
                        GlobalFunctions.FindGoodLocationStrategies.Indoors);
                    return;
                }
                Parent.AddDebugEventLogEntry("Put down child no front door found");
                Parent.SetState(new PutDownAtCaregiver(Parent));
            }

            /// <summary>
            /// Takes the apartment door on lots with virtual residential slots, and otherwise any
            /// front door. It returns the position of the first routing slot that lies in the room
            /// from GetAdjoiningRoom(0). It returns Vector3.Invalid when there is no door or no
            /// slot matches.
            /// </summary>
            private Vector3 GetFrontDoorPosition()
            {
                Door door;
                if (Lot.HasVirtualResidentialSlots)
                {
                    door = Lot.FindApartmentDoor();
                }
                else
                {
                    door = Lot.GetFrontDoor(eFrontDoorType.kAll);
                }
                if (door != null)
                {
                    int adjoiningRoom = door.GetAdjoiningRoom(0);
                    Slot[] routingSlots = door.GetRoutingSlots();
                    for (int i = 0; i < routingSlots.Length; i++)
                    {
                        Slot slot = routingSlots[i];
                        if (door.GetRoomIdOfSlot(slot) == adjoiningRoom)
                        {
                            return door.GetPositionOfSlot(slot);
                        }
                    }
                }
                return Vector3.Invalid;
            }
        }

        public class PutDownAtCaregiver : ChildSituation<DaycareToddlerDropoffSituation>
        {
            public PutDownAtCaregiver()
            {
            }

            public PutDownAtCaregiver(DaycareToddlerDropoffSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Only when the owner is on this state's lot is the toddler put at the owner's
            /// position, using every location strategy. Otherwise PutDownAnywhere starts at once.
            /// </summary>
            public override void Init(DaycareToddlerDropoffSituation parent)
            {
                Sim ownerSim = Parent.Daycare.OwnerSim;
                if (ownerSim.LotCurrent == Lot)
                {
                    Parent.PutDownChildAtPosition(ownerSim.Position, new Callback(OnFailed), ChildUtils.Where.SpecificSpot, 
                        GlobalFunctions.FindGoodLocationStrategies.All);
                    return;
                }
                Parent.SetState(new PutDownAnywhere(Parent));
            }

            /// <summary>
            /// This own failure handler, used instead of OnStateFailed, sends a failed caregiver
            /// put-down straight to PutDownAnywhere. While the world shuts down it does nothing,
            /// and the state stays as it is.
            /// </summary>
            private void OnFailed(Sim s, float x)
            {
                if (!GameStates.IsWorldShuttingDown)
                {
                    Parent.AddDebugEventLogEntry("Put down child at caregiver interaction failed");
                    Parent.SetState(new PutDownAnywhere(Parent));
                }
            }
        }

        public class PutDownAnywhere : ChildSituation<DaycareToddlerDropoffSituation>
        {
            public PutDownAnywhere()
            {
            }

            public PutDownAnywhere(DaycareToddlerDropoffSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Last fallback: the best spot near the adult, using every strategy. A failure reaches
            /// Fail, which treats PutDownAnywhere like a routing failure and sends the adult home
            /// with a missed appointment.
            /// </summary>
            public override void Init(DaycareToddlerDropoffSituation parent)
            {
                Parent.PutDownChildAtPosition(Parent.AdultSim.Position, new Callback(Parent.OnStateFailed), 
                    ChildUtils.Where.BestSpot, GlobalFunctions.FindGoodLocationStrategies.All);
            }
        }

        /// <summary>
        /// Shared by all dropoffs. Only Init increments it, and its value staggers the teleport
        /// waits.
        /// </summary>
        public static int DropoffIndex;
    }
}
