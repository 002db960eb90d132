/*
 * Lets a sim take a book from a bookshelf into its own inventory. A definition may carry a fixed
 * book. The default Singleton carries none, so Run asks the player to choose from the shelf's top
 * stack items through a modal picker. Run first waits its turn in the shelf's line and routes to
 * the shelf's "Route" slot, then moves the book and plays the get-book animation.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	public class Bookshelf_GetBook : Interaction<Sim, Bookshelf>
	{
		public sealed class Definition : InteractionDefinition<Sim, Bookshelf, Bookshelf_GetBook>
		{
			private Book mBook;

			public Book Book => mBook;

			public Definition()
			{
			}

			public Definition(Book book)
			{
				mBook = book;
			}

			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (Book != null)
				{
					// A fixed book must still be on this shelf and not already carried by this
					// sim.
					return Book.InInventory && target.Inventory.Contains(Book) && !a.Inventory.Contains(Book);
				}
				// With no fixed book, the test passes whenever the shelf holds anything, even if
				// none of it is a book.
				return !target.Inventory.IsEmpty;
			}
		}

		public static Book PickBook(List<IGameObject> theList)
		{
			// When a modal dialog cannot start, null comes back and Run cancels the interaction.
			if (!UIUtils.IsOkayToStartModalDialog())
			{
				return null;
			}
			List<ObjectListPickerInfo> list = new List<ObjectListPickerInfo>(theList.Count);
			foreach (IGameObject gameObject in theList)
			{
				// Non-book items are left out of the picker, and a picker result that is not a
				// Book becomes null.
				if (gameObject is Book)
				{
					Book book = gameObject as Book;
					string text = book.CatalogName;
					list.Add(new ObjectListPickerInfo(text, gameObject));
				}
			}
			return ObjectListPickerDialog.Show(LocalizeString("OK"), LocalizeString("Cancel"), list) as Book;
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		private const string sLocalizationKey = "Gameplay/Objects/Bookshelf/Bookshelf_GetBook";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		protected override bool Run()
		{
			if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, Bookshelf.kTimeToWaitInLine))
			{
				return false;
			}
			if (!Actor.RouteToSlot(Target, Slots.Hash("Route")))
			{
				return false;
			}
			Definition definition = base.InteractionDefinition as Definition;
			Book book = definition.Book;
			if (book == null)
			{
				List<IGameObject> topStackItems = Target.Inventory.GetTopStackItems();
				book = PickBook(topStackItems);
			}
			StandardEntry();
			// The containment check catches a book that left the shelf while the sim queued,
			// routed or picked.
			if (book == null || !Target.Inventory.Contains(book))
			{
				Actor.AddExitReason(ExitReason.Canceled);
				StandardExit();
				return false;
			}
			if (Actor.Inventory.TryToMove(book))
			{
				Target.AnimateGetBook(Actor, book, true);
				StandardExit();
				return true;
			}
			// When the move into the sim's inventory fails, the shelf's visual state is refreshed
			// and the interaction fails.
			Target.UpdateVisualState();
			StandardExit();
			return false;
		}
	}
}
