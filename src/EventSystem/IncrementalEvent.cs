/*
 * Base for events that carry a float amount along with the actor and target. Subclasses such as
 * TimePassedEvent adjust the amount before it is stored.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using System.Text;

    public class IncrementalEvent : Event
    {
        private float mIncrement;

        protected IncrementalEvent()
        {
        }

        public IncrementalEvent(EventTypeId id, IActor a, IGameObject target, float increment)
            : base(id, a, target)
        {
            this.mIncrement = increment;
        }

        /// <summary>
        /// Appends the amount on an "Increment" line after the base details, and skips a null
        /// builder.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Increment: {0}", this.mIncrement.ToString()));
            }
        }

        public float Increment
        {
            get
            {
                return this.mIncrement;
            }
        }

    }
}
