/*
 * Shows a debug notification that lists a book's data fields and is attached to the book.
 * Skill-book data is tried first and gives the longer list, adding skill, required level, points
 * per page, one-use and unlock fields. General data gives title, author, genre, length, value and
 * reading speeds. Data of neither kind shows nothing, yet the run still returns true.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    internal sealed class DEBUG_GetBookInfo : Sims3.Gameplay.Interactions.Interaction<Sim, Book>
    {
        // Fields
        public static readonly InteractionDefinition Singleton = new Definition();

        // Methods
        protected override bool Run()
        {
            BookSkillData skillMData = Target.Data as BookSkillData;
            BookGeneralData generalMData = Target.Data as BookGeneralData;
            if (skillMData != null)
            {
                // Pages per minute are shown for a normal reader and for a bookworm reader.
                string str = "Title: " + skillMData.Title + "\n Author: " + skillMData.Author + "\n Pages: " + skillMData.Length + "\n Value: $" + skillMData.Value + "\n Skill: " + skillMData.Skill + "\n Required Skill Level: " + skillMData.MinSkill + "\n Skill Points Per Page: " 
                    + skillMData.SkillPointsPerPage + "\n One Use: " + skillMData.OneUse + "\n Unlock Skill: " + skillMData.UnlockSkill + "\n PPM Normal: " + skillMData.PagesMinNorm + "\n PPM Book Worm: " + skillMData.PagesMinBW;

                // The kDebugAlert style marks the notification as debug output, and it is linked
                // to the book's object id.
                StyledNotification.Format format = new StyledNotification.Format(str, this.Target.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);
            }
            else if (generalMData != null)
            {
                string str = "Title: " + generalMData.Title + "\n Author: " + generalMData.Author + "\n Genre: " + generalMData.GenreLocalizedString + "\n Pages: " + generalMData.Length + "\n Value: $" + generalMData.Value + "\n PPM Normal: " + generalMData.PagesMinNorm + "\n PPM Book Worm: " + generalMData.PagesMinBW; 
                StyledNotification.Format format = new StyledNotification.Format(str, this.Target.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);
            }
            return true;
        }

        // Nested Types
        [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, Book, DEBUG_GetBookInfo>
        {
            protected override string GetInteractionName(Sim a, Book target, InteractionObjectPair interaction)
            {
                return "DEBUG_GetBookInfo";
            }

            protected override bool Test(Sim a, Book target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always offered, and the name string is fixed rather than localized.
                return true;
            }
        }
    }
}
