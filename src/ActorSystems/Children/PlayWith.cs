/*
 * Lets a sim play with a baby they are carrying. The definition admits baby targets, adds a
 * pick-up check ahead of the base test and reports minimal special-case age tests. Run follows the
 * carried-child social pattern and adds fun to the baby, without sending a tracked event.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;

namespace Sims3.Gameplay.ActorSystems.Children
{
		internal sealed class PlayWith : SocialInteraction
		{
			[Tunable]
			private static float ToddlerFunGain = 20f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, PlayWith>, Sims3.Gameplay.Interactions.IOverridesAgeTests
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.Age == CASAgeGenderFlags.Baby;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Fails with GenericFail when the actor cannot pick the child up, before the
					// base test runs at all.
					if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
					{
						return InteractionTestResult.GenericFail;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					return SpecialCaseAgeTests.Minimal;
				}
			}

			protected override bool Run()
			{
				// The name passed here is BeTossedInAir, the same one TossInAir uses.
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BeTossedInAir"))
				{
					return false;
				}

				BeginCommodityUpdates();
				StartSocial("Baby Play With");
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("PlayWith");
				FinishSocialAndLeaveConversation("Baby Play With");
				// ToddlerFunGain, 20 by default, is applied here to a baby target.
				Target.Motives.ChangeValue(CommodityKind.Fun, ToddlerFunGain);
				EndCommodityUpdates(true);

				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
}
