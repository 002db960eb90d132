/*
 * Lets a sim do a claw-attack play with a toddler they are carrying. The definition admits toddler
 * targets; Run starts the carried-child interaction, plays the claw animation inside a named
 * social, sends a tracked event, adds fun to the toddler and then finishes the carried-child
 * interaction.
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
		internal sealed class AttackWithClaw : SocialInteraction
		{
			[Tunable]
			[TunableComment("How much fun Toddler gains from Attack With the Claw social")]
			private static float kToddlerFunGain = 20f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, AttackWithClaw>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only the target's age is checked; nothing about the actor is tested here.
					return target.SimDescription.Age == CASAgeGenderFlags.Toddler;
				}
			}

			protected override bool Run()
			{
				// On failure Run returns before commodity updates begin, so nothing needs undoing.
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BeAttackedByClaw"))
				{
					return false;
				}

				BeginCommodityUpdates();
				StartSocial("Toddler Attack With Claw");
				Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("ClawAttack");
				EventTracker.SendEvent(EventTypeId.kToddlerAttackWithClaw, Actor, Target);
				FinishSocialAndLeaveConversation("Toddler Attack With Claw");
				// Fun is added after the social has closed, by kToddlerFunGain (20 by default).
				Target.Motives.ChangeValue(CommodityKind.Fun, kToddlerFunGain);
				EndCommodityUpdates(true);

				return ChildUtils.FinishInteractionWithCarriedChild(this);
			}
		}
}
