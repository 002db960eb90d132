/*
 * Event about an active dream node that records whether it reports a fulfillment. The actor is the
 * node's owner, and the dream's identity is derived from the node each time it is read.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.DreamsAndPromises;
    using Sims3.Gameplay.Interfaces;
    using System.Text;

    public class DreamEvent : Event
    {
        private ActiveDreamNode mActiveDreamNode;
        private bool mIsFulfilled;

        private DreamEvent()
        {
        }

        /// <summary>
        /// The node must be non-null, because its Owner is read in the base call before the body
        /// runs.
        /// </summary>
        public DreamEvent(EventTypeId id, ActiveDreamNode activeDreamNode, bool isFulfillment)
            : base(id, activeDreamNode.Owner)
        {
            this.mActiveDreamNode = activeDreamNode;
            this.mIsFulfilled = isFulfillment;
        }

        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Dream: {0}\tIsFulfilled: {1}", this.DreamName.ToString(), this.IsFullfilled.ToString()));
            }
        }

        public ActiveDreamNode ActiveDreamNode
        {
            get
            {
                return this.mActiveDreamNode;
            }
        }

        public DreamNames DreamName
        {
            get
            {
                // Reads the node's primitive id on every call, narrows it to int, then casts it to
                // DreamNames, so the result follows the node rather than a stored value.
                return (DreamNames)((int)this.mActiveDreamNode.NodeInstance.PrimitiveId);
            }
        }

        public bool IsFullfilled
        {
            get
            {
                return this.mIsFulfilled;
            }
        }

    }
}
