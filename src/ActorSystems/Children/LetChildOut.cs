/*
 * Lets a sim release a toddler who is not standing, walking or being carried by queueing a
 * put-down of that toddler at the closest spot, which runs right after this interaction.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class LetChildOut : Interaction<Sim, Sim>
	{
		private sealed class Definition : InteractionDefinition<Sim, Sim, LetChildOut>
		{
			/// <summary>
			/// Passes only for a toddler target whose posture satisfies none of standing, being
			/// carried or walking as a toddler.
			/// </summary>
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return target.SimDescription.Toddler && !target.Posture.Satisfies(CommodityKind.Standing, null) && !target.Posture.Satisfies(CommodityKind.BeingCarried, null) && !target.Posture.Satisfies(CommodityKind.WalkingToddler, null);
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				// The key joins "LetOut" with the target's age, so the name follows the target's
				// age and gender.
				return ChildUtils.Localize(target.IsFemale, "LetOut" + target.SimDescription.Age, target);
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		public override bool Test()
		{
			// When the actor's posture container is the target, the test passes without the base
			// checks.
			if (Actor.Posture.Container == Target)
			{
				return true;
			}

			return base.Test();
		}

		protected override bool Run()
		{
			// The put-down gets the target as its target and the actor as its actor, at this
			// interaction's priority. It is pushed as a continuation, and Run reports success once
			// it is queued.
			PutDownChild putDownChild = PutDownChild.Singleton.CreateInstance(Target, Actor, GetPriority(), false, true) as PutDownChild;
			putDownChild.PutDownType = ChildUtils.Where.ClosestSpot;
			Actor.InteractionQueue.PushAsContinuation(putDownChild, false);
			return true;
		}
	}
}
