/*
 * Sim-to-description event that also carries the Relationship between the two.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Socializing;
    using Sims3.UI.Controller;

    public class RelationshipEvent : SimDescriptionTargetEvent
    {
        private Relationship mRelationship;

        protected RelationshipEvent()
        {
        }

        public RelationshipEvent(EventTypeId id, Sim s, SimDescription target, Relationship relationship)
            : base(id, s, target)
        {
            this.mRelationship = relationship;
        }

        /// <summary>
        /// Read from the relationship on every access rather than stored, so it gives the long-term
        /// state at the moment a listener reads it, not the state when the event was built.
        /// </summary>
        public LongTermRelationshipTypes RelationshipState
        {
            get
            {
                return this.mRelationship.LTR.CurrentLTR;
            }
        }

        public Relationship Relationship
        {
            get
            {
                return this.mRelationship;
            }
        }

    }
}
