/*
 * Keeps track of where the lot lies in the world and who lives on it. Corners come from the world,
 * or from the terrain extents for the world lot, and must be set first because the centre, road
 * entry points, boundary distances and random positions are all computed from them. Virtual
 * residents, which are households or single sim descriptions in virtual slots, are linked to NPC
 * doors through mSavedData.mDoorsToVirtualResidentDictionary. AssignNPCDoors rebuilds that map,
 * PlaceInNPCDoor adds to it and PostImportDoorFixup restores it from imported parallel lists.
 * Object add and remove callbacks keep mSims and mAnimals current, and MoveIn and
 * MoveSelectableIntoRoommateLot change the household that owns the lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent, ILotScript
	{
		public bool IsLevelSkipped(int level)
		{

			// A level counts as skipped only if that exact value is in the saved skipped set.
			return mSavedData.mSkippedLevels.Contains(level);
		}

		public bool HasPublicRooms(int level)
		{
		    // Levels outside the range 1 to the maximum available level are always reported
		    // as public.
		    if (level<1 || level>mDisplayLevelInfo.mMaxAvailableLevel) {return true;}
		    var rooms=World.GetInsideRoomsAtLevel(LotId,level,(eRoomDefinition)0);
		    // An in-range level that has no inside rooms counts as not public, while an
		    // out-of-range level counts as public.
		    if (rooms.Length==0) {return false;}
		    foreach (var room in rooms) {
		        // One public room is enough for the whole level to count as public.
		        if (IsRoomPublic(room)) {return true;}
		    }
		    return false;
		}

		public bool HasValidStreetParking()
		{
			if (StreetParking == null)
			{
				return false;
			}
			// The parking is checked against mPosition, the lot centre, so SetPositionFromCorners
			// must already have run.
			return StreetParking.ParkingIsOnSamePieceOfLand(mPosition);
		}

		/// <summary>
		/// Removes the first door entry whose value is this same resident object, compared by
		/// reference. Any other doors mapped to the same resident keep their entries.
		/// </summary>
		private void ClearNPCDoor(object householdOrSimdesc)
		{
			if (mSavedData.mDoorsToVirtualResidentDictionary.ContainsValue(householdOrSimdesc))
			{
				ObjectGuid key = ObjectGuid.InvalidObjectGuid;
				foreach (KeyValuePair<ObjectGuid, object> item in mSavedData.mDoorsToVirtualResidentDictionary)
				{
					if (item.Value == householdOrSimdesc)
					{
						key = item.Key;
						break;
					}
				}
				// The key stays InvalidObjectGuid only if no entry matched, and then nothing is
				// removed.
				if (key != ObjectGuid.InvalidObjectGuid)
				{
					mSavedData.mDoorsToVirtualResidentDictionary.Remove(key);
				}
			}
		}

		public void UpdateVirtualResidentialSlots()
		{
			// A residential lot can have virtual slots only if it has at least one
			// PublicRoomMarker.
			mSavedData.mHasVirtualResidentialSlots = IsResidentialLot && GetObjects<PublicRoomMarker>().Length != 0;
			if (!mSavedData.mHasVirtualResidentialSlots)
			{
				return;
			}
			Door[] doors = GetObjects<Door>();
			for (int i = 0; i < doors.Length; i++)
			{
				// Any NPC door keeps the flag set, and no elevator is needed.
				if (doors[i].IsNPCDoor)
				{
					return;
				}
			}
			// If there is no NPC door, an elevator alone keeps the slots. For example, a
			// residential lot with a marker, no NPC doors and one elevator keeps the flag true.
			if (GetObjects<IElevatorObject>().Length == 0)
			{
				mSavedData.mHasVirtualResidentialSlots = false;
			}
		}

		public void PlaceInNPCDoor(object simDescOrHousehold)
		{
			List<Door> freeDoors = new List<Door>();
			Door[] doors = GetObjects<Door>();
			foreach (Door door in doors)
			{
				// Only NPC doors that have no resident yet can be picked. If every such door is
				// taken, the resident is not added to the map.
				if (door.IsNPCDoor && !mSavedData.mDoorsToVirtualResidentDictionary.ContainsKey(door.ObjectId))
				{
					freeDoors.Add(door);
				}
			}
			if (freeDoors.Count > 0)
			{
				mSavedData.mDoorsToVirtualResidentDictionary.Add(RandomUtil.GetRandomObjectFromList(freeDoors).ObjectId, simDescOrHousehold);
			}
		}
		/// <summary>
		/// Works in three passes. The first pass frees doors whose resident has left both
		/// virtual-slot lists and drops entries for doors that are no longer NPC doors. The second
		/// pass queues every resident that has no door, or whose door is no longer among this lot's
		/// doors. The third pass pairs queued residents with free doors at random.
		/// </summary>
		public void AssignNPCDoors()
		{
			List<Door> freeDoors = new List<Door>();
			Door[] allDoors = GetObjects<Door>();
			Dictionary<ObjectGuid, object> doors = this.mSavedData.mDoorsToVirtualResidentDictionary;
			object resident;
			foreach (Door door in allDoors)
			{
				if (door.IsNPCDoor)
				{
					if (doors.TryGetValue(door.ObjectId, out resident))
					{
						bool stillResident = false;
						// Each as cast matches only its own type, so a resident stays if it is
						// found in the list for its own type.
						if (this.mVirtualSlotHouseholds.Contains(resident as Household))
						{
							stillResident = true;
						}
						if (this.mVirtualSlotSims.Contains(resident as SimDescription))
						{
							stillResident = true;
						}
						if (!stillResident)
						{
							doors.Remove(door.ObjectId);
							freeDoors.Add(door);
						}
					}
					else
					{
						freeDoors.Add(door);
					}
				}
				else if (doors.ContainsKey(door.ObjectId))
				{
					doors.Remove(door.ObjectId);
				}
			}
			List<object> unassignedResidents = new List<object>();
			List<ObjectGuid> staleDoorIds = new List<ObjectGuid>();
			foreach (SimDescription sim in this.mVirtualSlotSims)
			{
				if (doors.ContainsValue(sim))
				{
					// The whole map is scanned, so a resident mapped to several doors is checked
					// once for each of those entries.
					foreach (KeyValuePair<ObjectGuid, object> entry in doors)
					{
						if (entry.Value == sim)
						{
							Door assignedDoor = GameObject.GetObject<Door>(entry.Key);
							List<Door> existingDoors = new List<Door>(allDoors);
							// GetObject may give a door that is not in this lot's door list. In
							// that case the entry is stale and the resident is queued again.
							if (!existingDoors.Contains(assignedDoor) || assignedDoor == null)
							{
								unassignedResidents.Add(sim);
								staleDoorIds.Add(entry.Key);
							}
						}
					}
				}
				else
				{
					unassignedResidents.Add(sim);
				}
			}
			foreach (Household household in this.mVirtualSlotHouseholds)
			{
				if (doors.ContainsValue(household))
				{
					foreach (KeyValuePair<ObjectGuid, object> entry in doors)
					{
						if (entry.Value == household)
						{
							Door assignedDoor = GameObject.GetObject<Door>(entry.Key);
							List<Door> existingDoors = new List<Door>(allDoors);
							if (!existingDoors.Contains(assignedDoor) || assignedDoor == null)
							{
								unassignedResidents.Add(household);
								staleDoorIds.Add(entry.Key);
							}
						}
					}
				}
				else
				{
					unassignedResidents.Add(household);
				}
			}
			// Stale keys are removed only after the loops because removing entries while the
			// dictionary is being enumerated would throw.
			foreach (ObjectGuid doorId in staleDoorIds)
			{
				doors.Remove(doorId);
			}
			// Pairing stops when either list runs out. For example, 3 free doors and 2 residents
			// leave one door free, and 1 door with 3 residents leaves two residents without a
			// door.
			while (freeDoors.Count > 0)
			{
				if (unassignedResidents.Count == 0)
				{
					return;
				}
				object randomResident = RandomUtil.GetRandomObjectFromList(unassignedResidents);
				Door randomDoor = RandomUtil.GetRandomObjectFromList(freeDoors);
				freeDoors.Remove(randomDoor);
				doors.Add(randomDoor.ObjectId, randomResident);
				unassignedResidents.Remove(randomResident);
			}
		}

		public Door GetAssociatedNPCDoor(object simDescOrHousehold)
		{
			// If a sim description has no door of its own, the lookup falls back to its
			// household's door. The second call receives a Household, so it cannot recurse again.
			if (!mSavedData.mDoorsToVirtualResidentDictionary.ContainsValue(simDescOrHousehold))
			{
				if (simDescOrHousehold is SimDescription simDescription)
				{
					return GetAssociatedNPCDoor(simDescription.Household);
				}
				return null;
			}
			foreach (KeyValuePair<ObjectGuid, object> item in mSavedData.mDoorsToVirtualResidentDictionary)
			{
				if (item.Value == simDescOrHousehold)
				{
					return GameObject.GetObject<Door>(item.Key);
				}
			}
			return null;
		}

		public object GetAssociatedNPCResident(Door door)
		{
			// The door must not be null. A door with no entry gives null.
			if (!mSavedData.mDoorsToVirtualResidentDictionary.ContainsKey(door.ObjectId))
			{
				return null;
			}
			return mSavedData.mDoorsToVirtualResidentDictionary[door.ObjectId];
		}

		public void PostImportDoorFixup()
		{
			// The map is cleared even when nothing was imported, so any links from before the
			// import are dropped.
			mSavedData.mDoorsToVirtualResidentDictionary.Clear();
			if (mImportedDoorList == null || mImportedDoorList.Count <= 0)
			{
				return;
			}
			uint index = 0u;
			foreach (ObjectGuid imported in mImportedDoorList)
			{
				object value = null;
				// The three imported lists are read in step: the same index gives a door, a
				// resident id, and whether that id names a household or a sim description.
				if (mImportedDoorIsHouseholdList[index])
				{
					value = Household.Find(mImportedResidentList[index]);
				}
				else
				{
					value = SimDescription.Find(mImportedResidentList[index]);
				}
				// Dictionary.Add throws if the same door guid appears twice in the imported list.
				mSavedData.mDoorsToVirtualResidentDictionary.Add(imported, value);
				index++;
			}
			// Clearing the lists makes any later call take the early return, so a second call only
			// empties the map.
			mImportedDoorList = null;
			mImportedResidentList = null;
			mImportedDoorIsHouseholdList = null;
		}

		public List<SimDescription> GetAllSimDescriptionsThatLiveOnThisLot()
		{
			// Combines the owning household, every virtual-slot household and the loose
			// virtual-slot sims. Duplicates are not removed.
			List<SimDescription> simDescriptions = new List<SimDescription>();
			if (Household != null)
			{
				simDescriptions.AddRange(Household.AllSimDescriptions);
			}
			foreach (Household virtualSlotHousehold in VirtualSlotHouseholds)
			{
				simDescriptions.AddRange(virtualSlotHousehold.AllSimDescriptions);
			}
			simDescriptions.AddRange(VirtualSlotSims);
			return simDescriptions;
		}

		public void UpdateLotPosition()
		{
			// The world lot takes the whole terrain as its rectangle and skips display level info.
			// Other lots read their corners from the world.
			if (!IsWorldLot)
			{
				UpdateCornersAndPosition();
				UpdateDisplayLevelInfo();
				return;
			}
			Rect terrainExtents = World.GetTerrainExtents();
			mCorners = new Corners(terrainExtents);
			SetPositionFromCorners();
		}

		public float GetClosestCornerToPoint(Vector3 point, out Vector3 corner)
		{
			Vector3 cornerToLotCenter;
			return GetClosestCornerToPoint(point, out corner, out cornerToLotCenter);
		}

		public float GetClosestCornerToPoint(Vector3 point, out Vector3 corner, out Vector3 cornerToLotCenter)
		{
			// Squared distances are compared so no square root is needed. Because the test is a
			// strict less-than, a tie goes to the lower corner index.
			float closestDistanceSqr = float.MaxValue;
			int closestIndex = 0;
			for (int i = 0; i < 4; i++)
			{
				Vector3 offset = point - Corners[(Corner)i];
				float distanceSqr = offset.LengthSqr();
				if (distanceSqr < closestDistanceSqr)
				{
					closestDistanceSqr = distanceSqr;
					closestIndex = i;
				}
			}
			corner = Corners[(Corner)closestIndex];
			// The returned value is the squared distance. The extra output is a unit vector from
			// the chosen corner toward mPosition.
			cornerToLotCenter = (mPosition - corner).Normalize();
			return closestDistanceSqr;
		}

		public Vector3 GetClosestPointOnLotBoundary(Vector3 point)
		{
			GetClosestCornerToPoint(point, out var corner, out var _);
			return corner;
		}

		public void GetClosestPointOnLotBoundary(Vector3 point, out Vector3 lotBoundaryPoint, out Vector3 lotEdgeNormal)
		{
			float closestDistanceSqr = float.MaxValue;
			Vector3 closestPoint = (lotBoundaryPoint = Vector3.Zero);
			lotEdgeNormal = Vector3.Zero;
			for (int i = 0; i < 4; i++)
			{
				Vector3 edgeStart = Corners[(Corner)i];
				// Each edge runs from corner i to corner (i+1)%4, so edge 3 closes the loop back
				// to corner 0.
				Vector3 edgeEnd = Corners[(Corner)((i + 1) % 4)];
				Vector3 pointOnEdge = MathUtils.ClosestPointOnLineSegment(edgeStart, edgeEnd, point);
				Vector3 offset = point - pointOnEdge;
				float distanceSqr = offset.LengthSqr();
				if (distanceSqr < closestDistanceSqr)
				{
					closestDistanceSqr = distanceSqr;
					closestPoint = pointOnEdge;
					Vector3 edge = edgeEnd - edgeStart;
					// The normal is the edge crossed with up, so which side it points to depends
					// on the winding order of the corners.
					lotEdgeNormal = Vector3.CrossProduct(edge, Vector3.UnitY);
					lotEdgeNormal.Normalize();
				}
			}
			lotBoundaryPoint = closestPoint;
		}

		/// <summary>
		/// Walks the same four edges and takes a single square root at the end. For example, a
		/// point 3 m from one edge and 5 m from the others returns 3.
		/// </summary>
		public float GetDistanceToLotBoundary(Vector3 point)
		{
			float closestDistanceSqr = float.MaxValue;
			for (int i = 0; i < 4; i++)
			{
				Vector3 edgeStart = Corners[(Corner)i];
				Vector3 edgeEnd = Corners[(Corner)((i + 1) % 4)];
				Vector3 pointOnEdge = MathUtils.ClosestPointOnLineSegment(edgeStart, edgeEnd, point);
				Vector3 offset = point - pointOnEdge;
				float distanceSqr = offset.LengthSqr();
				if (distanceSqr < closestDistanceSqr)
				{
					closestDistanceSqr = distanceSqr;
				}
			}
			return (float)Math.Sqrt(closestDistanceSqr);
		}

		private void SetPositionFromCorners()
		{
			// An infinite x on the first corner marks a lot with no valid corners. Such a lot gets
			// no entry points and an infinite position.
			if (!float.IsInfinity(mCorners[0].x))
			{
				Vector3 sum = mCorners[0];
				for (int i = 1; i < 4; i++)
				{
					sum += mCorners[i];
				}
				// The centre is the mean of the four corners, with height taken from the terrain.
				// For example, corners (0,0), (10,0), (10,20) and (0,20) give (5,10).
				mPosition.x = sum.x * 0.25f;
				mPosition.z = sum.z * 0.25f;
				mPosition.y = World.GetTerrainHeight(mPosition.x, mPosition.z);
				Vector3 origin = mCorners[Corner.Origin];
				Vector3 yAxis = mCorners[Corner.YAxis];
				Vector3 extent = mCorners[Corner.Extent];
				Vector3 xAxis = mCorners[Corner.XAxis];
				Vector3[] edgePoints = new Vector3[4];
				// Each edge point is halfway between an edge midpoint and the centre, which is a
				// quarter of the way in from that edge. For example, edge midpoint (0,10) and
				// centre (5,10) give (2.5,10).
				Vector3 point = ((origin + yAxis) * 0.5f + mPosition) * 0.5f;
				point.y = World.GetTerrainHeight(point.x, point.z);
				edgePoints[0] = point;
				point = ((yAxis + extent) * 0.5f + mPosition) * 0.5f;
				point.y = World.GetTerrainHeight(point.x, point.z);
				edgePoints[1] = point;
				point = ((extent + xAxis) * 0.5f + mPosition) * 0.5f;
				point.y = World.GetTerrainHeight(point.x, point.z);
				edgePoints[2] = point;
				point = ((xAxis + origin) * 0.5f + mPosition) * 0.5f;
				point.y = World.GetTerrainHeight(point.x, point.z);
				edgePoints[3] = point;
				// The entry radius is the distance between the first two edge points.
				mLotEntryRadius = (edgePoints[0] - edgePoints[1]).Length();
				Vector3 roadPosition = Vector3.Invalid;
				Quaternion rotation = Quaternion.Identity;
				float[] roadDistances = new float[4]
				{
					float.MaxValue,
					float.MaxValue,
					float.MaxValue,
					float.MaxValue
				};
				for (int j = 0; j < 4; j++)
				{
					point = edgePoints[j];
					// An edge point with no road found keeps a distance of MaxValue and is never
					// chosen as an entry point.
					if (World.FindPlaceOnRoad(null, point, 4u, ref roadPosition, ref rotation))
					{
						point -= roadPosition;
						roadDistances[j] = point.LengthSqr();
					}
				}
				List<Vector3> entryPoints = new List<Vector3>();
				// A selection sort that takes the nearest remaining edge point each round. For
				// example, squared road distances [9, Max, 4, 1] give entry points 3, 2, 0 in that
				// order, and the Max point is left out.
				for (int k = 0; k < 4; k++)
				{
					float smallest = float.MaxValue;
					int smallestIndex = 0;
					for (int l = 0; l < 4; l++)
					{
						if (roadDistances[l] < smallest)
						{
							smallest = roadDistances[l];
							smallestIndex = l;
						}
					}
					if (smallest == float.MaxValue)
					{
						break;
					}
					roadDistances[smallestIndex] = float.MaxValue;
					entryPoints.Add(edgePoints[smallestIndex]);
				}
				if (entryPoints.Count > 0)
				{
					mLotEntryPnts = entryPoints.ToArray();
				}
				else
				{
					// If no edge point is near a road, the lot centre becomes the only entry
					// point.
					mLotEntryPnts = new Vector3[1]
					{
						mPosition
					};
				}
			}
			else
			{
				mLotEntryPnts = new Vector3[0];
				mPosition.x = float.PositiveInfinity;
				mPosition.y = float.PositiveInfinity;
				mPosition.z = float.PositiveInfinity;
			}
		}

		public Vector3 GetRandomPosition(bool insideValid)
		{
			return GetRandomPosition(insideValid, true);
		}

		public Vector3 GetRandomPosition(bool insideValid, bool outsideValid)
		{
			return GetRandomPosition(insideValid, outsideValid, (TerrainType)48);
		}

		public Vector3 GetRandomPosition(bool insideValid, bool outsideValid, TerrainType validTypes, params sbyte[] validFloors)
		{
			return GetRandomPosition(insideValid, outsideValid, validTypes, mCorners, validFloors);
		}

		public Vector3 GetRandomPosition(bool insideValid, bool outsideValid, TerrainType validTypes, Vector3 startPosition, float squareSize, params sbyte[] validFloors)
		{
			Rect rect = default(Rect);
			float halfSize = 0.5f * squareSize;
			// Corner 0 is used as the low x/z bound and corner 2 as the high bound, and the square
			// is clamped to them. For example, a lot from 0 to 10 with start 9 and size 4 gives x
			// from 7 to 10.
			rect.TopLeft = new Vector2(Math.Max(mCorners[0].x, startPosition.x - halfSize), Math.Max(mCorners[0].z, startPosition.z - halfSize));
			rect.BottomRight = new Vector2(Math.Min(mCorners[2].x, startPosition.x + halfSize), Math.Min(mCorners[2].z, startPosition.z + halfSize));
			return GetRandomPosition(insideValid, outsideValid, validTypes, new Corners(rect), validFloors);
		}

		public Vector3 GetRandomPosition(bool insideValid, bool outsideValid, TerrainType validTypes, Corners corners, params sbyte[] validFloors)
		{
			// Each sample is corner 0 plus a random fraction of each of two edges, which covers
			// the parallelogram between them.
			Vector3 edgeA = corners[1] - corners[0];
			Vector3 edgeB = corners[3] - corners[0];
			Vector3 position = default(Vector3);
			LotLocation outLotLocation = LotLocation.Invalid;
			int attempts = 0;
			List<sbyte> levels = null;
			if (validFloors != null && validFloors.Length > 0)
			{
				// The caller's floors are copied before shuffling, so the caller's array is left
				// unchanged.
				levels = new List<sbyte>(validFloors);
			}
			else
			{
				// The default levels 0 to 4 are kept in the static sRandomLevels. That list is
				// shared by all calls and reshuffled in place each time.
				if (sRandomLevels == null)
				{
					sRandomLevels = new List<sbyte>();
					for (sbyte level = 0; level < 5; level++)
					{
						sRandomLevels.Add(level);
					}
				}
				levels = sRandomLevels;
			}
			RandomUtil.RandomizeListOfObjects(levels);
			// Up to 20 positions are sampled, and each one is tried on every level in shuffled
			// order. Vector3.Invalid is returned after 20 failures.
			while (true)
			{
				position = corners[0] + edgeB * RandomUtil.GetFloat(1f) + edgeA * RandomUtil.GetFloat(1f);
				ulong lotLocation = World.GetLotLocation(position, ref outLotLocation);
				foreach (sbyte floor in levels)
				{
					outLotLocation.mLevel = floor;
					short roomId = World.GetRoomId(lotLocation, outLotLocation, (eRoomDefinition)0);
					// IsValidRoom rejects room id -1, treats 0 as outside and treats any other id
					// as inside.
					if (!IsValidRoom(insideValid, outsideValid, roomId))
					{
						continue;
					}
					TerrainType terrainType = World.GetTerrainType(position);
					if ((terrainType & validTypes) == 0)
					{
						continue;
					}
					// When only one of inside or outside is accepted, the points 0.5 m away on
					// both sides in x and z must lie in the same room, which keeps the position
					// off room boundaries.
					if (insideValid != outsideValid)
					{
						Vector3 test = new Vector3(position);
						test.x += 0.5f;
						if (roomId != World.GetRoomId(test, (eRoomDefinition)0))
						{
							continue;
						}
						test.x -= 1f;
						if (roomId != World.GetRoomId(test, (eRoomDefinition)0))
						{
							continue;
						}
						test.x += 0.5f;
						test.z += 0.5f;
						if (roomId != World.GetRoomId(test, (eRoomDefinition)0))
						{
							continue;
						}
						test.z -= 1f;
						if (roomId != World.GetRoomId(test, (eRoomDefinition)0))
						{
							continue;
						}
					}
					// On level 0 the height comes from the corner interpolation. On other levels
					// it is the level's height at that point.
					if (outLotLocation.mLevel != 0)
					{
						position.y = World.GetLevelHeight(position.x, position.z, outLotLocation.mLevel);
					}
					return position;
				}
				attempts++;
				if (attempts >= 20)
				{
					break;
				}
			}
			return Vector3.Invalid;
		}

		public Vector3 GetCenterPosition()
		{
			// Takes the midpoint of the diagonal from corner 0 to corner 2, while mPosition
			// averages all four corners. The two agree for a parallelogram.
			Vector3 result = new Vector3((mCorners[0].x + mCorners[2].x) / 2f, 0f, (mCorners[0].z + mCorners[2].z) / 2f);
			result.y = World.GetTerrainHeight(result.x, result.z);
			return result;
		}

		public Dictionary<Vector3, Vector3> GetRoutableIndoorPositions(Sim sim, uint minRoomSizeInTileQuadrants)
		{
			return GetRoutableIndoorPositions(sim, minRoomSizeInTileQuadrants, "FireTile", (ProductVersion)1u);
		}

		/// <summary>
		/// Tries to find at most one routable spot in each inside room on every display level. Each
		/// result is keyed by position, and its value is the random facing direction. A null sim
		/// gives an empty dictionary.
		/// </summary>
		public Dictionary<Vector3, Vector3> GetRoutableIndoorPositions(Sim sim, uint minRoomSizeInTileQuadrants, string placementTestObjectMedatorName, ProductVersion placementTestObjectProductVersion)
		{
			Dictionary<Vector3, Vector3> positions = new Dictionary<Vector3, Vector3>();
			if (sim != null)
			{
				LotDisplayLevelInfo lotDisplayLevelInfo = World.LotGetDisplayLevelInfo(LotId);
				IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(placementTestObjectMedatorName, placementTestObjectProductVersion);
				Route route = sim.CreateRoute();
				for (int i = lotDisplayLevelInfo.mMin; i <= lotDisplayLevelInfo.mMax; i++)
				{
					int[] insideRoomsAtLevel = World.GetInsideRoomsAtLevel(LotId, i, (eRoomDefinition)2);
					foreach (int roomId in insideRoomsAtLevel)
					{
						// On lots with virtual slots, public rooms are skipped. Rooms no larger
						// than the minimum quadrant count are skipped as well.
						if (HasVirtualResidentialSlots && IsRoomPublic(roomId))
						{
							continue;
						}
						EnvironmentRoomInfo informationAboutRoom = World.GetInformationAboutRoom(LotId, roomId);
						if (informationAboutRoom.roomData.sizeInTileQuadrants <= minRoomSizeInTileQuadrants)
						{
							continue;
						}
						List<GameObject> objectsInRoom = GetObjectsInRoom<GameObject>(roomId);
						RandomUtil.RandomizeListOfObjects(objectsInRoom);
						bool found = false;
						// Objects are shuffled so the chosen spot changes between calls. The first
						// fire position that stays in the room, fits the test object and can be
						// reached within 0.5 m is used for the room.
						foreach (GameObject roomObject in objectsInRoom)
						{
							Vector3[] firePositions = roomObject.GetFirePositions();
							foreach (Vector3 firePosition in firePositions)
							{
								if (World.GetRoomId(firePosition) != roomId)
								{
									continue;
								}
								Vector3 position = firePosition;
								Vector3 randomDirXZ = RandomUtil.GetRandomDirXZ();
								if (!GlobalFunctions.FindGoodLocationInSameRoom(gameObject, ref position, ref randomDirXZ, false))
								{
									continue;
								}
								RoutePlanResult routePlanResult = route.PlanToPointRadius(position, 0.5f);
								if (routePlanResult.Succeeded() && !positions.ContainsKey(position))
								{
									positions.Add(position, randomDirXZ);
									found = true;
									break;
								}
							}
							if (found)
							{
								break;
							}
						}
					}
				}
				// The test object was created outside the world only to check placement, and it is
				// destroyed once every level has been scanned.
				gameObject.Destroy();
			}
			return positions;
		}

		private bool IsValidRoom(bool insideValid, bool outsideValid, short roomId)
		{
			// -1 means no room was found, and 0 is the outside area.
			if (roomId == -1)
			{
				return false;
			}
			if (roomId == 0)
			{
				return outsideValid;
			}
			return insideValid;
		}

		private void UpdateCornersAndPosition()
		{
			LotCorners lotCorners = World.LotGetCorners(mLotId);
			mCorners = new Corners(lotCorners);
			// The corners and transform are refreshed before SetPositionFromCorners, which reads
			// the corners.
			mWorldToLotTransform = World.LotGetWorldToLotTransform(mLotId);
			SetPositionFromCorners();
		}

		public void AddObjectToLot(ref IGameObject scriptObject, ObjectGuid objectId)
		{
			// With no object passed in, it is resolved from its proxy. An object whose init is not
			// done is skipped and does not get this lot set as current.
			if (scriptObject == null)
			{
				IScriptProxy proxy = Simulator.GetProxy(objectId);
				if (proxy != null)
				{
					scriptObject = proxy.Target as IGameObject;
					bool initDone = Simulator.IsInitDone(objectId);
					if (!initDone)
					{
						scriptObject = null;
					}
				}
			}
			if (scriptObject != null)
			{
				// Pets go to mAnimals and other sims go to mSims, except Bonehilda descriptions,
				// which go to neither. Every resolved object still gets this lot set as current.
				if (scriptObject is Sim sim)
				{
					if (sim.IsPet)
					{
						mAnimals.Add(sim);
					}
					else if (!sim.SimDescription.IsBonehilda)
					{
						mSims.Add(sim);
					}
				}
				scriptObject.InternalOnSetLotCurrent(this);
			}
		}

		void ILotScript.AddObjectToLot(ObjectGuid objectId)
		{
			IGameObject scriptObject = null;
			AddObjectToLot(ref scriptObject, objectId);
		}

		void ILotScript.SetRoomAndLevel(ObjectGuid objectId, int roomId, int level, int previousRoomId, ILotScript previousLot)
		{
			IGameObject scriptObject = objectId.ObjectFromId<IGameObject>();
			if (scriptObject != null)
			{
				scriptObject.InternalOnSetRoomAndLevel(roomId, level, previousRoomId, previousLot as Lot);
			}
		}

		public void RemoveObjectFromLot(ObjectGuid objectId, bool destructed)
		{
			IGameObject proxyObject = objectId.ObjectFromId<IGameObject>();
			if (proxyObject != null)
			{
				// The as cast gives null for objects that are not sims, and RemoveSimFromLot
				// ignores null.
				RemoveSimFromLot(proxyObject as Sim);
				proxyObject.InternalOnSetLotCurrent(null);
			}
		}

		public void RemoveSimFromLot(Sim sim)
		{
			if (sim != null)
			{
				// Removes from both lists because the caller does not say which list holds the
				// sim.
				mSims.Remove(sim);
				mAnimals.Remove(sim);
			}
		}

		public void UpdateSimDesires()
		{
			// Copies into an array so changes to the sim list during the updates do not affect
			// this loop.
			Sim[] sims = GetSims().ToArray();
			for (int i = 0; i < sims.Length; i++)
			{
				sims[i].Autonomy.UpdateMotivesWhenTuningsChange();
			}
		}

		public void MoveSelectableIntoRoommateLot(Household selectableHousehold)
		{
			// An empty lot just takes the household and opens 8 roommate slots.
			if (mHousehold == null)
			{
				MoveIn(selectableHousehold);
				Household.RoommateManager.StartAcceptingRoommates(8, selectableHousehold);
				return;
			}
			List<SimDescription> roommates = new List<SimDescription>();
			// Keeps up to 8 minus the selectable household's members, with pregnancy counted, as
			// roommates chosen at random. For example, 3 members and a current household of 7 keep
			// 5 and send the other 2 away.
			int freeSlots = 8 - selectableHousehold.NumActorMembersCountingPregnancy;
			while (freeSlots > 0 && mHousehold != null && mHousehold.SimDescriptions.Count > 0)
			{
				SimDescription roommate = RandomUtil.GetRandomObjectFromList(mHousehold.SimDescriptions);
				mHousehold.Remove(roommate);
				roommates.Add(roommate);
				freeSlots--;
			}
			// Members who were not kept go to the townie pool, and their instantiated sims are
			// destroyed.
			while (mHousehold != null && mHousehold.AllSimDescriptions.Count > 0)
			{
				SimDescription simDescription = mHousehold.AllSimDescriptions[0];
				mHousehold.Remove(simDescription);
				RoommateManager.PutRoommateInTowniePool(simDescription);
				if (simDescription.CreatedSim != null)
				{
					simDescription.CreatedSim.Destroy();
				}
			}
			if (mHousehold != null)
			{
				mHousehold.MoveOut();
			}
			MoveIn(selectableHousehold);
			// After MoveIn, mHousehold is the selectable household, so the kept sims are added
			// back as its roommates.
			Household.RoommateManager.StartAcceptingRoommates(8, mHousehold);
			foreach (SimDescription roommate in roommates)
			{
				Household.RoommateManager.AddRoommate(roommate, mHousehold);
			}
		}

		public void MoveIn(Household household)
		{
			MoveIn(household, bOnLoad: false);
		}

		public void MoveIn(Household household, bool bOnLoad)
		{
			// The world lot never takes a household. Any previous household is moved out first,
			// and a null household just empties the lot.
			if (IsWorldLot)
			{
				return;
			}
			if (mHousehold != null)
			{
				MoveOut(mHousehold);
			}
			mHousehold = household;
			if (mHousehold != null)
			{
				if (mHousehold == Household.ActiveHousehold)
				{
					OnBecameSelected();
				}
				mHousehold.SetLot(this);
				mHousehold.UpdateSharedInventories(this, bOnLoad);
				if (mHousehold.IsActive)
				{
					UpdatePlayerNeighbors();
				}
				// Bills that have no originating household are claimed by the household moving in.
				foreach (Bill bill in GetObjects<Bill>())
				{
					if (bill.OriginatingHousehold == null)
					{
						bill.OriginatingHousehold = mHousehold;
					}
				}
				// The pet adoption update is skipped on load and runs only when product flag 512
				// is installed.
				if (!bOnLoad && GameUtils.IsInstalled((ProductVersion)512u))
				{
					PetAdoption.OnHouseholdMoved(mHousehold);
				}
				foreach (Sim sim in mHousehold.Sims)
				{
					EventTracker.SendEvent(EventTypeId.kMovedIntoLot, sim);
				}
				// The children and teens of a household that moves in are enrolled at school.
				if (!bOnLoad)
				{
					CareerManager.FixUpCareersAndCareerLocations();
				}
			}
			// The mailbox is updated even when the household is null.
			Mailbox mailbox = FindMailbox();
			if (mailbox != null)
			{
				mailbox.MoveIn(household, false);
			}
		}
	}
}
