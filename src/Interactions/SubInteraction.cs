/*
 * Generic bases for sub-interactions: the interaction class adds nothing to Interaction, while the
 * definition gives every sub-interaction the same name and a test that never rejects.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
	abstract class SubInteraction<TActor, TTarget> : Interaction<TActor, TTarget>
		where TActor : class, IActor
		where TTarget : class, IGameObject
	{
	}

	abstract class SubInteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition<TActor, TTarget, TInteraction>
		where TActor : class, IActor
		where TTarget : class, IGameObject
		where TInteraction : InteractionInstance, new()
	{
		protected override string GetInteractionName(TActor actor, TTarget target, InteractionObjectPair interaction)
		{
			// Actor, target and pair are ignored, so every sub-interaction shows this name.
			return "Sub Interaction";
		}

		protected override bool Test(TActor actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Passes for any actor, target or autonomy setting and never sets the greyed-out
			// tooltip callback.
			return true;
		}
	}
}
