/*
 * Lets a Sim snuggle a baby or toddler they are carrying. Run frames the social inside the
 * ChildUtils carried-child start and finish calls, plays the snuggle animation and raises the
 * kBabyToddlerSnuggle event with both Sims. The definition limits targets to toddler-or-younger.
 * Its special age test means a child from another household is allowed only at the child's home
 * and when friendly.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	internal sealed class Snuggle : SocialInteraction
	{
        private sealed class Definition : InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, Snuggle>, IOverridesAgeTests
        {
            #region InteractionDefinition members
            protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Age is the only check here. Household and friendliness limits come from the
                // special age test below.
                return target.SimDescription.ToddlerOrBelow;
            }
            #endregion

            #region IOverridesAgeTests members

            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.IfOtherHouseholdOnlyAtTargetsHomeAndWhenFriendly;
            }
            #endregion
        }

		#region SocialInteraction overrides
		protected override bool Run()
		{
            // Returns before BeginCommodityUpdates and StartSocial, so neither is left open.
            if (ChildUtils.StartInteractionWithCarriedChild(this, "BeSnuggled") == false)
            {
				return false;
            }

            BeginCommodityUpdates();

            // The same social name is used by FinishSocialAndLeaveConversation below, so the two
            // calls pair up.
            StartSocial("Baby Toddler Snuggle");

            Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("Snuggle");

            // Sent after the animation and before the social ends, with the carrier as actor and
            // the child as target.
            EventTracker.SendEvent(EventTypeId.kBabyToddlerSnuggle, Actor, Target);

            FinishSocialAndLeaveConversation("Baby Toddler Snuggle");

            EndCommodityUpdates(true);

            return ChildUtils.FinishInteractionWithCarriedChild(this);
        }
        #endregion

        #region Constructors
        public Snuggle()
        {
        }
        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();
	}
}
