using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.EventSystem
{
    /// <summary>
    /// Fires on an exact relationship state, or optionally on states further along the same
    /// direction of the score scale.
    /// </summary>
    public class RelationshipEventListener : DelegateListener
    {
        protected LongTermRelationshipTypes mRelationshipState;
        bool mbAllowBetterOrWorse = true;

        protected RelationshipEventListener() 
        { }
        
        public RelationshipEventListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, 
            LongTermRelationshipTypes relationshipState, bool bAllowBetterOrWorse) : base(id, d, s, target)
        {
            mRelationshipState = relationshipState;
            mbAllowBetterOrWorse = bAllowBetterOrWorse;
        }

        public override ListenerAction ProcessEvent(Event eventName)
        {
            // The cast is not null-checked, so only relationship events may be routed here.
            RelationshipEvent relevent = eventName as RelationshipEvent;
            if (relevent.RelationshipState == mRelationshipState)
            {
                return mProcessEvent(relevent);
            }
            else if (mbAllowBetterOrWorse)
            {
                // We're allowing better (or worse) relationship states to pass through.
                // If the requested state has a non-negative score, any state with an
                // equal or higher score also fires the listener.
                // If the requested state has a negative score, any state with a
                // lower score also fires the listener.
                bool bResult = false;
                // If either state has no LTRData entry, only an exact match can fire.
                LTRData eventDataState = LTRData.Get(relevent.RelationshipState);
                LTRData listenerDataState = LTRData.Get(mRelationshipState);
                if (eventDataState != null && listenerDataState != null)
                {
                    // Example: a requested score of 20 fires for 20 or 50 but not 10. A requested
                    // score of -20 fires for -40 but not -20 itself; that case is reached only
                    // through the exact-match branch.
                    if (listenerDataState.Score >= 0) // Event data is the better state in a numeric sense
                        bResult = (eventDataState.Score >= listenerDataState.Score);
                    else // Event data is the worse state in a numeric sense
                        bResult = (eventDataState.Score < listenerDataState.Score);
                }

                // We found a better or worse state than requested
                if (bResult)
                    return mProcessEvent(relevent);
            }

            return ListenerAction.Keep;
        }
    }
}
