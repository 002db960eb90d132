/*
 * Event with the fixed id kDonatedInsectToScience, raised for a sim with no target object. It
 * records the insect type and an integer value.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Insect;
    using System.Text;

    public class InsectDonationEvent : Event
    {
        private InsectType mInsectType;
        private int mValue;

        /// <summary>
        /// Private, so an instance can only be built with an insect type and a value.
        /// </summary>
        private InsectDonationEvent()
        {
        }

        public InsectDonationEvent(Actors.Sim actor, InsectType type, int value)
            : base(EventTypeId.kDonatedInsectToScience, actor)
        {
            this.mInsectType = type;
            this.mValue = value;
        }

        /// <summary>
        /// After the base details, writes the insect type and the value on one tab-separated line.
        /// A null builder is left untouched.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("InsectType: {0}\tValue: {1}", this.mInsectType.ToString(), this.mValue.ToString()));
            }
        }

        public InsectType InsectType
        {
            get
            {
                return this.mInsectType;
            }
        }

        public int Value
        {
            get
            {
                return this.mValue;
            }
        }

    }
}
