/*
 * Lets the player pick one readable book from a bookshelf and read it. The test greys the
 * interaction out with a no-books tooltip when the shelf holds no books. It uses a
 * no-readable-books tooltip when every book is sheet music or fails TestReadBook.
 * PopulatePieMenuPicker builds one picker tab of the books that pass the same filter. Run reads
 * the selected row's book after waiting in line and routing to the shelf.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.ObjectPicker;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_Read : Interaction<Sim, Bookshelf>
	{
		/// <summary>
		/// The definition targets any IGameObject, so its test and picker work through
		/// target.Inventory rather than Bookshelf members.
		/// </summary>
		private sealed class Definition : InteractionDefinition<Sim, IGameObject, Bookshelf_Read>
		{
			protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				List<Book> list = target.Inventory.FindAll<Book>(true);
				if (list.Count == 0)
				{
					greyedOutTooltipCallback = new ReadTooltipClass(a, "Gameplay/Objects/Bookshelf/Bookshelf_ReadSomething:NoBooksToolTip").CannotReadTooltip;
					return false;
				}
				GreyedOutTooltipCallback readTooltipCallback = null;
				foreach (Book item in list)
				{
					// Sheet music is skipped here and in the picker, so a shelf holding only sheet
					// music counts as having no readable books.
					if (!(item is SheetMusic) && item.TestReadBook(a, isAutonomous, ref readTooltipCallback))
					{
						return true;
					}
				}
				greyedOutTooltipCallback = new ReadTooltipClass(a, "Gameplay/Objects/Bookshelf/Bookshelf_ReadSomething:NoReadableBooksToolTip").CannotReadTooltip;
				return false;
			}

			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
			{
				// Only one row can be selected, so the player reads a single book.
				NumSelectableRows = 1;
				IGameObject target = parameters.Target;
				headers = new List<HeaderInfo>();
				listObjs = new List<TabInfo>();
				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Title", "Ui/Tooltip/ObjectPicker:Name", 250));
				List<RowInfo> list = new List<RowInfo>();
				GreyedOutTooltipCallback greyedOutTooltipCallback = null;
				foreach (Book item in parameters.Target.Inventory.FindAll<Book>(true))
				{
					if (item is SheetMusic)
					{
						continue;
					}
					if (item.TestReadBook(parameters.Actor as Sim, parameters.Autonomous, ref greyedOutTooltipCallback))
					{
						List<ColumnInfo> columns = new List<ColumnInfo>();
						// Each thumbnail uses the shared standard book model, varied by hashes of
						// the book's geometry state and material state.
						ThumbnailKey thumbnailKey = new ThumbnailKey(new ResourceKey(ResourceUtils.XorFoldHashString32("book_standard"), 23466547u, 1u), ThumbnailSize.Medium, ResourceUtils.HashString32(item.Data.GeometryState), ResourceUtils.HashString32(item.Data.MaterialState));
						// Medical journals show a title built from the journal's owner and current
						// edition instead of the plain data title.
						if (item.Data is MedicalJournalData)
						{
							columns.Add(new ThumbAndTextColumn(thumbnailKey, ((MedicalJournalData)item.Data).GetTitle(((MedicalJournal)item).mOwner, ((MedicalJournalData)item.Data).CurrentEdition)));
						}
						else
						{
							columns.Add(new ThumbAndTextColumn(thumbnailKey, item.Data.Title));
						}
						RowInfo row = new RowInfo(item, columns);
						list.Add(row);
					}
				}
				TabInfo tab = new TabInfo("Coupon", Localization.LocalizeString("Ui/Caption/ObjectPicker:Books"), list);
				listObjs.Add(tab);
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		private const string sLocalizationKey = "Gameplay/Objects/Bookshelf/Bookshelf_Read";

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
			IGameObject gameObject = GetSelectedObject() as IGameObject;
			// The selected object must still be on the shelf before Read_GetBook takes over; a
			// book that has left the shelf makes Run return false without reading.
			return Target.Inventory.Contains(gameObject) && Target.Read_GetBook(Actor, gameObject, this);
		}
	}
}
