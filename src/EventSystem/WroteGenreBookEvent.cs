/*
 * Event recording the genre and the quality of a book a sim wrote. The static usings bring the
 * nested BookGenres and WrittenBookQuality types into scope.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using static Sims3.Gameplay.Objects.BookData;
    using static Sims3.Gameplay.Skills.Writing;
    using System.Text;

    public class WroteGenreBookEvent : Event
    {
        private BookGenres mGenre;
        private WrittenBookQuality mQuality;

        protected WroteGenreBookEvent()
        {
        }

        public WroteGenreBookEvent(EventTypeId id, IActor a, IGameObject target, BookGenres genre, WrittenBookQuality quality)
            : base(id, a, target)
        {
            this.mGenre = genre;
            this.mQuality = quality;
        }

        /// <summary>
        /// After the base details, writes the genre and the quality as one tab-separated line, and
        /// skips a null builder.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Genre: {0}\tQuality: {1}", this.mGenre.ToString(), this.mQuality.ToString()));
            }
        }

        public BookGenres Genre
        {
            get
            {
                return this.mGenre;
            }

        }

        public WrittenBookQuality Quality
        {
            get
            {
                return this.mQuality;
            }
        }
    }
}
