/*
 * A dreams-and-promises node that is satisfied by elapsed game time rather than by game events.
 * The constructor schedules a repeating alarm on the owning Sim. Each firing, handled by
 * TimerCallback, raises a count, sets a triggered flag and asks the manager to update; Update then
 * turns that flag into a Completed status. The node counts as complete once the count reaches the
 * instance's NumberOfSatisfies, and at that point the alarm is removed. KillNode, SetupFromExport
 * and the export members all read or replace the same count and alarm handle.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.DreamsAndPromises
{
    public class ActiveTimerNode : ActiveNodeBase
    {
        /// <summary>
        /// Kept as a bit in the shared flag field rather than as a real field. TimerCallback sets
        /// it and Update consumes it.
        /// </summary>
        private bool mHasTriggered
        {
            get
            {
                return HasFlags(FlagField.HasTriggered);
            }
            set
            {
                SetFlags(FlagField.HasTriggered, value);
            }
        }

        /// <summary>
        /// Maps a persisted value named mHasTriggered onto the flag bit, because the property
        /// itself has no backing field to load into.
        /// </summary>
        [LoadField("mHasTriggered")]
        void LoadFieldHasTriggered(bool value)
        {
            mHasTriggered = value;
        }

        /// <summary>
        /// Number of alarm firings so far, compared against NumberOfSatisfies by IsComplete.
        /// </summary>
        int mCount;
        AlarmHandle mAlarmHandle;


        /// <summary>
        /// Not saved with the node. OnLoadFixup reattaches it through SetupNodeInstance.
        /// </summary>
        [Persistable(false)]
        TimerNodeInstance mNodeInstance;
        TimerNodeInstance NodeInstance
        {
            get { return mNodeInstance; }
        }


        private ActiveTimerNode()
        {

        }
        
        

        public ActiveTimerNode(Sim owner, TimerNodeInstance instance, ActiveNodeBase parent)
            : this(owner, instance, parent, NodeSubject.Create())
        {

        }

        public ActiveTimerNode(Sim owner, TimerNodeInstance instance, ActiveNodeBase parent, NodeSubject subject)
        {
            mNodeInstanceId = instance.NodeId;
            mNodeInstanceTreeOwnerId = instance.OwnerTreeId;
            SetupNodeInstance(instance);
            mCount = 0;

            mOwner = owner;

            if (parent != null)
            {
                PromiseParent = parent.PromiseParent;
                SetSubject(parent.Subject);
            }
            else
            {
                SetSubject(subject);
            }

            // With SatisfyOnStart the first firing is immediate. Otherwise it waits one full
            // interval: for example, with TimeBetweenSatisfies of 4, firings come at 4, 8, 12
            // hours.
            float initialTimer;
            if (NodeInstance.SatisfyOnStart)
            {
                initialTimer = 0f;
            }
            else
            {
                initialTimer = NodeInstance.TimeBetweenSatisfies;
            }
            mAlarmHandle = mOwner.AddAlarmRepeating(initialTimer, TimeUnit.Hours, new AlarmTimerCallback(TimerCallback), (float)NodeInstance.TimeBetweenSatisfies, TimeUnit.Hours, "TimerNode", AlarmType.AlwaysPersisted);         
        }

        public override void OnLoadFixup()
        {
            base.OnLoadFixup();

            // If no instance can be found after load, the node is killed, which also removes its
            // alarm.
            SetupNodeInstance();
            if (mNodeInstance == null)
            {
                KillNode();
            }
        }

        public override void SetupNodeInstance()
        {
            mNodeInstance = (TimerNodeInstance)GetNodeInstance();
        }

        public override void SetupNodeInstance(DreamNodeInstanceBase instance)
        {
            mNodeInstance = (TimerNodeInstance)instance;
        }



        #region Node Status Functions

        public override ICollection<DreamNodeInstanceBase> Children
        {
            get { return NodeInstance.Children; }
        }

        public override bool IsComplete
        {
            get
            {
                // For example, with NumberOfSatisfies of 3, the node becomes complete on the third
                // firing.
                return mCount >= NodeInstance.NumberOfSatisfies;
            }
        }

        /// <summary>
        /// Reasons this node is complete.
        /// </summary>
        public override ActiveDreamNode.DebugCompleteReasons DebugCompleteFlags
        {
            get
            {
                return ActiveDreamNode.DebugCompleteReasons.kNone;
            }
            set
            {
               
            }
        }

        public override bool IsVisible
        {
            get { return false; }
        }

        public override bool IsRepeatable
        {
            get { return false; }
        }

        public override bool IsPromised
        {
            get { return false; }
        }

        public override bool IsNullNode
        {
            get { return false; }
        }

        public override bool IsTimerNode
        {
            get { return true; }
        }

        #endregion



        #region Main Node Logic

        /// <summary>
        /// A timer node never advertises itself: the returned value and all weights are zero.
        /// </summary>
        public override float CalculateAdvertisement(ActiveNodeBase parentNode, out float weight, out float lifeTimeWeight, out ActiveDreamNode.WeightData weightData)
        {
            weight = 0;
            lifeTimeWeight = 0;
            weightData = new ActiveDreamNode.WeightData();

            return 0;
        }

        /// <summary>
        /// The node always becomes active at once; its progress comes only from the alarm.
        /// </summary>
        public override CheckResult Test()
        {
            return CheckResult.kBecomeActive;
        }

        /// <summary>
        /// The reset and listener hooks do nothing, since no event listener is involved.
        /// </summary>
        public override void Reset(bool addListener)
        {
        }

        public override void ActivateListener()
        {           
        }

        public override void RemoveListenerFromTracker()
        {           
        }

        public override void UpdateLink(Sim sim)
        {
        }


        public override void KillNode()
        {
            base.KillNode();

            // Just in case it's already completed.
            mCount = NodeInstance != null ? NodeInstance.NumberOfSatisfies : int.MaxValue;

            // Resetting the handle to invalid makes HoursUntilAlarm report -1 and stops
            // SetupFromExport from removing the alarm a second time.
            mOwner.RemoveAlarm(mAlarmHandle);
            mAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        public override UpdateStatus Update(float simMinutesPassed)
        {
            // The flag is cleared before returning, so each firing yields one Completed status and
            // the next Update yields NoNews. Several firings between two updates collapse into a
            // single Completed.
            bool wasTicked = mHasTriggered;

            mHasTriggered = false;

            if (wasTicked)
            {
                return UpdateStatus.Completed;
            }

            return UpdateStatus.NoNews;
        }

        #endregion


        public override void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("TimerNode");

            base.DnPExport(writer);

            
            
            // Writes the satisfies still needed; for example, 3 required with 1 counted gives 2.
            writer.WriteElementString("HitsRemaining", (NodeInstance.NumberOfSatisfies - mCount).ToString());

            writer.WriteEndElement();
        }

        public override Event CompletionEvent
        {
            get 
            {
                return null;
            }
        }

        #region IActiveNodeCard

        public override uint PrimitiveId
        {
            get
            {
                return NodeInstance.PrimitiveId;
            }
        }

        public override ulong OwnerTreeId
        {
            get
            {
                // Unlike PrimitiveId and InstanceId, this getter returns 0 when the instance is
                // missing.
                if (NodeInstance == null) return 0;
                return NodeInstance.OwnerTreeId;
            }
        }

        public override uint InstanceId
        {
            get
            {
                return NodeInstance.NodeId;
            }
        }

        #endregion


        #region Export Functionality


        public override DreamExport CreateExportFromNode()
        {
            return new TimerDreamExport(this);
        }

        public override void SetupFromExport(DreamExport d)
        {
            TimerDreamExport t = d as TimerDreamExport;
            if (t != null)
            {
                // Restores the saved count, then replaces any existing alarm with one that first
                // fires after the exported remaining hours and then repeats at the normal
                // interval.
                mCount = t.CurrentAlarmCount;

                if (mAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mAlarmHandle);
                }
                
                mAlarmHandle = mOwner.AddAlarmRepeating(t.HoursUntilAlarm, TimeUnit.Hours, new AlarmTimerCallback(TimerCallback), (float)NodeInstance.TimeBetweenSatisfies, TimeUnit.Hours, "TimerNode", AlarmType.AlwaysPersisted);  
            }
        }

        #endregion

        void TimerCallback()
        {

            // The count and the flag are updated before the validity check, so even a firing on a
            // dead node is counted.
            mCount++;

            mHasTriggered = true;

            // With no owner or instance left, the node marks itself killed, forces its count to
            // the maximum and drops the alarm.
            if (mOwner == null || mNodeInstance == null)
            {
                WasKilled = true;
                mCount = int.MaxValue;
                AlarmManager.Global.RemoveAlarm(mAlarmHandle);
                mAlarmHandle = AlarmHandle.kInvalidHandle;
                return;
            }
            

            if (mOwner.DreamsAndPromisesManager != null)
            {
                // Requests a manager update so that Update runs and sees the new flag.
                mOwner.DreamsAndPromisesManager.SetToUpdate(true, false);
            }
            

            // The firing that completes the node stops the repeating alarm.
            if (IsComplete)
            {
                mOwner.RemoveAlarm(mAlarmHandle);
                mAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        #region AS
        public override bool IsSupportedWithCurrentInstall
        {
            get
            {
                // Support depends entirely on the subject.
                return Subject.IsSupportedWithCurrentInstall;
            }
        }


        public float HoursUntilAlarm
        {
            get 
            { 
                // -1 signals that no alarm is scheduled.
                if (mAlarmHandle == AlarmHandle.kInvalidHandle)
                    return -1;
                return AlarmManager.Global.GetTimeLeft(mAlarmHandle, TimeUnit.Hours); 
            }
        }

        public int CurrentAlarmCount
        {
            // Exported together with HoursUntilAlarm, so SetupFromExport can rebuild both the
            // count and the alarm.
            get { return mCount; }
        }
        #endregion
    }
}
