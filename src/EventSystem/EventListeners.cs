/*
 * Listeners that count or total incoming events and run a stored delegate once a goal is reached,
 * plus the record that saves their progress. CountListener counts down from a positive count. Its
 * subclasses filter which events count: distinct targets, a fixed set of targets, or a matching
 * Guid. TotaledListener subtracts each IncrementalEvent's increment from a remaining amount, and
 * PartyListener passes on lot events from party guests. Each counted step calls
 * OpportunityTrackerModel.FireOpportunitiesChanged. Progress is carried through save and load by
 * StoreState/RestoreState into an EventListenerExportInfo, which ExportContent/ImportContent
 * stream as keyed properties.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.TimeTravel;

namespace Sims3.Gameplay.EventSystem
{
    /// <summary>
    /// One record type serves every listener, and each fills only the fields it uses: CountListener
    /// puts its remaining count in Guid, and TotaledListener puts its remaining amount in
    /// Remaining.
    /// </summary>
    [Persistable]
    public class EventListenerExportInfo : IExportableContent
    {
        /// <summary>
        /// Property keys that tag each field in the stream; export and import must use the same key
        /// for a field or its value is not found on load.
        /// </summary>
        private const uint kIsCompleted = 0x8e2fd35;
        private const uint kGuid = 0x8e2fd4b;
        private const uint kRemaining = 0x8e2fd51;
        private const uint kGuidList = 0x8e2fd63;
        public bool IsCompleted = false;
        /// <summary>
        /// Also holds CountListener's remaining count as a ulong, not only an object id.
        /// </summary>
        public ulong Guid = 0;
        public float Remaining = 0;
        public List<ObjectGuid> GuidList = new List<ObjectGuid>();

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
            IPropertyStreamWriter writer)
        {
            writer.WriteBool(kIsCompleted, IsCompleted);
            writer.WriteUint64(kGuid, Guid);
            writer.WriteFloat(kRemaining, Remaining);
            // ObjectGuid values are flattened to their raw ulong values because the writer takes a
            // ulong array.
            ulong[] guidsArray = new ulong[GuidList.Count];

            for (int i = 0; i < GuidList.Count; i++)
            {
                guidsArray[i] = GuidList[i].Value;
            }

            writer.WriteUint64(kGuidList, guidsArray);

            // Returns true unconditionally once all four properties are written.
            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
            IPropertyStreamReader reader)
        {
            // A property that is absent from the stream falls back to the given default: false, 0
            // and 0.
            reader.ReadBool(kIsCompleted, out IsCompleted, false);
            reader.ReadUint64(kGuid, out Guid, 0);
            reader.ReadFloat(kRemaining, out Remaining, 0);
            ulong[] loadedGuids;
            reader.ReadUint64(kGuidList, out loadedGuids);
            // Loaded ids are appended, so any entries already in GuidList stay in front of them.
            foreach (ulong guidValue in loadedGuids)
            {
                GuidList.Add(new ObjectGuid(guidValue));
            }

            return true;
        }
    }

    /// <summary>
    /// Runs its delegate after a set number of events. mCount counts down from mTotal, and mTotal
    /// stays at the constructed count.
    /// </summary>
    public class CountListener : DelegateListener
    {
        protected int mTotal;
        protected int mCount;
        protected bool mRunDelegateEveryEvent;

        protected CountListener()
        {
        }

        public CountListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, int count, bool runEverytime)
            : base(id, d, s, target)
        {
            // A count of zero or less throws ArgumentException, so mTotal is at least 1.
            if (count <= 0)
            {
                throw new ArgumentException("Constructing a CountListener with a non positive count");
            }

            mCount = count;
            mTotal = count;
            mRunDelegateEveryEvent = runEverytime;
        }

        /// <summary>
        /// Every call decrements mCount. With a count of 3 and runEverytime false, the first two
        /// events return Keep and the third returns the delegate's result. Later events push mCount
        /// below zero and do not run the delegate again, because the test is for exactly 0.
        /// </summary>
        public override ListenerAction ProcessEvent(Event e) 
        {
            mCount--;
            // The tracker is notified on every counted event, whether or not the delegate runs.
            OpportunityTrackerModel.FireOpportunitiesChanged();

            if (mRunDelegateEveryEvent || mCount == 0)
            {
                return mProcessEvent(e);
            }

            return ListenerAction.Keep;
        }

        public override bool StoreState(EventListenerExportInfo info)
        {
            bool retVal = base.StoreState(info);
            // The remaining count is cast into the Guid slot and cast back to int on restore.
            // mTotal is not stored here.
            info.Guid = (ulong)mCount;
            return retVal;
        }

        public override bool RestoreState(EventListenerExportInfo info)
        {
            bool retVal = base.RestoreState(info);
            mCount = (int)info.Guid;
            return retVal;
        }

        public int Count
        {
            get
            {
                // Progress made so far: a total of 5 with 2 remaining reports 3.
                return mTotal - mCount;
            }
        }

        public int Total
        {
            get
            {
                return mTotal;
            }
        }

        public override string ToString()
        {
            return base.ToString() + " " + Count + "/" + mTotal;
        }
    }

    /// <summary>
    /// Counts one event per distinct target object. Events with no target, or with a target already
    /// seen, return Keep without counting.
    /// </summary>
    public class CountListenerDistinct : CountListener
    {
        List<ObjectGuid> mGuids = new List<ObjectGuid>();

        protected CountListenerDistinct()
        {
        }

        /// <summary>
        /// Passes no target object and sets runEverytime to false, so the delegate runs once, when
        /// the count is reached.
        /// </summary>
        public CountListenerDistinct(EventTypeId id, ProcessEventDelegate d, ScriptObject s, int count)
            : base(id, d, s, null, count, false)
        {
        }

        public override ListenerAction ProcessEvent(Event e) 
        {
            // A target is recorded as seen only here, just before it is counted.
            if ((e.TargetObject != null) && !mGuids.Contains(e.TargetObject.ObjectId))
            {
                mGuids.Add(e.TargetObject.ObjectId);
                return base.ProcessEvent(e);
            }

            return ListenerAction.Keep;
        }

        public override bool StoreState(EventListenerExportInfo info)
        {
            bool retVal = base.StoreState(info);
            // Seen ids are appended after the base class stores the count, so the record carries
            // both values.
            info.GuidList.AddRange(mGuids);
            return retVal;
        }

        public override bool RestoreState(EventListenerExportInfo info)
        {
            bool retVal = base.RestoreState(info);
            // Restore replaces the seen list with a copy of the stored one.
            mGuids = new List<ObjectGuid>(info.GuidList);
            return retVal;
        }

        public bool HasSeenGuid(ObjectGuid id)
        {
            return mGuids.Contains(id);
        }
    }

    /// <summary>
    /// A distinct counter that also requires the event's IHasGuid&lt;T&gt; Guid to equal mGuid
    /// before the target check runs.
    /// </summary>
    public class CountListenerDistinctWithGuid<T> : CountListenerDistinct
        where T : struct, IConvertible, IComparable
    {
        protected T mGuid;

        protected CountListenerDistinctWithGuid()
        {
        }

        public CountListenerDistinctWithGuid(EventTypeId id, ProcessEventDelegate d, ScriptObject s, int count, T guid)
            : base(id, d, s, count)
        {
            mGuid = guid;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            // Expects only events that implement IHasGuid<T>; for any other event the cast yields
            // null and the next line dereferences it.
            IHasGuid<T> typedEvent = e as IHasGuid<T>;
            // The Guid test comes first, so an event with a different Guid does not mark its
            // target as seen.
            if (typedEvent.Guid.Equals(mGuid))
            {
                return base.ProcessEvent(e);
            }

            return ListenerAction.Keep;
        }
    }

    /// <summary>
    /// Counts only events whose target is in a given set of object ids. Each id is removed when it
    /// counts, so it counts at most once.
    /// </summary>
    public class CountListenerExclusive : CountListener
    {
        List<ObjectGuid> mObjectGuids = new List<ObjectGuid>();

        private CountListenerExclusive()
        {
        }

        /// <summary>
        /// Uses runEverytime false, so the delegate runs once, when the count is reached.
        /// </summary>
        public CountListenerExclusive(EventTypeId id, ProcessEventDelegate d, ScriptObject s,
                                      int count, List<ObjectGuid> guids)
            : this(id, d, s, count, guids, false)
		{
        }

        public CountListenerExclusive(EventTypeId id, ProcessEventDelegate d, ScriptObject s, 
            int count, List<ObjectGuid> guids, bool bRunDelegateEveryTime)
            : base(id, d, s, null, count, bRunDelegateEveryTime)
        {
            // The ids are copied into this listener's own list, so later changes to the caller's
            // list have no effect.
            mObjectGuids.AddRange(guids);
        }

        public override ListenerAction ProcessEvent(Event e) 
        {
            if ((e.TargetObject != null) && mObjectGuids.Contains(e.TargetObject.ObjectId))
            {
                // Removing the id stops a second event on the same target from counting. After
                // this, HasGuid reports only targets still pending.
                mObjectGuids.Remove(e.TargetObject.ObjectId);
                return base.ProcessEvent(e);
            }

            return ListenerAction.Keep;
        }

        public override bool StoreState(EventListenerExportInfo info)
        {
            bool retVal = base.StoreState(info);
            // Only the targets not yet seen are saved, and restore makes them the pending set
            // again.
            info.GuidList.AddRange(mObjectGuids);
            return retVal;
        }

        public override bool RestoreState(EventListenerExportInfo info)
        {
            bool retVal = base.RestoreState(info);
            mObjectGuids = new List<ObjectGuid>(info.GuidList);
            return retVal;
        }

        public bool HasGuid(ObjectGuid guid)
        {
            return mObjectGuids.Contains(guid);
        }
    }

    /// <summary>
    /// Counts every event whose IHasGuid&lt;T&gt; Guid equals mGuid, with no check on distinct
    /// targets.
    /// </summary>
    public class CountListenerGuid<T> : CountListener
        where T : struct, IConvertible, IComparable
    {
        protected T mGuid;

        protected CountListenerGuid()
        {
        }

        public CountListenerGuid(EventTypeId id, ProcessEventDelegate d, ScriptObject s, T guid, int count)
            : base(id, d, s, null, count, false)
        {
            mGuid = guid;
        }

        public override ListenerAction ProcessEvent(Event eventName)
        {
            // Expects only IHasGuid<T> events; for any other event the cast yields null and is
            // then dereferenced.
            IHasGuid<T> typedEvent = eventName as IHasGuid<T>;
            if (typedEvent.Guid.Equals(mGuid))
            {
                return base.ProcessEvent(eventName);
            }

            return ListenerAction.Keep;
        }
    }

    /// <summary>
    /// Subtracts each IncrementalEvent's increment from a remaining amount and runs the delegate
    /// once nothing remains.
    /// </summary>
    public class TotaledListener : DelegateListener
    {
        private float mTotal;
        private float mRemaining;
        /// <summary>
        /// In one-shot mode only a single increment at least as large as the remaining amount
        /// counts.
        /// </summary>
        private bool mbOneShot;

        protected TotaledListener()
        {
        }

        public TotaledListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, float total)
            : this(id, d, s, target, total, false)
        {
        }

        public TotaledListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, float total, bool bOneShot)
            : base(id, d, s, target)
        {
            mTotal = total;
            mRemaining = total;
            mbOneShot = bOneShot;
        }
		
		public override ListenerAction ProcessEvent(Event e)
        {
            // Events that are not IncrementalEvent are ignored and return Keep.
            IncrementalEvent ie = e as IncrementalEvent;
            if (ie != null)
            {
                // In one-shot mode a smaller increment is dropped, not partly counted. With 10
                // remaining, an increment of 4 changes nothing, while 12 brings the remainder to 0
                // and runs the delegate.
                if ((mbOneShot) && (ie.Increment < mRemaining))
                {
                    return ListenerAction.Keep;
                }

                // Clamped at zero, so 3 remaining minus an increment of 5 gives 0, not -2, and
                // CurrentTotal never exceeds Total. Once at 0, every later IncrementalEvent runs
                // the delegate again.
                mRemaining = Math.Max(0, mRemaining - ie.Increment);
                OpportunityTrackerModel.FireOpportunitiesChanged();
                if (mRemaining <= 0)
                {
                    return mProcessEvent(e);
                }
            }

            return ListenerAction.Keep;
        }

        public override bool StoreState(EventListenerExportInfo info)
        {
            bool retVal = base.StoreState(info);
            // Only the remaining amount is saved; the total comes from construction.
            info.Remaining = mRemaining;
            return retVal;
        }

        public override bool RestoreState(EventListenerExportInfo info)
        {
            bool retVal = base.RestoreState(info);
            mRemaining = info.Remaining;
            return retVal;
        }

        public float CurrentTotal
        {
            get
            {
                // Rounded to two decimals, so a total of 10 with 6.666 remaining reports 3.33.
                return (float)Math.Round((mTotal - mRemaining), 2);
            }
        }

        public float Total
        {
            get
            {
                return mTotal;
            }
        }

        public override string ToString()
        {
            return base.ToString() + " " + CurrentTotal + "/" + Total;
        }
    }

    /// <summary>
    /// A totaled listener that counts time only for TimePassedStringEvents whose inner string key
    /// equals mString.
    /// </summary>
    public class TotaledStringListener : TotaledListener
    {
        private string mString;

        private TotaledStringListener()
        {
        }

        public TotaledStringListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, 
            float total, string stringData)
            : base(id, d, s, target, total)
        {
            mString = stringData;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            TimePassedStringEvent tp = e as TimePassedStringEvent;
            if ((tp != null) && (tp.StringEvent != null))
            {
                // This is an ordinal, case-sensitive string comparison.
                if (tp.StringEvent.StringKey == mString)
                {
                    // The base class counts the event only if it is also an IncrementalEvent;
                    // otherwise it returns Keep.
                    return base.ProcessEvent(e);
                }
            }

            return ListenerAction.Keep;
        }
    }

    /// <summary>
    /// A totaled listener that counts only TimePassedOnLotEvents whose inner lot event has the
    /// matching lot id.
    /// </summary>
    public class TotaledTimeOnLotListener : TotaledListener
    {
        private ulong mLotId;

        private TotaledTimeOnLotListener()
        {
        }

        public TotaledTimeOnLotListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target,
            float total, ulong lotId)
            : base(id, d, s, target, total)
        {
            mLotId = lotId;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            TimePassedOnLotEvent tp = e as TimePassedOnLotEvent;
            if (tp != null)
            {
                LotEvent le = tp.LotEvent;
                if (le != null)
                {
                    if (le.LotId == mLotId)
                    {
                        return base.ProcessEvent(e);
                    }
                }
            }

            return ListenerAction.Keep;
        }
    }

    /// <summary>
    /// Runs its delegate on every lot event for its lot whose actor is a guest at a party. There is
    /// no count, so each matching event reaches the delegate.
    /// </summary>
    public class PartyListener : DelegateListener
    {
        ulong mLotId;

        PartyListener()
        {

        }

        public PartyListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, ulong lotId)
            : base(id, d, s, target)
        {
            mLotId = lotId;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            LotEvent le = e as LotEvent;
         
            // A lot id of 0 never matches, so a listener built with 0 never runs its delegate. The
            // actor is cast to Sim before the party check.
            if (le != null && mLotId != 0 && mLotId == le.LotId && Party.IsGuestAtAParty(le.Actor as Sim))
            {
                return mProcessEvent(e);
            }
            return ListenerAction.Keep;
        }

        public override string ToString()
        {
            return base.ToString() + " on lot " + mLotId.ToString();
        }
    }

}
