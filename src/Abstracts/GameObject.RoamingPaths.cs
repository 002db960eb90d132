using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts;

public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
{
	/// <summary>
	/// Decides whether a probe point may serve as a roaming target for this object. The lot id of
	/// the point comes back through lotIdOfPt even when the answer is false, and callers use it to
	/// choose how to turn the path. Worked case: a point off every lot has id 0, which is reported
	/// as ulong.MaxValue, so it passes only while this object's current lot id is also
	/// ulong.MaxValue.
	/// </summary>
	private bool ValidRoamingPathPoint(Vector3 pt, out ulong lotIdOfPt, bool isBoat)
	{
		LotLocation location = default(LotLocation);
		lotIdOfPt = World.GetLotLocation(pt, ref location);
		bool flag = false;
		// Id 0 means no lot here; it is turned into ulong.MaxValue so it can be compared with
		// LotCurrent.LotId, which holds that value for an object that is not on a lot.
		if (lotIdOfPt == 0L)
		{
			lotIdOfPt = ulong.MaxValue;
		}
		else
		{
			Lot lot = LotManager.GetLot(lotIdOfPt);
			// On a houseboat lot the terrain-extent test below is skipped, so points past the
			// terrain rectangle can still be accepted there.
			if (lot != null && lot.IsHouseboatLot())
			{
				flag = true;
			}
		}
		Rect terrainExtents = World.GetTerrainExtents();
		float x = terrainExtents.TopLeft.x;
		float y = terrainExtents.TopLeft.y;
		float x2 = terrainExtents.BottomRight.x;
		float y2 = terrainExtents.BottomRight.y;
		// The terrain rectangle spans x and z; its TopLeft.y and BottomRight.y are compared with
		// pt.z.
		if (!flag && (pt.x < x || pt.x > x2 || pt.z < y || pt.z > y2))
		{
			return false;
		}
		TerrainType terrainType = World.GetTerrainType(pt);
		// A point on any lot other than the one this object is on is rejected, whatever its
		// terrain type.
		if (lotIdOfPt != LotCurrent.LotId)
		{
			return false;
		}
		// Boats need water or out-of-bounds terrain. Walkers reject those types and HighWater too.
		if (isBoat)
		{
			if (terrainType != TerrainType.OutOfBounds && terrainType != TerrainType.Underwater && terrainType != TerrainType.Ocean)
			{
				return false;
			}
		}
		else if (terrainType == TerrainType.OutOfBounds || terrainType == TerrainType.Underwater || terrainType == TerrainType.Ocean || terrainType == TerrainType.HighWater)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Tries at most four times, turning the start direction 90 degrees after each failure, so all
	/// four headings get tried. The route from the last try comes back even if it failed, so
	/// callers must check PlanResult. The PlanResult read relies on post-processing never leaving a
	/// null route when CreateRoute returns one.
	/// </summary>
	public Route CreateRoamingBoatPath(RunAroundPathLengthTuning tuning, int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags, Vector3 startPosition, Vector3 startForward)
	{
		Route route = null;
		int num = 0;
		bool flag = false;
		Vector3 vector = startForward;
		while (!flag && num < 4)
		{
			route = CreateRoamingPath(tuning, validRooms, routeOptionAddFlags, routeOption2AddFlags, startPosition, Vector3.Invalid, vector, Vector3.Invalid);
			flag = route.PlanResult.Succeeded();
			if (!flag)
			{
				vector = MathHelpers.RotateVectorNinetyDegrees(vector, true);
				num++;
			}
		}
		return route;
	}

	/// <summary>
	/// Builds the chained roaming route, then splits any path that crosses itself. A null route is
	/// passed through untouched.
	/// </summary>
	public Route CreateRoamingPath(RunAroundPathLengthTuning tuning, int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags, Vector3 startPosition, Vector3 endPosition, Vector3 startDir, Vector3 endDir)
	{
		Route route = CreateRoamingPathInternal(tuning, validRooms, routeOptionAddFlags, routeOption2AddFlags, startPosition, endPosition, startDir, endDir);
		route?.SubdividePathsWithSelfIntersections();
		return route;
	}

	/// <summary>
	/// Chains random sub paths until the route reaches tuning.fTotalLengthTarget, the sub path cap
	/// is hit or too many plans fail. Each sub path starts where the last one ended, facing its end
	/// direction. The end leg and smoothing are left to RunAroundPathPostProcessing, which also
	/// turns a null route into a failed one.
	/// </summary>
	private Route CreateRoamingPathInternal(RunAroundPathLengthTuning tuning, int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags, Vector3 startPosition, Vector3 endPosition, Vector3 startDir, Vector3 endDir)
	{
		float fTotalLengthTarget = tuning.fTotalLengthTarget;
		float fSubPathDirectionChangeConeAngleDegrees = tuning.fSubPathDirectionChangeConeAngleDegrees;
		tuning.GetValidatedSubPathLengths(out var initialMinSubPath, out var initialMaxSubPath);
		// Route option 2 bit 2 selects boat mode. It is passed as isBoat to the probe, raises the
		// sub path cap to 40 and resets the fail count after each success.
		bool flag = (routeOption2AddFlags & 2L) != 0;
		Route route = null;
		int num = 0;
		int num2 = 0;
		// Stays true only for the first sub path; later passes clear it.
		bool flag2 = true;
		// With option 2 bit 32 set, the first sub path keeps the caller's start direction and a
		// cone one third as wide.
		bool flag3 = (routeOption2AddFlags & 32L) != 0;
		int num3 = (flag ? 40 : kMaxSubPaths);
		// Outside boat mode num2 is never reset, so kMaxFailPaths caps all failures, not
		// consecutive ones.
		while ((route == null || !(route.GetDistanceRemaining() >= fTotalLengthTarget)) && (num < num3) && num2 < kMaxFailPaths)
		{
			num++;
			Route route2 = CreateSubPath(validRooms, routeOptionAddFlags, routeOption2AddFlags);
			Vector3 pt = Vector3.Zero;
			Vector3 vector = Vector3.Zero;
			if (route == null)
			{
				pt = startPosition;
				vector = startDir;
			}
			else
			{
				uint numPaths = route.GetNumPaths();
				route.GetPathEndPoint(numPaths - 1, ref pt);
				route.GetPathEndDirection(numPaths - 1, ref vector);
				flag2 = false;
			}
			vector.Normalize();
			// Probe at the farthest reach straight ahead. Example: start (0,0,0), direction
			// (1,0,0) and max length 10 put the probe at (10,0,0).
			Vector3 vector2 = pt + vector * initialMaxSubPath;
			// Boat routes longer than 50 skip the probe and go straight to planning.
			if (!flag || initialMaxSubPath <= 50f)
			{
				if (!ValidRoamingPathPoint(vector2, out var lotIdOfPt, flag))
				{
					bool flag4 = false;
					// A probe on this lot, or anywhere for an object off every lot, reverses the
					// heading. A probe on another lot reflects the heading off this lot's
					// boundary. If neither fix yields a valid point, the partial route is dropped
					// and the loop ends, so the result becomes a failed route.
					flag4 = ((lotIdOfPt == LotCurrent.LotId || LotCurrent.LotId == ulong.MaxValue) ? SameLotOrWorldLotForwardVectorAdjustment(pt, initialMaxSubPath, ref vector) : OnLotToOffLotForwardVectorAdjustment(pt, initialMaxSubPath, ref vector));
					if (!flag4)
					{
						route?.ClearPaths();
						route = null;
						break;
					}
				}
			}
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			// Sets weight 0.1 on score function 6 of the destination.
			radialRangeDestination.ScoreFunctionWeights[6u] = 0.1f;
			radialRangeDestination.mCenterPoint = pt;
			radialRangeDestination.mfMinRadius = initialMinSubPath;
			radialRangeDestination.mfMaxRadius = initialMaxSubPath;
			radialRangeDestination.mConeVector = ((flag3 && flag2) ? startDir : vector);
			// Cone angle is stored in radians. Example: 90 degrees tuning gives a 30 degree cone
			// for a bit-32 first sub path and 90 degrees after that.
			float fConeAngle = (radialRangeDestination.mfConeAngle = ((flag3 && flag2) ? MathUtils.Degree2Radian(fSubPathDirectionChangeConeAngleDegrees / 3f) : MathUtils.Degree2Radian(fSubPathDirectionChangeConeAngleDegrees)));
			route2.AddDestination(radialRangeDestination);
			route2.PlanFromPoint(pt);
			if (route2.PlanResult.Succeeded())
			{
				if (flag)
				{
					num2 = 0;
				}
				if (route == null)
				{
					route = route2;
				}
				else
				{
					uint numPaths2 = route.GetNumPaths();
					// Appending at index numPaths adds the new sub path at the end. route2 is then
					// cleared once its paths are copied into route.
					route.InsertRouteSubPathsAtIndex(numPaths2, route2);
					route2.ClearPaths();
				}
			}
			else
			{
				num2++;
			}
		}
		RunAroundPathPostProcessing(ref route, considerValidRooms: true, validRooms, endPosition, endDir, bSmoothen: true, ObjectGuid.InvalidObjectGuid, routeOptionAddFlags, routeOption2AddFlags);
		return route;
	}

	/// <summary>
	/// Reflects the heading off the edge of this lot nearest the probe point. If that still fails
	/// the probe, it aims at the lot's position instead. Returns false when neither choice passes,
	/// and vConeDir is left holding the last direction tried.
	/// </summary>
	private bool OnLotToOffLotForwardVectorAdjustment(Vector3 vStartPt, float subPathLengthMax, ref Vector3 vConeDir)
	{
		Vector3 vector = vStartPt + vConeDir * subPathLengthMax;
		LotCurrent.GetClosestPointOnLotBoundary(vector, out var _, out var outNormal);
		vConeDir = Vector3.Reflect(-vConeDir, -outNormal);
		if (!ValidRoamingPathPoint(vStartPt + vConeDir * subPathLengthMax))
		{
			Vector3 position = LotCurrent.Position;
			vConeDir = position - vStartPt;
			vConeDir.Normalize();
			if (!ValidRoamingPathPoint(vStartPt + vConeDir * subPathLengthMax))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Turns the heading fully around and reports whether the point ahead is now valid. vConeDir
	/// stays reversed either way.
	/// </summary>
	private bool SameLotOrWorldLotForwardVectorAdjustment(Vector3 vStartPt, float subPathLengthMax, ref Vector3 vConeDir)
	{
		vConeDir = -vConeDir;
		Vector3 pt = vStartPt + vConeDir * subPathLengthMax;
		return ValidRoamingPathPoint(pt);
	}

	/// <summary>
	/// Same as the full overload with counterClockwise set to true.
	/// </summary>
	public Route CreateCircularPath(RunAroundPathLengthTuning tuning, int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags, Vector3 startPosition, Vector3 startDirection, Vector3 endPosition, Vector3 endDir, int nLoops, float minDepth, bool bForceSmoothen)
	{
		return CreateCircularPath(tuning, validRooms, routeOptionAddFlags, routeOption2AddFlags, startPosition, startDirection, endPosition, endDir, nLoops, minDepth, bForceSmoothen, counterClockwise: true);
	}

	/// <summary>
	/// Places points evenly on a circle and routes from each to the next, skipping points that fail
	/// the pool, depth or surface tests. It then adds a leg to endPosition, repeats the loop nLoops
	/// times in all and post-processes. With bForceSmoothen a failed plan returns null; otherwise a
	/// failed route object comes back.
	/// </summary>
	public Route CreateCircularPath(RunAroundPathLengthTuning tuning, int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags, Vector3 startPosition, Vector3 startDirection, Vector3 endPosition, Vector3 endDir, int nLoops, float minDepth, bool bForceSmoothen, bool counterClockwise)
	{
		float fTotalLengthTarget = tuning.fTotalLengthTarget;
		float fSubPathDirectionChangeConeAngleDegrees = tuning.fSubPathDirectionChangeConeAngleDegrees;
		tuning.GetValidatedSubPathLengths(out var initialMinSubPath, out var initialMaxSubPath);
		// Angle step between circle points, in degrees. Example: a 120 degree cone angle gives a
		// 60 degree step.
		float num = 180f - tuning.fSubPathDirectionChangeConeAngleDegrees;
		float num2 = (initialMinSubPath + initialMaxSubPath) / 2f;
		// Radius for which an arc of the step angle equals the mean sub path length. Example:
		// lengths 4 and 6 give a mean of 5, so 5 * 360 / (2π * 60) ≈ 4.77.
		float num3 = num2 * 360f / (6.2831855f * num);
		int num4 = 8;
		if (tuning.fSubPathDirectionChangeConeAngleDegrees > 0f)
		{
			// Point count is 360 divided by the step, truncated; the 60 degree step gives 6
			// points. At zero or negative cone angles the count stays at 8.
			num4 = (int)(360f / num);
		}
		Vector3 vector = startPosition;
		float num5 = 0f;
		if (startDirection != Vector3.Invalid)
		{
			startDirection.Normalize();
			// With a start direction the circle is centred on startPosition itself, and the first
			// point lies one radius away along that heading (atan2 of -z and x).
			num5 = MathUtils.Radian2Degree((float)Math.Atan2(0.0 - (double)startDirection.z, startDirection.x));
		}
		else
		{
			// Without a direction, the centre is moved one radius away from startPosition so that
			// the point at the chosen start angle falls on startPosition. Case 1: centre = start +
			// Z*r, and the angle-90 point is centre - Z*r = start.
			switch (RandomUtil.GetInt(3))
			{
			case 0:
				vector = startPosition - Vector3.UnitX * num3;
				num5 = 0f;
				break;
			case 1:
				vector = startPosition + Vector3.UnitZ * num3;
				num5 = 90f;
				break;
			case 2:
				vector = startPosition + Vector3.UnitX * num3;
				num5 = 180f;
				break;
			case 3:
				vector = startPosition - Vector3.UnitZ * num3;
				num5 = 270f;
				break;
			}
		}
		List<Vector3> list = new List<Vector3>();
		for (int i = 0; i < num4; i++)
		{
			float num6 = 0f;
			if (counterClockwise)
			{
				// Points are placed at centre + r*(cos a, 0, -sin a), so rising angles run
				// counterclockwise seen from above.
				num6 = (num * (float)i + num5) % 360f;
			}
			else
			{
				num6 = num5 - num * (float)i;
				// Adding 360 degrees leaves the cosine and sine unchanged, so the point position
				// is unaffected.
				if (num6 < 360f)
				{
					num6 += 360f;
				}
			}
			Vector3 v = Vector3.Zero;
			float a = MathUtils.Degree2Radian(num6);
			v += Vector3.UnitX * (float)Math.Cos(a);
			v += -Vector3.UnitZ * (float)Math.Sin(a);
			Vector3 item = v * num3 + vector;
			list.Add(item);
		}
		// Reached when the point count works out to zero or less.
		if (list.Count == 0)
		{
			return null;
		}
		// Option 2 bit 1 requires water at least minDepth deep under each point. Bit 4 requires
		// the lot surface at each point to be sand or dirt.
		bool flag = (routeOption2AddFlags & 1) != 0;
		bool flag2 = (routeOption2AddFlags & 4) != 0;
		Route route = null;
		Vector3 pt = list[0];
		// Starts at index 1 because list[0] is the starting point.
		for (int j = 1; j < num4; j++)
		{
			Vector3 vector2 = list[j];
			LotLocation lotLocation = default(LotLocation);
			World.GetLotLocation(vector2, ref lotLocation);
			if (World.HasPool(LotCurrent.LotId, lotLocation))
			{
				continue;
			}
			if (flag || flag2)
			{
				bool flag3 = true;
				if (flag)
				{
					float terrainHeight = World.GetTerrainHeight(vector2.x, vector2.z);
					float num7 = World.GetSeaLevel() - terrainHeight;
					// Depth is sea level minus terrain height; dry ground (negative depth) always
					// fails.
					if (num7 < minDepth || num7 < 0f)
					{
						flag3 = false;
					}
				}
				if (flag2)
				{
					switch (World.GetTerrainSurfaceType(vector2))
					{
					default:
						flag3 = false;
						break;
					case TerrainTypes.mLotSand:
					case TerrainTypes.mLotDirt:
						break;
					}
				}
				if (!flag3)
				{
					continue;
				}
			}
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			// Any spot within kMaxDeviationFromCircle of the circle point is accepted as the
			// target.
			radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
			radialRangeDestination.mCenterPoint = vector2;
			radialRangeDestination.mfMinRadius = 0f;
			radialRangeDestination.mfMaxRadius = kMaxDeviationFromCircle;
			radialRangeDestination.mfConeAngle = 360f;
			Route route2 = CreateSubPath(validRooms, routeOptionAddFlags, routeOption2AddFlags);
			route2.AddDestination(radialRangeDestination);
			route2.PlanFromPoint(pt);
			if (route2.PlanResult.Succeeded())
			{
				uint num8 = 0;
				if (route == null)
				{
					route = route2;
				}
				else
				{
					num8 = route.GetNumPaths();
					route.InsertRouteSubPathsAtIndex(num8, route2);
					route2.ClearPaths();
				}
				num8 = route.GetNumPaths();
				// pt moves only after a success. After a failure the next circle point is planned
				// from the same place.
				route.GetPathEndPoint(num8 - 1, ref pt);
			}
			// Yields to the simulator after each circle point, since each one plans a route.
			Simulator.Sleep(0u);
		}
		if (route != null && route.PlanResult.Succeeded())
		{
			if (bForceSmoothen)
			{
				Vector3 vector3 = endPosition - startPosition;
				// A closed loop (end within about 0.03 of start) gets its end moved to the circle
				// point 1 degree short of the start angle.
				if (vector3.LengthSqr() < 0.001f)
				{
					float num9 = num5;
					num9 -= 1f;
					Vector3 v2 = Vector3.Zero;
					float a2 = MathUtils.Degree2Radian(num9);
					v2 += Vector3.UnitX * (float)Math.Cos(a2);
					v2 += -Vector3.UnitZ * (float)Math.Sin(a2);
					endPosition = v2 * num3 + vector;
				}
			}
			if (!(this is MinorPet) && !bForceSmoothen)
			{
				// Minor pets and forced smoothing skip this pass and are smoothed once in
				// post-processing instead.
				route.SmoothenSubPathConnections();
			}
			uint numPaths3 = route.GetNumPaths();
			Vector3 pt2 = Vector3.Zero;
			route.GetPathEndPoint(numPaths3 - 1, ref pt2);
			Route route3 = CreateSubPath(validRooms, routeOptionAddFlags, routeOption2AddFlags);
			PointDestination pointDestination = new PointDestination();
			pointDestination.mPoint = endPosition;
			if (endDir != Vector3.Invalid)
			{
				pointDestination.mFacingDirection = endDir;
			}
			route3.AddDestination(pointDestination);
			route3.PlanFromPoint(pt2);
			if (route3.PlanResult.Succeeded())
			{
				route.InsertRouteSubPathsAtIndex(numPaths3, route3);
				route3.ClearPaths();
				// The route already holds one loop, so nLoops - 1 copies are added; nLoops of 1 or
				// less adds none.
				AddCyclesToRoute(ref route, nLoops - 1);
			}
			else
			{
				// Failing to reach endPosition marks the whole route failed but keeps its paths.
				RoutePlanResult routePlanResult = default(RoutePlanResult);
				routePlanResult.mType = RoutePlanResultType.NoValidStartPoints;
				route.PlanResult = routePlanResult;
			}
		}
		if (bForceSmoothen && (route == null || !route.PlanResult.Succeeded()))
		{
			return null;
		}
		bool bSmoothen = this is MinorPet || bForceSmoothen;
		RunAroundPathPostProcessing(ref route, considerValidRooms: true, validRooms, endPosition, endDir, bSmoothen, ObjectGuid.InvalidObjectGuid, routeOptionAddFlags, routeOption2AddFlags);
		return route;
	}

	/// <summary>
	/// Builds a route straight from the given points with no path planning, then marks it
	/// successful and forbids replanning. With an empty list the route comes back without a custom
	/// path and with its plan result unchanged.
	/// </summary>
	public Route CreateIceSkatingPath(List<Vector3> targetPoints, ISkatableObject skatingObject, bool looping)
	{
		Route route = CreateSubPath(0uL, 0uL);
		PathType pathType = PathType.Slide;
		// Skating on terrain runs and may not go back to the start. Other skatable objects slide,
		// and the object itself is left out of obstacle checks.
		if (skatingObject is SkatableTerrain)
		{
			route.SetOption(Route.RouteOption.DisallowGoToStart, true);
			pathType = PathType.Run;
		}
		else
		{
			ObjectGuid objectGuid = ((skatingObject == null) ? ObjectGuid.InvalidObjectGuid : skatingObject.ObjectId);
			if (objectGuid != ObjectGuid.InvalidObjectGuid)
			{
				route.AddObjectToIgnoreForRoute(objectGuid);
			}
		}
		if (targetPoints.Count > 0)
		{
			route.InsertCustomPathAtIndex(0u, targetPoints.ToArray(), looping, true, pathType);
			route.ReplanAllowed = false;
			RoutePlanResult mResult = route.PlanResult;
			mResult.mType = RoutePlanResultType.Success;
			route.PlanResult = mResult;
		}
		return route;
	}

	/// <summary>
	/// Chains random sub paths like the roaming builder, but without valid rooms or probe points.
	/// The first heading is this object's ForwardVector, not a parameter. Every failure counts
	/// toward kMaxFailPaths.
	/// </summary>
	public Route CreateGoForARidePath(Sim actor, RunAroundPathLengthTuning tuning, ulong routeOptionAddFlags, Vector3 startPosition, Vector3 endPosition, Vector3 endDir)
	{
		float fTotalLengthTarget = tuning.fTotalLengthTarget;
		float fSubPathDirectionChangeConeAngleDegrees = tuning.fSubPathDirectionChangeConeAngleDegrees;
		tuning.GetValidatedSubPathLengths(out var initialMinSubPath, out var initialMaxSubPath);
		Route route = null;
		int num = 0;
		int num2 = 0;
		while ((route == null || !(route.GetDistanceRemaining() >= fTotalLengthTarget)) && (num < kMaxSubPaths && num2 < kMaxFailPaths))
		{
			num++;
			Vector3 pt = Vector3.Zero;
			Vector3 routeStartDir = Vector3.Zero;
			if (route == null)
			{
				pt = startPosition;
				routeStartDir = ForwardVector;
			}
			else
			{
				uint numPaths = route.GetNumPaths();
				route.GetPathEndPoint(numPaths - 1, ref pt);
				route.GetPathEndDirection(numPaths - 1, ref routeStartDir);
			}
			routeStartDir.Normalize();
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			radialRangeDestination.ScoreFunctionWeights[6u] = 1f;
			radialRangeDestination.mCenterPoint = pt;
			radialRangeDestination.mfMinRadius = initialMinSubPath;
			radialRangeDestination.mfMaxRadius = initialMaxSubPath;
			radialRangeDestination.mConeVector = routeStartDir;
			radialRangeDestination.mfConeAngle = MathUtils.Degree2Radian(fSubPathDirectionChangeConeAngleDegrees);
			Route route2 = CreateSubPath(routeOptionAddFlags, 0uL);
			route2.AddDestination(radialRangeDestination);
			route2.PlanFromPoint(pt);
			if (!route2.PlanResult.Succeeded())
			{
				num2++;
				continue;
			}
			Vector3 destPoint = route2.GetDestPoint();
			Lot lotAtPoint = LotManager.GetLotAtPoint(destPoint);
			// A sub path ending on a different residential lot is replaced by one to a sidewalk
			// spot found near its end. The spots are tried in random order and the first one that
			// plans is used.
			if (lotAtPoint != null && lotAtPoint.IsResidentialLot && lotAtPoint != LotManager.GetLotAtPoint(pt))
			{
				bool flag = false;
				route2 = CreateSubPath(routeOptionAddFlags, 0uL);
				if (World.FindPlacesOnRoad(actor.Proxy, new ObjectGuid[0], destPoint, FindPlaceOnRoadOption.GetFacingDirectionForwards | FindPlaceOnRoadOption.SidewalkOnly, 10u, 3f, out Vector3[] positions, out Quaternion[] rotations))
				{
					List<Vector3> list = new List<Vector3>(positions);
					RandomUtil.RandomizeListOfObjects(list);
					foreach (Vector3 item in list)
					{
						if (route2.PlanToPointFromPoint(pt, item).Succeeded())
						{
							flag = true;
							break;
						}
					}
				}
				// No sidewalk spot could be reached, so the loop tries again from the same point.
				if (!flag)
				{
					num2++;
					continue;
				}
			}
			if (route == null)
			{
				route = route2;
				continue;
			}
			uint numPaths2 = route.GetNumPaths();
			route.InsertRouteSubPathsAtIndex(numPaths2, route2);
			route2.ClearPaths();
		}
		RunAroundPathPostProcessing(ref route, considerValidRooms: false, null, endPosition, endDir, bSmoothen: true, ObjectGuid.InvalidObjectGuid, routeOptionAddFlags, 0uL);
		return route;
	}

	/// <summary>
	/// Finishes a built route. A null route is replaced by a new one marked NoValidStartPoints.
	/// Otherwise, unless endPosition is Vector3.Invalid, a leg to it is appended, and a failed leg
	/// marks the whole route failed. Smoothing runs only on a route still marked successful.
	/// </summary>
	private void RunAroundPathPostProcessing(ref Route r, bool considerValidRooms, int[] validRooms, Vector3 endPosition, Vector3 endDir, bool bSmoothen, ObjectGuid ignoreObject, ulong routeOptionAddFlags, ulong routeOption2AddFlags)
	{
		if (r == null)
		{
			r = CreateRoute();
			RoutePlanResult routePlanResult = default(RoutePlanResult);
			routePlanResult.mType = RoutePlanResultType.NoValidStartPoints;
			r.PlanResult = routePlanResult;
		}
		else if (endPosition != Vector3.Invalid)
		{
			uint numPaths = r.GetNumPaths();
			Vector3 mPosition = Vector3.Zero;
			r.GetPathEndPoint(numPaths - 1, ref mPosition);
			Route route = CreateSubPath(routeOptionAddFlags, routeOption2AddFlags, considerValidRooms, validRooms);
			PointDestination pointDestination = new PointDestination();
			pointDestination.mPoint = endPosition;
			if (endDir != Vector3.Invalid)
			{
				pointDestination.mFacingDirection = endDir;
			}
			if (ignoreObject != ObjectGuid.InvalidObjectGuid)
			{
				route.AddObjectToIgnoreForRoute(ignoreObject);
			}
			route.AddDestination(pointDestination);
			route.PlanFromPoint(mPosition);
			if (route.PlanResult.Succeeded())
			{
				r.InsertRouteSubPathsAtIndex(numPaths, route);
				route.ClearPaths();
			}
			else
			{
				RoutePlanResult routePlanResult2 = default(RoutePlanResult);
				routePlanResult2.mType = RoutePlanResultType.NoValidStartPoints;
				r.PlanResult = routePlanResult2;
			}
		}
		if (r.PlanResult.Succeeded() && bSmoothen)
		{
			r.SmoothenSubPathConnections();
		}
	}

	/// <summary>
	/// Appends nCycles more copies of the route as it was on entry. Example: route L with nCycles 2
	/// becomes L L L.
	/// </summary>
	private void AddCyclesToRoute(ref Route r, int nCycles)
	{
		if (nCycles <= 0)
		{
			return;
		}
		// The snapshot is taken before anything is appended, so each copy holds one loop instead
		// of the growing route.
		Route mR = r.Clone();
		for (int i = 0; i < nCycles; i++)
		{
			Route route = null;
			// The last pass inserts the snapshot itself, so only nCycles - 1 clones are made.
			route = ((i != nCycles - 1) ? mR.Clone() : mR);
			uint numPaths = r.GetNumPaths();
			r.InsertRouteSubPathsAtIndex(numPaths, route);
			route.ClearPaths();
		}
	}

	/// <summary>
	/// Sub path with no room restriction.
	/// </summary>
	public Route CreateSubPath(ulong routeOptionAddFlags, ulong routeOption2AddFlags)
	{
		return CreateSubPath(routeOptionAddFlags, routeOption2AddFlags, considerValidRooms: false, null);
	}

	/// <summary>
	/// Sub path limited to validRooms on this object's current lot.
	/// </summary>
	public Route CreateSubPath(int[] validRooms, ulong routeOptionAddFlags, ulong routeOption2AddFlags)
	{
		return CreateSubPath(routeOptionAddFlags, routeOption2AddFlags, considerValidRooms: true, validRooms);
	}

	/// <summary>
	/// Creates a route with the shared roaming defaults, then switches on each set bit of both flag
	/// words as a separate option. Each bit is cast directly to the option enum.
	/// </summary>
	private Route CreateSubPath(ulong routeOptionAddFlags, ulong routeOption2AddFlags, bool considerValidRooms, int[] validRooms)
	{
		Route route = CreateRoute();
		if (route != null)
		{
			route.SetOption(Route.RouteOption.KeepAwayFromGhosts, true);
			route.SetOption(Route.RouteOption.PreferOutside, true);
			route.SetOption(Route.RouteOption.PreferKnownWorld, true);
			route.SetOption(Route.RouteOption.ConsiderIndoor, true);
			route.SetOption(Route.RouteOption.ConsiderObjectsOffLimits, true);
			if (considerValidRooms)
			{
				route.SetValidRooms(LotCurrent.LotId, validRooms);
			}
			while (routeOptionAddFlags > 0)
			{
				// Example: flags 0b1010 set option 2 and then option 8, clearing each bit until
				// none is left.
				ulong num = MathUtils.IsolateLowestBit(routeOptionAddFlags);
				route.SetOption((Route.RouteOption)num, true);
				routeOptionAddFlags &= ~num;
			}
			while (routeOption2AddFlags > 0)
			{
				ulong num2 = MathUtils.IsolateLowestBit(routeOption2AddFlags);
				route.SetOption2((Route.RouteOption2)num2, true);
				routeOption2AddFlags &= ~num2;
			}
		}
		return route;
	}

	/// <summary>
	/// Builds the debug interaction list for this object and then lets each attached component add
	/// its own. Overrides can extend the list.
	/// </summary>
	protected virtual void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
	{
		debugInteractions.Add(DEBUG_Reset.Singleton);
		debugInteractions.Add(DEBUG_NonImmediateReset.Singleton);
		debugInteractions.Add(DEBUG_ForceObjectError.Singleton);
		debugInteractions.Add(DEBUG_Clone.Singleton);
		debugInteractions.Add(DEBUG_EnableDisableInteractions.Singleton);
		debugInteractions.Add(DEBUG_AddDiscourageRegion.Singleton);
		debugInteractions.Add(DEBUG_RemoveDiscourageRegion.Singleton);
		debugInteractions.Add(DEBUG_ToggleFootprint.Singleton);
		debugInteractions.Add(DEBUG_FadeTest.Singleton);
		debugInteractions.Add(DEBUG_ResetTexture.Singleton);
		debugInteractions.Add(DEBUG_ToggleCharredState.Singleton);
		debugInteractions.Add(DEBUG_ToggleScratchedState.Singleton);
		debugInteractions.Add(DEBUG_ShowThumbnail.Singleton);
		debugInteractions.Add(DEBUG_ShowHeadline.Singleton);
		debugInteractions.Add(DEBUG_TestLineOfSight.Singleton);
		debugInteractions.Add(DEBUG_SetOwnerLot.Singleton);
		debugInteractions.Add(DEBUG_ShowDropShadow.Singleton);
		debugInteractions.Add(DEBUG_ToggleVisibility.Singleton);
		debugInteractions.Add(DEBUG_ToggleLOSVisibility.Singleton);
		debugInteractions.Add(DEBUG_Haunt.Singleton);
		debugInteractions.Add(DEBUG_ToggleAdventureFXComponent.Singleton);
		debugInteractions.Add(DEBUG_Sculpturify.Singleton);
		debugInteractions.Add(DEBUG_TestTNS.Singleton);
		debugInteractions.Add(Sims3.Gameplay.Core.Terrain.DEBUG_LightningStrike.Singleton);
		if (mObjComponents != null)
		{
			for (int i = 0; i < mObjComponents.Count; i++)
			{
				mObjComponents[i].AddDebugInteractions(debugInteractions);
			}
		}
	}
}
