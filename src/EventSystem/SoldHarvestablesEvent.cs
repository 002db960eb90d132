namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using System.Text;

    public class SoldHarvestablesEvent : Event
    {
        private float mValue;

        protected SoldHarvestablesEvent()
        {
        }

        /// <summary>
        /// The id is fixed to kSoldProduce and the target is passed as null, so only the actor and
        /// the value identify the sale.
        /// </summary>
        public SoldHarvestablesEvent(IActor a, float value)
            : base(EventTypeId.kSoldProduce, a, null)
        {
            this.mValue = value;
        }

        /// <summary>
        /// Appends the value on a "Value" line after the base details. A null builder is left
        /// untouched.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Value: {0}", this.mValue.ToString()));
            }
        }

        public float Value
        {
            get
            {
                return this.mValue;
            }
        }

    }
}
