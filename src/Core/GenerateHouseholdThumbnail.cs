/*
 * A debug interaction that regenerates a large thumbnail for the household living on the clicked
 * lot. Init resolves mLot from the hit id. Run does nothing when there is no lot or the lot has no
 * household.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Core
{
	class GenerateHouseholdThumbnail : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, GenerateHouseholdThumbnail>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Generate Household Thumbnail";
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);

			mLot = LotManager.GetLot(parameters.Hit.mId);
		}

		protected override bool Run()
		{
			if (mLot != null && mLot.Household != null)
			{
				// The household id is passed as both id arguments.
				ThumbnailManager.GenerateHouseholdThumbnail(mLot.Household.HouseholdId, mLot.Household.HouseholdId, ThumbnailSizeMask.Large);
			}
			// Reports success even when no thumbnail was requested.
			return true;
		}

		protected Lot mLot;
	}
}
