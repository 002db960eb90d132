/*
 * Lets a Sim retire from their career at the rabbit hole that hosts it, offered only when the
 * Sim's Career is registered here at its own location and CanRetire allows it. Inside, Retire is
 * called with no confirmation step, and the visit reports success.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Careers
{
	public class RetireFromJobInRabbitHole : Abstracts.RabbitHole.RabbitHoleInteraction<Sim, Abstracts.RabbitHole>
	{
		public static readonly InteractionDefinition Singleton = new Definition();
		private sealed class Definition : InteractionDefinition<Sim, Abstracts.RabbitHole, RetireFromJobInRabbitHole>
		{
			 protected override bool Test(Sim a, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Career occupationAsCareer = a.OccupationAsCareer;
					if (occupationAsCareer == null)
					{
						return false;
					}
					CareerLocation careerLocation;
					if (!target.CareerLocations.TryGetValue((ulong)occupationAsCareer.Guid, out careerLocation) || occupationAsCareer.CareerLoc != careerLocation)
					{
						return false;
					}
					return occupationAsCareer.CanRetire();
				}
		}

		protected override bool InRabbitHole()
		{
			// Reads the Sim's career again at entry rather than reusing the one Test checked.
			Actor.OccupationAsCareer.Retire();
			return true;
		}
	}
}
