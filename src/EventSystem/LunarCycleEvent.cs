/*
 * Event with no Sim attached that carries a lunar phase; the caller chooses the event id.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class LunarCycleEvent : Event
    {
        public LunarCycleManager.LunarPhase mLunarPhase;

        protected LunarCycleEvent()
        {
        }

        /// <summary>
        /// Only the id is passed to the base, so the event has no actor or target.
        /// </summary>
        public LunarCycleEvent(EventTypeId id, LunarCycleManager.LunarPhase lunarPhase)
            : base(id)
        {
            mLunarPhase = lunarPhase;
        }
    }
}
