/*
 * Moves every book from the household's shared family inventory onto a bookshelf on the sim's home
 * lot. The test offers it only when three things hold: the shelf is not in use, the family
 * inventory holds at least one book, and the shelf sits on the actor's home lot.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_AddFamilyInventoryBooks : ImmediateInteraction<Sim, Bookshelf>
	{
		private sealed class Definition : ImmediateInteractionDefinition<Sim, Bookshelf, Bookshelf_AddFamilyInventoryBooks>
		{
			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				Inventory inventory = a.Household.SharedFamilyInventory.Inventory;
				Book book = inventory.Find<Book>();
				return !target.InUse && book != null && target.LotCurrent == a.LotHome;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			Inventory inventory = Actor.Household.SharedFamilyInventory.Inventory;
			List<Book> list = inventory.FindAll<Book>(true);
			if (list.Count > 0)
			{
				foreach (Book item in list)
				{
					// A book whose add fails is put back into the family inventory.
					inventory.TryToRemove(item);
					if (!Target.Inventory.TryToAdd(item))
					{
						inventory.TryToAdd(item);
					}
				}
			}
			// Returns true even when some or all of the books went back to the family inventory.
			return true;
		}
	}
}
