/*
 * Serves as a carrier for other terrain interactions: its definition never passes its own test,
 * and instead hands back one interaction pair for each definition in the shared static list, each
 * aimed at the terrain singleton.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public class RefreshModularObjectsProxy : Interaction<Sim, Terrain>
	{
		[DoesntRequireTuning]
		private sealed class Definition: InteractionDefinition<Sim, Terrain, RefreshModularObjectsProxy>
		{
			protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
			{
				return "RefreshModularObjectsProxy";
			}

			protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
				// Rejects every actor and target, so this definition itself never passes its test.
				return false;
			}

			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
			{
				// Pairs are built on Terrain.Singleton rather than the passed target, and an empty
				// list adds nothing.
				foreach(var x in Interactions)
				{
					results.Add(new InteractionObjectPair(x, Terrain.Singleton));
				}
			}
		}
		
		public static List<InteractionDefinition> Interactions = new List<InteractionDefinition>();
		
		public static readonly InteractionDefinition Singleton = new Definition();

	}
}
