/*
 * Delegate listener that accepts any event whose id appears in a supplied list, so one listener
 * can cover several event types.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.EventSystem
{
    public class ChallengeListener : DelegateListener
    {
        List<EventTypeId> mEventTypeList = new List<EventTypeId>();
        
        #region Constructors
        
        public ChallengeListener()
        {}
        
        public ChallengeListener(EventTypeId id, ProcessEventDelegate d, List<EventTypeId> eventIDs)
            : base(id, d, null, null)
        {
            mEventTypeList = eventIDs;
        }
 
        #endregion

        // Distribute Events to Circumstances
        public override bool DoesEventApply(Event e)
        {
            // Matching is on event id only. The list is stored by reference, so caller changes to
            // it alter matching, and the default constructor's empty list matches nothing.
            if (mEventTypeList.Contains(e.Id))
                return true;
            
            return false;
        }
        
    }
}
