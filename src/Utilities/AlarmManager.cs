using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// The alarm manager is what you use to schedule a callback for a time in the future.
    /// Typically, you'll create the alarm with a call to AddAlarm, which will add a
    /// callback event to be fired at the given time.
    /// 
    /// <para>
    /// On each Simulate the alarm manager processes all alarms whose time has passed,
    /// in time order, and invokes their callbacks.
    /// </para>
    /// 
    /// <para>
    /// Each alarm has a handle, which can be used to delete it or to change it's trigger
    /// time.
    /// </para>
    /// 
    /// <para>
    /// Alarms that require a yield are run as one shot functions in the simulator.
    /// Alarms are removed when their owner object is disposed, and alarms marked to be
    /// deleted on reset are removed when their owner is reset.
    /// </para>
    /// </summary>
    [Persistable]
    public class AlarmManager : IPersistable
    {
        // Persistance data version number.
        private static Int32 sPersistanceVersionNumber = 20;
        private static int mAlarmsRead = 0;
        private static int mNullObjectRefs = 0;
        private static int mNamedTimersRemoved = 0;

        [Persistable]
        private class Timer : IComparable<Timer>
        {
            #region Data members

            // Using a byte to store all the data packed into single bits
            private byte mData;
            public DateAndTime AlarmDateAndTime;
            public AlarmTimerCallback CallBack;
            public float RepeatLength;
            public AlarmHandle Handle;
            public IAlarmOwner ObjectRef;

            // Accessors for bitfield packed booleans
            public bool Repeating 
            { 
                // Bit 7
                get { return (mData & 0x80) != 0;}
                // The flags, the time unit and the alarm type share one byte; each setter masks
                // out only its own bits so the others are kept.
                set { mData = (byte)(mData & ~0x80); if (value) mData |= 0x80;}
            }

            public bool YieldRequired
            {
                // Bit 6
                get { return (mData & 0x40) != 0;}
                set { mData = (byte)(mData & ~0x40); if (value) mData |= 0x40;}
            }

            // Accessor for bitfield packed UnitOfTime type
            // (bits 2-1-0)
            public TimeUnit UnitOfTime
            {
                get { return (TimeUnit)(mData & 0x07);}
                // TimeUnit must fit in 3 bits (0..7); a larger value would spill into the alarm
                // type bits.
                set { mData = (byte)(mData & ~0x07); mData |= (byte) value; }
            }

            // Accessor for bitfield packed AlarmType enum
            // (bits 4-3)
            public AlarmType MyAlarmType
            {
                get { return (AlarmType)(((mData & 0x18) >> 3));}
                // AlarmType must fit in 2 bits (0..3); a larger value would spill into the Cleared
                // bit.
                set { mData = (byte)(mData & ~0x18); mData |= (byte)((byte)value << 3); }
            }

            public bool Cleared
            {
                // Bit 5
                get { return (mData & 0x20) != 0;}
                set { mData = (byte)(mData & ~0x20); if (value) mData |= 0x20;}
            }
            #endregion

            #region Persistance support
            /// <summary>
            /// Older saves stored these values as separate fields; these loaders put them back into
            /// the packed byte.
            /// </summary>
            [LoadField("Repeating")]
            private void LoadFieldRepeating(bool repeating) {
                Repeating = repeating;
            }

            [LoadField("UnitOfTime")]
            private void LoadFieldUnitOfTime(TimeUnit unitOfTime) {
                UnitOfTime = unitOfTime;
            }

            [LoadField("MyAlarmType")]
            private void LoadFieldMyAlarmType(AlarmType myAlarmType) {
                MyAlarmType = myAlarmType;
            }
            #endregion

            // Needed for persistance transforms
            private Timer() { }

            public Timer(long ticks, AlarmTimerCallback callBack, AlarmHandle handle, string alarmName, AlarmType alarmType, IAlarmOwner objectRef) 
            : this(ticks, callBack, false, 0, TimeUnit.Seconds, handle, alarmName, alarmType, objectRef) { }

            public Timer(long ticks, AlarmTimerCallback callBack, float repeatLength, TimeUnit unitOfTime, AlarmHandle handle, string alarmName, AlarmType alarmType, IAlarmOwner objectRef)
            : this(ticks, callBack, true, repeatLength, unitOfTime, handle, alarmName, alarmType, objectRef) { }

            private Timer(long ticks, AlarmTimerCallback callBack, bool repeating, float repeatLength, TimeUnit unitOfTime, AlarmHandle handle, string alarmName, AlarmType alarmType, IAlarmOwner objectRef) 
            {
                // Ticks is an offset from now; the stored time is absolute simulation time.
                AlarmDateAndTime = new DateAndTime(SimClock.CurrentTime().Ticks + ticks);
                CallBack = callBack;
                Repeating = repeating;
                RepeatLength = repeatLength;
                UnitOfTime = unitOfTime;
                Handle = handle;
                MyAlarmType = alarmType;
                ObjectRef = objectRef;

                // A repeating timer with no positive period would requeue forever at the same
                // tick, so it falls back to a 2-second period.
                if (Repeating && RepeatLength <= 0.0f)
                {
                    UnitOfTime = TimeUnit.Seconds;
                    RepeatLength = 2.0f;
                }
            }

            public Timer Clone()
            {
                // A shallow copy: callback, handle and owner references are shared with the
                // original, and the copy starts with the same Cleared state.
                return (MemberwiseClone() as Timer);
            }

            /// <summary>
            /// Callback and owner are dropped so the timer cannot fire and does not keep its owner
            /// alive while it sits in the queue.
            /// </summary>
            public void Clear()
            {
                Cleared = true;
                CallBack = null;
                ObjectRef = null;
            }

            public bool Persisted
            {
                // Relies on AlarmType ordering: values below NeverPersisted are saved.
                get { return (MyAlarmType < AlarmType.NeverPersisted); }
            }

            public bool DeletedOnReset
            {
                // Relies on AlarmType ordering: values above AlwaysPersisted are removed when the
                // owner is reset.
                get { return (MyAlarmType > AlarmType.AlwaysPersisted); }
            }

            #region IComparable<Timer> Members

            public int CompareTo(Timer other)
            {
                return AlarmDateAndTime.CompareTo(other.AlarmDateAndTime);
            }

            #endregion

            public override string ToString()
            {
                return "Compiled Out - No name support.-Alex Example";
            }
        }

        private class AlarmOneShot : OneShotFunction
        {
            private Timer mTimer;
            private AlarmManager mAlarmManager;
            private bool mStarted;
            public Timer Timer
            {
                get { return mTimer; }
            }
            
            AlarmOneShot() {}
            public AlarmOneShot(AlarmManager alarmManager, Timer timer, AlarmTimerCallback callback) : base(callback.Invoke)
            {
                mAlarmManager = alarmManager;
                mTimer = timer;
            }

            public override void Simulate()
            {
                // Marked before the callback runs so RemoveAlarm will not destroy a one-shot that
                // is already executing.
                mStarted = true;
                base.Simulate();
                // This checking is necessary because the list is set to null outside of
                // a destructing destory.
                if (mAlarmManager.mAlarmOneShotList != null)
                {
                    // Remove the one shot given, so we don't
                    // look for object instances that may not be valid
                    mAlarmManager.mAlarmOneShotList.Remove(this);
                }
            }

            /// <summary>
            /// Only a failing repeating alarm is removed; a one-time alarm is already gone from the
            /// indices.
            /// </summary>
            protected override void HandleException(Exception e)
            {
                if (mTimer.Repeating)
                {
                    // The timer was requeued when it fired, so it has to be searched for in the
                    // queue.
                    mAlarmManager.InternalRemoveAlarm(mTimer, true);
                }
            }

            public bool TryDestroyIfNotStarted()
            {
                if (mStarted)
                {
                    return false;
                }
                // Returns true only when the one-shot was destroyed before it began running.
                Destroy();
                return true;
            }
        }

        // Data members

        uint mAlarmCounter;
        ulong mLotId;
        PriorityQueue mTimerQueue = new PriorityQueue();
        // Timers grouped by handle, used to access and clear Timers.
        Dictionary<AlarmHandle, List<Timer>> mTimers = new Dictionary<AlarmHandle, List<Timer>>(); 
        // List of object owners to alarms, used for items that require cleanup.
        Dictionary<IAlarmOwner, List<AlarmHandle>> mGameObjectIndex = new Dictionary<IAlarmOwner, List<AlarmHandle>>();
        List<AlarmOneShot> mAlarmOneShotList;

        private static AlarmManager sWorldAlarmManager;

        public static AlarmManager Global
        {
            get { return sWorldAlarmManager; }
        }

        // Accessor
        public ulong LotId
        {
            set
            {
                mLotId = value;

                // If we are the world then we need to update the list that holds the items
                // that need to be moved on lot moves.
                if(mLotId == ulong.MaxValue) 
                {
                    // set the new global, track and add the timers to our list
                    if (sWorldAlarmManager != null)
                    {
                        //add timers not already present
                        PriorityQueue temp = sWorldAlarmManager.mTimerQueue;
                        // Set before copying so the old queue is read from the local reference
                        // only.
                        sWorldAlarmManager = this;
                        foreach (Timer t in temp)
                        {
                            if (t.CallBack != null)
                                InternalAddAlarm(t);
                        }
                    }
                    else
                    {
                        sWorldAlarmManager = this;
                    }
                }
            }
        }

        // Needed for persistance transforms
        AlarmManager() { }

        /// <summary>
        /// Constructor.
        /// 
        /// NOTE:
        /// World will be created first, then lots, so there is no issue with being able
        /// to put this here.
        /// </summary>
        /// <param name="lotId"></param>
  
        public AlarmManager(ulong lotId)
        {
            LotId = lotId;
        }

        public static void ShutdownGlobalAlarmManager()
        {
            sWorldAlarmManager = null;
        }

        public void OnShutdown()
        {
        }

        // Create a new alarm, all alarms go through here
        void InternalAddAlarm(Timer t)
        {
            AlarmHandle handle = t.Handle;
            IAlarmOwner obj = t.ObjectRef;

            // Owner index: owner to handles, so reset, dispose and move can find the owner's
            // timers. One handle is added per timer, so a handle with several timers appears
            // several times.
            if(obj != null)
            {
                // Needed to find the alarm games object, used for cleaning up deleted/reset items
                List<AlarmHandle> list;
                if (!mGameObjectIndex.TryGetValue(obj, out list))
                {
                    // Either new handle or old one that has been removed, create list, add to timers list
                    list = new List<AlarmHandle>();
                    mGameObjectIndex.Add(obj, list);
                }
                list.Add(handle);
            }

            // handle to find the timer(s), use to remove, clear alarms for canceled timers
            List<Timer> timerList;
            // A handle may map to several timers, for example one per weekday in AddAlarmDay.
            if (!mTimers.TryGetValue(handle, out timerList))
            {
                timerList = new List<Timer>();
                mTimers.Add(handle, timerList);
            }
            timerList.Add(t);

            // The time queue, used to simulate the items
            mTimerQueue.Add(t.AlarmDateAndTime.Ticks, t);
        }

        void InternalRemoveAlarm(Timer t, bool bRemoveFromTimerQueue)
        {
            AlarmHandle handle = t.Handle;
            IAlarmOwner obj = t.ObjectRef;

            if(obj != null)
            {
                // Remove the game object, always remove from index first
                List<AlarmHandle> list;
                if(mGameObjectIndex.TryGetValue(obj, out list))
                {
                    // The owner entry is dropped when its last handle goes, so no empty lists
                    // remain in the index.
                    if(list.Count == 1 && list[0] == handle)
                    {
                        mGameObjectIndex.Remove(obj);
                    }
                    else
                    {
                        // Removes one occurrence only, matching the one entry added per timer.
                        list.Remove(handle);
                    }
                }
            }

            // Remove the timer, always remove from time next
            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                if (timerList.Count == 1 && timerList[0] == t)
                {
                    mTimers.Remove(handle);
                }
                else
                {
                    timerList.Remove(t);
                }
            }

            // Clear out the structure so the callback doesn't fire.
            t.Clear();

            // Remove the timer from the list if we haven't successfully removed it yet
            if (bRemoveFromTimerQueue)
            {
                // Linear scan of the queue; only done when the caller has not already taken the
                // timer out.
                for (int i = 0; i < mTimerQueue.Count; i++)
                {
                    Timer t2 = mTimerQueue[i] as Timer;
                    if(t == t2)
                    {
                        mTimerQueue.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This must be called if an alarm yield (such as an interaction or listener
        /// yield) occurs in a scripttype.  The alarm callback will then be run as a
        /// one shot function.
        /// </summary>
        /// <param name="handle">The timer handle that will yield</param>

        public void AlarmWillYield(AlarmHandle handle)
        {
            // Marks every timer of the handle, so each later firing runs as a one-shot.
            if(handle == AlarmHandle.kInvalidHandle)
                return;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                if(timerList.Count > 0)
                {
                    foreach(Timer t in timerList)
                        t.YieldRequired = true;
                }
            }
        }

        /// <summary>
        /// Create a new alarm that triggers at simulation time "time+timeUnits".
        /// Note that this is *not* a time of the day alarm but rather a simulation time.
        /// </summary>
        /// <param name="time">The time to wait in the future.</param>
        /// <param name="unitOfTime">The unit to wait.</param>
        /// <param name="func">The callback to use when the event triggers</param>
        /// <param name="alarmName">Name of alarm (for debugging)</param>
        /// <param name="objectRef">Game object that owns the alarm, may be null for public alarms</param>

        public AlarmHandle AddAlarm(float time, TimeUnit unitOfTime, AlarmTimerCallback func, string alarmName, AlarmType alarmType, IAlarmOwner objectRef = null)
        {
            long ticks = SimClock.ConvertToTicks(time, unitOfTime);

            // The counter is pre-incremented, so the first handle uses 1.
            AlarmHandle handle = new AlarmHandle(mLotId, ++mAlarmCounter);
            Timer t = new Timer(ticks, func, handle, alarmName, alarmType, objectRef);
            InternalAddAlarm(t);
            return handle;
        }

        /// <summary>
        /// Create an alarm triggered at a periodic simulation period. Note that the alarm is
        /// removed if the callback function throws an exception.
        /// </summary>
        /// <param name="time">Time to when the alarm shall trigger the first time.</param>
        /// <param name="unitOfTime">Unit of previous value.</param>
        /// <param name="func">The callback</param>
        /// <param name="repeatLength">The number of timeunits that need to pass before the period repeats</param>
        /// <param name="repeatFrequency">The interval timeunit, i.e. repeating per day/hour/week/month</param>
        /// <param name="alarmName">Name of alarm (for debugging)</param>
        /// <param name="objectRef">Game object that owns the alarm, may be null for public alarms</param>
        /// <returns>An alarm handle that can be used to call RemoveAlarm()</returns>

        public AlarmHandle AddAlarmRepeating(float time, TimeUnit unitOfTime, AlarmTimerCallback func, float repeatLength, TimeUnit repeatFrequency, string alarmName, AlarmType alarmType, IAlarmOwner objectRef)
        {
            long ticks = SimClock.ConvertToTicks(time, unitOfTime);
            // At least one tick ahead, so a repeating alarm never fires in the Simulate that
            // creates it.
            ticks = Math.Max(ticks, 1);

            AlarmHandle handle = new AlarmHandle(mLotId, ++mAlarmCounter);
            Timer t = new Timer(ticks, func, repeatLength, repeatFrequency, handle, alarmName, alarmType, objectRef);
            InternalAddAlarm(t);
            return handle;
        }

        ///<summary>
        /// Create an alarm that triggers at a given hour of the day on each of the given
        /// days of the week. If all days are given, the alarm repeats daily, otherwise it
        /// repeats weekly on each given day.
        /// The hourOfDay wraps within the 24 hours of the day.
        /// </summary>
        /// <param name="hourOfDay">An event time (float from 0...24) within a day.</param>
        /// <param name="daysToTrigger">Any subset combination of days in a week.</param>
        /// <param name="func">The callback function to callback in the day</param>
        /// <param name="alarmName">The name of the alarm, ideally unique per creator.</param>
        /// <param name="objectRef">Game object that owns the alarm, may be null for public alarms</param>
        /// <returns>an AlarmHandle or invalid Handle if hourOfDay is less than 0.0f</returns>

        public AlarmHandle AddAlarmDay(float hourOfDay, DaysOfTheWeek daysToTrigger, AlarmTimerCallback func, string alarmName, AlarmType alarmType, IAlarmOwner objectRef = null)
        {
            if (hourOfDay < 0)
                return AlarmHandle.kInvalidHandle;

            // Example: 26.5 becomes 2.5. Negative hours are rejected above.
            hourOfDay = hourOfDay % 24.0f; 

            if (daysToTrigger == DaysOfTheWeek.All)
            {
                float hours = SimClock.HoursPassedOfDay;
                float delta = hourOfDay - hours;
                
                // A time already passed today moves to tomorrow. Example: now 15.0, target 9.0:
                // delta -6 becomes 18 hours.
                if(delta < 0)
                    delta += 24.0f;
                
                // Daily case: one repeating timer with a one-day period instead of seven weekly
                // timers.
                return AddAlarmRepeating(delta, TimeUnit.Hours, func, 1, TimeUnit.Days, alarmName, alarmType, objectRef);
            }

            return AddAlarmDay(true, hourOfDay, daysToTrigger, func, alarmName, alarmType, objectRef);
        }

        /// <summary>
        /// Like AddAlarmDay but this alarm will not repeat on a week basis, it triggers
        /// once on each of the specified days at the specified day time.
        /// </summary>
        /// <param name="hourOfDay">An event time (float from 0...24) within a day.</param>
        /// <param name="daysToTrigger">Any subset combination of days in a week.</param>
        /// <param name="func">The callback function to callback in the day</param>
        /// <param name="alarmName">The name of the alarm, ideally unique per creator.</param>
        /// <returns></returns>
        /// 
        public AlarmHandle AddAlarmDayNonRepeating(float hourOfDay, DaysOfTheWeek daysToTrigger, AlarmTimerCallback func, string alarmName, AlarmType alarmType, IAlarmOwner objectRef)
        {
            return AddAlarmDay(false, hourOfDay, daysToTrigger, func, alarmName, alarmType, objectRef);
        }

        AlarmHandle AddAlarmDay(bool bRepeating, float hourOfDay, DaysOfTheWeek daysToTrigger, AlarmTimerCallback func, string alarmName, AlarmType alarmType, IAlarmOwner objectRef)
        {
            // All days share one handle, so one RemoveAlarm cancels every day.
            AlarmHandle handle = new AlarmHandle(mLotId, ++mAlarmCounter);
            foreach (DaysOfTheWeek day in Enum.GetValues(typeof(DaysOfTheWeek)))
            {
                // All is a combination of days, so it is skipped to avoid a duplicate timer.
                if (day != DaysOfTheWeek.All && (daysToTrigger & day) != 0)
                {
                    long ticks = SimClock.GetTicksToNext(day);
                    ticks += SimClock.ConvertToTicks(hourOfDay, TimeUnit.Hours);

                    // if this one is today, check that it isn't immediate. 
                    if(day == SimClock.CurrentDayOfWeek)
                    {
                        // For today, the next occurrence is a week ahead; if today's hour has not
                        // yet come, take a week off to fire today. A time exactly now stays a week
                        // out.
                        long tempTicks = ticks - SimClock.ConvertToTicks(1, TimeUnit.Weeks);
                        if(tempTicks > 0)
                            ticks = tempTicks;
                    }

                    Timer t = null;
                    if (bRepeating)
                        t = new Timer(ticks, func, 1, TimeUnit.Weeks, handle, alarmName, alarmType, objectRef);
                    else
                        t = new Timer(ticks, func, handle, alarmName, alarmType, objectRef);
                    InternalAddAlarm(t);
                }
            }
            return handle;
        }

        /// <summary>
        /// Remove an alarm by handle. The AlarmHandle
        /// is the single handle value that's returned from the call to AddAlarm
        /// </summary>
        /// <param name="handle">The alarm to remove</param>

        public void RemoveAlarm(AlarmHandle handle)
        {
            if (handle == AlarmHandle.kInvalidHandle)
                return;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                // The owner index is cleaned per timer because each timer added its own copy of
                // the handle.
                foreach (Timer t in timerList)
                {
                    // Remove the object reference from the list
                    IAlarmOwner obj = t.ObjectRef;
                    if (obj != null)
                    {
                        List<AlarmHandle> list;
                        if (mGameObjectIndex.TryGetValue(obj, out list))
                        {
                            if (list.Count == 1 && list[0] == t.Handle)
                            {
                                mGameObjectIndex.Remove(obj);
                            }
                            else
                            {
                                list.Remove(t.Handle);
                            }
                        }
                    }
                    // Clear out the structure so the callback doesn't fire.
                    // Since we're removing the timer from the index, the timer does
                    // not need to be removed from the queue.
                    t.Clear();
                }

                // Remove the timer from the index.
                mTimers.Remove(handle);
            }

            // Look for and remove one-shots associated with the handle.
            if (mAlarmOneShotList != null)
            {
                // The AlarmOneShots aren't indexed by their alarm handle,
                // so the whole list is searched.
                int i = 0;
                while (i < mAlarmOneShotList.Count)
                {
                    AlarmOneShot aos = mAlarmOneShotList[i] as AlarmOneShot;
                    if (aos.Timer.Handle == handle)
                    {
                        // A one-shot that has already started is left in the list; it removes
                        // itself when it finishes.
                        if (aos.TryDestroyIfNotStarted())
                        {
                            mAlarmOneShotList.RemoveAt(i);
                            continue;
                        }
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the amount of time left before an alarm triggers
        /// </summary>
        /// <param name="handle">Alarm to check.  If multiple alarms use the same handle, the time of the first one is returned</param>
        /// <param name="timeUnit">The time unit to use for the return.</param>
        /// <returns></returns>
        public float GetTimeLeft(AlarmHandle handle, TimeUnit timeUnit) 
        {
            if (handle == AlarmHandle.kInvalidHandle)
                return 0;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {   
                if(timerList.Count > 0)
                {
                    // With several timers on one handle, only the first one is reported, not the
                    // earliest.
                    Timer t = timerList[0];
                    long time = t.AlarmDateAndTime.Ticks - SimClock.CurrentTime().Ticks;
                    if(time > 0)
                        return SimClock.ConvertFromTicks(time, timeUnit);
                    else
                        return 0;
                }
                // technically shouldn't get down here, unless the mTimers is screwed up.
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Update the time for a given alarm.  Moves every timer of the handle by the given amount.
        /// </summary>
        /// <param name="handle">The alarm to update</param>
        /// <param name="timeDelta">Positive to make it go further in the future, negative allowed if target event isn't in the past.</param>
        /// <param name="unit">Target unit to delay (or advance) by</param>

        public void UpdateAlarmTime(AlarmHandle handle, float timeDelta, TimeUnit unit)
        {
            if (handle == AlarmHandle.kInvalidHandle)
                return;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                List<Timer> newTimerList = new List<Timer>(timerList.Count);
                
                foreach (Timer tOld in timerList)
                {
                    // The clone replaces the old timer because the queue is keyed on the time it
                    // was added with; the old one is cleared and left for Simulate to drop.
                    Timer tNew = tOld.Clone();

                    // We should have the tNew
                    tOld.Clear();

                    // The delta is added to the old alarm time, not to now.
                    tNew.AlarmDateAndTime.Ticks += SimClock.ConvertToTicks(timeDelta, unit);

                    // Put the timer back in queue.
                    mTimerQueue.Add(tNew.AlarmDateAndTime.Ticks, tNew);

                    // The alarm time has been delayed.
                    newTimerList.Add(tNew);
                }

                // Save new timer list.
                mTimers[handle] = newTimerList;
            }
        }

        /// <summary>
        /// Set a new alarm time instead of moving the original trigger time by a given amount.
        /// </summary>
        /// <param name="handle">Alarm handle to update (only the first timer is updated)</param>
        /// <param name="newTime">New forward time value to move the alarm to</param>
        /// <param name="unitOfTime">Time unit for newTime.</param>

        public void SetNewAlarmTime(AlarmHandle handle, float newTime, TimeUnit unitOfTime)
        {
            if (handle == AlarmHandle.kInvalidHandle)
                return;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                // fix our timer, only of course, the first one, since we only ever return the first one
                Timer tOld = timerList[0];
                Timer tNew = tOld.Clone();

                // We should have the tNew
                tOld.Clear();

                // The new time counts from now, not from the old alarm time.
                tNew.AlarmDateAndTime.Ticks = SimClock.CurrentTime().Ticks + SimClock.ConvertToTicks(newTime, unitOfTime);

                // Put the timer back in queue.
                mTimerQueue.Add(tNew.AlarmDateAndTime.Ticks, tNew);

                // replace the timer in our list
                timerList[0] =  tNew;
            }
        }

        /// <summary>
        /// Executes the alarms whose time has passed
        /// </summary>
        public void Simulate()
        {
           
            DateAndTime thisTime = SimClock.CurrentTime();
            while(mTimerQueue.Count > 0)
            {
                Timer t = mTimerQueue[0] as Timer;

                // Cleared timers stay in the queue after removal; this is where they are finally
                // dropped. The queue is never searched when a handle is removed by RemoveAlarm.
                if (t.Cleared)
                {
                    mTimerQueue.RemoveAt(0);
                    continue;
                }

                // A timer with no callback is dropped whatever its time, even if it is not yet
                // due.
                if(t.CallBack == null)
                {
                    InternalRemoveAlarm(t, false);
                    // remove the timer too
                    mTimerQueue.RemoveAt(0);
                    continue;
                }

                // Alarms due exactly at the current time are left for a later Simulate; only
                // strictly past times fire.
                if(t.AlarmDateAndTime.CompareTo(thisTime) >= 0)
                    break;

                // The timer leaves the queue before any further work, so removal paths below pass
                // false and never scan the queue for it.
                mTimerQueue.RemoveAt(0);

                // See if the target object has been phased out. This is important because this is how we
                // clean up alarms from central timer for scriptinstances.
                ScriptObject scriptObject = t.CallBack.Target as ScriptObject;
                // A callback whose script object has lost its proxy belongs to a phased-out script
                // instance, so the alarm is removed without firing.
                if (scriptObject != null && scriptObject.Proxy == null)
                {
                    InternalRemoveAlarm(t, false);
                    continue;
                }

                // Copy off some data so we can possibly change the timer prior to invoking the callback
                AlarmTimerCallback callback = t.CallBack;
                bool yieldRequired = t.YieldRequired;
                bool repeating = t.Repeating;

                if (repeating)
                {
                    // Setup alarm timer before we callback so removing the alarm within the callback works ok
                    long ticks = SimClock.ConvertToTicks(t.RepeatLength, t.UnitOfTime);
                    long ticksToAdd = t.AlarmDateAndTime.Ticks + ticks;

                    // Deal with the case where Ticks has advanced so much that it added
                    // a phantom alarm in the past!!!  Take it out and put it back in the
                    // alarm queue at the *current* time!!!
                    // e.g. happens if the sim sleeps for a long time
                    while (ticksToAdd < thisTime.Ticks)
                    {
                        ticksToAdd += ticks;
                    }

                    t.AlarmDateAndTime = new DateAndTime(ticksToAdd);
                    mTimerQueue.Add(t.AlarmDateAndTime.Ticks, t);
                }
                else
                {
                    InternalRemoveAlarm(t, false);
                }                

                // Run the callback...
                if (callback != null)
                {
                    try
                    {
                        if (yieldRequired)
                            InvokeYieldingAlarm(t, callback);
                        else
                            callback();
                    }
                    catch (ResetException)
                    {
                        // Reset exceptions must reach the caller so the reset unwinds; all other
                        // exceptions are swallowed here.
                        throw;
                    }
                    catch (Exception)
                    {
                        // A failing repeating alarm is removed so it doesn't keep failing
                        if (repeating)
                            InternalRemoveAlarm(t, true);
                    }
                }
            }
        }

        // This is used when the alarm needs a timeslice.
        private void InvokeYieldingAlarm(Timer timer, AlarmTimerCallback callback)
        {
            AlarmOneShot aos = new AlarmOneShot(this, timer, callback);
            Simulator.AddObject(aos);
            if (mAlarmOneShotList == null)
                mAlarmOneShotList = new List<AlarmOneShot>();
            mAlarmOneShotList.Add(aos);
        }

        /// <summary>
        /// Called when an object is being reset (named for backwards compatibility)
        /// Timers that are to be deleted on reset are cleared, the other Timers of the
        /// object are kept.
        /// </summary>
        /// <param name="gameObject">Game object being reset</param>

        public void OnReset(GameObject gameObject)
        {
            List<AlarmHandle> handleList;
            if(mGameObjectIndex.TryGetValue(gameObject, out handleList))
            {
                List<AlarmHandle> newList = new List<AlarmHandle>(handleList.Count);

                foreach(AlarmHandle handle in handleList)
                {
                    List<Timer> timerList;
                    if (mTimers.TryGetValue(handle, out timerList))
                    {
                        List<Timer> newTimerList = new List<Timer>(timerList.Count);

                        // Timers kept on reset stay in the queue unchanged; the cleared ones are
                        // dropped later by Simulate.
                        for (int i = 0, n = timerList.Count; i < n; i++)
                        {
                            Timer t = timerList[i];

                            if (t.DeletedOnReset)
                            {
                                if(t.YieldRequired)
                                    // null out one shot function for the alarm mYieldRequired, so it isn't run
                                    RemoveOneShotIfNeeded(t);
                                t.Clear();
                            }
                            else
                            {
                                newTimerList.Add(t);
                            }
                        }

                        // Handles with no remaining timers are removed from both indices.
                        if(newTimerList.Count > 0)
                        {	
                            newTimerList.TrimExcess();
                            mTimers[handle] = newTimerList;
                            newList.Add(handle);
                        }
                        else
                        {
                            mTimers.Remove(handle);
                        }
                    }
                }

                if(newList.Count > 0)
                {
                    newList.TrimExcess();
                    mGameObjectIndex[gameObject] = newList;
                }
                else
                {
                    mGameObjectIndex.Remove(gameObject);
                }
            }
        }

        /// <summary>
        /// Called when a game object has been destroyed
        /// </summary>
        /// <param name="gameObject">Game object being destroyed</param>

        public void OnDispose(IAlarmOwner gameObject)
        {
            List<AlarmHandle> handleList;
            if (mGameObjectIndex.TryGetValue(gameObject, out handleList))
            {
                foreach (AlarmHandle handle in handleList)
                {
                    List<Timer> timerList;
                    if (mTimers.TryGetValue(handle, out timerList))
                    {
                        foreach (Timer t in timerList)
                        {
                            // A pending yielded callback is destroyed so it does not run after its
                            // owner is gone.
                            if(t.YieldRequired)
                                RemoveOneShotIfNeeded(t);
                            t.Clear();
                        }

                        mTimers.Remove(handle);
                    }
                }
                mGameObjectIndex.Remove(gameObject);
            }
        }

        private void RemoveOneShotIfNeeded(Timer t)
        {
            // unhook the one shot
            if (mAlarmOneShotList != null)
            {
                int i = 0;
                // Stops at the first match, so at most one one-shot is removed per timer.
                foreach(AlarmOneShot aos in mAlarmOneShotList)
                {
                    if (aos.Timer == t)
                    {
                        aos.Destroy();
                        mAlarmOneShotList.RemoveAt(i);
                        break;
                    }
                    else
                        i++;
                }
            }
        }

        /// <summary>
        /// Called when alarm manager is being destroyed.  Do clean up here.
        /// </summary>

        public void Dispose()
        {
            if (mAlarmOneShotList != null)
            {
                // Get rid of any yielded callbacks so the objects that own the callback
                // can do their Dispose() normally.
                foreach (AlarmOneShot callback in mAlarmOneShotList)
                {
                    callback.Destroy();
                }
                // Set to null so a one-shot finishing later skips its removal from the list.
                mAlarmOneShotList = null;
            }
        }

        public void MoveAlarms(GameObject gameObject, Lot lot)
        {
            // Move lot based alarms from one alarm manager to another
            // just swap the alarms from the list from old lot to new lot

            // Don't move sim alarms to lot alarms
            if (gameObject is Sim)
                return;

            AlarmManager objectAlarmManager;
            
            if (lot != null)
                objectAlarmManager = lot.AlarmManager;
            else 
                objectAlarmManager = sWorldAlarmManager;

            if (objectAlarmManager == this)
                return;

            List<AlarmHandle> handleList;
            if (mGameObjectIndex.TryGetValue(gameObject, out handleList))
            {
                foreach (AlarmHandle handle in handleList)
                {
                    List<Timer> timerList;
                    if (mTimers.TryGetValue(handle, out timerList))
                    {
                        foreach (Timer t in timerList)
                        {
                            // Clones go into the target manager, which indexes them under the same
                            // handle; the originals are cleared here.
                            Timer newTimer = t.Clone();
                            objectAlarmManager.InternalAddAlarm(newTimer);

                            t.Clear();
                        }

                        mTimers.Remove(handle); // Need to make a new list in the new objectAlarmManager
                    }
                }
                mGameObjectIndex.Remove(gameObject);
            }
        }

        /// <summary>
        /// Set the alarm type to use in the manager
        /// </summary>
        /// <param name="Handle">Alarm Handle</param>
        /// <param name="type">Type to set to</param>
        /// <returns>True if set, false if the alarm doesn't exist</returns>

        public bool SetAlarmType(AlarmHandle handle, AlarmType type)
        {
            if (handle == AlarmHandle.kInvalidHandle)
                return false;

            List<Timer> timerList;
            if (mTimers.TryGetValue(handle, out timerList))
            {
                foreach (Timer t in timerList)
                    t.MyAlarmType = type;

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return "Timer List Length: " + mTimerQueue.Count;
        }

        [Conditional("VERIFY_CONSISTENCY")]
        void VerifyConsistency()
        {
            foreach(Timer t in mTimerQueue)
            {
                if (t.Cleared)
                    continue;

                // Check index consistency
                List<Timer> timerList;
                if(mTimers.TryGetValue(t.Handle, out timerList))
                {
                    timerList.Contains(t);
                }

                List<AlarmHandle> handleList;
                if(t.ObjectRef != null && mGameObjectIndex.TryGetValue(t.ObjectRef, out handleList))
                {
                    handleList.Contains(t.Handle);
                }
            }			
        }

        /// <summary>
        /// Rebuilds both indices from the queue, skipping cleared timers, so every live queued
        /// timer has one entry per index.
        /// </summary>
        void RebuildIndices()
        {
            mGameObjectIndex.Clear();
            mTimers.Clear();

            foreach(Timer t in mTimerQueue)
            {
                if(t.Cleared)
                    continue;

                List<Timer> timerList;
                if(!mTimers.TryGetValue(t.Handle, out timerList))
                {
                    timerList = new List<Timer>();
                    mTimers.Add(t.Handle, timerList);
                }
                timerList.Add(t);

                if(t.ObjectRef != null)
                {
                    List<AlarmHandle> handleList;
                    if(!mGameObjectIndex.TryGetValue(t.ObjectRef, out handleList))
                    {
                        handleList = new List<AlarmHandle>();
                        mGameObjectIndex.Add(t.ObjectRef, handleList);
                    }
                    handleList.Add(t.Handle);
                }

            }	
        }

        #region Persistance Code

        private static byte[] DumpGlobalAlarmManager()
        {
            return Global.DebugDump();
        }

        byte[] DebugDump()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter br = new BinaryWriter(mem);

            br.Write(SimClock.CurrentTicks);
            br.Write(mTimers.Count);            

            foreach (KeyValuePair<AlarmHandle, List<Timer>> kvp in mTimers)
            {
                kvp.Key.DebugDump(br);
                br.Write(kvp.Value.Count);

                foreach (Timer t in kvp.Value)
                {
                    br.Write(t.AlarmDateAndTime.Ticks);

                    byte[] utf8Bytes = null;
                    if (utf8Bytes == null)
                        br.Write((UInt16)0);
                    else
                    {
                        br.Write((UInt16)utf8Bytes.Length);
                        br.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }

                    string name = t.CallBack == null ? string.Empty : string.Format("{0} -> {1}", t.CallBack.Target, t.CallBack.Method);
                    utf8Bytes = System.Text.Encoding.UTF8.GetBytes(name);
                    if (utf8Bytes == null)
                        br.Write((UInt16)0);
                    else
                    {
                        br.Write((UInt16)utf8Bytes.Length);
                        br.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }

                    string timerType = t.MyAlarmType.ToString();
                    utf8Bytes = System.Text.Encoding.UTF8.GetBytes(timerType);
                    if (utf8Bytes == null)
                        br.Write((UInt16)0);
                    else
                    {
                        br.Write((UInt16)utf8Bytes.Length);
                        br.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }

                    br.Write(t.Persisted);
                    br.Write(t.Repeating);

                    if (t.Repeating)
                        br.Write(t.RepeatLength);

                    string unitOfTime = t.UnitOfTime.ToString();
                    utf8Bytes = System.Text.Encoding.UTF8.GetBytes(unitOfTime);
                    if (utf8Bytes == null)
                        br.Write((UInt16)0);
                    else
                    {
                        br.Write((UInt16)utf8Bytes.Length);
                        br.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }
                }
            }

            br.Flush();

            byte[] res = new byte[mem.Length];
            Array.Copy(mem.GetBuffer(), res, mem.Length);
            return res;
        }


        public void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            int start = reader.Position;

            Int32 ver = reader.ReadInt32();

            ListSorted<Timer> loadedTimers = new ListSorted<Timer>();
            // Version 0 saves have no leading version and counter; case 0 below rewinds and reads
            // the list from the start.
            if (ver > 0)
            {
                mAlarmCounter = reader.ReadUInt32();
                loadedTimers = (ListSorted<Timer>)persistReader.ReadField(typeof(ListSorted<Timer>));
            }

            // Steps run for every version from the saved one up to the current one, so each
            // conversion applies once, in order.
            for (int i = ver; i < sPersistanceVersionNumber; i++)
            {
                switch (i)
                {
                    case 0:
                        //initial version
                        reader.Position = start;	// Reset position to where we started to read this field
                        loadedTimers = (ListSorted<Timer>)persistReader.ReadField(typeof(ListSorted<Timer>));
                        break;
                    case 1:
                    case 2:
                        // Saves from versions 1 and 2 drop timers owned by LightGameObject
                        // objects; this also drops every timer with no owner.
                        PurgeClassTimers(loadedTimers, typeof(LightGameObject));
                        break;
                }
            }
            
            // Loaded timers with no callback are not added to the queue.
            foreach(Timer t in loadedTimers)
            {
                if (t.CallBack != null)
                {
                    InternalAddAlarm(t);
                }                
            }

            // InternalAddAlarm has already filled the indices; this rebuild replaces them so each
            // live timer appears only once.
            RebuildIndices();
        }

        void PurgeClassTimers(ListSorted<Timer> loadedTimers, Type type)
        {
            if (type == null)
                return;

            mAlarmsRead += loadedTimers.Count;

            for(int i = 0; i < loadedTimers.Count;)
            {
                Timer t = loadedTimers[i];

				Type timerType = null;
				IAlarmOwner o = t.ObjectRef;
				if (o != null) 
				{
					timerType = o.GetType();
				} 
				else 
				{
					mNullObjectRefs++;
					loadedTimers.RemoveAt(i);
					continue;
				}

                // timerType might be null if the timer had a null ObjectRef
                if(timerType != null && Reflection.IsTypeAssignableFrom(type, timerType)) 
					loadedTimers.RemoveAt(i);
				else
                i++;
            }
        }

        [Conditional("EVVAZO")]
        [Conditional("EVVAZORELEASE")]
        void PurgeNamedTimers(ListSorted<Timer> loadedTimers, params string[] names)
        {
            for (int i = 0; i < loadedTimers.Count;)
            {
                bool removeMe = false;
                Timer t = loadedTimers[i];

                if(removeMe)
                {
                    loadedTimers.RemoveAt(i);
                    mNamedTimersRemoved++;
                }
                else
                    i++;
            }
        }

        public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            writer.Write(sPersistanceVersionNumber);
            writer.Write(mAlarmCounter);
            ListSorted<Timer> timerList = new ListSorted<Timer>();
            foreach (Timer t in mTimerQueue)
            {
                // Only persisted, live timers are saved; cleared timers have no callback and are
                // skipped.
                if (t.Persisted && t.CallBack != null)
                    timerList.Add(t);
            }
            persistWriter.WriteField(timerList, typeof(ListSorted<Timer>));
        }

        public static void FixLoadAlarms(long ticksToAdd)
        {
            foreach (Lot lot in LotManager.AllLots)
            {
                lot.AlarmManager.InternalFixLoadAlarms(ticksToAdd);
            }
        }

        // Moves the alarms that are due before the given time to it, keeping repeating alarms on their period.
        void InternalFixLoadAlarms(long ticksToAdd)
        {
            while (mTimerQueue.Count > 0)
            {
                Timer t = mTimerQueue[0] as Timer;
                // The queue is ordered by time, so the loop stops at the first timer not due
                // before the target.
                if (t.AlarmDateAndTime.Ticks >= ticksToAdd)
                    break;

                mTimerQueue.RemoveAt(0);

                long newTicks = ticksToAdd;
                if (t.Repeating)
                {
                    long period = SimClock.ConvertToTicks(t.RepeatLength, t.UnitOfTime);
                    // Number of whole periods needed to land strictly after ticksToAdd. Example:
                    // alarm at 100, period 30, target 200: (200-100)/30+1 = 4, so the new time is
                    // 100+120 = 220. An alarm exactly on a period boundary still moves one full
                    // period past the target.
                    long periods = (ticksToAdd - t.AlarmDateAndTime.Ticks) / period + 1;
                    newTicks = t.AlarmDateAndTime.Ticks + period * periods;
                }

                t.AlarmDateAndTime.Ticks = newTicks;
                // The timer is requeued at its new time, so the loop keeps reading the front in
                // order.
                mTimerQueue.Add(newTicks, t);
            }
        }

        #endregion
    }
}
