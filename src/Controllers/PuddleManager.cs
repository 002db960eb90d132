/*
 * Keeps water puddles on lot floor tiles and removes them again when each one's evaporation alarm
 * fires. The public add methods turn a world position into a lot tile and a lifetime, then hand
 * off to a recursive AddPuddle. That method spreads into neighbouring tiles, ordered by
 * ScoreTiles, when the target tile is already wet or unusable. Each lot's PuddleManager keeps one
 * evaporation alarm per wet tile, and RemovePuddle clears both the tile and that alarm. Flowing
 * puddles use a repeating alarm per source object that keeps adding puddles up to a cap.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Controllers
{
	/// <summary>
	/// Manages persistance of puddles on the lot objects
	/// </summary>
	[Persistable]
	public class PuddleManager
	{
		/// <summary>
		/// Alarm target that dries one tile: it holds the lot id and tile so the persisted alarm
		/// can call RemovePuddle when the puddle's lifetime runs out.
		/// </summary>
		[Persistable]
		private class PuddleCallback
		{
			private ulong mLotId;
			private LotLocation mLocation;

			private PuddleCallback() {
			}

			public PuddleCallback(ulong lotId, LotLocation location) {
				this.mLotId = lotId;
				this.mLocation = location;
			}

			public void EvaporatePuddle() {
				PuddleManager.RemovePuddle(this.mLotId, this.mLocation);
			}
		}

		/// <summary>
		/// Repeating-alarm target for one leaking object; it remembers the tiles it has wetted so
		/// the flood stays at or below mMaxPuddles.
		/// </summary>
		[Persistable]
		private class FlowingPuddleCallback
		{
			private GameObject mSource;
			private int mMaxPuddles;
			/// <summary>
			/// Tiles returned by AddPuddle for this source, in the order they were added; entries
			/// are dropped only in SpreadPuddle.
			/// </summary>
			private List<LotLocation> mPuddleTiles = new List<LotLocation>();
			private string mSlotName;

			private FlowingPuddleCallback() {
			}

			public FlowingPuddleCallback(GameObject source, int maxPuddles, string slotName) {
				this.mSource = source;
				this.mMaxPuddles = maxPuddles;
				this.mSlotName = slotName;
			}

			/// <summary>
			/// The room of the source's own floor tile is the reference; tracked puddles outside
			/// that room no longer count toward the cap.
			/// </summary>
			public void SpreadPuddle() {
				bool enough = true;
				LotLocation location = new LotLocation();
				ulong lotId = World.GetLotLocation(mSource.PositionOnFloor, ref location);
				int roomId = World.GetRoomId(lotId, location);

				// At the cap, stale entries are pruned (tile no longer fully wet, or in another
				// room), and a new puddle is added only if at least one was pruned. Example: cap
				// 4, four tracked tiles, one mopped, so it is removed and a fifth call adds one.
				if (mPuddleTiles.Count >= mMaxPuddles) {
					enough = false;
					int i = 0;
					while (i < mPuddleTiles.Count) {
						if (!PuddleManager.HasEntirePuddle(lotId, mPuddleTiles[i]) || World.GetRoomId(lotId, mPuddleTiles[i]) != roomId) {
							mPuddleTiles.RemoveAt(i);
							enough = true;
						} else {
							i++;
						}
					}
				}
				if (enough) {
					Vector3 pos;
					// With a slot name the puddle starts under that slot's position; otherwise it
					// starts under the object's floor position.
					if(mSlotName != null) {
						pos = mSource.GetSlotPosition(Slots.Hash(mSlotName));
					} else {
						pos = mSource.PositionOnFloor;
					}
					LotLocation newPuddle = PuddleManager.AddPuddle(pos);
					mPuddleTiles.Add(newPuddle);
				}
			}
		}

		/// <summary>
		/// Per-caller settings for AddFlowingPuddle; by default at most 4 tracked puddles, with a
		/// new attempt every 15 Sim minutes.
		/// </summary>
		public class FlowingPuddleTuning {
			public int MaxNumPuddles = 4;

			[TunableComment("Speed of puddle spawn in Sim Minutes.")]
			public float SpawnSpeedInMinutes = 15;
		}

		/// <summary>
		/// Evaporation alarm for each wet tile on this lot, keyed by tile; AddPuddle creates or
		/// refreshes entries and RemovePuddle deletes them.
		/// </summary>
		private Dictionary<LotLocation, AlarmHandle> mPuddleAlarms = new Dictionary<LotLocation, AlarmHandle>();
		/// <summary>
		/// One repeating flood alarm per source object, so calling AddFlowingPuddle again for the
		/// same object adds nothing.
		/// </summary>
		private Dictionary<GameObject, AlarmHandle> mFlowingPuddleAlarms = new Dictionary<GameObject, AlarmHandle>();

		/// <summary>
		/// Candidate spread directions; ScoreTiles reorders a copy of this list, so the static
		/// array itself is never changed.
		/// </summary>
		private static CompassDirection[] sDirections = new CompassDirection[] {
           CompassDirection.North,
           CompassDirection.South,
           CompassDirection.East,
           CompassDirection.West
      };

		/// <summary>
		/// Indexed by the numeric value of a direction; the entry found becomes the origin of the
		/// next recursive call, and that origin is excluded from its candidates.
		/// </summary>
		private static CompassDirection[] sInverseDirections = new CompassDirection[] {
           CompassDirection.None,
           CompassDirection.South,
           CompassDirection.North,
           CompassDirection.East,
           CompassDirection.West
      };

		/// <summary>
		/// Hard ceiling on the spread search; AddPuddle uses the smaller of this and
		/// kMaxPuddleRadius, so by default the limit is 15.
		/// </summary>
		private static int sMaxRecursionDepth = 20;

		#region Tunable values
		[Tunable, TunableComment("How long (in Sim minutes) before a puddle on lot terrain naturally evaporates")]
		static float kPuddleTerrainLifetime = 120;
		[Tunable, TunableComment("How long (in Sim minutes) before a puddle on a floor tile naturally evaporates")]
		static float kPuddleFloorTileLifetime = 480;
		[Tunable, TunableComment("How long (in Sim minutes) before a puddle in a tomb naturally evaporates")]
		static float kPuddleTombLifetime = 120;
		[Tunable, TunableComment("Number of tiles a puddle can spread from the origin tile.  This is capped at 20 to prevent stack overflow")]
		static int kMaxPuddleRadius = 15;
		[Tunable]
		static float kTimeToMopPuddle = 5;
		#endregion

		/// <summary>
		/// Time it takes a Sim to mop up a splat.
		/// </summary>
		public static float TimeToMopPuddle {
			get { return kTimeToMopPuddle; }
		}

		#region Static Methods

		/// <summary>
		/// Adds a long-lasting puddle at the given world position.
		/// </summary>
		/// <param name="worldPos">The world position of the puddle.</param>
		public static void AddPersistantPuddle(Vector3 worldPos) {
			// A mask of ushort.MaxValue covers the whole tile, and a lifetime of 100000 minutes
			// keeps the puddle for a very long time.
			LotLocation loc = new LotLocation();
			LotLocation nloc = LotLocation.Invalid;
			ulong lotId = World.GetLotLocation(worldPos, ref nloc);
			int radius = 0;
			AddPuddle(lotId, nloc, CompassDirection.None, ref radius, 100000.0f, ref loc, ushort.MaxValue);
		}

		/// <summary>
		/// Method to add a puddle at the floor location under the given
		/// position; the location of the new puddle is returned.  Use this
		/// method when you need to remember the location of the new puddle
		/// for later (e.g., if you want to remove it later).
		/// </summary>
		public static LotLocation AddPuddle(Vector3 worldPos) {
			return AddPuddle(worldPos, false);
		}

		public static bool AddMiniPuddle(Vector3 worldPos) {
			return AddPuddle(worldPos, true) != LotLocation.Invalid;
		}

		/// <summary>
		/// Shared by AddPuddle and AddMiniPuddle; it returns the tile actually wetted, which may be
		/// a neighbour of the one under worldPos after spreading.
		/// </summary>
		private static LotLocation AddPuddle(Vector3 worldPos, bool miniPuddle) {
			LotLocation newPuddleLocation = LotLocation.Invalid;
			LotLocation loc = LotLocation.Invalid;
			ushort subLocMask;

			ulong lotId = GetPuddleLocation(worldPos, miniPuddle, ref loc, out subLocMask);

			// A lot id of 0 means the position is not on any lot, so nothing is placed and
			// LotLocation.Invalid is returned.
			if(lotId != 0) {
				// Find appropriate lifetime for puddles in different locations
				float lifetime = 0f;

				// Lifetime choice: tomb rooms come first, then floor tiles, and every other
				// terrain type uses the terrain lifetime (defaults 120, 480 and 120 minutes).
				if(TombRoomManager.IsPointInATombRoom(worldPos)) {
					lifetime = kPuddleTombLifetime;
				} else {
					TerrainType type = World.GetTerrainType(worldPos);
					if(type == TerrainType.FloorTile) {
						lifetime = kPuddleFloorTileLifetime;
					} else {
						lifetime = kPuddleTerrainLifetime;
					}
				}
				int radius = 0;
				// Each placement starts a fresh spread counter at zero.
				AddPuddle(lotId, loc, CompassDirection.None, ref radius, lifetime, ref newPuddleLocation, subLocMask);
			}

			return newPuddleLocation;
		}

		/// <summary>
		/// Method to add constantly flowing puddles.
		/// Used for lot-wide water toilets to imitate flooding.
		/// </summary>
		public static void AddFlowingPuddle(GameObject source, FlowingPuddleTuning tuning) {
			AddFlowingPuddle(source, tuning, null);
		}

		/// <summary>
		/// Method to add constantly flowing puddles.
		/// Used for lot-wide water toilets to imitate flooding.
		/// </summary>
		public static void AddFlowingPuddle(GameObject source, FlowingPuddleTuning tuning, string slotName) {
			// The alarm is registered on the source's current lot, so RemoveFlowingPuddle must be
			// called while the object is still on that same lot.
			Lot lot = source.LotCurrent;
			Dictionary<GameObject, AlarmHandle> alarms = lot.PuddleManager.mFlowingPuddleAlarms;

			if(!alarms.ContainsKey(source)) {
				FlowingPuddleCallback callback = new FlowingPuddleCallback(source, tuning.MaxNumPuddles, slotName);
				// First spread after 1 Sim minute, then every SpawnSpeedInMinutes; the source is
				// passed as the alarm's owner object.
				AlarmHandle alarm = lot.AlarmManager.AddAlarmRepeating(1f, TimeUnit.Minutes, callback.SpreadPuddle, tuning.SpawnSpeedInMinutes, TimeUnit.Minutes, "Flowing Puddle Alarm", AlarmType.AlwaysPersisted, source);
				alarms.Add(source, alarm);
			}
		}

		/// <summary>
		/// Removes the puddle under the given position.
		/// </summary>
		public static void RemovePuddle(Vector3 worldPos) {
			LotLocation loc = LotLocation.Invalid;
			ulong lotId = World.GetLotLocation(worldPos, ref loc);

			if(lotId != 0) {
				RemovePuddle(lotId, loc);
			}
		}

		/// <summary>
		/// Method to remove a specific puddle from the lot.  Use this
		/// method if you have the LotId and the location of the puddle, and
		/// it has already been added with AddPuddle(lotID, worldPos)
		/// </summary>
		public static void RemovePuddle(ulong lotId, LotLocation location) {
			// Clears the tile first, then drops its evaporation alarm if one is recorded, so a
			// puddle removed by mopping does not fire a late callback.
			Lot lot = LotManager.GetLot(lotId);
			Dictionary<LotLocation, AlarmHandle> alarms = lot.PuddleManager.mPuddleAlarms;

			World.SetPuddle(lotId, location, false);

			AlarmHandle alarm;
			alarms.TryGetValue(location, out alarm);
			if(alarm != AlarmHandle.kInvalidHandle) {
				lot.AlarmManager.RemoveAlarm(alarm);
				alarms.Remove(location);
			}
		}

		/// <summary>
		/// Calls when the object is destroyed to kill the flooding alarm.
		/// </summary>
		public static void RemoveFlowingPuddle(GameObject source) {
			// Looks up the flood alarm for this source, cancels it and removes the entry; tiles
			// already wetted keep their own evaporation alarms.
			Lot lot = source.LotCurrent;
			Dictionary<GameObject, AlarmHandle> alarms = lot.PuddleManager.mFlowingPuddleAlarms;

			AlarmHandle alarm;

			alarms.TryGetValue(source, out alarm);

			if(alarm != AlarmHandle.kInvalidHandle) {
				lot.AlarmManager.RemoveAlarm(alarm);
				alarms.Remove(source);
			}
		}

		/// <summary>
		/// Method that gets called by the PuddleManager when a GameObject
		/// is destroyed.  We use it to check if we added any alarms on the
		/// GameObject, and remove them if so.
		/// </summary>
		public void OnDispose(GameObject gameObject) {
			// Instance hook that forwards to the static removal, which finds the lot through the
			// object itself.
			PuddleManager.RemoveFlowingPuddle(gameObject);
		}

		private static bool CanMopPuddle(ulong lotId, LotLocation location) {
			GameObject blocker;
			return CanMopPuddle(lotId, location, out blocker, true);
		}

		/// <summary>
		/// Any object on the tile blocks, unless it is ground cover, a slotted build/buy item, or
		/// implements ICanHavePuddlesUnderMe. The first blocker found is returned. With ignoreSims
		/// false, any Sim within 0.6 of the tile's world position also blocks.
		/// </summary>
		public static bool CanMopPuddle(ulong lotId, LotLocation location, out GameObject blocker, bool ignoreSims) {
			blocker = null;

			// Check for doors, windows and build/buy objects.
			ObjectGuid[] objectGuids = World.GetObjects(lotId, location);
			foreach(ObjectGuid g in objectGuids) {
				IScriptProxy scriptProxy = Simulator.GetProxy(g);

				// Throw out bad proxy references
				if(scriptProxy != null) {
					GameObject obj = scriptProxy.Target as GameObject;

					if(obj != null) {
						// Ignore build/buy and ground objects
						if(!obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.GroundCover)
							&& !obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.SlotBuieldAndBuy)) {
							// ignore objects that may be sitting on a puddle but are not blockers
							if(!(obj is ICanHavePuddlesUnderMe)) {
								blocker = obj;
								return false;
							}
						}
					}
				}
			}

			// If we're checking for normal splats rather than Sim-created, check
			// for occupying Sims in case this is being called on a delayed basis
			// (e.g. mopping a spill)
			if(!ignoreSims) {
				Vector3 pos = Vector3.Zero;
				World.GetWorldPosition(lotId, location, ref pos);
				Sim[] sims = Queries.GetObjects<Sim>(pos, 0.6f);
				if(sims.Length > 0) {
					blocker = sims[0];
					return false;
				}
			}

			return true;
		}

		public static bool IsValidPuddleLocation(ulong lotId, LotLocation location) {
			// A tile can take a puddle only if it is mopable while ignoring Sims, has a solid
			// floor, and has no diagonal wall.
			return CanMopPuddle(lotId, location)
				&& World.HasSolidFloor(lotId, location)
				&& !World.HasDiagonalWall(lotId, location);
		}

		/// <summary>
		/// Does nothing unless seasons are enabled. Lots without a PuddleManager are skipped.
		/// </summary>
		public static void RemoveAllPuddlesNotShelteredFromPrecipitation() {
			if(!SeasonsManager.Enabled)
				return;
			foreach(Lot lot in LotManager.AllLots) {
				if(lot.PuddleManager == null) {
					continue;
				}
				ulong lotId = lot.LotId;

				Dictionary<LotLocation, AlarmHandle> alarms = lot.PuddleManager.mPuddleAlarms;

				// Locations are collected first because RemovePuddle deletes keys from the same
				// dictionary, and changing a Dictionary while enumerating its keys throws.
				List<LotLocation> puddleLocationsToRemove = new List<LotLocation>();

				foreach(LotLocation location in alarms.Keys) {
					if(!SeasonsManager.IsShelteredFromPrecipitation(lotId, location)) {
						puddleLocationsToRemove.Add(location);
					}
				}

				foreach(LotLocation location in puddleLocationsToRemove) {
					RemovePuddle(lotId, location);
				}
			}
		}

		/// <summary>
		/// Full puddles, and positions off any lot, use the whole-tile mask 0xFFFF. Mini puddles
		/// get a single bit in a 4x4 grid of sub-cells within the tile.
		/// </summary>
		private static ulong GetPuddleLocation(Vector3 worldPos, bool miniPuddle, ref LotLocation location, out ushort subLocMask) {
			ulong lotId = World.GetLotLocation(worldPos, ref location);

			if((lotId == 0) || !miniPuddle) {
				subLocMask = 0xFFFF; // full mask
				return lotId;
			}

			Lot lot = LotManager.GetLot(lotId);
			Matrix44 m44 = lot.WorldToLotTransform;
			Vector3 lotSpacePos = new Vector3(worldPos.x, 0, worldPos.z);
			lotSpacePos = m44 * lotSpacePos;

			// The "% 1 + 1) % 1" keeps the fraction in [0,1) for negative coordinates as well.
			// Example: x 3.3 gives 0.3*4 = subx 1; z -0.6 gives 0.4*4 = subz 1; the bit index is
			// 1*4+1 = 5, so the mask is 0x0020.
			int subx = (int) ((lotSpacePos.x % 1f + 1f) % 1f * 4f);
			int subz = (int) ((lotSpacePos.z % 1f + 1f) % 1f * 4f);

			subLocMask = (ushort)(1 << (subz * 4 + subx));

			return lotId;
		}

		/// <summary>
		/// Steps one tile, or one sub-cell for a single-bit mask, in the given direction. North and
		/// West increase mZ and mX; South and East decrease them.
		/// </summary>
		private static void MovePuddleLocation( ref LotLocation location, ref ushort subLocMask, CompassDirection direction) {
			if(subLocMask == 0xFFFF) {
				switch(direction) {
					case CompassDirection.North:
						location.mZ++;
						break;

					case CompassDirection.South:
						location.mZ--;
						break;

					case CompassDirection.West:
						location.mX++;
						break;

					case CompassDirection.East:
						location.mX--;
						break;
				}
			} else {
				// Sub-cell moves shift the bit by a row (4) or a column (1). Moving off an edge
				// row or column wraps the bit to the opposite edge and steps to the next tile.
				// Example: 0x0020 West becomes 0x0040; 0x8000 North becomes 0x0008 with mZ+1.
				switch(direction) {
					case CompassDirection.North:
						if((subLocMask & 0xF000) > 0) {
							subLocMask = (ushort)(subLocMask >> 12);
							location.mZ++;
						} else {
							subLocMask = (ushort)(subLocMask << 4);
						}
						break;
					case CompassDirection.South:
						if((subLocMask & 0x000F) > 0) {
							subLocMask = (ushort)(subLocMask << 12);
							location.mZ--;
						} else {
							subLocMask = (ushort)(subLocMask >> 4);
						}
						break;
					case CompassDirection.West:
						if((subLocMask & 0x8888) > 0) {
							subLocMask = (ushort)(subLocMask >> 3);
							location.mX++;
						} else {
							subLocMask = (ushort)(subLocMask << 1);
						}
						break;
					case CompassDirection.East:
						if((subLocMask & 0x1111) > 0) {
							subLocMask = (ushort)(subLocMask << 3);
							location.mX--;
						} else {
							subLocMask = (ushort)(subLocMask >> 1);
						}
						break;
				}
			}

		}

		private static bool HasEntirePuddle(ulong lotId, LotLocation location) {
			return HasEntirePuddle(lotId, location, 0xFFFF);
		}

		/// <summary>
		/// True only when every bit of subLocMask is already set on the tile. Example: tile mask
		/// 0x00FF with 0x0020 gives true, but with 0xFFFF gives false.
		/// </summary>
		private static bool HasEntirePuddle(ulong lotId, LotLocation location, ushort subLocMask) {
			if(!World.HasPuddle(lotId, location)) {
				return false;
			}

			ushort puddleMask = World.GetPuddleMask(lotId, location);

			return (puddleMask | subLocMask) == puddleMask;
		}

		/// <summary>
		/// Recursive placement with three cases: an already-wet target spreads outward, an unusable
		/// target spreads outward, and a usable target gets the puddle and an alarm. recursionDepth
		/// is passed by ref and never decreased, so it counts all wet or unusable tiles visited in
		/// the whole search, not just the depth.
		/// </summary>
		private static bool AddPuddle(ulong lotId, LotLocation location, CompassDirection origin, ref int recursionDepth,
			float timeout, ref LotLocation newPuddleLocation, ushort subLocMask) {
			// When seasons forbid outdoor puddles, an unsheltered tile is refused outright and
			// does not spread.
			if(SeasonsManager.Enabled) {
				if(SeasonsManager.DisallowOutdoorPuddles && !SeasonsManager.IsShelteredFromPrecipitation(lotId, location)) {
					return false;
				}
			}

			// If location already has a puddle, we are going to try to evaporate
			// in another direction.  Otherwise, finish up.
			if(HasEntirePuddle(lotId, location, subLocMask)) {
				recursionDepth++;
				if(recursionDepth > Math.Min(kMaxPuddleRadius, sMaxRecursionDepth)) {
					return false;
				}

				// The direction back toward the calling tile is removed so the search does not
				// bounce straight back. ScoreTiles then orders the rest from best to worst and
				// drops walled-off ones.
				List<CompassDirection> tryThese = new List<CompassDirection>(sDirections);
				tryThese.Remove(origin);
				ScoreTiles(lotId, location, subLocMask, tryThese);

				bool placed = false;

				Lot lot = LotManager.GetLot(lotId);
				Dictionary<LotLocation, AlarmHandle> alarms = lot.PuddleManager.mPuddleAlarms;

				AlarmManager alarmMgr = lot.AlarmManager;

				// Spread puddles inherit the time left on this tile's existing alarm, so the wet
				// area dries together rather than each tile living the full timeout.
				float updatedTimeout = timeout;
				AlarmHandle alarm;
				if(alarms.TryGetValue(location, out alarm)) {
					updatedTimeout = alarmMgr.GetTimeLeft(alarm, TimeUnit.Minutes);
				}

				foreach(CompassDirection direction in tryThese) {
					MovePuddleLocation(ref location, ref subLocMask, direction);
					placed = AddPuddle(lotId, location, sInverseDirections[(int)direction], ref recursionDepth,
							updatedTimeout, ref newPuddleLocation, subLocMask);
					// The step is undone after each try because location and subLocMask are reused
					// for the next direction.
					MovePuddleLocation(ref location, ref subLocMask, sInverseDirections[(int)direction]);
					if(placed) {
						break;
					}
				}

				// On success the existing puddle's alarm is reset to the full timeout, so adding
				// water to a wet tile extends it.
				if(placed) {
					alarmMgr.SetNewAlarmTime(alarm, timeout, TimeUnit.Minutes);
				}
				return placed;

			} else if(!IsValidPuddleLocation(lotId, location)) {
				recursionDepth++;
				if(recursionDepth > Math.Min(kMaxPuddleRadius, sMaxRecursionDepth)) {
					return false;
				}

				List<CompassDirection> tryThese = new List<CompassDirection>(sDirections);
				tryThese.Remove(origin);
				ScoreTiles(lotId, location, subLocMask, tryThese);

				bool placed = false;

				// Here the step is undone only after a failed try; the loop ends as soon as a
				// neighbour accepts the puddle.
				foreach(CompassDirection direction in tryThese) {
					MovePuddleLocation(ref location, ref subLocMask, direction);
					placed = AddPuddle(lotId, location, sInverseDirections[(int)direction], ref recursionDepth, timeout, ref newPuddleLocation, subLocMask);
					if(placed) {
						break;
					}
					MovePuddleLocation(ref location, ref subLocMask, sInverseDirections[(int)direction]);
				}

				return placed;
			} else {
				// Sets only the bits in subLocMask, so a mini puddle wets one sub-cell. The tile's
				// alarm is refreshed if it already has one; otherwise a new persisted alarm is
				// created that evaporates the whole tile.
				World.SetPuddle(lotId, location, true, false, subLocMask);
				newPuddleLocation = location;

				PuddleCallback callback = new PuddleCallback(lotId, location);

				Lot lot = LotManager.GetLot(lotId);
				Dictionary<LotLocation, AlarmHandle> alarms = lot.PuddleManager.mPuddleAlarms;

				AlarmHandle alarm;
				if(alarms.TryGetValue(location, out alarm)) {
					lot.AlarmManager.SetNewAlarmTime(alarm, timeout, TimeUnit.Minutes);
				} else {
					alarm = lot.AlarmManager.AddAlarm(timeout, TimeUnit.Minutes, callback.EvaporatePuddle, "Puddle Timeout", AlarmType.AlwaysPersisted, null);
					lot.PuddleManager.mPuddleAlarms[location] = alarm;
				}

				return true;
			}
		}

		private static void ScoreTiles(ulong lotId, LotLocation location, ushort subLocMask, List<CompassDirection> tryThese) {
			List<int> scores = new List<int>(tryThese.Count);

			foreach(CompassDirection direction in tryThese) {
				scores.Add(ScoreTile(lotId, location, subLocMask, direction));
			}

			// Collects directions from score 6 down to 1, picking randomly among ties. Score-0
			// directions are never collected and so are dropped. Example: N 3, S 0, E 2, W 3 gives
			// N and W in random order, then E.
			int lowestAcceptedScore = 6;
			List<int> badTileIndices = new List<int>();
			List<CompassDirection> bestTiles = new List<CompassDirection>();
			while(lowestAcceptedScore > 0 && scores.Count > 0) {
				for(int i = 0; i < scores.Count; i++) {
					if(scores[i] == lowestAcceptedScore) {
						badTileIndices.Add(i);
					}
				}
				while(badTileIndices.Count > 0) {
					int rnd = RandomUtil.GetInt(badTileIndices.Count - 1);
					bestTiles.Add(tryThese[badTileIndices[rnd]]);
					badTileIndices.RemoveAt(rnd);
				}
				lowestAcceptedScore--;
			}
			// The caller's list is replaced in place, which is how the ordering reaches AddPuddle.
			tryThese.Clear();
			tryThese.AddRange(bestTiles);
		}

		private static int ScoreTile(ulong lotId, LotLocation location, ushort subLocMask, CompassDirection cd) {
			// Higher scores are better. 0 means another room, a diagonal wall or a wall in
			// between; 1 means an object blocks; 2 means already fully wet; otherwise the score is
			// 2 plus the number of wet neighbours (2 to 6).
			LotLocation old = location;

			MovePuddleLocation(ref location, ref subLocMask, cd);

			// Tile direction does not belong to the same room
			if(World.GetRoomId(lotId, location) != location.mRoom
				|| World.HasDiagonalWall(lotId, location)) {
				// location.mRoom still holds the starting tile's room, because MovePuddleLocation
				// changes only mX and mZ.
				return 0;
			}

			// Tile contains build/buy objects, windows or doors
			if(!CanMopPuddle(lotId, location)) {
				return 1;
			}

			// Choosing a tile that contains a puddle means removing this puddle.
			if(HasEntirePuddle(lotId, location, subLocMask)) {
				// A wet neighbour only passes the water on, so it scores low, the same as a dry
				// tile with no wet neighbours.
				return 2;
			}

			// A wall between both tiles? That's the worst.
			if(World.WallExistsBetween(lotId, old, location)) {
				return 0;
			}

			// Dry tiles next to more existing puddles score higher, which keeps the spreading
			// water grouped.
			return PuddlesAdjacent(lotId, location, subLocMask) + 2;
		}

		/// <summary>
		/// Counts how many of the four neighbouring cells (tile or sub-cell, depending on the mask)
		/// are already fully wet, from 0 to 4.
		/// </summary>
		private static int PuddlesAdjacent(ulong lotId, LotLocation location, ushort subLocMask) {
			int adj = 0;

			LotLocation checkLoc = location;
			ushort checkSubLoc = subLocMask;
			MovePuddleLocation(ref checkLoc, ref checkSubLoc, CompassDirection.North);
			if(HasEntirePuddle(lotId, checkLoc, checkSubLoc)) {
				adj++;
			}

			checkLoc = location;
			checkSubLoc = subLocMask;
			MovePuddleLocation(ref checkLoc, ref checkSubLoc, CompassDirection.South);
			if(HasEntirePuddle(lotId, checkLoc, checkSubLoc)) {
				adj++;
			}

			checkLoc = location;
			checkSubLoc = subLocMask;
			MovePuddleLocation(ref checkLoc, ref checkSubLoc, CompassDirection.West);
			if(HasEntirePuddle(lotId, checkLoc, checkSubLoc)) {
				adj++;
			}

			// The last check moves the parameters directly, since they are copies and are not
			// needed afterward.
			MovePuddleLocation(ref location, ref subLocMask, CompassDirection.East);
			if(HasEntirePuddle(lotId, location, subLocMask)) {
				adj++;
			}

			return adj;
		}
		#endregion
	}
}
