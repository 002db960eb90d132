/*
 * Defines a "Chat" social interaction. Its test lets it run only between two non-selectable sims
 * that are both outside and not already in a social interaction, and then it defers to the base
 * definition's test.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
	internal class TalkReaction : SocialInteractionA
	{
		public static readonly InteractionDefinition Singleton = new TalkDefinition();

		[DoesntRequireTuning]
		public class TalkDefinition : SocialInteractionA.Definition
		{
			/// <summary>
			/// Passes the name "Chat", an empty string array, a null topic and true to the base
			/// definition.
			/// </summary>
			public TalkDefinition()
				: base("Chat", new string[0], (ActiveTopic)null, true)
			{ }

			protected override bool Test(Sim initiatingSim, Sim targetSim, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
                // Both sims must be in rooms that LotManager reports as outside; if either is not,
                // the test fails.
                bool isInitiatingMirror = LotManager.RoomIdIsOutside(initiatingSim.RoomId);
                bool isTargetMirror = LotManager.RoomIdIsOutside(targetSim.RoomId);
                if ((isInitiatingMirror == false) || (isTargetMirror == false))
                {
                    return false;
                }

                // The test fails if either sim is selectable.
                if (initiatingSim.IsSelectable || targetSim.IsSelectable)
                {
                    return false;
                }

                // The as-cast yields null for any current interaction that is not a
                // SocialInteractionA, so only social interactions count.
                bool initIsSocial = (initiatingSim.CurrentInteraction != null) && initiatingSim.CurrentInteraction as SocialInteractionA != null;
                bool targetIsSocial = (targetSim.CurrentInteraction != null) && targetSim.CurrentInteraction as SocialInteractionA != null;
                
                if (initIsSocial || targetIsSocial)
                {
                    return false;
                }

				// The base test runs only after all of the checks above have passed.
				bool result = base.Test(initiatingSim, targetSim, isAutonomous, ref greyedOutTooltipCallback);

				return result;
			}
		}
	}
}
