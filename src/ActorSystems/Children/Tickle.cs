/*
 * Lets a sim tickle a toddler they are carrying. Only toddler targets pass the definition. Run
 * starts the carried-child interaction, animates the tickle inside the Toddler Tickle social and
 * sends the tickle event. It then closes the social, adds ToddlerFunGain fun to the toddler and
 * ends commodity updates before finishing.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;

namespace Sims3.Gameplay.ActorSystems.Children
{
		internal sealed class Tickle : SocialInteraction
		{
			[Tunable]
			private static float ToddlerFunGain = 20f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, Tickle>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.Age == CASAgeGenderFlags.Toddler;
				}
			}

			protected override bool Run()
			{
				// A failed start returns false before any commodity updates or social begin.
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BeTickled"))
				{
					return false;
				}

				BeginCommodityUpdates();
				StartSocial("Toddler Tickle");
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("Tickle");
				EventTracker.SendEvent(EventTypeId.kToddlerTickle, Actor, Target);
				FinishSocialAndLeaveConversation("Toddler Tickle");
				Target.Motives.ChangeValue(CommodityKind.Fun, ToddlerFunGain);
				EndCommodityUpdates(true);

				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
}
