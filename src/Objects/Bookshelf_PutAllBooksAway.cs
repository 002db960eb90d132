/*
 * Sends a sim to a bookshelf to shelve every book it carries. It is offered only when the sim's
 * inventory holds at least one book. Run waits in the shelf's line and routes to the "Route" slot
 * before moving any books.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_PutAllBooksAway : Interaction<Sim, Bookshelf>
	{
		private sealed class Definition : InteractionDefinition<Sim, Bookshelf, Bookshelf_PutAllBooksAway>
		{
			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return a.Inventory.AmountIn<Book>() > 0;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, Bookshelf.kTimeToWaitInLine))
			{
				return false;
			}
			if (Actor.RouteToSlot(Target, Slots.Hash("Route")))
			{
				int num = Target.MoveBooksFromSimToShelf(Actor);
			}
			// The visual state is refreshed and true is returned even when routing fails and no
			// book moves.
			Target.UpdateVisualState();
			return true;
		}
	}
}
