/*
 * Finds and clears mess on a lot, including dirty, stray or broken objects, unmade beds, puddles
 * and burnt floor tiles, and also sends NPCs here, counts or finds certain sims and runs season
 * changes. DoesObjectNeedCleaning is the shared filter behind FindAllObjectsToClean,
 * FindObjectToClean, FindNearestObjectToClean and MagicallyCleanUp. Most scans treat the active
 * household's home lot specially, judging its public or hidden residential rooms differently from
 * the rest. MagicallyCleanUp and MagicallyChangeSeason do not change the season directly; they
 * store an alarm in mGoHomeForSeasonChangeTimer that later runs ChangeSeason, which can re-arm
 * itself while sims must still leave.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Draws random sims from the current actors, trying each at most once, and queues
		/// GoToCommunityLot for those that pass npcRouteHereTest and the interaction's own Test. It
		/// stops after n sims are queued, after 50 attempts, or when no untried sims remain, and
		/// returns how many were queued. For example, with n=3, ten actors and only two passing,
		/// all ten are tried and 2 is returned.
		/// </summary>
		public int RouteRandomNPCSimsHere(int n, Lot.RouteRandomNPCSimsToLotTest npcRouteHereTest, Callback onFailed)
		{
			// A copied list, so the removals below leave LotManager.Actors untouched.
			List<Sim> list = new List<Sim>(LotManager.Actors);
			int num = 0;
			int num2 = 0;
			// num counts attempts and num2 counts queued sims.
			while (num2 < n && num < 50 && list.Count > 0)
			{
				Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(list);
				if (npcRouteHereTest(randomObjectFromList, this))
				{
					GoToCommunityLot goToCommunityLot = GoToCommunityLot.Singleton.CreateInstanceWithCallbacks(this, randomObjectFromList, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true, null, null, onFailed) as GoToCommunityLot;
					if (goToCommunityLot.Test())
					{
						randomObjectFromList.InteractionQueue.Add(goToCommunityLot);
						num2++;
					}
				}
				// Every drawn sim is removed whether or not it was queued, so no sim is tested
				// twice.
				list.Remove(randomObjectFromList);
				num++;
			}
			return num2;
		}

		public override bool IsOutside
		{
			get
			{
				// Only residential lots count as indoors; every other lot type reports IsOutside
				// as true.
				return this.LotType != LotType.Residential;
			}
		}

		/// <summary>
		/// Returns the first match in GetObjects order: a sim whose description is IsFrankenstein
		/// and who has the ShortOut buff, or a broken repairable object. Returns null when nothing
		/// matches.
		/// </summary>
		public GameObject FindBrokenObject()
		{
			Lot lotHome = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			foreach (GameObject gameObject in GetObjects<GameObject>())
			{
				if (gameObject != null)
				{
					Sim sim = gameObject as Sim;
					if (sim != null)
					{
						if (sim.SimDescription.IsFrankenstein && sim.BuffManager.HasElement(BuffNames.ShortOut))
						{
							return gameObject;
						}
					}
					else if (gameObject.IsRepairable)
					{
						RepairableComponent repairable = gameObject.Repairable;
						// A broken object counts unless LotCurrent is the active household's home
						// and the object lies outside both public and hidden residential rooms.
						if (repairable != null && repairable.Broken && (lotHome != LotCurrent || (!gameObject.IsInPublicResidentialRoom && !gameObject.IsInHiddenResidentialRoom)))
						{
							return gameObject;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Destroys every object GetObjects returns, with no filter.
		/// </summary>
		public void DestroyAllGameObjects()
		{
			foreach (GameObject gameObject in GetObjects<GameObject>())
			{
				gameObject.Destroy();
			}
		}

		public void MakeLotUnfurnished()
		{
			foreach (GameObject gameObject in GetObjects<GameObject>())
			{
				// Sims, objects in public or hidden residential rooms, and objects whose
				// StaysAfterEvict is true are kept.
				if (!(gameObject is Sim) && !gameObject.IsInPublicResidentialRoom && !gameObject.IsInHiddenResidentialRoom && !gameObject.StaysAfterEvict())
				{
					gameObject.Destroy();
				}
			}
			this.WasPurchasedFurnished = false;
		}

		public List<GameObject> FindAllObjectsToClean()
		{
			// Uses the manual rule (auto = false) of DoesObjectNeedCleaning.
			return GetObjects<GameObject>(new Predicate<GameObject>(Lot.DoesObjectNeedCleaning));
		}

		public List<GameObject> FindAllObjectsToAutoClean()
		{
			// Uses the auto rule (auto = true), which on a lot the active sim treats as home looks
			// only inside public or hidden residential rooms.
			return GetObjects<GameObject>(new Predicate<GameObject>(Lot.DoesObjectNeedAutoCleaning));
		}

		/// <summary>
		/// Same test as FindAllObjectsToClean, but it returns at the first match instead of
		/// building a list.
		/// </summary>
		public GameObject FindObjectToClean()
		{
			foreach (GameObject gameObject in GetObjects<GameObject>())
			{
				if (Lot.DoesObjectNeedCleaning(gameObject))
				{
					return gameObject;
				}
			}
			return null;
		}

		public bool HasUnmadeBed()
		{
			Lot lotHome = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			IBed[] objects = GetObjects<IBed>();
			if (objects != null && objects.Length > 0)
			{
				foreach (IBed bed in objects)
				{
					// On the active household's home lot, beds in public or hidden residential
					// rooms are ignored; elsewhere any unmade bed counts.
					if (!bed.IsMade() && (lotHome != this || (!bed.IsInPublicResidentialRoom && !bed.IsInHiddenResidentialRoom)))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Picks the cleaning job nearest the actor by squared distance among objects to clean,
		/// unmade beds, puddles and burnt tiles, and returns a ready interaction for it, or null.
		/// Entries in blockCounts with a count above 4 are skipped; the count stored for
		/// Terrain.Singleton gates all puddles and burnt tiles together.
		/// </summary>
		public InteractionInstance FindNearestObjectToClean(Sim actor, bool autonomous, bool ignoreInteractionScoring, Dictionary<GameObject, int> blockCounts)
		{
			Vector3 position = actor.Position;
			bool flag = false;
			bool flag2 = false;
			// num is the best squared distance so far; squared lengths keep the same order as real
			// distances without a square root.
			float num = float.MaxValue;
			GameObject gameObject = null;
			Vector3 point = Vector3.Invalid;
			List<GameObject> objects = this.FindAllObjectsToClean();
			Lot lotHome = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			int num2;
			foreach (GameObject gameObject2 in objects)
			{
				// Count 5 or more excludes the object; a count of 4 or no entry keeps it in the
				// contest.
				if ((!blockCounts.TryGetValue(gameObject2, out num2) || num2 <= 4) && (new Vector3(position - gameObject2.Position).LengthSqr()) < num)
				{
                    num = (new Vector3(position - gameObject2.Position)).LengthSqr();
					gameObject = gameObject2;
				}
			}
			IBed[] objects2 = this.GetObjects<IBed>();
			if (objects2 != null && objects2.Length > 0)
			{
				foreach (IBed bed in objects2)
				{
					// Unmade beds compete on the same distance, with the home lot's public and
					// hidden residential rooms left out as in HasUnmadeBed.
					if ((!blockCounts.TryGetValue(bed as GameObject, out num2) || num2 <= 4) && (lotHome != this || (!bed.IsInPublicResidentialRoom && !bed.IsInHiddenResidentialRoom)) && !bed.IsMade())
					{
						GameObject gameObject3 = (GameObject)bed;
						float num3 = new Vector3(position - gameObject3.Position).LengthSqr();
						if (num3 < num)
						{
							num = num3;
							gameObject = gameObject3;
						}
					}
				}
			}
			if (!blockCounts.TryGetValue(Terrain.Singleton, out num2) || num2 <= 4)
			{
				// Each loop breaks at the first tile closer than the current best, so the chosen
				// tile need not be the closest of its kind.
				LotLocation[] puddles = World.GetPuddles(this.LotId, LotLocation.Invalid);
				foreach (LotLocation location in puddles)
				{
					if (lotHome != this || !this.LotLocationIsPublicResidential(location))
					{
						Vector3 empty = Vector3.Empty;
						World.GetWorldPosition(this.LotId, location, ref empty);
						float num4 = new Vector3(position - empty).LengthSqr();
						if (num4 < num)
						{
							num = num4;
							// flag and flag2 mark which tile kind won; point keeps its world
							// position for the mop interaction.
							flag = true;
							point = empty;
							break;
						}
					}
				}
				LotLocation[] burntTiles = World.GetBurntTiles(this.LotId, LotLocation.Invalid);
				foreach (LotLocation location2 in burntTiles)
				{
					if (lotHome != this || !this.LotLocationIsPublicResidential(location2))
					{
						Vector3 empty2 = Vector3.Empty;
						World.GetWorldPosition(this.LotId, location2, ref empty2);
						float num5 = new Vector3(position - empty2).LengthSqr();
						if (num5 < num)
						{
							num = num5;
							flag2 = true;
							point = empty2;
							break;
						}
					}
				}
			}
			// A burnt tile is only recorded if it beat the running best, which already includes
			// any puddle, so checking flag2 first returns the nearer of the two.
			if (flag2)
			{
				Terrain.MopBurnt mopBurnt = Terrain.MopBurnt.Singleton.CreateInstance(Terrain.Singleton, actor, actor.InheritedPriority(), autonomous, true) as Terrain.MopBurnt;
				// The hit carries only the point, telling the mop interaction which tile to work
				// on.
				mopBurnt.Hit = new GameObjectHit(GameObjectHitType.NoHit);
				mopBurnt.Hit.mPoint = point;
				return mopBurnt;
			}
			if (flag)
			{
				Terrain.MopPuddle mopPuddle = Terrain.MopPuddle.Singleton.CreateInstance(Terrain.Singleton, actor, actor.InheritedPriority(), autonomous, true) as Terrain.MopPuddle;
				mopPuddle.Hit = new GameObjectHit(GameObjectHitType.NoHit);
				mopPuddle.Hit.mPoint = point;
				return mopPuddle;
			}
			if (gameObject != null)
			{
				// Returns the first interaction on the target whose tradeoff satisfies
				// CommodityKind.TraitNeat and that passes; if none does, the method falls through
				// to null.
				List<InteractionObjectPair> allInteractionsForActor = gameObject.GetAllInteractionsForActor(actor);
				foreach (InteractionObjectPair interactionObjectPair in allInteractionsForActor)
				{
					InteractionFlags interactionFlags = autonomous ? InteractionFlags.Autonomous : InteractionFlags.None;
					Tradeoff tradeoff = interactionObjectPair.Tradeoff;
					if (tradeoff != null)
					{
						bool flag3 = tradeoff.SatisfiesCommodity(CommodityKind.TraitNeat);
						bool flag4;
						// With ignoreInteractionScoring the definition's Test must pass; otherwise
						// the autonomy score must be above zero.
						if (ignoreInteractionScoring)
						{
							InteractionInstanceParameters parameters = new InteractionInstanceParameters(interactionObjectPair, actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), AutonomySearchType.None, interactionFlags);
							GreyedOutTooltipCallback greyedOutTooltipCallback = null;
							flag4 = (interactionObjectPair.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback) == InteractionTestResult.Pass);
						}
						else
						{
							flag4 = (interactionObjectPair.TestAndCalculateScore(actor.Autonomy, AutonomySearchType.None, interactionFlags) > 0f);
						}
						if (flag3 && flag4)
						{
							return interactionObjectPair.InteractionDefinition.CreateInstance(interactionObjectPair.Target, actor, actor.InheritedPriority(), autonomous, true);
						}
					}
				}
			}
			return null;
		}

		public static bool DoesObjectNeedAutoCleaning(GameObject gameObject)
		{
			return Lot.DoesObjectNeedCleaning(gameObject, true);
		}

		public static bool DoesObjectNeedCleaning(GameObject gameObject)
		{
			return Lot.DoesObjectNeedCleaning(gameObject, false);
		}

		public static bool DoesObjectNeedCleaning(IGameObject gameObject)
		{
			return Lot.DoesObjectNeedCleaning(gameObject as GameObject);
		}

		/// <summary>
		/// Checks run in order, and the order decides some cases: an ISnackBowl counts even while
		/// in use because it is tested before InUse, and anything held by a sim is excluded before
		/// the AshPile, Book and cleanable tests.
		/// </summary>
		public static bool DoesObjectNeedCleaning(GameObject gameObject, bool auto)
		{
			if (!gameObject.InWorld || gameObject.HasBeenDestroyed)
			{
				return false;
			}
			Lot lotCurrent = gameObject.LotCurrent;
			// On a lot the active sim can treat as home, manual cleaning skips objects in public
			// or hidden residential rooms and auto cleaning handles only those; on other lots both
			// rules go on to the checks below.
			if (lotCurrent.CanSimTreatAsHome(Sim.ActiveActor))
			{
				if (!gameObject.IsInPublicResidentialRoom && !gameObject.IsInHiddenResidentialRoom)
				{
					if (auto)
					{
						return false;
					}
				}
				else if (!auto)
				{
					return false;
				}
			}
			if (gameObject.IsBlocked)
			{
				return false;
			}
			// Outdoor objects on a junkyard lot never count.
			if (lotCurrent.IsJunkyardLot && gameObject.IsOutside)
			{
				return false;
			}
			if (gameObject is ISnackBowl)
			{
				return true;
			}
			if (gameObject.InUse)
			{
				return false;
			}
			IGameObject parent = gameObject.Parent;
			if (parent is Sim)
			{
				return false;
			}
			if (gameObject is AshPile)
			{
				return true;
			}
			// A book counts on a community lot, or on any lot when it has no parent.
			if (gameObject is Book && (lotCurrent.IsCommunityLot || parent == null))
			{
				return true;
			}
			if (gameObject != null && gameObject.IsCleanable)
			{
				CleanableComponent cleanable = gameObject.Cleanable;
				if (cleanable != null && cleanable.NeedsToBeCleaned)
				{
					return true;
				}
			}
			if (gameObject is IDestroyOnMagicalCleanup)
			{
				return true;
			}
			IThrowAwayable throwAwayable = gameObject as IThrowAwayable;
			// Last fallback: an IThrowAwayable counts only if ShouldBeThrownAway says so.
			return throwAwayable != null && throwAwayable.ShouldBeThrownAway();
		}

		public void MagicallyCleanUp(bool bAlsoRepair)
		{
			// Defaults checkLots to true.
			this.MagicallyCleanUp(bAlsoRepair, true);
		}

		public void MagicallyCleanUp()
		{
			// Defaults to no repair.
			this.MagicallyCleanUp(false);
		}

		/// <summary>
		/// Does nothing when the lot has any active job. Otherwise it handles each idle object by
		/// its type, restores fire-damaged objects, clears puddles and burnt tiles, destroys
		/// unconscious cat prey, repairs if asked, and may schedule a season change.
		/// </summary>
		public void MagicallyCleanUp(bool bAlsoRepair, bool checkLots)
		{
			Household.CleanupHighlightedDiveLotDictionary();
			if (Occupation.DoesLotHaveAnyActiveJobs(this))
			{
				return;
			}
			List<GameObject> list = this.FindAllObjectsToClean();
			List<GameObject> list2 = new List<GameObject>();
			list2.AddRange(list);
			bool flag = this.CanSimTreatAsHome(Sim.ActiveActor);
			foreach (GameObject gameObject in list2)
			{
				// Objects in use are left as they are; one object can get several treatments if it
				// matches several types.
				if (!gameObject.InUse)
				{
					if (gameObject.IsCleanable)
					{
						CleanableComponent cleanable = gameObject.Cleanable;
						cleanable.ForceClean();
					}
					ISnackBowl snackBowl = gameObject as ISnackBowl;
					if (snackBowl != null)
					{
						snackBowl.Refill();
					}
					IThrowAwayable throwAwayable = gameObject as IThrowAwayable;
					if (throwAwayable != null)
					{
						throwAwayable.ThrowAwayImmediately();
					}
					if (gameObject is Book)
					{
						Book book = gameObject as Book;
						if (book.MyShelf != null)
						{
							// A book already in an inventory is left there; otherwise it goes back
							// to its shelf.
							if (!book.InInventory)
							{
								book.MyShelf.Inventory.TryToAdd(book);
							}
						}
						else
						{
							Lot ownerLot = book.GetOwnerLot();
							// A shelfless book owned by the active sim's home lot goes to the
							// family inventory; any other book fades out.
							if (ownerLot != null && ownerLot.LotId == Sim.ActiveActor.LotHome.LotId)
							{
								Sim.ActiveActor.Household.SharedFamilyInventory.Inventory.TryToAdd(book);
							}
							else
							{
								book.FadeOut(false, true);
							}
						}
					}
					if (gameObject is IDestroyOnMagicalCleanup)
					{
						gameObject.FadeOut(false, true);
					}
				}
			}
			this.FireManager.RestoreObjects();
			LotLocation[] puddles = World.GetPuddles(this.LotCurrent.LotId, LotLocation.Invalid);
			if (puddles.Length > 0)
			{
				foreach (LotLocation location in puddles)
				{
					// With checkLots on a lot the active sim treats as home, only tiles in public
					// residential rooms are cleared; with checkLots false every tile is
					// considered.
					if (!checkLots || !flag || this.LotLocationIsPublicResidential(location))
					{
						// Tiles inside tomb rooms are always left alone.
						if (this.TombRoomManager == null || !this.TombRoomManager.IsObjectInATombRoom(location))
						{
							PuddleManager.RemovePuddle(this.LotCurrent.LotId, location);
						}
					}
				}
			}
			LotLocation[] burntTiles = World.GetBurntTiles(this.LotCurrent.LotId, LotLocation.Invalid);
			if (burntTiles.Length > 0)
			{
				foreach (LotLocation location2 in burntTiles)
				{
					if (!checkLots || !flag || this.LotLocationIsPublicResidential(location2))
					{
						if (this.TombRoomManager == null || !this.TombRoomManager.IsObjectInATombRoom(location2))
						{
							World.SetBurnt(this.LotId, location2, false);
						}
					}
				}
			}
			foreach (ICatPrey catPrey in Queries.GetObjects<ICatPrey>(this.LotCurrent))
			{
				if (catPrey.IsUnconscious)
				{
					catPrey.Destroy();
				}
			}
			if (bAlsoRepair)
			{
				this.RepairAllObjects();
			}
			SeasonalLotMarker[] objects = this.GetObjects<SeasonalLotMarker>();
			// Only the first SeasonalLotMarker is consulted.
			if (objects.Length > 0 && objects[0].IsKickNeeded())
			{
				// On a community lot with sims present, everyone is sent home at High priority and
				// ChangeSeason waits an hour; otherwise it runs after one minute.
				if (this.IsCommunityLot)
				{
					List<Sim> allActors = this.GetAllActors();
					if (allActors.Count > 0)
					{
						foreach (Sim sim in this.GetAllActors())
						{
							Sim.MakeSimGoHome(sim, true, new InteractionPriority(InteractionPriorityLevel.High));
						}
						this.mGoHomeForSeasonChangeTimer = this.AlarmManager.AddAlarm(1f, TimeUnit.Hours, new AlarmTimerCallback(this.ChangeSeason), "timer to give sims chance to leave lot for season change", AlarmType.DeleteOnReset, this);
						this.AlarmManager.AlarmWillYield(this.mGoHomeForSeasonChangeTimer);
					}
					else
					{
						this.mGoHomeForSeasonChangeTimer = this.AlarmManager.AddAlarm(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.ChangeSeason), "timer just to make it yieldable", AlarmType.DeleteOnReset, this);
						this.AlarmManager.AlarmWillYield(this.mGoHomeForSeasonChangeTimer);
					}
				}
				else
				{
					this.mGoHomeForSeasonChangeTimer = this.AlarmManager.AddAlarm(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.ChangeSeason), "timer just to make it yieldable", AlarmType.DeleteOnReset, this);
					this.AlarmManager.AlarmWillYield(this.mGoHomeForSeasonChangeTimer);
				}
			}
		}

		/// <summary>
		/// Same season trigger as the end of MagicallyCleanUp, without cleaning and without sending
		/// sims home first.
		/// </summary>
		public void MagicallyChangeSeason()
		{
			SeasonalLotMarker[] objects = this.GetObjects<SeasonalLotMarker>();
			if (objects.Length > 0 && objects[0].IsKickNeeded())
			{
				this.mGoHomeForSeasonChangeTimer = this.AlarmManager.AddAlarm(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.ChangeSeason), "timer just to make it yieldable", AlarmType.DeleteOnReset, this);
				this.AlarmManager.AlarmWillYield(this.mGoHomeForSeasonChangeTimer);
			}
		}

		/// <summary>
		/// On a community lot it first checks whether the Grim Reaper is active or requested, or
		/// whether a dead sim that is not a playable ghost is present. If so it sends everyone home
		/// and re-arms itself for half an hour, repeating until that clears. Then it resets and
		/// sends home all actors, sleeps once if yielding is allowed, and updates the season.
		/// </summary>
		private void ChangeSeason()
		{
			if (this.IsCommunityLot)
			{
				bool flag = false;
				if (GrimReaper.Instance != null && (GrimReaper.Instance.IsAnySimActiveOnLot(this) || GrimReaper.Instance.IsServiceRequested(this)))
				{
					flag = true;
				}
				else
				{
					foreach (Sim sim in this.GetAllActors())
					{
						SimDescription simDescription = sim.SimDescription;
						if (simDescription.DeathStyle != SimDescription.DeathType.None)
						{
							// Dead sims count as blocking unless they are playable ghosts.
							if (!simDescription.IsGhost || !simDescription.IsPlayableGhost)
							{
								flag = true;
								break;
							}
						}
					}
				}
				if (flag)
				{
					foreach (Sim sim2 in this.GetAllActors())
					{
						Sim.MakeSimGoHome(sim2, true, new InteractionPriority(InteractionPriorityLevel.High));
					}
					this.mGoHomeForSeasonChangeTimer = this.AlarmManager.AddAlarm(0.5f, TimeUnit.Hours, new AlarmTimerCallback(this.ChangeSeason), "timer to give sims chance to leave lot for season change", AlarmType.DeleteOnReset, this);
					this.AlarmManager.AlarmWillYield(this.mGoHomeForSeasonChangeTimer);
					return;
				}
				foreach (Sim sim3 in this.GetAllActors())
				{
					sim3.SetToResetAndSendHome();
				}
				if (Simulator.CheckYieldingContext(false))
				{
					Simulator.Sleep(0U);
				}
			}
			SeasonalLotMarker[] objects = this.GetObjects<SeasonalLotMarker>();
			if (objects.Length > 0)
			{
				objects[0].UpdateSeason(false);
			}
			// An egg hunt controller exists only while the venue is SpringFestival: it is created
			// once and, after the venue changes, stopped and cleared.
			if (this.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.SpringFestival)
			{
				if (this.CurrEggHuntController == null)
				{
					this.CurrEggHuntController = new EggHuntController(this);
				}
			}
			else if (this.CurrEggHuntController != null)
			{
				this.CurrEggHuntController.StopAndCleanEggHunt();
				this.CurrEggHuntController = null;
			}
		}

		public bool LotLocationIsPublicResidential(LotLocation location)
		{
			// False on any lot without virtual residential slots, whatever the room.
			return this.HasVirtualResidentialSlots && this.IsRoomPublic(location.mRoom);
		}

		/// <summary>
		/// Returns true at the first puddle or burnt tile that Clean All may take, using the same
		/// home-lot exclusion as FindNearestObjectToClean.
		/// </summary>
		public bool HasCleanAllAblePuddlesOrBurntTiles()
		{
			Lot lotHome = Household.ActiveHousehold != null ? Household.ActiveHousehold.LotHome : null;
			foreach (LotLocation location in World.GetPuddles(this.LotId, LotLocation.Invalid))
			{
				if (lotHome != this || !this.LotLocationIsPublicResidential(location))
				{
					return true;
				}
			}
			foreach (LotLocation location2 in World.GetBurntTiles(this.LotId, LotLocation.Invalid))
			{
				if (lotHome != this || !this.LotLocationIsPublicResidential(location2))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears charring and fixes broken objects that are in the world and idle, skipping
		/// junkyard outdoor objects and, on a lot the active sim treats as home, anything outside
		/// public or hidden residential rooms.
		/// </summary>
		public void RepairAllObjects()
		{
			bool isJunkyardLot = this.IsJunkyardLot;
			bool flag = this.CanSimTreatAsHome(Sim.ActiveActor);
			foreach (GameObject gameObject in this.GetObjects<GameObject>())
			{
				if (!gameObject.InUse && gameObject.InWorld)
				{
					if (!isJunkyardLot || !gameObject.IsOutside)
					{
						if (!flag || gameObject.IsInPublicResidentialRoom || gameObject.IsInHiddenResidentialRoom)
						{
							if (gameObject.Charred)
							{
								gameObject.Charred = false;
								// Charred windows are also replaced through
								// RepairableComponent.CreateReplaceObject after the flag is
								// cleared.
								if (gameObject is Windows)
								{
									RepairableComponent.CreateReplaceObject(gameObject);
								}
							}
							RepairableComponent repairable = gameObject.Repairable;
							if (repairable != null && repairable.Broken)
							{
								repairable.ForceRepaired(null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Works on objects not held in an inventory: non-playable ghosts are queued to return to
		/// their grave at MaxDeath priority, throwaway items are discarded at once, and everything
		/// else is uncharred, cleaned and repaired.
		/// </summary>
		public void CleanUpForMoving()
		{
			foreach (GameObject gameObject in this.GetObjects<GameObject>())
			{
				// An object with no ItemComp is treated as loose on the lot.
				if (gameObject.ItemComp == null || gameObject.ItemComp.InventoryParent == null)
				{
					if (gameObject is Sim)
					{
						Sim sim = gameObject as Sim;
						if (sim.SimDescription.IsGhost && !sim.SimDescription.IsPlayableGhost)
						{
							Urnstone urnstone = Urnstone.FindGhostsGrave(sim);
							if (urnstone != null)
							{
								InteractionInstance entry = Urnstone.ReturnToGrave.Singleton.CreateInstance(urnstone, sim, new InteractionPriority(InteractionPriorityLevel.MaxDeath), true, false);
								// AddNext puts the grave return ahead of the ghost's other queued
								// interactions.
								sim.InteractionQueue.AddNext(entry);
							}
						}
					}
					if (gameObject is IThrowAwayable)
					{
						IThrowAwayable throwAwayable = gameObject as IThrowAwayable;
						throwAwayable.ThrowAwayImmediately();
					}
					else
					{
						gameObject.Charred = false;
						if (gameObject.IsCleanable)
						{
							CleanableComponent cleanable = gameObject.Cleanable;
							if (cleanable.NeedsToBeCleaned)
							{
								gameObject.Cleanable.ForceClean();
							}
						}
						if (gameObject.IsRepairable)
						{
							RepairableComponent repairable = gameObject.Repairable;
							if (repairable.Broken)
							{
								repairable.ForceRepaired(null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True when every sim except lastSim is asleep; an empty lot also gives true.
		/// </summary>
		public bool AreAllSimsAsleepOrGone(Sim lastSim)
		{
			foreach (Sim item in this.GetSims())
			{
				if (!(lastSim == item) && !item.IsSleeping)
				{
					return false;
				}
			}
			return true;
		}

		public int NumZombiesOnLot()
		{
			int num = 0;
			foreach (Sim sim in this.GetSims())
			{
				if (sim.SimDescription.IsZombie)
				{
					num++;
				}
			}
			return num;
		}

		public void SpawnBurglar()
		{
			Burglar instance = Burglar.Instance;
			if (instance != null)
			{
				// Makes no request when no Burglar instance exists.
				instance.MakeServiceRequest(this, true, ObjectGuid.InvalidObjectGuid);
			}
		}

		/// <summary>
		/// Returns the first sim whose Service is a Burglar, or null.
		/// </summary>
		public Sim GetBurglarOnLot()
		{
			foreach (Sim sim in this.GetSims())
			{
				if (sim.Service is Burglar)
				{
					return sim;
				}
			}
			return null;
		}

		public uint GetSwimmingPoolCount()
		{
			// Buildable fountains are subtracted from the count of Pool objects.
			return this.CountObjects<Pool>() - this.CountObjects<IBuildableFountain>();
		}

		public bool IsBurglarOnLot()
		{
			return this.GetBurglarOnLot() != null;
		}

		/// <summary>
		/// Returns the first sim whose Service is Police, or null.
		/// </summary>
		public Sim GetPoliceOnLot()
		{
			foreach (Sim sim in this.GetSims())
			{
				if (sim.Service is Police)
				{
					return sim;
				}
			}
			return null;
		}

		/// <summary>
		/// Stops at the first sim whose description is TeenOrBelow.
		/// </summary>
		public bool IsTeenOrYoungerOnLot()
		{
			foreach (Sim sim in this.GetSims())
			{
				if (sim.SimDescription.TeenOrBelow)
				{
					return true;
				}
			}
			return false;
		}
	}
}
