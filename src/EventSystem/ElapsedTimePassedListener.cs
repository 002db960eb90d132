/*
 * Listener that stays registered until a time-passed event for its own script object reports an
 * increment longer than a minute threshold.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.EventSystem
{
    public class ElapsedTimePassedListener : EventListener
    {
        float mMinutesToSatisfy;

        protected ElapsedTimePassedListener() 
        { }

        public ElapsedTimePassedListener(EventTypeId id, ScriptObject s, float minutesNeeded)
            : base(id, s, null)
        {
            mMinutesToSatisfy = minutesNeeded;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            // Events for other actors, and events that are not TimePassedEvent, leave the listener
            // in place.
            if (e.Actor == ScriptObject)
            {
                TimePassedEvent timePassed = e as TimePassedEvent;
                if (timePassed != null)
                {
                    float hoursElapsed = timePassed.Increment;
                    // The increment is in hours and is converted to minutes with a strict
                    // comparison. With 30 minutes needed, 0.5 h gives 30 and keeps the listener,
                    // while 0.6 h gives 36 and removes it. Each event is judged alone and not
                    // accumulated.
                    if (hoursElapsed * 60 > mMinutesToSatisfy)
                    {
                        // Done with this one...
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
    }
}
