/*
 * Provides a skatable patch on a world pond that borrows the large rink's tuning for its size,
 * lanes and skater limits. InitializeSkatingArea places the area, builds its lanes once and links
 * it to its WorldPond. The pond judges capacity and supplies other areas when this one fills. The
 * area removes itself from the pond and is destroyed when its last skater leaves. Skaters are also
 * counted on the PondManager world pond singleton as they route in and unregister.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Pools
{
	public class WorldPondSkatingArea : SkatableTerrain
	{
		/// <summary>
		/// Set after the first successful lane build, so later calls keep the first random
		/// direction and route vertices.
		/// </summary>
		private bool mHasCalculatedLanes;

		/// <summary>
		/// Owning pond, asked for capacity and for other areas; cleared to null once this area
		/// removes itself from it.
		/// </summary>
		private WorldPond mWorldPond;

		public override ThumbnailKey GetThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(LotPond.kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
		}

		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(LotPond.kBalloonNameHash, 796721156u, 0u), ThumbnailSize.Large);
		}

		public void InitializeSkatingArea(Vector3 position, Vector3 forward, WorldPond worldPond)
		{
			// Position, facing and world placement must come before lane calculation, which reads
			// Position, ForwardVector and PositionOnFloor and does nothing while the floor
			// position is zero.
			SetPosition(position);
			SetForward(forward);
			AddToWorld();
			CalculateSkatingRinkPaths();
			this.mWorldPond = worldPond;
			// Skater caps are copied from the large rink tuning, matching the rink dimensions used
			// for the lanes.
			mMaxSkatersInsideRoute = SkatingRinkLarge.kLargeRinkTuning.kMaxSkatersInsideRoute;
			mMaxSkatersOutsideRoute = SkatingRinkLarge.kLargeRinkTuning.kMaxSkatersOutsideRoute;
		}

		protected override void CalculateSkatingRinkPaths()
		{
			// Returns early after the first build, and also while PositionOnFloor is still the
			// zero vector, so lanes are built only after the area is on the floor.
			if (mHasCalculatedLanes || PositionOnFloor == Vector3.Zero)
			{
				return;
			}
			// The outer lane direction is picked at random for each area, so two areas can circle
			// opposite ways.
			mIsClockwise = RandomUtil.CoinFlip();
			// Corners are computed first because both lane builders take mCornerVectors as input.
			SkatingRink.CreateRinkBounds(SkatingRinkLarge.kLargeRinkTuning.kWidth, SkatingRinkLarge.kLargeRinkTuning.kHeight, Position, ForwardVector, ref mCornerVectors);
			SkatingRink.CalculateOutsideSkateLane(ForwardVector, SkatingRinkLarge.kLargeRinkTuning.kOutsideRouteOffset, SkatingRinkLarge.kLargeRinkTuning.kOutsideRouteSlices, SkatingRinkLarge.kLargeRinkTuning.kOutsideRouteRadius, RotationModifier, mIsClockwise, mCornerVectors, ref mOuterRouteVerts);
			SkatingRink.CalculateInsideSkateLane(ForwardVector, PositionOnFloor, SkatingRinkLarge.kLargeRinkTuning.kInsideRouteOffset, SkatingRinkLarge.kLargeRinkTuning.kInsideRouteSlices, RotationModifier, mCornerVectors, ref mInnerRouteVerts);
			mHasCalculatedLanes = true;
		}

		public override bool CustomCanSkateOnRinkTest(ref GreyedOutTooltipCallback callback)
		{
			return true;
		}

		protected override bool AddToUseListWhenRegisteringSkater
		{
			get
			{
				return true;
			}
		}

		public override bool HasRoomForAnotherSkaterToJoin()
		{
			WorldPondSkatingArea worldPondSkatingArea = null;
			// Room is judged by the pond as a whole, not by this area alone; the area the pond
			// reports through the out parameter is ignored.
			return mWorldPond.HasRoomForMoreSkaters(out worldPondSkatingArea);
		}

		public override IEnumerable<Sim> GetSimsForAskToJoinList(Sim actor)
		{
			// Searches around the asking Sim rather than the area, keeping only Sims that are not
			// null, not destroyed and human.
			Sim[] objects = Queries.GetObjects<Sim>(actor.Position, PondManager.kWorldPondAskToJoinQueryRadius);
			List<Sim> bSimList = new List<Sim>();
			foreach (Sim bSim in objects)
			{
				if (bSim != null && !bSim.HasBeenDestroyed && bSim.IsHuman)
				{
					bSimList.Add(bSim);
				}
			}
			return bSimList;
		}

		public override void FinishedWaitingAtExit(int exit, Sim s, SkatingRink.Skate interaction)
		{
			// Teardown needs no users left, an undestroyed area and a live pond link; clearing the
			// link below makes it run at most once.
			if (UseCount <= 0 && !HasBeenDestroyed && mWorldPond != null)
			{
				List<Sim> uniqueReferenceList = GetUniqueReferenceList();
				// The exiting Sim may still be referenced, so a list holding only that Sim counts
				// as empty.
				if (uniqueReferenceList.Count <= 0 || (uniqueReferenceList.Count == 1 && uniqueReferenceList[0] == s))
				{
					mWorldPond.RemoveSkatingArea(this);
					mWorldPond = null;
					interaction.DestroyObject(this);
				}
			}
		}

		public override ISkatableObject GetSkatableObjectForAskToJoin(Sim simJoining)
		{
			// When this area is full, the pond finds the joining Sim another area near this one.
			if (GetTotalNumberOfSkaters() >= MaxSkatersTotal)
			{
				return mWorldPond.GetSkatableTerrainForActor(simJoining, Position, false);
			}
			return this;
		}

		public override bool RouteUpToSkatingLocation(Sim sim, SkatingRink.Skate interaction, out int entranceUsed)
		{
			// The skater is counted on the world pond before routing; UnregisterSkater removes it
			// again.
			PondManager.WorldPondSingleton.AddSkater(sim);
			bool flag = base.RouteUpToSkatingLocation(sim, interaction, out entranceUsed);
			// If the area filled while this Sim routed in, a new Skate on another pond area is
			// pushed as a continuation and this attempt reports false.
			if (flag && GetTotalNumberOfSkaters() >= MaxSkatersTotal)
			{
				ISkatableObject skatableTerrainForActor = mWorldPond.GetSkatableTerrainForActor(sim, Position, false);
				if (skatableTerrainForActor != null)
				{
					SkatingRink.Skate skate = SkatingRink.Skate.Singleton.CreateInstance(skatableTerrainForActor, sim, interaction.GetPriority(), interaction.Autonomous, interaction.CancellableByPlayer) as SkatingRink.Skate;
					if (interaction.TryPushAsContinuation(skate))
					{
						return false;
					}
				}
				return false;
			}
			return flag;
		}

		public override void UnregisterSkater(Sim sim)
		{
			base.UnregisterSkater(sim);
			if (PondManager.WorldPondSingleton != null)
			{
				PondManager.WorldPondSingleton.RemoveSkater(sim);
			}
		}

		public override Vector3[] GetSpinSlotPositions()
		{
			// One position per large-rink spin slot, in the order of SkatingRinkLarge.sSpinSlots.
			int num = SkatingRinkLarge.sSpinSlots.Length;
			Vector3[] array = new Vector3[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = GetPositionOfSlot(SkatingRinkLarge.sSpinSlots[i]);
			}
			return array;
		}
	}
}
