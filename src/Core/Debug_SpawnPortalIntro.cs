/*
 * Provides an immediate lot interaction, labelled as a debug command, that asks the UI responder
 * to spawn the time portal intro. It is offered only when the EP11 product is installed.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Core
{
	internal sealed class Debug_SpawnPortalIntro : ImmediateInteraction<Sim, Lot>
	{
		#region Definition

		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		public sealed class Definition : ActorlessInteractionDefinition<Sim, Lot, Debug_SpawnPortalIntro>
		{
			protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair interaction)
			{
				return "Debug: Spawn Time Portal Intro";
			}


			protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
			{
				// Availability depends only on the installation check; actor, target and autonomy
				// are ignored.
				return GameUtils.IsInstalled(ProductVersion.EP11);
			}
		}
		#endregion Definition

		#region Public Overrides
		protected override bool Run()
		{
			// The spawn call's result is not inspected, so Run always reports success.
			Responder.Instance.TrySpawnTimePortal();
			return true;
		}
		#endregion Public Overrides
	}
}
