/*
 * Moves one child, identified by mChildSimDescId, between home and a daycare. Subclasses supply
 * OnGreeted, OnStormOff, Retry and Fail. Init spawns the child off-screen if needed and adds the
 * child to the situation. AddPerson then switches off the child's autonomy and socials until
 * RemovePerson restores them. A failed step calls OnAttemptFailed, which schedules a retry alarm
 * up to three times and then a fail alarm, with at most one alarm pending. Events are written to a
 * timestamped debug log, which CleanUp hands to the child's DaycareChildManager. The nested
 * VisitLotAndWaitForDaycareGreeting and WaitForCaregiver interactions route a sim to the daycare
 * lot and call OnGreeted or OnStormOff.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.RouteDestinations;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;

using Sims3.Gameplay.UI;
using Sims3.Gameplay.Services;

using Sims3.Gameplay.CAS;

using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;


using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public abstract class DaycareTransportSituation : DaycareSituation
    {
        /// <summary>
        /// Three retries are allowed: with mNumRetries at 0, 1 and 2 a retry is scheduled, and the
        /// fourth failure, at 3, schedules Fail.
        /// </summary>
        const int kMaxNumRetries = 3;
        /// <summary>
        /// Delay in sim minutes before either the retry or the fail callback runs.
        /// </summary>
        const float kRetryDelayMinutes = 5;

        /// <summary>
        /// Counts scheduled retries; the code here only increments it, so the budget covers the
        /// whole situation.
        /// </summary>
        int mNumRetries = 0;

        /// <summary>
        /// Resolved on every access by ChildSimDesc and ChildSim, either of which can return null.
        /// </summary>
        protected ulong mChildSimDescId;

        public abstract void OnGreeted();

        public abstract void OnStormOff();

        protected SimDescription ChildSimDesc
        {
            get
            {
                SimDescription simDesc = SimDescription.Find(mChildSimDescId);
                return simDesc;
            }
        }

        protected Sim ChildSim
        {
            get
            {
                SimDescription simDesc = ChildSimDesc;
                if (simDesc != null)
                {
                    return simDesc.CreatedSim;
                }
                return null;
            }
        }

        /// <summary>
        /// One handle shared by the retry and fail alarms. A valid handle means one is pending, and
        /// OnAttemptFailed then ignores further failures.
        /// </summary>
        AlarmHandle mRetryFailAlarmHandle = AlarmHandle.kInvalidHandle;
        StringBuilder mDebugEventLogStringBuilder = new StringBuilder();
        /// <summary>
        /// Invalid until the first entry, which therefore shows 0 elapsed minutes.
        /// </summary>
        DateAndTime mLastDebugLogEntryTime = DateAndTime.Invalid;

        public DaycareTransportSituation() {}
        public DaycareTransportSituation(Daycare daycare, SimDescription childSimDesc) : base(daycare)
        {
            mChildSimDescId = childSimDesc.SimDescriptionId;
        }

        /// <summary>
        /// The child is added only if instantiation produced a sim; otherwise the situation has no
        /// participant yet.
        /// </summary>
        protected override void Init()
        {
            AddDebugEventLogEntry("starting transport situation " + GetType().FullName);

            InstantiateChild();

            if (ChildSim != null)
            {
                AddPerson(ChildSim);
            }

            AddDebugEventLogEntry("child " + ChildSimDesc + " instantiated and added to situation");
        }

        /// <summary>
        /// The log is saved before base.CleanUp removes the participants, so it ends with the
        /// completion entry.
        /// </summary>
        protected override void CleanUp()
        {
            AddDebugEventLogEntry("completed transport situation " + GetType().FullName);

            DaycareChildManager manager = Daycare.GetChildManager(mChildSimDescId);
            if (manager != null)
            {
                manager.PreviousTransportSituationDebugString = mDebugEventLogStringBuilder.ToString();
            }

            base.CleanUp();
        }

        /// <summary>
        /// Membership is read before base.OnParticipantDeleted removes the sim, because afterwards
        /// the check would always fail. The base may already have exited when the owner was
        /// deleted, hence the SituationExited check.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            bool stillInSituation = IsSimStillInSituation(participant);

            base.OnParticipantDeleted(participant);

            if (stillInSituation)
            {
                AddDebugEventLogEntry("Participant " + participant + " deleted");
                if (!SituationExited)
                {
                    TerminateSituation();
                }
            }
        }

        /// <summary>
        /// Termination is deferred through a zero-minute persisted alarm owned by this situation
        /// instead of running inside the event callback.
        /// </summary>
        public override void OnChildAgedUp(SimDescription childSimDesc)
        {
            // kill the situation, the child has aged too old for this situation to make sense

            AlarmManager.Global.AddAlarm(0f, TimeUnit.Minutes, TerminateSituation, "DaycareTransportSituation OnChildAgedUp "+childSimDesc,
                AlarmType.AlwaysPersisted, this);
        }

        /// <summary>
        /// The child is force-removed only if its sim still validates; Exit runs in either case.
        /// </summary>
        public override void TerminateSituation()
        {
            if (SimDescription.ValidateSim(mChildSimDescId))
            {
                ForceRemovePerson(ChildSim);
            }
            Exit();
        }

        /// <summary>
        /// Paired with RemovePerson. The autonomy-disabled counter is incremented here and must be
        /// decremented exactly once there.
        /// </summary>
        public override void AddPerson(Sim sim)
        {
            base.AddPerson(sim);
            sim.Autonomy.IncrementAutonomyDisabled();

            sim.DisableAutonomousInteractions();

            sim.SimDescription.ShowSocialsOnSim = false;
        }

        /// <summary>
        /// Restores socials and autonomy only for a sim that still exists.
        /// </summary>
        public override void RemovePerson(Sim sim)
        {
            base.RemovePerson(sim);
            if (!sim.HasBeenDestroyed)
            {
                sim.SimDescription.ShowSocialsOnSim = true;
                sim.Autonomy.DecrementAutonomyDisabled();
                sim.EnableAutonomousInteractions();
            }
        }

        /// <summary>
        /// Registers the age-up listener before spawning the child. Adding the child to the
        /// situation is left to Init.
        /// </summary>
        void InstantiateChild()
        {
            SimDescription simDesc = SimDescription.Find(mChildSimDescId);
            if (simDesc != null)
            {
                AddAgeUpListenerIfChild(simDesc);

                if (simDesc.CreatedSim == null)
                {
                    // A child without a home lot is spawned on the daycare owner's home lot.
                    Lot destLot = simDesc.LotHome;
                    if (destLot == null)
                    {
                        // if they're lotless, they stay at their parent's house
                        destLot = Daycare.OwnerDescription.LotHome;
                    }

                    simDesc.InstantiateOffScreen(destLot);
                }                
            }            
        }

        /// <summary>
        /// After a reset, autonomous interactions are disabled again and any pending retry or fail
        /// alarm is dropped, so a stale callback cannot fire.
        /// </summary>
        public override void OnReset(Sim s)
        {
            s.DisableAutonomousInteractions();

            //We are potentially leaving this situation's reset to restore our position, so get rid of pending alarms
            if (SimDescription.ValidateSim(mChildSimDescId))
            {
                ChildSim.RemoveAlarm(mRetryFailAlarmHandle);
            }
            mRetryFailAlarmHandle = AlarmHandle.kInvalidHandle;

            base.OnReset(s);
        }

        /// <summary>
        /// The handle is cleared first, so a failure during Retry can schedule a new alarm. If the
        /// child no longer validates, the situation exits instead.
        /// </summary>
        void RetryAlarmCallback()
        {
            mRetryFailAlarmHandle = AlarmHandle.kInvalidHandle;
            if (SimDescription.ValidateSim(mChildSimDescId))
            {
                Retry();
                AddDebugEventLogEntry("retry attempted");
            }
            else
            {
                AddDebugEventLogEntry("invalid child sim");
                Exit();
            }
        }

        void FailAlarmCallback()
        {
            mRetryFailAlarmHandle = AlarmHandle.kInvalidHandle;
            AddDebugEventLogEntry("transport situation failed");
            Fail();
        }

        protected virtual void Retry()
        {
        }

        protected virtual void Fail()
        {
        }

        protected virtual void CancelAllActorInteractions()
        {
            Sim sim = ChildSim;
            if (sim != null)
            {
                sim.InteractionQueue.CancelAllInteractions();
            }
        }

        /// <summary>
        /// The checks run in order: an exited situation does nothing, an invalid child exits, and a
        /// pending alarm swallows the failure. Otherwise a retry or fail alarm is scheduled and the
        /// child's queued interactions are cancelled.
        /// </summary>
        public void OnAttemptFailed()
        {
            if (SituationExited)
            {
                return;
            }

            if (!SimDescription.ValidateSim(mChildSimDescId))
            {
                Exit();
                return;
            }

            if (mRetryFailAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                return;
            }

            if (mNumRetries < kMaxNumRetries)
            {
                mNumRetries++;

                // The alarm is attached to the child sim, so OnReset removes it from there.
                mRetryFailAlarmHandle = ChildSim.AddAlarm(kRetryDelayMinutes, TimeUnit.Minutes, RetryAlarmCallback,
                    "Retry DaycareTransportSituation for child " + ChildSim, AlarmType.AlwaysPersisted);
            }
            else
            {
                mRetryFailAlarmHandle = ChildSim.AddAlarm(kRetryDelayMinutes, TimeUnit.Minutes, FailAlarmCallback,
                    "Retry DaycareTransportSituation for child " + ChildSim, AlarmType.AlwaysPersisted);
            }

            CancelAllActorInteractions();
        }

        /// <summary>
        /// Callback with a (Sim, float) signature that sends any state failure into the retry
        /// logic.
        /// </summary>
        protected void OnStateFailed( Sim s, float x )
        {
            OnAttemptFailed();
        }

        protected void LogInteractionCompleted( Sim s, float x )
        {
        }

        protected void ExitOnCompleted( Sim s, float x )
        {
            LogInteractionCompleted( s, x );
            Exit();
        }

        /// <summary>
        /// Like ExitOnCompleted, but termination is deferred through a zero-minute alarm and also
        /// force-removes the child.
        /// </summary>
        protected void TerminateOnCompleted( Sim s, float x )
        {
            LogInteractionCompleted( s, x );
            AlarmManager.Global.AddAlarm(0f, TimeUnit.Minutes, TerminateSituation, "DaycareTransportSituation - TerminateOnCompleted", 
                AlarmType.AlwaysPersisted, this);
        }

        /// <summary>
        /// Each entry is the current time, then the event text with the sim minutes since the
        /// previous entry in brackets. Entries ten minutes apart end with "[10]".
        /// </summary>
        protected void AddDebugEventLogEntry(string newEventString)
        {
            DateAndTime nowTA = SimClock.CurrentTime();
            float elapsedMinutes;
            if (mLastDebugLogEntryTime != DateAndTime.Invalid)
            {
                elapsedMinutes = SimClock.ElapsedTime(TimeUnit.Minutes, mLastDebugLogEntryTime);
            }
            else
            {
                elapsedMinutes = 0;
            }

            mDebugEventLogStringBuilder.AppendLine(nowTA.ToString());
            mDebugEventLogStringBuilder.AppendLine(newEventString + " [" + elapsedMinutes + "]\n");

            mLastDebugLogEntryTime = nowTA;
        }

        public class VisitLotAndWaitForDaycareGreeting : VisitLot
        {
            /// <summary>
            /// The actor greets the lot before the base arrival handling runs.
            /// </summary>
            protected override void SimArrivedAtLot(List<Sim> followers)
            {
                Actor.GreetSimOnLot(Target);
                base.SimArrivedAtLot(followers);
            }

            /// <summary>
            /// Outdoor hosts and the callbox are ignored and the sim is not moved away from the
            /// door. A failed visit still counts if the actor already stands on the target lot.
            /// </summary>
            protected override bool Run()
            {
                IgnoreOutdoorHosts = true;
                IgnoreCallbox = true;
                mMoveAwayfromDoor = false;

                bool visitLotSuccess = base.Run();

                if (visitLotSuccess || Actor.LotCurrent == Target)
                {
                    // Only a transport situation can continue; any other result, or a missing
                    // daycare owner sim, makes the interaction return false.
                    DaycareTransportSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(Actor) as DaycareTransportSituation;

                    if (daycareSituation != null)
                    {
                        Sim adult = daycareSituation.Daycare.OwnerSim;

                        if (adult == null)
                        {
                            return false;
                        }

                        int numBabies, numToddlers, numCaregivers;
                        Sim highestAgedCaregiverPresent;
                        CaregiverRoutingMonitor.CountBabiesToddlersAndCaregivers(adult.Household, adult.LotHome, null, out numBabies, out numToddlers, out numCaregivers, out highestAgedCaregiverPresent, true);
                        // A child walks in directly. Otherwise the hand-off needs a caregiver on the
                        // lot (the second count out, named numToddlers here, is the caregiver count),
                        // so without one the sim waits for a caregiver.
                        if (numToddlers > 0 || Actor.SimDescription.Child)
                        {
                            daycareSituation.OnGreeted();
                        }
                        else
                        {
                            // With no caregiver present, the sim steps away from the door, the
                            // owner is notified, and WaitForCaregiver is queued as a continuation.
                            // If the push fails, the interaction returns false.
                            Target.MoveAwayFromDoor(Actor, Target);
                            adult.ShowTNSIfSelectable(TNSNames.WhereIsTheDaycareCaregiverTNS, Actor, null, null, Actor.IsFemale, false);

                            if (!Actor.InteractionQueue.TryPushAsContinuation(this, WaitForCaregiver.Singleton))
                            {
                                return false;
                            }
                        }

                        return true;
                    }

                    return false;
                }

                return false;
            }

            public static VisitLotAndWaitForDaycareGreetingDefinition VisitLotAndWaitForDaycareGreetingSingleton =
                new VisitLotAndWaitForDaycareGreetingDefinition();

            public class VisitLotAndWaitForDaycareGreetingDefinition : VisitLot.Definition
            {
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    InteractionInstance instance = new VisitLotAndWaitForDaycareGreeting();
                    instance.Init(ref parameters);
                    // The visit runs on foot or, dropping a toddler off, with the toddler still in the
                    // parent's arms, to be put down once greeted.
                    PosturePreconditionOptionsData options = new PosturePreconditionOptionsData();
                    options.AddOption(new PosturePreconditionSetData(CommodityKind.Standing, 1f));
                    options.AddOption(new PosturePreconditionSetData(CommodityKind.CarryingChild, 1f));
                    instance.PosturePreconditions = new PreconditionOptions(options);
                    return instance;
                }

                /// <summary>
                /// Always available; whether to run the visit is decided by the code that queues
                /// it.
                /// </summary>
                protected override bool Test(Sim a, Core.Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public sealed class WaitForCaregiver : Interaction<Sim, Lot>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // DoLoop calls LoopDel until an exit reason is set. TimedOut is checked first, so
                // if LoopDel sets both Finished and TimedOut in the same tick, the sim storms off.
                DoLoop(ExitReason.Default, LoopDel);

                DaycareTransportSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(Actor) as DaycareTransportSituation;

                if (Actor.HasExitReason(ExitReason.TimedOut))
                {
                    if (daycareSituation != null)
                    {
                        daycareSituation.OnStormOff();
                    }
                    else
                    {
                        // Without a transport situation, the sim simply goes home at the daycare
                        // interaction priority.
                        Sim.MakeSimGoHome(Actor, false, Daycare.kDaycareInteractionPriority);
                    }
                    return false;
                }

                // Greeted only through the Finished exit.
                if (daycareSituation == null || !Actor.HasExitReason(ExitReason.Finished))
                {
                    return false;
                }
                daycareSituation.OnGreeted();
                return true;
            }

            /// <summary>
            /// Runs every loop tick and recounts the owner's household on the owner's home lot.
            /// </summary>
            void LoopDel(StateMachineClient unused, LoopData ld)
            {
                DaycareTransportSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(Actor) as DaycareTransportSituation;

                Sim homeSim = null;

                if (daycareSituation != null)
                {
                    homeSim = daycareSituation.Daycare.OwnerSim;
                }

                if (homeSim != null)
                {

                    int numBabies, numToddlers, numAdults;
                    Sim highestAgedAdultPresent;
                    CaregiverRoutingMonitor.CountBabiesToddlersAndCaregivers(homeSim.Household, homeSim.LotHome, null, out numBabies, out numToddlers, out numAdults, out highestAgedAdultPresent, true);
                    // Any caregiver present ends the wait as greeted (the second count out, named
                    // numToddlers here, is the caregiver count).
                    if (numToddlers > 0)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }

                // timeout, give up
                if (homeSim == null || ld.mLifeTime > Daycare.kParentDropOffGiveupTimeMinutes)
                {
                    Actor.AddExitReason(ExitReason.TimedOut);
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, Lot, WaitForCaregiver>
            {
                protected override bool Test(Sim a, Core.Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
    }
}
