/*
 * Runs a hug between a sim and a toddler on the floor. Run creates a two-person social jig, hands
 * off to the shared floor start and plays the ToddlerHug state machine. It raises liking once by
 * kLTRLikingDelta, and afterwards clears the SoCold buff and any haunting ghost from both sims.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class ToddlerHug : SocialInteraction
	{
		[Tunable, TunableComment("Positive float.  The amount of LTR liking increase between the two sims from the hug.")]
		private static float kLTRLikingDelta = 10f;

		public static readonly Definition Singleton = new Definition();

		public class Definition : SocialInteractionDefinition<ToddlerHug>
		{
			protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!ChildUtils.TestInteractionWithChildOnFloor(actor, target, autonomous))
				{
					return false;
				}
				return target.SimDescription.Toddler;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				// The label comes from ChildUtils.Localize, keyed by whether the actor is female.
				return ChildUtils.Localize((parameters.Actor as Sim).IsFemale, "Hug");
			}
		}

		protected override bool Run()
		{
			// The jig is created before the floor start call, even on paths where that call ends
			// Run early.
			this.SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson_0_35Unit") as SocialJig;
			switch (ChildUtils.StartInteractionWithChildOnFloor(this, "Hug"))
			{
				case ChildUtils.Return.True:
				{
					return true;
				}
				case ChildUtils.Return.False:
				{
					return false;
				}
			}

			StandardEntry();
			BeginCommodityUpdates();
			EnterStateMachine("ToddlerHug", "Enter", "x", "y");
			AnimateJoinSims("Hug");

			// A single increase, 10 by default, not repeated over time as in peekaboo.
			ChildUtils.UpdateRelationshipWithChild(Actor, Target, kLTRLikingDelta);

			AnimateSim("Exit");
			FinishLinkedInteraction(true);
			EndCommodityUpdates(true);

			// Both sims lose SoCold, and each one that holds a Haunted buff instance has its ghost
			// despawned.
			Target.BuffManager.RemoveElement(BuffNames.SoCold);
			Actor.BuffManager.RemoveElement(BuffNames.SoCold);

			BuffHaunted.BuffInstanceHaunted haunted = Target.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
			if (haunted != null)
			{
				haunted.DeSpawnGhost();
			}
			haunted = Actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
			if (haunted != null)
			{
				haunted.DeSpawnGhost();
			}

			StandardExit();
			WaitForSyncComplete();
			// Once past the floor start, Run always reports success.
			return true;
		}
	}
}
