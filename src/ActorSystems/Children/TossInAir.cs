/*
 * Lets a sim toss a toddler they are carrying into the air. Only toddler targets pass. Run keeps
 * the same start, social, animate, event, fun and finish order as the other carried-toddler
 * socials, using the Toddler Toss In Air social and the kToddlerTossInAir event.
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
		internal sealed class TossInAir : SocialInteraction
		{
			[Tunable]
			private static float ToddlerFunGain = 20f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, TossInAir>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.Age == CASAgeGenderFlags.Toddler;
				}
			}

			protected override bool Run()
			{
				// On a failed start Run returns false and nothing else happens.
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BeTossedInAir"))
				{
					return false;
				}

				BeginCommodityUpdates();
				StartSocial("Toddler Toss In Air");
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("TossInAir");
				EventTracker.SendEvent(EventTypeId.kToddlerTossInAir, Actor, Target);
				FinishSocialAndLeaveConversation("Toddler Toss In Air");
				// ToddlerFunGain, 20 by default, is added after the social closes;
				// EndCommodityUpdates then always reports completion.
				Target.Motives.ChangeValue(CommodityKind.Fun, ToddlerFunGain);
				EndCommodityUpdates(true);

				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
}
