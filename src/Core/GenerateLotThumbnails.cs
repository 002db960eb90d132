/*
 * A debug interaction that regenerates the large thumbnail set for the clicked lot. Init resolves
 * mLot from the hit id, and Run skips generation when no lot was found.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Core
{
	class GenerateLotThumbnails : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, GenerateLotThumbnails>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Generate Lot Thumbnails";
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
			if (mLot != null)
			{
				// The lot id is passed as both id arguments, and only the large size is requested.
				ThumbnailHelper.GenerateLotThumbnailSet (mLot.LotId, mLot.LotId, ThumbnailSizeMask.Large);
			}
			// Returns true whether or not a lot was found.
			return true;
		}

		protected Lot mLot;
	}
}
