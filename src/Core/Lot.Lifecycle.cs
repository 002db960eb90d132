/*
 * Sets up, loads, queries and tears down a lot. The constructor builds a fresh SavedData with its
 * managers and subscribes to the post-load event. When a save is loaded, that event swaps in the
 * SavedData attached to the lot's object group and fills in any missing managers. PostWorldLoad
 * then reads the lot's name, type and subtypes from World, resets lots whose commercial setup
 * cannot be resolved, and builds the portal cache. The object and actor queries read live engine
 * data or the per-type room caches. Dispose releases alarms, reactions and the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Island = Sims3.Gameplay.Objects.Island;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Starts with default managers so a lot that is never loaded from a save still works. The
		/// tomb room manager is left null here and only created once a save has been loaded.
		/// </summary>
		public Lot(ulong lotId)
		{
			InitializeMaps();
			mLotId = lotId;
			// Records this instance as the current lot as soon as it is built.
			mLotCurrent = this;
			mSavedData = new SavedData();
			// The handler swaps in loaded saved data after object groups load; Dispose
			// unsubscribes it.
			LoadSaveManager.ObjectGroupsPostLoad += LoadSaveManager_ObjectGroupsPostLoad;
			mSavedData.mAlarmManager = new AlarmManager(lotId);
			mSavedData.mPuddleManager = new PuddleManager();
			mSavedData.mFireManager = new FireManager();
			mSavedData.mTombRoomManager = null;
			mSavedData.mLaundryManager = new LaundryManager();
		}

		private void InitializeMaps()
		{
			mCommodityInteractionMap = new CommodityInteractionMap(this, "Lot Map");
		}

		/// <summary>
		/// Attaches this lot's SavedData only when the group has none yet, so saved data already
		/// attached to the group is kept.
		/// </summary>
		public void AttachSaveGroup(IScriptObjectGroup isog)
		{
			object obj = isog.FindAttachedObject(typeof(SavedData));
			if (obj == null)
			{
				isog.AttachObject(mSavedData);
			}
		}

		/// <summary>
		/// A lot id of ulong.MaxValue reads from the global object group; any other id reads from
		/// the group keyed by that id. Missing managers in older saved data are recreated, which
		/// includes the tomb room manager that the constructor leaves null.
		/// </summary>
		private void LoadSaveManager_ObjectGroupsPostLoad()
		{
			IScriptObjectGroup scriptObjectGroup = (mLotId == ulong.MaxValue) ? LoadSaveManager.GetGlobalObjectGroup() : LoadSaveManager.GetObjectGroup(new ObjectGuid(mLotId));
			if (scriptObjectGroup != null)
			{
				object obj = scriptObjectGroup.FindAttachedObject(typeof(SavedData));
				SavedData savedData = obj as SavedData;
				if (savedData != null)
				{
					mSavedData = savedData;
					// The loaded alarm manager is given this lot's id, as the constructor does for
					// a new one.
					mSavedData.mAlarmManager.LotId = mLotId;
					if (mSavedData.mPuddleManager == null)
					{
						mSavedData.mPuddleManager = new PuddleManager();
					}
					if (mSavedData.mFireManager == null)
					{
						mSavedData.mFireManager = new FireManager();
					}
					if (mSavedData.mTombRoomManager == null)
					{
						mSavedData.mTombRoomManager = new TombRoomManager(mLotId);
					}
					if (mSavedData.mLaundryManager == null)
					{
						mSavedData.mLaundryManager = new LaundryManager();
					}
				}
			}
		}

		/// <summary>
		/// Registers the lot's interactions. Some depend on which expansions are installed, and a
		/// block of career and renovation interactions is skipped on vacation.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			AddInteraction(VisitLot.Singleton);
			AddInteraction(VisitLotWith.VisitWithSingleton);
			AddInteraction(VisitCommunityLot.Singleton);
			AddInteraction(VisitCommunityLotWith.VisitWithSingleton);
			AddInteraction(SneakIntoHouse.Singleton);
			AddInteraction(PurchaseVenue.Singleton);
			AddInteraction(CollectMoney.Singleton);
			AddInteraction(BuyOnThisLot.Singleton);
			AddInteraction(BuildOnThisLot.Singleton);
			AddInteraction(MoveToThisLot.Singleton);
			AddInteraction(CheckUpgradeRequirements.Singleton);
			AddInteraction(Door.PrankDoorbellDitch.Singleton);
			AddInteraction(Door.PrankFlamingBag.Singleton);
			AddInteraction(Door.PrankThrowingEggs.Singleton);
			AddInteraction(TrickOrTreatSituation.TrickOrTreat.Singleton);
			AddInteraction(Island.Helm.LotProxy.Singleton);
			AddInteraction(Island.Helm.ReturnToPortLotProxy.Singleton);
			AddInteraction(Island.Helm.MoveToPortLotProxy.Singleton);
			AddInteraction(Island.Houseboat.GoBelowDeck.LotProxySingleton);
			if (GameUtils.IsInstalled(ProductVersion.EP10))
			{
				AddInteraction(FrontDeskProxyInteractions.Singleton);
			}
			if (GameUtils.IsInstalled(ProductVersion.EP11))
			{
				AddInteraction(AskToStayOverDescendantHome.Singleton);
				// This interaction is also registered on the map for this lot, not only on the
				// lot.
				Map.AddInteraction(AskToStayOverDescendantHome.Singleton, this);
			}
			if (!GameUtils.IsOnVacation())
			{
				if (GameUtils.IsInstalled(ProductVersion.EP2))
				{
					AddInteraction(InteriorDesigner.EnterRenovationMode.Singleton);
					AddInteraction(InteriorDesigner.CompleteRenovation.Singleton);
					AddInteraction(Stakeout.Singleton);
					AddInteraction(JoinStylistActiveCareer.Singleton);
					AddInteraction(JoinFirefighterActiveCareer.Singleton);
					AddInteraction(BreakIntoHouse.Singleton);
					AddInteraction(GoToOccupationJobLocation.FirefighterSingleton);
				}
				if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
				{
					AddInteraction(GoToOccupationJobLocation.Singleton);
				}
				AddInteraction(ConvertToResort.Singleton);
			}
			Map.AddInteraction(SwipeSomethingAutonomous.Singleton, this);
			Map.AddInteraction(ContemplateSomethingAutonomous.Singleton, this);
			// Only the two visit interactions are advertised through MetaAds.
			MetaAds.Add(new InteractionObjectPair(VisitLot.Singleton, this));
			MetaAds.Add(new InteractionObjectPair(VisitCommunityLot.Singleton, this));
		}

		/// <summary>
		/// On a residential lot that is not the selected sim's home, picking the lot triggers the
		/// visiting tutorial.
		/// </summary>
		public override void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
		{
			if (IsResidentialLot)
			{
				Sim selectedActor = PlumbBob.SelectedActor;
				if (selectedActor != null && selectedActor.LotHome != this)
				{
					Tutorialette.TriggerLesson(Lessons.Visiting, null);
				}
			}
			BuildableShell[] buildableShells = BuildableShells;
			// The loop body returns straight away, so the pick goes to the first buildable shell
			// only and the base pick is skipped. The base pick runs only when the lot has no
			// shells.
			foreach (BuildableShell buildableShell in buildableShells)
			{
				buildableShell.OnPick(eventArgs, gameObjectHit);
				return;
			}
			base.OnPick(eventArgs, gameObjectHit);
		}

		/// <summary>
		/// Runs the same tutorial check as OnPick but always uses the base pick, without forwarding
		/// to buildable shells.
		/// </summary>
		public void OnHouseholdPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
		{
			if (IsResidentialLot)
			{
				Sim selectedActor = PlumbBob.SelectedActor;
				if (selectedActor != null && selectedActor.LotHome != this)
				{
					Tutorialette.TriggerLesson(Lessons.Visiting, null);
				}
			}
			base.OnPick(eventArgs, gameObjectHit);
		}

		protected override void AddCheatInteractions(List<InteractionDefinition> cheatInteractions)
		{
			if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
			{
				cheatInteractions.Add(SpawnJob.Singleton);
			}
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DisplayLevelDown.Singleton);
			debugInteractions.Add(DisplayLevelUp.Singleton);
			debugInteractions.Add(MoveHouseholdIn.Singleton);
			debugInteractions.Add(MoveHouseholdOut.Singleton);
			debugInteractions.Add(AddToHousehold.Singleton);
			debugInteractions.Add(DisplayLevelAllDown.Singleton);
			debugInteractions.Add(DisplayLevelAllUp.Singleton);
			debugInteractions.Add(BuildOnThisLot.DebugSingleton);
			debugInteractions.Add(BuyOnThisLot.DebugSingleton);
			debugInteractions.Add(BulldozeThisLot.Singleton);
			debugInteractions.Add(MoveLotToGameBin.Singleton);
			debugInteractions.Add(MoveHouseholdToGameBin.Singleton);
			debugInteractions.Add(IsLotEmpty.Singleton);
			debugInteractions.Add(GenerateLotThumbnails.Singleton);
			debugInteractions.Add(GenerateHouseholdThumbnail.Singleton);
			debugInteractions.Add(GenerateHolidayGreetingCard.Singleton);
			debugInteractions.Add(GeneratePromPicture.Singleton);
			debugInteractions.Add(GenerateEquestrianPicture.Singleton);
			debugInteractions.Add(DeleteObjectsInMeterRange.Singleton);
			debugInteractions.Add(RebuildLotCompositors.Singleton);
            debugInteractions.Add(Debug_SpawnPortalIntro.Singleton);
        }

		/// <summary>
		/// Must run after the world has loaded, because every value comes from World queries keyed
		/// by mLotId. The name comes from the localized name key if one exists, from the raw key if
		/// it has no localization string, and from World.GetLotName when there is no key.
		/// </summary>
		public void PostWorldLoad()
		{
			string lotNameKey = World.GetLotNameKey(mLotId);
			if (!string.IsNullOrEmpty(lotNameKey))
			{
				if (Localization.HasLocalizationString(lotNameKey))
				{
					mName = Localization.LocalizeString(lotNameKey, new object[0]);
				}
				else
				{
					mName = lotNameKey;
				}
			}
			else
			{
				mName = World.GetLotName(mLotId);
			}
			mFileName = World.GetLotSaveFileName(mLotId);
			mAllowBuildBuyEdit = World.GetLotBuildBuyEnabledFlag(mLotId);
			mCommercialSubType = World.GetCommercialLotSubType(mLotId);
			mResidentialSubType = World.GetResidentialLotSubType(mLotId);
			mbIsEP10HouseboatLot = World.IsHouseboatLot(mLotId);
			// A houseboat lot is reparented only when saved data recorded a parent.
			if (mbIsEP10HouseboatLot && mSavedData.mHouseboatParent != ObjectGuid.InvalidObjectGuid)
			{
				World.ParentLotToHouseboat(LotId, mSavedData.mHouseboatParent);
			}
			UpdateLotPosition();
			CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
			UpdateVirtualResidentialSlots();
			// A non-residential lot with a subtype falls back to a storefront with the default
			// name and no description in three cases: no meta-autonomy tuning exists for its venue
			// type, its name is an unlocalized string containing "CatalogObjects/Name:" or
			// "World/", or its subtype is not listed in sCommnunityTypeData.
			if (mLotType != LotType.Residential && mCommercialSubType != CommercialLotSubType.kInvalid)
			{
				MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(GetMetaAutonomyVenueType());
				bool isKnownSubType = false;
				foreach (CommercialSubTypeData typeData in sCommnunityTypeData)
				{
					if (typeData.CommercialLotSubType == mCommercialSubType)
					{
						isKnownSubType = true;
						break;
					}
				}
				if (tuning == null || (!string.IsNullOrEmpty(mName) && !Localization.HasLocalizationString(mName) && (mName.Contains("CatalogObjects/Name:") || mName.Contains("World/"))) || !isKnownSubType)
				{
					CommercialLotSubType = CommercialLotSubType.kWLCStorefront;
					Name = GetDefaultLotName(mLotType);
					Description = string.Empty;
					// The meta-autonomy type is recalculated because the subtype just changed.
					CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
					mSavedData.mHasVirtualResidentialSlots = false;
				}
			}
			else if (mLotType == LotType.Residential && mName != null && !IsValidName(mName))
			{
				Name = GetDefaultLotName(mLotType);
				Description = string.Empty;
			}
			// Without EP9 installed, an apartment lot loses its residential subtype.
			if (IsApartmentLot && !GameUtils.IsInstalled(ProductVersion.EP9))
			{
				ResidentialLotSubType = ResidentialLotSubType.kInvalid;
			}
			// A community lot without a commercial subtype gets one derived from its meta-autonomy
			// type.
			if (IsCommunityLot && mCommercialSubType == CommercialLotSubType.kInvalid)
			{
				CommercialLotSubType = GetCommercialLotSubTypeFromMetaAutonomyType();
			}
			if (mStreetParking == null && !IsWorldLot)
			{
				UpdateStreetParking();
			}
			// Caches portal connection objects per room; GetObjectsInRoom then reads this cache
			// for that type.
			CacheRoomObjects<IPortalConnectionObject>();
			PortalPathPlan += Sim.OnPortalPathPlan;
			if (mVenueAmbienceManager == null)
			{
				mVenueAmbienceManager = new VenueAmbienceManager(this);
			}
			// Passes true only when no cost was cached, which is marked by -1 in saved data.
			UpdateCachedValues(mSavedData.mCachedCost == -1);
		}

		/// <summary>
		/// Shared by Dispose() and the finalizer; fromDtor is true only when the finalizer calls
		/// it.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			StopLotVfx();
			mCommodityInteractionMap.Dispose();
			if (mSims != null)
			{
				mSims.Clear();
			}
			if (mAnimals != null)
			{
				mAnimals.Clear();
			}
			if (mObjectsToLookAtPerRoom != null)
			{
				mObjectsToLookAtPerRoom.Clear();
			}
			if (mSavedData.mReactions != null)
			{
				// Each broadcaster is disposed and then removed if it is still in the list.
				// Without the removal, index 0 would stay the same item and the loop would never
				// end.
				while (mSavedData.mReactions.Count > 0)
				{
					ReactionBroadcaster reactionBroadcaster = mSavedData.mReactions[0];
					reactionBroadcaster.Dispose();
					if (mSavedData.mReactions.Contains(reactionBroadcaster))
					{
						mSavedData.mReactions.Remove(reactionBroadcaster);
					}
				}
			}
			if (CurrEggHuntController != null)
			{
				CurrEggHuntController.StopAndCleanEggHunt();
				CurrEggHuntController = null;
			}
			Autonomy.Autonomy.RemovePublicMetaObject(this);
			LoadSaveManager.ObjectGroupsPostLoad -= LoadSaveManager_ObjectGroupsPostLoad;
			AlarmManager alarmManager = AlarmManager;
			if (alarmManager != null)
			{
				alarmManager.RemoveAlarm(mCheckMailTimer);
				alarmManager.RemoveAlarm(mEmptyTrashTimer);
				alarmManager.RemoveAlarm(mGardenOutsideTimer);
				// The enchantment and VFX alarms are removed from AlarmManager.Global, not from
				// the lot's own manager. Their handles are reset to kInvalidHandle.
				if (mEnchantmentAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.Global.RemoveAlarm(mEnchantmentAlarmHandle);
					mEnchantmentAlarmHandle = AlarmHandle.kInvalidHandle;
				}
				if (mVfxAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.Global.RemoveAlarm(mVfxAlarmHandle);
					mVfxAlarmHandle = AlarmHandle.kInvalidHandle;
				}
				alarmManager.RemoveAlarm(mGoHomeForSeasonChangeTimer);
				DeleteTriggerVolumeTimer();
				if (LotManager.sDebugDestroyedAlarmManagers != null)
				{
					LotManager.sDebugDestroyedAlarmManagers.Add(alarmManager);
				}
				// The lot's alarm manager is disposed only after its timers are removed. It is
				// then cleared, so the AlarmManager property will see null after this.
				mSavedData.mAlarmManager.Dispose();
				mSavedData.mAlarmManager = null;
			}
			TryTurnOffHolidayHouseLights();
			mRoomRestrictionCheckCallbacks.Clear();
			// After an explicit Dispose, finalization is suppressed so Dispose(true) does not run
			// a second time.
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			Dispose(false);
		}

		~Lot()
		{
			Dispose(true);
		}

		protected override string DefineToString()
		{
			// LotId is written as 16 hex digits, so id 0xAB shows as 0x00000000000000ab.
			return string.Format("{0:s} 0x{1:x16} {2:s} {3:s}", GetClassName(), LotId, (mLotType != LotType.Residential) ? "Commercial" : "Residential", GetMetaAutonomyType.ToString());
		}

		public override string ToTooltipString()
		{
			return string.Format("{0:s} {1:s} Name: {2:s} Filename: {3:s} \nLotID: {4:x}", GetClassName(), (mLotType != LotType.Residential) ? "Commercial" : "Residential", Name, FileName, LotId);
		}

		/// <summary>
		/// Fires the hover trigger each time a tooltip is built.
		/// </summary>
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			TriggerOnHover();
			return new SimpleTextTooltip(ToTooltipString(), !LotManager.DisplayLotTooltip);
		}

		public void LogDumpSummary()
		{
			mCommodityInteractionMap.LogDumpSummary();
			if (Household != null)
			{
				Household.LogDumpSummary();
			}
		}

		public void LogDumpDetails()
		{
			mCommodityInteractionMap.LogDumpDetails();
			if (Household != null)
			{
				Household.LogDumpDetails();
			}
		}

		/// <summary>
		/// Builds a "C " or "R " prefix plus the hex lot id. A household name is added when there
		/// is one; otherwise the rabbit hole's type name is added when the lot holds exactly one,
		/// for example "C SomeRabbitHole (0x00000000000000ab)".
		/// </summary>
		public string ComboBoxDisplayMember
		{
			get
			{
				string lotIdText = string.Format("0x{0:x16}", mLotId);
				string prefix = IsCommunityLot ? "C " : "R ";
				if (Household != null)
				{
					return prefix + Household.Name + " (" + lotIdText + ")";
				}
				RabbitHole[] rabbitHoles = GetObjects<RabbitHole>();
				if (rabbitHoles.Length == 1)
				{
					return prefix + rabbitHoles[0].GetType().Name + " (" + lotIdText + ")";
				}
				return prefix + lotIdText;
			}
		}

		public virtual uint CountObjects<T>() where T : class
		{
			return Queries.CountObjects<T>(this);
		}

		public virtual T[] GetObjects<T>() where T : class
		{
			return Queries.GetObjects<T>(this);
		}

		/// <summary>
		/// A null predicate returns every object of type T as a new list.
		/// </summary>
		public List<T> GetObjects<T>(Predicate<T> predicate) where T : class
		{
			if (predicate == null)
			{
				return new List<T>(GetObjects<T>());
			}
			List<T> list = new List<T>();
			T[] objects = GetObjects<T>();
			foreach (T item in objects)
			{
				if (predicate(item))
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Without a test it takes the engine's count directly and builds no list.
		/// </summary>
		private uint CountObjects(Type type, QueriesTestFn testFn)
		{
			if (testFn == null)
			{
				return Sims3.SimIFace.Queries.CountObjects(type, LotId);
			}
			return (uint)GetObjects(type, testFn).Count;
		}

		/// <summary>
		/// Returns an empty list, never null, when the engine query yields no array or the array is
		/// not an IGameObject[].
		/// </summary>
		private List<IGameObject> GetObjects(Type type, QueriesTestFn testFn)
		{
			Array objects = Sims3.SimIFace.Queries.GetObjects(type, LotId);
			if (testFn == null)
			{
				if (objects != null)
				{
					return new List<IGameObject>(objects as IGameObject[]);
				}
				return new List<IGameObject>();
			}
			List<IGameObject> list = new List<IGameObject>();
			IGameObject[] gameObjects = objects as IGameObject[];
			if (gameObjects != null)
			{
				foreach (IGameObject gameObject in gameObjects)
				{
					if (testFn(gameObject))
					{
						list.Add(gameObject);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// A portal connection object counts once if any of its room connections matches; the break
		/// stops a second match from counting it again. Unlike GetObjectsInRoom, this does not use
		/// the object caches or the RoomConnectionObject check.
		/// </summary>
		public int CountObjectsInRoom<T>(int roomId) where T : class, IGameObject
		{
			int count = 0;
			IGameObject[] objects = GetObjects<T>();
			foreach (IGameObject gameObject in objects)
			{
				if (gameObject is IPortalConnectionObject)
				{
					int[] roomConnections = (gameObject as IPortalConnectionObject).GetRoomConnections();
					foreach (int connectedRoomId in roomConnections)
					{
						if (connectedRoomId == roomId)
						{
							count++;
							break;
						}
					}
				}
				else if (gameObject.RoomId == roomId)
				{
					count++;
				}
			}
			return count;
		}

		public void CacheRoomObjects<T>() where T : class, IGameObject
		{
			// Removing first lets a repeat call replace the existing cache for the same type.
			mObjectCaches.Remove(typeof(T));
			mObjectCaches.Add(typeof(T), new ObjectCache<T>(this));
		}

		public void RefreshObjectCacheUsers()
		{
			foreach (IObjectCache cache in mObjectCaches.Values)
			{
				cache.RefreshUsers();
			}
		}

		public void RefreshObjectCaches()
		{
			foreach (IObjectCache cache in mObjectCaches.Values)
			{
				cache.Refresh();
			}
		}

		/// <summary>
		/// Each cached type that obj is an instance of starts a refresh of every cache, not only
		/// the matching one.
		/// </summary>
		public void RefreshObjectCachesIfNecessary(IGameObject obj)
		{
			foreach (Type cachedType in mObjectCaches.Keys)
			{
				if (cachedType.IsInstanceOfType(obj))
				{
					RefreshObjectCaches();
				}
			}
		}

		/// <summary>
		/// Returns -1 when no cache exists for T.
		/// </summary>
		public int GetObjectCacheVersion<T>()
		{
			IObjectCache cache;
			if (mObjectCaches.TryGetValue(typeof(T), out cache))
			{
				return cache.Version;
			}
			return -1;
		}

		/// <summary>
		/// Uses the cache for T when one exists. Otherwise it scans every T on the lot: portal
		/// objects match by their room connections, RoomConnectionObject matches by ConnectsToRoom,
		/// and all other objects match by RoomId.
		/// </summary>
		public List<T> GetObjectsInRoom<T>(int roomId) where T : class, IGameObject
		{
			if (mObjectCaches.TryGetValue(typeof(T), out IObjectCache cache))
			{
				return cache.GetObjectsInRoom<T>(roomId);
			}
			List<T> list = new List<T>();
			IGameObject[] objects = GetObjects<T>();
			foreach (IGameObject gameObject in objects)
			{
				if (gameObject is IPortalConnectionObject)
				{
					int[] roomConnections = (gameObject as IPortalConnectionObject).GetRoomConnections();
					foreach (int connectedRoomId in roomConnections)
					{
						if (connectedRoomId == roomId)
						{
							list.Add(gameObject as T);
							break;
						}
					}
					continue;
				}
				if (gameObject is RoomConnectionObject)
				{
					RoomConnectionObject roomConnectionObject = gameObject as RoomConnectionObject;
					if (roomConnectionObject.ConnectsToRoom(roomId))
					{
						list.Add(gameObject as T);
					}
					continue;
				}
				if (gameObject.RoomId == roomId)
				{
					list.Add(gameObject as T);
				}
			}
			return list;
		}

		public int GetAllActorsCount()
		{
			return mSims.Count + mAnimals.Count;
		}

		public int GetSimsCount()
		{
			return mSims.Count;
		}

		public int GetPetsCount()
		{
			return mAnimals.Count;
		}

		/// <summary>
		/// Checks sims first, then animals.
		/// </summary>
		public bool DoesActorExistOnLot(Sim actor)
		{
			if (!mSims.Contains(actor))
			{
				return mAnimals.Contains(actor);
			}
			return true;
		}

		public bool DoesSimExist(Predicate<Sim> test)
		{
			return mSims.Exists(test);
		}

		public List<Sim> GetSims()
		{
			return new List<Sim>(mSims);
		}

		/// <summary>
		/// A null test returns an empty list, unlike GetObjects with a null predicate, which
		/// returns everything.
		/// </summary>
		public List<Sim> GetSims(Predicate<Sim> test)
		{
			List<Sim> list = new List<Sim>();
			if (test == null)
			{
				return list;
			}
			foreach (Sim sim in mSims)
			{
				if (test(sim))
				{
					list.Add(sim);
				}
			}
			return list;
		}

		/// <summary>
		/// Sims are listed before animals.
		/// </summary>
		public List<Sim> GetAllActors()
		{
			List<Sim> list = new List<Sim>();
			if (mSims.Count > 0)
			{
				list.AddRange(mSims);
			}
			if (mAnimals.Count > 0)
			{
				list.AddRange(mAnimals);
			}
			return list;
		}

		public List<Sim> GetAnimals()
		{
			return new List<Sim>(mAnimals);
		}

		/// <summary>
		/// As with GetSims, a null test returns an empty list.
		/// </summary>
		public List<Sim> GetAnimals(Predicate<Sim> test)
		{
			List<Sim> list = new List<Sim>();
			if (test == null)
			{
				return list;
			}
			foreach (Sim animal in mAnimals)
			{
				if (test(animal))
				{
					list.Add(animal);
				}
			}
			return list;
		}

		/// <summary>
		/// An animal matches if its availability flags share any bit with type, not only when all
		/// bits match.
		/// </summary>
		public List<Sim> GetAnimalsOfType(CASAGSAvailabilityFlags type)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim animal in mAnimals)
			{
				if ((animal.SimDescription.GetCASAGSAvailabilityFlags() & type) != 0)
				{
					list.Add(animal);
				}
			}
			return list;
		}

		/// <summary>
		/// Inventory items are refused unless bAllowInventoryObjects is true. Objects that refuse
		/// packing or have no build/buy category flags are rejected next.
		/// </summary>
		public static bool CanObjBePackedOrSold(GameObject obj, bool bAllowInventoryObjects)
		{
			if (!bAllowInventoryObjects && obj.ItemComp != null && obj.ItemComp.InventoryParent != null)
			{
				return false;
			}
			if (!obj.CanObjBePackedOrSold())
			{
				return false;
			}
			if (!obj.GetBuildBuyCategoryFlags(out uint categoryFlags, out uint categoryFlags2, out ulong _, out ulong _))
			{
				return false;
			}
			// Objects passing this category flag test qualify at once; every other object is
			// decided by PackForMovingOverride.
			if ((categoryFlags == 0x80000000u || categoryFlags == 0u) && categoryFlags2 != 0u && categoryFlags2 != 0x80000000u && (categoryFlags2 & 0x40000000u) == 0u)
			{
				return true;
			}
			return obj.PackForMovingOverride();
		}

		/// <summary>
		/// Adds up the Value of every object that can be packed or sold, leaving out objects held
		/// in an inventory. For example, two qualifying objects worth 100 and 250 give 350.
		/// </summary>
		public int CalculateFurnitureWorth()
		{
			int worth = 0;
			GameObject[] objects = GetObjects<GameObject>();
			foreach (GameObject gameObject in objects)
			{
				if (CanObjBePackedOrSold(gameObject, false))
				{
					worth += gameObject.Value;
				}
			}
			return worth;
		}
	}
}
