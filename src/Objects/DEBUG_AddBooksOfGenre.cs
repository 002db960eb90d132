/*
 * Stocks a bookshelf with randomly chosen general books of one genre, replacing whatever the shelf
 * held. The shared Singleton definition is only a template: AddInteractions expands it into one
 * menu entry per genre under a "Stock With Genre..." submenu, and each entry is a Definition
 * carrying its own genre. When an entry is chosen, Run reads the genre back from that definition,
 * empties the inventory and draws titles without repeats up to the shelf's tuned maximum. It then
 * records the genre on the shelf and reports the count in a notification.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects
{
    sealed class DEBUG_AddBooksOfGenre : ImmediateInteraction<Sim, Bookshelf>
    {
        /// <summary>
        /// Built with the parameterless constructor, so its genre defaults to Fiction and its menu
        /// path and text are unset; it serves to generate the per-genre entries rather than being
        /// shown itself.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Bookshelf, DEBUG_AddBooksOfGenre>
        {
            public string[] MenuPath;
            public string MenuText = String.Empty;
            public BookData.BookGenres Genre = BookData.BookGenres.Fiction;

            public Definition() { }
            public Definition(string text, string tier1, BookData.BookGenres genre)
            {
                MenuText = text;
                MenuPath = new string[] { tier1 };
                Genre = genre;
            }

            public override string[] GetPath(bool isFemale)
            {
                return MenuPath;
            }

            /// <summary>
            /// Every value of the genre enum except None yields an entry, so a genre added to the
            /// enum gets a menu item with no change here; the enum name becomes the menu text.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Bookshelf target, List<InteractionObjectPair> results)
            {
                foreach (BookData.BookGenres val in Enum.GetValues(typeof(BookData.BookGenres)))
                {
                    if (val != BookData.BookGenres.None)
                    {
                        results.Add(new InteractionObjectPair(new Definition(val.ToString(), "Stock With Genre...", val), iop.Target));
                    }
                }
            }

            protected override string GetInteractionName(Sim a, Bookshelf target, InteractionObjectPair interaction)
            {
                return MenuText;
            }

            protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            Definition definition = InteractionDefinition as Definition;
            // The shelf is cleared first, so stocking replaces rather than adds, and this happens
            // even when the genre turns out to have no books.
            Target.Inventory.DestroyItems();

            List<BookGeneralData> bookList = null;
            if (BookData.GenreToBookData.TryGetValue(definition.Genre, out bookList))
            {
                // Copied because titles are removed from the list below; removing them from the
                // shared table would drop them for every later stocking.
                bookList = new List<BookGeneralData>(bookList);
            }

            if (bookList == null || bookList.Count == 0)
            {
                StyledNotification.Format format = new StyledNotification.Format(
                    "There are no " + BookData.GetGenreLocalizedString(definition.Genre) + " books defined in Books.xls.", Target.ObjectId,
                    StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
                Target.LibraryGenre = definition.Genre;
                return true;
            }

            int addCount = 0;
            // The count is checked before each add, so up to Max books can be added; for
            // example, with a maximum of 10 and 20 titles, 10 books go on the shelf.
            while (bookList.Count > 0 && addCount < Target.BookshelfTuning.MaxGeneralBooksForLibraryBookShelves)
            {
                // Each pick is removed from the copy, so no title lands on the shelf twice.
                int roll = RandomUtil.GetInt(bookList.Count - 1);
                BookGeneral bookInInventory = BookGeneral.CreateOutOfWorld(bookList[roll]);
                bookInInventory.MyShelf = Target;
                Target.Inventory.TryToAdd(bookInInventory);
                bookList.RemoveAt(roll);
                addCount++;
            }

            Target.LibraryGenre = definition.Genre;

            StyledNotification.Format formatt = new StyledNotification.Format(addCount + " " + BookData.GetGenreLocalizedString(definition.Genre) + " books were added to this bookshelf.",
                Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(formatt);

            Target.UpdateVisualState();
            return true;
        }
    }
}
