/*
 * Variant of Sleep for a sim held by someone else. It sets beingCarried true in the state machine
 * and hides the base Singleton and Definition with its own. It starts autonomously only while the
 * carrier's posture is in a rocking chair, and CalculateScore gives zero otherwise.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class SleepWhileBeingCarried : Sleep
	{
		public new static readonly InteractionDefinition Singleton = new Definition();

		public static bool ParentIsRocking(Sim actor)
		{
			// False when the sim is not carried or the carrier or its posture is missing;
			// otherwise true only if the carrier's posture satisfies InRockingChair.
			BeingCarriedPosture beingCarried = actor.Posture as BeingCarriedPosture;
			if (beingCarried == null) return false;

			if (beingCarried.Parent == null || beingCarried.Parent.Posture == null) return false;

			return beingCarried.Parent.Posture.Satisfies(CommodityKind.InRockingChair, null);
		}

		protected override void SetStateMachineFlags()
		{
			mCurrentStateMachine.SetParameter("beingCarried", true);
		}

		new private sealed class Definition : InteractionDefinition<Sim, IGameObject, SleepWhileBeingCarried>, Sims3.Gameplay.Interactions.IOverridesAgeTests
		{
			protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (actor != target) return false;

				if (actor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.VeryHungry, BuffNames.Starving })) return false;

				if (!isAutonomous) return true;

				// Autonomous use needs a being-carried posture, a rocking carrier, and a sleepy,
				// tired or exhausted buff.
				if (actor.Posture.Satisfies(CommodityKind.BeingCarried, null) && ParentIsRocking(actor))
				{
					return actor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Sleepy, BuffNames.Tired, BuffNames.Exhausted });
				}
				else
				{
					return false;
				}
			}

			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}

			public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
			{
				// Zero when the carrier isn't rocking, otherwise the autonomy's standard score for
				// this interaction.
				if (!ParentIsRocking(autonomy.Actor))
				{
					return 0;
				}
				return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
			}

		}
	}
}
