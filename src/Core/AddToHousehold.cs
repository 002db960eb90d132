/*
 * A debug lot interaction that moves the acting Sim out of its own household and into the
 * household that lives on the target lot. The definition's test offers it only when both the lot
 * and the Sim have a household. Run checks the same conditions again before it moves the Sim.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Core
{
	internal class AddToHousehold : ImmediateInteraction<Sim, Lot>
	{
		[DoesntRequireTuning]
		private sealed class Definition : ImmediateInteractionDefinition<Sim, Lot, AddToHousehold>
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return "DEBUG: Add to Household";
			}

			protected override bool Test(Sim sim, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (target != null && target.Household != null && sim != null && sim.Household != null)
				{
					return true;
				}
				return false;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			if (Target != null && Target.Household != null && Actor != null && Actor.Household != null)
			{
				// The Sim is removed before it is added. If the Sim already belongs to the target
				// lot's household, it is taken out of that household and put back into it.
				Actor.Household.RemoveSim(Actor);
				Target.Household.AddSim(Actor);
			}
			return true;
		}
	}
}
