using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using UI = Sims3.UI;

namespace Sims3.Gameplay.Objects.Misc
{
    /// <summary>
    /// Wedding gift; on delivery queues thank-you letters on the recipient's relationship with the
    /// partner.
    /// </summary>
    public class WeddingGift : Gift
    {
        [Tunable]
        [TunableComment("Maximum number of wedding gifts Just married couple should receive per day")]
        public static int kMaxNumberOfGiftsPerDay = 4;

        [Tunable]
        [TunableComment("Minimum LTR sim must have to decide to give newly weds a gift")]
        public static float kMinLTRToGiveGift = 40f;

        [Tunable]
        [TunableComment("LTR increase between gift giver and both married sims when Thank You card sent")]
        public static float kLTRGainForThankYouCard = 10f;

        [Tunable]
        [TunableComment("Gift tuning for Wedding Gifts.")]
        public static GiftTuning kWeddingGiftTuning = new GiftTuning();

        public WeddingGift() { }

        #region Gift Overrides

        public override GiftTuning GiftTuning
        {
            get { return kWeddingGiftTuning; }
        }

        public override TNSNames GiftTnsNotificationId
        {
            get { return TNSNames.GotWeddingGiftTNS; }
        }

        /// <summary>
        /// Assumes the recipient still exists; SimBDescID is 0 when no partner was recorded, and
        /// then no thank-you letters are queued and only the recipient's event is sent.
        /// </summary>
        public override void PostGiftTransferToSim(List<ulong> giftGivers)
        {
            base.PostGiftTransferToSim(giftGivers);

            SimDescription simADesc = SimDescription.Find(SimADescID);
            SimDescription simBDesc = SimDescription.Find(SimBDescID);
            if (simBDesc == null)
            {
                EventTracker.SendEvent(EventTypeId.kGotWeddingGift, simADesc.CreatedSim);
                return;
            }

            Sims3.Gameplay.Socializing.Relationship relA = simADesc.GetRelationship(simBDesc, true);

            if (relA.SimsNeedingThankyouLetters == null)
            {
                relA.SimsNeedingThankyouLetters = new List<ulong>();
            }

            // Since there has to be a one-to-one mapping between the IDs in
            // SimsNeedingThankYouLetters and the IDs in MailboxObject's GiftGiversList,
            // we can't just call AddRange here.
            foreach (ulong id in giftGivers)
            {
                relA.SimsNeedingThankyouLetters.Add(id);
            }

            // The event is sent once for each spouse with their instantiated sim.
            EventTracker.SendEvent(EventTypeId.kGotWeddingGift, simADesc.CreatedSim);
            EventTracker.SendEvent(EventTypeId.kGotWeddingGift, simBDesc.CreatedSim);
        }
        #endregion
    }
}
