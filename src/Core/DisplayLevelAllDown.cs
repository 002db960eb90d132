/*
 * A debug lot interaction that drops the lot's displayed floor level as far down as it goes in one
 * action. The test asks the lot whether a single step down is possible and requires the lot not to
 * be in use. Run then sends one large negative step.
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
	internal class DisplayLevelAllDown : ImmediateInteraction<Sim, Lot>
	{
		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, Lot, DisplayLevelAllDown>
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return "DEBUG: Display Level All Down";
			}

			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// This probes with a single step of -1. If even one level down is refused, the
				// menu entry is not offered.
				if (!target.ChangeDisplayLevelCheck(-1))
				{
					return false;
				}
				return !target.InUse && target != null;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			// -99 is sent instead of -1 so that one call covers every lower level, while the test
			// only confirmed that at least one lower level exists.
			Target.ChangeDisplayLevel(-99);
			return true;
		}
	}
}
