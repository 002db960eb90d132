/*
 * A debug lot interaction that moves the acting Sim's whole household onto an empty target lot. It
 * is offered only when the lot has no household, the Sim has one, and the Sim lacks the
 * Ensorcelled buff. Run rechecks the lot and household conditions, but not the buff, before
 * moving.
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
	internal class MoveHouseholdIn : ImmediateInteraction<Sim, Lot>
	{
		[DoesntRequireTuning]
		private sealed class Definition : ImmediateInteractionDefinition<Sim, Lot, MoveHouseholdIn>
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return "DEBUG: Move Household In";
			}

			protected override bool Test(Sim sim, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// An Ensorcelled Sim is refused even when every household condition holds.
				if (target != null && target.Household == null && sim != null && sim.Household != null && sim.BuffManager != null && !sim.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.Ensorcelled))
				{
					return true;
				}
				return false;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			if (Target != null && Target.Household == null && Actor != null && Actor.Household != null)
			{
				// The household moves out first only when the Sim has a home lot. A household
				// without a home goes straight into MoveIn.
				if (Actor.LotHome != null)
				{
					Actor.Household.MoveOut();
				}
				Target.MoveIn(Actor.Household);
			}
			return true;
		}
	}
}
