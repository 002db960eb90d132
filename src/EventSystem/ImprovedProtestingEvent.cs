/*
 * Event that reports a Sim's protest situation: its type, cause and outcome, and whether it
 * started or finished. The event id is fixed to kImprovedProtestEvent, and every field is public
 * and set in the constructor.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.EventSystem
{
    #region ImprovedProtestingEvent
    public class ImprovedProtestingEvent : Event
    {
        public ImprovedProtestSituationType mProtestType;
        public ImprovedProtestCauses mProtestCause;
        public ImprovedProtestSituation.ProtestOutcomeType mOutcome;
        public bool mStarted;
        public bool mFinished;

        protected ImprovedProtestingEvent()
        { }
        /// <summary>
        /// Started and finished are separate flags, and the constructor does not check how they
        /// combine with each other or with the outcome.
        /// </summary>
        public ImprovedProtestingEvent(Sim sim, ImprovedProtestSituationType type, 
            ImprovedProtestCauses cause, bool started, bool finished, ImprovedProtestSituation.ProtestOutcomeType outcome)
            : base(EventTypeId.kImprovedProtestEvent, sim)
        {
            mProtestType = type;
            mProtestCause = cause;
            mStarted = started;
            mFinished = finished;
            mOutcome = outcome;
        }
    }
    #endregion
}
