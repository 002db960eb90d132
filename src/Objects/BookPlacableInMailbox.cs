/*
 * Books delivered by mailbox share two static values across all instances. Entering the mailbox
 * counts player-written books that ask for a delivery notice, removal flags book-club books, and
 * OnTransferComplete shows the notices and resets both values.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public class BookPlacableInMailbox : Book, IAmPutInMailbox
    {
        static bool sShowBookClubTns;
        static int sNumberOfWrittenBooks;

        /// <summary>
        /// The count persists until the next OnTransferComplete on any book.
        /// </summary>
        public void OnEnteringMailbox()
        {
            BookWritten book = this as BookWritten;
            if ((null != book) && book.ShowMailDeliveryTNS)
            {
                ++sNumberOfWrittenBooks;
            }
        }

        public void OnRemovalFromMailbox(Sim actor)
        {
            BookGeneral book = this as BookGeneral;
            if ((null != book) && (book.Data as BookGeneralData).FromBookClub)
            {
                sShowBookClubTns = true;
            }
        }
        
        public void OnTransferComplete(Sim actor)
        {
            if (sShowBookClubTns)
            {
                actor.ShowTNSIfSelectable(Mailbox.LocalizeString("BookClubReceived"), 
                    StyledNotification.NotificationStyle.kSystemMessage, actor.ObjectId);
                sShowBookClubTns = false;
            }
            // With exactly one written book, the message uses the Author and Title of the book
            // this method runs on; with more than one, a generic message is used.
            if (sNumberOfWrittenBooks > 0)
            {
                // One or more books the player wrote were mailed.
                string kNotificationText = (sNumberOfWrittenBooks > 1)
                    ? Mailbox.LocalizeString("WrittenBooksReceived")
                    : Mailbox.LocalizeString("WrittenBookReceived", Data.Author, Data.Title);
                actor.ShowTNSIfSelectable(kNotificationText, StyledNotification.NotificationStyle.kGameMessagePositive,
                    ObjectGuid.InvalidObjectGuid, actor.ObjectId);
                sNumberOfWrittenBooks = 0;
            }
        }

        public bool CanTransferToVisibleList()
        {
            return true;
        }
    }
}
