/*
 * Calls its delegate only for wrote-genre-book events whose genre equals the listener's genre.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.EventSystem
{
    public class WroteBookOfGenreEventListener : DelegateListener
    {
        protected BookData.BookGenres mGenre;

        protected WroteBookOfGenreEventListener() 
        { }

        public WroteBookOfGenreEventListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, BookData.BookGenres genre)
            : base(id, d, s, null)
        {
            mGenre = genre;
        }

        public override ListenerAction ProcessEvent(Event eventName)
        {
            WroteGenreBookEvent book = eventName as WroteGenreBookEvent;
            // The delegate receives the cast event; other genres keep the listener registered.
            if ( book.Genre == mGenre )
            {
                return mProcessEvent(book);
            }

            return ListenerAction.Keep;
        }
    }
}
