/*
 * Relationship event that also takes a snapshot of the previous long-term state at construction.
 * Comparing OldLTR with the inherited RelationshipState, which is read live, gives the old and the
 * current states.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Socializing;
    using Sims3.UI.Controller;

    public class RelationshipLTRChangedEvent : RelationshipEvent
    {
        private LongTermRelationshipTypes mOldLTR;

        protected RelationshipLTRChangedEvent()
        {
        }

        public RelationshipLTRChangedEvent(EventTypeId id, Sim s, SimDescription target, Relationship relationship, LongTermRelationshipTypes oldLTR)
            : base(id, s, target, relationship)
        {
            this.mOldLTR = oldLTR;
        }

        public LongTermRelationshipTypes OldLTR
        {
            get
            {
                return this.mOldLTR;
            }
        }

    }
}
