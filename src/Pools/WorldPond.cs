/*
 * Manages the skating areas placed on one frozen world pond, identified by its pond id. Areas are
 * created lazily at a requested point, or reused if a nearby one still has room, and they are kept
 * in a persisted list. mPondFullWithSkatingAreas remembers that a probe placement failed, so later
 * room checks skip the probe. The flag is cleared whenever an area is removed or all areas are
 * destroyed. Startup and shutdown prune or destroy areas, so that none outlive the seasons feature
 * being disabled.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Pools
{
	[Persistable]
	public class WorldPond : IPond
	{
		private uint mWorldPondId;
		private List<WorldPondSkatingArea> mSkatingAreas;
		private bool mPondFullWithSkatingAreas;
		/// <summary>
		/// Parameterless constructor, separate from the one that sets the pond id.
		/// </summary>
		private WorldPond()
		{
		}
		public WorldPond(uint pondId)
		{
			mWorldPondId = pondId;
		}
		public void OnStartUp()
		{
			if (!SeasonsManager.Enabled)
			{
				DestroyAllSkatingAreas();
				return;
			}
			// Only areas that are unused, still alive and have no references are destroyed on
			// load. Any area still referenced or in use survives.
			if (mSkatingAreas != null)
			{
				List<WorldPondSkatingArea> toDestroy = new List<WorldPondSkatingArea>();
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					if (area.UseCount <= 0 && !area.HasBeenDestroyed && area.ReferenceList.Count <= 0)
					{
						toDestroy.Add(area);
						area.Destroy();
					}
				}
				// Removal happens in a second loop because removing from mSkatingAreas while the
				// first loop enumerates it would break that enumeration.
				foreach (WorldPondSkatingArea area2 in toDestroy)
				{
					RemoveSkatingArea(area2);
				}
			}
		}
		public void OnShutDown()
		{
			DestroyAllSkatingAreas();
		}
		public void DestroyAllSkatingAreas()
		{
			if (mSkatingAreas != null)
			{
				foreach (WorldPondSkatingArea skatingArea in mSkatingAreas)
				{
					skatingArea.Destroy();
				}
				mSkatingAreas.Clear();
				mSkatingAreas = null;
			}
			// The list is emptied here, so the earlier "pond is full" result no longer holds.
			mPondFullWithSkatingAreas = false;
		}
		public bool HasAnySkaters(out Sim randomSkater)
		{
			if (mSkatingAreas != null)
			{
				// Only the first area in list order that has users is sampled. The returned sim is
				// chosen randomly within that area, not across the whole pond.
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					int totalCount = area.UseCount;
					if (totalCount > 0)
					{
						randomSkater = area.ActorsUsingMe[RandomUtil.GetInt(totalCount - 1)];
						return true;
					}
				}
			}
			randomSkater = null;
			return false;
		}
		public bool HasRoomForMoreSkaters(out WorldPondSkatingArea chosenArea)
		{
			bool hasRoom = true;
			chosenArea = null;
			// A null list leaves hasRoom true and chosenArea null, so the first skater is allowed
			// without a placement probe.
			if (mSkatingAreas != null)
			{
				bool foundSkatableArea = false;
				foreach (WorldPondSkatingArea skatingArea in mSkatingAreas)
				{
					if (skatingArea.GetTotalNumberOfSkaters() < skatingArea.MaxSkatersTotal)
					{
						chosenArea = skatingArea;
						foundSkatableArea = true;
						break;
					}
				}
				if (!foundSkatableArea)
				{
					hasRoom = false;
				}
			}
			if (!hasRoom)
			{
				// An earlier failed probe is reused, so the pond stays "full" until an area is
				// removed.
				if (mPondFullWithSkatingAreas)
				{
					return false;
				}
				// This probe rink exists only to test whether another area could be placed near
				// the pond's centre. The finally block destroys it on every path. A true result
				// with chosenArea still null means a new area would have to be created.
				WorldPondSkatingArea rink = GlobalFunctions.CreateObjectOutOfWorld("worldPondSkatingArea", ProductVersion.EP8) as WorldPondSkatingArea;
				try
				{
					if (rink == null)
					{
						return false;
					}
					World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(RepresentativePondPosition());
					fglParams.BooleanConstraints &= ~FindGoodLocationBooleans.PreferOutside;
					fglParams.BooleanConstraints |= FindGoodLocationBooleans.UseWorldPondHeight;
					if (!GlobalFunctions.FindGoodLocation(rink, fglParams, out var _, out var _))
					{
						mPondFullWithSkatingAreas = true;
						hasRoom = false;
					}
					else
					{
						hasRoom = true;
					}
				}
				finally
				{
					if (rink != null)
					{
						rink.Destroy();
						rink = null;
					}
				}
			}
			return hasRoom;
		}
		public bool CanSkateOnWorldPond(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!PondManager.ArePondsFrozen())
			{
				// A tooltip is shown only while the ice is melting or unstable. Otherwise the test
				// fails silently.
				if (SeasonsManager.CurrentPondState == PondState.TryingToMelt || (SeasonsManager.CurrentPondState == PondState.FreezingMelting && SeasonsManager.PondFreezeLevel >= PondManager.kPondFreezeLevelToShowUnstableIceTooltip))
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(PondManager.LocalizeString("PondsTryingToMeltGreyedOutTooltip"));
				}
				return false;
			}
			WorldPondSkatingArea area = null;
			if (!HasRoomForMoreSkaters(out area))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(PondManager.LocalizeString("TooManySkatersWorldPond"));
				return false;
			}
			// The shared test's result is returned; it may also set the tooltip.
			return global::Sims3.Gameplay.Objects.SkatingRink.Skate.SharedCanSkateOnObjectTest(actor, area, area != null, ref greyedOutTooltipCallback);
		}
		public WorldPondSkatingArea CreateAndRegisterSkatingArea(Vector3 hitPoint, bool doDistanceToHitPointCheck)
		{
			WorldPondSkatingArea nearestArea = null;
			float nearestDistSqr = float.MaxValue;
			if (mSkatingAreas != null)
			{
				foreach (WorldPondSkatingArea area2 in mSkatingAreas)
				{
					// Full areas are never reused. Among the rest, the one closest to hitPoint
					// wins.
					if (area2.GetTotalNumberOfSkaters() < area2.MaxSkatersTotal)
					{
						Vector3 vector = area2.Position - hitPoint;
						float currDistSqr = vector.LengthSqr();
						if (currDistSqr < nearestDistSqr)
						{
							nearestArea = area2;
							nearestDistSqr = currDistSqr;
						}
					}
				}
			}
			if (nearestArea != null)
			{
				if (doDistanceToHitPointCheck)
				{
					// Squared distances are compared with the squared radius. For example, with a
					// radius of 5 an area 4 units away (16 ≤ 25) is reused, while one 6 units away
					// (36) causes a new area to be created.
					if (nearestDistSqr <= PondManager.kWorldPondSelectClosestSkatingAreaMaxRadius * PondManager.kWorldPondSelectClosestSkatingAreaMaxRadius)
					{
						return nearestArea;
					}
				}
				else
				{
					return nearestArea;
				}
			}
			WorldPondSkatingArea rink = GlobalFunctions.CreateObjectOutOfWorld("worldPondSkatingArea", ProductVersion.EP8) as WorldPondSkatingArea;
			if (rink == null)
			{
				return null;
			}
			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(hitPoint);
			fglParams.BooleanConstraints &= ~FindGoodLocationBooleans.PreferOutside;
			fglParams.BooleanConstraints |= FindGoodLocationBooleans.UseWorldPondHeight;
			// If no spot near hitPoint is found, the rink is destroyed and null is returned.
			// Unlike the room check, this does not set the full flag.
			if (!GlobalFunctions.FindGoodLocation(rink, fglParams, out var newPosition, out var newForward))
			{
				rink.Destroy();
				rink = null;
				return null;
			}
			rink.InitializeSkatingArea(newPosition, newForward, this);
			// Only successfully placed rinks are registered, and they are initialised with this
			// pond as their owner.
			Lazy.Add(ref mSkatingAreas, rink);
			return rink;
		}
		public void RemoveSkatingArea(WorldPondSkatingArea area)
		{
			// Freeing an area may leave space, so the cached full state is cleared.
			Lazy.Remove(ref mSkatingAreas, area);
			mPondFullWithSkatingAreas = false;
		}
		public bool CanSkateOnPond(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return CanSkateOnWorldPond(actor, ref greyedOutTooltipCallback);
		}
		public SkatableTerrain GetSkatableTerrainForActor(Sim actor, Vector3 hitPoint, bool doDistanceToHitPointCheck)
		{
			return CreateAndRegisterSkatingArea(hitPoint, doDistanceToHitPointCheck);
		}
		public bool DEBUG_CanDrawSkateRink()
		{
			return mSkatingAreas != null;
		}
		public bool DEBUG_HasDrawObjects()
		{
			if (mSkatingAreas != null)
			{
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					if (area.mDrawObjects != null)
					{
						return true;
					}
				}
			}
			return false;
		}
		public void DEBUG_DrawSkateRink()
		{
			if (mSkatingAreas != null)
			{
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					area.DrawRink();
				}
			}
		}
		public void DEBUG_UndrawSkateRink()
		{
			if (mSkatingAreas != null)
			{
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					global::Sims3.Gameplay.Objects.SkatingRink.UndrawRink(ref area.mDrawObjects);
				}
			}
		}
		public Vector3 RepresentativePondPosition()
		{
			PondInfo info = PondInfo.Invalid;
			World.GetPondInfo(mWorldPondId, 0uL, ref info);
			Vector3 c0 = info.mBoundCorner0;
			Vector3 c2 = info.mBoundCorner2;
			// This is the midpoint of bound corners 0 and 2. For example, (0,0,0) and (10,0,20)
			// give (5,0,10).
			Vector3 position = (c0 + c2) / 2f;
			return position;
		}
		public bool ContainsSimsCurrentSkatingArea(Sim sim, out global::Sims3.Gameplay.Objects.ISkatableObject skatingLocation)
		{
			// skatingLocation is set to the skate target whenever the sim is skating, even when
			// the result is false because the target belongs elsewhere.
			skatingLocation = null;
			if (sim.CurrentInteraction is global::Sims3.Gameplay.Objects.SkatingRink.Skate skateInteraction)
			{
				skatingLocation = skateInteraction.Target;
				if (skatingLocation is WorldPondSkatingArea area)
				{
					if (mSkatingAreas != null)
					{
						return mSkatingAreas.Contains(area);
					}
					return false;
				}
			}
			return false;
		}
		public Vector3[] GetShorelinePoints(Vector3 simPos)
		{
			if (mSkatingAreas != null)
			{
				// Points come from the first area in list order that returns a non-null array.
				foreach (WorldPondSkatingArea area in mSkatingAreas)
				{
					Vector3[] ptArray = area.GetShorelinePoints();
					if (ptArray != null)
					{
						return ptArray;
					}
				}
			}
			return null;
		}
	}
}
