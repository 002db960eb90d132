/*
 * Routes the actor to the front door or mailbox area of the target lot. It can ignore door locks,
 * and if routing fails it can teleport the Sim to a nearby outdoor spot on the same lot. When the
 * Sim succeeds and ends up outside, the visit situation is told the Sim is leaving, and the lot is
 * ungreeted if nobody remains inside. Cleanup puts back the door-lock flag value that was captured
 * at the start of Run.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
	public class GoOutside : Interaction<Sim, Lot>
	{
		private sealed class Definition : InteractionDefinition<Sim, Lot, GoOutside>, IAllowedOnClosedVenues
		{
			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		public bool IgnoreDoorLocks;

		public bool TeleportIfFailRouting;

		/// <summary>
		/// Holds the actor's IgnoreDoorLocks flag as it was when Run began, so that Cleanup can
		/// restore it.
		/// </summary>
		private bool mActorWasPreviouslyIgnoringDoorLocks;

		protected override bool Run()
		{
			mActorWasPreviouslyIgnoringDoorLocks = Actor.FlagIsSet(Sim.SimFlags.IgnoreDoorLocks);
			// The flag is set only when it was off. A Sim that already ignored locks is left
			// alone.
			if (IgnoreDoorLocks && !mActorWasPreviouslyIgnoringDoorLocks)
			{
				Actor.FlagSet(Sim.SimFlags.IgnoreDoorLocks, true);
			}
			Door door = null;
			bool num = Target.RouteToFrontDoorOrMailbox(Actor, Sim.MinDistanceFromDoorWhenGoingIntoYard, Sim.MaxDistanceFromDoorWhenGoingIntoYard, ref door, true);
			// This fallback runs only when the caller asked for it. The search starts at the Sim's
			// current position and is limited to outdoor spots on the same lot, and a teleport
			// counts as success.
			if (!num && TeleportIfFailRouting)
			{
				Vector3 position = Actor.Position;
				Vector3 forward = Actor.ForwardVector;
				if (GlobalFunctions.FindGoodLocationNearby(Actor, ref position, ref forward, 1f, GlobalFunctions.FindGoodLocationStrategies.SameLot | GlobalFunctions.FindGoodLocationStrategies.Outdoors, FindGoodLocationBooleans.CheckFootprintRotationsForFit))
				{
					Terrain.Teleport(Actor, position, null, false, false, true, true, true);
					num = true;
				}
			}
			// Success alone is not enough. The Sim must also be outside before leave handling
			// runs, so a route that ends indoors skips it.
			if (num && Actor.IsOutside)
			{
				Situations.VisitSituation.OnSimLeavingLot(Actor);
				Actor.UngreetLotIfNoOneIsInside(Actor.LotCurrent);
			}
			return num;
		}

		public override void Cleanup()
		{
			// The flag is restored only when IgnoreDoorLocks was requested. A flag that was
			// already set before Run stays set.
			if (IgnoreDoorLocks)
			{
				Actor.FlagSet(Sim.SimFlags.IgnoreDoorLocks, mActorWasPreviouslyIgnoringDoorLocks);
			}
			base.Cleanup();
		}

		public override ThumbnailKey GetIconKey()
		{
			string name = "hud_interactions_gohere";
			// The icon resource key is built from the 64-bit hash of the icon name, with a fixed
			// type value and group 0.
			ulong id = ResourceUtils.HashString64(name);
			ResourceKey key = new ResourceKey(id, 796721156u, 0u);
			return new ThumbnailKey(key, ThumbnailSize.Medium);
		}
	}
}
