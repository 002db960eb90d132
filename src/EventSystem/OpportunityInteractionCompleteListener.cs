using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
    /// <summary>
    /// Tracks interactions by the listener's own actor against a target list, a target lot, or any
    /// valid target, and counts the targets used.
    /// </summary>
    public class OpportunityInteractionCompleteListener : EventListener
    {
        protected ProcessEventDelegate mProcessEvent;
        List<IGameObject> mTargets;
        Type mInteractionDefType;
        public bool mAnyTargetValid;		/* used by event gathered opportunity interactions */
        /// <summary>
        /// Only consulted when a Remove result arrives while not in any-target mode.
        /// </summary>
        public bool mOnlyMainMatters;		// More than one target can be passed in.  This means that one of them should be the main
                                            // target for the listener.  If this is true, only interaction on the main target matters.
        public bool mOnlyOnTargetLot;       /* used by event gathered opportunity interactions */
        /// <summary>
        /// NumRequired defaults to zero, so unless it is set, the first matching event ends the
        /// listener.
        /// </summary>
        public int NumRequired;				/* used by event gathered opportunity interactions */
        protected Void_Delegate_GameObject mTargetRemovedFromListCallback;

        public ProcessEventDelegate Delegate
        {
            get
            {
                return mProcessEvent;
            }
        }

        public Type InteractionDefinitionType
        {
            get
            {
                return mInteractionDefType;
            }
        }

        List<IGameObject> mTargetsUsed = new List<IGameObject>();

        protected OpportunityInteractionCompleteListener() 
        { }

        public OpportunityInteractionCompleteListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, List<IGameObject> targets, Type intDefType,
            Void_Delegate_GameObject targetRemovedCallback)
            : base(id, s, null)
        {
            mProcessEvent = d;
            mTargets = targets;
            mInteractionDefType = intDefType;
            mTargetRemovedFromListCallback = targetRemovedCallback;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            // Events for any actor other than the owning script object are ignored.
            if (e.Actor == ScriptObject)
            {
                // In lot mode the main target is treated as a Lot, and the delegate result is
                // returned as is without counting any targets.
                if (mOnlyOnTargetLot)
                {
                    if (e.Actor.LotCurrent == (GetMainTarget() as Lot))
                    {
                        return mProcessEvent(e);
                    }
                }
                else if (mTargets.Contains(e.TargetObject) || (mAnyTargetValid && !mTargetsUsed.Contains(e.TargetObject)))
                {
                    ListenerAction action = mProcessEvent(e);
                    // Only a Remove result from the delegate consumes a target; Keep leaves the
                    // lists unchanged.
                    if (action == ListenerAction.Remove)
                    {
                        // Take this one out of the list so it isn't used again...
                        if (!mAnyTargetValid)
                        {
                            // Only care if this is the main target...
                            if (mOnlyMainMatters && GetMainTarget() == e.TargetObject)
                            {
                                return ListenerAction.Remove;
                            }
                            // The target moves from the pending list to the used list and is
                            // reported through the callback, which receives null if the object is
                            // not a GameObject.
                            mTargets.Remove(e.TargetObject);
                            if (mTargetRemovedFromListCallback != null)
                            {
                                mTargetRemovedFromListCallback(e.TargetObject as GameObject);
                            }
                        }
                        mTargetsUsed.Add(e.TargetObject);
                        // Opportunity UI is refreshed after every consumed target.
                        OpportunityTrackerModel.FireOpportunitiesChanged();
                    }

                    // Ends when the fixed targets run out, or once the used count reaches
                    // NumRequired. For example, with NumRequired 3 the third consumed target ends
                    // it.
                    if ((mTargets.Count == 0 && !mAnyTargetValid) || (NumRequired <= mTargetsUsed.Count))
                    {
                        // Done with these targets...
                        return ListenerAction.Remove;
                    }
                }
            }

            return ListenerAction.Keep;
        }

        public override string ToString()
        {
            return EventId.ToString();
        }

        public int CurrentNum
        {
            get
            {
                if (mTargetsUsed != null)
                {
                    return mTargetsUsed.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Lot-mode listeners never accept a target here.
        /// </summary>
        public bool IsTargetValid(IGameObject target)
        {
            if (mOnlyOnTargetLot)
            {
                return false;
            }
            else if (mAnyTargetValid)
            {
                return  ((!mTargetsUsed.Contains(target)) && Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(mInteractionDefType, target as GameObject));
            }

            return mTargets.Contains(target);
        }

        public bool InteractionOfType(InteractionDefinition intDef)
        {
            return (intDef.GetType() == mInteractionDefType);
        }

        /// <summary>
        /// The first target in the list is treated as the main one, so reordering the list changes
        /// which target is main.
        /// </summary>
        public IGameObject GetMainTarget()
        {
            if (mTargets.Count > 0)
            {
                return mTargets[0];
            }

            return null;
        }

        //This method finds the old target in the list of targets and swaps it with the new one.  
        //Returns true if this is successful and false otherwise
        public bool SwapOutTarget(IGameObject oldTarget, IGameObject newTarget)
        {
            //find the index of the old target object
            int index = mTargets.FindIndex(delegate(IGameObject myObj) { return oldTarget == myObj; });

            //if it was found we can just swap out the object in the array
            if (index >= 0 && index < mTargets.Count)
            {
                mTargets[index] = newTarget;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new list with pending targets first, then used ones; changing it does not
        /// affect the listener.
        /// </summary>
        public List<IGameObject> AllTargets
        {
            get 
            {
                List<IGameObject> allTargets = new List<IGameObject>(); 
                allTargets.AddRange(mTargets);
                allTargets.AddRange(mTargetsUsed);

                return allTargets;
            }
        }

        /// <summary>
        /// Returns the live list; callers who change it change the targets this listener matches.
        /// </summary>
        public List<IGameObject> CurrentTargets
        {
            get
            {
                return mTargets;
            }
        }
    }
   
}
