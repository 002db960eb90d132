/*
 * Event describing an opportunity with a given OpportunityEventType. It can be built from a live
 * Opportunity, which supplies the actor and name, or from a bare name when there is no opportunity
 * object.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Opportunities;
    using System;
    using Sims3.UI;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Autonomy;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Abstracts;

    public class OpportunityEvent : Event  
    {
        Opportunity mOpportunity;
        OpportunityEventType mType;
        OpportunityNames mName;

        public Opportunity Opportunity
        {
            get { return mOpportunity; }
        }
        public OpportunityEventType EventType
        {
            get { return mType; }
        }
        public OpportunityNames Name
        {
            get { return mName; }
        }

        private OpportunityEvent() { }
        /// <summary>
        /// Takes the actor from the opportunity and copies its Guid into Name, so Name is filled on
        /// both construction paths, while Opportunity stays null on the other one.
        /// </summary>
        public OpportunityEvent(EventTypeId id, Opportunity opportunity, OpportunityEventType type)
            : base(id, opportunity.Actor)
        {
            mOpportunity = opportunity;
            mName = opportunity.Guid;
            mType = type;
        }

        /// <summary>
        /// No actor or opportunity is set, so only the id, name and type are available.
        /// </summary>
        public OpportunityEvent(EventTypeId id, OpportunityNames name, OpportunityEventType type)
            : base(id)
        {
            mName = name;
            mType = type;
        }
    }
}
