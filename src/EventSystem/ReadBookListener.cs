/*
 * Calls its delegate when the event's target is a book whose data matches this listener's
 * BookData.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
    public class ReadBookListener : DelegateListener
    {
        /// <summary>
        /// Not persisted; the type and id below are, so GetData can fetch the data again after a
        /// load.
        /// </summary>
        [Persistable(false)]
        BookData mData;
        BookData.BookType mBookType;
        string mBookId;

        protected ReadBookListener() 
        { }

        public ReadBookListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, BookData bookData)
            : base(id, d, s, (GameObject)null)
        {
            // Store the data so we don't have to pull it out of the database every frame or so.
            mData = bookData;
            mBookType = bookData.MyType;
            mBookId = bookData.ID;
        }
        public override ListenerAction ProcessEvent(Event evt)
        {
            Book b = evt.TargetObject as Book;
            // Non-book targets are ignored, and the book's data is compared with == against the
            // cached data.
            if (b != null && b.Data == GetData())
            {
                return mProcessEvent(evt);
            }

            return ListenerAction.Keep;
        }

        private BookData GetData()
        {
            // Lazy lookup: fetched by type and id only while the cache is null, then reused.
            if (mData == null)
            {
                mData = BookData.GetBookData(mBookType,mBookId);
            }

            return mData;
        }
    }
}
