/*
 * Defines a sim-to-sim social interaction that only supplies a name, an icon and a definition; its
 * test always passes and it declares no special-case age tests, so whatever code queues it decides
 * when it runs.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class FollowerPickUpPostureTransitionProxyInteraction : SocialInteraction
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

		public override ThumbnailKey GetIconKey()
		{
			// The icon key is built from the hashed "hud_interactions_gohere" name with fixed type
			// and group values, the same key FollowerWaitForPickUpPutDown builds.
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
		}

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, Sim, FollowerPickUpPostureTransitionProxyInteraction>, IOverridesAgeTests
		{
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Terrain/FollowerMeetUpAtPoint:InteractionName", new object[0]);
			}
			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
			/// <summary>
			/// Returning true unconditionally means the interaction never shows as greyed out, so
			/// no tooltip callback is set.
			/// </summary>
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}
	}
}
