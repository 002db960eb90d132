using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// This component is used to selectivly disable interactions on a per object basis.
    /// </summary>
    public class InteractionsDisabledComponent : DynamicObjectComponent, IRenamePostLoad
    {
        #region V33 Renamed stuff
        private const uint kAutonomousDisableCount = 0x09794FCC;
        private const uint kRefCount = 0x07ACE6FD;

        /// <summary>
        /// Saves from before the split stored a single counter under mRefCount; it now loads into
        /// mUserDirectedDisableCount.
        /// </summary>
        private int mAutonomousDisableCount; // mRefCount was renamed to mUserDirectedDisableCount and was used for both types of disabled. New one added for autonomous.
        [Rename("mRefCount")]
        private int mUserDirectedDisableCount;

        /// <summary>
        /// Older saves had one counter covering both kinds, so the same value is copied into the
        /// autonomous counter.
        /// </summary>
        public void RenamePostLoad()
        {
            if (RenameAttribute.Version < 1)
            {
                mAutonomousDisableCount = mUserDirectedDisableCount;
            }
        }
        #endregion // Renamed Stuff

        private List<AccessControlRecord> mAccessControlList;

        public override Type BaseType
        {
            get { return typeof(InteractionsDisabledComponent); }
        }

        /// <summary>
        /// The component is empty only when no disables are outstanding and no access records
        /// exist.
        /// </summary>
        public bool CanBeRemoved
        {
            get { return (mAccessControlList == null && (0 == mAutonomousDisableCount + mUserDirectedDisableCount)); }
        }

        public InteractionsDisabledComponent()
        {
            mAutonomousDisableCount = 0;
            mUserDirectedDisableCount = 0; 
            mAccessControlList = null;
        }

        public InteractionsDisabledComponent(GameObject obj)
            : base(obj)
        {
            mAutonomousDisableCount = 0;
            mUserDirectedDisableCount = 0;
            mAccessControlList = null;
        }

        /// <summary>
        /// Counts nest: each disable for a kind needs a matching enable before that kind counts as
        /// enabled again.
        /// </summary>
        public void DisableInteractions(InteractionsDisabledType enableDisableType)
        {
            if ((enableDisableType & InteractionsDisabledType.Autonomous) != 0)
                mAutonomousDisableCount++;
            if ((enableDisableType & InteractionsDisabledType.UserDirected) != 0)
                mUserDirectedDisableCount++;            
        }
        public void EnableInteractions(InteractionsDisabledType enableDisableType)
        {
            // Rebalance disables and enables instead of allowing them to go negative. Just in case something has gotten out of balance.
            if (((enableDisableType & InteractionsDisabledType.Autonomous) != 0) && (mAutonomousDisableCount > 0))
                mAutonomousDisableCount--;
            if (((enableDisableType & InteractionsDisabledType.UserDirected) != 0) && (mUserDirectedDisableCount > 0))
                mUserDirectedDisableCount--;            
        }
        public void AddAccessControlRecord(AccessControlRecord acr)
        {
            if (mAccessControlList == null)
                mAccessControlList = new List<AccessControlRecord>();
            mAccessControlList.Add(acr);
        }
        public void RemoveAccessControlRecord(AccessControlRecord acr)
        {
            if (mAccessControlList == null)
                return;
            bool removed = mAccessControlList.Remove(acr);
            if (mAccessControlList.Count == 0)
                mAccessControlList = null;
        }
        /// <summary>
        /// With several kinds requested, all of them must be disabled for the result to be true.
        /// With no kind requested, the result is true.
        /// </summary>
        public bool InteractionsAreDisabled(InteractionsDisabledType enableDisableType)
        {
            bool result = true;
            if (result && (enableDisableType & InteractionsDisabledType.Autonomous) != 0)
                result = (mAutonomousDisableCount > 0);
            if (result && (enableDisableType & InteractionsDisabledType.UserDirected) != 0)
                result = (mUserDirectedDisableCount > 0);
            return result;
        }
        /// <summary>
        /// Records apply in list order and later matches override earlier ones. Within one record,
        /// Deny is applied after Allow, so a record that sets both bits denies.
        /// </summary>
        public bool InteractionsAreDisabled(ulong simDescriptionId, InteractionsDisabledType enableDisableType)
        {
            bool result = InteractionsAreDisabled(enableDisableType);
            if (mAccessControlList == null)
                return result;

            foreach (AccessControlRecord acr in mAccessControlList)
            {
                if (acr != null && (acr.SimDescriptionId == 0 || acr.SimDescriptionId == simDescriptionId))
                {
                    if ((acr.Allow & enableDisableType) != 0)
                        result = false;
                    if ((acr.Deny & enableDisableType) != 0)
                        result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// With no kind requested, this returns the sum of both counts. Otherwise it returns the
        /// smallest count among the requested kinds.
        /// </summary>
        public int GetDisabledCount(InteractionsDisabledType enableDisableType)
        {
            int count = mAutonomousDisableCount + mUserDirectedDisableCount;
            if ((enableDisableType & InteractionsDisabledType.Autonomous) != 0)
                count = Math.Min(count, mAutonomousDisableCount);
            if ((enableDisableType & InteractionsDisabledType.UserDirected) != 0)
                count = Math.Min(count, mUserDirectedDisableCount);
            return count;
        }
        /// <summary>
        /// Drains both counters to zero by calling back through the owner; each loop depends on
        /// every call lowering the counter it tests.
        /// </summary>
        public override void OnReset()
        {
            // Balance disables and enables instead of allowing them to go negative. Just in case something has gotten out of balance.
            while ((mAutonomousDisableCount > 0) && (mUserDirectedDisableCount > 0 ))
                Owner.EnableInteractions(InteractionsDisabledType.All);            
            while (mAutonomousDisableCount > 0)
                Owner.EnableInteractions(InteractionsDisabledType.Autonomous);
            while (mUserDirectedDisableCount > 0)
                Owner.EnableInteractions(InteractionsDisabledType.UserDirected);            
        }

        #region IScriptProxy Methods

        /// <summary>
        /// Callback to write component's content information to the stream.
        /// </summary>
        /// <param name="resKeyTable">Table used to store all resource keys used in the design.</param>
        /// <param name="objIdTable">Table used to store all external object ids.</param>
        /// <param name="writer">Stream object to write persistence data to.</param>
        /// <returns>True if the component's content data is successfully written to the stream, false otherwise.</returns>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (base.ExportContent(resKeyTable, objIdTable, writer))
            {
                // These keys must match those read in ImportContent. kRefCount keeps the old
                // name's key for the user-directed count.
                writer.WriteInt32(kAutonomousDisableCount, this.mAutonomousDisableCount);
                writer.WriteInt32(kRefCount, this.mUserDirectedDisableCount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate the component with the contents from its package design file.
        /// </summary>
        /// <param name="resKeyTable">Table used to store all resource keys used in the design.</param>
        /// <param name="objIdTable">Table used to store all external object ids.</param>
        /// <param name="reader">Stream object used to retrieve persistence data.</param>
        /// <returns>True if the component content is successfully read from the stream, false otherwise.</returns>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (base.ImportContent(resKeyTable, objIdTable, reader))
            {
                reader.ReadInt32(kAutonomousDisableCount, out this.mAutonomousDisableCount, 0);
                reader.ReadInt32(kRefCount, out this.mUserDirectedDisableCount, 0);
                return true;
            }

            return false;
        }
        #endregion
    }    
}
