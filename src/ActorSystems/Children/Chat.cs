/*
 * Lets a sim talk with a toddler they are carrying for a timed span. It keeps the same start,
 * social, animate, event and finish order as the other carried-child socials. It also waits up to
 * kToddlerChatLength before closing the social and checks the dislikes-children buff both before
 * and after the talk.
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
		internal sealed class Chat : SocialInteraction
		{
			[Tunable]
			private static float kToddlerFunGain = 20f;

			[Tunable]
			private static float kToddlerChatLength = 5f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, Chat>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The toddler must be the right age and also pass ChildUtils.ToddlerCanTalk.
					return target.SimDescription.Age == CASAgeGenderFlags.Toddler && ChildUtils.ToddlerCanTalk(target);
				}
			}

			protected override bool Run()
			{
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "Chat"))
				{
					return false;
				}

				BeginCommodityUpdates();
				Actor.CheckAndAddDislikesChildrenBuff(Target);
				StartSocial("Toddler Chat");
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("Chat");
				EventTracker.SendEvent(EventTypeId.kToddlerChat, Actor, Target);
				// The wait's result, not a fixed true, is passed to EndCommodityUpdates; the fun
				// gain below is applied either way.
				bool completed = Actor.WaitForExitReason(kToddlerChatLength, ExitReason.Default);
				FinishSocialAndLeaveConversation("Toddler Chat");
				Target.Motives.ChangeValue(CommodityKind.Fun, kToddlerFunGain);
				Actor.CheckAndAddDislikesChildrenBuff(Target);
				EndCommodityUpdates(completed);

				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
}
