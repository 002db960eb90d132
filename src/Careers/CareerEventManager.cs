/*
 * Schedules and runs the daily random events of one career for the Sim who holds it. RollForEvent
 * runs at most once per day. It filters Events down to those currently available, schedules the
 * sure-shot event if it is available, and then picks at most one other event by weighted chance.
 * Each pick is scheduled as a persisted alarm on the Sim. The alarm callbacks run their event only
 * while the Sim is at the career's work location. ClearEventManagerAtEndOfDay removes the alarms,
 * notifies the events and reopens the daily roll. After a load, OnLoadFixup rebuilds the
 * unpersisted event references from Career and the static sAllEvents table.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Careers
{
    [Persistable]
    public class CareerEventManager
    {
        public Career Career;

        /// <summary>
        /// Not persisted. This is a copy of the career's event list, rebuilt by the constructor and
        /// by OnLoadFixup.
        /// </summary>
        [Persistable(false)]
        public List<Career.EventDaily> Events;

        [Persistable(false)]
        private Career.EventDaily SureShotEvent;

        [Persistable(false)]
        private Career.EventDaily mSelectedEvent;

        private Career.CareerEventType mSelectedEventGuid;

        private AlarmHandle mAlarmHandle;

        public AlarmHandle SureShotEventAlarmHandle;

        /// <summary>
        /// Set by RollForEvent and cleared only by ClearEventManagerAtEndOfDay, so a second roll on
        /// the same day returns early.
        /// </summary>
        private bool mEventRolledToday;

        private Career.EventDaily SelectedEvent
        {
            get { return mSelectedEvent; }
            // Assign through this setter rather than the field, so that mSelectedEventGuid stays
            // in step and the selection survives a save and load.
            set
            {
                mSelectedEvent = value;
                if (value != null)
                {
                    mSelectedEventGuid = mSelectedEvent.EventType;
                }
                else
                {
                    mSelectedEventGuid = Career.CareerEventType.None;
                }
            }
        }

        private CareerEventManager()
        {
        }

        public CareerEventManager(Career career)
        {
            this.Events = new List<Career.EventDaily>(career.CareerEventList);
            this.SureShotEvent = career.SureShotEvent;
            this.Career = career;
        }

        /// <summary>
        /// Returns false, and restores nothing, when no Career is attached. The selected event is
        /// recovered from its saved type; a type missing from sAllEvents leaves mSelectedEvent
        /// null.
        /// </summary>
        public bool OnLoadFixup()
        {
            if (this.Career != null)
            {
                this.Events = new List<Career.EventDaily>(this.Career.CareerEventList);
                if (mSelectedEventGuid != Career.CareerEventType.None)
                {
                    CareerEventManager.sAllEvents.TryGetValue(mSelectedEventGuid, out mSelectedEvent);
                }
                this.SureShotEvent = this.Career.SureShotEvent;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing at all when the Sim is not instantiated, so alarms and selections stay in
        /// place in that case.
        /// </summary>
        public void CancelAllActiveEvents()
        {
            Sim createdSim = this.Career.OwnerDescription.CreatedSim;
            if (createdSim != null)
            {
                if (this.SelectedEvent != null)
                {
                    createdSim.RemoveAlarm(this.mAlarmHandle);
                    this.mAlarmHandle = AlarmHandle.kInvalidHandle;
                    this.SelectedEvent = null;
                }
                if (this.SureShotEvent != null)
                {
                    createdSim.RemoveAlarm(this.SureShotEventAlarmHandle);
                    this.SureShotEventAlarmHandle = AlarmHandle.kInvalidHandle;
                    this.SureShotEvent = null;
                }
            }
        }

        public void RollForEvent()
        {
            Sim createdSim = this.Career.OwnerDescription.CreatedSim;
            if (createdSim == null)
            {
                return;
            }
            // An unselectable Sim returns before the flag is set, so it can still roll later the
            // same day.
            if (this.mEventRolledToday || !createdSim.IsSelectable)
            {
                return;
            }
            this.mEventRolledToday = true;
            // The sure-shot event is scheduled apart from the weighted roll below and does not
            // count toward it.
            if (this.SureShotEvent != null && this.SureShotEvent.IsAvailable(this.Career))
            {
                // A negative time until the event is clamped to zero, which schedules the alarm to
                // fire at once.
                float timeUntilEvent = Math.Max(0f, this.SureShotEvent.GetTimeUntilEvent(this.Career));
                this.SureShotEventAlarmHandle = createdSim.AddAlarm(timeUntilEvent, TimeUnit.Hours, new AlarmTimerCallback(this.SureShotEventDelegate), "SureShotCareerEventAlarm", AlarmType.AlwaysPersisted);
            }
            // Becomes true if any available event is an opportunity event; it decides whether the
            // last career opportunity is cleared below.
            bool flag = false;
            List<Career.EventDaily> list = new List<Career.EventDaily>();
            foreach (Career.EventDaily current in this.Events)
            {
                if (current.IsAvailable(this.Career))
                {
                    if (current is Career.EventOpportunity)
                    {
                        flag = true;
                    }
                    list.Add(current);
                }
            }
            // With nothing available, the method returns before the last career opportunity is
            // cleared.
            if (list.Count == 0)
            {
                return;
            }
            // num is the sum of all likelihoods, and num2 is the product of (1 − likelihood), the
            // chance that no event happens. For likelihoods 0.2 and 0.5: num = 0.7 and num2 = 0.8
            // × 0.5 = 0.4, so 40% of rolls produce no event.
            float num = 0f;
            float num2 = 1f;
            foreach (Career.EventDaily current2 in list)
            {
                float num3 = current2.Likelihood(this.Career);
                num += num3;
                num2 *= 1f - num3;
            }
            // The Sim's last career opportunity is cleared only when none of today's available
            // events is an opportunity.
            if (!flag && createdSim.OpportunityManager != null)
            {
                createdSim.OpportunityManager.ClearLastOpportunity(OpportunityCategory.Career);
            }
            if (RandomUtil.GetFloat(1f) < num2)
            {
                return;
            }
            // Cumulative pick over [0, num]. With the weights above, a draw of 0.2 or less selects
            // the first event, and anything above selects the second.
            float floatMax = RandomUtil.GetFloat(num);
            float num4 = 0f;
            foreach (Career.EventDaily current3 in list)
            {
                num4 += current3.Likelihood(this.Career);
                if (floatMax <= num4)
                {
                    float timeUntilEvent2 = Math.Max(0f, current3.GetTimeUntilEvent(this.Career));
                    this.SelectedEvent = current3;
                    this.mAlarmHandle = createdSim.AddAlarm(timeUntilEvent2, TimeUnit.Hours, new AlarmTimerCallback(this.RunEventDelegate), "CareerEventManager?", AlarmType.AlwaysPersisted);
                    createdSim.AlarmWillYield(this.mAlarmHandle);
                    return;
                }
            }
        }

        /// <summary>
        /// Both alarms are removed even if they were never set. Each event is then given its
        /// end-of-day call, but only the selected event is cleared; the sure-shot reference stays.
        /// </summary>
        public void ClearEventManagerAtEndOfDay()
        {
            if (this.Career.OwnerDescription.CreatedSim != null)
            {
                this.Career.OwnerDescription.CreatedSim.RemoveAlarm(this.mAlarmHandle);
                this.Career.OwnerDescription.CreatedSim.RemoveAlarm(this.SureShotEventAlarmHandle);
            }
            if (this.mSelectedEvent != null)
            {
                this.mSelectedEvent.OnEndOfDay(this.Career);
            }
            if (this.SureShotEvent != null)
            {
                this.SureShotEvent.OnEndOfDay(this.Career);
            }
            this.SelectedEvent = null;
            this.mEventRolledToday = false;
        }

        /// <summary>
        /// When the Sim is not at work at the right place, the selection is dropped, so the
        /// end-of-day call skips its OnEndOfDay.
        /// </summary>
        private void RunEventDelegate()
        {
            if (this.SelectedEvent != null && this.IsValidToTriggerCareerEvent())
            {
                this.SelectedEvent.RunEvent(this.Career);
                return;
            }
            this.SelectedEvent = null;
        }

        /// <summary>
        /// Unlike RunEventDelegate, this keeps SureShotEvent when the location check fails.
        /// </summary>
        public void SureShotEventDelegate()
        {
            if (this.SureShotEvent != null && this.IsValidToTriggerCareerEvent())
            {
                this.SureShotEvent.RunEvent(this.Career);
            }
        }

        /// <summary>
        /// True only when the career reports being at work and the Sim's current rabbit hole is the
        /// proxy of the career location's owner; a missing description or Sim gives false.
        /// </summary>
        private bool IsValidToTriggerCareerEvent()
        {
            SimDescription ownerDescription = this.Career.OwnerDescription;
            if (ownerDescription != null)
            {
                Sim createdSim = ownerDescription.CreatedSim;
                if (createdSim != null)
                {
                    return this.Career.IsAtWork && this.Career.CareerLoc.Owner.RabbitHoleProxy == createdSim.RabbitHoleCurrent;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns at the first available opportunity event and ignores likelihoods.
        /// </summary>
        public bool HasAvailableOpportunityEvent()
        {
            using (List<Career.EventDaily>.Enumerator enumerator = this.Events.GetEnumerator())
            {
                Career.EventDaily current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current is Career.EventOpportunity && current.IsAvailable(this.Career))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks uniformly among available opportunity events, without weighting by Likelihood;
        /// returns null when there are none.
        /// </summary>
        public Career.EventDaily GetRandomOpportunityEvent()
        {
            List<Career.EventDaily> list = new List<Career.EventDaily>();
            foreach (Career.EventDaily current in this.Events)
            {
                if (current is Career.EventOpportunity && current.IsAvailable(this.Career))
                {
                    list.Add(current);
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<Career.EventDaily>(list);
            }
            return null;
        }

        /// <summary>
        /// Mirror of HasAvailableOpportunityEvent for events that are not opportunities.
        /// </summary>
        public bool HasAvailableCareerEvent()
        {
            using (List<Career.EventDaily>.Enumerator enumerator = this.Events.GetEnumerator())
            {
                Career.EventDaily current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (!(current is Career.EventOpportunity) && current.IsAvailable(this.Career))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uniform pick among available non-opportunity events; returns null when there are none.
        /// </summary>
        public Career.EventDaily GetRandomCareerEvent()
        {
            List<Career.EventDaily> list = new List<Career.EventDaily>();
            foreach (Career.EventDaily current in this.Events)
            {
                if (!(current is Career.EventOpportunity) && current.IsAvailable(this.Career))
                {
                    list.Add(current);
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<Career.EventDaily>(list);
            }
            return null;
        }

        /// <summary>
        /// Runs every available non-opportunity event immediately. There is no alarm, no location
        /// check and no daily flag.
        /// </summary>
        public void RunAllEligibleEvents()
        {
            foreach (Career.EventDaily current in this.Events)
            {
                if (!(current is Career.EventOpportunity) && current.IsAvailable(this.Career))
                {
                    current.RunEvent(this.Career);
                }
            }
        }

        /// <summary>
        /// Static table keyed by event type, shared by all managers and not persisted. OnLoadFixup
        /// can only restore a selection whose type is present here.
        /// </summary>
        [Persistable(false)]
        public static Dictionary<Career.CareerEventType, Career.EventDaily> sAllEvents = new Dictionary<Career.CareerEventType, Career.EventDaily>();
    }
}
