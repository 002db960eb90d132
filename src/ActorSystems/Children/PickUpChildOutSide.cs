/*
 * Offers picking up a baby or toddler, with availability taken wholly from PickUpChild's
 * baby-or-toddler check. Both definition tests end in the parameter-based test, and the sim-pair
 * overload builds parameters around the singleton and turns the result into a bool. When run, the
 * interaction does not lift the child itself; it pushes GoInsideLot for the actor's home lot as a
 * continuation.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class PickUpChildOutside : SocialInteraction
	{
		public sealed class Definition : SocialInteractionDefinition<PickUpChildOutside>
		{
			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Delegates entirely to PickUpChild's check, so the two interactions are offered
				// under the same conditions.
				return InteractionDefinitionUtilities.FromBool(global::Sims3.Gameplay.ActorSystems.Children.PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters));
			}

			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Parameters are built at autonomous priority with the autonomous and greedy flags
				// set, whatever isAutonomous holds, so this overload always tests the autonomous
				// case.
				InteractionInstanceParameters interactionInstanceParameters = new InteractionInstanceParameters(new InteractionObjectPair(Singleton, target), actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), isAutonomous: true, isAutonomousGreedy: true);
				return InteractionDefinitionUtilities.IsPass(Test(ref interactionInstanceParameters, ref greyedOutTooltipCallback));
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				string text = "Gameplay/ActorSystems/Children:PickUp";
				// A baby target gives a key ending in "PickUpBaby"; any other target gives
				// "PickUpToddler". The name uses the actor's gender.
				text = ((!target.SimDescription.Baby) ? (text + "Toddler") : (text + "Baby"));
				return Localization.LocalizeString(actor.IsFemale, text, target);
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			// Run returns false when pushing the GoInsideLot continuation yields null, and true
			// otherwise.
			if (Actor.InteractionQueue.PushAsContinuation(GoInsideLot.Singleton, Actor.LotHome, true) == null)
			{
				return false;
			}
			return true;
		}
	}
}
