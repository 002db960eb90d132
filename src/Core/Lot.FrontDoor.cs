/*
 * Chooses and caches a lot's front door, and routes Sims to the lot through that door, its mailbox
 * or its entry points. GetFrontDoor reads the override or calculated door that World stores for
 * the lot. It rechecks that door lazily, guided by FrontDoorOverrideValidated and
 * FrontDoorCalculatedValidated, and otherwise scores every door on the lot and stores the winner
 * through SetFrontDoor. FindFrontDoor adds a per-world list of lots that skip the front door, and
 * EntryPoint, GetLevelOfOutsideDoor and the routing methods all build on it. Each RouteToDoor and
 * RouteToMailbox overload funnels into one full-argument version that creates, plans, optionally
 * shortens via TryTeleportAndReplan, and walks the route with followers.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Island;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Stores the door as the lot's override or calculated front door; any other type returns
		/// false and stores nothing. The matching validated flag is cleared first, so a failed
		/// check leaves it false and GetFrontDoor rechecks later. With validate true, the door is
		/// stored only if the room it opens to outside scores below float.MaxValue. A null door
		/// clears the slot with InvalidObjectGuid. An unvalidated store also leaves the flag false,
		/// which is why GetFrontDoor sets it itself after storing its winner. Street parking is
		/// refreshed on every successful path.
		/// </summary>
		public bool SetFrontDoor(Door door, eFrontDoorType frontDoorType, bool validate)
		{
			bool result;
			switch (frontDoorType)
			{
				case eFrontDoorType.Override:
					FrontDoorOverrideValidated = false;
					break;
				case eFrontDoorType.Calculated:
					FrontDoorCalculatedValidated = false;
					break;
				default:
					return false;
			}
			if (door != null)
			{
				if (validate)
				{
					int roomConnectedToOutside = GetRoomConnectedToOutside(door);
					if (ValidateRoomForFrontDoor(roomConnectedToOutside, door.Level) != float.MaxValue)
					{
						World.SetLotFrontDoor(LotId, door.ObjectId, frontDoorType);
						switch (frontDoorType)
						{
							case eFrontDoorType.Override:
								FrontDoorOverrideValidated = true;
								break;
							case eFrontDoorType.Calculated:
								FrontDoorCalculatedValidated = true;
								break;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					World.SetLotFrontDoor(LotId, door.ObjectId, frontDoorType);
				}
			}
			else
			{
				World.SetLotFrontDoor(LotId, ObjectGuid.InvalidObjectGuid, frontDoorType);
			}
			UpdateStreetParking();
			result = true;
			return result;
		}
		/// <summary>
		/// A target point replaces a door as the lot entrance; street parking is refreshed after
		/// it, as after any entrance change.
		/// </summary>
		public void SetEntranceByTargetPoint(Vector3 targetPt)
		{
			World.LotSetEntranceByTargetPoint(LotId, true, targetPt);
			UpdateStreetParking();
		}
		public void ClearEntranceByTargetPoint()
		{
			// The false flag turns the target-point entrance off, and the zero vector is ignored
			// for that purpose by this call's shape only as a required argument.
			World.LotSetEntranceByTargetPoint(LotId, false, new Vector3(0f, 0f, 0f));
			UpdateStreetParking();
		}
		public bool IsEntranceFromTargetPoint()
		{
			return World.LotIsEntranceFromTargetPoint(LotId);
		}
		public Vector3 GetEntraceTargetPoint()
		{
			return World.LotGetEntraceTargetPoint(LotId);
		}
		/// <summary>
		/// Walks BuildableShells in array order and returns the first MainEntranceDoor that is a
		/// Door, or null. GetFrontDoor uses it when scoring finds no door or when an explicit
		/// override request finds its stored door gone.
		/// </summary>
		private Door GetFallbackShellDoor()
		{
			Door result;
			BuildableShell[] buildableShells = BuildableShells;
			for (int i = 0; i < buildableShells.Length; i++)
			{
				Door door = buildableShells[i].MainEntranceDoor as Door;
				if (door != null)
				{
					result = door;
					return result;
				}
			}
			result = null;
			return result;
		}
		/// <summary>
		/// Override and Calculated read only their own slot; any other value, such as Default,
		/// reads the override first and drops to the calculated slot only when no override GUID is
		/// stored. A stored door whose flag is already true is returned without any check.
		/// Otherwise it is validated now, and on failure a calculated or default request searches
		/// the lot's doors for a replacement, while an override request returns null.
		/// </summary>
		public Door GetFrontDoor(eFrontDoorType frontDoorType)
		{
			Dictionary<int, float> roomScores = null;
			ObjectGuid objectGuid = ObjectGuid.InvalidObjectGuid;
			eFrontDoorType doorType = eFrontDoorType.Calculated;
			Door result;
			switch (frontDoorType)
			{
				case eFrontDoorType.Override:
					objectGuid = World.GetLotFrontDoor(LotId, eFrontDoorType.Override);
					doorType = eFrontDoorType.Override;
					break;
				case eFrontDoorType.Calculated:
					objectGuid = World.GetLotFrontDoor(LotId, eFrontDoorType.Calculated);
					doorType = eFrontDoorType.Calculated;
					break;
				default:
					objectGuid = World.GetLotFrontDoor(LotId, eFrontDoorType.Override);
					doorType = eFrontDoorType.Override;
					if (objectGuid == ObjectGuid.InvalidObjectGuid)
					{
						objectGuid = World.GetLotFrontDoor(LotId, eFrontDoorType.Calculated);
						doorType = eFrontDoorType.Calculated;
					}
					break;
			}
			if (objectGuid != ObjectGuid.InvalidObjectGuid)
			{
				// A GUID that no longer resolves to a Door takes the else branch below.
				Door door = GetObject(objectGuid) as Door;
				if (door != null)
				{
					if ((doorType == eFrontDoorType.Override && FrontDoorOverrideValidated) || (doorType == eFrontDoorType.Calculated && FrontDoorCalculatedValidated))
					{
						result = door;
						return result;
					}
					int doorRoomId = kInvalidRoomId;
					if (door.LotCurrent != null)
					{
						doorRoomId = door.LotCurrent.GetRoomConnectedToOutside(door);
					}
					// Doors stored by the engine are re-checked lazily: a door found invalid here
					// is not returned, and its room is seeded with float.MaxValue so the search
					// below treats that room as unusable.
					if (ValidateRoomForFrontDoor(doorRoomId, door.Level) != float.MaxValue)
					{
						if (doorType == eFrontDoorType.Override)
						{
							FrontDoorOverrideValidated = true;
						}
						else
						{
							FrontDoorCalculatedValidated = true;
						}
						result = door;
						return result;
					}
					roomScores = new Dictionary<int, float>();
					roomScores[doorRoomId] = float.MaxValue;
				}
				else
				{
					// A stale override is cleared from World. A Default request then retries as
					// Calculated; an explicit Override request returns the first shell entrance
					// door instead, which may be null.
					if (doorType == eFrontDoorType.Override)
					{
						SetFrontDoor(null, eFrontDoorType.Override, false);
						if (frontDoorType == eFrontDoorType.Default)
						{
							result = GetFrontDoor(eFrontDoorType.Calculated);
							return result;
						}
						result = GetFallbackShellDoor();
						return result;
					}
					else
					{
						// Dropping the flag keeps the check after the override block from
						// returning null, so the search below runs and skips the stale GUID.
						FrontDoorCalculatedValidated = false;
					}
				}
			}
			// An override door is never calculated here. With no stored override, the flag is set
			// so later calls return null straight away instead of querying again.
			if (doorType == eFrontDoorType.Override)
			{
				if (objectGuid == ObjectGuid.InvalidObjectGuid)
				{
					FrontDoorOverrideValidated = true;
				}
				result = null;
				return result;
			}
			// With no usable stored door and the flag still true, the calculated slot counts as
			// settled and no search runs.
			if (FrontDoorCalculatedValidated)
			{
				result = null;
				return result;
			}
			// The cache may already hold the rejected stored door's room at float.MaxValue.
			// Caching by room means a room with several doors is validated only once.
			if (roomScores == null)
			{
				roomScores = new Dictionary<int, float>();
			}
			Door bestDoor = null;
			Mailbox mailboxOnLot = Mailbox.GetMailboxOnLot(this);
			float bestScore = float.MaxValue;
			Door[] objects = GetObjects<Door>();
			for (int i = 0; i < objects.Length; i++)
			{
				Door candidate = objects[i];
				// Doors marked IAmNotAFrontDoor are never candidates, nor is the stored door that
				// just failed validation.
				if (!(candidate is IAmNotAFrontDoor) && !(candidate.ObjectId == objectGuid))
				{
					int roomId = kInvalidRoomId;
					if (candidate.LotCurrent != null)
					{
						roomId = candidate.LotCurrent.GetRoomConnectedToOutside(candidate);
					}
					if (roomId != kInvalidRoomId)
					{
						float roomScore;
						if (!roomScores.TryGetValue(roomId, out roomScore))
						{
							roomScore = ValidateRoomForFrontDoor(roomId, candidate.Level);
							roomScores[roomId] = roomScore;
						}
						if (roomScore != float.MaxValue)
						{
							float score = float.MaxValue;
							if (mailboxOnLot != null)
							{
								score = candidate.GetDistanceToObject(mailboxOnLot);
							}
							else
							{
								score = 0f;
							}
							// The score is the distance to the mailbox scaled by one plus the room
							// score, then a per-floor penalty is added. Example: distance 10 and
							// room score 0.5 give 10 + 10 × 0.5 = 15, plus Level ×
							// kWeightForConsideringFrontDoorOnHigherFloors. With no mailbox the
							// base is 0, so only floor and gate weights separate doors.
							score += score * roomScore;
							score += (float)(candidate.Level * kWeightForConsideringFrontDoorOnHigherFloors);
							// Open electronic gates are skipped outright; closed ones are kept but
							// their score is multiplied by kWeightForConsideringElectronicGates.
							if (candidate is IElectronicGate)
							{
								IElectronicGate electronicGate = candidate as IElectronicGate;
								if (electronicGate.IsOpen)
								{
									continue;
								}
								score *= kWeightForConsideringElectronicGates;
							}
							// Using <= means that on equal scores the later door in GetObjects
							// order wins.
							if (score <= bestScore)
							{
								bestDoor = candidate;
								bestScore = score;
							}
						}
					}
				}
			}
			if (bestDoor == null)
			{
				bestDoor = GetFallbackShellDoor();
			}
			// The winner is stored without validation and flagged directly, because its room
			// already passed ValidateRoomForFrontDoor in the loop. A shell fallback door is stored
			// and flagged the same way without any room check. When nothing is found, nothing is
			// stored and the flag stays false.
			if (bestDoor != null)
			{
				SetFrontDoor(bestDoor, eFrontDoorType.Calculated, false);
				FrontDoorCalculatedValidated = true;
			}
			result = bestDoor;
			return result;
		}
		/// <summary>
		/// Returns false only when the current world is Egypt, China or France and the lot's name
		/// key exactly equals an entry of that world's list; every other world returns true.
		/// </summary>
		public bool ShouldUseFrontDoor()
		{
			string[] lotNames = null;
			switch (GameUtils.GetCurrentWorld())
			{
				case WorldName.Egypt:
					lotNames = kLotNamesDontRouteToFrontDoorEgypt;
					break;
				case WorldName.China:
					lotNames = kLotNamesDontRouteToFrontDoorChina;
					break;
				case WorldName.France:
					lotNames = kLotNamesDontRouteToFrontDoorFrance;
					break;
				default:
					lotNames = null;
					break;
			}
			if (lotNames != null)
			{
				string lotNameKey = World.GetLotNameKey(LotId);
				for (int i = 0; i < lotNames.Length; i++)
				{
					if (lotNameKey == lotNames[i])
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Lots excluded by ShouldUseFrontDoor report no front door at all; others take the
		/// override door first, then the calculated one.
		/// </summary>
		public Door FindFrontDoor()
		{
			if (!ShouldUseFrontDoor())
			{
				return null;
			}
			return GetFrontDoor(eFrontDoorType.Default);
		}
		/// <summary>
		/// Picks the door nearest to position among doors whose GetAdjoiningRoom(0) is a valid
		/// room. Squared length gives the same ordering as true distance without a square root.
		/// Ties go to the later door; null when no door qualifies.
		/// </summary>
		public Door FindOutsideDoor(Vector3 position)
		{
			Door result = null;
			float bestDistance = float.MaxValue;
			Door[] objects = GetObjects<Door>();
			for (int i = 0; i < objects.Length; i++)
			{
				Door door = objects[i];
				int adjoiningRoom = door.GetAdjoiningRoom(0);
				if (adjoiningRoom != kInvalidRoomId)
				{
					float distance = float.MaxValue;
					distance = new Vector3(door.Position.x - position.x, door.Position.y - position.y, door.Position.z - position.z).LengthSqr();
					if (distance <= bestDistance)
					{
						result = door;
						bestDistance = distance;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Only lots of the postbox pickup subtype return a board, and then the first one
		/// GetObjects yields.
		/// </summary>
		public PostBoxJobBoard FindPostBox()
		{
			if (CommercialLotSubType == CommercialLotSubType.kEP5_PostboxPickUpPoint)
			{
				PostBoxJobBoard[] objects = GetObjects<PostBoxJobBoard>();
				if (objects.Length >= 1)
				{
					return objects[0];
				}
			}
			return null;
		}
		public Mailbox FindMailbox()
		{
			return Mailbox.GetMailboxOnLot(this);
		}
		/// <summary>
		/// Returns the first callbox in GetObjects order, or null when the lot has none.
		/// </summary>
		public Callbox FindCallbox()
		{
			Callbox[] objects = GetObjects<Callbox>();
			if (objects.Length >= 1)
			{
				return objects[0];
			}
			return null;
		}
		/// <summary>
		/// Collects every Sim in mSims that passes CanWoohoo with actor; an empty list means none
		/// qualify.
		/// </summary>
		public List<Sim> GetRomanticInterestsOnLot(Sim actor, bool tryForBaby)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim current in mSims)
			{
				if (CanWoohoo(actor, current, tryForBaby))
				{
					list.Add(current);
				}
			}
			return list;
		}
		/// <summary>
		/// Stops at the first Sim in mSims that passes CanWoohoo, so it answers the same question
		/// as GetRomanticInterestsOnLot without building a list.
		/// </summary>
		public bool IsRomanticInterestOnLot(Sim actor, bool tryForBaby)
		{
			bool result;
			foreach (Sim current in mSims)
			{
				if (CanWoohoo(actor, current, tryForBaby))
				{
					result = true;
					return result;
				}
			}
			result = false;
			return result;
		}
		/// <summary>
		/// The target must not be a zombie and actor.CanGetRomantic(target, true) must pass. Only
		/// when tryForBaby is true does Pregnancy.CanTryForBaby also run, thanks to
		/// short-circuiting; its tooltip callback is discarded.
		/// </summary>
		private bool CanWoohoo(Sim actor, Sim target, bool tryForBaby)
		{
			GreyedOutTooltipCallback greyedOutTooltipCallback = null;
			if (!target.SimDescription.IsZombie && actor.CanGetRomantic(target, true) && (!tryForBaby || global::Sims3.Gameplay.ActorSystems.Pregnancy.CanTryForBaby(actor, target, ref greyedOutTooltipCallback)))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Tries three sources in order, using Vector3.Invalid to mean none found yet: the first
		/// routing slot on the front door's side toward room 0, then any routing slot of the
		/// mailbox, then the lot Position dropped to terrain height.
		/// </summary>
		public Vector3 EntryPoint()
		{
			Vector3 result = Vector3.Invalid;
			Door door = FindFrontDoor();
			Door.tSide side;
			if (door != null && door.GetSideOfDoorInRoom(0, out side))
			{
				List<Slot> routingSlotsOnSide = door.GetRoutingSlotsOnSide(side);
				if (routingSlotsOnSide.Count > 0)
				{
					result = door.GetPositionOfSlot(routingSlotsOnSide[0]);
				}
			}
			if (result == Vector3.Invalid)
			{
				Mailbox mailbox = FindMailbox();
				if (mailbox != null)
				{
					result = mailbox.GetPositionOfSlot(mailbox.GetAnyRoutingSlot());
				}
			}
			if (result == Vector3.Invalid)
			{
				result = Position;
				result.y = World.GetTerrainHeight(result.x, result.z);
			}
			return result;
		}
		/// <summary>
		/// Unlike PlanToLot, this version tries the lot's entry points before PlanToLotCore. A
		/// houseboat lot without a jig falls through to that entry-point path.
		/// </summary>
		public RoutePlanResult PlanToLotEx(Route route)
		{
			RoutePlanResult result;
			// Diving lots target the lot centre at sea level, accepting a point between 1 and 5
			// units away.
			if (IsDivingLot)
			{
				Vector3 centerPosition = GetCenterPosition();
				centerPosition.y = World.GetSeaLevel();
				result = route.PlanToPointRadialRange(centerPosition, 1f, 5f);
			}
			else
			{
				if (IsHouseboatLot())
				{
					HouseboatJig houseboatJig = GetHouseboatJig();
					if (houseboatJig != null)
					{
						Vector3 positionOfSlot = houseboatJig.GetPositionOfSlot(Sims3.SimIFace.Slot.Routing1);
						// Houseboat lots target anywhere within 10 units of the jig's Routing1
						// slot.
						result = route.PlanToPointRadialRange(positionOfSlot, 0f, 10f, RouteDistancePreference.ExactlyOneRange, RouteOrientationPreference.None, 0uL, null);
						return result;
					}
				}
				// Entry points are used only if they exist and their plan succeeds; otherwise the
				// same route is planned with PlanToLotCore.
				if (AddLotEntryPointDestinations(route))
				{
					RoutePlanResult routePlanResult = route.Plan();
					if (routePlanResult.Succeeded())
					{
						result = routePlanResult;
						return result;
					}
				}
				result = route.PlanToLotCore(LotId);
			}
			return result;
		}
		/// <summary>
		/// Same diving and houseboat handling as PlanToLotEx, but every other lot goes straight to
		/// PlanToLotCore.
		/// </summary>
		public RoutePlanResult PlanToLot(Route route)
		{
			RoutePlanResult result;
			if (IsDivingLot)
			{
				Vector3 centerPosition = GetCenterPosition();
				centerPosition.y = World.GetSeaLevel();
				result = route.PlanToPointRadialRange(centerPosition, 1f, 5f);
			}
			else if (IsHouseboatLot())
			{
				HouseboatJig houseboatJig = GetHouseboatJig();
				if (houseboatJig != null)
				{
					Vector3 positionOfSlot = houseboatJig.GetPositionOfSlot(Sims3.SimIFace.Slot.Routing1);
					result = route.PlanToPointRadialRange(positionOfSlot, 0f, 10f, RouteDistancePreference.ExactlyOneRange, RouteOrientationPreference.None, 0uL, null);
				}
				else
				{
					result = route.PlanToLotCore(LotId);
				}
			}
			else
			{
				result = route.PlanToLotCore(LotId);
			}
			return result;
		}
		/// <summary>
		/// An unknown lot id plans nothing and returns whatever PlanResult the route already holds.
		/// </summary>
		public static RoutePlanResult PlanToLot(ulong lotId, Route route)
		{
			RoutePlanResult result;
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				result = lot.PlanToLot(route);
			}
			else
			{
				result = route.PlanResult;
			}
			return result;
		}
		/// <summary>
		/// Returns false and leaves the route untouched when the lot has no entry points. Otherwise
		/// it limits valid rooms on this lot to room 0 and adds one radial destination per entry
		/// point, with weight falling by 200 from 1000. Weights run 1000, 800, 600, 400 and 200,
		/// and the loop stops when weight reaches 0. At most five entry points are therefore used,
		/// however many exist.
		/// </summary>
		public bool AddLotEntryPointDestinations(Route route)
		{
			bool result;
			if (mLotEntryPnts.Length == 0)
			{
				return false;
			}
			route.SetOption(Route.RouteOption.CanCrossAcrossLot, true);
			route.SetOption(Route.RouteOption.DisableTerrainSelfAvoidance, true);
			route.SetOption(Route.RouteOption.AllowRoutingToUnknownRooms, true);
			route.SetOption(Route.RouteOption.CanCrossPrivateLot, false);
			route.SetOption2(Route.RouteOption2.DoGenerateNoCollisionTestPoints, true);
			int[] array = new int[]
			{
				0
			};
			route.SetValidRooms(this.mLotId, array);
			float weight = 1000f;
			int i = 0;
			int count = mLotEntryPnts.Length;
			while (i < count)
			{
				if (weight <= 0f)
				{
					break;
				}
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mCenterPoint = mLotEntryPnts[i];
				radialRangeDestination.mfMinRadius = 0f;
				radialRangeDestination.mfMaxRadius = mLotEntryRadius;
				radialRangeDestination.ScoreFunctionWeights[2u] = 0f;
				radialRangeDestination.ScoreFunctionWeights[6u] = 1f;
				radialRangeDestination.Weight = weight;
				route.AddDestination(radialRangeDestination);
				i++;
				weight -= 200f;
			}
			result = true;
			return result;
		}
		/// <summary>
		/// Each shorter overload passes defaults down the chain. With no route options, no
		/// followers and maxRouteDistance at float.MaxValue, TryTeleportAndReplan returns at once
		/// for any finite route.
		/// </summary>
		public bool RouteToFrontDoorOrMailbox(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside)
		{
			bool result;
			result = this.RouteToFrontDoorOrMailbox(actor, minDistance, maxDistance, ref door, wantToBeOutside, true);
			return result;
		}
		public bool RouteToFrontDoorOrMailbox(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, bool wantToBeAsNearAsPossibleToDestination)
		{
			bool result;
			result = this.RouteToFrontDoorOrMailbox(actor, minDistance, maxDistance, ref door, wantToBeOutside, wantToBeAsNearAsPossibleToDestination, null, float.MaxValue);
			return result;
		}
		public bool RouteToFrontDoorOrMailbox(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, bool wantToBeAsNearAsPossibleToDestination, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteDistance)
		{
			bool result;
			result = this.RouteToFrontDoorOrMailbox(actor, minDistance, maxDistance, ref door, wantToBeOutside, wantToBeAsNearAsPossibleToDestination, routeOptions, maxRouteDistance, null);
			return result;
		}
		/// <summary>
		/// When the Sim wants to be inside and the lot has virtual residential slots, the route is
		/// planned into the lot directly and the distances, options, route limit and door argument
		/// go unused. Otherwise the front door is tried, then the mailbox with kMailboxRouteMin and
		/// kMailboxRouteMax. The mailbox attempt runs when there is no front door, when the door
		/// route fails to plan, and when it plans but walking fails.
		/// </summary>
		public bool RouteToFrontDoorOrMailbox(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, bool wantToBeAsNearAsPossibleToDestination, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteDistance, List<Sim> followers)
		{
			bool result;
			Route route = null;
			if (!wantToBeOutside && HasVirtualResidentialSlots)
			{
				route = actor.CreateRoute();
				route.SetOption2(Route.RouteOption2.CanCrossPublicLot, true);
				PlanRouteIntoLot(route, true, actor);
				result = (route.PlanResult.Succeeded() && actor.DoRouteWithFollowers(route, followers));
			}
			else
			{
				result = (this.RouteToDoor(FindFrontDoor(), actor, minDistance, maxDistance, ref door, wantToBeOutside, ref route, true, wantToBeAsNearAsPossibleToDestination, routeOptions, maxRouteDistance, followers) || this.RouteToMailbox(actor, kMailboxRouteMin, kMailboxRouteMax, ref route, true, routeOptions, maxRouteDistance, followers));
			}
			return result;
		}
		public bool RouteToFrontDoor(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r, bool doRoute)
		{
			bool result;
			result = RouteToDoor(FindFrontDoor(), actor, minDistance, maxDistance, ref door, wantToBeOutside, ref r, doRoute);
			return result;
		}
		/// <summary>
		/// Uses the qualifying door nearest the Sim's current position rather than the lot's front
		/// door.
		/// </summary>
		public bool RouteToOutsideDoor(Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r, bool doRoute)
		{
			bool result;
			result = RouteToDoor(FindOutsideDoor(actor.Position), actor, minDistance, maxDistance, ref door, wantToBeOutside, ref r, doRoute);
			return result;
		}
		public bool RouteToDoor(Door outsideDoor, Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r)
		{
			return RouteToDoor(outsideDoor, actor, minDistance, maxDistance, ref door, wantToBeOutside, ref r, true);
		}
		private bool RouteToDoor(Door outsideDoor, Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r, bool doRoute)
		{
			bool result;
			result = RouteToDoor(outsideDoor, actor, minDistance, maxDistance, ref door, wantToBeOutside, ref r, doRoute, true, null, float.MaxValue);
			return result;
		}
		public bool RouteToDoor(Door outsideDoor, Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r, bool doRoute, bool wantToBeAsNearAsPossibleToDestination, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteLength)
		{
			bool result;
			result = this.RouteToDoor(outsideDoor, actor, minDistance, maxDistance, ref door, wantToBeOutside, ref r, doRoute, wantToBeAsNearAsPossibleToDestination, routeOptions, maxRouteLength, null);
			return result;
		}
		/// <summary>
		/// A null door returns false and leaves r and door untouched. The target is the midpoint of
		/// the Door0_Front and Door0_Rear slots. ExactlyOneRange keeps the Sim within the distance
		/// band, while ShortestPath is used when being near the destination does not matter.
		/// </summary>
		public bool RouteToDoor(Door outsideDoor, Sim actor, float minDistance, float maxDistance, ref Door door, bool wantToBeOutside, ref Route r, bool doRoute, bool wantToBeAsNearAsPossibleToDestination, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteLength, List<Sim> followers)
		{
			bool result;
			if (outsideDoor == null)
			{
				result = false;
				return result;
			}
			RouteDistancePreference preference = RouteDistancePreference.ExactlyOneRange;
			if (!wantToBeAsNearAsPossibleToDestination)
			{
				preference = RouteDistancePreference.ShortestPath;
			}
			Vector3 center = (outsideDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Front) + outsideDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Rear)) * 0.5f;
			r = actor.CreateRoute();
			// Caller options are applied to the fresh route before planning; CanCrossPublicLot is
			// always set afterwards.
			if (routeOptions != null)
			{
				Dictionary<Route.RouteOption, bool>.Enumerator enumerator = routeOptions.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<Route.RouteOption, bool> current = enumerator.Current;
					r.SetOption(current.Key, current.Value);
				}
			}
			r.SetOption2(Route.RouteOption2.CanCrossPublicLot, true);
			int roomIdOfDoorSide;
			// Outside routing is limited to a cone of kConeAngleWhenRoutingToDoor. The cone points
			// along rear-to-front slot direction, flipped when the outdoor side is not Front, so
			// it opens out of the outdoor face. The valid rooms are the outdoor-side room and room
			// 0.
			if (wantToBeOutside)
			{
				Door.tSide outdoorSide = outsideDoor.GetOutdoorSide();
				roomIdOfDoorSide = outsideDoor.GetRoomIdOfDoorSide(outdoorSide);
				Vector3 direction = outsideDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Front) - outsideDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Rear);
				if (outdoorSide != Door.tSide.Front)
				{
					direction = -direction;
				}
				r.PlanToPointRadialRange(center, minDistance, maxDistance, direction, kConeAngleWhenRoutingToDoor, preference, RouteOrientationPreference.None, outsideDoor.LotCurrent.LotId, new int[]
				{
					roomIdOfDoorSide,
					0
				});
			}
			else
			{
				// Inside routing has no cone; the only valid room is whatever GetAdjoiningRoom
				// returns for the outdoor-side room id.
				roomIdOfDoorSide = outsideDoor.GetAdjoiningRoom(outsideDoor.GetRoomIdOfDoorSide(outsideDoor.GetOutdoorSide()));
				r.PlanToPointRadialRange(center, minDistance, maxDistance, preference, RouteOrientationPreference.None, outsideDoor.LotCurrent.LotId, new int[]
				{
					roomIdOfDoorSide
				});
			}
			// The door is reported once planning has been attempted, whether or not the plan
			// succeeded.
			door = outsideDoor;
			// With doRoute false, or a failed plan, only plan success is returned and r keeps the
			// planned route for the caller to use.
			if (doRoute)
			{
				RoutePlanResult planResult = r.PlanResult;
				if (planResult.Succeeded())
				{
					TryTeleportAndReplan(actor, r, maxRouteLength);
					result = actor.DoRouteWithFollowers(r, followers);
					return result;
				}
			}
			result = r.PlanResult.Succeeded();
			return result;
		}
		/// <summary>
		/// Does nothing when the remaining distance is already under maxRouteLength. Otherwise it
		/// disables teleport-to-destination and replans so the route follows a real path. The Sim
		/// is then teleported to the start of the segment picked for maxRouteLength before the end
		/// and the route is replanned. Example: 80 remaining with a limit of 30 leaves roughly the
		/// last 30 to walk.
		/// </summary>
		private void TryTeleportAndReplan(Sim actor, Route r, float maxRouteLength)
		{
			if (r.GetDistanceRemaining() < maxRouteLength)
			{
				return;
			}
			if (r.GetOption(Route.RouteOption.CanTeleportToDestination))
			{
				r.SetOption(Route.RouteOption.CanTeleportToDestination, false);
				r.Plan();
			}
			uint segmentAtDistanceBeforeEnd = r.GetSegmentAtDistanceBeforeEnd(maxRouteLength, true);
			Vector3 startPoint;
			if (r.GetSegmentStartPoint(segmentAtDistanceBeforeEnd, out startPoint))
			{
				Terrain.Teleport(actor, startPoint, null, false, false, false, true, true);
				r.Plan();
				return;
			}
			// With no segment start point, a temporary ReservedTile is placed at random on floor 0
			// of this lot and the Sim is teleported there. The finally block destroys the tile
			// even if placement throws.
			IGameObject gameObject = null;
			try
			{
				gameObject = GlobalFunctions.CreateObjectOutOfWorld("ReservedTile");
				RandomObjectPlacementParams parameters = new RandomObjectPlacementParams(false, true)
				{
					ValidFloors = new sbyte[]
					{
						0
					}
				};
				if (GlobalFunctions.PlaceObjectOnLot(gameObject, this, parameters))
				{
					Terrain.Teleport(actor, gameObject.Position, null, false, false, false, true, true);
					r.Plan();
				}
			}
			finally
			{
				if (gameObject != null)
				{
					gameObject.Destroy();
					gameObject = null;
				}
			}
		}
		/// <summary>
		/// Returns 0 when there is no front door, which includes lots excluded by
		/// ShouldUseFrontDoor.
		/// </summary>
		public int GetLevelOfOutsideDoor()
		{
			Door door = FindFrontDoor();
			if (door == null)
			{
				return 0;
			}
			return door.Level;
		}
		private bool PlanToMailbox(Route r, float minDistance, float maxDistance)
		{
			bool result;
			result = this.PlanToMailbox(r, minDistance, maxDistance, RouteDistancePreference.NoPreference);
			return result;
		}
		/// <summary>
		/// Plans into room 0 of the mailbox's own lot; without a mailbox it returns false and
		/// leaves the route unplanned.
		/// </summary>
		private bool PlanToMailbox(Route r, float minDistance, float maxDistance, RouteDistancePreference preference)
		{
			bool result;
			Mailbox mailbox = FindMailbox();
			if (mailbox != null)
			{
				r.SetOption2(Route.RouteOption2.CanCrossPublicLot, true);
				r.PlanToPointRadialRange(mailbox.Position, minDistance, maxDistance, preference, RouteOrientationPreference.None, mailbox.LotCurrent.LotId, new int[]
				{
					0
				});
				result = r.PlanResult.Succeeded();
			}
			else
			{
				result = false;
			}
			return result;
		}
		public bool RouteToMailbox(Sim actor, float minDistance, float maxDistance, ref Route r)
		{
			return RouteToMailbox(actor, minDistance, maxDistance, ref r, true);
		}
		public bool RouteToMailbox(Sim actor, float minDistance, float maxDistance, ref Route r, bool doRoute)
		{
			bool result;
			result = this.RouteToMailbox(actor, minDistance, maxDistance, ref r, doRoute, null, float.MaxValue);
			return result;
		}
		public bool RouteToMailbox(Sim actor, float minDistance, float maxDistance, ref Route r, bool doRoute, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteDistance)
		{
			bool result;
			result = this.RouteToMailbox(actor, minDistance, maxDistance, ref r, doRoute, routeOptions, maxRouteDistance, null);
			return result;
		}
		/// <summary>
		/// Mirrors the full RouteToDoor. r is always replaced with a new route, even when the lot
		/// has no mailbox and false is returned.
		/// </summary>
		public bool RouteToMailbox(Sim actor, float minDistance, float maxDistance, ref Route r, bool doRoute, Dictionary<Route.RouteOption, bool> routeOptions, float maxRouteDistance, List<Sim> followers)
		{
			bool result;
			r = actor.CreateRoute();
			if (routeOptions != null)
			{
				Dictionary<Route.RouteOption, bool>.Enumerator enumerator = routeOptions.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<Route.RouteOption, bool> current = enumerator.Current;
					r.SetOption(current.Key, current.Value);
				}
			}
			r.SetOption2(Route.RouteOption2.CanCrossPublicLot, true);
			if (this.PlanToMailbox(r, minDistance, maxDistance))
			{
				if (doRoute)
				{
					RoutePlanResult planResult = r.PlanResult;
					if (planResult.Succeeded())
					{
						this.TryTeleportAndReplan(actor, r, maxRouteDistance);
						result = actor.DoRouteWithFollowers(r, followers);
						return result;
					}
				}
				result = r.PlanResult.Succeeded();
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
