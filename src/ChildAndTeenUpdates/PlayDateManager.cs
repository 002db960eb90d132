/*
 * Runs a weekend play date check for the active household. DailyPlayDateCheckAlarmStartup sets a
 * day alarm for a Saturday or Sunday hour, either freshly rolled or taken from the stored day and
 * hour. When the alarm fires, OnDailyPlayDateCheckAlarm first reschedules itself. It then, by
 * chance, pairs an active-household parent with a parent from another household whose children
 * know the active child. It stores the visiting parent, their children and the host lot in static
 * fields, then phones the active parent. Accepting the PlayDateCall dialog runs StartPlayDate,
 * which queues the visits; a missed call only clears the stored state.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    /// <summary>
    /// Responsible for managing play dates between child sims.
    /// </summary>
    [Persistable(false)]
    public static class PlayDateManager
    {
        /// <summary>
        /// Floats in the range -100 to 100.  Liking threshold for two parents to be OK with 
        /// a play date between their children.
        /// </summary>
        [Tunable, TunableComment("Floats in the range -100 to 100.  Liking threshold for two parents to be OK with a play date between their children.")]
        public static readonly float kParentalLikingMinimumThreshold = 0f;

        /// <summary>
        /// Floats in the range -100 to 100.  Liking threshold for two children to be OK with
        /// a play date with one another.
        /// </summary>
        [Tunable, TunableComment("Floats in the range -100 to 100.  Liking threshold for two children to be OK with a play date with one another.")]
        public static readonly float kChildLikingMinimumThreshold = 0f;

        /// <summary>
        /// Floats in the range 0 to 24.  The earliest and latest time that a play date may be initiated.
        /// </summary>
        [Tunable, TunableComment("Floats in the range 0 to 24.  The earliest and latest time that a play date may be initiated.")]
        public static readonly float[] kAcceptablePlayDateHours = new float[] { 12f, 16f };

        /// <summary>
        /// Float in the range 0 to 1.  The chance that a play date will occur on each possible day.
        /// (Saturday and Sunday)
        /// </summary>
        [Tunable, TunableComment("Float in the range 0 to 1.  The chance that a play date will occur on each possible day. (Saturday and Sunday)")]
        public static readonly float kChanceOfPlayDate = .33f;

        /// <summary>
        /// Holds the current check alarm. The alarm is added as NeverPersisted, so this handle only
        /// means something within the running session.
        /// </summary>
        private static AlarmHandle mPlayDateCheckTimeAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Pending visitors set by a check and consumed by StartPlayDate. The calling parent is
        /// added first, followed by that parent's children.
        /// </summary>
        [PersistableStatic]
        private static List<Sim> mPlayDateVisitors = null;

        /// <summary>
        /// Host lot for the pending play date: the active household's home lot at the time of the
        /// check.
        /// </summary>
        [PersistableStatic]
        private static Lot mPlayDateLot = null;

        /// <summary>
        /// Stored alarm day, set only to Saturday or Sunday by the shown code. None means no time
        /// is stored, so startup rolls a new one.
        /// </summary>
        [PersistableStatic]
        private static DaysOfTheWeek mAlarmDay = DaysOfTheWeek.None;

        /// <summary>
        /// Stored alarm hour. The reset value of -1 is below kAcceptablePlayDateHours[0], which
        /// also makes startup roll a new time.
        /// </summary>
        [PersistableStatic]
        private static float mAlarmHour = -1f;

        #region Play Date Check Alarms
        /// <summary>
        /// Starts a DaysOfTheWeek alarm for the daily play date check for when the next valid play date 
        /// check time occurs.
        /// </summary>
        public static void DailyPlayDateCheckAlarmStartup()
        {
            if (GameStates.IsOnVacation)
            {
                return;
            }

            // A new time is rolled when none is stored, as after ClearStatics, or when the stored
            // hour is below the earliest allowed hour.
            if (mAlarmDay == DaysOfTheWeek.None || mAlarmHour < kAcceptablePlayDateHours[0])
            {
                // With the default tuning this is a fractional hour between 12 and 16, for example
                // 13.2.
                float hour = RandomUtil.GetFloat(kAcceptablePlayDateHours[0], kAcceptablePlayDateHours[1]);

                // Worked cases with a roll of 13.2: Friday at 14.5 gives Saturday; Saturday at
                // 14.5 gives Sunday; Sunday at 10 gives Sunday; Sunday at 15 gives the following
                // Saturday.
                DaysOfTheWeek dayOfTheWeek = SimClock.CurrentDayOfWeek;
                DaysOfTheWeek day;

                // Compares the fractional current hour with the fractional target, so a target
                // already passed within the current hour is not chosen for today.
                if (SimClock.HoursPassedOfDay >= hour)
                {
                    //
                    // Too late for today, set the alarm for the next weekend day.
                    //
                    day = dayOfTheWeek == DaysOfTheWeek.Saturday ? DaysOfTheWeek.Sunday : DaysOfTheWeek.Saturday;
                }
                else
                {
                    //
                    // Still early enough: use today if it is a weekend day, otherwise Saturday.
                    //
                    day = dayOfTheWeek == DaysOfTheWeek.Saturday || dayOfTheWeek == DaysOfTheWeek.Sunday ? 
                        dayOfTheWeek : DaysOfTheWeek.Saturday;
                }

                // The day and hour are written back to the static fields below, because this
                // NeverPersisted alarm is re-created from them in the else branch.
                mPlayDateCheckTimeAlarmHandle = AlarmManager.Global.AddAlarmDay(hour, day, 
                    OnDailyPlayDateCheckAlarm, "Daily Play Date Check Alarm", AlarmType.NeverPersisted, null);
                // Marks the alarm's callback as able to yield, which the handler's own comment
                // relies on.
                AlarmManager.Global.AlarmWillYield(mPlayDateCheckTimeAlarmHandle);

                mAlarmDay = day;
                mAlarmHour = hour;
            }
            else
            {
                // A time is already stored, so the same day and hour are reused instead of rolling
                // a new one.
                mPlayDateCheckTimeAlarmHandle = AlarmManager.Global.AddAlarmDay(mAlarmHour, mAlarmDay,
                    OnDailyPlayDateCheckAlarm, "Daily Play Date Check Alarm", AlarmType.NeverPersisted, null);
                AlarmManager.Global.AlarmWillYield(mPlayDateCheckTimeAlarmHandle);
            }
        }

        /// <summary>
        /// Unlike startup, this never picks today. Saturday gives Sunday, and every other day,
        /// Sunday included, gives Saturday. It does not remove an existing alarm; the alarm handler
        /// removes it first.
        /// </summary>
        private static void SetPlayDateAlarmForNextNonWeekday()
        {
            if (GameStates.IsOnVacation)
            {
                return;
            }

            float hour = RandomUtil.GetFloat(kAcceptablePlayDateHours[0], kAcceptablePlayDateHours[1]);

            DaysOfTheWeek day = SimClock.CurrentDayOfWeek == DaysOfTheWeek.Saturday ? 
                DaysOfTheWeek.Sunday : DaysOfTheWeek.Saturday;

            mPlayDateCheckTimeAlarmHandle = AlarmManager.Global.AddAlarmDay(hour, day, 
                OnDailyPlayDateCheckAlarm, "Daily Play Date Check Alarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AlarmWillYield(mPlayDateCheckTimeAlarmHandle);

            mAlarmDay = day;
            mAlarmHour = hour;
        }

        /// <summary>
        /// The handle is reset after removal so the field never keeps a handle whose alarm has
        /// already gone.
        /// </summary>
        private static void RemoveDailyPlayDateCheckAlarm()
        {
            AlarmManager.Global.RemoveAlarm(mPlayDateCheckTimeAlarmHandle);
            mPlayDateCheckTimeAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Shuts down the play date check system by removing the play date check alarm.
        /// </summary>
        public static void DailyPlayDateCheckAlarmShutdown()
        {
            // OnDailyPlayDateCheckAlarm() resets the alarm, which is handy during game play when 
            // this script isn't reloaded.  However, we don't want this to do that during a load.  
            //
            RemoveDailyPlayDateCheckAlarm();
        }
#endregion

        /// <summary>
        /// Called when the play date check alarm goes off. Schedules the next check and, by chance, gathers
        /// candidate pairs of parents from the active household and other households whose children could
        /// play together, subject to the parental and child liking thresholds. Picks one pair at random,
        /// gathers the visiting parent and children and places a phone call asking the player to accept.
        /// </summary>
        public static void OnDailyPlayDateCheckAlarm()
        {
            // Lazily allocated by Lazy.Add; it stays null when no candidate pair is found.
            List<Pair<SimDescription, SimDescription>> active = null;

            // ClearStatics() can be triggered by a user action during the yields below that could
            // kill scripts, which would make clearing the alarm impossible when the script resumes.  
            //
            RemoveDailyPlayDateCheckAlarm();
            // The next check is scheduled before the chance roll, so a failed roll still leaves an
            // alarm in place. With kChanceOfPlayDate at .33, about one check in three goes on.
            SetPlayDateAlarmForNextNonWeekday();

            if (!RandomUtil.RandomChance01(kChanceOfPlayDate))
            {
                return;
            }

            // Each child in the active household is searched two ways: from the child's own
            // relationships, then from the relationships of the child's parents.
            foreach (Sim sim1 in Household.ActiveHousehold.Sims)
            {
                SimDescription sim1Description = sim1.SimDescription;
                
                if (!sim1Description.Child)
                {
                    continue;
                }

                // First search: a living child known to the active child, who lives in a
                // different, non-NPC household.
                foreach (Relationship rel in Relationship.GetRelationships(sim1Description))
                {
                    SimDescription otherSimDescription = rel.GetOtherSimDescription(sim1Description);
                    Household otherHousehold = otherSimDescription.Household;
                    
                    if (!otherSimDescription.Child || otherHousehold == null || 
                        otherHousehold == Household.NpcHousehold)
                    {
                        continue;
                    }

                    if (otherHousehold == sim1Description.Household)
                    {
                        continue;
                    }

                    if (otherSimDescription.IsDead)
                    {
                        continue;
                    }

                    // Only parents of the other child who share that child's home lot count, along
                    // with the child liking check below.
                    List<Genealogy>.Enumerator parentEnumc = otherSimDescription.Genealogy.Parents.GetEnumerator();
                    
                    while (parentEnumc.MoveNext())
                    {
                        SimDescription otherSim1 = parentEnumc.Current.SimDescription;
                    
                        if (otherSim1 == null || otherSim1.IsDead)
                        {
                            continue;
                        }

                        if (otherSim1.LotHome != otherSimDescription.LotHome)
                        {
                            continue;
                        }

                        // The child liking gate depends only on rel, but it sits inside the parent
                        // loop, so a failing rel skips every parent.
                        if (rel == null || rel.LTR.Liking < kChildLikingMinimumThreshold)
                        {
                            continue;
                        }

                        // Parents of the active child count only when they share the child's home
                        // lot.
                        List<Genealogy>.Enumerator parentEnum2c = sim1Description.Genealogy.Parents.GetEnumerator();

                        while (parentEnum2c.MoveNext())
                        {
                            SimDescription otherSim2 = parentEnum2c.Current.SimDescription;
                        
                            if (otherSim2 == null || otherSim2.IsDead)
                            {
                                continue;
                            }

                            if (otherSim2.LotHome != sim1Description.LotHome)
                            {
                                continue;
                            }

                            // A missing relationship between the two parents passes; only a known
                            // liking below the threshold blocks. With a threshold of 0, a liking
                            // of -5 rejects the pair, and no relationship at all accepts it.
                            Relationship rel2 = otherSim2.GetRelationship(otherSim1, false);
                            if (rel2 == null || rel2.LTR.Liking >= kParentalLikingMinimumThreshold)
                            {
                                // In both searches, First is the other household's parent, who
                                // becomes the caller. Second is the active household's parent, who
                                // receives the call.
                                Pair<SimDescription, SimDescription> item = 
                                    new Pair<SimDescription, SimDescription>(otherSim1, otherSim2);
                                if (!Lazy.Contains(active, item))
                                {
                                    Lazy.Add(ref active, item);
                                }
                            }
                        }
                    }
                }

                // Second search: parents of the active child who live in the child's own
                // household.
                List<Genealogy>.Enumerator parentEnum = sim1Description.Genealogy.Parents.GetEnumerator();
                
                while (parentEnum.MoveNext())
                {
                    SimDescription parentSim1 = parentEnum.Current.SimDescription;
                    
                    if (parentSim1 == null || parentSim1.IsDead)
                    {
                        continue;
                    }

                    if (parentSim1.Household != sim1Description.Household)
                    {
                        continue;
                    }

                    // Each relationship partner in another non-NPC household is a candidate for
                    // the other parent.
                    foreach (Relationship rel in Relationship.GetRelationships(parentSim1))
                    {
                        SimDescription parentSim2 = rel.GetOtherSimDescription(parentSim1);
                        Household parentSim2Household = parentSim2.Household;
                    
                        if (parentSim2Household == null || parentSim2Household == Household.NpcHousehold)
                        {
                            continue;
                        }

                        if (parentSim2Household == parentSim1.Household)
                        {
                            continue;
                        }

                        // The partner qualifies only if their household holds a child whose
                        // parents include them.
                        List<SimDescription>.Enumerator childEnumc = 
                            parentSim2Household.CurrentMembers.SimDescriptionList.GetEnumerator();
                        
                        while (childEnumc.MoveNext())
                        {
                            SimDescription otherChild = childEnumc.Current;
                        
                            if (otherChild == parentSim2)
                            {
                                continue;
                            }

                            if (!otherChild.Child)
                            {
                                continue;
                            }

                            if (!otherChild.Genealogy.Parents.Contains(parentSim2.Genealogy))
                            {
                                continue;
                            }

                            if (parentSim2.IsDead)
                            {
                                continue;
                            }

                            // Here the parental liking gate uses the enumerated relationship
                            // itself, which must exist and meet the threshold.
                            if (rel == null || rel.LTR.Liking < kParentalLikingMinimumThreshold)
                            {
                                continue;
                            }

                            // Compares the active child's liking of the other parent against the
                            // child threshold; a missing relationship passes.
                            Relationship rel2 = sim1.GetRelationship(parentSim2, false);
                            if (rel2 == null || rel2.LTR.Liking >= kChildLikingMinimumThreshold)
                            {
                                // Same ordering as the first search: the other household's parent
                                // first, the active parent second.
                                Pair<SimDescription, SimDescription> item = 
                                    new Pair<SimDescription, SimDescription>(parentSim2, parentSim1);
                                
                                if (!Lazy.Contains(active, item))
                                {
                                    Lazy.Add(ref active, item);
                                }
                            }
                        }
                    }
                }
            }

            Pair<SimDescription, SimDescription> playDate;
            SimDescription caller;
            SimDescription parent;
            Sim sim;
            if ((active != null) && (0 < active.Count))
            {
                // One pair is chosen uniformly from all candidates gathered by both searches.
                playDate = RandomUtil.GetRandomObjectFromList(active);
                
                caller = playDate.First;
                parent = playDate.Second;
                // The caller is created at their own home lot if they are not already
                // instantiated.
                sim = caller.CreatedSim;
                
                if (sim == null)
                {
                    sim = caller.Instantiate(caller.LotHome);
                }
                
                mPlayDateLot = Household.ActiveHousehold.LotHome;
                // The visitor list is rebuilt from scratch for this play date, with the caller at
                // index 0.
                mPlayDateVisitors = null;
                Lazy.Add(ref mPlayDateVisitors, sim);
                
                // Every living child-age child of the caller is added, not only the child found in
                // the search. Each is instantiated at their home lot if needed.
                foreach (Genealogy g in sim.Genealogy.Children)
                {
                    SimDescription childSimDescription = g.SimDescription;
                    
                    if ((childSimDescription != null) && childSimDescription.Child && !childSimDescription.IsDead)
                    {
                        Sim child = childSimDescription.CreatedSim;
                        
                        if (child == null)
                        {
                            child = childSimDescription.Instantiate(childSimDescription.LotHome);
                        }

                        Lazy.Add(ref mPlayDateVisitors, child);
                    }
                }

                string result = "This message is in error.";
                
                // A count of 2 means the caller plus one child and selects the singular text; any
                // other count selects the plural text.
                if (mPlayDateVisitors.Count == 2)
                {
                    result = Localization.LocalizeString(caller.IsFemale, "Gameplay/ChildAndTeenUpdates/PlayDateManager:AcceptCancelTextSingleChild", new object[] { 
                        caller });
                }
                else
                {
                    result = Localization.LocalizeString(caller.IsFemale, "Gameplay/ChildAndTeenUpdates/PlayDateManager:AcceptCancelTextMultipleChildren", new object[] { 
                        caller });
                }

                // The call is placed to the active household's parent, and the dialog text is kept
                // for when the call is answered.
                PlayDateCall call = new PlayDateCall(result, parent.CreatedSim);
                
                PhoneService.PlaceCall(call, OpportunityManager.PhoneCallTimeout);
            }
        }

        /// <summary>
        /// Starts the play date.  Each visiting sim is given a user-directed interaction to visit the play
        /// date lot, then the pending play date state is cleared.
        /// </summary>
        public static void StartPlayDate()
        {
            // If the pending state was already cleared, for example by ClearStatics, nothing is
            // queued.
            if ((mPlayDateVisitors != null) && (mPlayDateLot != null))
            {
                // User-directed priority lets the visits be queued ahead of autonomous actions.
                InteractionPriority priority = 
                    new InteractionPriority(InteractionPriorityLevel.UserDirected);
               
                foreach (Sim sim in mPlayDateVisitors)
                {
                    // Each visitor, the caller and their children, gets its own VisitLot to the
                    // host lot.
                    VisitLot interaction = VisitLot.Singleton.CreateInstance(mPlayDateLot, 
                        sim, priority, false, false) as VisitLot;
                    sim.InteractionQueue.Add(interaction);
                }
            }

            // State is cleared whether or not anything was queued, so a later call finds nothing
            // pending.
            ClearStatics();
        }

        /// <summary>
        /// Also resets the stored alarm time to unset, so the next startup rolls a new day and
        /// hour. It does not remove a live alarm; RemoveDailyPlayDateCheckAlarm does that.
        /// </summary>
        public static void ClearStatics()
        {
            mPlayDateVisitors = null;
            mPlayDateLot = null;
            mAlarmHour = -1f;
            mAlarmDay = DaysOfTheWeek.None;
        }

        public class PlayDateCall : SimPhoneCall
        {
            private string mDialogText;

            public PlayDateCall(string dialogText, Sim sim) : base(sim)
            {
                mDialogText = dialogText;
            }

            private PlayDateCall() { }

            /// <summary>
            /// BeQueried makes the phone system ask GetQueryResponse for the outcome, which here
            /// comes from the player's dialog choice.
            /// </summary>
            public override PhoneCall.AnswerType GetAnswerType()
            {
                return PhoneCall.AnswerType.BeQueried;
            }

            /// <summary>
            /// Answers positively only when the player accepts the dialog and the play date has
            /// been started.
            /// </summary>
            public override PhoneCall.QueryResponse GetQueryResponse(Sim actor)
            {
                if (ProcessPlayDate())
                {
                    return PhoneCall.QueryResponse.RespondPositively;
                }
                else
                {
                    return PhoneCall.QueryResponse.RespondNegatively;
                }
            }

            private bool ProcessPlayDate()
            {
                // Shows the stored accept/cancel text. Cancelling returns false without touching
                // the pending state.
                bool accept = AcceptCancelDialog.Show(mDialogText);

                if (accept)
                {
                    PlayDateManager.StartPlayDate();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// An unanswered call drops the pending visitors and lot, and the stored alarm time,
            /// after the base handling.
            /// </summary>
            protected override void OnMissed()
            {
                base.OnMissed();
                PlayDateManager.ClearStatics();
            }
        }
    }
}
