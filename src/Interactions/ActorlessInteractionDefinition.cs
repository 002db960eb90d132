/*
 * Tests an immediate interaction without using an actor. The target must convert to TTarget and
 * must not have its interactions disabled. The typed Test then runs with a null actor, and the
 * scuba lot tests make the final check. A nonzero result from any step ends the test with that
 * result.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Interactions
{
	/// <summary>
	/// The base class for immediate interaction definitions that are tested without an actor.
	/// </summary>
	public abstract class ActorlessInteractionDefinition<TActor, TTarget, TInteraction> : ImmediateInteractionDefinition<TActor, TTarget, TInteraction>, IActorlessDefinition
		where TActor : class, IActor
		where TTarget : class, IGameObject
		where TInteraction : InteractionInstance, IImmediateInteraction, new()
	{
		public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This stays null, so overrides of the typed Test used by actorless definitions must
			// accept a null actor.
			TActor val = null;
			TTarget val2 = parameters.Target as TTarget;
			if (val2 == null)
			{
				return InteractionTestResult.GenericFail;
			}
			if (parameters.InteractionObjectPair.Tuning != null && parameters.Actor != null)
			{
				InteractionTestResult teseResult = parameters.Actor.Autonomy.CheckAvailability(parameters.Autonomous, parameters.InteractionObjectPair.Tuning.Availability, parameters.InteractionObjectPair);
			}
			if (val2.InteractionsAreDisabled(ref parameters))
			{
				return InteractionTestResult.Special_InteractionsDisabled;
			}
			if (!Test(val, val2, parameters.Autonomous, ref greyedOutTooltipCallback))
			{
				return InteractionTestResult.Def_TestFailed;
			}
			// parameters.Actor may be null or not a Sim here, and the as-cast then passes null.
			InteractionTestResult interactionTestResult = InteractionDefinitionUtilities.ScubaLotTests(this, parameters.Actor as Sim, val2, parameters);
			// Any nonzero result is returned unchanged as the failure reason.
			if (interactionTestResult != 0)
			{
				return interactionTestResult;
			}
			return InteractionTestResult.Pass;
		}
	}
}
