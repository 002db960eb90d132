/*
 * An interaction that takes an item out of a Sim's inventory and sets it down in the world. Four
 * shared definitions combine two flags: whether to prefer the actor's current room, and whether to
 * try the carry system first. RunFromInventory tries carrying, then a sequence of surface and
 * floor placements whose order depends on the room flag, and stops at the first success or when
 * the actor has a default exit reason. Floor placement builds a temporary jig from the item's
 * enabled footprints to find a spot and route there, and Cleanup destroys that jig if the
 * interaction ends partway through.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class PutDown : Interaction<Sim, IGameObject>
	{
		/// <summary>
		/// Placement jig for the floor attempt; it is non-null only between its creation in
		/// TryToPlaceOnGround and DestroyJig.
		/// </summary>
		private GameObject mJig;
		/// <summary>
		/// Set by Run so RunFromInventory proceeds even when the item is not in an inventory; it is
		/// reset on use, so a later call checks again.
		/// </summary>
		private bool mSkipInventoryCheck;

		/// <summary>
		/// Carry allowed, no room preference.
		/// </summary>
		public static readonly InteractionDefinition Singleton =
			new Definition(false, true);

		/// <summary>
		/// Carry allowed, prefers the actor's current room.
		/// </summary>
		public static readonly InteractionDefinition TryToStayInRoomSingleton =
			new Definition(true, true);

		/// <summary>
		/// No carry, no room preference.
		/// </summary>
		public static readonly InteractionDefinition DisallowCarrySingleton =
			new Definition(false, false);

		/// <summary>
		/// No carry, prefers the actor's current room.
		/// </summary>
		public static readonly InteractionDefinition DisallowCarryButSameRoomSingleton =
			new Definition(true, false);

		private void DestroyJig()
		{
			if (mJig != null)
			{
				mJig.Destroy();
				mJig = null;
			}
		}

		public override void Cleanup()
		{
			DestroyJig();
			base.Cleanup();
		}

		protected bool TryToPlaceOnSurface(bool sameRoomOnly)
		{
			// With sameRoomOnly, a nearest surface in another room rejects the whole attempt
			// instead of searching further.
			ISurface nearestEmptySurface = GlobalFunctions.FindNearestSurfaceOfType(Actor, SurfaceType.Normal, Target);

			if (nearestEmptySurface == null ||
				(sameRoomOnly && ((IGameObject)nearestEmptySurface).RoomId != Actor.RoomId))
				return false;

			SurfaceSlot nearestEmptySurfaceSlot = null;

			Sims3.Gameplay.ObjectComponents.SurfacePair surface = nearestEmptySurface.Surface;

			nearestEmptySurfaceSlot = surface.GetNearestEmptySurfaceSlot(
				SurfaceType.Normal, (IActor)Actor, false, Target);

			// The actor walks to the slot before the in-use check, so a surface that became busy
			// in the meantime still fails, after the walk.
			if (nearestEmptySurfaceSlot == null ||
				!nearestEmptySurfaceSlot.RouteToSurfaceSlot(Actor, nearestEmptySurface, false))
				return false;

			if (((IGameObject)nearestEmptySurface).InUse)
				return false;

			((IGameObject)nearestEmptySurface).AddToUseList(Actor);
			// The surface is reserved and the item marked in use before the swipe animation and
			// the parenting step.
			nearestEmptySurface.Surface.TriggerSlotUsed(
				nearestEmptySurfaceSlot, Target, SurfaceAddOn.Action.ItemPlaced);
			Actor.Inventory.SetInUse(Target);
			Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

			// If parenting fails the character leaves the surface's use list and the item is no
			// longer marked in use.
			if (!Target.ParentToSlot((IGameObject)nearestEmptySurface, nearestEmptySurfaceSlot.ContainmentSlot))
			{
				((IGameObject)nearestEmptySurface).RemoveFromUseList(Actor);
				Actor.Inventory.SetNotInUse(Target);
				return false;
			}

			// The item leaves the inventory only after parenting succeeds, so a failed attempt
			// leaves it in the inventory.
			if (Target.InInventory)
				Actor.Inventory.RemoveByForce(Target);

			// Clearing the hidden flags and fading in make the item visible on the surface, after
			// which the actor releases the surface.
			Target.SetHiddenFlags(HiddenFlags.Nothing);
			((GameObject)Target).FadeIn(false);
			((IGameObject)nearestEmptySurface).RemoveFromUseList(Actor);

			return true;
		}

		private bool TryToPlaceOnGround(bool sameRoomOnly)
		{
			Vector3 position = Actor.Position;
			Vector3 forwardVector = Actor.ForwardVector;

			// The jig is built from the target so the location search and the route account for
			// the item's own footprint.
			mJig = GlobalFunctions.CreateJigFromObject(Target) as GameObject;
			mJig.AddToWorld();

			GameObject gameObject = Target as GameObject;

			float xMin = float.MaxValue;
			float xMax = float.MinValue;
			float yMin = float.MaxValue;
			float yMax = float.MinValue;

			// Only enabled footprints are copied to the jig and counted in the extents; disabled
			// ones are switched off on the jig.
			foreach (uint footprintNameHash in gameObject.GetFootprintNameHashes())
			{
				if (gameObject.IsFootprintEnabled(footprintNameHash))
				{
					mJig.EnableFootprint(footprintNameHash);

					Vector2 minXZ;
					Vector2 maxXZ;
					sbyte level;
					mJig.GetFootprintExtents(footprintNameHash, out minXZ, out maxXZ, out level);

					if (minXZ.x < xMin) xMin = minXZ.x;
					if (maxXZ.x > xMax) xMax = maxXZ.x;
					if (minXZ.y < yMin) yMin = minXZ.y;
					if (maxXZ.y > yMax) yMax = maxXZ.y;
				}
				else
				{
					mJig.DisableFootprint(footprintNameHash);
				}
			}

			float jigSize = yMax - yMin;
			// Clearance is half a meter plus half the footprint's depth along z plus a small
			// margin; for example, a depth of 1.0 gives 0.5 + 0.5 + 0.05 = 1.05.
			float distance = 0.5f + (jigSize * 0.5f) + 0.05f;

			// The same-room search keeps the current position and room; the other search widens to
			// adjacent rooms, indoors, outdoors, the same lot or anywhere. A successful search
			// moves position and forwardVector to the spot it found.
			if ((sameRoomOnly && !GlobalFunctions.FindGoodLocationNearby(
					Target, ref position, ref forwardVector, distance,
					GlobalFunctions.FindGoodLocationStrategies.SamePosition |
					GlobalFunctions.FindGoodLocationStrategies.SameRoom, FindGoodLocationBooleans.None)) ||
				(!sameRoomOnly && !GlobalFunctions.FindGoodLocationNearby(
					Target, ref position, ref forwardVector, distance,
					GlobalFunctions.FindGoodLocationStrategies.AdjacentRooms |
					GlobalFunctions.FindGoodLocationStrategies.Indoors |
					GlobalFunctions.FindGoodLocationStrategies.SameLot |
					GlobalFunctions.FindGoodLocationStrategies.Anywhere |
					GlobalFunctions.FindGoodLocationStrategies.Outdoors, FindGoodLocationBooleans.None)))
			{
				DestroyJig();
				return false;
			}

			mJig.SetPosition(position);
			mJig.SetForward(forwardVector);

			// The actor routes to a ring around the spot, between the clearance distance and 2 m,
			// facing the jig.
			Route route = Actor.CreateRoute();
			RouteDestinations.RadialRangeDestination radialRangeDestination =
				new RouteDestinations.RadialRangeDestination();
			radialRangeDestination.mCenterPoint = position;
			radialRangeDestination.mfMaxRadius = 2f;
			radialRangeDestination.mfMinRadius = distance;
			radialRangeDestination.mTargetObject = mJig;
			radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
			radialRangeDestination.mfPreferredSpacing = 0.2f;
			radialRangeDestination.ScoreFunctionWeights[2] = 100.0f;
			route.AddDestination(radialRangeDestination);
			route.SetOption(Route.RouteOption.DisableIntersectionPenalty, true);

			LotLocation location = default(LotLocation);
			// Limits the route to the room that contains the chosen spot.
			route.SetValidRooms(World.GetLotLocation(position, ref location), new int[] { World.GetRoomId(position) });
			route.Plan();

			if (!Actor.DoRoute(route))
			{
				DestroyJig();
				return false;
			}

			// The jig is destroyed before the item is placed at the same position and facing.
			DestroyJig();

			Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

			if (Target.InInventory)
				Actor.Inventory.RemoveByForce(Target);

			Target.SetPosition(position);
			Target.SetForward(forwardVector);
			Target.AddToWorld();
			((GameObject)Target).FadeIn(false);

			return true;
		}

		protected override bool RunFromInventory()
		{
			// Unless Run set the flag, an item already out of the inventory fails at once.
			if (!Target.InInventory && !mSkipInventoryCheck)
				return false;

			mSkipInventoryCheck = false;

			// If carry is allowed and the item can be picked up from the inventory through either
			// carry interface, the carry system's put-down places it and the method returns true.
			if ((InteractionDefinition as Definition).AllowCarry &&
				(((Target as ICarryable) != null && CarrySystem.PickUpFromSimInventory(Actor, (Target as ICarryable))) ||
				 ((Target as ICustomCarryable) != null && CarrySystem.PickUpFromSimInventory(Actor, (Target as ICustomCarryable)))))
			{
				CarrySystem.PutDown(Actor, SurfaceType.Normal);
				return true;
			}

			// Order: same-room surface, same-room floor, any surface, then any floor.
			if ((InteractionDefinition as Definition).TryToStayInRoom)
			{
				if (TryToPlaceOnSurface(true))
					return true;

				// A default exit reason ends the sequence between attempts.
				if (Actor.HasExitReason(ExitReason.Default))
					return false;

				if (TryToPlaceOnGround(true))
					return true;

				if (Actor.HasExitReason(ExitReason.Default))
					return false;

				if (TryToPlaceOnSurface(false))
					return true;

				if (Actor.HasExitReason(ExitReason.Default))
					return false;

				if (TryToPlaceOnGround(false))
					return true;
			}
			else
			{
				// Order: any surface, same-room floor, then any floor.
				if (TryToPlaceOnSurface(false))
					return true;

				if (Actor.HasExitReason(ExitReason.Default))
					return false;

				// This branch tries the floor outside the room after the same-room floor attempt.
				if (TryToPlaceOnGround(true))
					return true;

				if (Actor.HasExitReason(ExitReason.Default))
					return false;

				if (TryToPlaceOnGround(false))
					return true;
			}

			return false;
		}

		protected override bool Run()
		{
			// Lets RunFromInventory skip the in-inventory check once; RunFromInventory clears the
			// flag.
			mSkipInventoryCheck = true;
			return RunFromInventory();
		}

		private sealed class Definition :
			InteractionDefinition<Sim, IGameObject, PutDown>
		{
			public bool TryToStayInRoom;
			public bool AllowCarry;

			/// <summary>
			/// Leaves both flags false, which means no carry and no room preference.
			/// </summary>
			public Definition()
			{
			}

			public Definition(bool tryToStayInSameRoom, bool allowCarry)
			{
				TryToStayInRoom = tryToStayInSameRoom;
				AllowCarry = allowCarry;
			}

			protected override bool Test(
				Sim a, IGameObject target, bool isAutonomous,
				ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The interaction is offered only for items that are currently in an inventory.
				return target.InInventory;
			}
		}
	}
}
