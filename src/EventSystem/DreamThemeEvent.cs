/*
 * Event that names a dream theme key for one Sim, exposed read-only.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class DreamThemeEvent : Event
    {
        private string mDreamThemeKey;

        public string DreamThemeKey
        {
            get
            {
                return mDreamThemeKey;
            }
        }

        protected DreamThemeEvent()
        {
        }

        /// <summary>
        /// The actor is passed as both actor and target of the base event, so the Sim is its own
        /// target.
        /// </summary>
        public DreamThemeEvent(EventTypeId id, Sim actor, string dreamThemeKey)
            : base(id, actor, actor)
        {
            mDreamThemeKey = dreamThemeKey;
        }
    }
}
