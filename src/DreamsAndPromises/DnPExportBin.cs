/*
 * Captures a Sim's dreams and promises as exportable records and writes or reads them through
 * property streams. DnPExportData takes the active and sleeping nodes of a created Sim's manager,
 * lets each node build its own DreamExport, and writes both lists as two counts followed by
 * numbered child streams. DreamExport holds the fields that timer and dream records share, and the
 * two subclasses add their own state. Each subclass writes a type tag first, so import can pick
 * the right class before it reads anything else. After import, CreateNode turns a record back into
 * a live node by finding its tree and node instance.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Core;
using Sims3.Metadata;
using Sims3.Gameplay;

namespace Sims3.Gameplay.DreamsAndPromises
{
    /// <summary>
    /// Holds the two dream lists for one Sim. The parameterless constructor leaves both lists null
    /// until ImportContent fills them.
    /// </summary>
    [Persistable]
    public class DnPExportData : IExportableContent
    {
        /// <summary>
        /// These are the property keys for the two list counts. Import must read the same keys to
        /// split the children back into the two lists.
        /// </summary>
        const int kActiveDreamCountKey     = 0x087D9E91;
        const int kSleepingDreamCountKey   = 0x08F98DC1;

        /// <summary>
        /// These stay null until the Sim constructor or ImportContent fills them. The enumerable
        /// properties return them unchanged, so a caller may get null.
        /// </summary>
        List<DreamExport>   mActiveDreams = null;
        List<DreamExport>   mSleepingDreams = null;

        public DnPExportData()
        {
        }

        /// <summary>
        /// The lists are filled only when the description has a created Sim with a manager;
        /// otherwise both stay null. Each node builds its own record through CreateExportFromNode,
        /// so the record type follows the node type.
        /// </summary>
        public DnPExportData(SimDescription sim)
        {
            if (sim.CreatedSim != null && sim.CreatedSim.DreamsAndPromisesManager != null)
            {
                mActiveDreams = new List<DreamExport>();
                foreach (ActiveNodeBase n in sim.CreatedSim.DreamsAndPromisesManager.ActiveNodes)
                {
                    DreamExport dreamExport = n.CreateExportFromNode();
                    mActiveDreams.Add(dreamExport);
                }
                
                mSleepingDreams = new List<DreamExport>();
                foreach (ActiveDreamNode n in sim.CreatedSim.DreamsAndPromisesManager.SleepingNodes)
                {
                    DreamExport dreamExport = n.CreateExportFromNode();
                    mSleepingDreams.Add(dreamExport);
                }
            }
        }

        public IEnumerable<DreamExport> ActiveDreams
        {
            get { return mActiveDreams; }
        }

        public IEnumerable<DreamExport> SleepingDreams
        {
            get { return mSleepingDreams; }
        }

        #region IExportableContent Members

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The lists are only filled when the sim has a created Sim and a manager; otherwise
            // they stay null and are written as empty.
            List<DreamExport> activeDreams = mActiveDreams ?? new List<DreamExport>();
            List<DreamExport> sleepingDreams = mSleepingDreams ?? new List<DreamExport>();
            writer.WriteInt32(kActiveDreamCountKey, activeDreams.Count);
            // One counter runs through both loops, so child numbers continue from the active
            // dreams into the sleeping ones. With 2 active and 1 sleeping, the children are 0, 1
            // and 2, and ImportContent relies on this numbering to split them again.
            uint childIndex = 0;
            foreach (DreamExport dream in activeDreams)
            {
                // Each dream writes into its own child stream, which is committed before the next
                // child is opened.
                IPropertyStreamWriter childWriter = writer.CreateChild(childIndex++);
                dream.ExportContent(resKeyTable, objIdTable, childWriter);
                writer.CommitChild();
            }

            writer.WriteInt32(kSleepingDreamCountKey, sleepingDreams.Count);
            foreach (DreamExport dream in sleepingDreams)
            {
                IPropertyStreamWriter childWriter = writer.CreateChild(childIndex++);
                dream.ExportContent(resKeyTable, objIdTable, childWriter);
                writer.CommitChild();
            }
            
            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            int activeCount;
            // A missing count defaults to 0, which gives an empty list.
            reader.ReadInt32(kActiveDreamCountKey, out activeCount, 0);
            int sleepingCount;
            reader.ReadInt32(kSleepingDreamCountKey, out sleepingCount, 0);

            mActiveDreams = new List<DreamExport>();
            mSleepingDreams = new List<DreamExport>();
            // Walks every child index across both lists, and an index below activeCount goes to
            // the active list. A child that fails to import is dropped, but its index is still
            // used up, so later children keep their place. With counts 2 and 1, if child 1 fails,
            // child 2 still lands in the sleeping list.
            for (uint ii = 0; ii < activeCount + sleepingCount; ++ii)
            {
                DreamExport importDream = ImportOneDream(resKeyTable, objIdTable, reader, ii);
                if (importDream != null)
                {
                    if (ii < activeCount)
                        mActiveDreams.Add(importDream);
                    else
                        mSleepingDreams.Add(importDream);
                }
            }           

            return true;
        }

        private DreamExport ImportOneDream(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader, uint childIndex)
        {
            DreamExport returnVal = null;

            IPropertyStreamReader childReader = reader.GetChild(childIndex);

            int val;
            // A missing type key reads as -1, and the cast turns that into uint.MaxValue. That
            // matches no case, so the child is skipped.
            childReader.ReadInt32(DreamExport.kTypeKey, out val, -1);
            DreamExport.ExportType typeVal = (DreamExport.ExportType)(uint)val;

            // The tag written by each subclass decides which empty record is built. That record's
            // ImportContent then reads the rest of its fields from the same child stream.
            switch (typeVal)
            {
                case DreamExport.ExportType.TimerDreamNode:
                    returnVal = new TimerDreamExport();
                    break;
                case DreamExport.ExportType.ActiveDreamNode:
                    returnVal = new ActiveDreamExport();
                    break;
                default:
                    return null;
            }
            returnVal.ImportContent(resKeyTable, objIdTable, childReader);

            return returnVal;
        }

        #endregion
    }

    /// <summary>
    /// Base record with the fields that timer and dream nodes share. It writes no type tag itself,
    /// so each subclass must write kTypeKey before calling into it.
    /// </summary>
    [Persistable]
    public abstract class DreamExport : IExportableContent
    {
        public enum ExportType : uint
        {
            TimerDreamNode = 0,
            ActiveDreamNode
        }

        const uint kOwnerTreeIdKey      = 0x087E9403;
        const uint kInstanceIdKey       = 0x087E9404;
        const uint kPrimitiveIdKey      = 0x087E9405;
        const uint kPromisParentIndexKey = 0x088E64E8;

        public const uint kTypeKey      = 0x08898EE9;


        ActiveNodeBase.NodeSubject mNodeSubject;

        ulong mOwnerTreeId;
        uint mInstanceId;
        uint mPrimitiveId;
        /// <summary>
        /// Stays -1 when the node has no promise parent, and import uses -1 as its default as well.
        /// </summary>
        int mPromiseParentIndex = -1;


        public DreamExport()
        {
        }

        public DreamExport(ActiveNodeBase n)
        {
            mOwnerTreeId = n.OwnerTreeId;
            mInstanceId = n.InstanceId;
            mPrimitiveId = n.PrimitiveId;
            mNodeSubject = n.Subject;

            if (n.PromiseParent != null)
            {
                // The parent is stored as an index into the owner's promise list, not as a node
                // reference.
                mPromiseParentIndex = n.Owner.DreamsAndPromisesManager.GetPromiseIndex(n.PromiseParent);
            }
        }

        public int PromiseParentIndex
        {
            get { return mPromiseParentIndex; }
        }


        #region IExportableContent Members

        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteUint64(kOwnerTreeIdKey, mOwnerTreeId);
            writer.WriteUint32(kInstanceIdKey, mInstanceId);
            writer.WriteUint32(kPrimitiveIdKey, mPrimitiveId);
            writer.WriteInt32(kPromisParentIndexKey, mPromiseParentIndex);
            // The subject writes into the same stream as the fields above, so its keys share this
            // child with them.
            mNodeSubject.ExportContent(resKeyTable, objIdTable, writer);

            return true;
        }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadUint64(kOwnerTreeIdKey, out mOwnerTreeId, 0);
            reader.ReadUint32(kInstanceIdKey, out mInstanceId, 0);
            reader.ReadUint32(kPrimitiveIdKey, out mPrimitiveId, 0);
            reader.ReadInt32(kPromisParentIndexKey, out mPromiseParentIndex, -1);
            // The subject is rebuilt by a static import call rather than being read into an
            // existing object.
            mNodeSubject = ActiveNodeBase.NodeSubject.ImportContent(resKeyTable, objIdTable, reader);

            return true;
        }

        #endregion

        public ActiveNodeBase.NodeSubject Subject
        {
            get { return mNodeSubject; }
        }

        /// <summary>
        /// Looks up the stored tree id and instance id to find a node definition, and lets that
        /// definition build a live node from this record. Returns null if either the tree or the
        /// node instance cannot be found.
        /// </summary>
        public ActiveNodeBase CreateNode(Sim owner, bool activateListener)
        {
            DreamTree tree = DreamsAndPromisesManager.GetTree(mOwnerTreeId);
            if (tree != null)
            {
                DreamNodeInstanceBase inst = tree.GetNode(mInstanceId);

                if (inst != null)
                {
                    return inst.CreateNodeFromExport(owner, this, activateListener);
                }
            }

            return null;
        }
    }

    public class TimerDreamExport : DreamExport
    {
        const uint kHoursUntilAlarmKey      = 0x088A6A2B;
        const uint kCurruntAlarmCountKey    = 0x088A6A3F;

        float mHoursUntilAlarm;
        int mCurrentAlarmCount;

        /// <summary>
        /// ImportOneDream uses this constructor to create an empty record before reading into it.
        /// </summary>
        public TimerDreamExport() : base()
        { }

        public TimerDreamExport(ActiveTimerNode n)
            : base(n)
        {
            mHoursUntilAlarm = n.HoursUntilAlarm;
            mCurrentAlarmCount = n.CurrentAlarmCount;
        }

        public float HoursUntilAlarm
        {
            get { return mHoursUntilAlarm; }
        }

        public int CurrentAlarmCount
        {
            get { return mCurrentAlarmCount; }
        }

        #region IExportableContent Members

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The tag goes first so ImportOneDream can read it before any other field.
            // ImportContent below does not read it back.
            writer.WriteInt32(kTypeKey, (int)ExportType.TimerDreamNode);

            writer.WriteFloat(kHoursUntilAlarmKey, mHoursUntilAlarm);
            writer.WriteInt32(kCurruntAlarmCountKey, mCurrentAlarmCount);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadFloat(kHoursUntilAlarmKey, out mHoursUntilAlarm, 0);
            reader.ReadInt32(kCurruntAlarmCountKey, out mCurrentAlarmCount, 0);

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        #endregion
    }

    public class ActiveDreamExport : DreamExport
    {
        const uint kInternalCountKey    = 0x087EECC4;
        const uint kPromiseIndexKey     = 0x0886CCE6;
        const uint kIsUiStagedDreameKey = 0x0886CCF7;
        const uint kTimeActiveKey       = 0x088A7B86;
        const uint kRepeatTimerKey      = 0x088A7B97;
        const uint kDataListCountKey    = 0x088E5938;

        
        float mInternalCount;
        bool mIsUiStagedDream;
        float mTimeActive;
        float mRepeatTimer;
        /// <summary>
        /// Stays -1 unless the node is promised.
        /// </summary>
        int mPromiseIndex = -1;
        List<ActiveDreamNode.DataListEntry> mDataList = new List<ActiveDreamNode.DataListEntry>();
		

        public ActiveDreamExport() : base()
        {}
        
        public ActiveDreamExport(ActiveDreamNode n) : base(n)
        {
            mInternalCount = n.InternalCount;

            // A promised dream records its promise slot, and its staging flag then stays false.
            // Staging is checked only when the owner and its manager both exist.
            if (n.IsPromised)
            {
                mPromiseIndex = n.Owner.DreamsAndPromisesManager.GetPromiseIndex(n);
            }
            else if (n.Owner != null && n.Owner.DreamsAndPromisesManager != null)
            {
                mIsUiStagedDream = n.Owner.DreamsAndPromisesManager.IsDreamInUiStagingArea(n);
            }

            // The list is taken from the node as returned, which replaces the empty list made when
            // the field was declared.
            mDataList = n.DataListNew;
            mTimeActive = n.TimeActive;
            mRepeatTimer = n.RepeatTimer;
        }

        public int PromiseIndex
        {
            get { return mPromiseIndex; }
        }

        public bool IsUiStagedDream
        {
            get { return mIsUiStagedDream; }
        }

        public float TimeActive
        {
            get { return mTimeActive; }
        }

        public float RepeatTimer
        {
            get { return mRepeatTimer; }
        }

        public float InternalCount
        {
            get { return mInternalCount; }
        }


        #region IExportableContent Members

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kTypeKey, (int)ExportType.ActiveDreamNode);

            writer.WriteFloat(kInternalCountKey, mInternalCount);
            writer.WriteInt32(kPromiseIndexKey, mPromiseIndex);
            writer.WriteBool(kIsUiStagedDreameKey, mIsUiStagedDream);
            writer.WriteFloat(kTimeActiveKey, mTimeActive);
            writer.WriteFloat(kRepeatTimerKey, mRepeatTimer);
            
            // Data entries go into child streams numbered from 0 under this dream's own writer.
            // These numbers are separate from the child numbers that DnPExportData uses.
            writer.WriteInt32(kDataListCountKey, mDataList.Count);
            uint childIndex = 0;
            foreach (ActiveDreamNode.DataListEntry entry in mDataList)
            {
                IPropertyStreamWriter childWriter = writer.CreateChild(childIndex++);
                entry.ExportContent(resKeyTable, objIdTable, childWriter);
                writer.CommitChild();
            }

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadFloat(kInternalCountKey, out mInternalCount, 0);
            reader.ReadInt32(kPromiseIndexKey, out mPromiseIndex, -1);
            reader.ReadBool(kIsUiStagedDreameKey, out mIsUiStagedDream, false);
            reader.ReadFloat(kTimeActiveKey, out mTimeActive, 0);
            reader.ReadFloat(kRepeatTimerKey, out mRepeatTimer, 0);

            int dataListCount;
            // A missing count reads as -1. The loop compares the uint index with the int count as
            // long values, so -1 gives no iterations and an empty list.
            reader.ReadInt32(kDataListCountKey, out dataListCount, -1);
            mDataList = new List<ActiveDreamNode.DataListEntry>();
            for (uint childIndex = 0; childIndex < dataListCount; ++childIndex)
            {
                ActiveDreamNode.DataListEntry entry = new ActiveDreamNode.DataListEntry();
                IPropertyStreamReader childReader = reader.GetChild(childIndex);
                
                // A missing child stream is skipped, so the list can end up shorter than the
                // stored count.
                if (childReader != null)
                {
                    entry.ImportContent(resKeyTable, objIdTable, childReader);
                    mDataList.Add(entry);
                }
            }

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        #endregion
    }


}
