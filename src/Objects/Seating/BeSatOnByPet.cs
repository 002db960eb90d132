/*
 * Runs on the Sim being sat on and is queued by SitOnSim on that Sim's interaction queue. It steps
 * through the Started and Routed sync levels to match the pet, then loops until the linked master
 * interaction ends. It returns false at any sync step that fails.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
	public class BeSatOnByPet : SocialInteraction
	{
		public class Definition : SocialInteractionDefinition<BeSatOnByPet>
		{
			protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:BeSatOn", new object[] { actor, target });
			}
		}

		public static readonly Definition Singleton = new Definition();

		protected override bool Run()
		{
			if (!SafeToSync())
			{
				return false;
			}
			Actor.SynchronizationLevel = Sim.SyncLevel.Started;
			if (!StartSync(false))
			{
				return false;
			}
			Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
			// Waits up to 60 for the pet to reach Routed, which SitOnSim sets only after it has
			// finished routing beside the seat.
			if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, 60f))
			{
				return false;
			}
			StandardEntry(false);
			// Animal lovers, and dog or cat people whose pet matches their preference, get Fun
			// multiplied by SitOnSim.kSimFunMultiplier. This must come before
			// BeginCommodityUpdates so the multiplier is in place when updates start.
			if (Actor.HasTrait(TraitNames.AnimalLover) || (Target.IsADogSpecies && Actor.HasTrait(TraitNames.DogPerson)) || (Target.IsCat && Actor.HasTrait(TraitNames.CatPerson)))
			{
				BeginCommodityUpdate(CommodityKind.Fun, SitOnSim.kSimFunMultiplier);
			}
			BeginCommodityUpdates();
			DoLoop(ExitReason.Default);
			// Teardown order matters: copy the exit reason to the pet's side, let the master
			// finish its exit animation, and only then end the link and sync.
			CopyExitReasonToLinkedInteraction();
			WaitForMasterInteractionToFinish();
			FinishLinkedInteraction(false);
			WaitForSyncComplete();
			EndCommodityUpdates(!Rejected);
			StandardExit(false, false);
			return !Rejected;
		}
	}
}
