/*
 * Serves as the definition base for interactions a Sim runs on itself. The parameter-based Test
 * rejects any actor that is not a Sim, and the typed Test lets everything else through.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Interactions
{
	public abstract class SoloSimInteractionDefinition<TInteraction> : InteractionDefinition<Sim, Sim, TInteraction>, ISoloInteractionDefinition where TInteraction : InteractionInstance, new()
	{
		public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim sim = ((InteractionInstanceParameters)parameters).Actor as Sim;
			if (sim == null)
			{
				return InteractionTestResult.Root_Null_Actor;
			}
            return base.Test(ref parameters, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// This always returns true, so only the base checks and the null-actor check can fail the
		/// interaction.
		/// </summary>
		protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return true;
		}
	}
}
