/*
 * Lets a soil rug offer the terrain's interactions to a Sim. Its definition passes every test and
 * never shows its own name. When the game gathers interactions for the rug, it adds whatever the
 * terrain singleton reports for the acting Sim.
 */
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Decorations
{
	/// <summary>
	/// This interaction exists only to allow us to register interactions reported by the
	/// terrain object.
	/// </summary>
	internal sealed class SoilRugInteractionProxy : Interaction<Sim, SoilRug>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, SoilRug, SoilRugInteractionProxy>
		{
			protected override string GetInteractionName(Sim actor, SoilRug target, InteractionObjectPair iop)
			{
				// The name is a fixed placeholder because this entry is never meant to appear to
				// the player.
				return "NeverVisible!!!";
			}

			protected override bool Test(Sim actor, SoilRug target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SoilRug target, List<InteractionObjectPair> results)
			{
				// Each pair the terrain returns is appended unchanged. The menu entries therefore
				// run the terrain's own interactions rather than this proxy.
				results.AddRange(Sims3.Gameplay.Core.Terrain.Singleton.GetAllInteractionsForActor(actor));
			}
		}
	}
}
