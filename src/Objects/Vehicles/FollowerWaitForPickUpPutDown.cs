/*
 * Makes the actor sim wait in a loop, then releases the target sim on cleanup. Run blocks in
 * DoLoop until an exit reason arrives; Cleanup then sends the target a Finished exit reason when
 * the actor is teen or older and is not the target itself.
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
	public class FollowerWaitForPickUpPutDown : Interaction<Sim, Sim>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

		public override ThumbnailKey GetIconKey()
		{
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
		}

		protected override bool Run()
		{
			// DoLoop returns only once an exit reason covered by ExitReason.Default is added, so
			// other code must end the wait.
			DoLoop(ExitReason.Default);

			return base.Run();
		}

		public override void Cleanup()
		{
			// When the actor targets itself, no exit reason is sent, so its own loop is not ended
			// from here.
			if (Actor.SimDescription.TeenOrAbove && Actor != Target)
			{
				Target.AddExitReason(ExitReason.Finished);
			}

			base.Cleanup();
		}

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, Sim, FollowerWaitForPickUpPutDown>, IOverridesAgeTests
		{
			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Terrain/FollowerMeetUpAtPoint:InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
		}
	}
}
