/*
 * Mailbox gift for daycare customers that differs from the base Gift only in returning its own
 * static tuning and its own notification id; selection and delivery are inherited.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Misc
{
    public class DaycareCustomerGift : Gift
    {
        [Tunable]
        [TunableComment("Gift tuning for gifts send by the Daycare career customers.")]
        public static GiftTuning kDaycareCustomerGift = new GiftTuning();

        public DaycareCustomerGift() { }

        #region Gift Overrides
        public override GiftTuning GiftTuning
        {
            get { return kDaycareCustomerGift; }
        }

        public override TNSNames GiftTnsNotificationId
        {
            get { return TNSNames.GotDaycareCustomerGiftTNS; }
        }

        #endregion
    }
}
