/*
 * Gives a lot its public state: simple values kept in mSavedData, strings fetched lazily from
 * World and cached on the object, and lot type and subtype kept in step with World. The type and
 * subtype setters gate on each other: subtype setters only take effect on a lot of the matching
 * type, and commercial subtypes are read through a mapping that reports some tagged subtypes as
 * others. Several derived values are cached: cost, celebrity and venue flags, and buildable
 * shells. UpdateCachedValues must run again after the lot's objects or worth change. Other
 * properties combine lot state with household, real estate and game state queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Metadata;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.HobbiesSkills;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Like most simple properties below, this reads and writes mSavedData rather than a field
		/// on the Lot itself.
		/// </summary>
		public DateAndTime TimeOfLastBuildBuy
		{
			get
			{
				return mSavedData.mTimeOfLastBuildBuy;
			}
			set
			{
				mSavedData.mTimeOfLastBuildBuy = value;
			}
		}

		public SimDescription LastDiedSim
		{
			get
			{
				return mSavedData.mLastDiedSim;
			}
			set
			{
				mSavedData.mLastDiedSim = value;
			}
		}

		public int NumDeathsOnLot
		{
			get
			{
				return mSavedData.mNumDeathsOnLot;
			}
			set
			{
				mSavedData.mNumDeathsOnLot = value;
			}
		}

		public bool ShouldBlockAutomousInstrumentUsage
		{
			get
			{
				return mSavedData.mShouldBlockAutomousInstrumentUsage;
			}
			set
			{
				mSavedData.mShouldBlockAutomousInstrumentUsage = value;
			}
		}

		/// <summary>
		/// Unlike its neighbours, this is held in a field on the Lot (mLatestNewspaper), not in
		/// mSavedData.
		/// </summary>
		public INewspaper LatestNewspaper
		{
			get
			{
				return mLatestNewspaper;
			}
			set
			{
				mLatestNewspaper = value;
			}
		}

		public EggHuntController CurrEggHuntController
		{
			get
			{
				return mSavedData.mEggHuntController;
			}
			set
			{
				mSavedData.mEggHuntController = value;
			}
		}

		/// <summary>
		/// Only the first IScubaBuoy returned is read or changed. With no buoy the getter returns
		/// -1 and the setter does nothing.
		/// </summary>
		public int RequiredDivingLevel
		{
			get
			{
				IScubaBuoy[] buoys = GetObjects<IScubaBuoy>();
				if ((buoys != null) && (buoys.Length > 0))
				{
					return buoys[0].RequiredDivingSkill;
				}
				return -1;
			}

			set
			{
				IScubaBuoy[] buoys = GetObjects<IScubaBuoy>();
				if ((buoys != null) && (buoys.Length > 0))
				{
					buoys[0].RequiredDivingSkill = value;
				}
			}
		}

		/// <summary>
		/// Each read calls UpdateDisplayLevelInfo first, so the value reflects the current state
		/// rather than an earlier refresh.
		/// </summary>
		public int CurrentLotDisplayLevel
		{
			get
			{
				UpdateDisplayLevelInfo();
				return mDisplayLevelInfo.mCurrent;
			}
		}

		public int InitialLotDisplayLevel
		{
			get
			{
				UpdateDisplayLevelInfo();
				return mDisplayLevelInfo.mInitialDisplayLevel;
			}
		}

		/// <summary>
		/// A plain stored value, not refreshed like the two display-level properties above.
		/// </summary>
		public int LastDisplayedLevel
		{
			get
			{
				return mSavedData.mLastDisplayedLevel;
			}
			set
			{
				mSavedData.mLastDisplayedLevel = value;
			}
		}

		public ArrayList MetaAds
		{
			get
			{
				return mMetaAds;
			}
		}

		public override Vector3 Position
		{
			get
			{
				return mPosition;
			}
		}

		/// <summary>
		/// Uses the houseboat display position when World provides one for this lot; otherwise it
		/// falls back to the same value as Position.
		/// </summary>
		public override Vector3 DisplayPosition
		{
			get
			{
				Vector3 displayPosition;
				if (World.GetWorldToHouseboatDisplayPosition(LotId, mPosition, out displayPosition))
				{
					return displayPosition;
				}
				return mPosition;
			}
		}

		/// <summary>
		/// Null or empty names count as valid. A name containing "EP01/" or "EP02/" is rejected
		/// only when the matching product version is not installed. For example, "EP02/Foo" returns
		/// false without EP2 and true with it.
		/// </summary>
		public static bool IsValidName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return true;
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP1))
			{
				if (name.Contains("EP01/"))
				{
					return false;
				}
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP2))
			{
				if (name.Contains("EP02/"))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only community and residential lots get a localized default; any other type gets an
		/// empty string.
		/// </summary>
		public static string GetDefaultLotName(LotType type)
		{
			switch (type)
			{
				case LotType.Community:
					{
						return Localization.LocalizeString("Gameplay/Core/Lot/CommunityLotName:None", new object[0]);
					}
				case LotType.Residential:
					{
						return Localization.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:LotName", new object[0]);
					}
			}
			return string.Empty;
		}

		/// <summary>
		/// The getter reloads mName through RawName on every read. On a community lot, a nonempty
		/// LotName on the first SeasonalLotMarker is returned instead, while mName keeps the raw
		/// name.
		/// </summary>
		public string Name
		{
			get
			{
				mName = RawName;
				if (IsCommunityLot)
				{
					SeasonalLotMarker[] markers = GetObjects<SeasonalLotMarker>();
					if (markers.Length > 0)
					{
						string holidayName = markers[0].LotName;
						if (!string.IsNullOrEmpty(holidayName))
						{
							return holidayName;
						}
					}
				}
				return mName;
			}
			// On a holiday-event subtype the value goes to the first marker, and only if that
			// marker already has a nonempty name. With no marker or an empty name, nothing is
			// written. Every other subtype writes through RawName.
			set
			{
				if (CommercialLotSubType == CommercialLotSubType.kEP12_HolidayEvent)
				{
					SeasonalLotMarker[] markers = GetObjects<SeasonalLotMarker>();
					if (markers.Length > 0)
					{
						SeasonalLotMarker marker = markers[0];
						string holidayName = marker.LotName;
						if (!string.IsNullOrEmpty(holidayName))
						{
							marker.LotName = value;
						}
					}
				}
				else
				{
					RawName = value;
				}
			}
		}

		/// <summary>
		/// Fills mName only while it is empty. If World has a name key, the getter uses the
		/// localized string for it, or the key itself when no localization exists; without a key it
		/// uses World's plain lot name. An empty result is looked up again on the next read.
		/// </summary>
		public string RawName
		{
			get
			{
				if (string.IsNullOrEmpty(mName))
				{
					string key = World.GetLotNameKey(mLotId);
					if (!string.IsNullOrEmpty(key))
					{
						if (Localization.HasLocalizationString(key))
						{
							mName = Localization.LocalizeString(key, new object[0]);
						}
						else
						{
							mName = key;
						}
					}
					else
					{
						mName = World.GetLotName(mLotId);
					}
				}
				return mName;
			}
			// After writing, the getter reads the name back from World, so the cache holds what
			// World reports rather than the value as passed.
			set
			{
				World.SetLotName(mLotId, value);
				mName = World.GetLotName(mLotId);
			}
		}

		public string NameLocalizationKey
		{
			get
			{
				return World.GetLotNameKey(mLotId);
			}
		}

		/// <summary>
		/// Same lazy cache as RawName. An empty description is requested from World again on each
		/// read, and the setter re-reads the stored value after writing.
		/// </summary>
		public string Description
		{
			get
			{
				if (string.IsNullOrEmpty(mDescription))
				{
					mDescription = World.GetLotDescription(mLotId);
				}
				return mDescription;
			}
			set
			{
				World.SetLotDescription(mLotId, value);
				mDescription = World.GetLotDescription(mLotId);
			}
		}

		public string DescriptionLocalizationKey
		{
			get
			{
				return World.GetLotDescriptionKey(mLotId);
			}
		}

		/// <summary>
		/// Unlike RawName, this is recomputed from the key on every read when a key exists. With no
		/// key, the earlier cached address is kept, or an empty string is used, so the result is
		/// never null.
		/// </summary>
		public string Address
		{
			get
			{
				string key = AddressLocalizationKey;
				if (!string.IsNullOrEmpty(key))
				{
					if (Localization.HasLocalizationString(key))
					{
						mAddress = Localization.LocalizeString(key, new object[0]);
					}
					else
					{
						mAddress = key;
					}
				}
				else if (mAddress == null)
				{
					mAddress = string.Empty;
				}
				return mAddress;
			}
		}

		/// <summary>
		/// Cached the first time World returns a nonempty key.
		/// </summary>
		public string AddressLocalizationKey
		{
			get
			{
				if (string.IsNullOrEmpty(mAddressLocalizationKey))
				{
					mAddressLocalizationKey = World.GetLotAddressKey(mLotId);
				}
				return mAddressLocalizationKey;
			}
		}

		public string FileName
		{
			get
			{
				if (string.IsNullOrEmpty(mFileName))
				{
					mFileName = World.GetLotSaveFileName(mLotId);
				}
				return mFileName;
			}
		}

		/// <summary>
		/// Both subtype fields are reset to generic on every set; the fields are assigned directly,
		/// not through the subtype setters. RealEstateManager is notified only when the type
		/// actually changes. EnsureLotObjects runs on every set.
		/// </summary>
		public LotType LotType
		{
			get
			{
				return mLotType;
			}
			set
			{
				LotType temp = mLotType;
				mLotType = value;
				World.SetLotType(mLotId, mLotType);
				mResidentialSubType = ResidentialLotSubType.kGenericLotSubType;
				mCommercialSubType = CommercialLotSubType.kGenericLotSubType;
				if (temp != mLotType)
				{
					RealEstateManager.OnLotUpdateType(this);
				}
				EnsureLotObjects();
			}
		}

		/// <summary>
		/// The type is set first so the subtype setters see the new type. Each setter ignores a
		/// subtype that doesn't match it. For example, SetLotType(Community, r, kDormitory) leaves
		/// the residential field unchanged and stores kDormitory. RealEstateManager is notified
		/// even when nothing changed.
		/// </summary>
		public void SetLotType(LotType type, ResidentialLotSubType resType, CommercialLotSubType comType)
		{
			mLotType = type;
			World.SetLotType(mLotId, mLotType);
			ResidentialLotSubType = resType;
			CommercialLotSubType = comType;
			RealEstateManager.OnLotUpdateType(this);
			EnsureLotObjects();
		}

		public ResidentialLotSubType ResidentialLotSubType
		{
			get
			{
				return mResidentialSubType;
			}
			// Writes through to World only on a residential lot and only when the value differs.
			set
			{
				if ((LotType == LotType.Residential) && (value != mResidentialSubType))
				{
					mResidentialSubType = value;
					World.SetResidentialLotSubType(LotId, mResidentialSubType);
				}
			}
		}

		public bool IsReservedForPlayer
		{
			get
			{
				return ((LotType == LotType.Residential) && ((mResidentialSubType == ResidentialLotSubType.kReservedForPlayer) || (mResidentialSubType == ResidentialLotSubType.kReservedForPlayerPlusRelatives)));
			}
		}

		/// <summary>
		/// A null sim returns false. The sim's home lot always counts. Any other lot counts only
		/// when it is residential (dormitories included), the sim is selectable, and the
		/// household's RealEstateManager lists the lot as a property.
		/// </summary>
		public bool IsResidentialOwnedBy(Sim sim)
		{
			if (sim != null)
			{
				if (sim.LotHome == this)
				{
					return true;
				}
				if (IsResidentialLot && sim.IsSelectable)
				{
					RealEstateManager manager = sim.Household.RealEstateManager;
					if ((manager != null) && (manager.FindProperty(this) != null))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Maps certain stored subtypes to the subtype reported outside this class; for example, a
		/// stored kLot_Hospital reads as kLot_Office. All other subtypes pass through unchanged.
		/// </summary>
		private CommercialLotSubType GetOutwardFacingLotSubType(CommercialLotSubType taggedLotSubType)
		{
			switch (taggedLotSubType)
			{
				case CommercialLotSubType.kLot_Arcade:
					{
						return CommercialLotSubType.kLot_Bar;
					}
				case CommercialLotSubType.kLot_ScienceLab:
					{
						return CommercialLotSubType.kLot_Library;
					}
				case CommercialLotSubType.kLot_Hospital:
					{
						return CommercialLotSubType.kLot_Office;
					}
				case CommercialLotSubType.kLot_Hotel:
					{
						return CommercialLotSubType.kLot_Motel;
					}
				case CommercialLotSubType.kLot_Courthouse:
					{
						return CommercialLotSubType.kLot_OfficeSmall;
					}
			}
			return taggedLotSubType;
		}

		/// <summary>
		/// The getter returns the mapped subtype, but the setter compares against the raw field. If
		/// kLot_Hospital is stored, the getter returns kLot_Office, and setting kLot_Office changes
		/// the field because it differs from the raw value. Writes happen only on community lots.
		/// </summary>
		public CommercialLotSubType CommercialLotSubType
		{
			get
			{
				return GetOutwardFacingLotSubType(mCommercialSubType);
			}
			set
			{
				if ((LotType == LotType.Community) && (value != mCommercialSubType))
				{
					mCommercialSubType = value;
					World.SetCommercialLotSubType(LotId, mCommercialSubType);
				}
			}
		}

		public bool IsBaseCampLotType
		{
			get
			{
				return GetOutwardFacingLotSubType(mCommercialSubType) == CommercialLotSubType.kEP12_BaseCampTemplate || GetOutwardFacingLotSubType(mCommercialSubType) == CommercialLotSubType.kEP12_BaseCampEvent;
			}
		}

		public bool IsFutureBaseCampLotType
		{
			get
			{
				return GetOutwardFacingLotSubType(mCommercialSubType) == CommercialLotSubType.kEP12_BaseCampEvent;
			}
		}

		/// <summary>
		/// Always false outside vacation and future worlds. Inside them, asks whether the active
		/// household owns this lot in the current world.
		/// </summary>
		public bool IsOwned
		{
			get
			{
				return (GameUtils.IsOnVacation() || GameUtils.IsFutureWorld()) && RealEstateManager.IsVacationLotOwned(Household.ActiveHousehold, GameUtils.GetCurrentWorld(), LotId);
			}
		}

		/// <summary>
		/// True in any build/buy-like state; otherwise the active household must hold this lot as a
		/// venue property.
		/// </summary>
		public bool IsControllable
		{
			get
			{
				return GameStates.IsBuildBuyLikeState || (Household.ActiveHousehold != null && Household.ActiveHousehold.RealEstateManager.FindVenueProperty(this) != null);
			}
		}

		/// <summary>
		/// Same rules as IsResidentialOwnedBy, except that the household's RealEstateManager is
		/// used without a null check.
		/// </summary>
		public bool CanSimTreatAsHome(Sim sim)
		{
			if (sim == null)
			{
				return false;
			}
			if (this == sim.LotHome)
			{
				return true;
			}
			return (IsResidentialLot && sim.IsSelectable && sim.Household.RealEstateManager.FindProperty(this) != null);
		}

		/// <summary>
		/// The lot's own household comes first. Otherwise the sim's household is used when the sim
		/// can treat this lot as home. If neither applies, the result is null.
		/// </summary>
		public SharedFridgeInventory GetSharedFridgeInventory(Sim sim)
		{
			if (Household != null)
			{
				return Household.SharedFridgeInventory;
			}
			if (sim != null && CanSimTreatAsHome(sim))
			{
				return sim.Household.SharedFridgeInventory;
			}
			return null;
		}

		/// <summary>
		/// Uses the currently selected actor, so with no selection only the lot's own household can
		/// supply an inventory.
		/// </summary>
		public SharedFridgeInventory GetSharedFridgeInventory()
		{
			return GetSharedFridgeInventory(PlumbBob.SelectedActor);
		}

		public bool IsHomeLotOfVacationingFamily
		{
			get
			{
				return GameStates.IsEditingOtherTown && mHousehold != null && mHousehold.IsActive;
			}
		}

		/// <summary>
		/// Classifies by meta-autonomy type. IsParkVenueType below classifies by venue type and
		/// also counts the seasonal and construction festival venues.
		/// </summary>
		public bool IsPark
		{
			get
			{
				MetaAutonomyType metaAutonomyType = GetMetaAutonomyType;
				switch (metaAutonomyType)
				{
					case MetaAutonomyType.BigPark:
					case MetaAutonomyType.SmallPark:
					case MetaAutonomyType.HorseRanch:
					case MetaAutonomyType.DogPark:
					case MetaAutonomyType.CatJungle:
					case MetaAutonomyType.FestivalLot:
					case MetaAutonomyType.RecreationPark:
						return true;
					default:
						return false;
				}
			}
		}

		public bool IsParkVenueType
		{
			get
			{
				MetaAutonomyVenueType metaAutonomyVenueType = GetMetaAutonomyVenueType();
				switch (metaAutonomyVenueType)
				{
					case MetaAutonomyVenueType.SmallPark:
					case MetaAutonomyVenueType.BigPark:
					case MetaAutonomyVenueType.HorseRanch:
					case MetaAutonomyVenueType.DogPark:
					case MetaAutonomyVenueType.CatJungle:
					case MetaAutonomyVenueType.SpringFestival:
					case MetaAutonomyVenueType.SummerFestival:
					case MetaAutonomyVenueType.FallFestival:
					case MetaAutonomyVenueType.WinterFestival:
					case MetaAutonomyVenueType.ConstructionFestival:
					case MetaAutonomyVenueType.RecreationPark:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Returns the numeric value of whichever subtype fits the lot type, with commercial
		/// subtypes going through the outward-facing mapping. Other lot types give 0.
		/// </summary>
		public uint LotSubType
		{
			get
			{
				switch (LotType)
				{
					case LotType.Residential:
						{
							return (uint)ResidentialLotSubType;
						}
					case LotType.Community:
						{
							return (uint)CommercialLotSubType;
						}
				}
				return 0;
			}
		}

		/// <summary>
		/// Sets mLotType without writing to World or notifying RealEstateManager. It then pulls
		/// both subtypes from World through the setters, which only take effect for the matching
		/// type and a changed value. The static dive-lot flag is only ever set here, never cleared.
		/// </summary>
		public void OnLotTypeChanged(LotType lotType)
		{
			mLotType = lotType;
			ResidentialLotSubType = World.GetResidentialLotSubType(LotId);
			CommercialLotSubType = World.GetCommercialLotSubType(LotId);
			if (!LotManager.sWorldHasDiveLots && CommercialLotSubType == CommercialLotSubType.kDivingLot)
			{
				LotManager.sWorldHasDiveLots = true;
			}
		}

		/// <summary>
		/// Starts empty rather than null, so callers such as UpdateStreetParking can test Length
		/// directly.
		/// </summary>
		private Vector3[] mLotEntryPnts = new Vector3[0];

		private Matrix44 mWorldToLotTransform = Matrix44.Invalid;

		private List<Household> mVirtualSlotHouseholds = new List<Household>();

		private List<SimDescription> mVirtualSlotSims = new List<SimDescription>();

		public ArrayList Checks = new ArrayList();

		private ArrayList mMetaAds = new ArrayList();

		private AlarmHandle mVfxAlarmHandle = AlarmHandle.kInvalidHandle;

		private List<Sim> mSims = new List<Sim>();

		private List<Sim> mAnimals = new List<Sim>();

		public bool WasPurchasedFurnished = true;

		private Dictionary<int, List<GameObject>> mObjectsToLookAtPerRoom = new Dictionary<int, List<GameObject>>();

		private Vector3 mBestRouteIntoLotLocation = Vector3.Invalid;

		private bool mAllowBuildBuyEdit = true;

		private AlarmHandle mEnchantmentAlarmHandle = AlarmHandle.kInvalidHandle;

		private List<TriggerVolumeInfo> mTriggerVolumeCallbacks = new List<TriggerVolumeInfo>();

		private AlarmHandle mTriggerVolumeAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Marked not to persist with the lot.
		/// </summary>
		[Persistable(false)]
		private LotMetrics mLotMetrics = new LotMetrics(true);

		private MetaAutonomyType mMetaAutonomyType = MetaAutonomyType.MiscellaneousEmpty;

		/// <summary>
		/// Dormitory, fraternity and sorority lots are typed Community but count as residential, so
		/// they are excluded here and included in IsResidentialLot.
		/// </summary>
		public bool IsCommunityLot
		{
			get
			{
				return (mLotType == LotType.Community && !IsDormitoryLot);
			}
		}

		public bool IsResidentialLot
		{
			get
			{
				return (mLotType == LotType.Residential || IsDormitoryLot);
			}
		}

		/// <summary>
		/// Reads the raw field; kDivingLot is not remapped, so this matches the mapped value.
		/// </summary>
		public bool IsDivingLot
		{
			get
			{
				return mCommercialSubType == CommercialLotSubType.kDivingLot;
			}
		}

		public bool IsDormitoryLot
		{
			get
			{
				return (CommercialLotSubType == CommercialLotSubType.kDormitory || CommercialLotSubType == CommercialLotSubType.kFraternity || CommercialLotSubType == CommercialLotSubType.kSorority);
			}
		}

		public bool IsCoedDormitoryLot
		{
			get
			{
				return CommercialLotSubType == CommercialLotSubType.kDormitory;
			}
		}

		public bool IsFraternityLot
		{
			get
			{
				return CommercialLotSubType == CommercialLotSubType.kFraternity;
			}
		}

		public bool IsSororityLot
		{
			get
			{
				return CommercialLotSubType == CommercialLotSubType.kSorority;
			}
		}

		public bool IsApartmentLot
		{
			get
			{
				return ResidentialLotSubType == ResidentialLotSubType.kApartmentLotSubType;
			}
		}

		/// <summary>
		/// Compares the mapped subtype, so passing kLot_Hospital never matches; a hospital lot
		/// matches kLot_Office.
		/// </summary>
		public bool IsCommunityLotOfType(CommercialLotSubType type)
		{
			if (!IsCommunityLot)
			{
				return false;
			}
			return (CommercialLotSubType == type);
		}

		public void UpdateCachedValues()
		{
			UpdateCachedValues(true);
		}

		/// <summary>
		/// The cost step is optional because it asks World to recompute worth and walks every
		/// vehicle on the lot.
		/// </summary>
		public void UpdateCachedValues(bool bCacheCost)
		{
			if (bCacheCost)
			{
				UpdateCachedCost();
			}
			UpdateCachedIsCelebrityLotStatus();
			UpdateCachedIsPurchaseableVenue();
			UpdateCachedBuildableShells();
		}

		public BuildableShell[] BuildableShells = new BuildableShell[0];

		private void UpdateCachedBuildableShells()
		{
			BuildableShells = GetObjects<BuildableShell>();
		}

		/// <summary>
		/// A residential lot with at least one IElectronicGate counts as a celebrity lot.
		/// </summary>
		private void UpdateCachedIsCelebrityLotStatus()
		{
			IsCelebrityLot = (mLotType == LotType.Residential) && (CountObjects<IElectronicGate>() > 0);
		}

		/// <summary>
		/// Reset to false first. It becomes true only on a community lot of a purchasable subtype
		/// that has no rabbit hole whose tuning sets kPreventLotPurchase.
		/// </summary>
		private void UpdateCachedIsPurchaseableVenue()
		{
			IsPurchaseableVenue = false;
			if (IsCommunityLot && RealEstateData.IsPurchasableType(CommercialLotSubType))
			{
				List<RabbitHole> rabbitHoles = GetObjects<RabbitHole>(h => h.RabbitHoleTuning.kPreventLotPurchase);
				IsPurchaseableVenue = (rabbitHoles == null || rabbitHoles.Count == 0);
			}
		}

		/// <summary>
		/// World lots get no street parking. Otherwise the position comes from the main entrance,
		/// then the first entry point, then the lot position.
		/// </summary>
		private void UpdateStreetParking()
		{
			if (!IsWorldLot)
			{
				Vector3 points;
				if (!World.GetLotMainEntranceLocation(mLotId, out points))
				{
					Vector3[] objectsPnts = LotEntryPnts;
					if (objectsPnts.Length > 0)
					{
						points = objectsPnts[0];
					}
					else
					{
						points = Position;
					}
				}
				mStreetParking = new StreetParking(points);
			}
		}

		public override int Cost
		{
			get
			{
				return mSavedData.mCachedCost;
			}
		}

		public int RentalCost
		{
			get
			{
				// The int cast drops the fraction; for example, a Cost of 1001 with a multiplier
				// of 0.5 gives 500.5, which becomes 500.
				return (int)(Cost * kApartmentLotRentMultiplier);
			}
		}

		/// <summary>
		/// Marks the worth dirty so World recomputes it before it is read. Vehicles on the lot
		/// whose owner lot is elsewhere are subtracted; for example, a worth of 20000 with a
		/// visiting 3000 car caches 17000. Houseboat lots of a valid size then add the houseboat
		/// price.
		/// </summary>
		public void UpdateCachedCost()
		{
			World.MarkLotWorthDirty(LotId);
			mSavedData.mCachedCost = World.GetLotWorth(LotId);
			Vehicle[] vehicles = GetObjects<Vehicle>();
			for (int i = 0; i < vehicles.Length; i++)
			{
				Vehicle testVehicle = vehicles[i];
				if (testVehicle.GetOwnerLot() != this)
				{
					mSavedData.mCachedCost -= testVehicle.Value;
				}
			}
			{
				if (IsHouseboatLot())
				{
					HouseboatSize houseSize = GetHouseboatSize();
					if (houseSize != HouseboatSize.kInvalid)
					{
						HouseboatInfo info = HouseboatUtils.GetInfo(houseSize);
						mSavedData.mCachedCost += (int)info.Price;
					}
				}
			}
		}

		public int GetUnfurnishedCost()
		{
			return Cost - CostOfNonStayAfterEvictObjects();
		}

		/// <summary>
		/// Sums the value of objects that don't stay after eviction, skipping those in public or
		/// hidden residential rooms. GetUnfurnishedCost subtracts this sum from Cost.
		/// </summary>
		public int CostOfNonStayAfterEvictObjects()
		{
			int stayAfterEvictCost = 0;
			GameObject[] objects = GetObjects<GameObject>();
			foreach (GameObject obj in objects)
			{
				if (!obj.StaysAfterEvict() && !obj.IsInPublicResidentialRoom && !obj.IsInHiddenResidentialRoom)
				{
					stayAfterEvictCost += obj.Value;
				}
			}
			return stayAfterEvictCost;
		}

		/// <summary>
		/// Falls back to the global alarm manager when the lot has none of its own.
		/// </summary>
		public AlarmManager AlarmManager
		{
			get
			{
				if (mSavedData.mAlarmManager == null)
				{
					return AlarmManager.Global;
				}
				return mSavedData.mAlarmManager;
			}
		}

		public PuddleManager PuddleManager
		{
			get
			{
				return mSavedData.mPuddleManager;
			}
		}

		public FireManager FireManager
		{
			get
			{
				return mSavedData.mFireManager;
			}
		}

		public TombRoomManager TombRoomManager
		{
			get
			{
				return mSavedData.mTombRoomManager;
			}
			set
			{
				mSavedData.mTombRoomManager = value;
			}
		}

		public LaundryManager LaundryManager
		{
			get
			{
				return mSavedData.mLaundryManager;
			}
			set
			{
				mSavedData.mLaundryManager = value;
			}
		}

		public ResortManager ResortManager
		{
			get
			{
				return mSavedData.mResortManager;
			}
			set
			{
				mSavedData.mResortManager = value;
			}
		}

		public VenueAmbienceManager VenueAmbienceManager
		{
			get
			{
				return mVenueAmbienceManager;
			}
		}

		public Scenario MoveInScenario
		{
			get
			{
				return mSavedData.mMoveInScenario;
			}
			set
			{
				mSavedData.mMoveInScenario = value;
			}
		}

		public DateAndTime LastTimePranked
		{
			get
			{
				return mSavedData.mLastTimePranked;
			}
			set
			{
				mSavedData.mLastTimePranked = value;
			}
		}

		public DateAndTime NextLeavesUpdateTime
		{
			get
			{
				return mSavedData.mNextLeavesUpdateTime;
			}
			set
			{
				mSavedData.mNextLeavesUpdateTime = value;
			}
		}

		/// <summary>
		/// A sim not at work may leave once idle for kTimeToWaitForInstructions hours. After
		/// kTimeToWaitForInstructionsWhenInNegativeMood hours, even a sim at work may leave if
		/// hunger, energy or bladder is below its going-home threshold. With EP8 installed,
		/// temperature outside the cold-to-hot band also allows leaving.
		/// </summary>
		public bool SelectableSimsCanGoHomeAutonomously(Sim sim)
		{
			float totalHoursSinceLastUserAction = SimClock.ElapsedTime(TimeUnit.Hours) - sim.TimeOfLastUserDirectedAction;
			bool simIsAtWork = (sim.Occupation != null && sim.Occupation.IsAtWork);
			if (!simIsAtWork && totalHoursSinceLastUserAction >= kTimeToWaitForInstructions)
			{
				return true;
			}
			if (totalHoursSinceLastUserAction >= kTimeToWaitForInstructionsWhenInNegativeMood)
			{
				float currentHunger = sim.Motives.GetValue(CommodityKind.Hunger);
				float currentEnergy = sim.Motives.GetValue(CommodityKind.Energy);
				float currentBladder = sim.Motives.GetValue(CommodityKind.Bladder);
				if (currentHunger < Autonomy.Autonomy.HungerThresholdForGoingHome || currentEnergy < Autonomy.Autonomy.EnergyThresholdForGoingHome || currentBladder < Autonomy.Autonomy.BladderThresholdForGoingHome)
				{
					return true;
				}
				if (GameUtils.IsInstalled(ProductVersion.EP8))
				{
					float currentTemperature = sim.Motives.GetValue(CommodityKind.Temperature);
					if (currentTemperature < Autonomy.Autonomy.SimTemperatureColdThresholdForGoingHome || currentTemperature > Autonomy.Autonomy.SimTemperatureHotThresholdForGoingHome)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the stored meta-autonomy type field directly, not the GetMetaAutonomyType property.
		/// </summary>
		public bool IsRentable
		{
			get
			{
				return RentScheduler.IsRentableMetaAutonomyType(mMetaAutonomyType);
			}
		}

		public DateAndTime TimeOfLastVisit
		{
			get
			{
				return mSavedData.mTimeOfLastVisit;
			}
			set
			{
				mSavedData.mTimeOfLastVisit = value;
			}
		}

		public bool BuildBuyEnabledOnLot
		{
			get
			{
				return mAllowBuildBuyEdit;
			}
			// The setter mirrors the flag to World so the engine and this object agree.
			set
			{
				mAllowBuildBuyEdit = value;
				World.SetLotBuildBuyEnabledFlag(mLotId, value);
			}
		}

		public bool IsPartiallyInSea
		{
			get
			{
				return World.GetLotIsPartiallyInSea(mLotId);
			}
		}

		/// <summary>
		/// A single static lot id backs this property. Enabling it on one lot disables it on the
		/// previous lot, and 0 means no lot. Setting false on any lot clears the id, even if
		/// another lot holds it.
		/// </summary>
		public bool BuildBuyOnThisLotCheatEnabled
		{
			get
			{
				return sBuildBuyOnThisLotCheatLotID == LotId;
			}
			set
			{
				if (value)
				{
					sBuildBuyOnThisLotCheatLotID = LotId;
				}
				else
				{
					sBuildBuyOnThisLotCheatLotID = 0ul;
				}
			}
		}

		private List<ActiveTopic> mActiveTopics = new List<ActiveTopic>();

		[Persistable(false)]
		private List<CommodityInteractionMap> mAllCommodityInteractionMaps = new List<CommodityInteractionMap>();

		private Dictionary<Type, IObjectCache> mObjectCaches = new Dictionary<Type, IObjectCache>();

		[Persistable(false)]
		private Dictionary<int, List<OnAllowedInRoomCheck>> mRoomRestrictionCheckCallbacks = new Dictionary<int, List<OnAllowedInRoomCheck>>();

		public bool IsPrivateVenueOpen
		{
			get
			{
				return mIsPrivateVenueOpen;
			}
			set
			{
				mIsPrivateVenueOpen = value;
			}
		}

		public bool HasZombieDanceStereo
		{
			get
			{
				return (ZombieDanceTimeOut.Instance() != null && ZombieDanceTimeOut.Instance().HasStereoOnTheLot(LotId));
			}
		}

		public bool IsFutureDescendantLot
		{
			get
			{
				if (mHousehold != null && mHousehold.IsFutureDescendantHousehold)
				{
					return true;
				}
				return false;
			}
		}

		protected override bool UsableByCommonInteractions
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// C# runs field initializers before the constructor body, so the collections declared
		/// above already exist when InitializeMaps runs.
		/// </summary>
		protected Lot()
		{
			InitializeMaps();
		}
	}
}
