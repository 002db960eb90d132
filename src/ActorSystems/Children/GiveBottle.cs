/*
 * Lets a sim feed a baby they are carrying. The definition admits only baby targets. Run starts
 * the carried-child interaction, plays the bottle animation and fills the baby's hunger motive,
 * with no social or tracked event around it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;

namespace Sims3.Gameplay.ActorSystems.Children
{
		internal sealed class GiveBottle : SocialInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, GiveBottle>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.Age == CASAgeGenderFlags.Baby;
				}
			}

			protected override bool Run()
			{
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BeGivenBottle"))
				{
					return false;
				}

				BeginCommodityUpdates();
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("GiveBottle");
				// Hunger is set straight to its maximum rather than raised by an amount.
				Target.Motives.SetMax(CommodityKind.Hunger);
				EndCommodityUpdates(true);

				// Run returns exactly what the finish call returns.
				if (!ChildUtils.FinishInteractionWithCarriedChild(this))
				{
					return false;
				}

				return true;
			}
		}
}
