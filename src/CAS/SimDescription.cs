/*
 * Holds the saved record of one sim: its identity, age, gender and species, its household link,
 * its per-sim managers and many flags. It also moves that record in and out of a keyed property
 * stream. Ids come from a static counter that MakeUniqueId advances past any id already used by a
 * household member or a mini description. The SimDescriptionId setter pushes the counter past any
 * id it assigns. Constructors call Init before CreateManagers, and after an import Fixup rebinds
 * genealogy and traits and creates any missing managers. Lookups by id scan the households in
 * Household.sHouseholdList and can fall back to MiniSimDescription; Dispose tears down links
 * according to its flags and does nothing on a second call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;

namespace Sims3.Gameplay.CAS
{
    [Persistable]
    public partial class SimDescription : SimDescriptionCore, ISimDescription, IMiniSimDescription, INameProxy, IExportableContent, IAlarmOwner
    {
        /// <summary>
        /// ExportContent writes this value as a uint and ImportContent casts the number back, so
        /// member order fixes the saved numbers; inserting or reordering members changes how
        /// existing saved values are read.
        /// </summary>
        public enum DeathType : uint
        {
            None, OldAge, Drown, Starve, Electrocution, Burn, MummyCurse, Meteor, Thirst, PetOldAgeGood, PetOldAgeBad,
            HumanStatue, WateryGrave, InvisibleSim, HauntingCurse, Transmuted, JellyBeanDeath, Freeze, BluntForceTrauma,
            Ranting, Shark, ScubaDrown, MermaidDehydrated, Robot, Causality, Jetpack, FutureUrnstoneHologram,
            VampireStarve, ServoBot
        }

        public const float kMinAlienDNAPercentToBeAlien = 0.5f;

        /// <summary>
        /// Shared by all instances and starts at 1, so a freshly made id is not 0, which Find
        /// treats as "no sim" and IsValidDescription as invalid.
        /// </summary>
        private static ulong sNextSimDescriptionId = 1;

        /// <summary>
        /// Also serves as the key for Household.mDirtyNameSimIds, for MiniSimDescription lookups
        /// and for building the CelebrityManager.
        /// </summary>
        private ulong mSimDescriptionId;
        private CASAgeGenderFlags mAge;
        private CASAgeGenderFlags mGender;
        /// <summary>
        /// ImportContent falls back to Human too when the species key is absent.
        /// </summary>
        private CASAgeGenderFlags mSpecies = CASAgeGenderFlags.Human;
        private Sim mSim;
        private SimDescription mPartner;
        private DeathType mDeathStyle = DeathType.None;
        private bool mIsGhost;
        /// <summary>
        /// Set only by Dispose; IsValid and IsValidDescription read it, and once it is true every
        /// later Dispose call returns at once.
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// CreateManagers fills these only when they are null, so managers restored by persistence
        /// are kept; mPetManager stays null for a sim that is not a pet.
        /// </summary>
        private SkillManager mSkillManager;
        private CareerManager mCareerManager;
        private OccultManager mOccultManager;
        private CelebrityManager mCelebrityManager;
        private AgingState mAgingState;
        private HealthManager mHealthManager;
        private LifeEventManager mLifeEventManager;
        private PetManager mPetManager;
        private OpportunityHistory mOpportunityHistory;
        private VisaManager mVisaManager;
        private MidlifeCrisisManager mMidlifeCrisisManager;
        private TraitChipManager mTraitChipManager;
        private Pregnancy mPregnancy;
        private SingingInfo mSingingInfo;
        private RelicStatTracking mRelicStats;
        private TombStatTracking mTombStats;
        private CharismaStatistics mCharismaStats = new CharismaStatistics();
        private Dictionary<string, ReadBookData> mReadBookDataList = new Dictionary<string, ReadBookData>();

        private bool mAgingEnabled = true;
        private bool mMarryable = true;
        private bool mContactable = true;
        private bool mCanBeKilledOnJob = true;
        private bool mShowSocialsOnSim = true;
        private bool mMotivesDontDecay;
        private bool mCanStartFires = true;
        private bool mIsNeverSelectable;
        private bool mWasCasCreated;
        private bool mWasAdopted;
        private bool mProtected;
        private Role mAssignedRole;
        private Service mService;
        private Service mCreatedByService;
        private ServiceType mServiceHistory;
        private Lot mVirtualLotHome;
        private string mAlmaMaterName = string.Empty;
        private AlmaMater mAlmaMater;
        private GraduationType mGraduationType;
        private BoardingSchool.BoardingSchoolInfo mBoardingSchool;
        private int mUserDaysInCurrentAge;
        /// <summary>
        /// Both happiness totals are written and read as 64-bit values under their own tags in
        /// ExportContent and ImportContent.
        /// </summary>
        private ulong mLifetimeHappiness;
        private ulong mSpendableHappiness;
        private Snowman.SnowmanFlagType mKnownSnowmanTypes;
        private DateAndTime mLastTimeWaxed;
        private ulong mOldSimDescriptionId;

        public List<BuffInstance> TravelBuffs;
        public List<GameObjectRelationship> GameObjectRelationships;
        public List<ulong> SpoiledGiftHistory;
        public bool HasBFF;
        public bool IsAwayForPassport;
        public bool IsTravelingForPassport;
        public ulong PassportGUID;
        public ulong mSenderNucleusID;
        public PASSPORTSLOT mStoredSlot;
        public PASSPORTFINISHTYPE mShowResult;
        public Sims3.Gameplay.Passport.PassportChallenges.ChallengeIds mCurrentPassportChallengeID;
        public List<InventoryItem> mInventoryItemsWhileInPassport;
        public Sims3.Gameplay.Passport.Passport.PassportTaskInfo PassportInfo;

        /// <summary>
        /// Plain counters with no validation; ResetTrackedStatistics sets all five back to zero.
        /// </summary>
        public class CharismaStatistics
        {
            public int TraitsLearned;
            public int FriendSims;
            public int BestFriendSims;
            public int KnownSims;
            public int JokesSuccesfullyTold;

            public void JokeTold(Sim teller)
            {
                JokesSuccesfullyTold++;
            }

            public void ResetTrackedStatistics()
            {
                TraitsLearned = 0;
                FriendSims = 0;
                BestFriendSims = 0;
                KnownSims = 0;
                JokesSuccesfullyTold = 0;
            }
        }

        /// <summary>
        /// Runs Init only, so the managers stay null until Fixup, which calls CreateManagers, fills
        /// them in.
        /// </summary>
        public SimDescription()
        {
            Init();
        }

        /// <summary>
        /// Age, gender and species are set before CreateManagers because it reads IsPet, IsHorse
        /// and IsCat to pick a pet manager; a null outfit leaves the Human default, so no pet
        /// manager is made.
        /// </summary>
        public SimDescription(SimOutfit outfit)
        {
            Init();
            if (outfit != null)
            {
                SetAgeGenderSpecies(outfit.AgeGenderSpecies);
                InitHairColors(outfit);
            }
            CreateManagers();
        }

        /// <summary>
        /// The base copies the core data, but Init then draws a new id, so the copy never shares
        /// the source's id.
        /// </summary>
        public SimDescription(SimDescriptionCore source) : base(source)
        {
            Init();
            CreateManagers();
        }

        /// <summary>
        /// The base part is copied for any core; the fields below are copied only when the source
        /// is a full SimDescription. The id, household and managers are never copied, so the target
        /// keeps its own.
        /// </summary>
        public override void Set(SimDescriptionCore sdCore)
        {
            base.Set(sdCore);
            SimDescription other = sdCore as SimDescription;
            if (other == null)
            {
                return;
            }
            mAge = other.mAge;
            mGender = other.mGender;
            mSpecies = other.mSpecies;
            mAgingEnabled = other.mAgingEnabled;
            mDeathStyle = other.mDeathStyle;
            mIsGhost = other.mIsGhost;
            mAlienDNAPercentage = other.mAlienDNAPercentage;
            mInitialShape = other.mInitialShape;
            mCurrentShape = other.mCurrentShape;
            mDisplayedShape = other.mDisplayedShape;
            mHomeWorld = other.mHomeWorld;
        }

        /// <summary>
        /// Every constructor calls this first, so each description has a unique id before managers
        /// are made; CreateManagers builds the CelebrityManager from that id.
        /// </summary>
        private void Init()
        {
            mSimDescriptionId = MakeUniqueId();
            mTraitManager.SetSimDescription(this);
            mInitialShape.Owner = this;
            mCurrentShape.Owner = this;
            mDisplayedShape.Owner = this;
        }

        /// <summary>
        /// Each manager is created only if missing, so calling this again from Fixup keeps existing
        /// managers. A horse gets a HorseManager, a cat a CatManager and any other pet a
        /// PetManager.
        /// </summary>
        private void CreateManagers()
        {
            if (mGenealogy == null)
            {
                mGenealogy = new Genealogy(this);
            }
            if (mSkillManager == null)
            {
                mSkillManager = new SkillManager(this);
            }
            if (mCareerManager == null)
            {
                mCareerManager = new CareerManager(this);
            }
            if (mOccultManager == null)
            {
                mOccultManager = new OccultManager(this);
            }
            if (mCelebrityManager == null)
            {
                mCelebrityManager = new CelebrityManager(mSimDescriptionId);
            }
            if (mAgingState == null)
            {
                mAgingState = new AgingState(this);
            }
            if (mOpportunityHistory == null)
            {
                mOpportunityHistory = new OpportunityHistory();
            }
            if (mVisaManager == null)
            {
                mVisaManager = new VisaManager(this);
            }
            if (mPetManager == null && IsPet)
            {
                if (IsHorse)
                {
                    mPetManager = new HorseManager(this);
                }
                else if (IsCat)
                {
                    mPetManager = new CatManager(this);
                }
                else
                {
                    mPetManager = new PetManager(this);
                }
            }
        }

        /// <summary>
        /// Post-increments the shared counter and keeps drawing until the id is used neither by a
        /// household member nor by a mini description. Example: with the counter at 5 and id 5 held
        /// by a mini description, 5 is rejected, 6 is returned and the counter is left at 7. Each
        /// try scans every household through Find.
        /// </summary>
        public ulong MakeUniqueId()
        {
            ulong id = sNextSimDescriptionId++;
            while (Find(id) != null || MiniSimDescription.IsIdUsed(id))
            {
                id = sNextSimDescriptionId++;
            }
            return id;
        }

        public ulong SimDescriptionId
        {
            get { return mSimDescriptionId; }
            // Keeps the counter ahead of any assigned id: assigning 40 while the counter is 12
            // moves it to 41, so MakeUniqueId will not hand out 40 later. Smaller values leave the
            // counter as it is, and uniqueness is not checked here.
            set
            {
                mSimDescriptionId = value;
                if (value >= sNextSimDescriptionId)
                {
                    sNextSimDescriptionId = value + 1;
                }
            }
        }

        /// <summary>
        /// Hides the base property, so only callers using the SimDescription type reach this
        /// setter. It records the id in Household.mDirtyNameSimIds once, and only when an existing
        /// non-null name actually changes.
        /// </summary>
        public new string LastName
        {
            get { return base.LastName; }
            set
            {
                if (mLastName != null && mLastName != value && !Household.mDirtyNameSimIds.Contains(mSimDescriptionId))
                {
                    Household.mDirtyNameSimIds.Add(mSimDescriptionId);
                }
                base.LastName = value;
            }
        }

        public ulong OldSimDescriptionId
        {
            get { return mOldSimDescriptionId; }
            set { mOldSimDescriptionId = value; }
        }

        /// <summary>
        /// Null while no live sim exists; Dispose clears it.
        /// </summary>
        public Sim CreatedSim
        {
            get { return mSim; }
            set { mSim = value; }
        }

        public bool IsValid
        {
            get { return !mDisposed; }
        }

        /// <summary>
        /// Stricter than IsValid: it also requires a nonzero id and an age that has been set.
        /// </summary>
        public bool IsValidDescription
        {
            get { return !mDisposed && mSimDescriptionId != 0 && mAge != CASAgeGenderFlags.None; }
        }

        public Household Household
        {
            get { return mHousehold; }
        }

        internal void SetHousehold(Household household)
        {
            mHousehold = household;
        }

        /// <summary>
        /// A temporary move leaves mHousehold unchanged. A permanent move to a real household while
        /// a sim is live clears the virtual lot, but a permanent move to null keeps it.
        /// </summary>
        public void OnHouseholdChanged(Household newHousehold, bool isTemporary)
        {
            if (!isTemporary)
            {
                mHousehold = newHousehold;
            }
            if (mSim != null && newHousehold != null && !isTemporary)
            {
                mVirtualLotHome = null;
            }
        }

        /// <summary>
        /// Null when there is no household or the household has no home lot.
        /// </summary>
        public Lot LotHome
        {
            get
            {
                if (mHousehold != null && mHousehold.LotHome != null)
                {
                    return mHousehold.LotHome;
                }
                return null;
            }
        }

        /// <summary>
        /// 0 stands for "no home lot"; HasSameHomeLot depends on this.
        /// </summary>
        public ulong LotHomeId
        {
            get
            {
                Lot lot = LotHome;
                return lot != null ? lot.LotId : 0;
            }
        }

        /// <summary>
        /// Kept apart from LotHome; it is set only through SetVirtualLot and cleared by
        /// OnHouseholdChanged.
        /// </summary>
        public Lot VirtualLotHome
        {
            get { return mVirtualLotHome; }
        }

        public void SetVirtualLot(Lot lot)
        {
            mVirtualLotHome = lot;
        }

        /// <summary>
        /// Without a household, funds and bills read as 0 and ModifyFunds and the UnpaidBills
        /// setter do nothing.
        /// </summary>
        public int FamilyFunds
        {
            get { return mHousehold != null ? mHousehold.FamilyFunds : 0; }
        }

        public void ModifyFunds(int amount)
        {
            if (mHousehold != null)
            {
                mHousehold.ModifyFamilyFunds(amount);
            }
        }

        public int UnpaidBills
        {
            get { return mHousehold != null ? mHousehold.UnpaidBills : 0; }
            set
            {
                if (mHousehold != null)
                {
                    mHousehold.UnpaidBills = value;
                }
            }
        }

        /// <summary>
        /// Matches by id rather than by reference, so another object with the same id counts as a
        /// member.
        /// </summary>
        public bool IsMemberOfMyHousehold(IMiniSimDescription other)
        {
            return other != null && mHousehold != null && mHousehold.AllSimDescriptions.Exists(d => d.SimDescriptionId == other.SimDescriptionId);
        }

        public List<SimDescription> GetHouseholdSims()
        {
            // Returns a new empty list when there is no household, so callers can loop without a
            // null check.
            return mHousehold != null ? mHousehold.AllSimDescriptions : new List<SimDescription>();
        }

        public bool IsTownie
        {
            // A sim counts as a townie with no household, or when its household has no home lot
            // and is not the active one.
            get { return mHousehold == null || (mHousehold.LotHome == null && !mHousehold.IsActive); }
        }

        public bool IsRich
        {
            get { return FamilyFunds >= Household.kRichFamilyFunds; }
        }

        public List<ulong> HouseholdMembers
        {
            get
            {
                List<ulong> ids = new List<ulong>();
                foreach (SimDescription member in GetHouseholdSims())
                {
                    ids.Add(member.SimDescriptionId);
                }
                return ids;
            }
        }

        /// <summary>
        /// Both sims need the same nonzero home lot id, so two sims without a home (both 0) do not
        /// match.
        /// </summary>
        public bool HasSameHomeLot(IMiniSimDescription other)
        {
            return other != null && LotHomeId != 0 && LotHomeId == other.LotHomeId;
        }

        /// <summary>
        /// Id 0 returns null at once; otherwise the households are scanned one by one and the first
        /// match wins. A sim known only as a mini description is not found here;
        /// GetIMiniSimDescription covers that case.
        /// </summary>
        public static SimDescription Find(ulong simDescriptionId)
        {
            if (simDescriptionId == 0)
            {
                return null;
            }
            foreach (Household household in Household.sHouseholdList)
            {
                SimDescription found = household.FindMember(simDescriptionId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static Sim GetCreatedSim(ulong simDescriptionId)
        {
            SimDescription desc = Find(simDescriptionId);
            return desc != null ? desc.CreatedSim : null;
        }

        public static bool ValidateSim(ulong simDescriptionId)
        {
            SimDescription desc = Find(simDescriptionId);
            // True only when the description exists, is not disposed and has a live sim.
            return desc != null && desc.IsValid && desc.CreatedSim != null;
        }

        /// <summary>
        /// Prefers the full description and falls back to the lightweight mini record with the same
        /// id.
        /// </summary>
        public static IMiniSimDescription GetIMiniSimDescription(ulong simDescriptionId)
        {
            SimDescription desc = Find(simDescriptionId);
            if (desc != null)
            {
                return desc;
            }
            return MiniSimDescription.Find(simDescriptionId);
        }

        /// <summary>
        /// Builds a new list on every call by appending each household's members in household
        /// order.
        /// </summary>
        public static List<SimDescription> GetSimDescriptionsInWorld()
        {
            List<SimDescription> list = new List<SimDescription>();
            foreach (Household household in Household.sHouseholdList)
            {
                list.AddRange(household.AllSimDescriptions);
            }
            return list;
        }

        public MiniSimDescription GetMiniSimDescription()
        {
            return MiniSimDescription.Find(mSimDescriptionId);
        }

        /// <summary>
        /// Adds a mini record built from this description when none exists yet, then marks this
        /// description protected before returning the record.
        /// </summary>
        public MiniSimDescription GetMiniSimForProtection()
        {
            MiniSimDescription msd = MiniSimDescription.Find(mSimDescriptionId);
            if (msd == null)
            {
                MiniSimDescription.AddMiniSim(this);
                msd = MiniSimDescription.Find(mSimDescriptionId);
            }
            mProtected = true;
            return msd;
        }

        public bool Protected
        {
            get { return mProtected; }
            set { mProtected = value; }
        }

        /// <summary>
        /// Scans every Urnstone in the world and compares the dead sim's id; urnstones without a
        /// description are skipped.
        /// </summary>
        public static bool DoesUrnstoneExistForSimDescriptionId(ulong simDescriptionId)
        {
            foreach (Urnstone urnstone in Sims3.Gameplay.Queries.GetObjects<Urnstone>())
            {
                if (urnstone.DeadSimsDescription != null && urnstone.DeadSimsDescription.SimDescriptionId == simDescriptionId)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            // Example: id 26 gives "Name (0x000000000000001a)", because the id is padded to 16
            // lowercase hex digits.
            return string.Format("{0} (0x{1:x16})", FullName, mSimDescriptionId);
        }

        internal static string LocalizeIfKey(string text)
        {
            // The text is localized only when the table holds it as a key; any other text comes
            // back unchanged, and null or empty input is returned as it is.
            return !string.IsNullOrEmpty(text) && Localization.HasLocalizationString(text) ? Localization.LocalizeString(text) : text;
        }

        /// <summary>
        /// Missing parts are dropped without a stray space: ("Ann", null) gives "Ann", (null,
        /// "Lee") gives "Lee", both give "Ann Lee", and neither gives "".
        /// </summary>
        public static string GetLocalizedFullName(string firstName, string lastName)
        {
            string first = string.IsNullOrEmpty(firstName) ? string.Empty : LocalizeIfKey(firstName);
            string last = string.IsNullOrEmpty(lastName) ? string.Empty : LocalizeIfKey(lastName);
            if (last.Length == 0)
            {
                return first;
            }
            if (first.Length == 0)
            {
                return last;
            }
            return first + " " + last;
        }

        public string BioUnlocalized
        {
            get { return mBio; }
        }

        /// <summary>
        /// The getter localizes the stored value on each read, while the setter stores the raw text
        /// that BioUnlocalized returns.
        /// </summary>
        public string Bio
        {
            get { return LocalizeIfKey(mBio); }
            set { mBio = value; }
        }

        public NameProxy GetNameProxy()
        {
            return new NameProxy(this);
        }

        /// <summary>
        /// Copies the names and gender when constructed, so later renames of the description are
        /// not seen; FullName is localized again on each read.
        /// </summary>
        public class NameProxy : INameProxy
        {
            private string mFirstName;
            private string mLastName;
            private bool mIsFemale;

            public NameProxy(SimDescription desc)
            {
                mFirstName = desc.FirstName;
                mLastName = desc.LastName;
                mIsFemale = desc.IsFemale;
            }

            public string FirstName
            {
                get { return mFirstName; }
            }

            public string LastName
            {
                get { return mLastName; }
            }

            public string FullName
            {
                get { return GetLocalizedFullName(mFirstName, mLastName); }
            }

            public bool IsFemale
            {
                get { return mIsFemale; }
            }
        }

        /// <summary>
        /// Restores the genealogy's link back to this description, or creates a genealogy if none
        /// exists. It then points the trait manager here and creates any missing managers.
        /// ImportContent calls this after traits and before the manager parts, so those parts have
        /// objects to load into.
        /// </summary>
        public void Fixup()
        {
            if (mGenealogy == null)
            {
                mGenealogy = new Genealogy(this);
            }
            else if (mGenealogy.SimDescription == null)
            {
                mGenealogy.SetSimDescription(this);
            }
            mTraitManager.SetSimDescription(this);
            CreateManagers();
        }

        /// <summary>
        /// Only the career manager gets a load fixup here, and only when it exists.
        /// </summary>
        public void OnLoadFixup()
        {
            if (mCareerManager != null)
            {
                mCareerManager.OnLoadFixup();
            }
        }

        /// <summary>
        /// The shorter overloads default to removing relationships, dropping the mini record and
        /// clearing genealogy, while keeping the household removal and leaving the live sim object
        /// undestroyed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true, false, true, false, false);
        }

        public void Dispose(bool removeRelationships)
        {
            Dispose(removeRelationships, false, true, false, false);
        }

        public void Dispose(bool removeRelationships, bool keepMiniSim)
        {
            Dispose(removeRelationships, keepMiniSim, true, false, false);
        }

        public void Dispose(bool removeRelationships, bool keepMiniSim, bool recurse)
        {
            Dispose(removeRelationships, keepMiniSim, recurse, false, false);
        }

        /// <summary>
        /// mDisposed is set before any other step, so a call reached again from within these steps
        /// returns at once. The live sim is destroyed only when destroySim is true, but the
        /// reference is dropped either way. Only the partner's link back to this description is
        /// cleared, and the disposal event is sent last, after all unhooking.
        /// </summary>
        public void Dispose(bool removeRelationships, bool keepMiniSim, bool recurse, bool keepHousehold, bool destroySim)
        {
            if (mDisposed)
            {
                return;
            }
            mDisposed = true;
            if (destroySim && mSim != null)
            {
                mSim.Destroy();
            }
            mSim = null;
            if (!keepHousehold && mHousehold != null)
            {
                mHousehold.Remove(this, false);
            }
            if (removeRelationships)
            {
                Relationship.RemoveSimDescriptionRelationships(this);
                if (mPartner != null && mPartner.mPartner == this)
                {
                    mPartner.mPartner = null;
                }
            }
            if (!keepMiniSim)
            {
                MiniSimDescription.RemoveMSD(mSimDescriptionId);
            }
            if (recurse && mGenealogy != null)
            {
                mGenealogy.ClearSimDescription();
            }
            if (AgingManager.Singleton != null)
            {
                AgingManager.Singleton.RemoveSimDescription(this);
            }
            EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kSimDescriptionDisposed, this));
        }

        /// <summary>
        /// Keeps relationships, the mini record and the genealogy link, but still removes the
        /// description from its household.
        /// </summary>
        public void DisposeTravelImportedSimDesc()
        {
            Dispose(false, true, false, false, false);
        }

        /// <summary>
        /// Tags for each child section; ExportContent and ImportContent use the same constants, so
        /// changing one changes which saved data an import finds.
        /// </summary>
        private const uint kOutfitsKey = 0x0C1A0100u;
        private const uint kMaternityOutfitsKey = 0x0C1A0101u;
        private const uint kInitialShapeKey = 0x0C1A0102u;
        private const uint kCurrentShapeKey = 0x0C1A0103u;
        private const uint kTraitsKey = 0x0C1A0104u;
        private const uint kSkillsKey = 0x0C1A0105u;
        private const uint kOccultKey = 0x0C1A0106u;
        private const uint kCelebrityKey = 0x0C1A0107u;
        private const uint kOpportunityHistoryKey = 0x0C1A0108u;
        private const uint kVisaKey = 0x0C1A0109u;
        private const uint kAgingStateKey = 0x0C1A010Au;
        private const uint kTraitListKey = 0x0C1A010Bu;
        private const uint kDegreesKey = 0x0C1A010Cu;

        /// <summary>
        /// A null part writes nothing. The child section is committed only when the part reports
        /// success; otherwise it is cancelled so no partial section remains.
        /// </summary>
        private static void ExportPart(IExportableContent part, uint key, ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (part == null)
            {
                return;
            }
            IPropertyStreamWriter child = writer.CreateChild(key);
            if (part.ExportContent(resKeyTable, objIdTable, child))
            {
                writer.CommitChild();
            }
            else
            {
                writer.CancelChild(key);
            }
        }

        /// <summary>
        /// When either the section or the part is missing, nothing is read and the part keeps its
        /// current state.
        /// </summary>
        private static void ImportPart(IExportableContent part, uint key, ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader child = reader.GetChild(key);
            if (part != null && child != null)
            {
                part.ImportContent(resKeyTable, objIdTable, child);
            }
        }

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Scalar fields go first under fixed tags, with null strings written as empty; after
            // them come the child sections and the flat list of trait GUIDs. The method returns
            // true in every case.
            writer.WriteUint64(0x0C1A0001u, mSimDescriptionId);
            writer.WriteUint32(0x0C1A0002u, (uint)mAge);
            writer.WriteUint32(0x0C1A0003u, (uint)mGender);
            writer.WriteUint32(0x0C1A0004u, (uint)mSpecies);
            writer.WriteString(0x0C1A0005u, mFirstName ?? string.Empty);
            writer.WriteString(0x0C1A0006u, mLastName ?? string.Empty);
            writer.WriteUint32(0x0C1A0007u, (uint)mDeathStyle);
            writer.WriteBool(0x0C1A0008u, mIsGhost);
            writer.WriteBool(0x0C1A0009u, mAgingEnabled);
            writer.WriteFloat(0x0C1A000Au, AgingYearsSinceLastAgeTransition);
            writer.WriteString(0x0C1A000Bu, mBio ?? string.Empty);
            writer.WriteUint64(0x0C1A000Cu, mLifetimeHappiness);
            writer.WriteUint64(0x0C1A000Du, mSpendableHappiness);
            writer.WriteUint32(0x0C1A000Eu, LifetimeWish);
            writer.WriteFloat(0x0C1A000Fu, mAlienDNAPercentage);
            writer.WriteUint32(0x0C1A0010u, (uint)mHomeWorld);
            ExportSurgeryBlends(writer);
            ExportSpecialOutfitIndicies(writer);
            ExportPart(mOutfits, kOutfitsKey, resKeyTable, objIdTable, writer);
            ExportPart(mMaternityOutfits, kMaternityOutfitsKey, resKeyTable, objIdTable, writer);
            ExportPart(mInitialShape, kInitialShapeKey, resKeyTable, objIdTable, writer);
            ExportPart(mCurrentShape, kCurrentShapeKey, resKeyTable, objIdTable, writer);
            ExportPart(mTraitManager, kTraitsKey, resKeyTable, objIdTable, writer);
            // The sim's traits go with it (the trait manager's own export holds only its flags).
            List<ulong> traits = new List<ulong>();
            foreach (Trait trait in mTraitManager.List)
            {
                traits.Add((ulong)trait.Guid);
            }
            writer.WriteUint64(kTraitListKey, traits.ToArray());
            ExportPart(mSkillManager, kSkillsKey, resKeyTable, objIdTable, writer);
            ExportPart(mOccultManager, kOccultKey, resKeyTable, objIdTable, writer);
            ExportPart(mCelebrityManager, kCelebrityKey, resKeyTable, objIdTable, writer);
            ExportPart(mOpportunityHistory, kOpportunityHistoryKey, resKeyTable, objIdTable, writer);
            ExportPart(mVisaManager, kVisaKey, resKeyTable, objIdTable, writer);
            ExportPart(mAgingState, kAgingStateKey, resKeyTable, objIdTable, writer);
            // The sim's degrees go with it (a student comes home from the university with his grades).
            ExportPart(mCareerManager != null ? mCareerManager.DegreeManager : null, kDegreesKey, resKeyTable, objIdTable, writer);
            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            ulong id;
            uint value;
            string text;
            bool flag;
            float f;
            // The id is applied only when present; assigning it through the property also moves
            // the shared id counter past it.
            if (reader.ReadUint64(0x0C1A0001u, out id, 0))
            {
                SimDescriptionId = id;
            }
            reader.ReadUint32(0x0C1A0002u, out value, 0);
            mAge = (CASAgeGenderFlags)value;
            reader.ReadUint32(0x0C1A0003u, out value, 0);
            mGender = (CASAgeGenderFlags)value;
            // When a key is missing, fallbacks apply: species Human, aging enabled, -1 years since
            // the last transition, and otherwise 0, false or empty.
            reader.ReadUint32(0x0C1A0004u, out value, (uint)CASAgeGenderFlags.Human);
            mSpecies = (CASAgeGenderFlags)value;
            reader.ReadString(0x0C1A0005u, out text, string.Empty);
            mFirstName = text;
            reader.ReadString(0x0C1A0006u, out text, string.Empty);
            mLastName = text;
            reader.ReadUint32(0x0C1A0007u, out value, 0);
            mDeathStyle = (DeathType)value;
            reader.ReadBool(0x0C1A0008u, out flag, false);
            mIsGhost = flag;
            reader.ReadBool(0x0C1A0009u, out flag, true);
            mAgingEnabled = flag;
            reader.ReadFloat(0x0C1A000Au, out f, -1f);
            AgingYearsSinceLastAgeTransition = f;
            reader.ReadString(0x0C1A000Bu, out text, string.Empty);
            mBio = text;
            reader.ReadUint64(0x0C1A000Cu, out mLifetimeHappiness, 0);
            reader.ReadUint64(0x0C1A000Du, out mSpendableHappiness, 0);
            reader.ReadUint32(0x0C1A000Eu, out LifetimeWish, 0);
            reader.ReadFloat(0x0C1A000Fu, out mAlienDNAPercentage, 0f);
            // The home world is assigned only when the read succeeds, so a missing key keeps the
            // current value.
            if (reader.ReadUint32(0x0C1A0010u, out value, (uint)mHomeWorld))
            {
                mHomeWorld = (WorldName)value;
            }
            ImportSurgeryBlends(reader);
            ImportSpecialOutfitIndicies(reader);
            ImportPart(mOutfits, kOutfitsKey, resKeyTable, objIdTable, reader);
            ImportPart(mMaternityOutfits, kMaternityOutfitsKey, resKeyTable, objIdTable, reader);
            ImportShape(ref mInitialShape, kInitialShapeKey, resKeyTable, objIdTable, reader);
            ImportShape(ref mCurrentShape, kCurrentShapeKey, resKeyTable, objIdTable, reader);
            // The displayed shape is reset to the imported current shape.
            mDisplayedShape = mCurrentShape;
            ImportPart(mTraitManager, kTraitsKey, resKeyTable, objIdTable, reader);
            ulong[] traitGuids;
            // When the list is present the manager is cleared and refilled from it; GUIDs not
            // found in the trait dictionary are skipped. The second argument is true exactly when
            // the trait's CasGroup is the default group.
            if (reader.ReadUint64(kTraitListKey, out traitGuids))
            {
                mTraitManager.RemoveAllElements();
                foreach (ulong guid in traitGuids)
                {
                    Trait trait = TraitManager.GetTraitFromDictionary((TraitNames)guid);
                    if (trait != null)
                    {
                        mTraitManager.AddElement(trait.Guid, trait.CasGroup == default(TraitGroup));
                    }
                }
            }
            // Runs after age, species and traits are set, so CreateManagers picks the right pet
            // manager and every later part has a manager to import into.
            Fixup();
            ImportPart(mSkillManager, kSkillsKey, resKeyTable, objIdTable, reader);
            ImportPart(mOccultManager, kOccultKey, resKeyTable, objIdTable, reader);
            ImportPart(mCelebrityManager, kCelebrityKey, resKeyTable, objIdTable, reader);
            ImportPart(mOpportunityHistory, kOpportunityHistoryKey, resKeyTable, objIdTable, reader);
            ImportPart(mVisaManager, kVisaKey, resKeyTable, objIdTable, reader);
            ImportPart(mAgingState, kAgingStateKey, resKeyTable, objIdTable, reader);
            ImportPart(mCareerManager != null ? mCareerManager.DegreeManager : null, kDegreesKey, resKeyTable, objIdTable, reader);
            return true;
        }

        /// <summary>
        /// The shape is passed by ref and only filled in when its section exists, but its Owner is
        /// reset to this description in every case.
        /// </summary>
        private void ImportShape(ref BodyShape shape, uint key, ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader child = reader.GetChild(key);
            if (child != null)
            {
                shape.ImportContent(resKeyTable, objIdTable, child);
            }
            shape.Owner = this;
        }
    }
}
