/*
 * Opens a home-lot bookshelf's inventory in the HUD. The test hides the interaction when that
 * shelf's inventory is already the HUD's secondary inventory. Otherwise it requires the shelf to
 * be unused and on the actor's home lot. Run just asks the HUD model to open the shelf's
 * inventory.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Objects
{
	internal sealed class Bookshelf_OpenInventory : ImmediateInteraction<Sim, Bookshelf>
	{
		private sealed class Definition : ImmediateInteractionDefinition<Sim, Bookshelf, Bookshelf_OpenInventory>
		{
			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				HudModel hudModel = Responder.Instance.HudModel as HudModel;
				if (hudModel.SecondaryInventory != null && hudModel.SecondaryInventory == target.InventoryComp.InventoryUIModel)
				{
					return false;
				}
				return !target.InUse && target.LotCurrent == a.LotHome;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			HudModel.OpenObjectInventoryForOwner(Target);
			return true;
		}
	}
}
