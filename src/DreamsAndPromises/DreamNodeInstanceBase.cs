/*
 * Defines the common base for nodes of a dream tree, plus a timer node type. Each node stores its
 * id, owning tree, primitive id and parent instance id. Parent links are assigned after
 * construction through SetParent, which also caches the parent's primitive id by looking the
 * parent up in DreamsAndPromisesManager; children are appended with AddChild. Subclasses decide
 * how an active node is created, whether the node is visible and whether it can start a tree.
 * TimerNodeInstance uses a fixed primitive id, holds satisfy-timing settings, and is never visible
 * and never a start node.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.UI;

namespace Sims3.Gameplay.DreamsAndPromises
{
    [Persistable]
    public abstract class DreamNodeInstanceBase
    {
        /// <summary>
        /// A parent id of 0 marks a root node. uint.MaxValue marks a non-root node whose parent has
        /// not been set yet.
        /// </summary>
        public const uint kRootNodeParentId = 0;
        public const uint kInvalidInstanceId = uint.MaxValue;
        public const uint kInvalidPrimitiveId = 0;
        public const uint kDefaultInstanceId = 0xDEADBEEF;

        /// <summary>
        /// Template copied by CloneDefault; it must be assigned before CloneDefault is called.
        /// </summary>
        public static SocialNodeInstance sDefault;

        #region DataMembers

        protected uint mId; // unique ID that identifies the DreamNodeInstance

        protected ulong mOwnerTree; // tree to which this node belongs

        protected uint mPrimitiveId; // instance of the primitive in the factory that the node instance is

        /// <summary>
        /// Null until the first AddChild.
        /// </summary>
        protected List<DreamNodeInstanceBase> mChildren;
        
        protected uint mParentInstanceId;

        /// <summary>
        /// Stays zero until SetParent finds a registered parent.
        /// </summary>
        protected uint mParentPrimitiveId;
        
        protected bool mPromiseLink;

        /// <summary>
        /// Probability kept as a byte, widened to float by NextDreamSelectionProbability.
        /// </summary>
        protected byte mNextDreamSelectionProbability;

        #endregion

        #region Methods
        protected DreamNodeInstanceBase()
        {
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy of sDefault, and only the primitive id is changed
        /// on the copy.
        /// </summary>
        public static SocialNodeInstance CloneDefault(DreamNodePrimitive primitive)
        {
            SocialNodeInstance clone = sDefault.MemberwiseClone() as SocialNodeInstance;

            clone.mPrimitiveId = primitive.Id;

            return clone;
        }
        /// <summary>
        /// Roots get parent id 0 immediately. Other nodes start with the invalid id until SetParent
        /// assigns one, so IsRootNode is false for them in the meantime.
        /// </summary>
        protected DreamNodeInstanceBase(uint instanceId, ulong ownerTree, uint primitiveId, bool isRoot)
        {
            mId = instanceId;
            mOwnerTree = ownerTree;
            mPrimitiveId = primitiveId;
            
            if (isRoot)
            {
                mParentInstanceId = kRootNodeParentId;
            }
            else
            {
                mParentInstanceId = kInvalidInstanceId;
            }
        }

        public abstract ActiveNodeBase CreateNode(Sim owner, ActiveNodeBase parent, bool activateListener);

        public abstract ActiveNodeBase CreateDebugNodeForTesting(Sim owner, ActiveNodeBase parent);

        public abstract ActiveNodeBase CreateNodeFromExport(Sim owner, DreamExport data, bool activateListener);

        public abstract void SetRepeatable();

        /// <summary>
        /// Never null: returns a shared empty collection when no child has been added.
        /// </summary>
        public ICollection<DreamNodeInstanceBase> Children
        {
            get
            {
                return mChildren ?? NoChildren;
            }
        }

        public bool HasPromiseLink
        {
            get
            {
                return mPromiseLink;
            }
        }

        public uint NodeId
        {
            get
            {
                return mId; 
            }
        }

        public ulong OwnerTreeId
        {
            get
            {
                return mOwnerTree;
            }
        }

        public uint PrimitiveId
        {
            get
            {
                return mPrimitiveId;
            }
        }

        /// <summary>
        /// Looked up from the manager on every access rather than cached. The derived class's icon
        /// getters check the result for null.
        /// </summary>
        public DreamNodePrimitive Primitive
        {
            get
            {
                return DreamsAndPromisesManager.GetPrimitive(mPrimitiveId);
            }
        }

        public float NextDreamSelectionProbability
        {
            get
            {
                return mNextDreamSelectionProbability;
            }
        }

        private static List<DreamNodeInstanceBase> NoChildren = new List<DreamNodeInstanceBase>(0);

        public uint ParentInstanceId
        {
            get
            {
                return mParentInstanceId;
            }
        }

        public uint ParentPrimitiveId
        {
            get
            {
                return mParentPrimitiveId;
            }
        }

        /// <summary>
        /// Compares against 0, so SetParent(0) also turns a node into a root.
        /// </summary>
        public bool IsRootNode
        {
            get
            {
                return (ParentInstanceId == kRootNodeParentId);
            }
        }

        public bool IsLeafNode
        {
            get
            {
                // This is true while the node has no children, that is before any AddChild.
                return (mChildren == null || mChildren.Count == 0);
            }
        }

        /// <summary>
        /// Whether this node is to be shown in the ressource view. (must be AND with primitive flag if true)
        /// </summary>
        public abstract bool IsVisible
        {
            get;
        }

        /// <summary>
        /// Whether this node is the start node of a tree.
        /// </summary>
        public abstract bool PotentialStartNode
        {
            get;
        }

        /// <summary>
        /// Reads the owning tree's Name from the manager, so the tree must be registered before
        /// exporting.
        /// </summary>
        public virtual void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteElementString("InstanceId", NodeId.ToString());
            DreamTree tree = DreamsAndPromisesManager.GetTree(OwnerTreeId);
            writer.WriteElementString("TreeName", tree.Name);
            writer.WriteElementString("IsRoot", IsRootNode.ToString());
        }

        /// <summary>
        /// HelperMethod
        /// </summary>
        public void SetParent(uint parent)
        {
            // Records the parent id, then caches the parent's primitive id only for a real parent
            // the manager already knows. For a root, invalid or not-yet-registered parent,
            // mParentPrimitiveId keeps its previous value, so parents should be registered first.
            mParentInstanceId = parent;

            if (mParentInstanceId != kRootNodeParentId && mParentInstanceId !=kInvalidInstanceId)
            {
                DreamNodeInstanceBase parentInstance = DreamsAndPromisesManager.GetNodeInstance(mParentInstanceId, OwnerTreeId);

                if (parentInstance != null)
                {
                    mParentPrimitiveId = parentInstance.PrimitiveId;
                }
            }
        }

        /// <summary>
        /// mChildren is passed by ref so the helper can assign the field when it creates the list.
        /// </summary>
        public void AddChild(DreamNodeInstanceBase child)
        {
            Lazy.Add(ref mChildren, child);
        }
        #endregion
    }

    /// <summary>
    /// Node holding satisfy-on-start, satisfy count and interval settings for ActiveTimerNode. It
    /// always uses the same primitive id.
    /// </summary>
    public class TimerNodeInstance : DreamNodeInstanceBase
    {
        protected TimerNodeInstance() { }

        private bool mSatisfyOnStart;
        private int mNumberSatisfies;
        private float mTimeBetweenSatisfies;

        public TimerNodeInstance(uint instanceId, ulong ownerTree, bool hasPromiseLink, 
                                bool satisfyOnStart, int numSatisfies, float timebetweenSatisfies, 
                                float nextDreamSelectionProbability, bool isRoot)
            : base(instanceId, ownerTree, 245410120u, isRoot)
        {
            mPromiseLink = hasPromiseLink;
            mSatisfyOnStart = satisfyOnStart;
            mNumberSatisfies = numSatisfies;
            mTimeBetweenSatisfies = timebetweenSatisfies;
            // A checked cast: a probability outside 0..255 throws OverflowException instead of
            // wrapping, and fractions are dropped.
            mNextDreamSelectionProbability = checked((byte)nextDreamSelectionProbability);

            if(mNumberSatisfies <= 0)
            {
                DreamTree tree = DreamsAndPromisesManager.GetTree(ownerTree);
                if (tree == null)
                {
                    return;
                }

                string treeName = tree.Name;
            }
        }

        public bool SatisfyOnStart
        {
            get
            {
                return mSatisfyOnStart;
            }
        }

        public int NumberOfSatisfies
        {
            get
            {
                return mNumberSatisfies;
            }
        }

        public float TimeBetweenSatisfies
        {
            get
            {
                return mTimeBetweenSatisfies;
            }
        }

        /// <summary>
        /// activateListener is ignored for timer nodes.
        /// </summary>
        public override ActiveNodeBase CreateNode(Sim owner, ActiveNodeBase parent, bool activateListener)
        {
            return new ActiveTimerNode(owner, this, parent);
        }

        /// <summary>
        /// No parent is set; the subject comes from the exported data.
        /// </summary>
        public override ActiveNodeBase CreateNodeFromExport(Sim owner, DreamExport data, bool activateListener)
        {
            return new ActiveTimerNode(owner, this, null, data.Subject);
        }

        /// <summary>
        /// Timer nodes keep no repeatable flag, so this does nothing.
        /// </summary>
        public override void SetRepeatable()
        {
            //empty, can not be changed
        }

        /// <summary>
        /// Returns null, so the debug path produces no node for timers.
        /// </summary>
        public override ActiveNodeBase CreateDebugNodeForTesting(Sim owner, ActiveNodeBase parent)
        { 
            // not enabled 
            return null;
        }

        /// <summary>
        /// Timer nodes are never shown and never start a tree.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                return false;
            }
        }

        public override bool PotentialStartNode
        {
            get
            {
                return false;
            }
        }
    }

}
