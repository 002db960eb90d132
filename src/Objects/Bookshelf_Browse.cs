/*
 * Lists a library bookshelf's books in up to two system notifications: titles the actor can read
 * and titles it cannot. The test requires the shelf's lot to be a library venue and the shelf
 * inventory to be nonempty. Run sorts each book by TestReadBook and builds each list as titles
 * separated by blank lines.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_Browse : ImmediateInteraction<Sim, Bookshelf>
	{
		private sealed class Definition : InteractionDefinition<Sim, Bookshelf, Bookshelf_Browse>
		{
			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return target.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Library && !target.Inventory.IsEmpty;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			string text = string.Empty;
			string unreadable = string.Empty;
			// The tooltip callback is passed only because TestReadBook takes it by reference; its
			// value is never shown here.
			GreyedOutTooltipCallback greyedOutTooltipCallback = null;
			foreach (Book item in Target.Inventory.FindAll<Book>(true))
			{
				if (item.TestReadBook(Actor, Autonomous, ref greyedOutTooltipCallback))
				{
					string current = text;
					text = current + item.Data.Title + "\n\n";
				}
				else
				{
					string current = unreadable;
					unreadable = current + item.Data.Title + "\n\n";
				}
			}
			// A notification appears only for a nonempty list, so a shelf whose books are all
			// readable shows just one notification.
			if (text != string.Empty)
			{
				StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Bookshelf/Bookshelf_Browse:ReadableBooks", Actor, text), Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
			}
			if (unreadable != string.Empty)
			{
				StyledNotification.Format unreadableFormat = new StyledNotification.Format(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Bookshelf/Bookshelf_Browse:UnreadableBooks", Actor, unreadable), Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(unreadableFormat);
			}
			return true;
		}
	}
}
