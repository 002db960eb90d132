/*
 * Lets a sim demand a raise from the career hosted at a rabbit hole. Run hands off to the career's
 * DemandRaise, and the definition's test gates it on the actor having a career at this rabbit
 * hole, being at work, and a cooldown since the last raise demand.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
namespace Sims3.Gameplay.Careers
{
	public class DemandRaiseInRabbitHole : ImmediateInteraction<Sim, RabbitHole>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			// No null check here, because Test has already rejected actors whose
			// OccupationAsCareer is null.
			base.Actor.OccupationAsCareer.DemandRaise();
			return true;
		}

		private sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, DemandRaiseInRabbitHole>
		{
			protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				Career occupationAsCareer = a.OccupationAsCareer;
				if (occupationAsCareer == null)
				{
					return false;
				}
				if (!target.CareerLocations.TryGetValue((ulong)occupationAsCareer.Guid, out var value) || (object)occupationAsCareer.CareerLoc != (object)value)
				{
					return false;
				}
				// With a minimum gap of 3 days, 2.5 elapsed days fail, while exactly 3 days passes
				// because only a smaller value is rejected.
				return !(SimClock.ElapsedTime(TimeUnit.Days, a.OccupationAsCareer.LastTimeDemandedRaise) < Career.kDemandRaiseMinDaysBetweenSuccess) && occupationAsCareer.IsAtWork;
			}
		}
	}
}
