/*
 * Tests event dispatch to listeners and the timing of alarms, dates and hour ranges. The event
 * tests boot the game first. The alarm tests each build their own AlarmManager, move the shared
 * SimClock forward by hand, and call Simulate to fire whatever has come due. Because the clock is
 * shared, each alarm test sets its times relative to the current time rather than to zero.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    [Collection("One game: Sims3.Gameplay.Tests.EventAndAlarmTests")]
    public class EventAndAlarmTests
    {
        /// <summary>
        /// Converts the span to ticks and adds it to the game clock. Alarms notice the change only
        /// on the next Simulate call.
        /// </summary>
        static void Advance(float time, TimeUnit unit)
        {
            SimClock.TicksAdvanced += SimClock.ConvertToTicks(time, unit);
        }

        // Every event also goes to the life-event manager, which asks the game states: the events run in the started game.
        static void StartTracker()
        {
            Host.Start.Boot(null);
        }

        [Fact]
        public void EventReachesOnlyListenersOfItsIdAndAFinishedListenerLeaves()
        {
            StartTracker();
            int bath = 0, selected = 0;
            // Returning Remove takes the listener out after its first call, so the second bath
            // event reaches nobody and bath stays at 1.
            EventListener once = EventTracker.AddListener(EventTypeId.kEventTakeBath, e => { bath++; return ListenerAction.Remove; });
            EventTracker.AddListener(EventTypeId.kEventSimSelected, e => { selected++; return ListenerAction.Keep; });
            Event sent = EventTracker.SendEvent(EventTypeId.kEventTakeBath);
            EventTracker.SendEvent(EventTypeId.kEventTakeBath);
            Assert.Equal(1, bath);
            Assert.Equal(0, selected);
            // The listener keeps the event that finished it: the first send, not the second.
            Assert.Same(sent, once.CompletionEvent);
            Assert.False(EventTracker.ContainsListener(once));
        }

        [Fact]
        public void ThrowingListenerIsDroppedAndOneAddedDuringDispatchWaitsForTheNextEvent()
        {
            StartTracker();
            var seen = new List<string>();
            // This listener throws on its first call, so the tracker drops it, but the other
            // listener on the same id is still called.
            EventListener bad = EventTracker.AddListener(EventTypeId.kEventCareerHired, e => throw new InvalidOperationException());
            EventTracker.AddListener(EventTypeId.kEventCareerHired, e =>
            {
                seen.Add("first");
                if (seen.Count == 1)
                {
                    // It is added during the first dispatch, so it misses that event and first
                    // hears the second one, giving first, first, late.
                    EventTracker.AddListener(EventTypeId.kEventCareerHired, e2 => { seen.Add("late"); return ListenerAction.Keep; });
                }
                return ListenerAction.Keep;
            });
            EventTracker.SendEvent(EventTypeId.kEventCareerHired);
            Assert.Equal(new[] { "first" }, seen);
            Assert.False(EventTracker.ContainsListener(bad));
            EventTracker.SendEvent(EventTypeId.kEventCareerHired);
            Assert.Equal(new[] { "first", "first", "late" }, seen);
        }

        [Fact]
        public void AlarmFiresOnlyAfterItsTimeAndARepeatCatchesUpOnceAfterASkip()
        {
            var alarms = new AlarmManager(0);
            int once = 0, repeat = 0;
            alarms.AddAlarm(1, TimeUnit.Hours, () => once++, "once", AlarmType.NeverPersisted);
            AlarmHandle handle = alarms.AddAlarmRepeating(1, TimeUnit.Hours, () => repeat++, 1, TimeUnit.Hours, "repeat", AlarmType.NeverPersisted, null);
            Advance(1, TimeUnit.Hours);
            // At exactly one hour nothing fires; an alarm fires only once its time has passed, so
            // one more tick is needed.
            alarms.Simulate();
            Assert.Equal((0, 0), (once, repeat));
            SimClock.TicksAdvanced += 1;
            alarms.Simulate();
            Assert.Equal((1, 1), (once, repeat));
            // After a five-hour skip the repeat fires once, not five times, and its next firing is
            // about one hour away.
            Advance(5, TimeUnit.Hours);
            alarms.Simulate();
            Assert.Equal((1, 2), (once, repeat));
            Assert.InRange(alarms.GetTimeLeft(handle, TimeUnit.Hours), 0.99f, 1f);
            // Once removed, the alarm never fires again, even two hours later.
            alarms.RemoveAlarm(handle);
            Advance(2, TimeUnit.Hours);
            alarms.Simulate();
            Assert.Equal((1, 2), (once, repeat));
        }

        [Fact]
        public void FailingRepeatingAlarmIsRemovedWhileAlarmsDueTogetherFireInOrderAdded()
        {
            var alarms = new AlarmManager(0);
            var order = new List<int>();
            AlarmHandle bad = alarms.AddAlarmRepeating(1, TimeUnit.Minutes, () => { order.Add(0); throw new InvalidOperationException(); }, 1, TimeUnit.Minutes, "bad", AlarmType.NeverPersisted, null);
            alarms.AddAlarm(1, TimeUnit.Minutes, () => order.Add(1), "one", AlarmType.NeverPersisted);
            alarms.AddAlarm(1, TimeUnit.Minutes, () => order.Add(2), "two", AlarmType.NeverPersisted);
            Advance(2, TimeUnit.Minutes);
            // The failing repeat was added first, so it runs before the two alarms due at the same
            // minute. After it throws it is gone: the second Simulate adds nothing, and its time
            // left reads 0.
            alarms.Simulate();
            Advance(2, TimeUnit.Minutes);
            alarms.Simulate();
            Assert.Equal(new[] { 0, 1, 2 }, order);
            Assert.Equal(0f, alarms.GetTimeLeft(bad, TimeUnit.Minutes));
        }

        [Fact]
        public void DatesRollOverTheWeekAndHourRangesWrapPastMidnight()
        {
            // Day 6 at 22:00 is a Saturday; three hours later is Sunday at 01:00, so the week
            // wraps back to its first day.
            var saturdayNight = new DateAndTime(SimClock.ConvertToTicks(6, TimeUnit.Days) + SimClock.ConvertToTicks(22, TimeUnit.Hours));
            DateAndTime sundayMorning = SimClock.Add(saturdayNight, TimeUnit.Hours, 3);
            Assert.Equal(DaysOfTheWeek.Saturday, saturdayNight.DayOfWeek);
            Assert.Equal(DaysOfTheWeek.Sunday, sundayMorning.DayOfWeek);
            Assert.Equal(1f, sundayMorning.Hour, 2);
            Assert.False(SimClock.IsSameDay(saturdayNight, sundayMorning));
            Assert.True(SimClock.IsSameDay(sundayMorning, SimClock.Add(sundayMorning, TimeUnit.Hours, 20)));
            // From 01:00 to 22:00 is 21 hours on the same day.
            Assert.Equal(21f, SimClock.HoursUntil(sundayMorning, 22f), 2);
            Assert.Equal(DaysOfTheWeek.Saturday, SimClock.DayBefore(DaysOfTheWeek.Sunday));
            // The start, 22, comes after the end, 6, so the range wraps past midnight: 1 falls
            // inside it and 12 does not.
            Assert.True(SimClock.IsTimeBetweenTimes(1f, 22f, 6f));
            Assert.False(SimClock.IsTimeBetweenTimes(12f, 22f, 6f));
        }

        [Fact]
        public void DailyAlarmForAnHourAlreadyPassedFiresTomorrowThenEveryDay()
        {
            // This sets the clock to 15:00, so today's 9:00 has already passed and the first
            // firing is tomorrow, 18 hours away. Advancing 17.9 hours falls short of it; a further
            // 0.2 passes it.
            Advance(SimClock.HoursUntil(15f), TimeUnit.Hours);
            var alarms = new AlarmManager(0);
            int fired = 0;
            DaysOfTheWeek tomorrow = SimClock.DayAfter(SimClock.CurrentDayOfWeek);
            alarms.AddAlarmDay(9f, DaysOfTheWeek.All, () => fired++, "daily", AlarmType.NeverPersisted);
            Advance(17.9f, TimeUnit.Hours);
            alarms.Simulate();
            Assert.Equal(0, fired);
            Advance(0.2f, TimeUnit.Hours);
            alarms.Simulate();
            Assert.Equal(tomorrow, SimClock.CurrentDayOfWeek);
            Assert.Equal(1, fired);
            Advance(1, TimeUnit.Days);
            alarms.Simulate();
            Assert.Equal(2, fired);
        }
    }
}
