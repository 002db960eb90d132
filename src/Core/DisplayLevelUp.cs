/*
 * A debug interaction that raises the displayed floor level of the active lot by exactly one. The
 * test limits it to the active lot, checks that a one-step rise is allowed, and requires the lot
 * not to be in use.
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
	internal class DisplayLevelUp : ImmediateInteraction<Sim, Lot>
	{
		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, Lot, DisplayLevelUp>
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return "DEBUG: Display Level Up";
			}

			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Other lots are rejected, which is not the case for the all-up variant.
				if (target != LotManager.ActiveLot)
				{
					return false;
				}
				if (!target.ChangeDisplayLevelCheck(1))
				{
					return false;
				}
				return !target.InUse && target != null;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			// One level, the same step the test checked with ChangeDisplayLevelCheck(1).
			Target.ChangeDisplayLevel(1);
			return true;
		}
	}
}
