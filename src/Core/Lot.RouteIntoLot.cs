/*
 * Runs a set of lot-level behaviours. Alarm chains make idle NPC residents empty the trash or
 * water plants. An entry point is chosen for routing a sim into the lot, falling back to the
 * mailbox or the whole lot. The file also keeps the list of the player's nearest neighbours and
 * answers venue-hours, fire and thumbnail queries. When ProductVersion.EP10 is absent it
 * dismantles houseboat lots and rehomes their families. Shared state includes the two alarm
 * handles, the cached entry point mBestRouteIntoLotLocation guarded by
 * BestRouteIntoLotLocationValidated, the static PlayerNeighbors list and the houseboat parent id
 * kept in mSavedData.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Elevator;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Alarm callback. It queues the chore for the first sim that is at home, teen or older,
		/// not selectable and idle, then schedules tomorrow's attempt. If no sim qualifies, it
		/// retries after kEmptyTrashTimerIncrease hours while that still lands inside the allowed
		/// window.
		/// </summary>
		private void EmptyTrash()
		{
			// No new alarm is added on this path, so the alarm chain ends here.
			if (AutonomyRestrictions.IsTotallyOffForAllSims)
			{
				return;
			}
			foreach (Sim sim in GetSims ())
			{
				if (sim.IsAtHome && sim.SimDescription.TeenOrAbove && !sim.IsSelectable && sim.InteractionQueue.IsInteractionQueueEmpty ())
				{
					MakeSimEmptyTrash (sim);
					// Tomorrow's alarm is set even when MakeSimEmptyTrash queued nothing, for
					// example on a commercial lot or a lot with no indoor trash can.
					UpdateEmptyTrashTimer (true);
					return;
				}
			}
			float currentHour = SimClock.Hours24;
			// For example, at hour 19.5 with an increase of 1 and an end time of 20, the retry
			// would fall at 20.5, past the window, so the next try moves to a random time
			// tomorrow.
			if (currentHour + kEmptyTrashTimerIncrease > kEmptyTrashEndTime)
			{
				UpdateEmptyTrashTimer (true);
				return;
			}
			this.mEmptyTrashTimer = AlarmManager.AddAlarm (kEmptyTrashTimerIncrease, TimeUnit.Hours, EmptyTrash, "Neighbor activity: emptying trash", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// The delay is a random hour in [kEmptyTrashBeginTime, kEmptyTrashEndTime] minus the
		/// current hour, plus 24 when add24 is set. Example: a random 9.0 at hour 15 gives 9 - 15 +
		/// 24 = 18 hours, which is 9:00 the next day.
		/// </summary>
		private void UpdateEmptyTrashTimer(bool add24)
		{
			DateAndTime dateAndTime = SimClock.CurrentTime ();
			float randomTime = RandomUtil.GetFloat (kEmptyTrashBeginTime, kEmptyTrashEndTime);
			float currentTime = dateAndTime.Hour;
			float timerIncrementInHours = randomTime - currentTime;
			if (add24)
			{
				timerIncrementInHours += 24f;
			}
			this.mEmptyTrashTimer = AlarmManager.AddAlarm (timerIncrementInHours, TimeUnit.Hours, EmptyTrash, "Neighbor activity: emptying trash", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Only non-commercial lots get the chore. One indoor trash can is picked at random, and
		/// AddAfterCheckingForDuplicates keeps the same interaction from being queued twice.
		/// </summary>
		private void MakeSimEmptyTrash(Sim sim)
		{
			if (LotType == LotType.Commercial)
			{
				return;
			}
			TrashcanIndoor[] array = GetObjects<TrashcanIndoor> ();
			if (array.Length > 0)
			{
				TrashcanIndoor randomObjectFromList = RandomUtil.GetRandomObjectFromList (array);
				InteractionInstance instance = TrashcanIndoor.EmptyTrash.FakeSingleton.CreateInstance (randomObjectFromList, sim, new InteractionPriority (InteractionPriorityLevel.NonCriticalNPCBehavior), false, false);
				sim.InteractionQueue.AddAfterCheckingForDuplicates (instance);
			}
		}

		/// <summary>
		/// Same scheduling pattern as EmptyTrash, except sims with the HatesOutdoors trait are
		/// never chosen.
		/// </summary>
		private void GardenOutside()
		{
			if (AutonomyRestrictions.IsTotallyOffForAllSims)
			{
				return;
			}
			foreach (Sim sim in GetSims ())
			{
				if (sim.IsAtHome && sim.SimDescription.TeenOrAbove && !sim.IsSelectable && sim.InteractionQueue.IsInteractionQueueEmpty () && !sim.TraitManager.HasElement (TraitNames.HatesOutdoors))
				{
					MakeSimGardenOutside (sim);
					UpdateGardenOutsideTimer (true);
					return;
				}
			}
			// The retry cut-off works as in EmptyTrash, measured against kGardenOutsideEndTime.
			float currentHour = SimClock.Hours24;
			if (currentHour + kGardenOutsideTimerIncrease > kGardenOutsideEndTime)
			{
				UpdateGardenOutsideTimer (true);
				return;
			}
			this.mGardenOutsideTimer = AlarmManager.AddAlarm (kGardenOutsideTimerIncrease, TimeUnit.Hours, GardenOutside, "Neighbor activity: gardening", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Computes the delay the same way as UpdateEmptyTrashTimer, using the gardening begin and
		/// end hours.
		/// </summary>
		private void UpdateGardenOutsideTimer(bool add24)
		{
			DateAndTime dateAndTime = SimClock.CurrentTime ();
			float randomTime = RandomUtil.GetFloat (kGardenOutsideBeginTime, kGardenOutsideEndTime);
			float currentTime = dateAndTime.Hour;
			float timerIncrementInHours = randomTime - currentTime;
			if (add24)
			{
				timerIncrementInHours += 24f;
			}
			this.mGardenOutsideTimer = AlarmManager.AddAlarm (timerIncrementInHours, TimeUnit.Hours, GardenOutside, "Neighbor activity: gardening", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Queues a watering interaction for the first plant that passes Plant.WaterTest for this
		/// sim. At most one plant is handled per call, and a lot with no such plant gets nothing.
		/// </summary>
		private void MakeSimGardenOutside(Sim sim)
		{
			if (LotType == LotType.Commercial)
			{
				return;
			}
			Plant[] objects = GetObjects<Plant> ();
			foreach (Plant plant in objects)
			{
				if (Plant.WaterTest (plant, sim))
				{
					InteractionInstance instance = Plant.WaterPlant.Singleton.CreateInstance (plant, sim, new InteractionPriority (InteractionPriorityLevel.NonCriticalNPCBehavior), true, false);
					sim.InteractionQueue.Add (instance);
					return;
				}
			}
		}

		/// <summary>
		/// Ranks floor levels. Any non-negative level beats a negative best, a lower non-negative
		/// level beats a higher one, and among negative levels the higher one wins. Traces: best
		/// -10 with level 2 gives true; best 2 with level 0 gives true; best 0 with level -1 gives
		/// false. Equal levels return false, so the first candidate found is kept.
		/// </summary>
		public bool IsBetterLocation(int bestLevel, int level)
		{
			if (level >= 0)
			{
				if (level < bestLevel || bestLevel < 0)
				{
					return true;
				}
			}
			else if (level > bestLevel)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks for an unlocked door whose rooms include one public and one non-public room, and
		/// keeps the best level by IsBetterLocation. The value -10 marks that nothing has been
		/// found yet, and null is returned when no door qualifies.
		/// </summary>
		public Door FindApartmentDoor()
		{
			int bestLevel = -10;
			Door bestDoor = null;
			foreach (Door door in GetObjects<Door> ())
			{
				bool connected = false;
				int[] rooms = door.GetRoomConnections ();
				foreach (int room1 in rooms)
				{
					foreach (int room2 in rooms)
					{
						if (room1 != room2 && IsRoomPublic (room1) != IsRoomPublic (room2) && !door.IsLocked)
						{
							connected = true;
							break;
						}
					}
					// Once a door is found to connect, scanning its rooms stops whether or not it
					// became the best, so each door is judged once.
					if (connected)
					{
						if (IsBetterLocation (bestLevel, door.Level))
						{
							bestDoor = door;
							bestLevel = door.Level;
							break;
						}
						else
						{
							break;
						}
					}
				}
			}

			return bestDoor;
		}

		/// <summary>
		/// Accepts an elevator door when its first routing slot lies in a non-public room and,
		/// unless skipLevelCheck is set, not on the lobby level. It records the door's position,
		/// room and level when they beat the current best. It returns true for any door that
		/// qualifies, even one that does not improve the best, and the upward walk uses that result
		/// to stop.
		/// </summary>
		private bool PrivateBetterElevatorDoorTestCheck(ElevatorDoors elevatorDoor, ref int bestRoom, ref int bestLevel, bool skipLevelCheck, int lobbyLevel)
		{
			Vector3 vector = elevatorDoor.GetSlotPosition(Slot.RoutingSlot_0);
			LotLocation lotLocation = default(LotLocation);
			World.GetLotLocation(vector, ref lotLocation);
			if (!IsRoomPublic(lotLocation.mRoom) && !(lotLocation.mLevel == lobbyLevel && !skipLevelCheck))
			{
				if (IsBetterLocation(bestLevel, lotLocation.mLevel))
				{
					this.mBestRouteIntoLotLocation = vector;
					bestRoom = lotLocation.mRoom;
					bestLevel = lotLocation.mLevel;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries to route r into the lot in stages: the cached entry point, a search run once over
		/// portals and then elevators, the front door, the mailbox, and finally the whole lot if
		/// planToLotAsFallback is set. Each stage that succeeds returns at once.
		/// </summary>
		public void PlanRouteIntoLot(Route r, bool planToLotAsFallback, Sim actor)
		{
			// The cached point is reused only after a search has run. The route is held to the
			// room at that point, within a 1 to 3 radius.
			if (BestRouteIntoLotLocationValidated && this.mBestRouteIntoLotLocation != Vector3.Invalid)
			{
				r.PlanToPointRadialRange (this.mBestRouteIntoLotLocation, 1f, 3f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.Straight, LotId, new int[]
				                                                                                                                                                                 {
					World.GetRoomId (this.mBestRouteIntoLotLocation)
				});
				RoutePlanResult planResult = r.PlanResult;
				if (planResult.Succeeded ())
				{
					return;
				}
			}

			// After the first search, later calls whose cached route failed skip straight to the
			// mailbox. The cached point is kept, so it is tried again on the next call.
			if (!BestRouteIntoLotLocationValidated)
			{
				// The flag is set before searching, so even a fruitless search is not repeated;
				// later calls see an Invalid point and go to the mailbox.
				BestRouteIntoLotLocationValidated = true;
				this.mBestRouteIntoLotLocation = Vector3.Invalid;
				if (HasVirtualResidentialSlots)
				{
					BuildableShell[] buildableShells = BuildableShells;
					bool skipLevelCheck = true;
					int lobbyLevel = 0;
					// The lobby level comes from the first buildable shell. With no shells,
					// skipLevelCheck stays true and elevator doors on any level may qualify.
					if (buildableShells.Length != 0)
					{
						skipLevelCheck = false;
						lobbyLevel = buildableShells[0].Level;
					}
					int bestRoom = 0;
					int bestLevel = -10;
					foreach (IPortalConnectionObject portalObject in GetObjects<IPortalConnectionObject> ())
					{
						// Elevator parts are left to the dedicated elevator walk further down.
						if (!(portalObject is ElevatorDoors) && !(portalObject is ElevatorInterior))
						{
							bool connected = false;
							int[] rooms = portalObject.GetRoomConnections ();
							foreach (int room1 in rooms)
							{
								foreach (int room2 in rooms)
								{
									// A portal counts only when this actor may pass between a
									// public room and a non-public room.
									if (room1 != room2 && IsRoomPublic (room1) != IsRoomPublic (room2) && portalObject.IsAllowedThrough (room1, room2, actor) == PortalRestriction.None)
									{
										connected = true;
										break;
									}
								}
								if (connected)
								{
									break;
								}
							}
							if (connected)
							{
								// For every ordered pair of distinct openings, the opening on the
								// non-public side becomes the candidate when the two sides differ
								// in LotLocationIsPublicResidential.
								Vector3[] portalOpenings = portalObject.GetPortalOpenings ();
								foreach (Vector3 vecA in portalOpenings)
								{
									foreach (Vector3 vecB in portalOpenings)
									{
										if (vecA != vecB)
										{
											LotLocation lotA = default(LotLocation);
											World.GetLotLocation (vecA, ref lotA);
											LotLocation lotB = default(LotLocation);
											World.GetLotLocation (vecB, ref lotB);
											bool isAPublicResidentialLocation = LotLocationIsPublicResidential (lotA);
											bool isBPublicResidentialLocation = LotLocationIsPublicResidential (lotB);
											if (isAPublicResidentialLocation != isBPublicResidentialLocation)
											{
												if (isAPublicResidentialLocation)
												{
													if (IsBetterLocation (bestLevel, lotB.mLevel))
													{
														this.mBestRouteIntoLotLocation = vecB;
														bestRoom = lotB.mRoom;
														bestLevel = lotB.mLevel;
													}
												}
												else if (isBPublicResidentialLocation && IsBetterLocation (bestLevel, lotA.mLevel))
												{
													this.mBestRouteIntoLotLocation = vecA;
													bestRoom = lotA.mRoom;
													bestLevel = lotA.mLevel;
												}
											}
										}
									}
								}
							}
						}
					}
					// Elevators are searched only when no ordinary portal gave a point, and only
					// when the lot has more than one elevator door.
					if (this.mBestRouteIntoLotLocation == Vector3.Invalid)
					{
						ElevatorDoors[] objects = GetObjects<ElevatorDoors> ();
						if (objects.Length > 1)
						{
							List<ElevatorDoors> list = new List<ElevatorDoors> ();
							foreach (ElevatorDoors elevatorDoor in objects)
							{
								// The visited list stops shafts reached from several lobby doors
								// from being walked twice, and it ends a walk that loops back on
								// itself.
								if (!list.Contains (elevatorDoor))
								{
									short roomId = World.GetRoomId (elevatorDoor.GetSlotPosition (Slot.RoutingSlot_0));
									// Walks start only from doors whose routing slot is in a
									// public room. Each walk goes up the chain of elevator
									// interiors first, then down.
									if (IsRoomPublic (roomId))
									{
										list.Add (elevatorDoor);
										ElevatorDoors elevatorDoors = elevatorDoor;
										while (elevatorDoors.InteriorObj.ElevatorInteriorAbove != null)
										{
											elevatorDoors = elevatorDoors.InteriorObj.ElevatorInteriorAbove.DoorsObj;
											if (list.Contains (elevatorDoors))
											{
												break;
											}
											list.Add (elevatorDoors);
											// The upward walk stops at the first qualifying door.
											// It also stops once a non-negative best exists and
											// this door is higher, because a higher level can
											// never beat it. When that first test is true, the
											// check is not called for this door.
											if ((this.mBestRouteIntoLotLocation != Vector3.Invalid && elevatorDoors.Level > bestLevel && bestLevel >= 0) || PrivateBetterElevatorDoorTestCheck (elevatorDoors, ref bestRoom, ref bestLevel, skipLevelCheck, lobbyLevel))
											{
												break;
											}
										}
										elevatorDoors = elevatorDoor;
										while (elevatorDoors.InteriorObj.ElevatorInteriorBelow != null)
										{
											elevatorDoors = elevatorDoors.InteriorObj.ElevatorInteriorBelow.DoorsObj;
											if (list.Contains (elevatorDoors))
											{
												break;
											}
											list.Add (elevatorDoors);
											// The downward walk keeps checking every lower door.
											// It stops only on reaching a basement while a
											// non-negative best exists, since a negative level
											// cannot win then.
											if (this.mBestRouteIntoLotLocation != Vector3.Invalid && elevatorDoors.Level < 0 && bestLevel >= 0)
											{
												break;
											}
											PrivateBetterElevatorDoorTestCheck (elevatorDoors, ref bestRoom, ref bestLevel, skipLevelCheck, lobbyLevel);
										}
									}
								}
							}
						}
					}
					// Routes to the found point, restricted to its room. On failure the point is
					// reset to Invalid, so the front-door stage runs and later calls skip the
					// cached attempt.
					if (this.mBestRouteIntoLotLocation != Vector3.Invalid)
					{
						r.PlanToPointRadialRange (this.mBestRouteIntoLotLocation, 1f, 3f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.Straight, LotId, new int[]
						                                                                                                                                                                 {
							bestRoom
						});
						RoutePlanResult planResult = r.PlanResult;
						if (planResult.Succeeded ())
						{
							return;
						}
						this.mBestRouteIntoLotLocation = Vector3.Invalid;
					}
				}
				// Uses the first routing slot of the front door whose room is not outside. Only
				// that one slot is tried, with radius 2.
				Door door = FindFrontDoor ();
				if (door != null)
				{
					Slot[] routingSlots = door.GetRoutingSlots ();
					foreach (Slot slot in routingSlots)
					{
						Vector3 slotPosition = door.GetSlotPosition (slot);
						LotLocation lotLocation = default(LotLocation);
						World.GetLotLocation (slotPosition, ref lotLocation);
						if (!LotManager.RoomIdIsOutside (lotLocation.mRoom))
						{
							this.mBestRouteIntoLotLocation = slotPosition;
							r.PlanToPointRadius (this.mBestRouteIntoLotLocation, 2f, RouteOrientationPreference.Straight, LotId, new int[]
							                                                                                                   {
								lotLocation.mRoom
							});
							RoutePlanResult planResult = r.PlanResult;
							if (planResult.Succeeded ())
							{
								return;
							}
							this.mBestRouteIntoLotLocation = Vector3.Invalid;
							break;
						}
					}
				}
			}
			// Clears the room restrictions left by earlier stages before routing to the mailbox.
			r.SetValidRooms (LotId, null);
			{
				RouteDistancePreference mailboxRoutingPreference = RouteDistancePreference.PreferFarthestFromRouteOrigin;
				float[] mailboxRoutingDistances = new float[]
				                                  {
					kMailboxRouteMin,
					kMailboxRouteMax
				};
				// Non-horses prefer points farthest from their start within the mailbox range.
				// Horses prefer points nearest the destination and use the horse-specific range.
				if (actor.IsHorse)
				{
					mailboxRoutingPreference = RouteDistancePreference.PreferNearestToRouteDestination;
					mailboxRoutingDistances [0] = kMailboxHorseRouteMin;
					mailboxRoutingDistances [1] = kMailboxHorseRouteMax;
				}
				PlanToMailbox (r, mailboxRoutingDistances [0], mailboxRoutingDistances [1], mailboxRoutingPreference);
				// When the mailbox route fails and no fallback was requested, r is left holding
				// the failed mailbox plan.
				if (planToLotAsFallback)
				{
					if (!r.PlanResult.Succeeded ())
					{
						r.SetValidRooms (LotId, null);
						PlanToLotEx (r);
						return;
					}
				}
			}
		}

		/// <summary>
		/// The answer reflects PlayerNeighbors as last filled by UpdatePlayerNeighbors.
		/// </summary>
		public bool IsNeighborOfPlayer()
		{
			return PlayerNeighbors.Contains (LotId);
		}

		/// <summary>
		/// When there is no active sim or it has no home lot, the method returns and
		/// PlayerNeighbors is left unchanged, not cleared. Otherwise every other lot with a
		/// non-empty household is sorted in NearbyLot order, and the first
		/// kNumPlayerNeighborHouseholds lot ids are kept.
		/// </summary>
		public static void UpdatePlayerNeighbors()
		{
			Lot lot = null;
			if (Sim.ActiveActor != null)
			{
				lot = Sim.ActiveActor.LotHome;
			}
			if (lot != null)
			{
				PlayerNeighbors.Clear ();
				List<NearbyLot> lotsToFilter = new List<NearbyLot> ();
				foreach (Lot nextLot in LotManager.AllLots)
				{
					// The casts to object make this a reference comparison, bypassing any
					// overloaded operator on Lot.
					if ((object)nextLot != (object)lot && nextLot.Household != null && nextLot.Household.NumMembers > 0)
					{
						float distance = nextLot.GetDistanceToObject (lot);
						NearbyLot nearbyLot = new NearbyLot (nextLot, distance);
						lotsToFilter.Add (nearbyLot);
					}
				}
				lotsToFilter.Sort ();
				for (int i = 0; i < lotsToFilter.Count && i < kNumPlayerNeighborHouseholds; i++)
				{
					Lot.PlayerNeighbors.Add (lotsToFilter [i].Lot.LotId);
				}
			}
		}

		/// <summary>
		/// Residential lots get the fixed ringbell icon. Community lots get their venue tuning
		/// icon, or the gohere PNG when the tuning is missing or its key is invalid. Any other lot
		/// gets a default key.
		/// </summary>
		public override ThumbnailKey GetThumbnailKey()
		{
			if (IsResidentialLot)
			{
				ulong groupId = ResourceUtils.HashString64 ("hud_interactions_ringbell");
				return new ThumbnailKey (new ResourceKey (groupId, 796721156u, 0u), ThumbnailSize.Large);
			}
			if (IsCommunityLot)
			{
				MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning (GetMetaAutonomyVenueType ());
				if (tuning != null && tuning.IconKey != ResourceKey.kInvalidResourceKey)
				{
					return new ThumbnailKey (tuning.IconKey, ThumbnailSize.Large);
				}
				return new ThumbnailKey (ResourceKey.CreatePNGKey ("hud_interactions_gohere", 0u), ThumbnailSize.Large);
			}
			return default(ThumbnailKey);
		}

		public bool IsMeteorFallingOnLot()
		{
			Meteor[] meteorList = Queries.GetObjects<Meteor> (this);
			if (meteorList.Length > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reports fire either from the lot's fire manager or from any sim on the lot who is on
		/// fire.
		/// </summary>
		public bool IsFireOnLot()
		{
			if (FireManager != null && !FireManager.NoFire)
			{
				return true;
			}
			foreach (Sim sim in mSims)
			{
				if (FirefighterSituation.IsSimOnFire (sim))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears fires through FireManager and also puts out each burning sim on the lot.
		/// </summary>
		internal void RemoveAllFires()
		{
			FireManager.RemoveAllFires ();
			foreach (Sim sim in mSims)
			{
				FirefighterSituation.PutFireOnSimOut (sim);
			}
		}

		/// <summary>
		/// Non-community lots get an empty string. Extended bartending hours are tried first, then
		/// the venue tuning. Festival lots other than construction festivals fall back to the
		/// festival hours string. Otherwise an empty string is returned.
		/// </summary>
		public string GetHoursOfOperation()
		{
			if (!IsCommunityLot)
			{
				return string.Empty;
			}
			float num = 0f;
			float num2 = 0f;
			MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning (GetMetaAutonomyVenueType ());
			if (Bartending.TryGetHoursOfOperationExtended (this, ref num, ref num2) || (tuning != null && tuning.TryGetHoursOfOperation (ref num, ref num2)))
			{
				string localizationKey = "VenueTooltip";
				return Localization.LocalizeString ("Gameplay/Skills/Bartending:" + localizationKey, new object[]
				                                                                                    {
					num,
					num2
				});
			}
			if (GetMetaAutonomyType == MetaAutonomyType.FestivalLot && GetMetaAutonomyVenueType () != MetaAutonomyVenueType.ConstructionFestival && tuning.HasHours ())
			{
				return Localization.LocalizeString ("Gameplay/Lots/FestivalLot:HoursString", new object[]
				                                                                             {
					tuning.HourOpen,
					tuning.HourClose
				});
			}
			return string.Empty;
		}

		/// <summary>
		/// Uses the same source order as the string overload. It returns false when neither
		/// bartending nor tuning supplies hours.
		/// </summary>
		public bool GetHoursOfOperation(ref float openHour, ref float closingHour)
		{
			MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning (GetMetaAutonomyVenueType ());
			return Bartending.TryGetHoursOfOperationExtended (this, ref openHour, ref closingHour) || (tuning != null && tuning.TryGetHoursOfOperation (ref openHour, ref closingHour));
		}

		public bool IsOpenVenue()
		{
			return IsOpenVenue (SimClock.HoursPassedOfDay);
		}

		/// <summary>
		/// A community lot with no known hours counts as open. A nightclub is open only if a gig is
		/// scheduled today and its start is at most Gig.kHoursBeforeGigToPullAudience hours away.
		/// </summary>
		public bool IsOpenVenue(float currentTime)
		{
			if (!IsCommunityLot)
			{
				return false;
			}
			float openHour = 0f;
			float closingHour = 0f;
			if (GetHoursOfOperation (ref openHour, ref closingHour) && !SimClock.IsTimeBetweenTimes (currentTime, openHour, closingHour))
			{
				return false;
			}
			if (CommercialLotSubType == CommercialLotSubType.SubType_NightClub)
			{
				Gig scheduledGigForToday = GetScheduledGigForToday ();
				return scheduledGigForToday != null && SimClock.HoursUntil (scheduledGigForToday.StartTime) <= Gig.kHoursBeforeGigToPullAudience;
			}
			return true;
		}

		/// <summary>
		/// Removes destroyed sims in place. The index advances only when an entry is kept, so two
		/// destroyed sims in a row are both removed. A null list is ignored.
		/// </summary>
		public static void ValidateFollowers(List<Sim> followers)
		{
			if (followers != null)
			{
				int idx = 0;
				while (idx < followers.Count)
				{
					if (followers [idx].HasBeenDestroyed)
					{
						followers.RemoveAt (idx);
					}
					else
					{
						idx++;
					}
				}
			}
		}

		/// <summary>
		/// Lot ids that LotManager does not know are ignored.
		/// </summary>
		private static void UpdatePresetLevel(ulong lotId, int level)
		{
			Lot lot = LotManager.GetLot (lotId);
			if (lot != null)
			{
				lot.SetDisplayLevel (level);
			}
		}

		/// <summary>
		/// Runs only when ProductVersion.EP10 is not installed. Each houseboat lot is unparented,
		/// its household moved out or rehomed, the ids of its sims recorded, a zero-delay alarm
		/// queued, and the lot deleted. The loop walks a copy, not LotManager.Lots itself, while
		/// lots are deleted.
		/// </summary>
		public static void UpdateHouseboats()
		{
			if (!GameUtils.IsInstalled (ProductVersion.EP10))
			{
				List<Lot> allLots = new List<Lot> (LotManager.Lots);
				foreach (Lot l in allLots)
				{
					if (l.IsHouseboatLot ())
					{
						l.UnparentFromHouseboat ();
						Household household = l.Household;
						// The household is read before the lot is deleted. It may be null; the
						// sims on the lot are still reset by the alarm below.
						MoveOrEvictHouse (household);
						Lot.HouseboatUninstallHelper alarmData = new Lot.HouseboatUninstallHelper ();
						alarmData.Sims = new List<ulong> ();
						// Sim ids are collected before World.DeleteHouseboatLot removes the lot,
						// so the alarm can still find them.
						foreach (Sim s in l.GetSims ())
						{
							alarmData.Sims.Add (s.SimDescription.SimDescriptionId);
						}
						alarmData.HouseholdId = (household != null) ? household.HouseholdId : 0;
						// The alarm is owned by the household and fires after zero seconds,
						// running DoHouseboatUninstallBehavior with the captured ids and household
						// id; the id is 0 when there is no household.
						AlarmHandle alarmHandle = AlarmManager.Global.AddAlarm (0f, TimeUnit.Seconds, alarmData.DoHouseboatUninstallBehavior, "DoHouseboatUninstallBehavior", AlarmType.AlwaysPersisted, household);
						AlarmManager.Global.AlarmWillYield (alarmHandle);
						World.DeleteHouseboatLot (l.LotId);
					}
				}
			}
		}

		/// <summary>
		/// An inactive household is only moved out. An active one moves to an empty residential lot
		/// ranked by object count through LotComparator, taking the first entry after sorting. With
		/// no empty lot, it takes the lot of the household ranked last by friendship score. The
		/// displaced household is moved out, and a notification is shown.
		/// </summary>
		private static void MoveOrEvictHouse(Household house)
		{
			if (house == null)
			{
				return;
			}
			house.MoveOut ();
			if (!house.IsActive)
			{
				return;
			}
			List<Lot> noHouseholdLots = new List<Lot> ();
			List<Lot> householdLots = new List<Lot> ();
			foreach (Lot l in LotManager.AllLotsWithoutCommonExceptions)
			{
				if (l.IsResidentialLot)
				{
					if (l.Household == null)
					{
						noHouseholdLots.Add (l);
					}
					else
					{
						householdLots.Add (l);
					}
				}
			}
			if (noHouseholdLots.Count > 0)
			{
				List<Lot.LotComparator> layoutComplexity = new List<Lot.LotComparator> (noHouseholdLots.Count);
				foreach (Lot l2 in noHouseholdLots)
				{
					Lot.LotComparator lotComparator = new Lot.LotComparator (l2, Queries.CountObjects<IGameObject> (l2));
					layoutComplexity.Add (lotComparator);
				}
				layoutComplexity.Sort ();
				Lot lot = layoutComplexity [0].mLot;
				lot.MoveIn (house);
				Simulator.AddObject (new OneShotFunctionWithParams (Lot.NotifyHouseboatUninstall, "Ui/Tooltip/GameEntry/HouseboatSave:FamilyMoved"));
				return;
			}
			if (householdLots.Count > 0)
			{
				List<Lot.LotComparator> friendCounts = new List<Lot.LotComparator> (householdLots.Count);
				foreach (Lot l3 in householdLots)
				{
					// The score counts every pair of members, one from each household, who are
					// friends or romantic. Example: 2 members against 3, with 2 such pairs, scores
					// 2.
					uint score = 0u;
					foreach (SimDescription homeSim in house.AllSimDescriptions)
					{
						foreach (SimDescription sim in l3.Household.AllSimDescriptions)
						{
							Relationship rel = Relationship.Get (homeSim, sim, false);
							if (rel != null)
							{
								if (rel.AreFriendsOrRomantic ())
								{
									score += 1u;
								}
							}
						}
					}
					Lot.LotComparator lotComparator2 = new Lot.LotComparator (l3, score);
					friendCounts.Add (lotComparator2);
				}
				friendCounts.Sort ();
				Lot lot2 = friendCounts [friendCounts.Count - 1].mLot;
				lot2.MoveOut (lot2.Household);
				lot2.MoveIn (house);
				Simulator.AddObject (new OneShotFunctionWithParams (Lot.NotifyHouseboatUninstall, "Ui/Tooltip/GameEntry/HouseboatSave:FamilyMoved"));
			}
		}

		/// <summary>
		/// The parameter is a localization key. A non-string argument turns into null through the
		/// as cast.
		/// </summary>
		private static void NotifyHouseboatUninstall(object param)
		{
			string message = Localization.LocalizeString (false, param as string, new object[0]);
			StyledNotification.Format format = new StyledNotification.Format (message, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show (format);
		}

		/// <summary>
		/// On a non-houseboat lot every jig is destroyed and null is returned. Otherwise the first
		/// jig is kept and the rest destroyed, or a new jig is created out of world. The jig is
		/// then placed at HouseboatJig.kLotPosition and kLotForward mapped through the inverse
		/// world-to-lot transform, hidden from rendering and added to the world. Only a newly
		/// created jig is returned.
		/// </summary>
		private IGameObject EnsureHouseboatJigOnLot(bool isHouseboatLot)
		{
			HouseboatJig[] objects = GetObjects<HouseboatJig> ();
			if (!isHouseboatLot)
			{
				foreach (HouseboatJig jig in objects)
				{
					jig.Destroy ();
				}
				return null;
			}
			bool isNewJig = false;
			IGameObject result;
			if (objects.Length > 0)
			{
				result = objects [0];
				for (int i = 1; i < objects.Length; i++)
				{
					objects [i].Destroy ();
				}
			}
			else
			{
				result = GlobalFunctions.CreateObjectOutOfWorld ("houseboatPortal_jig", ProductVersion.EP10);
				isNewJig = true;
			}
			Vector3 position = WorldToLotTransform.InverseTransformPoint (HouseboatJig.kLotPosition);
			Vector3 forward = WorldToLotTransform.InverseTransformVector (HouseboatJig.kLotForward);
			result.SetPosition (position);
			result.SetForward (forward);
			result.SetHiddenFlags (HiddenFlags.DisableRendering);
			result.AddToWorld ();
			if (isNewJig)
			{
				return result;
			}
			return null;
		}

		public HouseboatJig GetHouseboatJig()
		{
			HouseboatJig[] objects = GetObjects<HouseboatJig> ();
			if (objects.Length > 0)
			{
				return objects [0];
			}
			return null;
		}

		public bool IsHouseboatLot()
		{
			return this.mbIsEP10HouseboatLot;
		}

		/// <summary>
		/// InvalidObjectGuid in mSavedData.mHouseboatParent means the lot has no houseboat parent.
		/// </summary>
		public bool IsParentedToHouseboat()
		{
			return this.mSavedData.mHouseboatParent != ObjectGuid.InvalidObjectGuid;
		}

		/// <summary>
		/// Stores the parent id, tells the world to attach the lot, and then recomputes the cached
		/// cost, which may depend on the parent.
		/// </summary>
		public void ParentToHouseboat(Houseboat houseboat)
		{
			this.mSavedData.mHouseboatParent = houseboat.ObjectId;
			World.ParentLotToHouseboat (LotId, this.mSavedData.mHouseboatParent);
			UpdateCachedCost ();
		}

		public void UnparentFromHouseboat()
		{
			this.mSavedData.mHouseboatParent = ObjectGuid.InvalidObjectGuid;
			World.ParentLotToHouseboat (LotId, ObjectGuid.InvalidObjectGuid);
			UpdateCachedCost ();
		}

		public Houseboat GetHouseboat()
		{
			if (this.mSavedData.mHouseboatParent == ObjectGuid.InvalidObjectGuid)
			{
				return null;
			}
			return GameObject.GetObject<Houseboat> (this.mSavedData.mHouseboatParent);
		}

		public ObjectGuid GetHouseboatObjectGuid()
		{
			return this.mSavedData.mHouseboatParent;
		}

		/// <summary>
		/// Returns -1 cast to HouseboatSize when no houseboat is attached.
		/// </summary>
		public HouseboatSize GetHouseboatSize()
		{
			Houseboat houseboat = GetHouseboat ();
			if (houseboat != null)
			{
				return houseboat.Size;
			}
			return unchecked((HouseboatSize)(-1));
		}

		/// <summary>
		/// Only port lots have a gangway, and the first one found is returned.
		/// </summary>
		public Gangway GetGangway()
		{
			if (!IsPortLot ())
			{
				return null;
			}
			Gangway[] objects = GetObjects<Gangway> ();
			return (objects.Length == 0) ? null : objects [0];
		}

		/// <summary>
		/// Returns null when the lot has no gangway or the gangway has no houseboat.
		/// </summary>
		public Houseboat GetPortHouseboat()
		{
			Gangway gangway = GetGangway ();
			return (gangway == null) ? null : gangway.GetHouseboat ();
		}
	}
}
