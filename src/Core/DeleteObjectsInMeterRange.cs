using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Core
{
	/// <summary>
	/// Debug command that destroys unreferenced objects within 1 unit of the clicked point.
	/// </summary>
	class DeleteObjectsInMeterRange : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, DeleteObjectsInMeterRange>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Delete Objects in a meter range";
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
			// The hit point is kept because the search is centred on it, not on the lot.
			mHitPt = parameters.Hit.mPoint;
		}

		protected override bool Run()
		{
			if (mLot != null)
			{
				// Get all the objects in the world within a certain range from the hitpoint
				GameObject[] objects = Queries.GetObjects<GameObject>(mHitPt, 1);
				// Get the refcount of each object and destroy if its value 0 (debug only / cheat behavior)
				foreach (GameObject obj in objects)
				{
					// Objects without a reference list are skipped; only those with an empty list
					// are destroyed.
					if (obj.ReferenceList != null && (obj.ReferenceList.Count == 0))
					{
						obj.Destroy();
					}
				}
			}
			// Returns false even after deleting objects.
			return false;
		}

		protected Lot mLot;
		protected Vector3 mHitPt;
	}
}
