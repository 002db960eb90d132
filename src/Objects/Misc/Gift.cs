/*
 * Mailbox package that becomes real catalog objects when it is taken out of the mailbox.
 * SetGiftParametersAndPutInMailbox records the recipient, their partner and the giver ids, then
 * posts the package to the recipient's home mailbox. OnRemovalFromMailbox draws random products
 * filtered by the subclass's GiftTuning, pairs each with the next giver that still resolves, and
 * places it in the household's shared inventory, notifying only an active household. Unused giver
 * ids go to the PostGiftTransferToSim hook, and OnTransferComplete destroys the package itself.
 */
using System.Collections.Generic;

using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Hud;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Objects.Misc
{
    public abstract class Gift : GameObject, IAmPutInMailbox
    {
        public const string kPackageName = "Package";
        /// <summary>
        /// Id of the receiving sim; CreateGiftAndPutInInventory resolves the household from it at
        /// delivery time, not at posting time.
        /// </summary>
        public ulong SimADescID;
        /// <summary>
        /// Partner id; stays 0 when the recipient had no partner at posting.
        /// </summary>
        public ulong SimBDescID;
        /// <summary>
        /// Replaced by the caller's list reference in SetGiftParametersAndPutInMailbox, so the ids
        /// that OnRemovalFromMailbox removes are removed from that caller's list too.
        /// </summary>
        public List<ulong> GiftGiversList= new List<ulong>();

        
        protected Gift() {}

        public override void OnStartup()
        {
            // Lets the package sit in a sim inventory or a mailbox.
            AddComponent<ItemComponent>(new object[]{Sims3.Gameplay.ObjectComponents.ItemComponent.SimAndMailboxInventoryItem});
            // Keeps each package a separate inventory entry, so each keeps its own giver list.
            AddFlags(GameObject.FlagField.DoesNotStack);
        }

        public virtual void PostGiftTransferToSim(List<ulong> giftGivers) { }

        public virtual bool SetGiftParametersAndPutInMailbox(SimDescription simReceivingGift, List<ulong> simsGivingGifts)
        {
            // The fields are filled before the mailbox lookup, so they are set even when the
            // method returns false.
            SimADescID = simReceivingGift.SimDescriptionId;
            SimDescription temp = simReceivingGift.Partner;
            if (temp != null)
            {
                SimBDescID = temp.SimDescriptionId;
            }
            GiftGiversList = simsGivingGifts;

            Lot lotHome = simReceivingGift.LotHome;
            // A homeless recipient and a home lot with no mailbox both end in the same false
            // result, and the package is not posted.
            Mailbox matchingMailbox = lotHome == null ? null : lotHome.FindMailbox();

            if (matchingMailbox == null)
            {
                return false;
            }

            matchingMailbox.AddMail(this, false);

            return true;
        }

        /// <summary>
        /// Does nothing if the recipient or their household no longer exists, so a gift for a
        /// deleted sim is dropped without a notice.
        /// </summary>
        private void CreateGiftAndPutInInventory(BuildBuyProduct chosenGift, SimDescription giftGiver)
        {
            SimDescription simADesc = SimDescription.Find(SimADescID);
            if (simADesc != null)
            {
                Household household = simADesc.Household;
                if (household != null)
                {
                    // Created out of the world because it goes straight into an inventory.
                    GameObject gift = GlobalFunctions.CreateObjectOutOfWorld(chosenGift.ProductResourceKey) as GameObject;
                    
                    if (gift != null)
                    {
                        // A refused add destroys the new object, so no orphan is left outside the
                        // world and no notice is shown.
                        if (!household.SharedFamilyInventory.Inventory.TryToAdd(gift))
                        {
                            gift.Destroy();
                            gift = null;
                            return;
                        }

                        // Only the active household gets a notice; others receive the object
                        // silently.
                        if (household.IsActive)
                        {
                            object giverIconData = null;
                            // A giver with a live sim uses the sim as the icon; an unloaded giver
                            // falls back to its medium thumbnail key.
                            if (giftGiver.CreatedSim != null)
                            {
                                giverIconData = giftGiver.CreatedSim;
                            }
                            else
                            {
                                giverIconData = giftGiver.GetThumbnailKey(ThumbnailSize.Medium).mDescKey;
                            }

                            DisplayGiftTNS(giverIconData, gift, giftGiver);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overridable so a subclass can change what the notice shows; here the gift object fills
        /// the argument that AttractionGift fills with the recipient.
        /// </summary>
        protected virtual void DisplayGiftTNS(object giverIconData, GameObject gift, SimDescription giftGiver)
        {
            // Display TNS.
            PlumbBob.SelectedActor.ShowTNSIfSelectable(
                GiftTnsNotificationId,
                giverIconData, gift, null, giftGiver.IsFemale, false, gift, giftGiver);
        }

        /// <summary>
        /// Folds each tuning array into one bitmask by OR, so any listed flag matches; for example
        /// flags 0x1 and 0x4 give 0x5. An empty array leaves its mask at 0. The other numeric
        /// filter arguments are passed as fixed values.
        /// </summary>
        public static List<object> GetPossibleGifts(GiftTuning tuning)
        {
            uint category = 0;
            ulong subCategory = 0;
            ulong subCategory2 = 0;
            ulong roomSubCategory = 0;
            uint exceptions = 6656u;

            foreach (BuildBuyProduct.eBuyCategory cat in tuning.GiftBuyCategories)
            {
                category |= (uint)cat;
            }

            foreach (BuildBuyProduct.eBuySubCategory subCat in tuning.GiftBuySubCategories)
            {
                subCategory |= (ulong)subCat;
            }

            foreach (BuildBuyProduct.eBuySubCategory2 subCat2 in tuning.GiftBuySubCategories2)
            {
                subCategory2 |= (ulong)subCat2;
            }

            foreach (BuildBuyProduct.eBuyRoomSubCategory roomCat in tuning.GiftBuyRoomSubCategories)
            {
                roomSubCategory |= (ulong)roomCat;
            }

            List<object> gifts = UserToolUtils.GetObjectProductListFiltered(category, 0xcfffffff, subCategory, subCategory2, roomSubCategory,
                0, 0xffffffff, exceptions, 0);
            
            return gifts;
        }

        #region IAmPutInMailbox Implmenetation

        public void OnEnteringMailbox() { }

        /// <summary>
        /// The package has no use after its contents are handed over, so it removes itself.
        /// </summary>
        public void OnTransferComplete(Sim actor)
        {
            Destroy();
        }

        /// <summary>
        /// Runs the whole delivery: builds the product pool once, then gives at most one gift per
        /// giver id.
        /// </summary>
        public void OnRemovalFromMailbox(Sim actor)
        {
            List<object> possibleGifts = GetPossibleGifts(this.GiftTuning);
            // Counts gifts still owed; it drops only on a successful delivery.
            int numberGiverIDs = this.GiftGiversList.Count;

            
            SimDescription giftGiverSimDesc = null;
            ulong giftGiverSimDescID = 0L;

            // Stops when every giver has been served, the pool is empty, or no giver ids remain.
            // For givers [A, B, C] with B no longer found: A gets the first gift, the second
            // search drops B and uses C, the list is empty and the loop ends.
            while ((numberGiverIDs > 0) && (possibleGifts.Count > 0) && (GiftGiversList.Count > 0))
            {
                object chosenObject = RandomUtil.GetRandomObjectFromList(possibleGifts);
                BuildBuyProduct chosenGift = chosenObject as BuildBuyProduct;

                // With repeats off, a drawn product leaves the pool, so the same product is not
                // given twice in one delivery.
                if (!this.GiftTuning.CanGiveRepeats)
                {
                    possibleGifts.Remove(chosenGift);
                }

                if ((chosenGift == null) || 
                    (!chosenGift.ShowInCatalog))
                {
                    // A skipped entry, hidden or not a product, consumes no giver and always
                    // leaves the pool.
                    possibleGifts.Remove(chosenObject);
                    continue;
                }

                // Find the gift Giver
                do
                {
                    // Givers are taken in list order from the front, and each id leaves the list
                    // whether or not it resolves.
                    giftGiverSimDescID = GiftGiversList[0];
                    GiftGiversList.Remove(giftGiverSimDescID);
                    giftGiverSimDesc = SimDescription.Find(giftGiverSimDescID);

                } while ((GiftGiversList.Count > 0) && (giftGiverSimDesc == null));

                // Null here means the last ids tried all failed to resolve; no gift is made and
                // the emptied list ends the loop.
                if (giftGiverSimDesc != null)
                {
                    CreateGiftAndPutInInventory(chosenGift, giftGiverSimDesc);
                    numberGiverIDs--;
                }
            }

            // Receives only the ids not consumed, such as givers left over when the pool ran out
            // first.
            PostGiftTransferToSim(GiftGiversList);
        }

        public bool CanTransferToVisibleList()
        {
            return true;
        }

        #endregion
       
        #region Abstract methods that are implemented by child classes
        /// <summary>
        /// Subclasses supply their tuning, which decides the product pool and whether repeats are
        /// allowed.
        /// </summary>
        public abstract GiftTuning GiftTuning { get; }

        public abstract TNSNames GiftTnsNotificationId { get; }
        #endregion
    }
}
