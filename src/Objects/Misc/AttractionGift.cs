/*
 * Mailbox gift that takes its tuning and notification id from its own static fields and keeps the
 * receiving sim so the notification can name them. Its mailbox setup stores the recipient before
 * handing off to the base Gift, and its notification override puts that recipient where the base
 * puts the gift object.
 */
using Sims3.Gameplay.Abstracts;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Misc;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Misc
{
    public class AttractionGift : Gift          
    {
        [Tunable]
        [TunableComment("Gift tuning for gifts sent by NPCs that are attracted to a selectable sim.")]
        public static GiftTuning kAttractionGift = new GiftTuning();
        /// <summary>
        /// Set only in SetGiftParametersAndPutInMailbox, so it is null until that call has run.
        /// </summary>
        private SimDescription mSimReceivingGift = null;

        public AttractionGift() { }

        #region Gift Overrides

        public override GiftTuning GiftTuning
        {
            get { return kAttractionGift; }
        }

        public override TNSNames GiftTnsNotificationId
        {
            get { return TNSNames.AttractionGiftTNS; }
        }

        public override bool SetGiftParametersAndPutInMailbox(SimDescription simReceivingGift, List<ulong> simsGivingGifts)
        {
            // Stored before the base call, so it is kept even when the base finds no home mailbox
            // and returns false.
            this.mSimReceivingGift = simReceivingGift;
            return base.SetGiftParametersAndPutInMailbox(simReceivingGift, simsGivingGifts);
        }
        
        /// <summary>
        /// Same call as the base version, except that the recipient, not the gift object, fills the
        /// argument after the false flag.
        /// </summary>
        protected override void DisplayGiftTNS(object giverIconData, GameObject gift, SimDescription giftGiver)
        {
            // Display TNS.
            PlumbBob.SelectedActor.ShowTNSIfSelectable(
                GiftTnsNotificationId, 
                giverIconData, gift, null, giftGiver.IsFemale, false, mSimReceivingGift, giftGiver);
        }

        #endregion

    }
}
