/*
 * Schedules one daily material change on a rabbit hole. The constructor registers an alarm for
 * every day at mTime, and the alarm calls ChangeVisualState. That method sets a material built
 * from mMaterialName and the hole's suffix, then runs the hole's custom effects. The alarm is
 * NeverPersisted, so RestoreAlarm exists to replace it with a new one. CompareTo orders changes by
 * time so a list can be sorted by time of day.
 */
using System;
using System.Linq;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    [Persistable]
    public class VisualStateChange : IComparable<VisualStateChange>
    {
        string mName;
        float mTime;
        AlarmHandle mHandle;
        string mMaterialName;
        RabbitHole mRabbitHole;

        public float Time { 
            get{ return mTime; }
        }

        public AlarmHandle Handle { 
            get{ return mHandle; }
        }

        public VisualStateChange(RabbitHole hole, string materialName, float cTime, string alarmString)
        {
            mRabbitHole = hole;
            mMaterialName = materialName;
            mTime = cTime;
            mName = alarmString;
            mHandle = hole.AddAlarmDay(mTime, DaysOfTheWeek.All, new AlarmTimerCallback(ChangeVisualState), mName, AlarmType.NeverPersisted);
        }

        private VisualStateChange()
        {
        }

        public void ChangeVisualState()
        {
            string suffix = mRabbitHole.VisualStateSuffix();
            // "Default" combined with a non-empty suffix uses the suffix alone. For example, with
            // suffix "Foo", "Default" gives "Foo" while "Night" gives "NightFoo". With an empty
            // suffix, "Default" stays "Default".
            if (mMaterialName == (string)"Default" && !String.IsNullOrEmpty(suffix))
            {
                mRabbitHole.SetMaterial(suffix);
            }
            else
            {
                mRabbitHole.SetMaterial(mMaterialName + suffix);
            }
            // Effects receive the bare material name, without the suffix.
            mRabbitHole.DoCustomStateChangeEffects(mMaterialName);
        }

        public void RestoreAlarm()
        {
            if (mHandle != AlarmHandle.kInvalidHandle)
            {
                mRabbitHole.RemoveAlarm(mHandle);
            }

            // The new alarm's handle is stored so later removal targets the live alarm.
            mHandle = mRabbitHole.AddAlarmDay(mTime, DaysOfTheWeek.All, new AlarmTimerCallback(ChangeVisualState), mName, AlarmType.NeverPersisted);
        }

        public int CompareTo(VisualStateChange other)
        {
            // Ascending by mTime, so earlier times sort first.
            return this.mTime.CompareTo(other.mTime);
        }

        public void Dispose()
        {
            // The alarm is removed, but mHandle still holds the old value.
            mRabbitHole.RemoveAlarm(mHandle);
        }

    }
}
