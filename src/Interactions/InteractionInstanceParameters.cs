/*
 * Bundles what an interaction instance is created with: the definition and target pair, the actor,
 * the priority, how it was chosen, flag bits, the clicked hit and any selected objects. The
 * shorter constructors chain down to the eight-argument one, turning the autonomy and cancel
 * booleans into a search type and flags. The boolean properties are read back from flag bits or
 * the search type rather than stored. Being a struct, each Clone method copies this value and
 * changes only the pair, actor or search type in the copy, leaving the original untouched.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
    public struct InteractionInstanceParameters
    {
        private InteractionObjectPair mInteractionObjectPair;
        private IActor mActor;
        private InteractionPriority mPriority;
        private AutonomySearchType mAutonomySearchType;
        private InteractionFlags mFlags;
        private GameObjectHit mHit;
        private List<object> mSelectedObjects;

        /// <summary>
        /// Defaults to user-directed: isAutonomous is false, and the true lands in the next
        /// constructor's fifth parameter.
        /// </summary>
        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority)
            : this(iop, actor, priority, false, true)
        {
        }

        /// <summary>
        /// The fifth argument, named isAutonomousGreedy here, reaches the next constructor as
        /// cancellableByPlayer, so true means cancellable.
        /// </summary>
        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, bool isAutonomous, bool isAutonomousGreedy)
            : this(iop, actor, priority, isAutonomous, isAutonomousGreedy, default(GameObjectHit), null)
        {
        }

        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, GameObjectHit hit)
            : this(iop, actor, priority, isAutonomous, cancellableByPlayer, hit, null)
        {
        }

        /// <summary>
        /// Example: isAutonomous true and cancellableByPlayer false give search type Autonomy and
        /// flags Autonomous | Uncancellable; false and true give None and UserDirected alone.
        /// </summary>
        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, GameObjectHit hit, List<object> selectedObjects)
            : this(iop, actor, priority, isAutonomous ? AutonomySearchType.Autonomy : AutonomySearchType.None,
                  (isAutonomous ? InteractionFlags.Autonomous : InteractionFlags.UserDirected) | (cancellableByPlayer ? InteractionFlags.None : InteractionFlags.Uncancellable),
                  hit, selectedObjects, false)
        {
        }

        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, AutonomySearchType searchType, InteractionFlags flags)
            : this(iop, actor, priority, searchType, flags, default(GameObjectHit), null, false)
        {
        }

        /// <summary>
        /// wasInventoryStackOfObjectsPicked is kept only as the InventoryStack bit; it can add that
        /// bit to flags but never removes one already there.
        /// </summary>
        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, AutonomySearchType searchType, InteractionFlags flags, GameObjectHit hit, List<object> selectedObjects, bool wasInventoryStackOfObjectsPicked)
        {
            mInteractionObjectPair = iop;
            mActor = actor;
            mPriority = priority;
            mAutonomySearchType = searchType;
            mFlags = flags;
            if (wasInventoryStackOfObjectsPicked)
            {
                mFlags |= InteractionFlags.InventoryStack;
            }
            mHit = hit;
            mSelectedObjects = selectedObjects;
        }

        public IActor Actor
        {
            get { return mActor; }
            set { mActor = value; }
        }

        /// <summary>
        /// Target and InteractionDefinition return null when no pair is set, as in
        /// default(InteractionInstanceParameters).
        /// </summary>
        public IGameObject Target
        {
            get { return mInteractionObjectPair != null ? mInteractionObjectPair.Target : null; }
        }

        public GameObjectHit Hit
        {
            get { return mHit; }
        }

        public InteractionPriority Priority
        {
            get { return mPriority; }
            set { mPriority = value; }
        }

        public InteractionObjectPair InteractionObjectPair
        {
            get { return mInteractionObjectPair; }
        }

        public InteractionDefinition InteractionDefinition
        {
            get { return mInteractionObjectPair != null ? mInteractionObjectPair.InteractionDefinition : null; }
        }

        public AutonomySearchType AutonomySearchType
        {
            get { return mAutonomySearchType; }
        }

        public InteractionFlags Flags
        {
            get { return mFlags; }
        }

        public List<object> SelectedObjects
        {
            get { return mSelectedObjects; }
        }

        public bool Autonomous
        {
            get { return (mFlags & InteractionFlags.Autonomous) != 0; }
        }

        /// <summary>
        /// True when either Autonomous or ForceAutonomous is set, while Autonomous checks only the
        /// first bit.
        /// </summary>
        public bool EffectivelyAutonomous
        {
            get { return (mFlags & (InteractionFlags.Autonomous | InteractionFlags.ForceAutonomous)) != 0; }
        }

        /// <summary>
        /// Cancellable means the Uncancellable bit is clear, so a flags value of zero counts as
        /// cancellable.
        /// </summary>
        public bool CancellableByPlayer
        {
            get { return (mFlags & InteractionFlags.Uncancellable) == 0; }
        }

        public bool Continuation
        {
            get { return (mFlags & InteractionFlags.Continuation) != 0; }
        }

        public bool UserDirected
        {
            get { return (mFlags & InteractionFlags.UserDirected) != 0; }
        }

        public bool WasInventoryStackOfObjectsPicked
        {
            get { return (mFlags & InteractionFlags.InventoryStack) != 0; }
        }

        /// <summary>
        /// Read from the search type, not a flag; CloneForPostureTransition is where this code sets
        /// that type.
        /// </summary>
        public bool PostureTransition
        {
            get { return mAutonomySearchType == AutonomySearchType.PostureTransition; }
        }

        public void SetInteractionObjectPair(InteractionObjectPair iop)
        {
            mInteractionObjectPair = iop;
        }

        /// <summary>
        /// Because this changes a struct, calling it on a copy, such as a property's return value,
        /// updates only that copy.
        /// </summary>
        public void SetHit(ref GameObjectHit hit)
        {
            mHit = hit;
        }

        public InteractionInstanceParameters CloneForNewInteraction(InteractionDefinition definition)
        {
            // Keeps the current target and actor; both shorter overloads forward to the
            // three-argument one.
            return CloneForNewInteraction(definition, Target, mActor);
        }

        public InteractionInstanceParameters CloneForNewInteraction(InteractionDefinition definition, IGameObject target)
        {
            return CloneForNewInteraction(definition, target, mActor);
        }

        public InteractionInstanceParameters CloneForNewInteraction(InteractionDefinition definition, IGameObject target, IActor actor)
        {
            // Assigning this copies every field, including flags, hit and priority; the
            // selected-objects list reference is copied, so both values share one list.
            InteractionInstanceParameters clone = this;
            // A fresh pair is built from the definition and target, so the pair held by the
            // original is left as it was.
            clone.mInteractionObjectPair = new InteractionObjectPair(definition, target);
            clone.mActor = actor;
            return clone;
        }

        public InteractionInstanceParameters CloneForPostureTransition()
        {
            // Only the search type changes; flags, actor and pair are kept, so PostureTransition
            // is true on the clone alone.
            InteractionInstanceParameters clone = this;
            clone.mAutonomySearchType = AutonomySearchType.PostureTransition;
            return clone;
        }
    }
}
