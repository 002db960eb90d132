/*
 * Runs one guest's visit to a residential lot. Create screens out guests who get no visit, picks a
 * host and sets the first child state. The child states (door, greeting, socializing, misbehaving,
 * left alone, leaving) are swapped in through SetState and read shared parent fields such as
 * mHosts, mMostFriendlyHost, Reason and the stay-over flags. Two repeating alarms keep the host
 * list in step with who is home and decide when the guest must go. Event listeners per participant
 * react to relationship changes and to the guest leaving the lot. CleanUp undoes roles, greeting,
 * listeners and alarms.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Root situation for one guest on one lot. Household members at home become hosts, and the
    /// current child state decides what the guest and hosts are pushed to do.
    /// </summary>
    public class VisitSituation : Sims3.Gameplay.Autonomy.RootSituation
    {
        /// <summary>
        /// Compared against minutes elapsed in GuestLeftAlone while an unhosted guest is still
        /// indoors. With the default 240, the guest is reset and sent home once more than four
        /// hours have passed.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: Sim minutes. How long to wait before resetting the sim and magically moving him home")]
        public static float kForceOutsideResetSendHomeTime = 240f;

        /// <summary>
        /// Checked in GuestLeftAlone after the reset limit above. With defaults 120 and 240, an
        /// indoor guest is teleported outside between two and four hours, and reset after four.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Range: Sim minutes. How long to wait before resetting the sim and magically moving him home"), Sims3.SimIFace.Tunable]
        public static float kForceOutsideTeleportTime = 120f;

        [Sims3.SimIFace.TunableComment("Range: -100 to 100. If LTR is below this, the sim won't be invited in"), Sims3.SimIFace.Tunable]
        public static float kLTRThresholdForInviteIn = -20f;

        /// <summary>
        /// Compared with the running mGuestInappropriateness sum. Only a total strictly above it
        /// ends the visit, so with 1 and steps of 0.5 the third step expels the guest.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: 0-5. Inappropriate score threshold above which guests will get chucked out")]
        private static float sInappropriateGuestThresholdForExpulsion = 1f;

        /// <summary>
        /// Together with the maximum below, sets the Gaussian wait range that WaitOutside uses for
        /// uninvited guests.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Range: Sim hours. Minimum time to wait outside door after ringing the bell."), Sims3.SimIFace.Tunable]
        private static float kMinWaitingTimeWhenNotInvited = 0.25f;

        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: Sim hours. Minimum time to wait outside door after ringing the bell.")]
        private static float kMaxWaitingTimeWhenNotInvited = 0.75f;

        /// <summary>
        /// Read through GetMinWaitingTimeWhenInvited when the guest's social component reports an
        /// invitation to the current lot.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: Sim hours. Minimum time to wait outside door after ringing the bell when invited over.")]
        private static float kMinWaitingTimeWhenInvited = 1f;

        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: Sim hours. Maximum time to wait outside door after ringing the bell when invited over.")]
        private static float kMaxWaitingTimeWhenInvited = 2f;

        /// <summary>
        /// Foreign visitors use this pair in place of the invited pair. The maximum also sets how
        /// long VisitorWantsToComeIn waits for a greeting.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range: Sim hours. Minimum time that Foreign Visitors will wait outside door after ringing the bell when invited over.")]
        private static float kMinWaitingTimeForeignVisitor = 2f;

        [Sims3.SimIFace.TunableComment("Range: Sim hours. Maximum time that Foreign Visitors will wait outside door after ringing the bell when invited over."), Sims3.SimIFace.Tunable]
        private static float kMaxWaitingTimeForeignVisitor = 3f;

        /// <summary>
        /// Short-term desire that each host gets toward the guest when the Socializing state
        /// starts. Remove and CleanUp clear it again.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        private static float sDesireToSocializeWithGuest = 100f;

        /// <summary>
        /// Length in hours of the one-shot greeting alarm set in VisitorWantsToComeIn, unless the
        /// guest is a foreign visitor.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("How long (in hours) the visitor will stay on the lot ungreeted before returning home")]
        private static float sMaxWaitForGreeting = 1f;

        /// <summary>
        /// Delay in minutes between invite-in retries in VisitorWantsToComeIn.InvitedInFailed.
        /// </summary>
        [Sims3.SimIFace.TunableComment("How long (in minutes) before the host will retry an attept to invite a Sim inside."), Sims3.SimIFace.Tunable]
        private static float kWaitTimeToRetryGreet = 2f;

        /// <summary>
        /// Amount of Inappropriate short-term commodity added to a host's relationship with the
        /// guest. It is applied only while the current STC counts as positive.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("How much the Inappropriateness STC changes when the guest acts strangely")]
        private static int kInappropriateIncrease = 50;

        /// <summary>
        /// First delay of the CheckIfItsTimeToLeave alarm. Also the threshold for
        /// HasBeenInsideForLessThanMinVisitingTime, measured from WhenInvitedIn.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Range: Sim hours. Minimum visiting time before the guest might decide to leave."), Sims3.SimIFace.Tunable]
        private static float kMinVisitingTime = 1f;

        /// <summary>
        /// Age limit in days for the stay-over timestamps on relationships that IsInvitedOver
        /// reads.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range:  Sim days.  Description:  Number of days after inviting a Sim over for which the visit situation will automatically start that Sim in the greeted state.")]
        private static float kAskToStayOverDaysPermission = 1f;

        /// <summary>
        /// InvitedInFailed retries while its counter is below this. With 3, the fourth failure ends
        /// the wait.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("The number Of times a guest will retry to be invited in by the host.")]
        public static int kInviteInNumRetries = 3;

        /// <summary>
        /// Opens the night window in CheckIfItsTimeToLeave in which a guest allowed to stay counts
        /// as having stayed over.
        /// </summary>
        [Sims3.SimIFace.TunableComment("Range:  Sim time.  Description:  Starting time of day at which a Sim can 'Ask to Stay Over'.  This should not be tuned to be earlier than kStayOverClearTime"), Sims3.SimIFace.Tunable]
        private static float kAskToStayOverTimeStart = 20f;

        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range:  Sim time.  Description:  Ending time of day at which a Sim can 'Ask to Stay Over'")]
        private static float kAskToStayOverTimeEnd = 2f;

        /// <summary>
        /// Closes the night window and opens the morning one. Once a guest has stayed over, being
        /// in the morning window clears AllowedToStayOver.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Allowed to Stay Sims, will get their allowedToStay Status cleared at this time. They will then drop into normal visit conditions. This time must be after kEndUnacceptableVisitTime or the Sim will Leave right away.")]
        private static float kStayOverClearTime = 6f;

        /// <summary>
        /// With the end time below, forms the window IsTooLateToVisit tests against the hour of
        /// day.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("If not invited to stay, this is the start time a visitor will not stay over anymore. kStartUnacceptableVisitTime & kEndUnacceptableVisitTime")]
        private static float kStartUnacceptableVisitTime = 24f;

        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("If not invited to stay, this is the start time a visitor will not stay over anymore. kStartUnacceptableVisitTime & kEndUnacceptableVisitTime")]
        private static float kEndUnacceptableVisitTime = 5f;

        /// <summary>
        /// Minimum hours between unforced warning notifications in ShowInappropriateWarningTNS.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Time in Sim hours between inappropriate warning TNSes")]
        private static float kTimeBetweenWarningTNS = 1f;

        /// <summary>
        /// Floor applied in UpdateInappropriatenessLevels to the LTR privilege of a guest allowed
        /// to stay over.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Privilege level for visitors that are allowed to spend the night.  Used only if the Sim's actual privilege level is less than this value.  This value is overriding those in Socializing.xls > LTR tab > VisitorPrivileges column.")]
        private static float kVisitorPrivilegesForStayOver = 4f;

        /// <summary>
        /// This and the following _Descendants values are returned by the Get... accessors, or read
        /// in IsInvitedOver, instead of the plain ones while the visit is marked as visiting
        /// descendants.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range:  Sim days.  Description: Descendants Version: Number of days after inviting a Sim over for which the visit situation will automatically start that Sim in the greeted state.")]
        private static float kAskToStayOverDaysPermission_Descendants = 1f;

        [Sims3.SimIFace.TunableComment("Range:  Sim time.  Description: Descendants Version:  Starting time of day at which a Sim can 'Ask to Stay Over'.  This should not be tuned to be earlier than kStayOverClearTime"), Sims3.SimIFace.Tunable]
        private static float kAskToStayOverTimeStart_Descendants = 10f;

        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Range:  Sim time.  Description Descendants Version::  Ending time of day at which a Sim can 'Ask to Stay Over'")]
        private static float kAskToStayOverTimeEnd_Descendants = 2f;

        [Sims3.SimIFace.TunableComment("Range:  Sim time. Description Descendants Version: Allowed to Stay Sims, will get their allowedToStay Status cleared at this time. They will then drop into normal visit conditions. This time must be after kEndUnacceptableVisitTime or the Sim will Leave right away."), Sims3.SimIFace.Tunable]
        private static float kStayOverClearTime_Descendants = 6f;

        [Sims3.SimIFace.TunableComment("Range: -1 (not allowed to do anything) and 4 (allowed to do everything) : Description Descendants Version: Privilege level for visitors that are allowed to spend the night.  Used only if the Sim's actual privilege level is less than this value.  This value is overriding those in Socializing.xls > LTR tab > VisitorPrivileges column."), Sims3.SimIFace.Tunable]
        private static float kVisitorPrivilegesForStayOver_Descendants = 4f;

        private const string sLocalizationKey = "Gameplay/Situations/VisitSituation";

        /// <summary>
        /// Listeners per participant. Remove and CleanUp unregister them, and PostWorldFixUp
        /// re-registers the ones not yet completed after a load.
        /// </summary>
        private Dictionary<Sim, List<EventListener>> mEventListeners = new Dictionary<Sim, List<EventListener>>();

        /// <summary>
        /// Household members currently taking part as hosts. It is kept in step with who is at home
        /// by CheckForArrivingAndLeaving.
        /// </summary>
        private List<Sim> mHosts = new List<Sim>();

        /// <summary>
        /// Why the guest is being sent away. It is None until a TimeForGuestToLeave state is built,
        /// and it chooses the notifications in MakeGuestHouseholdExitToYard and OnSimLeavingLot.
        /// </summary>
        public VisitSituation.GuestLeaveReason Reason;

        /// <summary>
        /// Set the first time OnSimLeavingLot gets past its filters, so the leaving notice is shown
        /// at most once per visit.
        /// </summary>
        public bool mbSimAnnouncedLeaving;

        /// <summary>
        /// Creation time. DoesLotRequireGreeting counts a host as having greeted only if they
        /// talked with the guest after this.
        /// </summary>
        private DateAndTime WhenCreated = new DateAndTime(0L);

        /// <summary>
        /// Zero ticks means the guest was never invited in. OnInvitedIn stamps it.
        /// </summary>
        private DateAndTime WhenInvitedIn = new DateAndTime(0L);

        /// <summary>
        /// Time of the last warning notification. Zero ticks lets the first warning through without
        /// the time limit.
        /// </summary>
        private DateAndTime mLastWarningTNS = new DateAndTime(0L);

        /// <summary>
        /// Last host removed who still existed. GuestLeftAlone names them in its notice to a
        /// selectable guest.
        /// </summary>
        private Sim mLastHostRemoved;

        /// <summary>
        /// Set during the night window while stay-over is allowed. The morning window then clears
        /// permission only if this was set.
        /// </summary>
        private bool mVisitorHasStayedOver;

        /// <summary>
        /// Host whose relationship decides the guest's visitor privileges and who answers the door.
        /// It can be null when nobody eligible is on the lot.
        /// </summary>
        private Sim mMostFriendlyHost;

        /// <summary>
        /// Host descended from the guest in the future world. Set only when EP11 is installed, and
        /// it triggers the Hug Ancestor greeting.
        /// </summary>
        private Sim mDescendantHost;

        /// <summary>
        /// Host named in leave notifications. Unlike mMostFriendlyHost it keeps the last non-null
        /// choice when no host is left.
        /// </summary>
        private Sim mPreviousHost;

        private Sim mGuest;

        /// <summary>
        /// Last long-term relationship type seen per host, so RelationshipChanged recomputes only
        /// when a host's type actually changes.
        /// </summary>
        private Dictionary<ObjectGuid, LongTermRelationshipTypes> mRelationshipDictionary = new Dictionary<ObjectGuid, LongTermRelationshipTypes>();

        /// <summary>
        /// Description id of a pet brought along. Zero means none, and OnSimLeavingLot sends that
        /// pet home with the owner.
        /// </summary>
        public ulong BroughtOverPetId;

        public Sims3.Gameplay.ActiveCareer.ActiveCareers.PortfolioActiveCareer.PortfolioPhotoData PortfolioPhotoData;

        /// <summary>
        /// Repeating CheckIfItsTimeToLeave alarm. It is removed in CleanUp.
        /// </summary>
        private AlarmHandle mAlarmHandle;

        private AlarmHandle mCheckForArrivingAndLeaving;

        /// <summary>
        /// Running sum of inappropriateness steps. It is never reduced within a visit.
        /// </summary>
        private float mGuestInappropriateness;

        private bool mAllowedToStayOver;

        private bool mIsVisitingDescendants;

        /// <summary>
        /// Parameterless constructor, needed for instances recreated on load.
        /// </summary>
        private VisitSituation()
        {
        }

        /// <summary>
        /// Sets up the visit. It starts both alarms, assigns the guest role, adds every household
        /// member at home as host and installs the guest's behaviour checks and lot-move listener.
        /// Create calls it only after its own screening.
        /// </summary>
        private VisitSituation(Sim guest, Lot lot, Sim mostFriendlyHost) : base(lot)
        {
            this.WhenCreated = SimClock.CurrentTime();
            lot.TimeOfLastVisit = SimClock.CurrentTime();
            // Fires first after kMinVisitingTime hours and then every half hour, so leaving is
            // never judged in the first hour.
            this.mAlarmHandle = AlarmManager.AddAlarmRepeating(VisitSituation.kMinVisitingTime, TimeUnit.Hours, new AlarmTimerCallback(this.CheckIfItsTimeToLeave), 0.5f, TimeUnit.Hours, "Visit CheckIfItsTimeToLeave", AlarmType.AlwaysPersisted, this.mGuest);
            // First fires after five minutes, then every ten, to keep hosts current and to exit
            // once the guest is neither on nor headed to the lot.
            this.mCheckForArrivingAndLeaving = AlarmManager.AddAlarmRepeating(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.CheckForArrivingAndLeaving), 10f, TimeUnit.Minutes, "Visit checking if hosts have arrived or left", AlarmType.AlwaysPersisted, this.mGuest);
            this.mGuest = guest.AssignRole(this);
            foreach (Sim sim in lot.Household.Sims)
            {
                if (sim.IsAtHome)
                {
                    this.AddHost(sim);
                }
            }
            this.mMostFriendlyHost = mostFriendlyHost;
            this.mPreviousHost = mostFriendlyHost;
            this.Reason = VisitSituation.GuestLeaveReason.None;
            foreach (Sim host in this.mHosts)
            {
                ActiveTopic.AddToSim(this.mGuest, "Visit", host, host);
                ActiveTopic.AddToSim(host, "Visit", host, host);
            }
            if (LotManager.RoomIdIsOutside(this.mGuest.RoomId))
            {
                ActiveTopic.AddToSim(this.mGuest, "Compliment Garden", this.mGuest, this.mGuest);
            }
            // NPC guests start with full hunger and bladder, so motive distress in
            // CheckIfItsTimeToLeave does not end a fresh visit at once.
            if (this.mGuest.IsNPC)
            {
                this.mGuest.Motives.SetValue(CommodityKind.Hunger, 100f);
                this.mGuest.Motives.SetValue(CommodityKind.Bladder, 100f);
            }
            // Privileges come from the long-term relationship with the chosen host. A missing host
            // counts as a stranger.
            LTRData ltrData;
            if (mostFriendlyHost != null)
            {
                LongTermRelationshipTypes ltr = Relationship.GetLongTermRelationship(mostFriendlyHost, this.mGuest);
                ltrData = LTRData.Get(ltr);
            }
            else
            {
                ltrData = LTRData.Get(LongTermRelationshipTypes.Stranger);
            }
            float visitorPrivileges = ltrData.VisitorPriveleges;
            Check inappropriateCheck = new Check(CheckType.InappropriateForVisitor, visitorPrivileges, new Callback(this.GuestStartingInappropriateAction), null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -100f));
            Check outsideLotCheck = new Check(CheckType.OutsideLot, null, null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -100f));
            Check selfRegardingCheck = new Check(CheckType.SelfRegarding, visitorPrivileges, null, null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -50f));
            Check[] checks;
            // Guests providing a service skip the self-regarding check. Butlers and Bonehilda also
            // get stay-over permission.
            if (this.mGuest.Service != null)
            {
                if (this.mGuest.IsPerformingAnyServiceOfType(ServiceType.Butler) || this.mGuest.SimDescription.IsBonehilda)
                {
                    this.AllowedToStayOver = true;
                }
                checks = new Check[]
                {
                    outsideLotCheck,
                    inappropriateCheck
                };
            }
            else
            {
                checks = new Check[]
                {
                    outsideLotCheck,
                    inappropriateCheck,
                    selfRegardingCheck
                };
            }
            this.AddChecks(this.mGuest, checks);
            DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForChild(this.mGuest);
            // Runs after AddChecks, so for a child at daycare the setter's handler removes the
            // inappropriate and self-regarding checks just added.
            if (daycareSituation != null)
            {
                this.AllowedToStayOver = true;
            }
            this.mEventListeners[this.mGuest] = new List<EventListener>();
            // GuestLeftLot ends the visit when the guest moves off the lot without being routed
            // back to it.
            this.mEventListeners[this.mGuest].Add(EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, new ProcessEventDelegate(this.GuestLeftLot), this.mGuest));
        }

        /// <summary>
        /// Makes a household member a host. A duplicate call returns at once. It gives the host an
        /// off-lot check and relationship listeners, and offers the guest the host-specific invite
        /// and send-away interactions.
        /// </summary>
        private void AddHost(Sim host)
        {
            if (this.mHosts.Contains(host))
            {
                return;
            }
            Check outsideLotCheck = new Check(CheckType.OutsideLot, null, null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -100f));
            Check[] checks = new Check[]
            {
                outsideLotCheck
            };
            this.AddChecks(host, checks);
            this.mEventListeners[host] = new List<EventListener>();
            // Both relationship events between guest and host go to RelationshipChanged, which
            // keeps the most friendly host and privileges current.
            this.mEventListeners[host].Add(EventTracker.AddListener(EventTypeId.kRelationshipChanged, new ProcessEventDelegate(this.RelationshipChanged), this.mGuest, host));
            this.mEventListeners[host].Add(EventTracker.AddListener(EventTypeId.kRelationshipLTRChanged, new ProcessEventDelegate(this.RelationshipChanged), this.mGuest, host));
            // Human guests can be invited in singly or all together. Pets get a separate pet
            // invite.
            if (this.mGuest.IsHuman)
            {
                SituationSocial.Definition inviteIn = new NotAutonomousForSelectableSims("Invite In", new string[0], null, false);
                SituationSocial.Definition inviteEveryoneIn = new NotAutonomousForSelectableSims("Invite Everyone In", new string[0], null, false);
                this.AddSituationSpecificInteraction(this.mGuest, host, inviteIn, null, null, null, "Sims3.Gameplay.Autonomy.InviteIn+Definition");
                this.AddSituationSpecificInteraction(this.mGuest, host, inviteEveryoneIn, null, null, null, "Sims3.Gameplay.Autonomy.InviteIn+Definition");
            }
            else
            {
                SituationSocial.Definition petInviteInside = new NotAutonomousForSelectableSims("Pet Invite Inside", new string[0], null, false);
                this.AddSituationSpecificInteraction(this.mGuest, host, petInviteInside, null, null, null, "Sims3.Gameplay.Autonomy.InviteIn+Definition");
            }
            // Foreign visitors (EP1) get the foreign-visitor refusal pair. Any other guest gets
            // Shoo, Ask to Leave (or its pet form), Ask Everyone to Leave and Ask to Stop.
            if (ForeignVisitorsSituation.TryGetForeignVisitorsSituation(this.mGuest) != null && GameUtils.IsInstalled(ProductVersion.EP1))
            {
                SituationSocial.Definition askForeignVisitorToLeave = new NotAutonomousForSelectableSims("Ask Foreign Visitor to Leave", new string[0], null, false);
                SituationSocial.Definition askEveryForeignVisitorToLeave = new NotAutonomousForSelectableSims("Ask Every Foreign Visitor to Leave", new string[0], null, false);
                this.AddSituationSpecificInteraction(this.mGuest, host, askForeignVisitorToLeave, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                this.AddSituationSpecificInteraction(this.mGuest, host, askEveryForeignVisitorToLeave, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
            }
            else
            {
                SituationSocial.Definition shoo = new NotAutonomousForSelectableSims("Shoo", new string[0], null, false);
                SituationSocial.Definition askToLeave;
                if (this.mGuest.IsHuman)
                {
                    askToLeave = new NotAutonomousForSelectableSims("Ask to Leave", new string[0], null, false);
                }
                else
                {
                    askToLeave = new NotAutonomousForSelectableSims("Ask Pet to Leave", new string[0], null, false);
                }
                askToLeave.DisallowInteractionNameCaching = true;
                SituationSocial.Definition askEveryoneToLeave = new NotAutonomousForSelectableSims("Ask Everyone to Leave", new string[0], null, false);
                this.AddSituationSpecificInteraction(this.mGuest, host, shoo, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                this.AddSituationSpecificInteraction(this.mGuest, host, askToLeave, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                this.AddSituationSpecificInteraction(this.mGuest, host, askEveryoneToLeave, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
                this.AddSituationSpecificInteraction(this.mGuest, host, Sim.AskToStop.DerivedSingleton, null, null, null, "Sims3.Gameplay.Actors.Sim+AskToStop+DerivedDefinition");
            }
            host.AssignRole(this);
            this.mHosts.Add(host);
            ActiveTopic.AddToSim(host, "Visit", host, host);
            ActiveTopic.AddToSim(this.mGuest, "Visit", host, host);
            // The first host added becomes the most friendly host if none is set yet.
            if (this.mMostFriendlyHost == null)
            {
                this.mMostFriendlyHost = host;
            }
            if (GameUtils.IsInstalled(ProductVersion.EP11) && GameUtils.IsFutureWorld())
            {
                if (this.mDescendantHost == null && FutureDescendantService.IsDescendantOf(host.SimDescription, this.mGuest.SimDescription))
                {
                    this.mDescendantHost = host;
                }
                // If a different host was picked as descendant but the most friendly host is also
                // a descendant, the most friendly host takes that role.
                if (this.mMostFriendlyHost != null && this.mDescendantHost != null && this.mMostFriendlyHost != this.mDescendantHost && FutureDescendantService.IsDescendantOf(this.mMostFriendlyHost.SimDescription, this.mGuest.SimDescription))
                {
                    this.mDescendantHost = this.mMostFriendlyHost;
                }
            }
            // A host coming home while the guest is waiting alone returns the guest to the door.
            if (this.Child is VisitSituation.GuestLeftAlone)
            {
                this.SetState(new VisitSituation.VisitorWantsToComeIn(this, null));
            }
        }

        /// <summary>
        /// Reverses AddHost for one host, then picks a new most friendly host from those still on
        /// the lot. The host's entry stays in mEventListeners, and a later AddHost overwrites it.
        /// </summary>
        private void RemoveHost(Sim host)
        {
            if (!this.mHosts.Contains(host))
            {
                return;
            }
            if (!host.HasBeenDestroyed)
            {
                this.mLastHostRemoved = host;
            }
            this.Remove(host);
            host.RemoveRole(this);
            this.mHosts.Remove(host);
            // Removes from mInteractions each entry whose pair matches one of the guest's
            // interactions for this host, one match per pair, before the guest drops them.
            if (this.mInteractions != null)
            {
                List<InteractionObjectPair> hostInteractions = this.mGuest.GetSituationSpecificInteractionsForActor(host);
                if (hostInteractions != null && this.mInteractions != null)
                {
                    for (int i = 0; i < hostInteractions.Count; i++)
                    {
                        for (int j = 0; j < this.mInteractions.Count; j++)
                        {
                            if (this.mInteractions[j].InteractionObjectPair == hostInteractions[i])
                            {
                                this.mInteractions.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    this.mGuest.RemoveSituationSpecificInteractions(host);
                }
            }
            // Losing the chosen host triggers a fresh search. If none is found, an active,
            // ungreeted guest is told there are no hosts, and mPreviousHost keeps the old name.
            if (this.mMostFriendlyHost == host)
            {
                this.mMostFriendlyHost = VisitSituation.FindMostFriendlyHost(this.Lot, this.mGuest);
                if (this.mMostFriendlyHost == null)
                {
                    if (this.mGuest.IsActiveSim && !this.mGuest.IsGreetedOnLot(this.Lot))
                    {
                        string text = VisitSituation.LocalizeString("NoHosts", new object[0]);
                        StyledNotification.Format format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, this.mGuest.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                        StyledNotification.Show(format);
                    }
                }
                else
                {
                    this.mPreviousHost = this.mMostFriendlyHost;
                }
            }
            this.mSimsWithInteractions.Remove(host);
        }

        /// <summary>
        /// Drops this host's desire to socialize with the guest and unregisters their listeners.
        /// </summary>
        private void Remove(Sim s)
        {
            s.SocialComponent.RemoveShortTermDesireToSocializeWith(this.mGuest);
            List<EventListener> listeners;
            if (this.mEventListeners.TryGetValue(s, out listeners))
            {
                foreach (EventListener listener in listeners)
                {
                    EventTracker.RemoveListener(listener);
                }
            }
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            this.OnParticipantRemoved(participant);
        }

        /// <summary>
        /// Losing the guest ends the whole situation. Losing anyone else only removes a host.
        /// </summary>
        private void OnParticipantRemoved(Sim participant)
        {
            if (participant == this.mGuest)
            {
                this.Exit();
                return;
            }
            this.RemoveHost(participant);
        }

        /// <summary>
        /// A participant whose home lot changes is treated as leaving the visit.
        /// </summary>
        public override void OnParticipantHomeLotChanged(Sim sim)
        {
            this.OnParticipantRemoved(sim);
        }

        /// <summary>
        /// Night window start, the descendants value when visiting descendants. With defaults 20
        /// and 10.
        /// </summary>
        protected virtual float GetAskToStayOverTimeStart()
        {
            if (this.mIsVisitingDescendants)
            {
                return VisitSituation.kAskToStayOverTimeStart_Descendants;
            }
            return VisitSituation.kAskToStayOverTimeStart;
        }

        /// <summary>
        /// Morning clear time. Both tunings default to 6.
        /// </summary>
        protected virtual float GetStayOverClearTime()
        {
            if (this.mIsVisitingDescendants)
            {
                return VisitSituation.kStayOverClearTime_Descendants;
            }
            return VisitSituation.kStayOverClearTime;
        }

        /// <summary>
        /// Privilege floor for guests allowed to stay. Both tunings default to 4.
        /// </summary>
        protected virtual float GetVisitorPrivilegesForStayOver()
        {
            if (this.mIsVisitingDescendants)
            {
                return VisitSituation.kVisitorPrivilegesForStayOver_Descendants;
            }
            return VisitSituation.kVisitorPrivilegesForStayOver;
        }

        /// <summary>
        /// Called after a world load, except when switching edit-in-game mode, to re-register each
        /// visit's stored listeners.
        /// </summary>
        public static void PostWorldLoad()
        {
            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                List<VisitSituation> situations = Situation.GetSituations<VisitSituation>();
                foreach (VisitSituation situation in situations)
                {
                    situation.PostWorldFixUp();
                }
            }
        }

        /// <summary>
        /// Puts every listener that has not completed back into the event tracker, so loaded visits
        /// again hear relationship and lot-move events.
        /// </summary>
        public void PostWorldFixUp()
        {
            foreach (KeyValuePair<Sim, List<EventListener>> pair in this.mEventListeners)
            {
                foreach (EventListener listener in pair.Value)
                {
                    if (!listener.IsCompleted)
                    {
                        EventTracker.AddListener(listener);
                    }
                }
            }
        }

        /// <summary>
        /// Alarm callback deciding whether the visit should end. Guests allowed to stay alone,
        /// angry ghosts and visits already in the leaving state are skipped. Guests allowed to stay
        /// over only update the stay-over bookkeeping.
        /// </summary>
        private void CheckIfItsTimeToLeave()
        {
            if (this.GuestIsAllowedToStayAlone())
            {
                return;
            }
            if (this.mGuest.Autonomy.Motives.HasMotive(CommodityKind.BeAngryGhost))
            {
                return;
            }
            if (this.Child is VisitSituation.TimeForGuestToLeave)
            {
                return;
            }
            if (this.AllowedToStayOver)
            {
                // Example with defaults: a guest allowed to stay at 18:00 is marked as having
                // stayed over by a tick after 20:00. A tick after 6:00 the next morning clears the
                // permission. A foreign visitor still allowed to stay is not marked.
                if (SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, this.GetAskToStayOverTimeStart(), this.GetStayOverClearTime()))
                {
                    ForeignVisitorsSituation foreignVisitorsSituation = ForeignVisitorsSituation.TryGetForeignVisitorsSituation(this.mGuest);
                    if (foreignVisitorsSituation == null || !foreignVisitorsSituation.IsStillAllowedStayOver(this.mGuest))
                    {
                        this.mVisitorHasStayedOver = true;
                    }
                }
                if (this.mVisitorHasStayedOver && SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, this.GetStayOverClearTime(), this.GetAskToStayOverTimeStart()))
                {
                    this.AllowedToStayOver = false;
                    this.mIsVisitingDescendants = false;
                }
                return;
            }
            // A selectable guest in a tomb room is left alone.
            if (this.mGuest.IsSelectable && TombRoomManager.IsObjectInATombRoom(this.mGuest))
            {
                return;
            }
            // Only NPC guests leave for motive distress, and not while at daycare. Otherwise
            // lateness alone sends a guest home.
            if (this.mGuest.Motives.InMotiveDistress && !this.mGuest.IsSelectable)
            {
                if (DaycareSituation.GetDaycareSituationForChild(this.mGuest) == null)
                {
                    this.SetState(new VisitSituation.TimeForGuestToLeave(this, VisitSituation.GuestLeaveReason.GuestInMotiveDistress));
                }
            }
            else if (VisitSituation.IsTooLateToVisit())
            {
                this.SetState(new VisitSituation.TimeForGuestToLeave(this, VisitSituation.GuestLeaveReason.TooLate));
            }
        }

        /// <summary>
        /// Alarm callback that adds household members who are at home, removes those who are not,
        /// and then handles an empty host list or a guest who has moved on.
        /// </summary>
        private void CheckForArrivingAndLeaving()
        {
            if (this.Lot.Household != null)
            {
                foreach (Sim sim in this.Lot.Household.Sims)
                {
                    if (sim.IsAtHome)
                    {
                        this.AddHost(sim);
                    }
                    else
                    {
                        this.RemoveHost(sim);
                    }
                }
            }
            if (this.GuestIsAllowedToStayAlone())
            {
                return;
            }
            // With no hosts, guests other than foreign visitors switch to GuestLeftAlone once. The
            // type test keeps that state from being rebuilt every tick.
            if (this.mHosts.Count == 0 && !(this.Child is VisitSituation.GuestLeftAlone) && ForeignVisitorsSituation.TryGetForeignVisitorsSituation(this.mGuest) == null)
            {
                this.SetState(new VisitSituation.GuestLeftAlone(this));
            }
            // A carried guest travels with its carrier, so the carrier's destination counts.
            Sim travellingSim = this.mGuest;
            BeingCarriedPosture carriedPosture = travellingSim.Posture as BeingCarriedPosture;
            if (carriedPosture != null)
            {
                travellingSim = carriedPosture.Parent;
            }
            if (travellingSim.RoutingComponent.GetDestinationLot() != this.Lot && this.mGuest.LotCurrent != this.Lot)
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Gaining permission clears the stayed-over mark and removes the behaviour checks. Losing
        /// it rebuilds them from the current relationship.
        /// </summary>
        private void OnAllowedToStayOverChanged()
        {
            if (this.AllowedToStayOver)
            {
                this.mVisitorHasStayedOver = false;
                this.RemoveCheck(this.mGuest, CheckType.InappropriateForVisitor);
                this.RemoveCheck(this.mGuest, CheckType.SelfRegarding);
                return;
            }
            this.UpdateInappropriatenessLevels();
        }

        /// <summary>
        /// Replaces the guest's behaviour checks using the privilege level of the most friendly
        /// host's relationship. Example: a level of 1 while allowed to stay over is raised to the
        /// floor of 4.
        /// </summary>
        private void UpdateInappropriatenessLevels()
        {
            this.RemoveCheck(this.mGuest, CheckType.SelfRegarding);
            this.RemoveCheck(this.mGuest, CheckType.InappropriateForVisitor);
            LTRData ltrData;
            if (this.mMostFriendlyHost != null)
            {
                LongTermRelationshipTypes ltr = Relationship.GetLongTermRelationship(this.mMostFriendlyHost, this.mGuest);
                ltrData = LTRData.Get(ltr);
            }
            else
            {
                ltrData = LTRData.Get(LongTermRelationshipTypes.Stranger);
            }
            float visitorPrivileges = ltrData.VisitorPriveleges;
            if (this.AllowedToStayOver && visitorPrivileges < this.GetVisitorPrivilegesForStayOver())
            {
                visitorPrivileges = this.GetVisitorPrivilegesForStayOver();
            }
            Check inappropriateCheck = new Check(CheckType.InappropriateForVisitor, visitorPrivileges, new Callback(this.GuestStartingInappropriateAction), null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -100f));
            Check selfRegardingCheck = new Check(CheckType.SelfRegarding, visitorPrivileges, null, null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -50f));
            Check[] checks = new Check[]
            {
                inappropriateCheck,
                selfRegardingCheck
            };
            this.AddChecks(this.mGuest, checks);
        }

        /// <summary>
        /// True for guests who may stay whatever the hosts do: service NPCs, sims working a job on
        /// this lot, firefighters on an emergency or returning to station, imaginary friends that
        /// are not real, and sims at daycare on this lot.
        /// </summary>
        private bool GuestIsAllowedToStayAlone()
        {
            if (this.mGuest.Service != null)
            {
                return true;
            }
            if (Occupation.SimIsWorkingAtJobOnLot(this.mGuest, this.Lot))
            {
                return true;
            }
            if (FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(this.mGuest) != null)
            {
                return true;
            }
            ActiveFireFighter fireFighter = this.mGuest.Occupation as ActiveFireFighter;
            if (fireFighter != null && fireFighter.HasReturnToStationAlarm)
            {
                return true;
            }
            OccultImaginaryFriend imaginaryFriend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(this.mGuest, out imaginaryFriend) && !imaginaryFriend.IsReal)
            {
                return true;
            }
            DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(this.mGuest);
            return daycareSituation != null && daycareSituation.Lot == this.Lot;
        }

        /// <summary>
        /// Listener for relationship events between guest and a host. The host is whichever side is
        /// not the guest. The host and privileges are refreshed only on a new or changed LTR type.
        /// </summary>
        private ListenerAction RelationshipChanged(Event e)
        {
            Sim actor = e.Actor as Sim;
            Sim target = e.TargetObject as Sim;
            Relationship relationship = Relationship.Get(actor, target, e.Id == EventTypeId.kRelationshipChanged);
            if (relationship != null)
            {
                LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
                Sim host = (actor == this.mGuest) ? target : actor;
                LongTermRelationshipTypes previousLTR;
                bool isNew = !this.mRelationshipDictionary.TryGetValue(host.ObjectId, out previousLTR);
                if (isNew || previousLTR != currentLTR)
                {
                    this.mRelationshipDictionary[host.ObjectId] = currentLTR;
                    this.mMostFriendlyHost = VisitSituation.FindMostFriendlyHost(this.Lot, this.mGuest);
                    this.UpdateInappropriatenessLevels();
                }
                if (e.Id == EventTypeId.kRelationshipChanged)
                {
                    CommodityTypes currentCommodity = relationship.STC.CurrentCommodity;
                    // An insulting or steamed STC that perceives the guest adds 0.5
                    // inappropriateness, and only that host responds. Example: the first two such
                    // events bring the sum to 1.0, which is not above the default threshold. The
                    // third makes 1.5 and the guest is sent away.
                    if ((currentCommodity == CommodityTypes.Insulting || currentCommodity == CommodityTypes.Steamed) && relationship.STC.IsPerceivedSim(this.mGuest))
                    {
                        this.GuestStartingInappropriateAction(this.mGuest, 0.5f, target);
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Listener for the guest moving lots. It keeps listening while the guest, or its carrier,
        /// is routing back here. Otherwise it ends the visit and removes itself.
        /// </summary>
        private ListenerAction GuestLeftLot(Event e)
        {
            Sim sim = e.Actor as Sim;
            BeingCarriedPosture carriedPosture = sim.Posture as BeingCarriedPosture;
            if (carriedPosture != null)
            {
                sim = carriedPosture.Parent;
            }
            if (sim.RoutingComponent.GetDestinationLot() == this.Lot)
            {
                return ListenerAction.Keep;
            }
            // A guest leaving a descendants' lot is first put into the leaving state with its own
            // reason, and the descendant and stay-over flags are cleared before Exit.
            if (this.mIsVisitingDescendants)
            {
                this.DoTimeForGuestToLeave(VisitSituation.GuestLeaveReason.LeftDescendantLot, null, null);
                this.mIsVisitingDescendants = false;
                this.mAllowedToStayOver = false;
            }
            this.Exit();
            return ListenerAction.Remove;
        }

        public void GuestStartingInappropriateAction(Sim actor, float x)
        {
            this.GuestStartingInappropriateAction(actor, x, null);
        }

        /// <summary>
        /// Adds x to the running inappropriateness and reacts. Guests with the good-way trait,
        /// off-lot sims, ancestors on a descendant lot, imaginary friends, daycare children,
        /// service NPCs and guests allowed to stay are exempt.
        /// </summary>
        private void GuestStartingInappropriateAction(Sim actor, float x, Sim onlyOneHostResponds)
        {
            if (actor.HasTrait(TraitNames.InappropriateButInAGoodWay))
            {
                return;
            }
            if (actor.LotCurrent == null || (GameUtils.IsFutureWorld() && actor.LotCurrent.IsFutureDescendantLot && FutureDescendantService.IsAncestorOfHousehold(actor.SimDescription, actor.LotCurrent.Household)))
            {
                return;
            }
            OccultImaginaryFriend imaginaryFriend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(actor, out imaginaryFriend) && !imaginaryFriend.IsReal)
            {
                return;
            }
            DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(this.mGuest);
            if (daycareSituation != null && daycareSituation.Lot == this.Lot)
            {
                return;
            }
            if (actor.Service != null || this.AllowedToStayOver)
            {
                return;
            }
            // Misbehaving while working on the lot raises the on-the-job event and adds nothing to
            // the sum.
            bool isWorking = false;
            if (Occupation.SimIsWorkingAtJobOnLot(actor, actor.LotCurrent))
            {
                EventTracker.SendEvent(EventTypeId.kBehavedInappropriatelyWhileOnTheJob, actor);
                isWorking = true;
            }
            // Guests with the Inappropriate trait only draw reactions from hosts in the same room
            // within the trait radius, and their sum never grows.
            if (actor.HasTrait(TraitNames.Inappropriate))
            {
                foreach (Sim host in this.mHosts)
                {
                    if (GlobalFunctions.ObjectsWithinRadiusOfEachOther(host, actor, TraitTuning.InappropriateTraitReactionRadius) && host.RoomId == actor.RoomId)
                    {
                        host.PlayReaction(ReactionTypes.Inappropriate, actor, ReactionSpeed.AfterInteraction);
                    }
                }
            }
            else if (!isWorking)
            {
                this.mGuestInappropriateness += x;
                if (this.mGuestInappropriateness > VisitSituation.sInappropriateGuestThresholdForExpulsion)
                {
                    this.DoTimeForGuestToLeave(VisitSituation.GuestLeaveReason.InappropriateBehavior, null, null);
                    return;
                }
                this.DoGuestBehavingInappropriately(onlyOneHostResponds, null);
            }
        }

        /// <summary>
        /// Switches to GuestBehavingInappropriately unless the guest is already being sent away, so
        /// a scolding cannot replace the leaving state.
        /// </summary>
        public void DoGuestBehavingInappropriately(Sim host, VisitSituation.LocalizedStringCallback tnsText)
        {
            if (this.Child is VisitSituation.TimeForGuestToLeave)
            {
                return;
            }
            this.SetState(new VisitSituation.GuestBehavingInappropriately(this, host, tnsText));
        }

        /// <summary>
        /// Builds the leaving state. Its constructor stores reason on the parent at once.
        /// </summary>
        public void DoTimeForGuestToLeave(VisitSituation.GuestLeaveReason reason, VisitSituation.LocalizedStringCallback tnsText, Callback callback)
        {
            this.SetState(new VisitSituation.TimeForGuestToLeave(this, reason, tnsText, callback));
        }

        public Sim Guest
        {
            get
            {
                return this.mGuest;
            }
        }

        /// <summary>
        /// A toddler or baby without its own permission inherits it from any teen-or-above member
        /// of its household on the lot whose visit allows staying over. Setting the value runs the
        /// change handler only on a real change.
        /// </summary>
        public bool AllowedToStayOver
        {
            get
            {
                if (!this.mAllowedToStayOver && this.mGuest.SimDescription.ToddlerOrBelow)
                {
                    foreach (Sim sim in this.Lot.GetSims())
                    {
                        if (sim != this.mGuest && sim.Household == this.mGuest.Household && sim.SimDescription.TeenOrAbove)
                        {
                            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
                            if (visitSituation != null && visitSituation.AllowedToStayOver)
                            {
                                return true;
                            }
                        }
                    }
                }
                return this.mAllowedToStayOver;
            }
            set
            {
                if (this.mAllowedToStayOver != value)
                {
                    this.mAllowedToStayOver = value;
                    this.OnAllowedToStayOverChanged();
                }
            }
        }

        public bool IsVisitingDescendants
        {
            get
            {
                return this.mIsVisitingDescendants;
            }
            set
            {
                this.mIsVisitingDescendants = value;
            }
        }

        /// <summary>
        /// Reads an older saved field that stored relationship types as strings and converts each
        /// into the enum-keyed dictionary.
        /// </summary>
        [LoadField("mRelationships")]
        private void LoadFieldRelationships(Dictionary<ObjectGuid, string> oldDict)
        {
            foreach (KeyValuePair<ObjectGuid, string> pair in oldDict)
            {
                this.mRelationshipDictionary.Add(pair.Key, Relationship.GetLtrEnumValue(pair.Value));
            }
        }

        /// <summary>
        /// Starts or returns a visit for guest at lot. Null lots, community lots, guests with no
        /// current lot, the guest's own home and empty lots get none. Bonehilda and non-playable
        /// ghosts are greeted without a visit. An existing visit to the same lot is returned.
        /// </summary>
        public static VisitSituation Create(Sim guest, Lot lot)
        {
            if (lot == null)
            {
                return null;
            }
            if (lot.IsCommunityLot)
            {
                return null;
            }
            if (guest.LotCurrent == null)
            {
                return null;
            }
            if (guest.LotHome == lot)
            {
                return null;
            }
            if (lot.Household == null)
            {
                return null;
            }
            if (guest.SimDescription.IsBonehilda)
            {
                if (GameStates.IsInWorld())
                {
                    guest.GreetSimOnLot(lot);
                }
                return null;
            }
            if (guest.SimDescription.IsGhost && !guest.SimDescription.IsPlayableGhost)
            {
                if (GameStates.IsInWorld())
                {
                    guest.GreetSimOnLot(lot);
                }
                return null;
            }
            if (guest.IsWildAnimal)
            {
                return null;
            }
            VisitSituation existing = VisitSituation.FindVisitSituationInvolvingGuest(guest);
            if (existing != null && existing.Lot == lot)
            {
                return existing;
            }
            Sim host = null;
            // A sim sent by school to visit someone living here is greeted, and that sim becomes
            // the host.
            if (guest.School != null && guest.School.SimToVisit != null && guest.School.SimToVisit.LotHome == lot)
            {
                guest.GreetSimOnLot(lot);
                host = guest.School.SimToVisit;
            }
            Occupation occupation = guest.Occupation;
            bool isWorkingOnLot = false;
            if (occupation != null)
            {
                Job job = occupation.CurrentJob;
                if (job != null && job.Lot == lot)
                {
                    isWorkingOnLot = true;
                    guest.GreetSimOnLot(lot);
                }
            }
            // A guest in a public residential room gets no visit unless working on this lot.
            if (guest.IsInPublicResidentialRoom && !isWorkingOnLot)
            {
                return null;
            }
            if (host == null)
            {
                host = VisitSituation.FindMostFriendlyHost(lot, guest);
            }
            // With a host, the first state is AlreadyGreeted for auto-greeted service NPCs,
            // invited guests (who also get stay-over permission) and guests already greeted, and
            // ArrivedOnLot otherwise.
            if (host != null)
            {
                VisitSituation visitSituation = new VisitSituation(guest, lot, host);
                GroupingSituation groupingSituation = guest.GetSituationOfType<GroupingSituation>();
                if (groupingSituation != null && groupingSituation.Leader.LotHome == lot)
                {
                    guest.GreetSimOnLot(lot);
                    visitSituation.SetStateSocializing();
                }
                if (guest.Service != null && guest.Service.NPCIsAutomaticallyGreeted(guest))
                {
                    visitSituation.SetState(new VisitSituation.AlreadyGreeted(visitSituation));
                }
                else if (VisitSituation.IsInvitedOver(lot, guest))
                {
                    visitSituation.AllowedToStayOver = true;
                    visitSituation.SetState(new VisitSituation.AlreadyGreeted(visitSituation));
                }
                else if (guest.IsGreetedOnLot(lot))
                {
                    visitSituation.SetState(new VisitSituation.AlreadyGreeted(visitSituation));
                }
                else
                {
                    visitSituation.SetState(new VisitSituation.ArrivedOnLot(visitSituation));
                }
                return visitSituation;
            }
            // Without a host the visit is still built and given a state, but null is returned, so
            // static callers such as SetVisitToHostOutside skip their follow-up state change.
            VisitSituation hostlessSituation = new VisitSituation(guest, lot, host);
            if (isWorkingOnLot)
            {
                hostlessSituation.SetState(new VisitSituation.AlreadyGreeted(hostlessSituation));
            }
            else if (guest.Service != null)
            {
                if (guest.Service.NPCIsAutomaticallyGreeted(guest))
                {
                    hostlessSituation.SetState(new VisitSituation.AlreadyGreeted(hostlessSituation));
                }
                else
                {
                    hostlessSituation.SetState(new VisitSituation.ArrivedOnLot(hostlessSituation));
                }
            }
            else if (ForeignVisitorsSituation.TryGetForeignVisitorsSituation(guest) != null)
            {
                hostlessSituation.SetState(new VisitSituation.ArrivedOnLot(hostlessSituation));
            }
            else
            {
                hostlessSituation.SetState(new VisitSituation.GuestLeftAlone(hostlessSituation));
            }
            return null;
        }

        /// <summary>
        /// Greets the guest on the visit's lot before switching to Socializing.
        /// </summary>
        public static void SetVisitToSocializing(Sim actor)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation != null)
            {
                visitSituation.Guest.GreetSimOnLot(visitSituation.Lot);
                visitSituation.SetStateSocializing();
            }
        }

        public static void SetVisitToGreeted(Sim actor)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation != null)
            {
                visitSituation.SetStateAlreadyGreeted();
            }
        }

        /// <summary>
        /// Tells the player why a greeted guest at an active household's lot can no longer
        /// socialize.
        /// </summary>
        public static void AnnounceTimeToGoToWork(Sim sim)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
            if (visitSituation != null && visitSituation.Lot != null && visitSituation.Lot.Household != null && visitSituation.Lot.Household.IsActive && sim.IsGreetedOnLot(visitSituation.Lot))
            {
                StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(sim.IsFemale, "Gameplay/Socializing/SocialInteractionA:CannotSocializeWhileLeaving", new object[] { sim }), ObjectGuid.InvalidObjectGuid, sim.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// Makes a visit if the guest has none on its current lot yet, then moves it to
        /// HostOutside.
        /// </summary>
        public static void SetVisitToHostOutside(Sim actor, List<Sim> followers, Sim host, InteractionPriority priority, bool isAutonomous, bool isCancellableByPlayer)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation == null)
            {
                visitSituation = VisitSituation.Create(actor, actor.LotCurrent);
            }
            if (visitSituation != null)
            {
                visitSituation.SetStateHostOutside(host, followers, priority, isAutonomous, isCancellableByPlayer);
            }
        }

        public static void SetVisitToVisitorHasRungDoorbell(Sim actor, List<Sim> followers)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation == null)
            {
                visitSituation = VisitSituation.Create(actor, actor.LotCurrent);
            }
            if (visitSituation != null)
            {
                visitSituation.SetStateVisitorHasRungDoorbell(followers);
            }
        }

        public static void SetVisitorBroughtOverPet(Sim actor, Sim pet)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation != null)
            {
                visitSituation.BroughtOverPetId = pet.SimDescription.SimDescriptionId;
            }
        }

        /// <summary>
        /// True while the hour of day lies in the window from kStartUnacceptableVisitTime (24 by
        /// default) to kEndUnacceptableVisitTime (5).
        /// </summary>
        public static bool IsTooLateToVisit()
        {
            return SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, VisitSituation.kStartUnacceptableVisitTime, VisitSituation.kEndUnacceptableVisitTime);
        }

        public static bool IsVisiting(Sim guest)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(guest);
            return visitSituation != null;
        }

        public static bool IsSocializing(Sim guest)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(guest);
            return visitSituation != null && visitSituation.Child is VisitSituation.Socializing;
        }

        public static bool HasVisitorRungDoorbell(Sim actor)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            return visitSituation != null && visitSituation.Child is VisitSituation.VisitorWantsToComeIn;
        }

        /// <summary>
        /// Searches the guest's situations for a visit in which that sim is the guest. A sim
        /// without autonomy has none.
        /// </summary>
        public static VisitSituation FindVisitSituationInvolvingGuest(Sim guest)
        {
            Autonomy.Autonomy autonomy = guest.Autonomy;
            if (autonomy != null)
            {
                foreach (Situation situation in autonomy.SituationComponent.Situations)
                {
                    VisitSituation visitSituation = situation as VisitSituation;
                    if (visitSituation != null && visitSituation.Guest == guest)
                    {
                        return visitSituation;
                    }
                }
            }
            return null;
        }

        public static bool IsGuestAllowedToStayOver(Sim guest)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(guest);
            return visitSituation != null && visitSituation.AllowedToStayOver;
        }

        /// <summary>
        /// Matches any visit among the sim's situations held on that sim's home lot, whether or not
        /// it is in the host list.
        /// </summary>
        public static VisitSituation FindVisitSituationInvolvingHost(Sim host)
        {
            foreach (Situation situation in host.Autonomy.SituationComponent.Situations)
            {
                VisitSituation visitSituation = situation as VisitSituation;
                if (visitSituation != null && visitSituation.Lot == host.LotHome)
                {
                    return visitSituation;
                }
            }
            return null;
        }

        public static VisitSituation FindVisitSituationWithSimInHostList(Sim host)
        {
            foreach (Situation situation in host.Autonomy.SituationComponent.Situations)
            {
                VisitSituation visitSituation = situation as VisitSituation;
                if (visitSituation != null && visitSituation.mHosts.Contains(host))
                {
                    return visitSituation;
                }
            }
            return null;
        }

        /// <summary>
        /// True if any household member's relationship holds a stay-over timestamp for the guest's
        /// side younger than the permission days. Example with the default 1 day: permission given
        /// 0.5 days ago counts, and 1.2 days ago does not.
        /// </summary>
        public static bool IsInvitedOver(Lot lot, Sim guest)
        {
            if (lot.Household != null)
            {
                float permissionDays = VisitSituation.kAskToStayOverDaysPermission;
                foreach (Sim sim in lot.Household.Sims)
                {
                    Relationship relationship = Relationship.Get(guest, sim, false);
                    VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(guest);
                    if (visitSituation != null)
                    {
                        if (visitSituation.IsVisitingDescendants)
                        {
                            permissionDays = VisitSituation.kAskToStayOverDaysPermission_Descendants;
                        }
                        else
                        {
                            permissionDays = VisitSituation.kAskToStayOverDaysPermission;
                        }
                    }
                    if (relationship != null)
                    {
                        if (relationship.mWhenAllowedToStayOverSimA.Ticks != 0L && relationship.SimDescriptionA == guest.SimDescription && SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimA) < permissionDays)
                        {
                            return true;
                        }
                        if (relationship.mWhenAllowedToStayOverSimB.Ticks != 0L && relationship.SimDescriptionB == guest.SimDescription && SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimB) < permissionDays)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the human non-toddler household member on the lot, other than the guest, whom
        /// the guest likes most. A sim with no relationship is picked only until one with a
        /// relationship is found, since any liking beats float.MinValue.
        /// </summary>
        private static Sim FindMostFriendlyHost(Lot lot, Sim guest)
        {
            Sim mostFriendlyHost = null;
            float bestLiking = float.MinValue;
            if (lot.Household != null)
            {
                foreach (Sim sim in lot.Household.Sims)
                {
                    SimDescription simDescription = sim.SimDescription;
                    if (simDescription == null || (simDescription.IsHuman && !simDescription.ToddlerOrBelow))
                    {
                        if (sim.LotCurrent == lot && sim != guest)
                        {
                            Relationship relationship = Relationship.Get(guest, sim, false);
                            if (relationship != null && relationship.LTR.Liking > bestLiking)
                            {
                                bestLiking = relationship.LTR.Liking;
                                mostFriendlyHost = sim;
                            }
                            else if (mostFriendlyHost == null)
                            {
                                mostFriendlyHost = sim;
                            }
                        }
                    }
                }
            }
            return mostFriendlyHost;
        }

        public static bool MakeSimExitToYard(Lot lot, Sim sim)
        {
            return VisitSituation.MakeSimExitToYard(lot, sim, false);
        }

        /// <summary>
        /// Queues whatever gets this sim out of the house and returns true while it is still
        /// indoors. Sims on other lots and non-playable ghosts return false. Sims with no home are
        /// sent home.
        /// </summary>
        public static bool MakeSimExitToYard(Lot lot, Sim sim, bool makeGoHomeWhenAllChildrenOut)
        {
            if (sim.SimDescription.IsGhost && !sim.SimDescription.IsPlayableGhost)
            {
                return false;
            }
            if (sim.LotCurrent != lot)
            {
                return false;
            }
            if (sim.LotHome != null)
            {
                // Toddlers and babies indoors ask to be carried out, unless a household member
                // already carries them or a pick-up social is queued.
                if (sim.SimDescription.ToddlerOrBelow)
                {
                    bool needsPickUp = !sim.IsOutside;
                    if (sim.Posture is BeingCarriedPosture)
                    {
                        Sim carrier = sim.Posture.Container as Sim;
                        if (carrier != null && carrier.Household == sim.Household)
                        {
                            needsPickUp = false;
                        }
                    }
                    if (needsPickUp)
                    {
                        foreach (InteractionInstance interaction in sim.InteractionQueue.InteractionList)
                        {
                            SocialInteractionB socialInteraction = interaction as SocialInteractionB;
                            if (socialInteraction != null && socialInteraction.LinkedInteractionInstance is PickUpChild)
                            {
                                needsPickUp = false;
                                break;
                            }
                        }
                    }
                    if (needsPickUp)
                    {
                        InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High, 1f);
                        GetSelfPickedUp getSelfPickedUp = GetSelfPickedUp.Singleton.CreateInstance(sim, sim, priority, true, false) as GetSelfPickedUp;
                        InteractionInstanceParameters carrierParameters = new InteractionInstanceParameters(new InteractionObjectPair(GoOutside.Singleton, lot), null, priority, false, false);
                        getSelfPickedUp.SetCarrierInteractionParameters(ref carrierParameters);
                        sim.InteractionQueue.AddAfterCheckingForDuplicates(getSelfPickedUp);
                    }
                }
                else if (!VisitSituation.AnyToddlersOrBabiesInside(sim) || sim.Posture is CarryingChildPosture)
                {
                    // On houseboats, or when asked, the sim goes straight home instead of into the
                    // yard.
                    if (makeGoHomeWhenAllChildrenOut || lot.IsHouseboatLot())
                    {
                        if (!(sim.CurrentInteraction is GoOutside))
                        {
                            Sim.MakeSimGoHome(sim, true);
                        }
                    }
                    else if (!(sim.CurrentInteraction is GoHome))
                    {
                        InteractionInstance goOutside = GoOutside.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                        sim.InteractionQueue.AddAfterCheckingForDuplicates(goOutside);
                    }
                }
            }
            else
            {
                Sim.MakeSimGoHome(sim, false);
            }
            return !sim.IsOutside;
        }

        /// <summary>
        /// Sends every member of the guest's household toward the yard. A selectable guest told to
        /// go by an NPC host sees the reason. A selectable host sees one only for an NPC guest in
        /// motive distress.
        /// </summary>
        public static void MakeGuestHouseholdExitToYard(Lot lot, Sim host, Sim guest, VisitSituation.GuestLeaveReason reason, bool showTNS)
        {
            foreach (Sim sim in guest.Household.AllActors)
            {
                VisitSituation.MakeSimExitToYard(lot, sim);
            }
            if (guest.IsSelectable)
            {
                string reasonKey = null;
                switch (reason)
                {
                    case VisitSituation.GuestLeaveReason.TooLate:
                        reasonKey = "TooLate";
                        break;
                    case VisitSituation.GuestLeaveReason.HostNeedsToGoToWork:
                        reasonKey = "HostNeedsToGoToWork";
                        break;
                    case VisitSituation.GuestLeaveReason.InappropriateBehavior:
                        reasonKey = "InappropriateBehavior";
                        break;
                    case VisitSituation.GuestLeaveReason.GuestInMotiveDistress:
                        reasonKey = "GuestInMotiveDistress";
                        break;
                }
                if (host != null && !host.IsSelectable && reasonKey != null && showTNS)
                {
                    StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Core/VisitLot:" + reasonKey, new object[] { guest }), host.ObjectId, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
            }
            else if (host != null && host.IsSelectable)
            {
                string reasonKey = null;
                if (reason == VisitSituation.GuestLeaveReason.GuestInMotiveDistress)
                {
                    reasonKey = "GuestInMotiveDistress";
                }
                if (reasonKey != null && showTNS)
                {
                    StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Core/VisitLot:" + reasonKey, new object[] { guest }), guest.ObjectId, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
            }
        }

        /// <summary>
        /// True if a toddler or baby of the sim's household is indoors on the same lot.
        /// </summary>
        private static bool AnyToddlersOrBabiesInside(Sim simToCheck)
        {
            foreach (Sim sim in simToCheck.Household.Sims)
            {
                if (sim.SimDescription.ToddlerOrBelow && sim.LotCurrent == simToCheck.LotCurrent && !sim.IsOutside)
                {
                    return true;
                }
            }
            return false;
        }

        public static void OnInvitedIn(Sim sim)
        {
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
            if (visitSituation != null)
            {
                visitSituation.OnInvitedIn(sim, 0f);
            }
        }

        /// <summary>
        /// Called as a sim leaves a lot. It removes the sim from any hosted situation it is a guest
        /// at, then for NPCs leaving the active household's greeted home, or a hosted event run by
        /// a selectable host, sends any brought-over pet home and shows a leaving notice at most
        /// once.
        /// </summary>
        public static void OnSimLeavingLot(Sim leavingSim)
        {
            if (leavingSim == null)
            {
                return;
            }
            HostedSituation currentHostedSituation = HostedSituation.GetHostedSituationIAmGuestAtCurrently(leavingSim);
            if (currentHostedSituation != null)
            {
                currentHostedSituation.RemoveGuest(leavingSim, true);
            }
            HostedSituation leavingHostedSituation = HostedSituation.GetHostedSituationIAmLeaving(leavingSim);
            if (leavingSim.IsSelectable || Household.ActiveHousehold == null)
            {
                return;
            }
            if ((leavingSim.LotCurrent.IsResidentialLot && leavingSim.IsOnAGreetedLot && leavingSim.LotCurrent == Household.ActiveHousehold.LotHome) || (leavingHostedSituation != null && leavingHostedSituation.Host != null && leavingHostedSituation.Host.IsSelectable && leavingHostedSituation.Lot == leavingSim.LotCurrent))
            {
                VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(leavingSim);
                if (visitSituation == null)
                {
                    return;
                }
                if (visitSituation.BroughtOverPetId != 0UL)
                {
                    SimDescription petDescription = SimDescription.Find(visitSituation.BroughtOverPetId);
                    if (petDescription != null)
                    {
                        Sim pet = petDescription.CreatedSim;
                        if (pet != null)
                        {
                            VisitSituation petVisit = VisitSituation.FindVisitSituationInvolvingGuest(pet);
                            if (petVisit != null && petVisit.Lot == visitSituation.Lot)
                            {
                                Sim.MakeSimGoHome(pet, false);
                            }
                            visitSituation.BroughtOverPetId = 0UL;
                        }
                    }
                }
                // Services leaving without a reason show no notice.
                if (visitSituation.Reason == VisitSituation.GuestLeaveReason.None && leavingSim.IsPerformingAnyServiceOfType(ServiceType.Burglar | ServiceType.GrimReaper | ServiceType.Repoman | ServiceType.Firefighter | ServiceType.SocialWorkerChildProtection | ServiceType.Butler))
                {
                    return;
                }
                if (visitSituation.mbSimAnnouncedLeaving)
                {
                    return;
                }
                visitSituation.mbSimAnnouncedLeaving = true;
                string message;
                if (leavingHostedSituation != null)
                {
                    message = leavingHostedSituation.LeavingMessage(leavingSim);
                }
                else
                {
                    // Guests who were asked to leave, or are at daycare, get no generic notice.
                    if (visitSituation.Reason == VisitSituation.GuestLeaveReason.AskedToLeave)
                    {
                        return;
                    }
                    DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForSim(leavingSim);
                    if (daycareSituation != null)
                    {
                        return;
                    }
                    int messageIndex = RandomUtil.GetInt(2) + 1;
                    message = Localization.LocalizeString("Gameplay/Core/Lot/GoHome:NPCLeaving" + messageIndex.ToString(), new object[0]);
                }
                if (leavingSim.IsHuman)
                {
                    StyledNotification.Format format = new StyledNotification.Format(message, leavingSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
            }
        }

        /// <summary>
        /// False if never invited in. Example with kMinVisitingTime 1: invited in 0.4 hours ago
        /// gives true.
        /// </summary>
        public bool HasBeenInsideForLessThanMinVisitingTime
        {
            get
            {
                if (this.WhenInvitedIn.Ticks != 0L)
                {
                    float hoursInside = SimClock.ElapsedTime(TimeUnit.Hours, this.WhenInvitedIn);
                    return hoursInside < VisitSituation.kMinVisitingTime;
                }
                return false;
            }
        }

        public void SetStateSocializing()
        {
            if (!(this.Child is VisitSituation.Socializing))
            {
                this.SetState(new VisitSituation.Socializing(this));
            }
        }

        private void SetStateAlreadyGreeted()
        {
            if (!(this.Child is VisitSituation.AlreadyGreeted))
            {
                this.SetState(new VisitSituation.AlreadyGreeted(this));
            }
        }

        private void SetStateVisitorHasRungDoorbell(List<Sim> followers)
        {
            this.SetState(new VisitSituation.VisitorWantsToComeIn(this, followers));
        }

        public bool IsInStateHostOutside()
        {
            return this.Child is VisitSituation.HostOutside;
        }

        private void SetStateHostOutside(Sim host, List<Sim> followers, InteractionPriority priority, bool isAutonomous, bool isCancellableByPlayer)
        {
            if (!(this.Child is VisitSituation.HostOutside))
            {
                this.SetState(new VisitSituation.HostOutside(this, host, followers, priority, isAutonomous, isCancellableByPlayer));
            }
        }

        /// <summary>
        /// Greets and stamps the invite time, grants foreign visitors stay-over, runs the pet
        /// greeting for selectable sims or active lots, then starts socializing.
        /// </summary>
        private void OnInvitedIn(Sim sim, float x)
        {
            this.mGuest.GreetSimOnLot(this.Lot);
            this.WhenInvitedIn = SimClock.CurrentTime();
            ForeignVisitorsSituation foreignVisitorsSituation = ForeignVisitorsSituation.TryGetForeignVisitorsSituation(sim);
            if (foreignVisitorsSituation != null)
            {
                this.AllowedToStayOver = true;
            }
            if (sim.IsSelectable || this.Lot.IsActive)
            {
                sim.RunPetGreetBehavior(false, true);
            }
            this.SetState(new VisitSituation.Socializing(this));
        }

        /// <summary>
        /// Gives NPC participants full social, removes roles and listeners, and drops the guest's
        /// greeting on this lot only when neither the guest nor any household member remains there.
        /// </summary>
        protected override void CleanUp()
        {
            bool householdMemberStillOnLot = false;
            if (this.mGuest != null)
            {
                if (this.mGuest.IsNPC)
                {
                    this.mGuest.Motives.SetValue(CommodityKind.Social, 100f);
                }
                this.mGuest.RemoveRole(this);
            }
            foreach (Sim host in this.mHosts)
            {
                if (host.IsNPC)
                {
                    host.Motives.SetValue(CommodityKind.Social, 100f);
                }
                host.SocialComponent.RemoveShortTermDesireToSocializeWith(this.mGuest);
                host.RemoveRole(this);
            }
            foreach (Sim sim in this.Lot.GetSims())
            {
                if (sim != this.mGuest && sim.Household == this.mGuest.Household)
                {
                    householdMemberStillOnLot = true;
                }
            }
            if (!householdMemberStillOnLot && this.mGuest.Household != null && this.mGuest.LotCurrent != this.Lot)
            {
                this.mGuest.RemoveSimGreetedOnLot(this.Lot);
            }
            foreach (KeyValuePair<Sim, List<EventListener>> pair in this.mEventListeners)
            {
                foreach (EventListener listener in pair.Value)
                {
                    EventTracker.RemoveListener(listener);
                }
            }
            AlarmManager.RemoveAlarm(this.mAlarmHandle);
            AlarmManager.RemoveAlarm(this.mCheckForArrivingAndLeaving);
            this.PortfolioPhotoData = null;
            this.BroughtOverPetId = 0UL;
            base.CleanUp();
        }

        public bool IsHost(Sim host)
        {
            return this.mHosts.Contains(host);
        }

        /// <summary>
        /// Warns the player about a guest's behaviour. NPC targets are skipped. Example with the
        /// 1-hour limit: after a warning at 14:00, one at 14:30 is suppressed unless forced, and
        /// one at 15:10 is shown. Null or empty custom text falls back to the standard line.
        /// </summary>
        public void ShowInappropriateWarningTNS(Sim Target, Sim Actor, VisitSituation.LocalizedStringCallback overrideTnsText, bool force)
        {
            if (Target.IsNPC)
            {
                return;
            }
            float hoursSinceLastWarning = SimClock.ElapsedTime(TimeUnit.Hours, this.mLastWarningTNS);
            if (force || this.mLastWarningTNS.Ticks == 0L || hoursSinceLastWarning > VisitSituation.kTimeBetweenWarningTNS)
            {
                string text = null;
                if (overrideTnsText != null)
                {
                    text = overrideTnsText(Actor, Target);
                }
                if (string.IsNullOrEmpty(text))
                {
                    text = Localization.LocalizeString(Target.IsFemale, "Gameplay/Core/VisitLot:InappropriateWarning", new object[] { Target });
                }
                StyledNotification.Format format = new StyledNotification.Format(text, Actor.ObjectId, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(format);
                this.mLastWarningTNS = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// Lots with a normal front door always require greeting. Without one, any host who has
        /// talked with the guest since the visit began counts as a greeting.
        /// </summary>
        private bool DoesLotRequireGreeting()
        {
            if (this.Lot.GetFrontDoor(eFrontDoorType.kNormal) == null)
            {
                foreach (Sim host in this.mHosts)
                {
                    Relationship relationship = Relationship.Get(this.mGuest, host, false);
                    if (relationship != null && relationship.WhenLastTalked.Ticks > this.WhenCreated.Ticks)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static float GetMinWaitingTimeWhenInvited(Sim sim)
        {
            ForeignVisitorsSituation foreignVisitorsSituation = ForeignVisitorsSituation.TryGetForeignVisitorsSituation(sim);
            if (foreignVisitorsSituation != null)
            {
                return VisitSituation.MinWaitingTimeForeignVisitor;
            }
            return VisitSituation.MinWaitingTimeWhenInvited;
        }

        public static float GetMaxWaitingTimeWhenInvited(Sim sim)
        {
            ForeignVisitorsSituation foreignVisitorsSituation = ForeignVisitorsSituation.TryGetForeignVisitorsSituation(sim);
            if (foreignVisitorsSituation != null)
            {
                return VisitSituation.MaxWaitingTimeForeignVisitor;
            }
            return VisitSituation.MaxWaitingTimeWhenInvited;
        }

        public static float MinWaitingTimeWhenNotInvited
        {
            get
            {
                return VisitSituation.kMinWaitingTimeWhenNotInvited;
            }
        }

        public static float MaxWaitingTimeWhenNotInvited
        {
            get
            {
                return VisitSituation.kMaxWaitingTimeWhenNotInvited;
            }
        }

        public static float MinWaitingTimeWhenInvited
        {
            get
            {
                return VisitSituation.kMinWaitingTimeWhenInvited;
            }
        }

        public static float MaxWaitingTimeWhenInvited
        {
            get
            {
                return VisitSituation.kMaxWaitingTimeWhenInvited;
            }
        }

        public static float MinWaitingTimeForeignVisitor
        {
            get
            {
                return VisitSituation.kMinWaitingTimeForeignVisitor;
            }
        }

        public static float MaxWaitingTimeForeignVisitor
        {
            get
            {
                return VisitSituation.kMaxWaitingTimeForeignVisitor;
            }
        }

        public static float AskToStayOverDaysPermission
        {
            get
            {
                return VisitSituation.kAskToStayOverDaysPermission;
            }
        }

        public static float AskToStayOverTimeStart
        {
            get
            {
                return VisitSituation.kAskToStayOverTimeStart;
            }
        }

        public static float AskToStayOverTimeEnd
        {
            get
            {
                return VisitSituation.kAskToStayOverTimeEnd;
            }
        }

        public static float AskToStayOverDaysPermission_Descendants
        {
            get
            {
                return VisitSituation.kAskToStayOverDaysPermission_Descendants;
            }
        }

        public static float AskToStayOverTimeStart_Descendants
        {
            get
            {
                return VisitSituation.kAskToStayOverTimeStart_Descendants;
            }
        }

        public static float AskToStayOverTimeEnd_Descendants
        {
            get
            {
                return VisitSituation.kAskToStayOverTimeEnd_Descendants;
            }
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/VisitSituation:" + name, parameters);
        }

        /// <summary>
        /// State for a guest with no hosts home. A ten-minute alarm keeps checking whether hosts
        /// returned, and otherwise pushes the guest out and home, with harder steps as time passes.
        /// </summary>
        private class GuestLeftAlone : ChildSituation<VisitSituation>
        {
            public GuestLeftAlone(VisitSituation parent) : base(parent)
            {
            }

            public override void Init(VisitSituation parent)
            {
                this.mTimeStarted = SimClock.CurrentTime();
                this.mRemindGuestToGoOutside = AlarmManager.AddAlarmRepeating(10f, TimeUnit.Minutes, new AlarmTimerCallback(this.AddInteractionToGoOutside), 10f, TimeUnit.Minutes, "Remind guests to go outside", AlarmType.AlwaysPersisted, parent.mGuest);
                if (parent.mGuest.IsSelectable && parent.mLastHostRemoved != null)
                {
                    string text = VisitSituation.LocalizeString("LastHostLeft", new object[0]);
                    StyledNotification.Format format = new StyledNotification.Format(text, parent.mLastHostRemoved.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
                this.AddInteractionToGoOutside();
            }

            private void AddInteractionToGoOutside()
            {
                // A returning host sends the guest back to the door. A firefighter on an emergency
                // counts as greeted. Nothing happens while a move is in progress.
                if (Parent.mHosts.Count > 0)
                {
                    Parent.SetState(new VisitSituation.VisitorWantsToComeIn(Parent, null));
                    return;
                }

                var firefighterEmergencySituation = FirefighterEmergencySituation.FindFirefighterEmergencySituationInvolvingSim(Parent.mGuest);

                if (firefighterEmergencySituation != null)
                {
                    Parent.SetState(new VisitSituation.AlreadyGreeted(Parent));
                    return;
                }

                if (GameplayMovingModel.MovingCurrentlyInProgress || Parent.mGuest.GetSituationOfType<MovingSituation>() != null)
                {
                    return;
                }
                float num = SimClock.ElapsedTime(TimeUnit.Minutes, this.mTimeStarted);
                if (!Parent.mGuest.IsOutside && !Parent.mGuest.IsInPublicResidentialRoom)
                {
                    // The flag is false only for a guest outside the service NPC household
                    // visiting the active household. That guest is sent home on every tick without
                    // escalation.
                    bool flag = true;
                    if (Parent.Lot.Household != null && Parent.Lot.Household.IsActive && Parent.mGuest.Household != null && !Parent.mGuest.Household.IsServiceNpcHousehold)
                    {
                        flag = false;
                    }
                    if (flag)
                    {
                        // Escalation by minutes alone: more than 240 resets the guest, more than
                        // 120 teleports, and otherwise interactions aimed at this lot are
                        // cancelled and the guest is sent home.
                        if (num > VisitSituation.kForceOutsideResetSendHomeTime)
                        {
                            Parent.mGuest.SetToResetAndSendHome();
                            return;
                        }
                        if (num > VisitSituation.kForceOutsideTeleportTime)
                        {
                            this.AddInteractionToTeleportOutside();
                            return;
                        }
                        if (Parent.mGuest.InteractionQueue != null)
                        {
                            InteractionInstance currentInteraction = Parent.mGuest.InteractionQueue.GetCurrentInteraction();
                            if (currentInteraction != null && currentInteraction.GetTargetLot() == base.Lot)
                            {
                                Parent.mGuest.InteractionQueue.CancelAllInteractions();
                            }
                        }
                        this.MakeSimGoHomeOrWork(Parent.mGuest);
                        return;
                    }
                    else
                    {
                        this.MakeSimGoHomeOrWork(Parent.mGuest);
                    }
                }
                else if (num > 30f)
                {
                    if (Parent.mGuest.InteractionQueue == null)
                    {
                        this.MakeSimGoHomeOrWork(Parent.mGuest);
                        return;
                    }
                    InteractionInstance currentInteraction2 = Parent.mGuest.InteractionQueue.GetCurrentInteraction();
                    if (currentInteraction2 == null || currentInteraction2.GetTargetLot() == base.Lot)
                    {
                        this.MakeSimGoHomeOrWork(Parent.mGuest);
                    }
                }
            }

            /// <summary>
            /// A firefighter due at work gets a one-hour return-to-station alarm instead of going
            /// home.
            /// </summary>
            private void MakeSimGoHomeOrWork(Sim guest)
            {
                ActiveFireFighter fireFighter = guest.Occupation as ActiveFireFighter;

                if (fireFighter != null && fireFighter.ShouldBeAtWork())
                {
                    fireFighter.StartReturnToStationAlarm(1f);
                    return;
                }
                Sim.MakeSimGoHome(guest, false);

            }

            /// <summary>
            /// Teleports an indoor guest to a reserved spot near this lot's mailbox, or the guest's
            /// home mailbox if this lot has none. Nothing happens if no mailbox or spot is found.
            /// </summary>
            private void AddInteractionToTeleportOutside()
            {
                if (!Parent.mGuest.IsOutside && !Parent.mGuest.IsInPublicResidentialRoom)
                {
                    Mailbox mailbox = Parent.Lot.FindMailbox();
                    if (mailbox == null)
                    {
                        mailbox = Parent.mGuest.LotHome.FindMailbox();
                    }
                    if (mailbox != null)
                    {
                        World.FindGoodLocationParams findGoodLocationParams = new World.FindGoodLocationParams(mailbox.Position);
                        findGoodLocationParams.RequiredRoomID = 0;
                        IGameObject gameObject = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, findGoodLocationParams);
                        if (gameObject != null)
                        {
                            gameObject.AddToWorld();
                            Terrain.TeleportMeHere teleportMeHere = Terrain.TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, Parent.mGuest, new InteractionPriority(InteractionPriorityLevel.High), false, false) as Terrain.TeleportMeHere;
                            teleportMeHere.SetAndReserveDestination(gameObject);
                            Parent.mGuest.InteractionQueue.AddAfterCheckingForDuplicates(teleportMeHere);
                        }
                    }
                }
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(this.mRemindGuestToGoOutside);
                base.CleanUp();
            }

            private GuestLeftAlone()
            {
            }

            private DateAndTime mTimeStarted;

            private AlarmHandle mRemindGuestToGoOutside;
        }

        /// <summary>
        /// Leaving state. An NPC host is sent to ask the guest to go, and a 15-minute reminder
        /// alarm pushes the household out until everyone is outside.
        /// </summary>
        private class TimeForGuestToLeave : ChildSituation<VisitSituation>
        {
            public TimeForGuestToLeave(VisitSituation parent, VisitSituation.GuestLeaveReason reason) : this(parent, reason, null, null)
            {
            }

            public TimeForGuestToLeave(VisitSituation parent, VisitSituation.GuestLeaveReason reason, VisitSituation.LocalizedStringCallback tnsText, Callback callbackOnCompletion) : base(parent)
            {
                parent.Reason = reason;
                this.mTnsText = tnsText;
                this.mCallbackOnCompletion = callbackOnCompletion;
            }

            public override void Init(VisitSituation parent)
            {
                this.mRemindThemToLeave = AlarmManager.AddAlarmRepeating(15f, TimeUnit.Minutes, new AlarmTimerCallback(this.RemindGuestsToLeave), 15f, TimeUnit.Minutes, "Remind guests to leave", AlarmType.AlwaysPersisted, parent.mGuest);
                // Only the first host is looked at, since both branches return. An NPC host asks,
                // except for motive distress. Otherwise the household is pushed into the yard with
                // a notice. With no hosts, the reminder alarm does the work.
                if (!this.AllGuestsHouseholdMembersOutside())
                {
                    foreach (Sim sim in parent.mHosts)
                    {
                        if (!sim.IsSelectable && parent.Reason != VisitSituation.GuestLeaveReason.GuestInMotiveDistress)
                        {
                            InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High, 1f);
                            this.mInteraction = (base.ForceSituationSpecificInteraction(parent.mGuest, sim, Sim.TurnToFaceAndAskToLeave.Singleton, null, new Callback(this.Succeeded), new Callback(this.Failed), priority) as Sim.TurnToFaceAndAskToLeave);
                            Sim.TurnToFaceAndAskToLeave.Definition definition = this.mInteraction.InteractionObjectPair.InteractionDefinition as Sim.TurnToFaceAndAskToLeave.Definition;
                            definition.Reason = parent.Reason;
                            definition.AnimationName = "a_neutral_shoo_x";
                            definition.GoingWhere = Sim.TurnToFaceAndAskToLeave.Definition.GoWhere.LeaveHouse;
                            definition.TnsText = this.mTnsText;
                            return;
                        }
                        VisitSituation.MakeGuestHouseholdExitToYard(parent.Lot, parent.mPreviousHost, parent.mGuest, parent.Reason, true);
                        return;
                    }
                }
            }

            private void Succeeded(Sim actor, float value)
            {
                this.mInteractionSucceeded = true;
                if (this.mCallbackOnCompletion != null)
                {
                    this.mCallbackOnCompletion(actor, value);
                }
            }

            /// <summary>
            /// Runs the reminder immediately on the first failure only.
            /// </summary>
            private void Failed(Sim actor, float value)
            {
                if (!this.mInteractionFailed)
                {
                    this.mInteractionFailed = true;
                    this.RemindGuestsToLeave();
                }
            }

            /// <summary>
            /// A pending ask that has neither succeeded nor failed is pulled from the queue and
            /// nothing else happens this tick. Later ticks complete the leave once: a warning if
            /// custom text exists, then the completion callback.
            /// </summary>
            private void RemindGuestsToLeave()
            {
                if (!this.mInteractionSucceeded && !this.mInteractionFailed && this.mInteraction != null)
                {
                    this.mInteraction.InstanceActor.InteractionQueue.RemoveInteractionByRef(this.mInteraction);
                    return;
                }
                if (!this.mInteractionSucceeded)
                {
                    this.mInteractionSucceeded = true;
                    if (this.mTnsText != null && this.mInteraction != null)
                    {
                        base.Parent.ShowInappropriateWarningTNS(this.mInteraction.Target, this.mInteraction.Actor, this.mTnsText, true);
                    }
                    if (this.mCallbackOnCompletion != null)
                    {
                        this.mCallbackOnCompletion(base.Parent.mGuest, 0f);
                    }
                }
                // Once the household is outside and it is not too late, the guest returns to
                // ArrivedOnLot. While anyone is still inside, they are pushed out again without a
                // notice.
                if (this.AllGuestsHouseholdMembersOutside())
                {
                    if (!IsTooLateToVisit())
                    {
                        Parent.SetState(new VisitSituation.ArrivedOnLot(Parent));
                        return;
                    }
                }
                else
                {
                    VisitSituation.MakeGuestHouseholdExitToYard(Parent.Lot, Parent.mPreviousHost, Parent.mGuest, Parent.Reason, false);
                }
            }

            /// <summary>
            /// Ghosts that are not playable do not block this.
            /// </summary>
            private bool AllGuestsHouseholdMembersOutside()
            {
                Sim mGuest = Parent.mGuest;
                if (mGuest != null && mGuest.Household != null)
                {
                    foreach (Sim sim in mGuest.Household.Sims)
                    {
                        if (sim.LotCurrent == Parent.Lot && !sim.IsOutside && (!sim.SimDescription.IsGhost || sim.SimDescription.IsPlayableGhost))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(this.mRemindThemToLeave);
                base.CleanUp();
            }

            private TimeForGuestToLeave()
            {
            }

            private VisitSituation.LocalizedStringCallback mTnsText;

            private Callback mCallbackOnCompletion;

            private Sim.TurnToFaceAndAskToLeave mInteraction;

            private bool mInteractionSucceeded;

            private bool mInteractionFailed;

            private AlarmHandle mRemindThemToLeave;
        }

        /// <summary>
        /// Scolding state. Each host on the lot, or only the named one, gets a rude-guest buff and
        /// is forced to ask the guest to behave.
        /// </summary>
        private class GuestBehavingInappropriately : ChildSituation<VisitSituation>
        {
            public GuestBehavingInappropriately(VisitSituation parent, Sim onlyOneHostResponds, VisitSituation.LocalizedStringCallback tnsText) : base(parent)
            {
                this.mOnlyOneHostResponds = onlyOneHostResponds;
                this.mTnsText = tnsText;
            }

            public override void Init(VisitSituation parent)
            {
                Sim.AskToBehave.Definition aheadOfTime = Sim.AskToBehave.Singleton;
                foreach (Sim sim in parent.mHosts)
                {
                    if (sim.LotCurrent == parent.Lot && (this.mOnlyOneHostResponds == null || this.mOnlyOneHostResponds == sim))
                    {
                        Relationship relationship = Relationship.Get(parent.mGuest, sim, true);
                        STCData stcdata = STCData.Get(relationship.STC.CurrentSTC);
                        // The Inappropriate increase is applied only while the current STC is
                        // positive.
                        if (stcdata.IsPositive)
                        {
                            relationship.STC.Update(parent.mGuest, sim, CommodityTypes.Inappropriate, (float)VisitSituation.kInappropriateIncrease);
                        }
                        sim.BuffManager.AddElement(BuffNames.RudeGuest, Origin.FromBadGuest);
                        InteractionPriority pri = sim.ForcePushPriority();
                        // A host already busy with the guest gets the lower of its inherited and
                        // force-push priority levels with the lowest score.
                        if (sim.CurrentInteraction != null && sim.CurrentInteraction.Target == parent.mGuest)
                        {
                            int result = Math.Min((int)sim.InheritedPriority().Level, (int)pri.Level);
                            pri = new InteractionPriority((InteractionPriorityLevel)result, float.MinValue);
                        }
                        // TnsText is set on the shared AskToBehave singleton definition, not on a
                        // copy for this host.
                        aheadOfTime.TnsText = this.mTnsText;
                        // Each pass overwrites mInteraction, so the callbacks see the last host's
                        // interaction.
                        this.mInteraction = (this.CreateSituationSpecificInteraction(parent.mGuest, sim, aheadOfTime, pri, null, new Callback(this.AskedToBehave), new Callback(this.FailedToAsk)) as Sim.AskToBehave);
                        this.ForceSituationSpecificInteraction(sim, this.mInteraction);
                    }
                }
            }

            private void AskedToBehave(Sim actor, float value)
            {
                Parent.SetState(new VisitSituation.Socializing(Parent));
            }

            private void FailedToAsk(Sim actor, float value)
            {
                // Warning after a failed ask. It is forced only when custom text was given, so
                // otherwise the hourly limit applies.
                base.Parent.ShowInappropriateWarningTNS(this.mInteraction.Target, this.mInteraction.Actor, this.mTnsText, this.mTnsText != null);
            }

            private GuestBehavingInappropriately()
            {
            }

            private Sim mOnlyOneHostResponds;

            private VisitSituation.LocalizedStringCallback mTnsText;

            private Sim.AskToBehave mInteraction;
        }

        private class ArrivedOnLot : ChildSituation<VisitSituation>
        {
            public ArrivedOnLot(VisitSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Offers each host an Ask to Go Inside interaction on the guest, unless the guest is
            /// performing a service.
            /// </summary>
            public override void Init(VisitSituation parent)
            {
                if (!parent.mGuest.IsPerformingAService)
                {
                    SituationSocial.Definition social = new NotAutonomousForSelectableSims("Ask to Go Inside", new string[0], null, false);
                    foreach (Sim sim in parent.mHosts)
                    {
                        this.AddSituationSpecificInteraction(sim, parent.mGuest, social, null, null, null, "Sims3.Gameplay.Autonomy.AskToGoInside+Definition");
                    }
                }
            }

            private ArrivedOnLot()
            {
            }
        }

        private class AlreadyGreeted : ChildSituation<VisitSituation>
        {
            public AlreadyGreeted(VisitSituation parent) : base(parent)
            {
            }

            public override void Init(VisitSituation parent)
            {
                parent.Guest.GreetSimOnLot(parent.Lot);
            }

            private AlreadyGreeted()
            {
            }
        }

        /// <summary>
        /// State entered when a host outdoors meets the guest, from SetVisitToHostOutside.
        /// </summary>
        public class HostOutside : ChildSituation<VisitSituation>
        {
            public List<Sim> Followers
            {
                get
                {
                    return this.mFollowers;
                }
            }

            public HostOutside(VisitSituation parent, Sim host, List<Sim> followers, InteractionPriority pri, bool auto, bool cancel) : base(parent)
            {
                this.mOutdoorHost = host;
                this.mPriority = pri;
                this.mbIsAutonomous = auto;
                this.mbIsCancellableByPlayer = cancel;
                this.mFollowers = followers;
            }

            /// <summary>
            /// A teen-or-older guest with a descendant host hugs them. A selectable human guest is
            /// asked inside. An NPC human chats and then goes to the door on success. Pets get the
            /// invite-or-refuse interaction.
            /// </summary>
            public override void Init(VisitSituation parent)
            {
                if (parent.mDescendantHost != null && parent.mGuest.SimDescription.TeenOrAbove)
                {
                    SituationSocial.Definition definition = new NotAutonomousForSelectableSims("Hug Ancestor", new string[0], null, false);
                    this.ForceSituationSpecificInteraction(parent.mGuest, this.mOutdoorHost, definition, null, null, new Callback(this.FailedToInteractWithHost));
                    return;
                }
                Sim mGuest = parent.Guest;
                if (mGuest.IsHuman)
                {
                    InteractionInstance interaction;
                    if (mGuest.IsSelectable)
                    {
                        interaction = this.CreateSituationSpecificInteraction(this.mOutdoorHost, mGuest, new SocialInteractionA.Definition("Ask to Go Inside", new string[0], null, false), this.mPriority, null, null, new Callback(this.FailedToInteractWithHost));
                    }
                    else
                    {
                        interaction = this.CreateSituationSpecificInteraction(this.mOutdoorHost, mGuest, new SocialInteractionA.Definition("Chat", new string[0], null, false), this.mPriority, null, new Callback(this.SetStateVisitorWantsToComeIn), new Callback(this.FailedToInteractWithHost));
                    }
                    this.ForceSituationSpecificInteraction(mGuest, interaction);
                    return;
                }
                this.ForceSituationSpecificInteraction(mGuest, this.mOutdoorHost, InviteInOrRefuseEntrance.Singleton, null, null, null);
            }

            private void SetStateVisitorWantsToComeIn(Sim actor, float x)
            {
                Parent.SetState(new VisitSituation.VisitorWantsToComeIn(Parent, this.mFollowers));
            }

            /// <summary>
            /// Only a failed route is retried, by queuing a VisitLot continuation that skips the
            /// time-of-last-visit test and ignores outdoor hosts.
            /// </summary>
            private void FailedToInteractWithHost(Sim actor, float x)
            {
                if (actor.HasExitReason(ExitReason.RouteFailed))
                {
                    Sim mGuest = this.Parent.Guest;
                    VisitLot.Definition definition = new VisitLot.Definition();
                    definition.mShouldTestTimeOfLastVisit = false;
                    VisitLot visitLot = definition.CreateInstance(mGuest.LotCurrent, mGuest, this.mPriority, this.mbIsAutonomous, this.mbIsCancellableByPlayer) as VisitLot;
                    visitLot.IgnoreOutdoorHosts = true;
                    mGuest.InteractionQueue.PushAsContinuation(visitLot, true);
                }
            }

            private Sim mOutdoorHost;

            private InteractionPriority mPriority;

            private bool mbIsAutonomous;

            private bool mbIsCancellableByPlayer;

            private List<Sim> mFollowers;

            private HostOutside()
            {
            }
        }

        /// <summary>
        /// Doorbell state. It forces an NPC host to answer, or waits for the player when the most
        /// friendly host is selectable, and starts a greeting timeout.
        /// </summary>
        public class VisitorWantsToComeIn : ChildSituation<VisitSituation>
        {
            public List<Sim> Followers
            {
                get
                {
                    return this.mFollowers;
                }
            }

            public VisitorWantsToComeIn(VisitSituation parent) : base(parent)
            {
                this.mFollowers = null;
            }

            public VisitorWantsToComeIn(VisitSituation parent, List<Sim> followers) : base(parent)
            {
                this.mFollowers = followers;
            }

            public override void Init(VisitSituation parent)
            {
                if (Parent.mGuest.IsGreetedOnLot(Parent.Lot))
                {
                    parent.SetState(new VisitSituation.AlreadyGreeted(parent));
                    return;
                }
                // The flag starts true when the player controls the most friendly host. It becomes
                // true when an NPC host is forced to answer, and true means waiting with a
                // timeout.
                bool flag = parent.mMostFriendlyHost != null && parent.mMostFriendlyHost.IsSelectable;
                if (parent.mDescendantHost != null && parent.mGuest.SimDescription.TeenOrAbove)
                {
                    SituationSocial.Definition definition = new NotAutonomousForSelectableSims("Hug Ancestor", new string[0], null, false);
                    this.ForceSituationSpecificInteraction(parent.mGuest, parent.mDescendantHost, definition, null, null, new Callback(this.InvitedInFailed));
                }
                else if (parent.mMostFriendlyHost != null && !flag)
                {
                    // The most friendly host answers if at home and not on a daycare transport
                    // run. Otherwise the first NPC host at home who is free of that run answers.
                    DaycareTransportSituation daycareTransportSituation = DaycareSituation.GetDaycareSituationForSim(parent.mMostFriendlyHost) as DaycareTransportSituation;
                    if (parent.mMostFriendlyHost.IsAtHome && daycareTransportSituation == null)
                    {
                        this.ForceSituationSpecificInteraction(parent.mGuest, parent.mMostFriendlyHost, InviteInOrRefuseEntrance.Singleton, null, null, new Callback(this.InvitedInFailed));
                        flag = true;
                    }
                    else
                    {
                        foreach (Sim sim in parent.mHosts)
                        {
                            DaycareTransportSituation daycareTransportSituation2 = DaycareSituation.GetDaycareSituationForSim(sim) as DaycareTransportSituation;
                            if (sim.IsAtHome && !sim.IsSelectable && daycareTransportSituation2 == null)
                            {
                                new NotAutonomousForSelectableSims("Invite In", new string[0], null, false);
                                this.ForceSituationSpecificInteraction(parent.mGuest, sim, InviteInOrRefuseEntrance.Singleton, null, null, new Callback(this.InvitedInFailed));
                                flag = true;
                                break;
                            }
                        }
                    }
                }
                if (flag)
                {
                    // Default wait is one hour. Foreign visitors wait three. The previous alarm is
                    // removed first because Init can run again on retries.
                    float time = VisitSituation.sMaxWaitForGreeting;
                    if (ForeignVisitorsSituation.TryGetForeignVisitorsSituation(parent.mGuest) != null)
                    {
                        time = VisitSituation.MaxWaitingTimeForeignVisitor;
                    }
                    AlarmManager.RemoveAlarm(this.mWaitForGreetingHandle);
                    this.mWaitForGreetingHandle = AlarmManager.AddAlarm(time, TimeUnit.Hours, new AlarmTimerCallback(this.WaitedTooLongForGreeting), "Waiting to be Greeted", AlarmType.AlwaysPersisted, parent.mGuest);
                    this.AddSituationSpecificInteraction(parent.mGuest, parent.mGuest, VisitSituation.VisitorWantsToComeIn.WaitOutside.Singleton, null, null, null, "Sims3.Gameplay.Situations.VisitSituation+VisitorWantsToComeIn+WaitOutside+Definition");
                    return;
                }
                // With nobody to answer, an idle guest, or one aimed at this lot, shrugs and gives
                // up. A guest heading elsewhere is rechecked after a minute.
                if (parent.mGuest != null)
                {
                    if (parent.mGuest.InteractionQueue == null)
                    {
                        parent.mGuest.PlayReaction(ReactionTypes.Shrug, ReactionSpeed.NowOrLater);
                        this.WaitedTooLongForGreeting();
                        return;
                    }
                    InteractionInstance currentInteraction = Parent.mGuest.InteractionQueue.GetCurrentInteraction();
                    if (currentInteraction == null || currentInteraction.GetTargetLot() == base.Lot)
                    {
                        parent.mGuest.PlayReaction(ReactionTypes.Shrug, ReactionSpeed.NowOrLater);
                        this.WaitedTooLongForGreeting();
                        return;
                    }
                    this.mHeadingOffLotHandle = AlarmManager.AddAlarm(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.StillHeadedOffLotCheck), "HeadingOffLot", AlarmType.AlwaysPersisted, parent.mGuest);
                }
            }

            private void InvitedIn(Sim actor, float x)
            {
                Parent.OnInvitedIn(actor, x);
            }

            /// <summary>
            /// An already greeted guest moves on. Otherwise, with the defaults, retries run every 2
            /// minutes up to 3 times while a most friendly host exists, and then the wait ends.
            /// </summary>
            private void InvitedInFailed(Sim actor, float x)
            {
                if (Parent.Guest == null)
                {
                    return;
                }
                if (Parent.Guest.IsGreetedOnLot(Parent.Lot))
                {
                    Parent.SetState(new VisitSituation.AlreadyGreeted(Parent));
                    return;
                }
                if (this.mRetryCount < VisitSituation.kInviteInNumRetries && Parent.mMostFriendlyHost != null)
                {
                    this.mRetryCount++;
                    this.mWaitToInviteAgainHandle = AlarmManager.AddAlarm(VisitSituation.kWaitTimeToRetryGreet, TimeUnit.Minutes, new AlarmTimerCallback(this.TryInvitingAgain), "Waiting to Greet", AlarmType.AlwaysPersisted, Parent.mMostFriendlyHost);
                    return;
                }
                this.WaitedTooLongForGreeting();
            }

            private void TryInvitingAgain()
            {
                // A retry re-runs Init on this same state, so mRetryCount carries over. The earlier
                // greeting alarm is removed before a new one is added, and the latest handles are
                // removed in CleanUp.
                this.Init(this.Parent);
            }

            /// <summary>
            /// No-door lots where a host has talked with the guest count as greeted. Otherwise the
            /// guest leaves.
            /// </summary>
            private void WaitedTooLongForGreeting()
            {
                if (!Parent.DoesLotRequireGreeting())
                {
                    Parent.SetState(new VisitSituation.AlreadyGreeted(Parent));
                    return;
                }
                Parent.SetState(new VisitSituation.GuestLeavesAfterWaitingTooLong(Parent));
            }

            /// <summary>
            /// Re-runs Init, which gives up or rechecks depending on where the guest is now
            /// heading.
            /// </summary>
            private void StillHeadedOffLotCheck()
            {
                this.Init(this.Parent);
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(this.mWaitForGreetingHandle);
                AlarmManager.RemoveAlarm(this.mWaitToInviteAgainHandle);
                AlarmManager.RemoveAlarm(this.mHeadingOffLotHandle);
                base.CleanUp();
            }

            private VisitorWantsToComeIn()
            {
            }

            private int mRetryCount;

            private AlarmHandle mWaitForGreetingHandle;

            private AlarmHandle mHeadingOffLotHandle;

            private AlarmHandle mWaitToInviteAgainHandle;

            private List<Sim> mFollowers;

            /// <summary>
            /// Idle loop the guest runs at the door. It joins group talk and ends when another
            /// interaction is queued or the random wait passes.
            /// </summary>
            public class WaitOutside : Interaction<Sim, Sim>
            {
                private class Definition : InteractionDefinition<Sim, Sim, VisitSituation.VisitorWantsToComeIn.WaitOutside>
                {
                    public Definition()
                    {
                    }

                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }
                }

                public static readonly InteractionDefinition Singleton = new VisitSituation.VisitorWantsToComeIn.WaitOutside.Definition();

                protected override bool Run()
                {
                    base.Actor.RegisterGroupTalk();
                    DateAndTime start = SimClock.CurrentTime();
                    float num;
                    // Uninvited guests, with defaults, wait a Gaussian draw between 0.25 and 0.75
                    // hours. Invited ones wait between 1 and 2, and foreign visitors between 2 and
                    // 3.
                    if (base.Actor.SocialComponent.IsInvitedOver(base.Actor.LotCurrent))
                    {
                        num = RandomUtil.RandomFloatGaussianDistribution(VisitSituation.GetMinWaitingTimeWhenInvited(base.Actor), VisitSituation.GetMaxWaitingTimeWhenInvited(base.Actor));
                    }
                    else
                    {
                        num = RandomUtil.RandomFloatGaussianDistribution(VisitSituation.MinWaitingTimeWhenNotInvited, VisitSituation.MaxWaitingTimeWhenNotInvited);
                    }
                    base.Actor.LoopIdle();
                    // Polls every 0.33 and returns true on its own end conditions, or false when
                    // an exit reason interrupts.
                    while (!base.Actor.WaitForExitReason(0.33f, ExitReason.Default))
                    {
                        base.Actor.TryGroupTalk();
                        if (base.Actor.InteractionQueue.GetNextInteraction() != null)
                        {
                            base.Actor.UnregisterGroupTalk();
                            return true;
                        }
                        if (SimClock.ElapsedTime(TimeUnit.Hours, start) > num)
                        {
                            base.Actor.UnregisterGroupTalk();
                            return true;
                        }
                    }
                    base.Actor.UnregisterGroupTalk();
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends an NPC guest home after greeting timed out. Selectable guests stay under player
        /// control.
        /// </summary>
        private class GuestLeavesAfterWaitingTooLong : ChildSituation<VisitSituation>
        {
            public GuestLeavesAfterWaitingTooLong(VisitSituation parent) : base(parent)
            {
            }

            public override void Init(VisitSituation parent)
            {
                if (!parent.mGuest.IsSelectable)
                {
                    Sim.MakeSimGoHome(parent.mGuest, false);
                }
            }

            private GuestLeavesAfterWaitingTooLong()
            {
            }
        }

        /// <summary>
        /// Hosts get a mild self-regarding check and a strong wish to talk with the guest while
        /// socializing.
        /// </summary>
        private class Socializing : ChildSituation<VisitSituation>
        {
            public Socializing(VisitSituation parent) : base(parent)
            {
            }

            public override void Init(VisitSituation parent)
            {
                foreach (Sim sim in parent.mHosts)
                {
                    Check selfRegardingCheck = new Check(CheckType.SelfRegarding, null, null, new CommodityChange(CommodityKind.BeAppropriateInVisit, -10f));
                    Check[] checks = new Check[]
                    {
                    selfRegardingCheck
                    };
                    this.AddChecks(sim, checks);
                    sim.SocialComponent.AddShortTermDesireToSocializeWith(parent.mGuest, VisitSituation.sDesireToSocializeWithGuest);
                }
            }

            private Socializing()
            {
            }
        }

        private class Farewell : ChildSituation<VisitSituation>
        {
            public Farewell(VisitSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Adds no checks, alarms or interactions.
            /// </summary>
            public override void Init(VisitSituation parent)
            {
            }

            private Farewell()
            {
            }
        }

        /// <summary>
        /// Reason stored on the parent. None is the default set by the constructor.
        /// </summary>
        public enum GuestLeaveReason
        {
            TooLate,
            HostNeedsToGoToWork,
            InappropriateBehavior,
            GuestInMotiveDistress,
            AskedToLeave,
            LeftDescendantLot,
            None
        }

        /// <summary>
        /// Supplies custom notice text from speaker and listener. Null or empty results fall back
        /// to standard text.
        /// </summary>
        public delegate string LocalizedStringCallback(Sim speaker, Sim listener);
    }
}
