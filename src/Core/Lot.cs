/*
 * Lot is the game object for one lot, and this part of it handles parking, location opportunities,
 * per-room look-at targets and autonomy classification. For a docked houseboat lot, street parking
 * comes from its port lot. The location-based opportunity lives in mSavedData as an
 * OpportunityHelper: AddLocationBasedOpportunity registers it with OpportunityManager, and the
 * Try/Verify methods act on it for individual sims. A dictionary keyed by room id keeps the
 * objects worth looking at in each room.
 * CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects classifies the lot, then registers
 * most commercial venue kinds with Autonomy as public meta objects.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
	[Persistable(FormatterType=typeof(LotFormatter))]
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		private const string sCommonTestLocalizationKey = "Gameplay/Core/VisitLot";

		public const int kInvalidRoomId = 36863;

		private const int kCorners = 4;

		private const float kMinutesPerTriggerVolumeCheck = 0.1f;

		private const uint kHashObjects = 1695690031u;

		private const uint kLatestNewspaper = 129830637u;

		private const uint kOverrideFrontDoor = 151081945u;

		private const uint kDoorIsHouseholdList = 170418785u;

		private const uint kDoorList = 170418795u;

		private const uint kResidentList = 170418801u;

		/// <summary>
		/// Joins the VisitLot key and the name with a colon, so name "X" is looked up as
		/// "Gameplay/Core/VisitLot:X".
		/// </summary>
		protected static string CommonTestLocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Core/VisitLot:" + name, parameters);
		}

		/// <summary>
		/// Same key building as the overload above, with isFemale passed to Localization so
		/// gendered text can be chosen.
		/// </summary>
		protected static string CommonTestLocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Core/VisitLot:" + name, parameters);
		}

		public StreetParking StreetParking {
			get {
				// A houseboat lot never returns its own mStreetParking. It borrows the port lot's
				// parking only while the boat is Docked with a known port lot, and otherwise
				// returns null. The setter always writes the field, but the getter does not read
				// it for a houseboat lot.
				if (IsHouseboatLot())
				{
					Houseboat houseboat = GetHouseboat();
					if ((houseboat != null) && (houseboat.CurrentStatus == Houseboat.Status.Docked))
					{
						Lot portLot = houseboat.GetPortLot();
						if (portLot != null) {
							return portLot.StreetParking;
						}
					}
					return null;
				}
				return mStreetParking;
			}
			set {
				mStreetParking = value;
			}
		}

		private ulong mLotId;

		private Vector3 mPosition;

		private float mLotEntryRadius;

		private Corners mCorners;

		private Household mHousehold;

		private bool[] mImportedDoorIsHouseholdList;

		private List<ObjectGuid> mImportedDoorList;

		private ulong[] mImportedResidentList;

		private LotDisplayLevelInfo mDisplayLevelInfo;

		private VisualEffect mLotwideVfx;

		private bool mbNeedPrivacyUpdate;

		private PortalPathPlanHandler mOnPortalPathPlanHandler;

		private float mLastTime;

		private bool mIsEditable;

		public bool DisplayLevelChanged;

		public bool FrontDoorCalculatedValidated;

		public bool FrontDoorOverrideValidated;

		public bool BestRouteIntoLotLocationValidated;

		private string mName;

		private string mDescription;

		private string mAddress;

		private string mAddressLocalizationKey;

		private string mFileName;

		private LotType mLotType;

		private ResidentialLotSubType mResidentialSubType;

		private CommercialLotSubType mCommercialSubType;

		private INewspaper mLatestNewspaper;

		private bool mbIsEP10HouseboatLot;

		private AlarmHandle mCheckMailTimer;

		private AlarmHandle mEmptyTrashTimer;

		private AlarmHandle mGardenOutsideTimer;

		private AlarmHandle mGoHomeForSeasonChangeTimer;

		private float mRandomChanceThatChangesOnceADay;

		/// <summary>
		/// Static, so the list is shared by every Lot instance.
		/// </summary>
		private static List<sbyte> sRandomLevels;

		private StreetParking mStreetParking;

		private bool mIsEnchanted;

		private long mEnchantmentStartTime;

		private float mSearchForZombieInterval;

		private VenueAmbienceManager mVenueAmbienceManager;

		/// <summary>
		/// Backing store for the gig list, proprietor and opportunity helper exposed through the
		/// properties below.
		/// </summary>
		private SavedData mSavedData;

		private bool mIsPrivateVenueOpen;

		private CommodityInteractionMap mCommodityInteractionMap;

		public bool IsCelebrityLot;

		public bool IsPurchaseableVenue;

		/// <summary>
		/// Excluded from persistence by Persistable(false).
		/// </summary>
		[Persistable(false)]
		private int mNumberOfPrivacySituations;

		/// <summary>
		/// These accessors read mSavedData without a null check, so they need it to be set first.
		/// </summary>
		private List<Gig> mScheduledGigs {
			get {
				return mSavedData.mScheduledGigs;
			}
			set { mSavedData.mScheduledGigs = value; }
		}

		public Sim mProprietor {
			get {
				return mSavedData.mProprietor;
			}
			set { mSavedData.mProprietor = value; }
		}

		/// <summary>
		/// False when no helper exists, so callers need no separate null check.
		/// </summary>
		public bool HasActiveLocationOpportunity {
			get {
				return (mSavedData.mOpportunityHelper != null) && mSavedData.mOpportunityHelper.Active;
			}
		}

		private OpportunityHelper CurrentOpportunity {
			get {
				return mSavedData.mOpportunityHelper;
			}
		}

		/// <summary>
		/// Reports Undefined when there is no helper.
		/// </summary>
		public OpportunityNames OpportunityType {
			get {
				OpportunityHelper helper = mSavedData.mOpportunityHelper;
				if (helper != null)
				{
					return helper.OpportunityType;
				}
				return OpportunityNames.Undefined;
			}
		}

		public void AddLocationBasedOpportunity(DaysOfTheWeek day, float startTime, float endTime, OpportunityNames op)
		{
			// Wraps across midnight: start 22 and end 2 give (2 - 22 + 24) % 24 = 4 hours, start 9
			// and end 17 give 8, and equal times give 0.
			float duration = (endTime - startTime + 24f) % 24f;
			OpportunityManager.AddLocationBasedOpportunity(op, mLotId);
			// Replaces any earlier helper; the old one is not cancelled here.
			mSavedData.mOpportunityHelper = new OpportunityHelper(this, op, day, startTime, duration);
		}

		/// <summary>
		/// Returns true only if a helper existed. The helper stays in mSavedData after cancelling;
		/// DestroyOpportunity is what clears it.
		/// </summary>
		public bool CancelCurrentOpportunity()
		{
			if ((mSavedData != null) && (mSavedData.mOpportunityHelper != null))
			{
				mSavedData.mOpportunityHelper.CancelOpportunity();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unregisters the opportunity by type before dropping the helper, so OpportunityManager
		/// does not keep it.
		/// </summary>
		private void DestroyOpportunity()
		{
			if (mSavedData.mOpportunityHelper != null)
			{
				OpportunityManager.RemoveLocationBasedOpportunity(mSavedData.mOpportunityHelper.OpportunityType);
			}
			mSavedData.mOpportunityHelper = null;
		}

		public void TryAddLocationOpportunity(Sim sim)
		{
			// Toddlers and younger, sims already holding a special opportunity, and lots without
			// an active helper are all skipped.
			if (sim.SimDescription.ToddlerOrBelow || sim.HasOpportunity(OpportunityCategory.Special) || (CurrentOpportunity == null) || !CurrentOpportunity.Active)
			{
				return;
			}
			// Every sim that passes the guard gets the motive, but only selectable sims are
			// offered the opportunity itself.
			sim.Motives.CreateMotive(CommodityKind.DoLocationOpportunity);
			if (sim.IsSelectable)
			{
				AddOpportunityHelper helper = new AddOpportunityHelper(sim, CurrentOpportunity.OpportunityType);
				// The offer runs later as a one-shot simulator task instead of inside this call.
				Simulator.AddObject(new OneShotFunctionTask(new Function(helper.TryAddOpportunity)));
			}
		}

		public void VerifyLocationOpportunity()
		{
			if (CurrentOpportunity == null)
			{
				return;
			}
			// An opportunity type with no static entry is left as it is; only a known opportunity
			// that fails the lot requirement is cancelled.
			Opportunity opportunity = OpportunityManager.GetStaticOpportunity(CurrentOpportunity.OpportunityType);
			if ((opportunity != null) && !OpportunityManager.CheckTargetLotRequirement(opportunity, this))
			{
				CurrentOpportunity.CancelOpportunity();
			}
		}

		public void TryFailLocationOpportunity(Sim sim)
		{
			if (CurrentOpportunity == null)
			{
				return;
			}
			// Runs whenever a helper exists, even an inactive one. The opportunity is failed only
			// for a selectable sim holding a special opportunity.
			sim.Motives.RemoveMotive(CommodityKind.DoLocationOpportunity);
			if (sim.IsSelectable && sim.HasOpportunity(OpportunityCategory.Special))
			{
				sim.OpportunityManager.FailOpportunity(CurrentOpportunity.OpportunityType);
			}
		}

		/// <summary>
		/// These static getters expose the matching k-prefixed tuning values unchanged.
		/// </summary>
		public static float AutonomousVisitFrequencyInDays {
			get {
				return kAutonomousVisitFrequencyInDays;
			}
		}

		public static float ConeAngleWhenRoutingToDoor {
			get {
				return kConeAngleWhenRoutingToDoor;
			}
		}

		public static float MinRestTimeOutsideRabbitHole {
			get {
				return kMinRestTimeOutsideRabbitHole;
			}
		}

		public static float MaxRestTimeOutsideRabbitHole {
			get {
				return kMaxRestTimeOutsideRabbitHole;
			}
		}

		public static float ChanceOfBringingOtherPeopleToCommunityLot {
			get {
				return kChanceOfBringingOtherPeopleToCommunityLot;
			}
		}

		public static float ChanceOfBringingPetsToCommunityLot {
			get {
				return kChanceOfBringingPetsToCommunityLot;
			}
		}

		public static float ChanceOfGoingToCommunityLotByCar {
			get {
				return kChanceOfGoingToCommunityLotByCar;
			}
		}

		/// <summary>
		/// Creates the room's list on first use. Nothing checks for duplicates, so adding the same
		/// object twice stores it twice.
		/// </summary>
		public void AddRoomLookAt(GameObject gameObject, int roomId)
		{
			List<GameObject> list;
			if (!mObjectsToLookAtPerRoom.TryGetValue(roomId, out list))
			{
				list = new List<GameObject>();
				mObjectsToLookAtPerRoom.Add(roomId, list);
			}
			list.Add(gameObject);
		}

		/// <summary>
		/// False when the room has no list or the object is not in it. List.Remove takes out only
		/// the first occurrence.
		/// </summary>
		public bool RemoveRoomLookAt(GameObject gameObject, int roomId)
		{
			List<GameObject> list;
			return mObjectsToLookAtPerRoom.TryGetValue(roomId, out list) && list.Remove(gameObject);
		}

		/// <summary>
		/// Removes one occurrence of the object from each room's list. Emptied lists stay in the
		/// dictionary.
		/// </summary>
		public void ValidateNoLeakedLookAts(GameObject gameObject)
		{
			foreach (List<GameObject> list in mObjectsToLookAtPerRoom.Values)
			{
				list.Remove(gameObject);
			}
		}

		/// <summary>
		/// Returns the stored list itself, or null for an unknown room, so changing the result
		/// changes the registry.
		/// </summary>
		public List<GameObject> ObjectsToLookAtInRoom(int roomId)
		{
			List<GameObject> result;
			mObjectsToLookAtPerRoom.TryGetValue(roomId, out result);
			return result;
		}

		public List<GameObject> ObjectsToLookAtInRoom(int roomId, bool includeSims)
		{
			// With includeSims true, the stored list comes back unchanged and may be empty rather
			// than null.
			List<GameObject> list = ObjectsToLookAtInRoom(roomId);
			// Sims are removed from a copy, so the stored list for the room keeps them for later
			// callers.
			if ((list != null) && (!includeSims)) {
				list = new List<GameObject>(list);
				list.RemoveAll((GameObject o) => o is Sim);
				// An emptied list is reported as null so callers need only one "nothing to look
				// at" check; the stored list stays in the dictionary.
				if (list.Count == 0)
				{
					list = null;
				}
			}
			return list;
		}

		public void CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects()
		{
			// Residential lots are never added to the public meta objects.
			if (LotType == LotType.Residential)
			{
				mMetaAutonomyType = MetaAutonomyType.Residential;
			}
			else
			{
				// The switch below reads mMetaAutonomyType, so this update must run first.
				UpdateCommercialMetaAutonomyType();
				switch (mMetaAutonomyType)
				{
					case MetaAutonomyType.BigPark:
					case MetaAutonomyType.SmallPark:
					case MetaAutonomyType.Pool:
					case MetaAutonomyType.Graveyard:
					case MetaAutonomyType.Library:
					case MetaAutonomyType.Gym:
					case MetaAutonomyType.ArtGallery:
					case MetaAutonomyType.FishingVenue:
					case MetaAutonomyType.BeachVenue:
					case MetaAutonomyType.MiscellaneousExpectingPeople:
					case MetaAutonomyType.Dojo:
					case MetaAutonomyType.Market:
					case MetaAutonomyType.ChineseGarden:
					case MetaAutonomyType.Nectary:
					case MetaAutonomyType.MarketSmall:
					case MetaAutonomyType.BaseCamp:
					case MetaAutonomyType.ConsignmentStore:
					case MetaAutonomyType.Laundromat:
					case MetaAutonomyType.Salon:
					case MetaAutonomyType.FireStation:
					case MetaAutonomyType.Junkyard:
					case MetaAutonomyType.Hangout:
					case MetaAutonomyType.DiveBarSports:
					case MetaAutonomyType.DiveBarIrish:
					case MetaAutonomyType.DiveBarCriminal:
					case MetaAutonomyType.CocktailLoungeAsian:
					case MetaAutonomyType.CocktailLoungeVampire:
					case MetaAutonomyType.CocktailLoungeCelebrity:
					case MetaAutonomyType.DanceClubRave:
					case MetaAutonomyType.DanceClubPool:
					case MetaAutonomyType.DanceClubLiveMusic:
					case MetaAutonomyType.HorseRanch:
					case MetaAutonomyType.PetStore:
					case MetaAutonomyType.EquestrianCenter:
					case MetaAutonomyType.Bistro:
					case MetaAutonomyType.PerformanceClub:
					case MetaAutonomyType.PrivateVenue:
					case MetaAutonomyType.BigShow:
					case MetaAutonomyType.PotionShopConsignmentStore:
					case MetaAutonomyType.WerewolfBar:
					case MetaAutonomyType.Mausoleum:
					case MetaAutonomyType.Arboretum:
					case MetaAutonomyType.GypsyCaravan:
					case MetaAutonomyType.VaultOfAntiquity:
					case MetaAutonomyType.FestivalLot:
					case MetaAutonomyType.Dormitory:
					case MetaAutonomyType.Fraternity:
					case MetaAutonomyType.Sorority:
					case MetaAutonomyType.StudentUnion:
					case MetaAutonomyType.RebelHangout:
					case MetaAutonomyType.UniversityHangout:
					case MetaAutonomyType.NerdShop:
					case MetaAutonomyType.Arcade:
					case MetaAutonomyType.CoffeeShop:
					case MetaAutonomyType.GroupSciencePark:
					case MetaAutonomyType.Resort:
					case MetaAutonomyType.Diving:
					case MetaAutonomyType.Port:
					case MetaAutonomyType.BaseCampFuture:
					case MetaAutonomyType.BotEmporium:
					case MetaAutonomyType.CommunityLivingCenter:
					case MetaAutonomyType.Cafeteria:
					case MetaAutonomyType.GalleryShop:
					case MetaAutonomyType.RecreationPark:
					case MetaAutonomyType.Wasteland:
					case MetaAutonomyType.FutureBar:
					case MetaAutonomyType.DerelictFutureBeach:
					{
						Sims3.Gameplay.Autonomy.Autonomy.AddPublicMetaObject(this);
						break;
					}
					// Dog parks and cat jungles also re-run terrain placement on every pet bowl on
					// the lot.
					case MetaAutonomyType.DogPark:
					case MetaAutonomyType.CatJungle:
					{
						Sims3.Gameplay.Autonomy.Autonomy.AddPublicMetaObject(this);
						foreach (IPetBowl petBowl in GetObjects<IPetBowl>())
						{
							petBowl.OnHandToolPlacementOnTerrainBase();
						}
						break;
					}
				}
			}
			// Runs for both residential and commercial lots.
			UpdateActiveTopics();
		}
	}
}
