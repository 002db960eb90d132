/*
 * Makes a sim react as a bystander to a social exchange described by a SocialRule. The sim looks
 * at the target and plays the rule's third-party animation if one is named, then takes the rule's
 * end stance and clears the look. SetData must be called before Run, since Run reads mData
 * directly.
 */
namespace Sims3.Gameplay.Socializing
{
	using System;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;

	public class ThirdPartyRespondToSocial : Interaction<Sim, Sim>
	{
		public class Definition : InteractionDefinition<Sim, Sim, ThirdPartyRespondToSocial>, IOverrideStartInteractionBehavior
		{
			/// <summary>
			/// Always returns true, so this interaction is never greyed out.
			/// </summary>
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:RespondToGeneric", new object[0x0]);
			}
			public void StartInteraction(Sim actor, Gameplay.Interfaces.IGameObject target)
			{
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();
		private SocialRule mData;
		protected override bool Run()
		{
			Actor.LookAtManager.SetInteractionLookAt(Target, Sim.LookAtPriorityForSocializingSim, LookAtJointFilter.HeadBones | LookAtJointFilter.EyeBones);			
			string thirdPartyAnim = mData.RHS.ThirdPartyAnim;
			// An empty animation name skips both the animation and the stance change, but the
			// look-at set above is still cleared below.
			if (thirdPartyAnim != "")
			{
				Actor.PlaySoloAnimation(thirdPartyAnim, false);
				Actor.SocialComponent.SetStance(mData.RHS.EndStanceY);
			}
			Actor.LookAtManager.ClearInteractionLookAt();
			return true;
		}

		public void SetData(SocialRule data)
		{
			mData = data;
		}
	}
}
