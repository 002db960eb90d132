using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Roles
{
    /// <summary>
    /// Holds the weekly SimFest schedule as one lot id per day of the week, indexed by
    /// SimClock.DayToInt, where 0 means no SimFest that day.
    /// </summary>
    public class SimFestManager
    {
        [PersistableStatic]
        public static ulong[] sSimFestLotIdPerDayOfWeek;

        [Tunable]
        [TunableComment("Hour of the day to update the schedule of upcoming SimFests. Should be early morning")]
        static float kTimeOfDayToUpdateSimFestSchedule = 4;

        private static AlarmHandle sSchedulerAlarm = AlarmHandle.kInvalidHandle;

        [PersistableStatic]
        private static DateAndTime sLastUpdated = DateAndTime.Invalid;

        public static void Startup()
        {
            // A loaded save brings the persisted array and needs only the daily alarm, but a
            // missing array or a new game has to be filled for the whole week first.
            if (sSimFestLotIdPerDayOfWeek == null || GameStates.IsNewGame)
            {
                ScheduleSimFests();
            }

            // everyday at the same time, update SimFest schedule
            sSchedulerAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfDayToUpdateSimFestSchedule, DaysOfTheWeek.All, new AlarmTimerCallback(ScheduleSimFests), "ScheduleSimFests", AlarmType.NeverPersisted, null);
        }

        /// <summary>
        /// Clears the alarm and the schedule so the next Startup refills all seven days instead of
        /// reusing a stale week.
        /// </summary>
        public static void Shutdown()
        {
            AlarmManager.Global.RemoveAlarm(sSchedulerAlarm);
            sSchedulerAlarm = AlarmHandle.kInvalidHandle;
            sSimFestLotIdPerDayOfWeek = null;
            sLastUpdated = DateAndTime.Invalid;
        }

        /// <summary>
        /// stores the lot of the SimFest for each day of the week; on a new game or session the next seven days (including today) are scheduled,
        /// otherwise only the day six days from now is scheduled
        /// </summary>
        public static void ScheduleSimFests()
        {
            // Default rolling update schedules one day (stopArrayIndex is a count, not an end
            // index) at an offset of six days, e.g. on Monday it fills next Sunday's slot.
            int startArrayIndex = 6;
            int stopArrayIndex = 1;

            if (sSimFestLotIdPerDayOfWeek == null || GameStates.IsNewGame)
            {
                // this is a new game or a new Gameplay session so sSimFestLotIdPerDayOfWeek hasn't been loaded from the v1Persistence, we need to populate sSimFestLotIdPerDayOfWeek from scratch
                // initialize array - make sure all entries of array are zero
                sSimFestLotIdPerDayOfWeek = new ulong[7];

                // Redundant with the zero-filled new array but keeps the "0 means no SimFest" rule
                // explicit.
                for (int i = 0; i < sSimFestLotIdPerDayOfWeek.Length; i++)
                {
                    sSimFestLotIdPerDayOfWeek[i] = 0;
                }
                // Full rebuild covers offsets 0 through 6, so today and the next six days each get
                // a slot.
                startArrayIndex = 0;
                stopArrayIndex = 7;
            }

            sLastUpdated = SimClock.CurrentTime();

            // if SimFests are already scheduled, only the day six days from now is added. Otherwise we are scanning from now.
            for (int schedulingIndex = 0; schedulingIndex < stopArrayIndex; schedulingIndex++)
            {
                // Offset from today for this pass; with start 6 and count 1 only offset 6 is ever
                // used.
                int daysFromNowForCycle = startArrayIndex + schedulingIndex;

                DateAndTime gameTimeForCurrentDay = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, daysFromNowForCycle);                

                DaysOfTheWeek dayOfWeekForCycle = gameTimeForCurrentDay.DayOfWeek;

                // The array index comes from the day of the week, not the offset, so seven
                // consecutive offsets fill each slot exactly once.
                int gameTimeForCurrentDayAsInt = SimClock.DayToInt(dayOfWeekForCycle);

                // get the list of Sim Fests available at this particular day of the week
                List<Proprietor.SimFestScheduleData> listOfPossibleSimFests = Proprietor.GetListOfAllPossibleSimFestsOnAGivenDayOfWeek(dayOfWeekForCycle);
                
                // make sure the day of the week has SimFest
                if (listOfPossibleSimFests != null && listOfPossibleSimFests.Count > 0)
                {
                    // pick one item from the possible SimFest list
                    Proprietor.SimFestScheduleData chosenSimFest = RandomUtil.GetRandomObjectFromList(listOfPossibleSimFests);
                    // save one item of chosenSimFest to this master list - master list is used when sims query to see if there is a SimFest and where it is located
                    sSimFestLotIdPerDayOfWeek[gameTimeForCurrentDayAsInt] = chosenSimFest.mLot.LotId;
                }
                else
                {
                    // Overwrites any earlier pick for this weekday so a day with no possible
                    // SimFest reports no lot.
                    sSimFestLotIdPerDayOfWeek[gameTimeForCurrentDayAsInt] = 0;
                }
            }
        }

        public static bool IsSimFestScheduledTodayAtLot(ulong lotId)
        {
            return (lotId == GetLotOfSimFestForToday());
        }

        public static ulong GetLotOfSimFestForToday()
        {
            return GetLotOfSimFestForDay(SimClock.CurrentDayOfWeek);
        }

        public static ulong GetLotOfSimFestForDay(DaysOfTheWeek day)
        {
            return GetLotOfSimFestForDay(SimClock.DayToInt(day));
        }

        /// <summary>
        /// Expects 0..6 from SimClock.DayToInt; returns 0 before the schedule exists.
        /// </summary>
        public static ulong GetLotOfSimFestForDay(int dayAsInt)
        {
            if (sSimFestLotIdPerDayOfWeek != null)
            {
                return sSimFestLotIdPerDayOfWeek[dayAsInt];
            }

            return 0;
        }

        /// <summary>
        /// this function allows the player to manually set lots with SimFests on every day of the week so they can test out SimFest functionality
        /// </summary>
        /// <param name="lotId"></param>
        public static void ForceScheduleSimFestForEveryDayThisWeekAtThisLot(ulong lotId)
        {
            // Only allocates when no schedule exists; an existing one is overwritten in place on
            // every day.
            if (sSimFestLotIdPerDayOfWeek == null)
            {
                // initialize array - make sure all entries of array are zero
                sSimFestLotIdPerDayOfWeek = new ulong[7];
            }

            for (int i = 0; i < sSimFestLotIdPerDayOfWeek.Length; i++)
            {
                sSimFestLotIdPerDayOfWeek[i] = lotId;
            }
        }
    }

    public sealed class SignUpForSimFest : Interaction<Sim, Sim>
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, SignUpForSimFest>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        public CarService mServiceCar;

        /// <summary>
        /// The actor signs up to duel the target at the SimFest on the target's current lot.
        /// </summary>
        protected override bool Run()
        {
            // Safety Check
            if (Actor == null || Target == null || Target.LotCurrent == null)
            {
                return false;
            }

            // The car that brought the actor is removed before the duel is registered.
            if (mServiceCar != null)
            {
                mServiceCar.FadeOut();
                mServiceCar.Destroy();
                mServiceCar = null;
            }

            IShowController[] showControllers = Target.LotCurrent.GetObjects<IShowController>();

            // if there is a proprietor - the SimFest can take place
            if (showControllers.Length > 0 && showControllers[0].OwnerProprietor != null)
            {
                Proprietor proprietor = ((showControllers[0].OwnerProprietor.SimDescription.AssignedRole) as Proprietor);
                if (proprietor != null)
                {
                    proprietor.AddPerformanceDuelToSimFest(Target, Actor);

                    // Both duelists are pushed to watch the show so they stay at the venue until
                    // their turn.
                    showControllers[0].PushWatchTheShowOntoSim(Target);
                    showControllers[0].PushWatchTheShowOntoSim(Actor);
                }
            }
            return true;
        }
    }
}
