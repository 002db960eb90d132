/*
 * Defines an opportunity that gives its actor the Conflicted buff when added, if an actor exists,
 * before running the base add logic. Clones share the same definition data, and cleanup defers to
 * the base.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.ActorSystems
{
	public class ForsakeOpportunity : Opportunity
	{
		public ForsakeOpportunity()
			: base()
		{
		}

		public ForsakeOpportunity(OpportunitySharedData data)
			: base(data)
		{
		}

		public override Opportunity Clone()
		{
			return new ForsakeOpportunity(mSharedData);
		}

		public override void OnAdded()
		{
			if (Actor != null)
			{
				Actor.BuffManager.AddElement(BuffNames.Conflicted, Origin.FromAcceptingOpportunity);
			}

			base.OnAdded();
		}

		public override void Cleanup(bool bSuccess)
		{
			base.Cleanup(bSuccess);
		}
	}
}
