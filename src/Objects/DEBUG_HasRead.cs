/*
 * Shows a sim's reading history as debug notifications. It first gives a summary of how many
 * entries the sim's read-book record holds, then one notification per entry with its ID, title,
 * current page, times read and finish time. Titles come from looking the ID up in the general book
 * table and then in the skill book table.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Targets any game object, so the menu entry can appear on anything; the data shown always
    /// belongs to the acting sim, never the target.
    /// </summary>
    sealed class DEBUG_HasRead : Interaction<Sim, IGameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : InteractionDefinition<Sim, IGameObject, DEBUG_HasRead>
        {
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
                return "Show Read Books";
            }

            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            int ReadBooks = Actor.ReadBookDataList.Count;
            string message = Actor.Name + " is reading/has read " + ReadBooks + " book(s).";

            StyledNotification.Format format = new StyledNotification.Format(message, Actor.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
            StyledNotification.Show(format);

            // Declared once outside the loop and reused as out targets for each lookup.
            BookGeneralData gen;
            BookSkillData skill;

            foreach (ReadBookData mBook in Actor.ReadBookDataList.Values)
            {

                string title = "No Title";
                // The general table is checked before the skill table; an ID found in neither
                // keeps the "No Title" placeholder.
                if (BookData.BookGeneralDataList.TryGetValue(mBook.BookID, out gen))
                {
                    title = gen.Title;
                }
                else if (BookData.BookSkillDataList.TryGetValue(mBook.BookID, out skill))
                {
                    title = skill.Title;
                }

                message = "Book ID: " + mBook.BookID + "\n Book Title: " + title +
                "\n Current Page: " + mBook.CurrentPage + "\n Times Read: " + mBook.TimesRead +
                "\n Time Finished: " + mBook.TimeFinished;

                format = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);

            }

            return true;
        }
    }
}
