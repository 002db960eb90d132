/*
 * Defines an immediate interaction on a rabbit hole whose Run does nothing and reports success.
 * Its definition gives an empty interaction name and offers the interaction only when the actor's
 * occupation is a Career whose location object is the one this rabbit hole stores for that
 * career's Guid.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
namespace Sims3.Gameplay.Careers
{
	internal sealed class Debug_ToggleAlwaysGiveCareerEvent : ImmediateInteraction<Sim, RabbitHole>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			return true;
		}

		[DoesntRequireTuning]
		private sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, Debug_ToggleAlwaysGiveCareerEvent>
		{
			protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
			{
				return string.Empty;
			}

			protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				object occupationOrSchool = a.OccupationOrSchool;
				Career career = occupationOrSchool as Career;
				RabbitHole rabbitHole = target;
				if (career == null)
				{
					return false;
				}
				// The lookup is keyed by the career Guid, and the reference comparison requires
				// the sim's own CareerLoc to be that exact object, so a rabbit hole holding a
				// different location for the same career fails the test.
				if (!rabbitHole.CareerLocations.TryGetValue((ulong)career.Guid, out var value) || (object)career.CareerLoc != (object)value)
				{
					return false;
				}
				return true;
			}
		}
	}
}
