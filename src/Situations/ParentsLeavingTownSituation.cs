/*
 * Runs the event in which a household's adults leave on a free vacation while the teens stay home,
 * and later respawns the adults and walks them back. The root situation keeps the teens as role
 * members. It records the absent adults in persistable static dictionaries keyed by
 * SimDescriptionId, one for inventories and one for trait chips of bot adults. Its child state
 * moves from ParentsAreGoingAway, which starts the pickup, to ParentsAreAway, which holds the
 * reminder, early-return, friend-call and, through the root, police alarms. It then moves to
 * ParentsAreBack, which respawns the adults, sends them home and may scold the teens before
 * exiting. Creation goes through TryShowingDialogForVacation or Create, and CleanUp drops roles,
 * police alarms and the statics.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.ChildAndTeenUpdates;

namespace Sims3.Gameplay.Situations
{
    public partial class ParentsLeavingTownSituation : RootSituation
    {
        /// <summary>
        /// Phone call placed to the party host once the police are on their way; answering it shows
        /// the "police coming" notification.
        /// </summary>
        private class PoliceWarningPhoneCall : SimPhoneCall
        {
            protected PoliceWarningPhoneCall()
            {
            }

            public PoliceWarningPhoneCall(Sim sim)
                : base(sim)
            {
            }

            protected override void OnAnswered()
            {
                TargetSim.ShowTNSIfSelectable(TNSNames.TeenPartyPoliceComing, null, TargetSim, TargetSim);
            }

            public override PhoneCall.AnswerType GetAnswerType()
            {
                return PhoneCall.AnswerType.Chat;
            }
        }

        /// <summary>
        /// First state. It gathers the recorded adults' Sims, hands them to
        /// FreeVacationPickupSituation and switches to ParentsAreAway, all within Init.
        /// </summary>
        private class ParentsAreGoingAway : ChildSituation<ParentsLeavingTownSituation>
        {
            protected ParentsAreGoingAway()
            {
            }

            public ParentsAreGoingAway(ParentsLeavingTownSituation parent)
                : base(parent)
            {
            }

            public override void Init(ParentsLeavingTownSituation parent)
            {
                base.Init(parent);
                if (ParentsLeavingTownSituation.Adults.Count < 1)
                {
                    base.Parent.Exit();
                }
                List<Sim> list = new List<Sim>();
                foreach (ulong adult in ParentsLeavingTownSituation.Adults)
                {
                    // The ids come from sAdultsInventories, which the constructor filled from Sims
                    // that were instantiated when the situation was created.
                    list.Add(SimDescription.Find(adult).CreatedSim);
                }
                // Read by ParentsNeedToReturn: while this is true, ending the absence cancels the
                // pickup and exits instead of moving to ParentsAreBack.
                base.Parent.ParentsAreGettingPickedUp = true;
                // The pickup targets the home lot of the first teen; the constructor exits unless
                // there is at least one teen.
                FreeVacationPickupSituation.Create(base.Parent.mTeens[0].LotHome, list, base.Parent);
                // The state switches at once, so ParentsAreAway is already running while the
                // pickup situation is still taking the adults away.
                base.Parent.SetState(new ParentsAreAway(base.Parent));
            }
        }

        /// <summary>
        /// State while the adults are gone. It owns four alarms and a death listener, and each
        /// alarm either reschedules itself or resets its handle when it fires. RemoveAlarms, also
        /// called from CleanUp, drops all of them together with the root's police alarms.
        /// </summary>
        private class ParentsAreAway : ChildSituation<ParentsLeavingTownSituation>
        {
            /// <summary>
            /// Call from an outside teen suggesting a party. Answering it shows a notification
            /// whose action runs PushThrowParty on the root situation.
            /// </summary>
            private class FriendPhoneCall : SimPhoneCall
            {
                private Sim mFriend;

                protected FriendPhoneCall()
                {
                }

                public FriendPhoneCall(Sim sim, Sim friend)
                    : base(sim)
                {
                    mFriend = friend;
                }

                protected override void OnAnswered()
                {
                    // The situation is looked up again at answer time, because the call can be
                    // answered after the situation has ended, in which case nothing is shown.
                    ParentsLeavingTownSituation situationOfType = TargetSim.GetSituationOfType<ParentsLeavingTownSituation>();
                    if (situationOfType != null)
                    {
                        TargetSim.ShowTNSIfSelectable(TNSNames.TeenPartyFriendSuggestion, mFriend, TargetSim, situationOfType.PushThrowParty, mFriend.IsFemale, mFriend.IsFemale, mFriend, TargetSim);
                    }
                }

                public override PhoneCall.AnswerType GetAnswerType()
                {
                    return PhoneCall.AnswerType.JustHangUp;
                }
            }

            /// <summary>
            /// Listener on kSelectableSimDied that ends the absence when one of the situation's
            /// teens dies.
            /// </summary>
            private EventListener mOnOwnerDyingButStillSelectableListener;

            /// <summary>
            /// Fires kHoursBeforeReturnForReminderTNS hours before the end of the original
            /// vacation. With the defaults this is 2 days * 24 - 2 = 46 hours after this state
            /// starts.
            /// </summary>
            private AlarmHandle mNormalVacationLengthAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// Set only after a teen party starts, and renewed each time the early-return roll
            /// fails.
            /// </summary>
            private AlarmHandle mEarlyArrivalRecurringAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// Recurring attempt to have an outside teen call and suggest a party.
            /// </summary>
            private AlarmHandle mFriendPartySuggestionRecurringAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// The alarm that actually ends the absence. It is set by the reminder, by a successful
            /// early-return roll or by a delayed return.
            /// </summary>
            private AlarmHandle mBringParentsBackAlarm = AlarmHandle.kInvalidHandle;

            protected ParentsAreAway()
            {
            }

            public ParentsAreAway(ParentsLeavingTownSituation parent)
                : base(parent)
            {
            }

            public override void Init(ParentsLeavingTownSituation parent)
            {
                base.Init(parent);
                mOnOwnerDyingButStillSelectableListener = EventTracker.AddListener(EventTypeId.kSelectableSimDied, OnOwnerDyingButStillSelectableDelegate);
                // All alarms are AlwaysPersisted and owned by this state, so they are saved with
                // it.
                mNormalVacationLengthAlarm = AlarmManager.AddAlarm(kOriginalVacationLength * 24f - kHoursBeforeReturnForReminderTNS, TimeUnit.Hours, ShowReminderAndWaitToBringParents, "Show TNS for normal return time", AlarmType.AlwaysPersisted, this);
                // The early-return check waits for TeenPartyHasStarted, which calls
                // SetEarlyArrivalAlarm.
                mEarlyArrivalRecurringAlarm = AlarmHandle.kInvalidHandle;
                mFriendPartySuggestionRecurringAlarm = AlarmManager.AddAlarm(kHoursForNPCTeenToSuggestPartyToActiveSim, TimeUnit.Hours, FriendSuggestParty, "Teen Friend suggesting Party", AlarmType.AlwaysPersisted, this);
            }

            /// <summary>
            /// Replaces any pending early-return check, so a second party start restarts the
            /// countdown instead of adding a second check. The first roll comes
            /// kHoursInitialCheckForBeingBackEarly hours later (3 by default).
            /// </summary>
            public void SetEarlyArrivalAlarm()
            {
                RemoveEarlyArrivalAlarm();
                mEarlyArrivalRecurringAlarm = AlarmManager.AddAlarm(kHoursInitialCheckForBeingBackEarly, TimeUnit.Hours, CheckForEarlyReturn, "Check for possibility of Early Return", AlarmType.AlwaysPersisted, this);
            }

            /// <summary>
            /// Each run either stops for good or schedules itself again. It stops once any teen is
            /// in a party or a call has been placed. Outside the allowed phone hours it retries
            /// later without rolling. Inside them it places a call when the roll on
            /// kChanceForNPCCallToShowTNS (0.2 by default) succeeds and a suitable caller exists.
            /// </summary>
            private void FriendSuggestParty()
            {
                // Any TeenParty involving a teen counts here, whether or not it has started.
                if (AreSimsInTeenParty(false))
                {
                    // The alarm that just fired is not renewed, so only its handle is reset.
                    mFriendPartySuggestionRecurringAlarm = AlarmHandle.kInvalidHandle;
                }
                else if (!SimClock.IsTimeBetweenTimes(PhoneService.HourItsTooEarlyToCall, PhoneService.HourItsTooLateToCall))
                {
                    mFriendPartySuggestionRecurringAlarm = AlarmManager.AddAlarm(kHoursForNPCTeenToSuggestPartyToActiveSim, TimeUnit.Hours, FriendSuggestParty, "Teen Friend suggesting Party", AlarmType.AlwaysPersisted, this);
                }
                else if (RandomUtil.RandomChance01(kChanceForNPCCallToShowTNS) && TryFindTeenFriend(out var actor, out var friend))
                {
                    PhoneService.PlaceCall(new FriendPhoneCall(actor, friend), kPhoneCallTimeout);
                    mFriendPartySuggestionRecurringAlarm = AlarmHandle.kInvalidHandle;
                }
                else
                {
                    mFriendPartySuggestionRecurringAlarm = AlarmManager.AddAlarm(kHoursForNPCTeenToSuggestPartyToActiveSim, TimeUnit.Hours, FriendSuggestParty, "Teen Friend suggesting Party", AlarmType.AlwaysPersisted, this);
                }
            }

            /// <summary>
            /// Events that are not SimDescriptionEvents keep the listener. A match on any of the
            /// teens ends the absence and removes the listener, so it acts at most once.
            /// </summary>
            private ListenerAction OnOwnerDyingButStillSelectableDelegate(Event e)
            {
                SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
                if (simDescriptionEvent == null)
                {
                    return ListenerAction.Keep;
                }
                SimDescription simDescription = simDescriptionEvent.SimDescription;
                foreach (Sim teen in base.Parent.Teens)
                {
                    if (teen.SimDescription == simDescription)
                    {
                        ParentsNeedToReturn();
                        return ListenerAction.Remove;
                    }
                }
                return ListenerAction.Keep;
            }

            /// <summary>
            /// Picks an outside teen to call one of the situation's teens. A friend or romantic
            /// partner is returned at once; otherwise the first outside teen who is not an enemy is
            /// kept as a fallback. Example: teen A knows outside teens B (neutral), then C
            /// (friend), so C is returned. If C were an enemy instead, B would be returned.
            /// </summary>
            private bool TryFindTeenFriend(out Sim actor, out Sim friend)
            {
                Sim sim = null;
                Sim sim2 = null;
                bool flag = false;
                foreach (Sim item in base.Parent.Teens)
                {
                    foreach (Relationship item2 in Relationship.Get(item))
                    {
                        // Relationships whose other Sim is not instantiated are skipped.
                        Sim otherSim = item2.GetOtherSim(item);
                        if (otherSim == null)
                        {
                            continue;
                        }
                        // Teens taking part in this situation cannot be the caller.
                        bool flag2 = !base.Parent.Teens.Contains(otherSim);
                        bool teen = otherSim.SimDescription.Teen;
                        if (flag2 && teen)
                        {
                            if (item2.AreFriendsOrRomantic())
                            {
                                actor = item;
                                friend = otherSim;
                                return true;
                            }
                            if (!flag && !item2.AreEnemies())
                            {
                                sim = item;
                                sim2 = otherSim;
                                flag = true;
                            }
                        }
                    }
                }
                if (flag)
                {
                    actor = sim;
                    friend = sim2;
                    return true;
                }
                actor = null;
                friend = null;
                return false;
            }

            /// <summary>
            /// With checkForPartyStarted false any party counts. With true, the result is the
            /// Started flag of the first party found, without looking at later teens.
            /// </summary>
            private bool AreSimsInTeenParty(bool checkForPartyStarted)
            {
                foreach (Sim teen in base.Parent.Teens)
                {
                    TeenParty situationOfType = teen.GetSituationOfType<TeenParty>();
                    if (situationOfType != null)
                    {
                        if (!checkForPartyStarted)
                        {
                            return true;
                        }
                        return situationOfType.Started;
                    }
                }
                return false;
            }

            /// <summary>
            /// Fired by mNormalVacationLengthAlarm. It clears every alarm, including the police
            /// checks, warns a random teen of the time left, and sets the final return alarm for
            /// the same number of hours. It also lets the party be broken up.
            /// </summary>
            private void ShowReminderAndWaitToBringParents()
            {
                RemoveAlarms();
                Sim ownerTeen = base.Parent.GetAnOwnerTeen();
                // The format carries only the teen's gender for the localized text; actor and
                // target stay null.
                NotificationSystem.Format mTextInfo = default(NotificationSystem.Format);
                mTextInfo.mActor = null;
                mTextInfo.mTarget = null;
                mTextInfo.mIsTextFemale = new bool[1] { ownerTeen.IsFemale };
                // GetTextRelative takes minutes, so the hours are multiplied by 60; with the
                // default of 2 hours it receives 120.
                ownerTeen.ShowTNSIfSelectable(mTextInfo, TNSNames.ParentsReturning, ownerTeen, SimClockUtils.GetTextRelative(kHoursBeforeReturnForReminderTNS * 60f, false));
                mBringParentsBackAlarm = AlarmManager.AddAlarm(kHoursBeforeReturnForReminderTNS, TimeUnit.Hours, ParentsNeedToReturn, "Normal Free Vacation Alarm", AlarmType.AlwaysPersisted, this);
                AllowBreakUpParty();
                AlarmManager.AlarmWillYield(mBringParentsBackAlarm);
            }

            /// <summary>
            /// CanBreakUpParty is read by BreakUpPartyTest.
            /// </summary>
            private void AllowBreakUpParty()
            {
                base.Parent.CanBreakUpParty = true;
            }

            /// <summary>
            /// Rolled every kHoursCheckForBeingBackEarly hours after a party starts. A started
            /// party raises the default chance from 0.1 to 0.2. On success a teen is warned and the
            /// adults come back kHoursBeforeReturnForEarlyReminderTNS hours later, replacing the
            /// normal schedule.
            /// </summary>
            private void CheckForEarlyReturn()
            {
                float chance = (AreSimsInTeenParty(true) ? kChanceForReturningEarlyDuringTeenParty : kChanceForReturningEarly);
                if (RandomUtil.RandomChance01(chance))
                {
                    Sim ownerTeen = base.Parent.GetAnOwnerTeen();
                    NotificationSystem.Format mTextInfo = default(NotificationSystem.Format);
                    mTextInfo.mActor = null;
                    mTextInfo.mTarget = ownerTeen;
                    mTextInfo.mIsTextFemale = new bool[1] { ownerTeen.IsFemale };
                    ownerTeen.ShowTNSIfSelectable(mTextInfo, TNSNames.ParentsReturningEarly, ownerTeen, SimClockUtils.GetTextRelative(kHoursBeforeReturnForEarlyReminderTNS * 60f, false));
                    // RemoveAlarms must run before the new return alarm is added, since it also
                    // removes mBringParentsBackAlarm. It stops the normal reminder, the friend
                    // calls and the police checks.
                    RemoveAlarms();
                    AllowBreakUpParty();
                    mBringParentsBackAlarm = AlarmManager.AddAlarm(kHoursBeforeReturnForEarlyReminderTNS, TimeUnit.Hours, ParentsNeedToReturn, "Early Return from Free Vacation", AlarmType.AlwaysPersisted, this);
                    AlarmManager.AlarmWillYield(mBringParentsBackAlarm);
                }
                else
                {
                    // On a failed roll the check is simply scheduled again.
                    mEarlyArrivalRecurringAlarm = AlarmManager.AddAlarm(kHoursCheckForBeingBackEarly, TimeUnit.Hours, CheckForEarlyReturn, "Check for possibility of Early Return", AlarmType.AlwaysPersisted, this);
                }
            }

            /// <summary>
            /// Return after a given number of minutes, used by BringParentsBackWithDelay. It
            /// follows the same steps as the reminder, but the delay is in minutes: a delay of 60
            /// shows a relative time of 60 minutes and fires after 60 minutes.
            /// </summary>
            public void ParentsNeedToReturnWithDelay(float delayInMinutes)
            {
                RemoveAlarms();
                Sim ownerTeen = base.Parent.GetAnOwnerTeen();
                NotificationSystem.Format mTextInfo = default(NotificationSystem.Format);
                mTextInfo.mActor = null;
                mTextInfo.mTarget = null;
                mTextInfo.mIsTextFemale = new bool[1] { ownerTeen.IsFemale };
                ownerTeen.ShowTNSIfSelectable(mTextInfo, TNSNames.ParentsReturning, ownerTeen, SimClockUtils.GetTextRelative(delayInMinutes, false));
                mBringParentsBackAlarm = AlarmManager.AddAlarm(delayInMinutes, TimeUnit.Minutes, ParentsNeedToReturn, "Parents Set To Return with delay", AlarmType.AlwaysPersisted, this);
                AllowBreakUpParty();
                AlarmManager.AlarmWillYield(mBringParentsBackAlarm);
            }

            /// <summary>
            /// Ends the absence. While the pickup is still marked as running, the first adult found
            /// in a FreeVacationPickupSituation has that pickup cancelled, and the whole situation
            /// exits without respawning anyone. Otherwise the state becomes ParentsAreBack, which
            /// forces a scold if the police called the parents.
            /// </summary>
            public void ParentsNeedToReturn()
            {
                RemoveAlarms();
                if (base.Parent.ParentsAreGettingPickedUp)
                {
                    foreach (ulong adult in Adults)
                    {
                        SimDescription simDescription = SimDescription.Find(adult);
                        if (simDescription == null)
                        {
                            continue;
                        }
                        Sim createdSim = simDescription.CreatedSim;
                        if (createdSim != null)
                        {
                            FreeVacationPickupSituation situationOfType = createdSim.GetSituationOfType<FreeVacationPickupSituation>();
                            if (situationOfType != null)
                            {
                                situationOfType.ParentSituationIsCancelled = true;
                                situationOfType.Exit();
                                base.Parent.Exit();
                                // The loop stops after the first pickup found, since the situation
                                // has already exited.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    base.Parent.SetState(new ParentsAreBack(base.Parent, base.Parent.PoliceCalledParents));
                }
            }

            /// <summary>
            /// Runs when this state is left or the situation exits; the listener and every alarm
            /// are removed.
            /// </summary>
            protected override void CleanUp()
            {
                if (mOnOwnerDyingButStillSelectableListener != null)
                {
                    EventTracker.RemoveListener(mOnOwnerDyingButStillSelectableListener);
                    mOnOwnerDyingButStillSelectableListener = null;
                }
                RemoveAlarms();
                base.CleanUp();
            }

            /// <summary>
            /// The saved listener object is registered again with EventTracker after loading.
            /// </summary>
            public override void PostLoad()
            {
                if (mOnOwnerDyingButStillSelectableListener != null)
                {
                    EventTracker.AddListener(mOnOwnerDyingButStillSelectableListener);
                }
                base.PostLoad();
            }

            private void RemoveEarlyArrivalAlarm()
            {
                if (mEarlyArrivalRecurringAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mEarlyArrivalRecurringAlarm);
                    mEarlyArrivalRecurringAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Also removes the root's police alarms, so ending or rescheduling the absence stops
            /// any pending police check or arrival.
            /// </summary>
            public void RemoveAlarms()
            {
                base.Parent.RemovePoliceAlarms();
                if (mNormalVacationLengthAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mNormalVacationLengthAlarm);
                    mNormalVacationLengthAlarm = AlarmHandle.kInvalidHandle;
                }
                if (mFriendPartySuggestionRecurringAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mFriendPartySuggestionRecurringAlarm);
                    mFriendPartySuggestionRecurringAlarm = AlarmHandle.kInvalidHandle;
                }
                if (mBringParentsBackAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mBringParentsBackAlarm);
                    mBringParentsBackAlarm = AlarmHandle.kInvalidHandle;
                }
                RemoveEarlyArrivalAlarm();
            }
        }

        /// <summary>
        /// Final state. It respawns the adults off the home lot, sends them home and decides on
        /// scolding when the leading adult arrives, after which the root exits.
        /// </summary>
        private class ParentsAreBack : ChildSituation<ParentsLeavingTownSituation>
        {
            /// <summary>
            /// Copied from PoliceCalledParents; when true, the teens are punished without the
            /// chance roll.
            /// </summary>
            private bool mForceScold;

            protected ParentsAreBack()
            {
            }

            public ParentsAreBack(ParentsLeavingTownSituation parent, bool forceScold)
                : base(parent)
            {
                mForceScold = forceScold;
            }

            public override void Init(ParentsLeavingTownSituation parent)
            {
                base.Init(parent);
                BringAdultsBackToWorld();
            }

            /// <summary>
            /// Every recorded adult with no instantiated Sim is created on the lot farthest from
            /// home. It gets its saved inventory back, its saved trait chips if it is a bot, and
            /// one random return buff, and it takes a paid day off if today is a work day. The
            /// situation exits early when Adults is null or the household has no home lot.
            /// </summary>
            private void BringAdultsBackToWorld()
            {
                Household simHousehold = base.Parent.SimHousehold;
                simHousehold.SetParentFreeVacationTrigger(true, true);
                if (Adults == null)
                {
                    base.Parent.Exit();
                }
                else
                {
                    if (simHousehold.LotHome == null)
                    {
                        base.Parent.Exit();
                        return;
                    }
                    List<Sim> list = new List<Sim>();
                    Lot farthestLot = LotManager.GetFarthestLot(simHousehold.LotHome);
                    foreach (ulong adult in Adults)
                    {
                        SimDescription simDescription = SimDescription.Find(adult);
                        // A bot adult is recreated only while it still has a trait chip entry.
                        // Adults already instantiated are left where they are and do not join the
                        // walk home.
                        if (simDescription != null && simDescription.CreatedSim == null && (!simDescription.IsEP11Bot || ParentsLeavingTownSituation.sAdultBotsTraitChips.ContainsKey(adult)))
                        {
                            Sim sim = simDescription.InstantiateOffScreen(farthestLot);
                            // The fresh Sim's items are destroyed first, so the saved list
                            // replaces the inventory rather than adding to it.
                            sim.Inventory.DestroyItems();
                            sim.Inventory.RestoreInventoryFromList(ParentsLeavingTownSituation.sAdultsInventories[adult]);
                            if (sim.IsEP11Bot)
                            {
                                foreach (TraitChip item in ParentsLeavingTownSituation.sAdultBotsTraitChips[adult])
                                {
                                    sim.SimDescription.TraitChipManager.AddTraitChip(item, item.TraitChipSlot);
                                }
                            }
                            list.Add(sim);
                            sim.BuffManager.AddElement(RandomUtil.GetRandomObjectFromList(kParentReturnBuffList), Origin.FromFreeVacation);
                            Occupation occupation = sim.Occupation;
                            if (occupation != null && occupation.IsWorkDay)
                            {
                                occupation.TakePaidTimeOff(1);
                            }
                        }
                    }
                    // A party hosted by a teen that no guest has reached yet is ended. Parties
                    // already under way keep going and later count towards scolding.
                    foreach (Sim sim2 in simHousehold.Sims)
                    {
                        if (sim2.SimDescription.Teen)
                        {
                            TeenParty situationOfType = sim2.GetSituationOfType<TeenParty>();
                            if (situationOfType != null && situationOfType.Host == sim2 && !situationOfType.SomeGuestsHaveArrived)
                            {
                                situationOfType.Exit();
                            }
                        }
                    }
                    // Clears the static adult records once respawning is done, so
                    // IsSimOnFreeVacation is false for these adults from here on.
                    ResetStatics();
                    int count = list.Count;
                    // If no adult was respawned, nobody walks home and OnGetHome never runs, so
                    // the situation is exited here.
                    if (count <= 0)
                    {
                        base.Parent.Exit();
                        return;
                    }
                    // The first respawned adult leads GoHome and the others follow as
                    // SimFollowers. With three adults, list2 holds the second and third.
                    Sim sim3 = list[0];
                    List<Sim> list2 = null;
                    if (count > 1)
                    {
                        list2 = list.GetRange(1, count - 1);
                    }
                    // OnGetHome is passed for both GoHome callbacks, so the scold check and Exit
                    // run however the walk ends.
                    GoHome goHome = GoHome.Singleton.CreateInstanceWithCallbacks(sim3.LotHome, sim3, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false, null, OnGetHome, OnGetHome) as GoHome;
                    if (goHome != null && list2 != null)
                    {
                        goHome.SimFollowers = list2;
                    }
                    sim3.InteractionQueue.Add(goHome);
                }
            }

            /// <summary>
            /// Runs for the leading adult. If that adult is not in the active household, the
            /// situation just exits. Otherwise, on a forced or rolled scold, each instantiated teen
            /// in the household gets the HouseTrashed punishment and its party guests are sent
            /// home.
            /// </summary>
            private void OnGetHome(Sim sim, float x)
            {
                Household household = sim.Household;
                if (household == null || household != Household.ActiveHousehold)
                {
                    base.Parent.Exit();
                    return;
                }
                if (mForceScold || CheckForScolding(household))
                {
                    foreach (SimDescription simDescription in household.SimDescriptions)
                    {
                        if (simDescription.Teen)
                        {
                            Sim createdSim = simDescription.CreatedSim;
                            if (createdSim != null)
                            {
                                Punishment.ApplyDeviantBehaviorToSim(createdSim, Punishment.DeviantBehaviorType.HouseTrashed);
                                TeenParty.MakeEveryoneGoHome(createdSim, null);
                            }
                        }
                    }
                }
                base.Parent.Exit();
            }

            /// <summary>
            /// A teen hosting any TeenParty, started or not, means a certain scold. Otherwise the
            /// chance is computed from the Sims on the home lot that IsSimValidForLeaving accepts,
            /// the puddles, and the broken and dirty object counts.
            /// </summary>
            private bool CheckForScolding(Household household)
            {
                foreach (Sim sim in household.Sims)
                {
                    if (sim.SimDescription.Teen)
                    {
                        TeenParty situationOfType = sim.GetSituationOfType<TeenParty>();
                        if (situationOfType != null && situationOfType.Host == sim)
                        {
                            return true;
                        }
                    }
                }
                Lot lotHome = household.LotHome;
                int num = 0;
                foreach (Sim sim2 in lotHome.GetSims())
                {
                    if (SocialCallback.IsSimValidForLeaving(sim2))
                    {
                        num++;
                    }
                }
                LotLocation[] puddles = World.GetPuddles(lotHome.LotId, LotLocation.Invalid);
                int num2 = 0;
                if (puddles != null)
                {
                    num2 = puddles.Length;
                }
                CountDirtyAndBrokenObjects(lotHome, out var dirtyObjects, out var brokenObjects);
                float chanceForParentScold = GetChanceForParentScold(num, num2, brokenObjects, dirtyObjects);
                return RandomUtil.RandomChance01(chanceForParentScold);
            }

            /// <summary>
            /// Each count is mapped linearly from its min/max pair onto 0..1, and the four results
            /// are averaged using kScoldCalculationWeights. With the defaults (ranges 0..3, weights
            /// 0.4, 0.6, 0.2 and 0.3), 3 guests, 0 puddles, 0 broken and 3 dirty give (0.4 + 0 + 0
            /// + 0.3) / 1.5 ≈ 0.47.
            /// </summary>
            private float GetChanceForParentScold(int uninvitedGuests, int puddles, int brokenObjects, int dirtyObjects)
            {
                float mLinDrivenValue = MathHelpers.LinearInterpolate(kMinMaxUninvitedGuestsForScold[0], kMinMaxUninvitedGuestsForScold[1], 0f, 1f, uninvitedGuests);
                float mLinDrivenValue2 = MathHelpers.LinearInterpolate(kMinMaxPuddlesForScold[0], kMinMaxPuddlesForScold[1], 0f, 1f, puddles);
                float mLinDrivenValue3 = MathHelpers.LinearInterpolate(kMinMaxBrokenObjectsForScold[0], kMinMaxBrokenObjectsForScold[1], 0f, 1f, brokenObjects);
                float mLinDrivenValue4 = MathHelpers.LinearInterpolate(kMinMaxDirtyObjectsForScold[0], kMinMaxDirtyObjectsForScold[1], 0f, 1f, dirtyObjects);
                float[] array = kScoldCalculationWeights;
                return (mLinDrivenValue * array[0] + mLinDrivenValue2 * array[1] + mLinDrivenValue3 * array[2] + mLinDrivenValue4 * array[3]) / (array[0] + array[1] + array[2] + array[3]);
            }

            /// <summary>
            /// The broken count covers Sims marked IsFrankenstein that have the ShortOut buff, plus
            /// broken repairable objects outside public and hidden residential rooms. Sims are
            /// never counted as dirty objects. Dirty objects are those that
            /// Lot.DoesObjectNeedCleaning reports with its second argument false.
            /// </summary>
            private void CountDirtyAndBrokenObjects(Lot lot, out int dirtyObjects, out int brokenObjects)
            {
                int num = 0;
                int dirtyNotOccupied = 0;
                foreach (GameObject @object in lot.GetObjects<GameObject>())
                {
                    if (@object == null)
                    {
                        continue;
                    }
                    if (@object is Sim)
                    {
                        Sim sim = (Sim)@object;
                        if (sim.SimDescription.IsFrankenstein && sim.BuffManager.HasElement(BuffNames.ShortOut))
                        {
                            num++;
                        }
                        continue;
                    }
                    if (@object.IsRepairable)
                    {
                        RepairableComponent repairable = @object.Repairable;
                        if (repairable != null && repairable.Broken && !@object.IsInPublicResidentialRoom && !@object.IsInHiddenResidentialRoom)
                        {
                            num++;
                        }
                    }
                    if (@object.IsCleanable && Lot.DoesObjectNeedCleaning(@object, false))
                    {
                        dirtyNotOccupied++;
                    }
                }
                dirtyObjects = dirtyNotOccupied;
                brokenObjects = num;
            }
        }

        [TunableComment("Time in sim hours: Minutes for cooldown if the Parents accepted the offer and left the house. This cooldown is put into action from the moment the parents are back")]
        [Tunable]
        public static float kTimeForCheckingForParentsLeaving = 50f;

        [Tunable]
        [TunableComment("Range (0 - 1): Tunable chance for showing the option for parents Leaving.")]
        public static float kChanceForCheckingForParentsLeaving = 0.1f;

        [Tunable]
        [TunableComment("Time in sim hours: Hours for cooldown if the Parents accepted the offer and left the house. This cooldown is put into action from the moment the parents are back")]
        public static float kTimeForAcceptedCooldown = 50f;

        [Tunable]
        [TunableComment("Time in sim minutes: Hours for cooldown if the Parents rejected the offer and left the house.")]
        public static float kTimeForRejectedCooldown = 50f;

        [Tunable]
        [TunableComment("Time in sim days: Days before the teens ages up for allowing this situation to happen")]
        public static float kDaysBeforeTeenAgeUp = 4f;

        [Tunable]
        [TunableComment("Sim Days: Length of the Parent Vacation")]
        public static float kOriginalVacationLength = 2f;

        [TunableComment("Sim Hours: Tunable hours before the return time to remind that they will return.")]
        [Tunable]
        public static float kHoursBeforeReturnForReminderTNS = 2f;

        [Tunable]
        [TunableComment("Sim Hours: Tunable hours for check of chance to have the parents return early.")]
        public static float kHoursCheckForBeingBackEarly = 5f;

        [Tunable]
        [TunableComment("Sim Hours: Tunable hours for first check of chance to have the parents return early since the moment the teen party starts")]
        public static float kHoursInitialCheckForBeingBackEarly = 3f;

        [Tunable]
        [TunableComment("Range (0 - 1): Tunable chance for parents to return early.")]
        public static float kChanceForReturningEarly = 0.1f;

        [TunableComment("Range (0 - 1): Tunable chance for parents to return early duringTeenParty.")]
        [Tunable]
        public static float kChanceForReturningEarlyDuringTeenParty = 0.2f;

        [Tunable]
        [TunableComment("Sim Hours: Tunable hours before the return time to remind that they will return earlier than expected.")]
        public static float kHoursBeforeReturnForEarlyReminderTNS = 5f;

        [TunableComment("Sim Hours: Tunable amount of hours where an NPC teen might call and active teen Sim.")]
        [Tunable]
        public static float kHoursForNPCTeenToSuggestPartyToActiveSim = 5f;

        [TunableComment("Range (0 - 1): Chance for NPC Call to be effective")]
        [Tunable]
        private static float kChanceForNPCCallToShowTNS = 0.2f;

        [TunableComment("Range:  0 - 100  Description:  Time in hours for check on police arrival")]
        [Tunable]
        private static float kHoursForPoliceRecurringCheck = 1f;

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Time in hours after the TNS for the police to go to the lot")]
        private static float kHoursAfterCheckForPoliceArrival = 0.5f;

        [Tunable]
        [TunableComment("Range:  0 - x  Description:  Min and max amount of hours in a party to have full chance for police to come")]
        private static int[] kMinMaxHoursForTeenParty = new int[2] { 0, 7 };

        [Tunable]
        [TunableComment("Range:  0 - x Description:  Min and max amount of people in a teen party to have full chance for police to come")]
        private static int[] kMinMaxPeopleForTeenParty = new int[2] { 0, 10 };

        /// <summary>
        /// ChanceForPoliceToArrive divides by the sum of these weights; the defaults give the base
        /// chance twice the weight of length or headcount.
        /// </summary>
        [TunableComment("Array of floats: [basechance, length, people]  Description:  Weights for People in the party and Length of the party for Police Chance calculation. Should not be zero.")]
        [Tunable]
        private static float[] kPoliceChanceCalculationWeights = new float[3] { 2f, 1f, 1f };

        [Tunable]
        [TunableComment("Base Chance for police to arrive")]
        private static float kPoliceBaseChance = 0.2f;

        [TunableComment("Range:  0 - x Description:  Min and max amount of people in the house, to get scold when parents arrive")]
        [Tunable]
        private static int[] kMinMaxUninvitedGuestsForScold = new int[2] { 0, 3 };

        [Tunable]
        [TunableComment("Range:  0 - x Description:  Min and max amount of puddles in the house, to get scold when parents arrive")]
        private static int[] kMinMaxPuddlesForScold = new int[2] { 0, 3 };

        [Tunable]
        [TunableComment("Range:  0 - x Description:  Min and max amount of broken objects in the house, to get scold when parents arrive")]
        private static int[] kMinMaxBrokenObjectsForScold = new int[2] { 0, 3 };

        [TunableComment("Range:  0 - x Description:  Min and max amount of broken objects in the house, to get scold when parents arrive")]
        [Tunable]
        private static int[] kMinMaxDirtyObjectsForScold = new int[2] { 0, 3 };

        [Tunable]
        [TunableComment("Array of floats: [guests, puddles, broken, dirty]  Description:  Weights for chances to calculate if parents scold the teens or not..")]
        private static float[] kScoldCalculationWeights = new float[4] { 0.4f, 0.6f, 0.2f, 0.3f };

        /// <summary>
        /// One entry is picked at random for each returning adult.
        /// </summary>
        [Tunable]
        [TunableComment("Array:  BuffNames  Description:  List of buff that will be used to pick a buff for the parents when they return")]
        private static BuffNames[] kParentReturnBuffList = new BuffNames[5]
        {
        BuffNames.GreatTrip,
        BuffNames.Relaxed,
        BuffNames.Rejuvinated,
        BuffNames.Energized,
        BuffNames.Tranquil
        };

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Time in minutes after the police yells at the child for the parents to come back")]
        public static float kMinutesForParentsToReturnAfterPolice = 60f;

        [Tunable]
        [TunableComment("Timeout of police call / friend calls in minutes")]
        public static float kPhoneCallTimeout = 20f;

        /// <summary>
        /// Prefix used by both LocalizeString overloads, which append ":" and the entry name.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Situations/TeenParty/ParentsOutOfTown/OutOfTown";

        /// <summary>
        /// Set by TeenPartyHasStarted; the party's length for the police chance is measured from
        /// here.
        /// </summary>
        private DateAndTime mPartyStartTime = default(DateAndTime);

        /// <summary>
        /// Recurring police roll, renewed while a hosted party exists and no warning has been
        /// given.
        /// </summary>
        private AlarmHandle mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Pending police arrival after the warning call.
        /// </summary>
        private AlarmHandle mPoliceComingAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Static and persisted, keyed by SimDescriptionId; its key set is the list of absent
        /// adults returned by Adults. The constructor adds each key with a null value. One record
        /// is shared by the whole game and is set to null by ResetStatics.
        /// </summary>
        [PersistableStatic]
        public static PairedListDictionary<ulong, List<InventoryItem>> sAdultsInventories;

        /// <summary>
        /// Same keying, but only for adults for which IsEP11Bot is true; the values are the trait
        /// chips reapplied on return.
        /// </summary>
        [PersistableStatic]
        public static PairedListDictionary<ulong, List<TraitChip>> sAdultBotsTraitChips;

        /// <summary>
        /// Kept as an id and resolved through Household.Find each time SimHousehold is read.
        /// </summary>
        private ulong mHouseholdId;

        private List<Sim> mTeens;

        /// <summary>
        /// Set when the warning call is placed; from then on BreakUpPartyTest allows breaking up
        /// the party.
        /// </summary>
        public bool PoliceHasBeenCalled = false;

        public bool CanBreakUpParty = false;

        /// <summary>
        /// Passed to ParentsAreBack to force the scold.
        /// </summary>
        public bool PoliceCalledParents = false;

        public bool ParentsAreGettingPickedUp = false;

        /// <summary>
        /// Null while no absence is recorded; BringAdultsBackToWorld checks for that.
        /// </summary>
        public static ICollection<ulong> Adults
        {
            get
            {
                if (sAdultsInventories != null)
                {
                    return sAdultsInventories.Keys;
                }
                return null;
            }
        }

        public static ICollection<ulong> AdultBots
        {
            get
            {
                if (sAdultBotsTraitChips != null)
                {
                    return sAdultBotsTraitChips.Keys;
                }
                return null;
            }
        }

        public List<Sim> Teens => mTeens;

        private Household SimHousehold => Household.Find(mHouseholdId);

        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/TeenParty/ParentsOutOfTown/OutOfTown:" + name, parameters);
        }

        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Situations/TeenParty/ParentsOutOfTown/OutOfTown:" + name, parameters);
        }

        private ParentsLeavingTownSituation()
        {
        }

        /// <summary>
        /// Requires at least one adult and one teen, and exits at once otherwise. It records the
        /// adults in fresh static dictionaries, gives the teens this situation as their role,
        /// resets the household's vacation trigger and enters ParentsAreGoingAway.
        /// </summary>
        private ParentsLeavingTownSituation(List<Sim> adultsInHousehold, List<Sim> teensInHousehold, Lot lot)
            : base(lot)
        {
            if (adultsInHousehold.Count < 1 || teensInHousehold.Count < 1)
            {
                Exit();
                return;
            }
            // New dictionaries replace any earlier ones, so only the latest situation's adults are
            // recorded.
            sAdultsInventories = new PairedListDictionary<ulong, List<InventoryItem>>();
            sAdultBotsTraitChips = new PairedListDictionary<ulong, List<TraitChip>>();
            foreach (Sim item in adultsInHousehold)
            {
                sAdultsInventories.Add(item.SimDescription.SimDescriptionId, null);
                if (item.IsEP11Bot)
                {
                    sAdultBotsTraitChips.Add(item.SimDescription.SimDescriptionId, null);
                }
            }
            mTeens = teensInHousehold;
            // The household is taken from the first teen.
            mHouseholdId = mTeens[0].Household.HouseholdId;
            foreach (Sim item2 in teensInHousehold)
            {
                item2.AssignRole(this);
            }
            SimHousehold.ResetParentVacationsTrigger();
            SetState(new ParentsAreGoingAway(this));
        }

        /// <summary>
        /// Removes each teen's role, any police alarms and the static adult records.
        /// </summary>
        protected override void CleanUp()
        {
            foreach (Sim teen in mTeens)
            {
                teen.RemoveRole(this);
            }
            RemovePoliceAlarms();
            ResetStatics();
            base.CleanUp();
        }

        public static ParentsLeavingTownSituation Create(List<Sim> adultsInHousehold, List<Sim> teensInHousehold, Lot lot)
        {
            return new ParentsLeavingTownSituation(adultsInHousehold, teensInHousehold, lot);
        }

        /// <summary>
        /// Drops one adult from the absence record, and its trait chips if it is a bot. When the
        /// last adult is dropped, the situation exits.
        /// </summary>
        public void RemoveFromAdultsBeforeLeaving(Sim adult)
        {
            sAdultsInventories.Remove(adult.SimDescription.SimDescriptionId);
            if (adult.IsEP11Bot)
            {
                sAdultBotsTraitChips[adult.SimDescription.SimDescriptionId].Clear();
                sAdultBotsTraitChips.Remove(adult.SimDescription.SimDescriptionId);
            }
            if (sAdultsInventories.Count == 0)
            {
                Exit();
            }
        }

        /// <summary>
        /// A teen deleted during the absence is removed from the list, and the adults are called
        /// back at once.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (mTeens.Contains(participant))
            {
                participant.RemoveRole(this);
                mTeens.Remove(participant);
                if (Child is ParentsAreAway parentsAreAway)
                {
                    parentsAreAway.ParentsNeedToReturn();
                }
            }
        }

        /// <summary>
        /// Fired kHoursAfterCheckForPoliceArrival hours after the warning call; it starts the
        /// police situation on the lot with the first teen.
        /// </summary>
        private void PoliceArrives()
        {
            // The alarm has just fired, so its handle is reset before RemovePoliceAlarms, which
            // only needs to remove the check alarm.
            mPoliceComingAlarm = AlarmHandle.kInvalidHandle;
            PoliceBreakTeenPartySituation.Create(Lot, mTeens[0]);
            RemovePoliceAlarms();
        }

        /// <summary>
        /// Weighted mean of the base chance, the party's length and its guest count, each mapped
        /// from its min/max onto 0..1. With the defaults, 3.5 hours and 5 guests give (0.2 * 2 +
        /// 0.5 * 1 + 0.5 * 1) / 4 = 0.35.
        /// </summary>
        private float ChanceForPoliceToArrive(TeenParty party)
        {
            if (party == null)
            {
                return 0f;
            }
            float mLinDrivenValue = SimClock.ElapsedTime(TimeUnit.Hours, mPartyStartTime, SimClock.CurrentTime());
            float mLinDrivenValue2 = party.Guests.Count;
            float mLinDrivenValue3 = MathHelpers.LinearInterpolate(kMinMaxHoursForTeenParty[0], kMinMaxHoursForTeenParty[1], 0f, 1f, mLinDrivenValue);
            float mLinDrivenValue4 = MathHelpers.LinearInterpolate(kMinMaxPeopleForTeenParty[0], kMinMaxPeopleForTeenParty[1], 0f, 1f, mLinDrivenValue2);
            float[] array = kPoliceChanceCalculationWeights;
            return (kPoliceBaseChance * array[0] + mLinDrivenValue3 * array[1] + mLinDrivenValue4 * array[2]) / (array[0] + array[1] + array[2]);
        }

        /// <summary>
        /// Without a hosted party the recurring check stops. When forced or the roll succeeds, it
        /// warns the host by phone, allows breaking up the party and schedules the arrival.
        /// Otherwise the check repeats every kHoursForPoliceRecurringCheck hours.
        /// </summary>
        public void MakePoliceShowUp(bool force)
        {
            TeenParty teenPartyForParentLeavingSituation = GetTeenPartyForParentLeavingSituation();
            if (teenPartyForParentLeavingSituation == null)
            {
                mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
                return;
            }
            float chance = ChanceForPoliceToArrive(teenPartyForParentLeavingSituation);
            if (force || RandomUtil.RandomChance01(chance))
            {
                PoliceHasBeenCalled = true;
                PhoneService.PlaceCall(new PoliceWarningPhoneCall(teenPartyForParentLeavingSituation.Host), kPhoneCallTimeout);
                CanBreakUpParty = true;
                mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
                mPoliceComingAlarm = AlarmManager.AddAlarm(kHoursAfterCheckForPoliceArrival, TimeUnit.Hours, PoliceArrives, "Police Arrives", AlarmType.AlwaysPersisted, this);
            }
            else
            {
                mPoliceCheckAlarm = AlarmManager.AddAlarm(kHoursForPoliceRecurringCheck, TimeUnit.Hours, CheckForPolice, "Check for police to arrive", AlarmType.AlwaysPersisted, this);
            }
        }

        private void CheckForPolice()
        {
            MakePoliceShowUp(force: false);
        }

        private void RemovePoliceAlarms()
        {
            if (mPoliceComingAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPoliceComingAlarm);
                mPoliceComingAlarm = AlarmHandle.kInvalidHandle;
            }
            if (mPoliceCheckAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPoliceCheckAlarm);
                mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Returns the first party hosted by one of the teens; a party the teens merely attend is
        /// ignored.
        /// </summary>
        private TeenParty GetTeenPartyForParentLeavingSituation()
        {
            foreach (Sim mTeen in mTeens)
            {
                TeenParty situationOfType = mTeen.GetSituationOfType<TeenParty>();
                if (situationOfType != null && situationOfType.Host == mTeen)
                {
                    return situationOfType;
                }
            }
            return null;
        }

        /// <summary>
        /// Run from the friend's notification. It queues the phone's throw-party call as a
        /// user-directed next interaction for the first teen, and does nothing if that teen has no
        /// phone in inventory.
        /// </summary>
        private void PushThrowParty()
        {
            Sim sim = Teens[0];
            IPhone iPhone = sim.Inventory.Find<IPhone>();
            if (iPhone != null)
            {
                InteractionInstance interactionInstance = iPhone.GetCallThrowPartySingleton().CreateInstance(iPhone, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                if (interactionInstance != null)
                {
                    sim.InteractionQueue.AddNext(interactionInstance);
                }
            }
        }

        public bool AreParentsOutOfTown()
        {
            if (Child is ParentsAreAway)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only acts while the adults are away.
        /// </summary>
        private void SetEarlyArrivalAlarm()
        {
            if (Child is ParentsAreAway parentsAreAway)
            {
                parentsAreAway.SetEarlyArrivalAlarm();
            }
        }

        public Sim GetAnOwnerTeen()
        {
            return RandomUtil.GetRandomObjectFromList(mTeens);
        }

        /// <summary>
        /// Called when a party starts. It records the start time, begins the hourly police checks
        /// and starts the early-return rolls.
        /// </summary>
        public void TeenPartyHasStarted()
        {
            mPartyStartTime = SimClock.CurrentTime();
            mPoliceCheckAlarm = AlarmManager.AddAlarm(kHoursForPoliceRecurringCheck, TimeUnit.Hours, CheckForPolice, "Check for police to arrive", AlarmType.AlwaysPersisted, this);
            SetEarlyArrivalAlarm();
        }

        /// <summary>
        /// Only acts in ParentsAreAway, where any pending alarms are replaced by the delayed
        /// return.
        /// </summary>
        public void BringParentsBackWithDelay(float delayInMinutes)
        {
            if (Child is ParentsAreAway parentsAreAway)
            {
                parentsAreAway.RemoveAlarms();
                parentsAreAway.ParentsNeedToReturnWithDelay(delayInMinutes);
            }
        }

        public void BringParentsBack()
        {
            if (Child is ParentsAreAway parentsAreAway)
            {
                parentsAreAway.RemoveAlarms();
                parentsAreAway.ParentsNeedToReturn();
            }
        }

        public bool ParentsAreComingBack()
        {
            return Child is ParentsAreBack;
        }

        /// <summary>
        /// Hours until the next offer check. With the defaults, an offer that was shown and
        /// rejected gives 50 + 50 = 100 hours, and no offer shown gives 50.
        /// </summary>
        public static float NextCheckTime(bool showedLastCall, bool acceptedLastCall)
        {
            float num = kTimeForCheckingForParentsLeaving;
            if (showedLastCall)
            {
                num += ((!acceptedLastCall) ? kTimeForRejectedCooldown : kTimeForAcceptedCooldown);
            }
            return num;
        }

        /// <summary>
        /// Never offered on vacation or in the future world. The eligibility scan runs only when
        /// the kChanceForCheckingForParentsLeaving roll (0.1 by default) succeeds.
        /// </summary>
        public static bool ShouldShowOptionOfLeavingTown(Household household)
        {
            if (GameUtils.IsOnVacation() || GameUtils.IsFutureWorld())
            {
                return false;
            }
            if (RandomUtil.RandomChance01(kChanceForCheckingForParentsLeaving))
            {
                return HouseholdContainsValidTeenAndAdults(household);
            }
            return false;
        }

        public static bool IsSimOnFreeVacation(ulong simDescriptionId)
        {
            if (sAdultsInventories != null && sAdultsInventories.ContainsKey(simDescriptionId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs at least one teen and one young adult or older, and a null household fails. The
        /// whole household also fails on any of these: a Sim in a situation that forbids leaving
        /// town, a child hosting a Party, a teen fewer than kDaysBeforeTeenAgeUp days from aging or
        /// enrolled in boarding school, or a pregnant adult.
        /// </summary>
        public static bool HouseholdContainsValidTeenAndAdults(Household household)
        {
            bool flag = false;
            bool flag2 = false;
            if (household == null)
            {
                return false;
            }
            foreach (Sim sim in household.Sims)
            {
                if (sim == null)
                {
                    continue;
                }
                SimDescription simDescription = sim.SimDescription;
                if (simDescription == null)
                {
                    continue;
                }
                if (!sim.Autonomy.SituationComponent.InSituationsThatAllowOutOfTown())
                {
                    return false;
                }
                if (simDescription.Child)
                {
                    Party situationOfType = sim.GetSituationOfType<Party>();
                    if (situationOfType != null && situationOfType.Host == sim)
                    {
                        return false;
                    }
                }
                else if (simDescription.Teen)
                {
                    flag = true;
                    float num = AgingManager.NumDaysBeforeAging(simDescription);
                    if (num < kDaysBeforeTeenAgeUp)
                    {
                        return false;
                    }
                    if (simDescription.IsEnrolledInBoardingSchool())
                    {
                        return false;
                    }
                }
                else if (simDescription.YoungAdultOrAbove)
                {
                    flag2 = true;
                    if (simDescription.IsPregnant)
                    {
                        return false;
                    }
                }
            }
            if (flag && flag2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The trait chip dictionary is cleared before being dropped; the inventory dictionary is
        /// only set to null.
        /// </summary>
        public static void ResetStatics()
        {
            sAdultsInventories = null;
            if (sAdultBotsTraitChips != null)
            {
                sAdultBotsTraitChips.Clear();
            }
            sAdultBotsTraitChips = null;
        }

        /// <summary>
        /// The target must be a guest of a started TeenParty, and the actor must be selectable. An
        /// actor outside this situation may always break up the party. Within it, breaking up is
        /// allowed once the parents are coming back, while they are away with CanBreakUpParty set,
        /// or after the police have been called.
        /// </summary>
        public static bool BreakUpPartyTest(Sim actor, Sim target)
        {
            TeenParty situationOfType = target.GetSituationOfType<TeenParty>();
            if (situationOfType == null)
            {
                return false;
            }
            if (!situationOfType.Started)
            {
                return false;
            }
            if (!actor.IsSelectable)
            {
                return false;
            }
            if (!situationOfType.Guests.Contains(target))
            {
                return false;
            }
            if (!(actor.GetSituationOfType<ParentsLeavingTownSituation>() is ParentsLeavingTownSituation parentsLeavingTownSituation))
            {
                return true;
            }
            if (parentsLeavingTownSituation.ParentsAreComingBack())
            {
                return true;
            }
            if (parentsLeavingTownSituation.Child is ParentsAreAway && parentsLeavingTownSituation.CanBreakUpParty)
            {
                return true;
            }
            if (parentsLeavingTownSituation.PoliceHasBeenCalled)
            {
                return true;
            }
            return false;
        }

        public static ParentsLeavingTownSituation FindParentsGoneSituationInvolvingTeen(Sim teen)
        {
            return teen.GetSituationOfType<ParentsLeavingTownSituation>();
        }

        /// <summary>
        /// Returns the situation of the first household Sim that has one.
        /// </summary>
        public static ParentsLeavingTownSituation FindParentsGoneSituationForHousehold(Household household)
        {
            foreach (Sim sim in household.Sims)
            {
                if (FindParentsGoneSituationInvolvingTeen(sim) is ParentsLeavingTownSituation result)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike HouseholdContainsValidTeenAndAdults, Sims whose situations forbid leaving are
        /// skipped rather than failing the household. Both lists must end up non-empty, otherwise
        /// both outputs are null.
        /// </summary>
        public static bool TryGetAdultsAndTeens(Household household, out List<Sim> teens, out List<Sim> adults)
        {
            if (household == null)
            {
                adults = null;
                teens = null;
                return false;
            }
            List<Sim> list = new List<Sim>();
            List<Sim> list2 = new List<Sim>();
            foreach (Sim sim in household.Sims)
            {
                if (!sim.Autonomy.SituationComponent.InSituationsThatAllowOutOfTown())
                {
                    continue;
                }
                SimDescription simDescription = sim.SimDescription;
                if (simDescription != null)
                {
                    if (simDescription.Teen)
                    {
                        list.Add(sim);
                    }
                    else if (simDescription.YoungAdultOrAbove)
                    {
                        list2.Add(sim);
                    }
                }
            }
            if (list.Count == 0 || list2.Count == 0)
            {
                teens = null;
                adults = null;
                return false;
            }
            teens = list;
            adults = list2;
            return true;
        }

        /// <summary>
        /// Shows the free-vacation opportunity dialog in the name of a random adult. When
        /// OpportunityDialog.Show returns true, the situation is created on the household's home
        /// lot; that result is also returned.
        /// </summary>
        public static bool TryShowingDialogForVacation(Household household, List<Sim> teens, List<Sim> adults)
        {
            bool flag = false;
            Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList(adults);
            float mOriginalVacationLength = kOriginalVacationLength;
            string text = "Gameplay/Situations/TeenParty/ParentsOutOfTown";
            string mTitleText = Localization.LocalizeString(randomObjectFromList.IsFemale, text + ":DialogCaption", randomObjectFromList);
            string mDescriptionText = Localization.LocalizeString(randomObjectFromList.IsFemale, text + ":DialogDescription", randomObjectFromList, mOriginalVacationLength);
            string mObjectiveText = Localization.LocalizeString(randomObjectFromList.IsFemale, text + ":DialogObjective", randomObjectFromList);
            OpportunityDialog.MaptagObjectInfo mInfo;
            // The dialog gets a map tag with no lot, tag or object attached.
            mInfo.mLotId = 0uL;
            mInfo.mMapTag = null;
            mInfo.mObjectGuid = ObjectGuid.InvalidObjectGuid;
            mInfo.mHouseholdLotId = ulong.MaxValue;
            flag = OpportunityDialog.Show(ThumbnailKey.kInvalidThumbnailKey, randomObjectFromList.ObjectId, ObjectGuid.InvalidObjectGuid, randomObjectFromList.Name, OpportunityDialog.OpportunityType.FreeVacation, mTitleText, mDescriptionText, mObjectiveText, string.Empty, mInfo, showTooltip: true, OpportunityDialog.DescriptionBackgroundType.Normal, randomObjectFromList.IsFemale, hasBeenSeen: false);
            if (flag)
            {
                Create(adults, teens, household.LotHome);
            }
            return flag;
        }
    }
}
