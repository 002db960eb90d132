/*
 * Runs a hosted visit by guests held as MiniSimDescriptions, as a chain of child states swapped in
 * through SetState: WaitForPreparations, Prepare, TryInvite, then Start and Happening once a guest
 * arrives, or FailedToStart if inviting gives up. TryInvite unpacks the guest descriptions,
 * creates the Sims on the host's home lot and routes each one to the situation's lot. The route
 * callbacks record each guest's leave time from the host relationship. A pulse alarm set in the
 * constructor runs a leaving check about once per game day, and after the earliest end time it
 * exits once no guests remain or none ever came. Motives that Prepare, Start and Happening create
 * in Init are removed in their CleanUp.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;
using Sims3.UI;

namespace Sims3.Gameplay.Situations;
public class ForeignVisitorsSituation : HostedSituation
{
    /// <summary>
    /// First state, set by the constructor; it only waits for one alarm and then moves to Prepare.
    /// </summary>
    public class WaitForPreparations : ChildSituation<ForeignVisitorsSituation>
    {
        protected WaitForPreparations()
        {
        }
    
        public WaitForPreparations(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    
        public override void Init(ForeignVisitorsSituation parent)
        {
            // The value is the hours from now until StartTime, so subtracting PreparationTime
            // makes the alarm fire that many hours before the start; example: a start 10 hours
            // away with PreparationTime 3 gives an alarm in 7 hours.
            float hoursPassedOfDay = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), base.Parent.StartTime);
            float num = hoursPassedOfDay - parent.GetParams().PreparationTime;
            // The handle is stored so CleanUp can cancel the alarm if this state is left before it
            // fires.
            this.mAlarmHandle = AlarmManager.AddAlarm(num, TimeUnit.Hours, new AlarmTimerCallback(this.TimeToPrepare), "Prepare Foreign Visit", AlarmType.AlwaysPersisted, base.Parent.Host);
        }
    
        protected override void CleanUp()
        {
            AlarmManager.RemoveAlarm(this.mAlarmHandle);
            base.CleanUp();
        }
    
        private void TimeToPrepare()
        {
            base.Parent.SetState(new ForeignVisitorsSituation.Prepare(base.Parent));
        }
    
        private AlarmHandle mAlarmHandle;
    }
    
    /// <summary>
    /// Second state: notifies a selectable host, gives the host the preparation motive and waits
    /// until HoursBeforePartyToInvite hours before the start.
    /// </summary>
    public class Prepare : ChildSituation<ForeignVisitorsSituation>
    {
        protected Prepare()
        {
        }
    
        public Prepare(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    
        public override void Init(ForeignVisitorsSituation parent)
        {
            if (parent.Host.IsSelectable)
            {
                // The message key depends on whether ProductVersion.EP9 is installed; both keys
                // take the host as their format argument.
                string preparationText = SimIFace.GameUtils.IsInstalled(ProductVersion.EP9) ? Localization.LocalizeString("Gameplay/Situations/InviteVisitors:GoPrepare", new object[]
                {
                    parent.Host
                }) : Localization.LocalizeString("Gameplay/Situations/InviteForeignVisitors:GoPrepare", new object[]
                {
                    parent.Host
                });
                StyledNotification.Show(new StyledNotification.Format(preparationText, StyledNotification.NotificationStyle.kGameMessagePositive));
            }
            // The motive is removed again in CleanUp, so it lasts only while this state is
            // current.
            parent.Host.Motives.CreateMotive(parent.PreparationMotive());
            parent.OnPreparation();
            float hoursPassedOfDay = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), base.Parent.StartTime);
            // Hours left until the invite time; example: a start 5 hours away with
            // HoursBeforePartyToInvite 2 gives an alarm in 3 hours, while a start already 2 hours
            // away or less gives 0 or below.
            float num = hoursPassedOfDay - parent.GetParams().HoursBeforePartyToInvite;
            if (num <= 0f)
            {
                base.Parent.SetState(new ForeignVisitorsSituation.TryInvite(base.Parent));
                // Returning here keeps an alarm from being added to a state that has just been
                // replaced.
                return;
            }
            this.mAlarmGuestInvite = AlarmManager.AddAlarm(num, TimeUnit.Hours, new AlarmTimerCallback(this.TimeToInviteGuests), "Invite Guests To Foreign Visitors Situation", AlarmType.AlwaysPersisted, base.Parent.Host);
            AlarmManager.AlarmWillYield(this.mAlarmGuestInvite);
        }
    
        private void TimeToInviteGuests()
        {
            base.Parent.SetState(new ForeignVisitorsSituation.TryInvite(base.Parent));
        }
    
        protected override void CleanUp()
        {
            // Removing the motive here covers both ways out of this state: the alarm firing and
            // the immediate switch in Init.
            base.Parent.Host.Motives.RemoveMotive(base.Parent.PreparationMotive());
            AlarmManager.RemoveAlarm(this.mAlarmGuestInvite);
            base.CleanUp();
        }
    
        private AlarmHandle mAlarmGuestInvite;
    }
    
    /// <summary>
    /// Third state: tries to bring the guests in as soon as a host is home, retrying on an alarm
    /// until hour 23 of the day and failing after that.
    /// </summary>
    public class TryInvite : ChildSituation<ForeignVisitorsSituation>
    {
        protected TryInvite()
        {
        }
    
        public TryInvite(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    
        public override void Init(ForeignVisitorsSituation parent)
        {
            // A zero-second alarm makes the first attempt run from the alarm system rather than
            // inside Init.
            this.mAlarmRetryInviteGuests = AlarmManager.AddAlarm(0f, TimeUnit.Seconds, new AlarmTimerCallback(this.InviteGuestsIfHostAtHome), "Invite foreign visitors", AlarmType.AlwaysPersisted, base.Parent.Host);
            AlarmManager.AlarmWillYield(this.mAlarmRetryInviteGuests);
        }
    
        private void InviteGuestsIfHostAtHome()
        {
            // Short-circuit: guests are only unpacked and created when some host is at home.
            bool success = IsAnyHostAtHome() && InviteGuests();
            // A failure before hour 23 schedules another attempt
            // kRetryInviteGuestsNoHostsHomeFrequency minutes later; example with 15 minutes: a
            // failure at 22:50 retries at 23:05, and if that fails too the check below moves to
            // FailedToStart.
            if (!success && SimClock.HoursPassedOfDay < 23f)
            {
                this.mAlarmRetryInviteGuests = AlarmManager.AddAlarm(ForeignVisitorsSituation.kRetryInviteGuestsNoHostsHomeFrequency, TimeUnit.Minutes, new AlarmTimerCallback(this.InviteGuestsIfHostAtHome), "Retry invite foreign visitors", AlarmType.AlwaysPersisted, base.Parent.Host);
                AlarmManager.AlarmWillYield(this.mAlarmRetryInviteGuests);
                return;
            }
            // Success leaves this state in place; the first guest's arrival callback is what moves
            // the situation to Start.
            if (!success)
            {
                base.Parent.SetState(new ForeignVisitorsSituation.FailedToStart(base.Parent));
            }
        }
    
        private bool IsAnyHostAtHome()
        {
            // The main host is checked first, then any of OtherHosts.
            if (base.Parent.Host != null && base.Parent.Host.IsAtHome)
            {
                return true;
            }
            foreach (Sim host in base.Parent.OtherHosts)
            {
                if (host.IsAtHome)
                {
                    return true;
                }
            }
            return false;
        }
    
        private bool InviteGuests()
        {
            // Guests are created only for a selectable host and only when at least one description
            // unpacks; otherwise the attempt counts as failed and is retried.
            if (!base.Parent.Host.IsSelectable || !base.Parent.UnpackForeignVisitors())
            {
                return false;
            }
            Sim host = base.Parent.Host;
            foreach (SimDescription sd in base.Parent.GuestDescriptions)
            {
                if (host != null)
                {
                    // A Sim already created for the description is reused; otherwise one is
                    // instantiated on the host's home lot.
                    Sim sim = sd.CreatedSim;
                    if (sim == null)
                    {
                        sim = sd.Instantiate(host.LotHome);
                    }
                    if (sim != null)
                    {
                        base.Parent.Guests.Add(sim);
                        sim.AssignRole(base.Parent);
                    }
                }
            }
            foreach (Sim guest in base.Parent.Guests)
            {
                // Guests away from the situation's lot are sent there, while those already on it
                // are treated as arrived at once, which starts the visit.
                if (guest.LotCurrent != base.Parent.Lot)
                {
                    base.Parent.PushComeToLot(guest);
                }
                else
                {
                    // 0f fills the float parameter that the route callbacks pass along but never
                    // read.
                    base.Parent.OnRouteToLotSucceeded(guest, 0f);
                }
            }
            return true;
        }

        protected override void CleanUp()
        {
            AlarmManager.RemoveAlarm(this.mAlarmRetryInviteGuests);
            base.CleanUp();
        }
    
        private AlarmHandle mAlarmRetryInviteGuests;
    }
    
    /// <summary>
    /// Final state once the invite window closes; it adds nothing itself, and Pulse exits the
    /// situation after the earliest end time because no guest arrived.
    /// </summary>
    public class FailedToStart : ChildSituation<ForeignVisitorsSituation>
    {
        protected FailedToStart()
        {
        }
    
        public FailedToStart(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    }
    
    /// <summary>
    /// Entered on the first guest arrival: marks the situation started, gives each guest a
    /// short-term desire to socialize with the host, then moves straight on to Happening.
    /// </summary>
    public class Start : ChildSituation<ForeignVisitorsSituation>
    {
        protected Start()
        {
        }
    
        public Start(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    
        public override void Init(ForeignVisitorsSituation parent)
        {
            // The preparation motive is created again here and removed by this state's CleanUp.
            parent.Host.Motives.CreateMotive(parent.PreparationMotive());
            // With IsStarted set, later arrivals do not enter Start again.
            parent.IsStarted = true;
            foreach (Sim guest in parent.Guests)
            {
                guest.SocialComponent.AddShortTermDesireToSocializeWith(parent.Host, parent.GetParams().InitialDesireToSocialize);
            }
            parent.SetState(new ForeignVisitorsSituation.Happening(parent));
        }

        protected override void CleanUp()
        {
            base.Parent.Host.Motives.RemoveMotive(base.Parent.PreparationMotive());
            base.CleanUp();
        }
    }
    
    /// <summary>
    /// Main state of the visit: gives hosts the host motive and every host and guest the
    /// be-at-visit motive, and takes them all away in CleanUp.
    /// </summary>
    public class Happening : ChildSituation<ForeignVisitorsSituation>
    {
        /// <summary>
        /// Remembers which motive each Sim was given so CleanUp removes exactly that one.
        /// </summary>
        Dictionary<Sim, CommodityKind> foreignVisitMotives = new Dictionary<Sim, CommodityKind>();
        
        protected Happening()
        {
        }
    
        public Happening(ForeignVisitorsSituation parent) : base(parent)
        {
        }
    
        private void AddBeAtForeignVisitMotive(Sim sim)
        {
            CommodityKind motive = base.Parent.BeAtHostedSituationMotive(sim);
            sim.Motives.CreateMotive(motive);
            // The indexer overwrites any earlier entry, so adding a Sim twice keeps one record.
            this.foreignVisitMotives[sim] = motive;
        }
    
        private void RemoveBeAtForeignVisitMotive(Sim sim)
        {
            // A Sim with no recorded motive keeps None, and nothing is removed for it.
            CommodityKind motive = CommodityKind.None;
            this.foreignVisitMotives.TryGetValue(sim, out motive);
            if (motive != CommodityKind.None)
            {
                sim.Motives.RemoveMotive(motive);
            }
        }
    
        public override void Init(ForeignVisitorsSituation parent)
        {
            // The host motive is looked up once and shared by the main host and all other hosts.
            CommodityKind hostMotive = parent.HostMotive();
            parent.OnHappening();
            parent.Host.Motives.CreateMotive(hostMotive);
            AddBeAtForeignVisitMotive(parent.Host);
            CancelAutonomousInteractions(parent.Host);
            foreach (Sim host in parent.OtherHosts)
            {
                CancelAutonomousInteractions(host);
                host.Motives.CreateMotive(hostMotive);
                AddBeAtForeignVisitMotive(host);
            }
            foreach (Sim guest in parent.Guests)
            {
                AddBeAtForeignVisitMotive(guest);
            }
            // The start message key depends on whether ProductVersion.EP9 is installed.
            string visitingText = SimIFace.GameUtils.IsInstalled(ProductVersion.EP9) ? Localization.LocalizeString("Gameplay/Situations/VisitorsSituation:VisitorsSituationBeginsTNS", new object[0]) : Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:ForeignVisitorsSituationBeginsTNS", new object[0]);
            StyledNotification.Show(new StyledNotification.Format(visitingText, StyledNotification.NotificationStyle.kGameMessagePositive));
        }
    
        protected override void CleanUp()
        {
            CommodityKind hostMotiveKind = Parent.HostMotive();
            Parent.Host.Motives.RemoveMotive(hostMotiveKind);
            RemoveBeAtForeignVisitMotive(Parent.Host);
            foreach (Sim host in Parent.OtherHosts)
            {
                host.Motives.RemoveMotive(hostMotiveKind);
                RemoveBeAtForeignVisitMotive(host);
            }
            foreach (Sim guest in Parent.Guests)
            {
                RemoveBeAtForeignVisitMotive(guest);
            }
            base.CleanUp();
        }
    }

    private const string sLocalizationKey = "Gameplay/Situations/ForeignVisitorsSituation";

    /// <summary>
    /// Minutes in one game day, used to space the leaving checks one day apart.
    /// </summary>
    private const int kMinutesPerDay = 1440;

    /// <summary>
    /// Packed guest descriptions from the constructor; UnpackForeignVisitors turns them into full
    /// descriptions when the guests are invited.
    /// </summary>
    public readonly List<MiniSimDescription> GuestMiniDescriptions;

    /// <summary>
    /// Guests already warned about their bad mood; the list is created on first use and emptied in
    /// CleanUp.
    /// </summary>
    private List<Sim> mUncomfortableGuests;

    /// <summary>
    /// Time at or after which Pulse next runs CheckIfGuestsNeedToGoHome.
    /// </summary>
    private DateAndTime mNextLeavingCheck;

    /// <summary>
    /// Count of daily leaving checks done so far, used to place the next one.
    /// </summary>
    private int mVisitDaysElapsed;

    private static string LocalizeString(string name, params object[] parameters)
    {
        return Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:" + name, parameters);
    }

    public override PartyParams GetParams()
    {
        return kForeignVisitorsParams;
    }

    public ForeignVisitorsSituation()
    {
    }
    
    /// <summary>
    /// The guest description list starts empty and is filled by UnpackForeignVisitors; the pulse
    /// alarm runs every kMinutesPerForeignVisitOverCheck minutes, and the first state is
    /// WaitForPreparations.
    /// </summary>
    public ForeignVisitorsSituation(Lot lot, Sim host, List<MiniSimDescription> guests, DateAndTime startTime) : base(lot, host, new List<SimDescription>(), startTime)
    {
        GuestMiniDescriptions = guests;
        // A new DateAndTime from the same ticks, so the first leaving check is due at the start
        // time.
        mNextLeavingCheck = new DateAndTime(startTime.Ticks);
        mPulse = AddPulseAlarm(host, new AlarmTimerCallback(Pulse), kMinutesPerForeignVisitOverCheck, "Foreign Visit Situation Pulse");
        SetState(new WaitForPreparations(this));
    }

    protected override void CleanUp()
    {
        if (mUncomfortableGuests != null)
        {
            mUncomfortableGuests.Clear();
            mUncomfortableGuests = null;
        }

        base.CleanUp();
    }
    
    public override void PostLoad()
    {
        base.PostLoad();
        // A loaded situation exits at once when neither ProductVersion.EP1 nor ProductVersion.EP9
        // is installed.
        if (!SimIFace.GameUtils.IsInstalled(ProductVersion.EP1) && !SimIFace.GameUtils.IsInstalled(ProductVersion.EP9))
        {
            Exit();
        }
    }

    /// <summary>
    /// Guests who left early get a bad-mood or asked-to-leave text if greeted on the lot, or a
    /// timeout text if never greeted; all others get the full-duration text.
    /// </summary>
    public override string LeavingMessage(Sim sim)
    {
        if (SimsWhoLeftEarly.Contains(sim))
        {
            if (sim.IsGreetedOnLot(Lot))
            {
                return sim.MoodManager.IsInStrongNegativeMood ? Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:LeavingEarlyNegativeMood") : Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:PleaseLeave");
            }
            return Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:InviteInTimeout");
        }
        return Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:LeavingFullDurationReached");
    }

    public override CommodityKind PreparationMotive() => CommodityKind.PrepareForForeignVisitors;

    public override CommodityKind HostMotive() => CommodityKind.BeHostOfForeignVisitors;

    /// <summary>
    /// Every Sim gets the same motive; the parameter is not consulted.
    /// </summary>
    public override CommodityKind BeAtHostedSituationMotive(Sim sim) => CommodityKind.EnjoyForeignVisitation;

    public override void OnPreparation()
    {
    }

    public override void OnHappening()
    {
    }

    public override void OnOver()
    {
    }
    
    /// <summary>
    /// Works as a two-step toggle: the first strong-negative-mood check warns a selectable host and
    /// returns false, and the next such check, whether on the following day or later, clears the
    /// entry and returns true.
    /// </summary>
    private bool IsOkForUncomfortableGuestToGoHome(Sim guest)
    {
        if (mUncomfortableGuests == null)
        {
            mUncomfortableGuests = new List<Sim>();
        }
        bool result;
        if (!mUncomfortableGuests.Contains(guest))
        {
            mUncomfortableGuests.Add(guest);
            if (Host != null)
            {
                Host.ShowTNSIfSelectable(LocalizeString("GuestUncomfortableWarningTNS", new object[]
                {
                    guest
                }), StyledNotification.NotificationStyle.kGameMessageNegative, guest.ObjectId);
            }
            result = false;
        }
        else
        {
            mUncomfortableGuests.Remove(guest);
            result = true;
        }
        return result;
    }

    private void Pulse()
    {
        try
        {
            // Current time in ticks, compared below with the leaving-check time and the earliest
            // end time.
            long ticks = SimClock.CurrentTime().Ticks;
            // Leaving checks start only after some guest has arrived.
            if (SomeGuestsHaveArrived && ticks >= mNextLeavingCheck.Ticks)
            {
                CheckIfGuestsNeedToGoHome();
                // Next check is placed at a whole number of days after StartTime rather than after
                // now; example: after the first check mVisitDaysElapsed is 0, so the next is due
                // at StartTime plus one day, then plus two days, and so on.
                long delay = (mVisitDaysElapsed + 1) * SimClock.ConvertToTicks(kMinutesPerDay, TimeUnit.Minutes);
                mNextLeavingCheck = new DateAndTime(StartTime.Ticks + delay);
                mVisitDaysElapsed++;
            }
            // Past the earliest end time the visit either ends when nobody is left or, if nobody
            // ever came, reports a no-show.
            if (ticks >= EarliestPossibleEndTime.Ticks)
            {
                if (SomeGuestsHaveArrived)
                {
                    int num = 0;
                    // The backward loop keeps the remaining indices valid when an entry is removed
                    // during the pass.
                    for (int i = Guests.Count - 1; i >= 0; i--)
                    {
                        Sim sim = Guests[i];
                        // A guest from the host's own household is turned into another host
                        // instead of being counted as a guest.
                        if (Host != null && sim.Household == Host.Household)
                        {
                            RemoveGuest(sim, false);
                            SimsWhoLeftParty.Remove(sim);
                            OtherHosts.Add(sim);
                        }
                        else if (sim.LotCurrent == Lot)
                        {
                            // Counts guests still on the visit's lot.
                            num++;
                        }
                    }
                    // Guests who already left the party still count while they are on the lot and
                    // no more than kTimeToLeaveHostedSituation hours past their leave time.
                    foreach (Sim sim2 in SimsWhoLeftParty)
                    {
                        if (mTimeForSimToLeave.TryGetValue(sim2.ObjectId, out var timeForSimToLeave) && sim2.LotCurrent == Lot && SimClock.ElapsedTime(TimeUnit.Hours, timeForSimToLeave) <= HostedSituation.kTimeToLeaveHostedSituation)
                        {
                            num++;
                        }
                    }
                    if (num == 0)
                    {
                        // With no guest left on the lot by either count, the visit ends.
                        Exit();
                    }
                }
                else if (!(Child is ForeignVisitorsSituation.TryInvite))
                {
                    // No guest ever arrived and the situation is past TryInvite: a selectable host
                    // is told nobody came, then the situation exits.
                    if (Host.IsSelectable)
                    {
                        string visitingText = SimIFace.GameUtils.IsInstalled(ProductVersion.EP9) ? Localization.LocalizeString("Gameplay/Situations/VisitorsSituation:VisitNoShow", new object[]
                        {
                            Host
                        }) : Localization.LocalizeString("Gameplay/Situations/ForeignVisitorsSituation:ForeignVisitNoShow", new object[]
                        {
                            Host
                        });
                        StyledNotification.Format text = new StyledNotification.Format(visitingText, StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(text);
                    }
                    Exit();
                }
            }
        }
        catch (ResetException)
        {
            // A reset is passed on unchanged; any other error ends the situation instead of
            // leaving it half-run.
            throw;
        }
        catch (Exception)
        {
            Exit();
        }
    }

    /// <summary>
    /// Collects guests to send home, true for those unhappy on two checks and false for those past
    /// their leave time, then sends them after the loop so Guests is not changed while it is
    /// enumerated.
    /// </summary>
    private void CheckIfGuestsNeedToGoHome()
    {
        Dictionary<Sim, bool> guestsToGoHome = new Dictionary<Sim, bool>();
        foreach (Sim guest in Guests)
        {
            if (guest.MoodManager.IsInStrongNegativeMood)
            {
                if (IsOkForUncomfortableGuestToGoHome(guest))
                {
                    // A guest is listed once, so when both reasons apply the mood reason, added
                    // first, wins.
                    if (!guestsToGoHome.ContainsKey(guest))
                    {
                        guestsToGoHome.Add(guest, true);
                    }
                }
            }

            if (mTimeForSimToLeave.TryGetValue(guest.ObjectId, out var timeForSimToLeave))
            {
                // Mood shifts the leave time: MoodValue times MoodToTimeMod is added in minutes,
                // so a negative mood brings it forward; example: mood 50 with MoodToTimeMod 0.2
                // adds 10 minutes.
                float hours = guest.MoodManager.MoodValue * GetParams().MoodToTimeMod;
                timeForSimToLeave = SimClock.Add(timeForSimToLeave, TimeUnit.Minutes, hours);
                // A leave time already past marks the guest to go home.
                if (timeForSimToLeave.CompareTo(SimClock.CurrentTime()) < 0)
                {
                    if (!guestsToGoHome.ContainsKey(guest))
                    {
                        guestsToGoHome.Add(guest, false);
                    }
                }
                else
                {
                    // Only a leave time still in the future is saved, so the mood shift builds up
                    // from one daily check to the next.
                    mTimeForSimToLeave[guest.ObjectId] = timeForSimToLeave;
                }
            }
        }
        foreach (KeyValuePair<Sim, bool> guestToGoHome in guestsToGoHome)
        {
            MakeGuestGoHome(guestToGoHome.Key, guestToGoHome.Value);
        }
    }

    public void OnGuestHasArrived(Sim sim) => SomeGuestsHaveArrived = true;

    /// <summary>
    /// Marks the guest as invited to the host's home lot and forces a route to the situation's lot,
    /// using VisitLot when the host is home at the time and GoToLot otherwise, with the two
    /// callbacks below handling the result.
    /// </summary>
    public void PushComeToLot(Sim participant)
    {
        participant.SocialComponent.SetInvitedOver(Host.LotHome);
        InteractionDefinition interactionDefinition = (Host.LotCurrent == Host.LotHome) ? Core.VisitLot.Singleton : Core.GoToLot.Singleton;
        ForceSituationSpecificInteraction(Lot, participant, interactionDefinition, null, OnRouteToLotSucceeded, OnRouteToLotFailed);
    }

    public void OnRouteToLotSucceeded(Sim actor, float x)
    {
        // A route reported as successful but ending off the lot is handled as a failure.
        if (actor.LotCurrent != Lot)
        {
            OnRouteToLotFailed(actor, x);
            return;
        }
        OnGuestHasArrived(actor);
        // Guests that are not selectable arrive with full energy.
        if (!actor.IsSelectable) actor.Motives.SetMax(CommodityKind.Energy);
        // Stay length in hours is MinPartyTime plus (Liking + 100) times RelToTimeMod; example:
        // liking -100 gives just MinPartyTime, while liking 100 with RelToTimeMod 0.05 adds 10
        // hours.
        float relationshipParamToTime = GetParams().MinPartyTime + (GetRelationshipToHostedSituation(Host.SimDescription, actor.SimDescription).LTR.Liking + 100f) * GetParams().RelToTimeMod;
        mTimeForSimToLeave[actor.ObjectId] = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, relationshipParamToTime);
        actor.PlayReaction(ReactionTypes.Wave, Host, ReactionSpeed.CriticalWithRoute);
        // Only the first arrival moves the situation to Start.
        if (!IsStarted) SetState(new Start(this));
    }
    
    private void OnRouteToLotFailed(Sim participant, float x)
    {
        // A failure that still ends on the lot is handled as an arrival.
        if (participant.LotCurrent != Lot)
        {
            // Selectable guests get no retry; only other Sims are counted and routed again.
            if (!participant.IsSelectable)
            {
                if (!mNumRouteFailures.ContainsKey(participant))
                {
                    mNumRouteFailures[participant] = 1;
                }
                else
                {
                    mNumRouteFailures[participant] = mNumRouteFailures[participant] + 1;
                }
                RouteSoon obj = new RouteSoon();
                obj.Guest = participant;
                obj.ForeignVisitorsSituation = this;
                // The retry runs five minutes later through a RouteSoon object, which carries the
                // guest and this situation to the callback.
                participant.AddAlarm(5f, TimeUnit.Minutes, obj.Callback, "Delayed Route to Foreign Visitors Situation", AlarmType.DeleteOnReset);
                return;
            }
        }
        else
        {
            OnRouteToLotSucceeded(participant, x);
        }
    }
    
    /// <summary>
    /// Returns the first ForeignVisitorsSituation among the Sim's situations, or null if there is
    /// none.
    /// </summary>
    public static ForeignVisitorsSituation TryGetForeignVisitorsSituation(Sim sim)
    {
        ForeignVisitorsSituation result = null;
        List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
        foreach (Situation situation in situations)
        {
            result = (situation as ForeignVisitorsSituation);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// True only while the guest has a recorded leave time that is not yet past.
    /// </summary>
    public bool IsStillAllowedStayOver(Sim guest) => mTimeForSimToLeave.TryGetValue(guest.ObjectId, out var value) && value.CompareTo(SimClock.CurrentTime()) >= 0;

    /// <summary>
    /// Unpacks each mini description, adds the result to the tourist household and
    /// GuestDescriptions and carries over its travel aging data; descriptions that fail to unpack
    /// are skipped.
    /// </summary>
    private bool UnpackForeignVisitors()
    {
        foreach (MiniSimDescription miniDescription in GuestMiniDescriptions)
        {
            SimDescription simDescription = miniDescription.UnpackSimAndUpdateRel();
            if (simDescription != null)
            {
                Household.CreateTouristHousehold();
                Household.TouristHousehold.AddTemporary(simDescription);
                // The mini description is flagged as instantiated and the HUD model is told the
                // Sim's world changed.
                miniDescription.Instantiated = true;
                (Sims3.UI.Responder.Instance.HudModel as HudModel).OnSimCurrentWorldChanged(true, miniDescription);
                GuestDescriptions.Add(simDescription);
                simDescription.AgingState.MergeTravelInformation(miniDescription);
            }
        }
        // Any entry in GuestDescriptions makes this succeed, so one unpacked guest is enough.
        return GuestDescriptions.Count > 0;
    }
    
    /// <summary>
    /// Exits every live situation of this type and packs its guests back into mini descriptions.
    /// </summary>
    public static void ForceKillForeignVisitorsSituation()
    {
        List<ForeignVisitorsSituation> foreignVisittorsSituations = Situation.GetSituations<ForeignVisitorsSituation>();
        foreach (ForeignVisitorsSituation item in foreignVisittorsSituations)
        {
            item.Exit();
            item.ForceDestroyGuests();
        }
    }
    
    private void ForceDestroyGuests()
    {
        // This loop ends only if RemoveGuest takes the Sim out of Guests, since it always reads
        // Guests[0].
        while (Guests.Count > 0)
        {
            Sim sim = Guests[0];
            RemoveGuest(sim, false);
            sim.SimDescription.PackUpToMiniSimDescription();
        }
    }

    /// <summary>
    /// Alarm payload for a delayed route retry, holding the guest and the situation it belongs to.
    /// </summary>
    [Persistable]
    private class RouteSoon
    {
        public Sim Guest;

        public ForeignVisitorsSituation ForeignVisitorsSituation;

        public void Callback()
        {
            // Does nothing if the situation has ended since the alarm was set.
            if (!sAllSituations.Contains(ForeignVisitorsSituation))
            {
                return;
            }
            // Retries while failures stay below kMaxNumChancesToGetToLot; example: with a limit of
            // 3, the first two failures route again and the third drops the guest.
            if (ForeignVisitorsSituation.mNumRouteFailures[Guest] < HostedSituation.kMaxNumChancesToGetToLot)
            {
                ForeignVisitorsSituation.PushComeToLot(Guest);
                return;
            }

            // Past the limit the guest is dropped from the visit and loses its role, and a guest
            // with no home lot is also sent home.
            ForeignVisitorsSituation.Guests.Remove(Guest);
            Guest.RemoveRole(ForeignVisitorsSituation);
            if (Guest.LotHome == null)
            {
                Sim.MakeSimGoHome(Guest, false);
            }
        }
    }
    
    [Tunable]
    [TunableComment("Tunable parameters for having foreign visitors over.")]
    static PartyParams kForeignVisitorsParams = new PartyParams();

    [Tunable]
    [TunableComment("How often the Foreign Visitors Situation checks if all the foreign guests have left. Minutes")]
    static float kMinutesPerForeignVisitOverCheck = 15f;

    [Tunable]
    [TunableComment("When no hosts are at home (e.g. at work) when the foreign visitors are scheduled to arrive we delay the visitors' instantiation.  When this happens, this tunable determines how frequently we keep checking whether a Host has returned (at which point we'll instantiate the foreign visitors off-screen and have them route to the Host's Lot). In Sim Minutes.  DO NOT TUNE THIS GREATER THAN 55 BECAUSE WE'RE HARD-CODING THE GIVE-UP TIME TO 11:00 PM.")]
    static float kRetryInviteGuestsNoHostsHomeFrequency = 15f;

}
