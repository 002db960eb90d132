/*
 * A debug interaction that a sim runs on a booby-trapped object to switch its trap off at once,
 * offered only while the trap is set.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
namespace Sims3.Gameplay.ObjectComponents
{
	public class DEBUG_ForceDisableTrap : ImmediateInteraction<Sim, IBoobyTrap>
	{
		/// <summary>
		/// Single shared definition instance that creates this interaction.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new DEBUG_ForceDisableTrap.Definition();
		protected override bool Run()
		{
			// Hands the disabling to the target's trap component and always reports success.
			Target.BoobyTrapComponent.ForceDisableTrap();
			return true;
		}
		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, IBoobyTrap, DEBUG_ForceDisableTrap>
		{
			protected override string GetInteractionName(Sim a, IBoobyTrap target, InteractionObjectPair interaction)
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/BoobyTrap:DebugForceDisableTrap", new object[0]);
			}
			protected override bool Test(Sim a, IBoobyTrap target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The test passes only while the trap is set.
				return target.BoobyTrapComponent.TrapSet;
			}
		}
	}
}
