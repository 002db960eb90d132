/*
 * Event that pairs one Sim with a brooding time, stored in a public float set by the constructor.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class BroodingEvent : Event
    {
        /// <summary>
        /// Public and writable, so any code that holds the event can change the time after
        /// construction.
        /// </summary>
        public float mBroodingTime;

        protected BroodingEvent()
        { }
        public BroodingEvent(EventTypeId id, Sim sim, float time)
            : base(id, sim)
        {
            mBroodingTime = time;
        }
    }
}
