/*
 * Decides whether a sim may visit a lot, and handles the related host detection and door approach.
 * It also tracks privacy situations and room restrictions that limit where sims can path, and
 * moves the lot's camera display level up and down. Privacy situations subscribe to the
 * PortalPathPlan event, and mOnPortalPathPlanHandler serves two roles: it is the event's delegate
 * chain and it is the list that is searched for PrivacySituation targets when doors, portals and
 * rooms are queried. mDisplayLevelInfo is a cached snapshot of the engine's display levels,
 * refreshed by UpdateDisplayLevelInfo. Some methods read it without refreshing, so the refresh
 * order matters. World-builder markers fill the public, hidden and skipped-level lists in
 * mSavedData, which the room and camera queries consult.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.RealEstate;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Returns true if sim a may visit target. On some refusals it stores a tooltip in
		/// greyedOutTooltipCallback, and on others it returns false silently. Every tooltip is a
		/// lambda, so its text is built only when the UI invokes it, from the state at that moment.
		/// </summary>
		public bool CommonVisitTest(Sim a, Lot target, bool isAutonomous, bool shouldTestTimeOfLastVisit, ulong simFinderActorID, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A selectable sim acting autonomously needs the High autonomy restriction level;
			// player-issued visits skip this check.
			if (isAutonomous && a.IsSelectable)
			{
				if (AutonomyRestrictions.GetLevel(a.IsHuman) < AutonomyLevel.High)
				{
					return false;
				}
			}
			if (shouldTestTimeOfLastVisit)
			{
				// A zero LastAutonomousVisitDate skips the recency check and the houseboat check
				// that follows. Otherwise fewer than AutonomousVisitFrequencyInDays days since
				// that visit refuses the visit.
				if (isAutonomous && a.LastAutonomousVisitDate.Ticks != 0L)
				{
					float daysSinceAutonomousVisit = SimClock.ElapsedTime(TimeUnit.Days, a.LastAutonomousVisitDate);
					if (daysSinceAutonomousVisit < Lot.AutonomousVisitFrequencyInDays)
					{
						return false;
					}
					// Inside this branch an undocked houseboat lot is refused, so the docking rule
					// applies only to autonomous visits that test recency.
					if (target.IsHouseboatLot())
					{
						Houseboat houseboat = target.GetHouseboat();
						if (houseboat != null && houseboat.CurrentStatus != Houseboat.Status.Docked)
						{
							return false;
						}
					}
				}
			}
			// Community lots and the visitor's own residential lot are refused before any tooltip
			// is set.
			if (target.IsCommunityLot)
			{
				return false;
			}
			if (target.IsResidentialOwnedBy(a))
			{
				return false;
			}
			// A callbox is only searched for on residential lots. A non-null callbox lets an
			// unoccupied lot pass the next check and bypasses the occupancy checks further down.
			Callbox callbox = null;
			if (target.IsResidentialLot)
			{
				callbox = target.FindCallbox();
			}
			// For an unoccupied lot with no callbox, the tooltip tells apart a vacation lot that
			// a's household owns in the current world from an empty lot.
			if (target == null || target.Household == null)
			{
				if (callbox == null)
				{
					if (RealEstateManager.IsVacationLotOwned(a.Household, GameUtils.GetCurrentWorld(), target.LotId))
					{
						greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("OwnedVacationLot", new object[0]));
					}
					else
					{
						greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("NoOneLivesHere", new object[]
						{
							a
						}));
					}
					return false;
				}
			}
			NpcParty npcParty = NpcParty.TryGetNpcPartyOnLot(target);
			// A celebrity lot is private unless an NPC party is running on it or
			// CanVisitCelebrityLot allows a.
			if (target.IsCelebrityLot && npcParty == null && !target.CanVisitCelebrityLot(a))
			{
				greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("PrivateCelebrityLot", new object[0]));
				return false;
			}
			// The too-late-to-visit rule only applies when simFinderActorID is zero; a nonzero id
			// skips it.
			if (simFinderActorID == 0uL && VisitSituation.IsTooLateToVisit())
			{
				greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("TooLateToVisit", new object[]
				{
					a
				}));
				return false;
			}
			// The guest list applies only when the party is visible to the player.
			if (npcParty != null && npcParty.IsVisibleToPlayer() && npcParty.IsSimBanned(a))
			{
				greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("NotOnGuestList", new object[]
				{
					a
				}));
				return false;
			}
			// A sim with a job at this lot skips every occupancy check in this block.
			if (a.Occupation == null || !a.Occupation.HasJobAtLot(target))
			{
				if (callbox == null)
				{
					// No sims on the lot. The tooltip finds the household member a knows best and
					// names where that member is, picking the text from the kind of lot they are
					// on. It falls back to "NobodyHome" when there is no household or no known
					// member.
					if (target.GetSimsCount() == 0)
					{
						greyedOutTooltipCallback = delegate
						{
							if (target.Household != null)
							{
								Sim sim = a.SocialComponent.FindSimIKnowBest(target.Household.Sims);
								if (sim != null)
								{
									if (sim.LotCurrent.IsPark)
									{
										return Lot.CommonTestLocalizeString("OwnerAtPark", new object[]
										{
											sim
										});
									}
									Lot.MetaAutonomyType getMetaAutonomyType = sim.LotCurrent.GetMetaAutonomyType;
									switch (getMetaAutonomyType)
									{
										case Lot.MetaAutonomyType.ArtGallery:
											return Lot.CommonTestLocalizeString("OwnerAtArtGallery", new object[]
											{
												sim
											});
										case Lot.MetaAutonomyType.BeachVenue:
											return Lot.CommonTestLocalizeString("OwnerAtBeach", new object[]
											{
												sim
											});
										case Lot.MetaAutonomyType.Pool:
											return Lot.CommonTestLocalizeString("OwnerAtPool", new object[]
											{
												sim
											});
										default:
											if (getMetaAutonomyType == Lot.MetaAutonomyType.Library)
											{
												return Lot.CommonTestLocalizeString("OwnerAtLibrary", new object[]
												{
													sim
												});
											}
											if (getMetaAutonomyType == Lot.MetaAutonomyType.Graveyard)
											{
												return Lot.CommonTestLocalizeString("OwnerAtGraveyard", new object[]
												{
													sim
												});
											}
											return Lot.CommonTestLocalizeString("OwnerOutSomewhere", new object[]
											{
												sim
											});
									}
								}
							}
							return Lot.CommonTestLocalizeString("NobodyHome", new object[]
							{
								a
							});
						};
						return false;
					}
					// One pass over the lot's sims records whether any resident is at home and
					// whether any resident is a child.
					IEnumerable<Sim> sims = target.GetSims();
					bool someoneAtHome = false;
					bool childLivesHere = false;
					foreach (Sim resident in sims)
					{
						if (resident.IsAtHome)
						{
							someoneAtHome = true;
						}
						if (resident.SimDescription.Age == CASAgeGenderFlags.Child)
						{
							childLivesHere = true;
						}
					}
					if (!someoneAtHome)
					{
						greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("NobodyHome", new object[]
						{
							a
						}));
						return false;
					}
					// A child may visit a lot with no child residents only when the player orders
					// it; an autonomous child visit is refused with a tooltip.
					if (a.SimDescription.Age == CASAgeGenderFlags.Child && !childLivesHere)
					{
						if (isAutonomous)
						{
							greyedOutTooltipCallback = (() => Lot.CommonTestLocalizeString("NoChildrenLiveHere", new object[]
							{
								a
							}));
							return false;
						}
					}
				}
			}
			// A sim already inside the target lot is refused unless that lot is its
			// VirtualLotHome.
			if (a.LotCurrent == target && !a.IsOutside)
			{
				if (a.VirtualLotHome != a.LotCurrent)
				{
					return false;
				}
			}
			if (isAutonomous && a.IsNeighborOfPlayerWhoIsLastOneAtHome)
			{
				return false;
			}
			// Any visit to someone within the last day blocks autonomous visits; player-directed
			// visits pass. A zero LastVisitedSomeone skips this check.
			if (shouldTestTimeOfLastVisit)
			{
				if (a.LastVisitedSomeone.Ticks != 0L)
				{
					float daysSinceLastVisit = SimClock.ElapsedTime(TimeUnit.Days, a.LastVisitedSomeone);
					if (daysSinceLastVisit < 1f)
					{
						if (isAutonomous)
						{
							return false;
						}
					}
				}
			}
			if (a.LotHome == target)
			{
				return false;
			}
			// An autonomous NPC celebrity visiting the active household needs at least one
			// household member on the lot whom CelebrityManager allows it to socialize with.
			if (isAutonomous && a.IsNPC && a.SimDescription.IsCelebrity)
			{
				Household household = target.Household;
				if (household != null && household.IsActive)
				{
					bool canSocializeWithHost = false;
					foreach (Sim member in household.Sims)
					{
						if (member.LotCurrent == target && CelebrityManager.CanSocialize(member, a))
						{
							canSocializeWithHost = true;
							break;
						}
					}
					if (!canSocializeWithHost)
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Returns a household member who is at home and outdoors, for the route to stop at, or
		/// null. If a visit situation involving this guest is already in its host-outside state,
		/// null is returned so no second host is picked.
		/// </summary>
		public Sim CheckForHostWhenVisiting(Sim actor, Lot lotTarget, Route r, RouteEvent re)
		{
			VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
			if (visitSituation != null && visitSituation.IsInStateHostOutside())
			{
				return null;
			}
			Sim sim = null;
			// The host search only runs once the actor is on lotTarget and that lot has a
			// household; the first matching member wins.
			if (actor.LotCurrent == lotTarget && actor.LotCurrent.Household != null)
			{
				foreach (Sim current in actor.LotCurrent.Household.Sims)
				{
					if (current.IsAtHome && current.IsOutside)
					{
						sim = current;
						break;
					}
				}
			}
			// When a host is found, the route's current action is stopped so the actor halts to
			// greet them.
			if (sim != null && r != null)
			{
				r.Stop(StopMode.CurrentAction);
			}
			return sim;
		}
		/// <summary>
		/// Routes the actor to a spot between the minimum and maximum stand-back distances from
		/// lotTarget's front door. The actor then turns to face the door whenever a door was found,
		/// even if routing reported failure. The result is the routing result.
		/// </summary>
		public bool MoveAwayFromDoor(Sim actor, Lot lotTarget)
		{
			Door door = null;
			Route route = null;
			bool result = lotTarget.RouteToFrontDoor(actor, Sim.MinStandBackFromDoorDistance, Sim.MaxStandBackFromDoorDistance, ref door, true, ref route, true);
			if (door != null)
			{
				actor.RouteTurnToFace(door.Position);
			}
			return result;
		}
		/// <summary>
		/// True when some other sim on this residential lot has, at the head of its queue, a
		/// cooking interaction preparing a group serving. Non-residential lots always give false,
		/// and destroyed sims are ignored.
		/// </summary>
		public bool IsAnotherSimPreparingFood(Sim sim)
		{
			if (!this.IsResidentialLot)
			{
				return false;
			}
			IEnumerable<Sim> sims = this.GetSims();
			if (sims != null)
			{
				foreach (Sim current in sims)
				{
					if (current != sim)
					{
						if (!current.HasBeenDestroyed)
						{
							ICookingInteraction cookingInteraction = current.InteractionQueue.GetHeadInteraction() as ICookingInteraction;
							if (cookingInteraction != null && cookingInteraction.IsPreparingGroupServing)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returns every tile between two world positions, inclusive, on the level of min. The
		/// coordinates are ordered first, so the corners may be given in any order. For example,
		/// tiles at x 5 and 3 and at z 1 and 2 give x 3..5 by z 1..2, which is six locations.
		/// </summary>
		public static IEnumerable<LotLocation> GetAllLotLocations(Vector3 min, Vector3 max)
		{
			LotLocation minLocation = default(LotLocation);
			LotLocation maxLocation = default(LotLocation);
			World.GetLotLocation(min, ref minLocation);
			World.GetLotLocation(max, ref maxLocation);
			int minX = System.Math.Min(minLocation.mX, maxLocation.mX);
			int maxX = System.Math.Max(minLocation.mX, maxLocation.mX);
			int minZ = System.Math.Min(minLocation.mZ, maxLocation.mZ);
			int maxZ = System.Math.Max(minLocation.mZ, maxLocation.mZ);
			List<LotLocation> list = new List<LotLocation>();
			for (int i = minX; i <= maxX; i++)
			{
				for (int j = minZ; j <= maxZ; j++)
				{
					list.Add(new LotLocation(i, j, minLocation.mLevel, 0));
				}
			}
			return list;
		}
		/// <summary>
		/// Counts active privacy situations; HasPrivacySituation is true while the count is above
		/// zero, so each Add must be matched by one Remove.
		/// </summary>
		public void AddPrivacySituation()
		{
			this.mNumberOfPrivacySituations++;
		}
		public void RemovePrivacySituation()
		{
			this.mNumberOfPrivacySituations--;
		}
		public bool HasPrivacySituation
		{
			get
			{
				return this.mNumberOfPrivacySituations > 0;
			}
		}
		/// <summary>
		/// Callbacks are grouped in a list per room id, and the list is created on first use. The
		/// object cache users are refreshed after each change so they see the new restriction.
		/// </summary>
		public void RegisterRoomRestrictionCheckCallback(int roomId, Lot.OnAllowedInRoomCheck callback)
		{
			List<Lot.OnAllowedInRoomCheck> list;
			if (!this.mRoomRestrictionCheckCallbacks.TryGetValue(roomId, out list))
			{
				list = new List<Lot.OnAllowedInRoomCheck>();
				this.mRoomRestrictionCheckCallbacks.Add(roomId, list);
			}
			list.Add(callback);
			RefreshObjectCacheUsers();
		}
		/// <summary>
		/// Drops the room's list once it is empty. Nothing is refreshed when the room had no
		/// callbacks.
		/// </summary>
		public void UnRegisterRoomRestrictionCheckCallback(int roomId, Lot.OnAllowedInRoomCheck callback)
		{
			List<Lot.OnAllowedInRoomCheck> list;
			if (this.mRoomRestrictionCheckCallbacks.TryGetValue(roomId, out list))
			{
				list.Remove(callback);
				if (list.Count == 0)
				{
					this.mRoomRestrictionCheckCallbacks.Remove(roomId);
				}
				RefreshObjectCacheUsers();
			}
		}
		/// <summary>
		/// A room is restricted for sim if any registered callback returns false. The search stops
		/// at the first refusal, and rooms with no callbacks are never restricted.
		/// </summary>
		public bool IsRoomRestricted(int roomId, Sim sim)
		{
			List<Lot.OnAllowedInRoomCheck> list;
			if (this.mRoomRestrictionCheckCallbacks.TryGetValue(roomId, out list))
			{
				foreach (Lot.OnAllowedInRoomCheck current in list)
				{
					if (!current(roomId, sim))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Collects the PrivacySituation instances among PortalPathPlan subscribers that have a
		/// SyncTarget and cover roomId. Handlers whose target is not a PrivacySituation are
		/// skipped.
		/// </summary>
		public List<PrivacySituation> GetRoomPrivacySituations(int roomId)
		{
			List<PrivacySituation> list = new List<PrivacySituation>();
			if (this.mOnPortalPathPlanHandler != null)
			{
				Delegate[] invocationList = this.mOnPortalPathPlanHandler.GetInvocationList();
				for (int i = 0; i < invocationList.Length; i++)
				{
					var current = (PortalPathPlanHandler)(invocationList[i]);
					PrivacySituation privacySituation = current.Target as PrivacySituation;
					if (privacySituation != null && privacySituation.SyncTarget != null && privacySituation.RoomId == roomId)
					{
						list.Add(privacySituation);
					}
				}
			}
			return list;
		}
		/// <summary>
		/// Runs only while mbNeedPrivacyUpdate is set, then clears it. Doors in rooms held by a
		/// synced privacy situation get privacy enabled and all other doors have it disabled. With
		/// no subscribers at all, every door is disabled.
		/// </summary>
		private void UpdateDoorPrivacy()
		{
			if (this.mbNeedPrivacyUpdate)
			{
				Door[] objects = Queries.GetObjects<Door>(this);
				if (this.mOnPortalPathPlanHandler != null)
				{
					List<int> list = new List<int>();
					// An exception while gathering room ids is swallowed, and the doors are then
					// updated using whatever ids were collected before it.
					try
					{
					    Delegate[] invocationList = this.mOnPortalPathPlanHandler.GetInvocationList();

					    foreach ( Delegate pathDelegate in invocationList )
					    {
					        var pathPlanEventHandler = (PortalPathPlanHandler) pathDelegate;
					        var target = pathPlanEventHandler.Target as PrivacySituation;

					        if (target != null && target.SyncTarget != null)
					        {
					            list.Add(target.SyncTarget.RoomId);
					        }
					    }
					}
					catch ( Exception )
					{                        
					}
					Door[] array2 = objects;
					for (int i = 0; i < array2.Length; i++)
					{
						Door door = array2[i];
						if (list.IndexOf(door.RoomId) != -1)
						{
							door.EnablePrivacy();
						}
						else
						{
							door.DisablePrivacy();
						}
					}
				}
				else
				{
					Door[] array3 = objects;
					for (int j = 0; j < array3.Length; j++)
					{
						Door door2 = array3[j];
						door2.DisablePrivacy();
					}
				}
				this.mbNeedPrivacyUpdate = false;
			}
		}
		public void RequestPrivacyUpdate()
		{
			this.mbNeedPrivacyUpdate = true;
		}
		/// <summary>
		/// The first non-null subscriber locks portals for this lot in the route system, and
		/// removing the last subscriber unlocks them. Each change marks door privacy as needing an
		/// update.
		/// </summary>
		public event PortalPathPlanHandler PortalPathPlan
		{
            add
			{
				if (this.mOnPortalPathPlanHandler == null && value != null)
				{
					Route.SetPortalLockStatus(this.LotId, true);
				}
				this.mOnPortalPathPlanHandler = (PortalPathPlanHandler)System.Delegate.Combine(this.mOnPortalPathPlanHandler, value);
				this.mbNeedPrivacyUpdate = true;
			}
            remove
			{
				// The flag is set before the removal so that UpdateDoorPrivacy, called below when
				// the chain empties, does run and disables every door.
				this.mbNeedPrivacyUpdate = true;
				this.mOnPortalPathPlanHandler = (PortalPathPlanHandler)System.Delegate.Remove(this.mOnPortalPathPlanHandler, value);
				if (this.mOnPortalPathPlanHandler == null)
				{
					Route.SetPortalLockStatus(this.LotId, false);
					this.UpdateDoorPrivacy();
				}
			}
		 }
		 /// <summary>
		 /// Called during path planning for a portal. Every subscriber receives the same
		 /// PortalPlanEventArgs, and a handler that throws is skipped so the rest still run. Locked
		 /// takes priority over Discouraged. None means no handlers are subscribed.
		 /// </summary>
		 public PortalLockedCallbackResults OnPortalPathPlan(Sim actor, GameObject portalObj, int roomFrom, int roomTo, bool initialLockedSetting)
		{
			if (this.mOnPortalPathPlanHandler != null)
			{
				PortalPlanEventArgs e = new PortalPlanEventArgs(actor, portalObj, this, roomFrom, roomTo, initialLockedSetting);
				Delegate[] invocationList = this.mOnPortalPathPlanHandler.GetInvocationList();
				for (int i = 0; i < invocationList.Length; i++)
				{
					var handler = invocationList[i] as PortalPathPlanHandler;
					try
					{
						handler(e);
					}
					catch (System.Exception)
					{
					}
				}
				if (e.Locked)
				{
					return PortalLockedCallbackResults.Locked;
				}
				if (e.Discouraged)
				{
					return PortalLockedCallbackResults.Discouraged;
				}
				return PortalLockedCallbackResults.Unlocked;
			}
			return PortalLockedCallbackResults.None;
		}
		/// <summary>
		/// True when a privacy situation in roomId excludes actor: the actor is not part of it,
		/// cannot join it and cannot ignore it. An actor already in the room, or whose head
		/// interaction is a jealous reaction, is never locked out.
		/// </summary>
		public bool RoomLockedByPrivacy(Sim actor, int roomId)
		{
			if (actor.RoomId == roomId)
			{
				return false;
			}
			InteractionInstance headInteraction = actor.InteractionQueue.GetHeadInteraction();
			if (headInteraction is IJealousReaction)
			{
				return false;
			}
			if (this.mOnPortalPathPlanHandler != null)
			{
				Delegate[] invocationList = this.mOnPortalPathPlanHandler.GetInvocationList();
				for (int i = 0; i < invocationList.Length; i++)
				{
					var current = invocationList[i] as PortalPathPlanHandler;
					PrivacySituation privacySituation = current.Target as PrivacySituation;
					if (privacySituation != null && privacySituation.RoomId == roomId && !privacySituation.SimIsInPrivacySituation(actor) && !privacySituation.OtherSimCanJoinSituation(actor) && !privacySituation.OtherSimCanIgnorePrivacy(actor))
					{
						return true;
					}
				}
			}
			return false;
		}
		 /// <summary>
		 /// Replaces the cached display-level snapshot with the engine's current values; readers of
		 /// mDisplayLevelInfo depend on this having run first.
		 /// </summary>
		 private void UpdateDisplayLevelInfo()
		{
			this.mDisplayLevelInfo = World.LotGetDisplayLevelInfo(this.LotId);
		}
		 /// <summary>
		 /// Clamps the current level into [mMin, mMax] and then checks that level plus count lies
		 /// within [mMin, mMax + 1]. The extra level above mMax matches the limit in
		 /// SetDisplayLevel. For example, with min 0, max 2 and current 5, the level clamps to 2,
		 /// count 1 gives 3 (allowed) and count 2 gives 4 (refused).
		 /// </summary>
		 public bool ChangeDisplayLevelCheck(int count)
		{
			this.UpdateDisplayLevelInfo();
			int level = this.mDisplayLevelInfo.mCurrent;
			if (level < this.mDisplayLevelInfo.mMin)
			{
				level = this.mDisplayLevelInfo.mMin;
			}
			if (level > this.mDisplayLevelInfo.mMax)
			{
				level = this.mDisplayLevelInfo.mMax;
			}
			int newLevel = level + count;
			return (newLevel >= this.mDisplayLevelInfo.mMin) && (newLevel <= this.mDisplayLevelInfo.mMax + 1);
		}
		/// <summary>
		/// A relative move from the freshly read current level; unlike ChangeDisplayLevelCheck, no
		/// clamping happens before the count is added.
		/// </summary>
		public bool ChangeDisplayLevel(int count)
		{
			this.UpdateDisplayLevelInfo();
			return this.SetDisplayLevel(this.mDisplayLevelInfo.mCurrent + count);
		}
		/// <summary>
		/// Returns true when the target is reached without clamping. An equal level returns true
		/// before any other rule is applied.
		/// </summary>
		public bool SetDisplayLevel(int newLevel)
		{
			this.UpdateDisplayLevelInfo();
			int currentLevel = this.mDisplayLevelInfo.mCurrent;
			if (currentLevel == newLevel)
			{
				return true;
			}
			// On a diving lot in live mode, level 0 is refused unless some active-household sim on
			// this lot is on the diving floor.
			if (this.IsDivingLot && !GameStates.IsBuildBuyLikeState && !World.IsEditInGameFromWBMode())
			{
				bool simOnDivingFloor = false;
				Household activeHousehold = Sims3.Gameplay.CAS.Household.ActiveHousehold;
				if (activeHousehold != null)
				{
					foreach (Sim current in activeHousehold.Sims)
					{
						if (current.LotCurrent == this)
						{
							if (current.IsOnDivingFloor)
							{
								simOnDivingFloor = true;
								break;
							}
						}
					}
				}
				if (!simOnDivingFloor && newLevel == 0)
				{
					return false;
				}
			}
			// An out-of-range target is clamped into [mMin, mMax + 1] and the result becomes
			// false, but the camera still moves to the clamped level. For example, with min -1 and
			// max 2, a request for 5 moves to 3 and returns false.
			bool result = true;
			int maxLevel = this.mDisplayLevelInfo.mMax + 1;
			if (newLevel < this.mDisplayLevelInfo.mMin)
			{
				newLevel = this.mDisplayLevelInfo.mMin;
				result = false;
			}
			if (newLevel > maxLevel)
			{
				newLevel = maxLevel;
				result = false;
			}
			// The engine changes one level per call, so the loop issues one call per level. For
			// example, going from 0 to 3 makes three upward calls.
			int step = (newLevel > currentLevel) ? 1 : -1;
			bool goingUp = step > 0;
			while (currentLevel != newLevel)
			{
				LotManager.LotChangeDisplayLevel(this, goingUp);
				currentLevel += step;
			}
			this.LastDisplayedLevel = newLevel;
			return result;
		}
		/// <summary>
		/// The old mCurrent must be read before the refresh, because afterwards the cache holds the
		/// new level. Each buildable shell receives the new, previous and maximum levels.
		/// </summary>
		public void OnLevelChanged()
		{
			int previousLevel = this.mDisplayLevelInfo.mCurrent;
			this.UpdateDisplayLevelInfo();
			int current = this.mDisplayLevelInfo.mCurrent;
			int max = this.mDisplayLevelInfo.mMax;
			BuildableShell[] buildableShells = this.BuildableShells;
			for (int i = 0; i < buildableShells.Length; i++)
			{
				BuildableShell buildableShell = buildableShells[i];
				buildableShell.OnLotLevelChanged(current, previousLevel, max);
			}
		}
		public void SetVisibility(bool bVisible, bool bOutside)
		{
			World.LotSetVisibility(this.LotId, bVisible, bOutside);
		}
		public void UpdateVisibility()
		{
			World.LotUpdateVisibility(this.LotId);
		}
		/// <summary>
		/// Raises the roof display and marks DisplayLevelChanged so the level change is noticed.
		/// </summary>
		public void RoofUp()
		{
			World.LotRoofUp(this.mLotId);
			this.DisplayLevelChanged = true;
		}
		/// <summary>
		/// True when the refreshed current level is at or above mMax.
		/// </summary>
		public bool IsCurrentLevelOnRoofOrAttic()
		{
			this.UpdateDisplayLevelInfo();
			return this.mDisplayLevelInfo.mCurrent >= this.mDisplayLevelInfo.mMax;
		}
		/// <summary>
		/// Returns the next level the camera may move up to, or int.MinValue when there is none. It
		/// reads the cached snapshot without refreshing, so callers refresh first, as CanLevelUp
		/// does.
		/// </summary>
		public int NextCameraLevelUp()
		{
			if (this.mDisplayLevelInfo.mCurrent >= this.mDisplayLevelInfo.mMaxAvailableLevel)
			{
				return int.MinValue;
			}
			// The camera is treated as not greeted on a lot with virtual residential slots that
			// does not belong to the active household, when the active household has not been
			// greeted there.
			bool notGreeted = false;
			if (this.HasVirtualResidentialSlots)
			{
				if (this.Household == null || !this.Household.IsActive)
				{
					if (Sims3.Gameplay.CAS.Household.ActiveHousehold != null && !Sims3.Gameplay.CAS.Household.ActiveHousehold.IsGreetedOnLot(this, ObjectGuid.InvalidObjectGuid))
					{
						notGreeted = true;
					}
				}
			}
			// Outside live mode, with building restrictions off or buy debug on, the next level is
			// returned with no skip or access checks.
			if (!GameStates.IsLiveState)
			{
				if (!Commands.sRestrictBuildBuyInBuildings || BuyController.IsBuyDebugEnabled())
				{
					return this.mDisplayLevelInfo.mCurrent + 1;
				}
			}
			// Looks for the first level above the current one that is not skipped and that passes
			// the live-mode checks up to mMaxAvailableLevel. Those checks apply only while a sim
			// is selected.
			for (int i = this.mDisplayLevelInfo.mCurrent + 1; i <= this.mDisplayLevelInfo.mMaxAvailableLevel; i++)
			{
				bool allowed = true;
				if (this.IsLevelSkipped(i))
				{
					allowed = false;
				}
				else if (GameStates.IsLiveState && PlumbBob.SelectedActor != null)
				{
					LotLocation lotLocation = default(LotLocation);
					ulong lotFromWorldCoords = World.GetLotLocation(PlumbBob.SelectedActor.Position, ref lotLocation);
					// deckLevel is 1 when the selected sim stands above a deck foundation and 0
					// otherwise. Until the household is greeted, levels above both deckLevel and
					// the sim's own level are refused. For example, a sim at level 0 on a deck may
					// go to 1 but not to 2.
					int deckLevel = World.IsDeckFoundationAtLotLoc(lotFromWorldCoords, lotLocation.mX, lotLocation.mZ, 0) ? 1 : 0;
					if (notGreeted && PlumbBob.SelectedActor != null && i > deckLevel && i > PlumbBob.SelectedActor.Level)
					{
						allowed = false;
					}
					else if (this.TombRoomManager != null && !this.TombRoomManager.CanChangeLotCameraLevel(i))
					{
						allowed = false;
					}
				}
				if (allowed)
				{
					return i;
				}
			}
			return int.MinValue;
		}
		/// <summary>
		/// Mirrors NextCameraLevelUp downward and returns int.MaxValue when no level is allowed.
		/// Until the household is greeted, only levels with public rooms are allowed, and no
		/// selected sim is required.
		/// </summary>
		public int NextCameraLevelDown()
		{
			if (this.mDisplayLevelInfo.mCurrent <= this.mDisplayLevelInfo.mMin)
			{
				return int.MaxValue;
			}
			bool notGreeted = false;
			if (this.HasVirtualResidentialSlots)
			{
				if (this.Household == null || !this.Household.IsActive)
				{
					if (Sims3.Gameplay.CAS.Household.ActiveHousehold != null && !Sims3.Gameplay.CAS.Household.ActiveHousehold.IsGreetedOnLot(this, ObjectGuid.InvalidObjectGuid))
					{
						notGreeted = true;
					}
				}
			}
			if (!GameStates.IsLiveState)
			{
				if (!Commands.sRestrictBuildBuyInBuildings || BuyController.IsBuyDebugEnabled())
				{
					return this.mDisplayLevelInfo.mCurrent - 1;
				}
			}
			for (int i = this.mDisplayLevelInfo.mCurrent - 1; i >= this.mDisplayLevelInfo.mMin; i--)
			{
				bool allowed = true;
				if (this.IsLevelSkipped(i))
				{
					allowed = false;
				}
				else if (GameStates.IsLiveState)
				{
					if (notGreeted && !this.HasPublicRooms(i))
					{
						allowed = false;
					}
					else if (this.TombRoomManager != null && !this.TombRoomManager.CanChangeLotCameraLevel(i))
					{
						allowed = false;
					}
				}
				if (allowed)
				{
					return i;
				}
			}
			return int.MaxValue;
		}
		/// <summary>
		/// Atrium lots with dark rendering cannot go up from level 0 or higher; this test reads the
		/// cached level before the refresh. With fog, NextCameraLevelUp must find a higher level,
		/// and int.MinValue fails the comparison.
		/// </summary>
		public bool CanLevelUp(bool fogEnabled)
		{
			if (this.CommercialLotSubType == CommercialLotSubType.kEP3_Atrium && World.IsDarkLotRenderingEnabled(this.LotId) && this.mDisplayLevelInfo.mCurrent >= 0)
			{
				return false;
			}
			this.UpdateDisplayLevelInfo();
			return this.mDisplayLevelInfo.mCurrent < this.mDisplayLevelInfo.mMaxAvailableLevel && (!fogEnabled || this.NextCameraLevelUp() > this.mDisplayLevelInfo.mCurrent);
		}
		/// <summary>
		/// With fog, NextCameraLevelDown must find a lower level, and int.MaxValue fails the
		/// comparison. On a diving lot in live mode, any downward step also needs an
		/// active-household sim on this lot who is on the diving floor.
		/// </summary>
		public bool CanLevelDown(bool fogEnabled)
		{
			if (this.CommercialLotSubType == CommercialLotSubType.kEP3_Atrium && World.IsDarkLotRenderingEnabled(this.LotId) && this.mDisplayLevelInfo.mCurrent <= 0)
			{
				return false;
			}
			this.UpdateDisplayLevelInfo();
			if (this.mDisplayLevelInfo.mCurrent > this.mDisplayLevelInfo.mMin)
			{
				if (!fogEnabled || this.NextCameraLevelDown() < this.mDisplayLevelInfo.mCurrent)
				{
					if (this.IsDivingLot && !GameStates.IsBuildBuyLikeState && !World.IsEditInGameFromWBMode())
					{
						bool result = false;
						if (Sims3.Gameplay.CAS.Household.ActiveHousehold != null)
						{
							foreach (Sim current in Sims3.Gameplay.CAS.Household.ActiveHousehold.Sims)
							{
								if (current.LotCurrent == this)
								{
									if (current.IsOnDivingFloor)
									{
										result = true;
										break;
									}
								}
							}
						}
						return result;
					}
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// These roof and refresh members pass straight through to the World engine calls for this
		/// lot id.
		/// </summary>
		public bool WasRefreshed()
		{
			return World.LotWasRefreshed(this.mLotId);
		}
		public void DoAutoRoof()
		{
			World.LotDoAutoRoof(this.mLotId);
		}
		public void SetAutoRoofStyle(ResourceKey productKey)
		{
			World.LotSetAutoRoofStyle(this.mLotId, productKey);
		}
		public ResourceKey GetAutoRoofStyle()
		{
			return World.LotGetAutoRoofStyle(this.mLotId);
		}
		public ResourceKey GetDefaultAutoRoofStyle()
		{
			return World.LotGetDefaultAutoRoofStyle(this.mLotId);
		}
		public bool GetIsAutoRoofEnabled()
		{
			return World.LotGetIsAutoRoofEnabled(this.mLotId);
		}
		public bool GetAreRoofChangesAllowed()
		{
			return World.LotAreRoofChangesAllowed(this.mLotId);
		}
		/// <summary>
		/// The WorldBuilderSet methods add a marker's room or level only if it is absent, so each
		/// saved list keeps no duplicates.
		/// </summary>
		public void WorldBuilderSetPublicResidentialRoom(PublicRoomMarker marker)
		{
			if (!this.mSavedData.mPublicResidentialRooms.Contains(marker.RoomId))
			{
				this.mSavedData.mPublicResidentialRooms.Add(marker.RoomId);
			}
		}
		public void WorldBuilderSetHiddenRoom(HiddenRoomMarker marker)
		{
			if (!this.mSavedData.mHiddenRooms.Contains(marker.RoomId))
			{
				this.mSavedData.mHiddenRooms.Add(marker.RoomId);
			}
		}
		public void WorldBuilderSetLevelSkipLevel(LevelSkipMarker marker)
		{
			if (!this.mSavedData.mSkippedLevels.Contains(marker.Level))
			{
				this.mSavedData.mSkippedLevels.Add(marker.Level);
			}
		}
		/// <summary>
		/// Rebuilds all three saved lists from the marker objects now on the lot, so the lists drop
		/// any marker that has been removed.
		/// </summary>
		public void UpdateRoomMarkers()
		{
			this.mSavedData.mPublicResidentialRooms.Clear();
			foreach (PublicRoomMarker current in this.GetObjects<PublicRoomMarker>())
			{
				int roomId = current.RoomId;
				if (!this.mSavedData.mPublicResidentialRooms.Contains(roomId))
				{
					this.mSavedData.mPublicResidentialRooms.Add(current.RoomId);
				}
			}
			this.mSavedData.mHiddenRooms.Clear();
			foreach (HiddenRoomMarker current2 in this.GetObjects<HiddenRoomMarker>())
			{
				int roomId2 = current2.RoomId;
				if (!this.mSavedData.mHiddenRooms.Contains(roomId2))
				{
					this.mSavedData.mHiddenRooms.Add(current2.RoomId);
				}
			}
			this.mSavedData.mSkippedLevels.Clear();
			foreach (LevelSkipMarker current3 in this.GetObjects<LevelSkipMarker>())
			{
				int level = current3.Level;
				if (!this.mSavedData.mSkippedLevels.Contains(level))
				{
					this.mSavedData.mSkippedLevels.Add(current3.Level);
				}
			}
		}
		/// <summary>
		/// Checks only the saved public list; IsRoomPublic also counts rooms that LotManager
		/// reports as outside.
		/// </summary>
		public bool IsRoomInPublicList(int roomId)
		{
			return this.mSavedData.mPublicResidentialRooms.Contains(roomId);
		}
		public bool IsRoomPublic(int roomId)
		{
			return this.mSavedData.mPublicResidentialRooms.Contains(roomId) || LotManager.RoomIdIsOutside(roomId);
		}
		public bool IsRoomHidden(int roomId)
		{
			return this.mSavedData.mHiddenRooms.Contains(roomId);
		}
	}
}
