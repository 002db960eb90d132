/*
 * Has a teen or older sim take a toddler book from a bookshelf and read it to a toddler.
 * AddInteractions builds per-toddler definitions. With exactly one toddler on the lot it adds one
 * entry naming that toddler; otherwise it adds one entry per toddler under a shared submenu. Each
 * instance resolves its toddler in Init, from the definition or else the nearest toddler. Run gets
 * the book, the player's pick or a random one when autonomous, then carries it and pushes
 * BookToddler_ReadWithMenu as a continuation for that toddler.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.ObjectPicker;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_ReadToToddler : Interaction<Sim, Bookshelf>
	{
		private sealed class Definition : InteractionDefinition<Sim, Bookshelf, Bookshelf_ReadToToddler>
		{
			/// <summary>
			/// Null on the Singleton definition; the instance then falls back to the closest
			/// toddler.
			/// </summary>
			public Sim Toddler;

			public string MenuText;

			public string[] MenuPath;

			public Definition()
			{
			}

			public Definition(Sim toddler, string menuText, string[] menuPath)
			{
				Toddler = toddler;
				MenuText = menuText;
				MenuPath = menuPath;
			}

			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Player-started entries pass unconditionally; autonomy needs a toddler on the
				// shelf's lot and at least one toddler book on the shelf.
				if (isAutonomous)
				{
					bool hasToddler = false;
					foreach (Sim sim in target.LotCurrent.GetSims())
					{
						if (sim.SimDescription.Toddler)
						{
							hasToddler = true;
						}
					}
					bool hasBooks = target.Inventory.AmountIn<BookToddler>() > 0;
					if (hasToddler)
					{
						return hasBooks;
					}
					return false;
				}
				return true;
			}

			protected override string GetInteractionName(Sim actor, Bookshelf target, InteractionObjectPair iop)
			{
				return MenuText;
			}

			public override string[] GetPath(bool isFemale)
			{
				return MenuPath;
			}

			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Bookshelf target, List<InteractionObjectPair> results)
			{
				// Toddlers are gathered from the actor's lot here, while the test looks at the
				// shelf's lot.
				if (!actor.SimDescription.TeenOrAbove || target.Inventory.AmountIn<BookToddler>() == 0)
				{
					return;
				}
				List<Sim> list = new List<Sim>();
				foreach (Sim sim in actor.LotCurrent.GetSims())
				{
					if (sim.SimDescription.Toddler)
					{
						list.Add(sim);
					}
				}
				if (list.Count == 0)
				{
					return;
				}
				if (list.Count == 1)
				{
					// A single toddler gets a "ReadWith" entry naming that toddler, with an empty
					// menu path.
					results.Add(new InteractionObjectPair(new Definition(list[0], LocalizeString("ReadWith", list[0]), new string[0]), target));
					return;
				}
				foreach (Sim item in list)
				{
					// With several toddlers, each entry is labelled by the toddler's first name
					// under one ReadWith submenu, so two toddlers give two entries.
					results.Add(new InteractionObjectPair(new Definition(item, item.SimDescription.FirstName, new string[1]
					{
						Localization.LocalizeString("Gameplay/Objects/BookToddler:ReadWithMenuText")
					}), target));
				}
			}

			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
			{
				NumSelectableRows = 1;
				IGameObject target = parameters.Target;
				headers = new List<HeaderInfo>();
				listObjs = new List<TabInfo>();
				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Title", "Ui/Tooltip/ObjectPicker:Name", 250));
				List<RowInfo> list = new List<RowInfo>();
				// Every toddler book is listed, with no readability test, unlike the picker in
				// Bookshelf_Read.
				foreach (BookToddler item in parameters.Target.Inventory.FindAll<BookToddler>(true))
				{
					List<ColumnInfo> columns = new List<ColumnInfo>();
					ThumbnailKey thumbnailKey = new ThumbnailKey(new ResourceKey(ResourceUtils.XorFoldHashString32("book_standard"), 23466547u, 1u), ThumbnailSize.Medium, ResourceUtils.HashString32(item.Data.GeometryState), ResourceUtils.HashString32(item.Data.MaterialState));
					columns.Add(new ThumbAndTextColumn(thumbnailKey, item.Data.Title));
					RowInfo row = new RowInfo(item, columns);
					list.Add(row);
				}
				TabInfo tab = new TabInfo("Coupon", Localization.LocalizeString("Ui/Caption/ObjectPicker:ToddlerBooks"), list);
				listObjs.Add(tab);
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		private const string sLocalizationKey = "Gameplay/Objects/Bookshelf/Bookshelf_ReadToToddler";

		private Sim mToddler;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Filter for GetClosestObject that accepts only toddler sims and halves the score of a
		/// toddler that is not standing, so 1.0 becomes 0.5.
		/// </summary>
		private bool IsToddler(IGameObject obj, ref float score)
		{
			if (obj is Sim && (obj as Sim).SimDescription.Toddler)
			{
				if (!((obj as Sim).Posture is Sim.StandingPosture))
				{
					score *= 0.5f;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the toddler from the definition, falling back to the toddler closest to the actor;
		/// Init calls this, and GetInteractionName calls it again while mToddler is null.
		/// </summary>
		private void GetToddlerFromDefinition()
		{
			mToddler = (InteractionDefinition as Definition).Toddler;
			if (mToddler == null)
			{
				mToddler = GlobalFunctions.GetClosestObject<Sim>(Actor, false, true, null, IsToddler);
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);
			GetToddlerFromDefinition();
		}

		public override string GetInteractionName()
		{
			if (mToddler == null)
			{
				GetToddlerFromDefinition();
			}
			return LocalizeString("ReadWith", mToddler);
		}

		protected override bool Run()
		{
			// With no picked book, only a player-started run fails here; autonomous runs choose a
			// random toddler book later.
			if (SelectedObjects == null || SelectedObjects.Count == 0)
			{
				if (!Autonomous)
				{
					Actor.AddExitReason(ExitReason.FailedToStart);
					return false;
				}
			}
			if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, Bookshelf.kTimeToWaitInLine))
			{
				return false;
			}
			if (!Actor.RouteToSlot(Target, Slots.Hash("Route")))
			{
				return false;
			}
			StandardEntry();
			// From here every exit path calls StandardExit and EndCommodityUpdates, passing true
			// only when the read continuation is pushed.
			BeginCommodityUpdates();
			BookToddler bookToddler = null;
			if (!Autonomous)
			{
				bookToddler = (SelectedObjects[0] as BookToddler);
			}
			else
			{
				List<BookToddler> list = Target.Inventory.FindAll<BookToddler>(true);
				if (list.Count > 0)
				{
					bookToddler = RandomUtil.GetRandomObjectFromList(list);
				}
			}
			if (bookToddler == null)
			{
				StandardExit();
				EndCommodityUpdates(succeeded: false);
				return false;
			}
			// A failed removal ends entry and commodity updates and fails the interaction.
			if (!Target.Inventory.TryToRemove(bookToddler))
			{
				StandardExit();
				EndCommodityUpdates(succeeded: false);
				return false;
			}
			Target.AnimateGetBook(Actor, bookToddler, false);
			CarrySystem.EnterWhileHolding(Actor, bookToddler);
			Target.UpdateVisualState();
			bookToddler.MyShelf = Target;
			// A cancel that arrived while the book was being taken is cleared, and the carried
			// book is put away before the interaction fails.
			if (Actor.HasExitReason(ExitReason.Canceled))
			{
				Actor.RemoveExitReason(ExitReason.Canceled);
				bookToddler.PutBookAway(Actor, false);
				StandardExit();
				EndCommodityUpdates(succeeded: false);
				return false;
			}
			// The toddler read interaction targets the carried book and takes this run's priority,
			// autonomy and cancellability; it is pushed as a continuation so the read follows this
			// pickup.
			InteractionInstance interaction = new BookToddler_ReadWithMenu.SubDefinition(mToddler).CreateInstance(bookToddler, Actor, GetPriority(), Autonomous, CancellableByPlayer);
			Actor.InteractionQueue.PushAsContinuation(interaction, true);
			StandardExit();
			EndCommodityUpdates(succeeded: true);
			return true;
		}
	}
}
