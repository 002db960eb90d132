/*
 * Raises a kGotPaid incremental event for an actor with no target object, using the amount paid as
 * the increment and a PayType tag that the detailed string adds after the base text.
 */
using System.Text;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
    public class GotPaidEvent : IncrementalEvent
    {
        public enum PayType
        {
            kCareerNormalPay,
            kCareerBonus,
            kCareerRetirementPay,
            kCareerVacationPay,
            kGig,
            kOpportunityReward,
            kBookRoyalties,
            kSoldIngredient,
            kSoldAlchemyItem,
            kSoldRockGem
        }

        private PayType mPayType;

        protected GotPaidEvent()
        {
        }

        public GotPaidEvent(IActor actor, float amount, PayType payType)
            : base(EventTypeId.kGotPaid, actor, null, amount)
        {
            mPayType = payType;
        }

        public PayType Type
        {
            get { return mPayType; }
        }

        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            // A null builder writes nothing at all, not even the base lines.
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine("PayType: " + mPayType);
            }
        }
    }
}
