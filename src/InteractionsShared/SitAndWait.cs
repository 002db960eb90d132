/*
 * Extends Sit so that, once the base sit succeeds, the sim waits and group-talks with commodity
 * updates running, and is offered to autonomy only.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
	public class SitAndWait : Sit
	{
		public new static readonly InteractionDefinition MySingleton = new Definition();
		protected override bool Run()
		{
			bool success = base.Run();
			if (success)
			{
				// Commodity updates are started only after a successful sit and are ended once the
				// waiting returns.
				BeginCommodityUpdates();
				Actor.WaitAndGroupTalk();
				EndCommodityUpdates(true);
			}
			return success;
		}

		private sealed class Definition : InteractionDefinition<Sim, GameObject, SitAndWait>
		{
			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Requests made by the user always fail this test, and the target must cast to a
				// sittable.
				if (!isAutonomous)
				{
					return false;
				}
				return !(SittingHelpers.CastToSittable(target) == null);
			}
		}


	}
}
