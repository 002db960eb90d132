/*
 * Gives a sim description access to the managers it owns and to its traits, preferences,
 * occupation, schooling, service and celebrity state, behaviour flags, pregnancy and body shape.
 * Life events, singing, relic and tomb stats are created on first read. The career manager is
 * created on the first AcquireOccupation, which both AssignSchool overloads route through.
 * Pregnancy and body shape share mCurrentShape: SetPregnancy and ChangeBodyShape write it, and
 * UpdateBodyShape eases the displayed shape toward it over sim minutes. Most of the other members
 * read or write a single field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;

namespace Sims3.Gameplay.CAS
{
    public partial class SimDescription
    {
        // Parts the description owns
        public SkillManager SkillManager { get { return mSkillManager; } }
        public CareerManager CareerManager { get { return mCareerManager; } }
        public CelebrityManager CelebrityManager { get { return mCelebrityManager; } }
        public OpportunityHistory OpportunityHistory { get { return mOpportunityHistory; } }
        public VisaManager VisaManager { get { return mVisaManager; } }
        public PetManager PetManager { get { return mPetManager; } }
        /// <summary>
        /// These casts return null when the pet manager is missing or of another kind, so callers
        /// must check the result before use.
        /// </summary>
        public HorseManager HorseManager { get { return mPetManager as HorseManager; } }
        public CatManager CatManager { get { return mPetManager as CatManager; } }
        public CharismaStatistics CharismaStats { get { return mCharismaStats; } }
        public Dictionary<string, ReadBookData> ReadBookDataList { get { return mReadBookDataList; } }

        /// <summary>
        /// Created on first read only for humans, with its allergy type set up once at creation;
        /// for pets this returns whatever was stored, which may be null.
        /// </summary>
        public HealthManager HealthManager
        {
            get
            {
                if (mHealthManager == null && IsHuman)
                {
                    mHealthManager = new HealthManager(this, false);
                    mHealthManager.CreateAllergyType();
                }
                return mHealthManager;
            }
        }

        /// <summary>
        /// Life events, singing, relic and tomb stats are created on first read for any species, so
        /// these getters never return null.
        /// </summary>
        public LifeEventManager LifeEventManager
        {
            get
            {
                if (mLifeEventManager == null)
                {
                    mLifeEventManager = new LifeEventManager(this);
                }
                return mLifeEventManager;
            }
        }

        public MidlifeCrisisManager MidlifeCrisisManager
        {
            get { return mMidlifeCrisisManager; }
            set { mMidlifeCrisisManager = value; }
        }

        public TraitChipManager TraitChipManager
        {
            get { return mTraitChipManager; }
            set { mTraitChipManager = value; }
        }

        public SingingInfo Singing
        {
            get
            {
                if (mSingingInfo == null)
                {
                    mSingingInfo = new SingingInfo(this);
                }
                return mSingingInfo;
            }
        }

        public RelicStatTracking RelicStats
        {
            get
            {
                if (mRelicStats == null)
                {
                    mRelicStats = new RelicStatTracking(this);
                }
                return mRelicStats;
            }
        }

        public TombStatTracking TombStats
        {
            get
            {
                if (mTombStats == null)
                {
                    mTombStats = new TombStatTracking(this);
                }
                return mTombStats;
            }
        }

        public DnPExportData DnPExportData;

        // Traits
        public bool HasTrait(TraitNames trait)
        {
            return mTraitManager.HasElement(trait);
        }

        /// <summary>
        /// Raw GUIDs are cast straight to TraitNames, so any value is passed to the manager as a
        /// trait name.
        /// </summary>
        public bool HasTrait(ulong guid)
        {
            return mTraitManager.HasElement((TraitNames)guid);
        }

        /// <summary>
        /// The shorter overloads pass false for hidden and doFail.
        /// </summary>
        public bool AddTrait(Trait trait)
        {
            return AddTrait(trait, false, false);
        }

        public bool AddTrait(Trait trait, bool hidden)
        {
            return AddTrait(trait, hidden, false);
        }

        /// <summary>
        /// A null trait returns false without touching the trait manager; otherwise the manager's
        /// own result is returned.
        /// </summary>
        public bool AddTrait(Trait trait, bool hidden, bool doFail)
        {
            if (trait == null)
            {
                return false;
            }
            return mTraitManager.AddElement(trait.Guid, hidden, doFail);
        }

        /// <summary>
        /// Returns false when the trait is null or not held, so removal runs only for a held trait;
        /// true means it was held and removed.
        /// </summary>
        public bool RemoveTrait(Trait trait)
        {
            if (trait == null || !mTraitManager.HasElement(trait.Guid))
            {
                return false;
            }
            mTraitManager.RemoveElement(trait.Guid);
            return true;
        }

        /// <summary>
        /// The conflicting trait that is found is discarded; only whether one exists is reported.
        /// </summary>
        public bool HasConflictingTrait(ulong guid)
        {
            Trait conflict;
            return mTraitManager.IsConflictingTrait((TraitNames)guid, out conflict);
        }

        public int CountVisibleTraits()
        {
            return mTraitManager.CountVisibleTraits();
        }

        /// <summary>
        /// Picks go through the mini description with the same ID. If none exists, one is
        /// registered from this description first; if the lookup still fails, the pick is dropped.
        /// </summary>
        public void OnPickFromPanel(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            MiniSimDescription msd = MiniSimDescription.Find(mSimDescriptionId);
            if (msd == null)
            {
                MiniSimDescription.AddMiniSim(this);
                msd = MiniSimDescription.Find(mSimDescriptionId);
            }
            if (msd != null)
            {
                msd.OnPickFromPanel(eventArgs, gameObjectHit);
            }
        }

        [Tunable, TunableComment("Writings of one genre a sim needs before the writing master text counts them as a novelist")]
        public static int kNumNovelsForWritingMaster = 10;

        public bool HasWrittenSufficientNovels
        {
            get
            {
                // The count comes from the genre written most, and a result of None fails even
                // with a high count. With the default of 10, ten novels in the top genre pass and
                // nine do not.
                Writing writing = mSkillManager != null ? mSkillManager.GetSkill<Writing>(SkillNames.Writing) : null;
                int count = 0;
                return writing != null && writing.MostWroteGenre(out count) != BookData.BookGenres.None && count >= kNumNovelsForWritingMaster;
            }
        }

        public bool IsLivingWithAnimalExpert()
        {
            return mHousehold != null && mHousehold.HasAnimalExpert();
        }

        public TraitNames TraitToDisplay;

        public void UpdateTraitToDisplay(TraitNames trait)
        {
            TraitToDisplay = trait;
        }

        /// <summary>
        /// Yields trait GUIDs lazily from the trait manager's list while the caller enumerates.
        /// </summary>
        public IEnumerable<TraitNames> Traits
        {
            get
            {
                foreach (Trait trait in mTraitManager.List)
                {
                    yield return trait.Guid;
                }
            }
        }

        public bool IsVegetarian
        {
            get { return HasTrait(TraitNames.Vegetarian); }
        }

        // Preferences
        public FavoriteMusicType FavoriteMusic
        {
            get { return mFavouriteMusicType; }
            set { mFavouriteMusicType = value; }
        }

        public FavoriteFoodType FavoriteFood
        {
            get { return mFavouriteFoodType; }
            set { mFavouriteFoodType = value; }
        }

        public Color FavoriteColor
        {
            get { return mFavouriteColor; }
            set { mFavouriteColor = value; }
        }

        /// <summary>
        /// The food and music draws start at index 1, so the first entry of those lists is never
        /// chosen, and a list with a single entry leaves that preference unchanged.
        /// </summary>
        public void RandomizePreferences()
        {
            Array foods = CASCharacter.GetInstalledFavoriteFoodList();
            if (foods.Length > 1)
            {
                mFavouriteFoodType = (FavoriteFoodType)foods.GetValue(RandomUtil.GetInt(1, foods.Length - 1));
            }
            Array music = CASCharacter.GetInstalledFavoriteMusicList();
            // Music is drawn again, up to once per list entry, until the result is neither NONE
            // nor Random; if every try lands on one of those, the last draw is kept.
            for (int tries = 0; tries < music.Length && music.Length > 1; tries++)
            {
                mFavouriteMusicType = (FavoriteMusicType)music.GetValue(RandomUtil.GetInt(1, music.Length - 1));
                if (mFavouriteMusicType != FavoriteMusicType.NONE && mFavouriteMusicType != FavoriteMusicType.Random)
                {
                    break;
                }
            }
            if (CASCharacter.kColors.Length > 0)
            {
                mFavouriteColor = CASCharacter.kColors[RandomUtil.GetInt(0, CASCharacter.kColors.Length - 1)].mColor;
            }
            // Zodiac is drawn from 0 to 11, the range HasCompatibleSign accepts.
            Zodiac = (Zodiac)RandomUtil.GetInt(0, 11);
        }

        public bool HasCompatibleSign(SimDescription other)
        {
            if (other == null)
            {
                return false;
            }
            int a = (int)Zodiac;
            int b = (int)other.Zodiac;
            // Signs match when they differ, both lie below 12 and share a remainder mod 4: 2 and 6
            // match, 2 and 2 do not, and 12 never does.
            return a != b && a < 12 && b < 12 && (a % 4) == (b % 4);
        }

        // Career, school, roles and services
        public Occupation Occupation
        {
            // Null when there is no career manager; the OccupationAs getters below then also
            // return null, as they do when the occupation is of another type.
            get { return mCareerManager != null ? mCareerManager.Occupation : null; }
        }

        public AcademicCareer OccupationAsAcademicCareer { get { return Occupation as AcademicCareer; } }
        public PerformanceCareer OccupationAsPerformanceCareer { get { return Occupation as PerformanceCareer; } }
        public SkillBasedCareer OccupationAsSkillBasedCareer { get { return Occupation as SkillBasedCareer; } }
        public Sims3.Gameplay.ActiveCareer.ActiveCareer OccupationAsActiveCareer { get { return Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareer; } }

        /// <summary>
        /// The career manager is created here on demand, so AcquireOccupation works for a
        /// description that never had one.
        /// </summary>
        public bool AcquireOccupation(AcquireOccupationParameters parameters)
        {
            if (mCareerManager == null)
            {
                mCareerManager = new CareerManager(this);
            }
            return mCareerManager.AcquireOccupation(parameters);
        }

        /// <summary>
        /// Enrols a child or teen at the closest school that teaches its age; false when there is
        /// none.
        /// </summary>
        public bool AssignSchool()
        {
            if (!Child && !Teen)
            {
                return false;
            }
            // Children look for an elementary school and teens for a high school, measured from
            // the instantiated sim; enrolment uses the default parameters.
            CareerLocation location = Career.FindClosestCareerLocation(CreatedSim, Child ? OccupationNames.SchoolElementary : OccupationNames.SchoolHigh);
            return location != null && AcquireOccupation(new AcquireOccupationParameters(location, false, false));
        }

        /// <summary>
        /// Unlike the other overload, this one does no age check, takes the given location as it is
        /// and drops the enrolment result.
        /// </summary>
        public void AssignSchool(CareerLocation location, bool forceAutomaticChange)
        {
            AcquireOccupationParameters parameters = new AcquireOccupationParameters(location, false, false);
            parameters.ForceAutomaticChange = forceAutomaticChange;
            AcquireOccupation(parameters);
        }

        public float SchoolFinishTime
        {
            get
            {
                School school = mCareerManager != null ? mCareerManager.School : null;
                // Returns 0 when there is no career manager or school, and the text property
                // formats that same value.
                return school != null ? school.FinishTime : 0f;
            }
        }

        public string SchoolFinishTimeText
        {
            get { return SimClockUtils.GetText(SchoolFinishTime); }
        }

        public List<IAfterschoolActivity> GetAfterschoolActivities
        {
            get
            {
                // A new list is built on each read and filled from the school's activities, so
                // adding to it or removing from it leaves the school's own list alone.
                List<IAfterschoolActivity> activities = new List<IAfterschoolActivity>();
                School school = mCareerManager != null ? mCareerManager.School : null;
                if (school != null && school.AfterschoolActivities != null)
                {
                    activities.AddRange(school.AfterschoolActivities.ToArray());
                }
                return activities;
            }
        }

        public ulong LastStudiedDegree
        {
            get
            {
                if (mCareerManager == null || mCareerManager.DegreeManager == null)
                {
                    // Falls back to AcademicDegreeNames.Undefined, cast to ulong like the real
                    // value, when no career or degree manager exists.
                    return (ulong)AcademicDegreeNames.Undefined;
                }
                return (ulong)mCareerManager.DegreeManager.LastStudiedDegree;
            }
        }

        public BoardingSchool.BoardingSchoolInfo BoardingSchool
        {
            get { return mBoardingSchool; }
            set { mBoardingSchool = value; }
        }

        public bool IsEnrolledInBoardingSchool()
        {
            // Holding boarding-school info is not enough; its school type must also be something
            // other than None.
            return mBoardingSchool != null && mBoardingSchool.CurrentSchoolType != Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.BoardingSchoolTypes.None;
        }

        public string AlmaMaterName
        {
            get { return mAlmaMaterName; }
            set { mAlmaMaterName = value; }
        }

        public AlmaMater AlmaMater
        {
            get { return mAlmaMater; }
            set { mAlmaMater = value; }
        }

        public GraduationType GraduationType
        {
            get { return mGraduationType; }
            set { mGraduationType = value; }
        }

        public bool IsDroppingOut;
        public bool NeedsOpportunityImport;
        public bool IsReturningFromPassport;
        public bool StartedHeadingToShow;
        public bool GotToShowLot;
        public bool HadBachelorParty;
        public DateAndTime LastMakeoverReceivedUserDirected;

        public Role AssignedRole
        {
            get { return mAssignedRole; }
            set { mAssignedRole = value; }
        }

        public bool HasActiveRole
        {
            get { return mAssignedRole != null && mAssignedRole.IsActive; }
        }

        public Service Service
        {
            get { return mService; }
            set { mService = value; }
        }

        public Service CreatedByService
        {
            get { return mCreatedByService; }
            set { mCreatedByService = value; }
        }

        public ServiceType ServiceHistory
        {
            get { return mServiceHistory; }
            set { mServiceHistory = value; }
        }

        public bool IsServicePerson
        {
            // A sim counts as a service person while either a current service or a creating
            // service is set.
            get { return mCreatedByService != null || mService != null; }
        }

        public bool IsCelebrity
        {
            // Celebrity needs a manager whose level reaches CelebrityManager.LowestVisibleLevel;
            // CelebrityLevel reports 0 when there is no manager.
            get { return mCelebrityManager != null && mCelebrityManager.Level >= CelebrityManager.LowestVisibleLevel; }
        }

        public uint CelebrityLevel
        {
            get { return mCelebrityManager != null ? mCelebrityManager.Level : 0u; }
        }

        public bool CanBeCelebrity
        {
            // Only human teens or older who are neither service people nor ghosts qualify.
            get { return IsHuman && TeenOrAbove && !IsServicePerson && !mIsGhost; }
        }

        // Flags the callers set and read
        public bool Marryable { get { return mMarryable; } set { mMarryable = value; } }
        public bool Contactable { get { return mContactable; } set { mContactable = value; } }
        /// <summary>
        /// Dead sims are never contactable, whatever the Contactable flag says.
        /// </summary>
        public bool IsContactable { get { return mContactable && !IsDead; } }
        public bool CanBeKilledOnJob { get { return mCanBeKilledOnJob; } set { mCanBeKilledOnJob = value; } }
        public bool ShowSocialsOnSim { get { return mShowSocialsOnSim; } set { mShowSocialsOnSim = value; } }
        public bool MotivesDontDecay { get { return mMotivesDontDecay; } set { mMotivesDontDecay = value; } }
        public bool CanStartFires { get { return mCanStartFires; } set { mCanStartFires = value; } }
        public bool IsNeverSelectable { get { return mIsNeverSelectable; } set { mIsNeverSelectable = value; } }
        public bool WasCasCreated { get { return mWasCasCreated; } set { mWasCasCreated = value; } }
        public bool WasAdopted { get { return mWasAdopted; } set { mWasAdopted = value; } }
        public Snowman.SnowmanFlagType KnownSnowmanTypes { get { return mKnownSnowmanTypes; } set { mKnownSnowmanTypes = value; } }
        public DateAndTime LastTimeWaxed { get { return mLastTimeWaxed; } set { mLastTimeWaxed = value; } }

        public bool CanDrive
        {
            // Requires a human teen or older without the Robot occult type; Frankenstein sims are
            // not excluded by this check.
            get { return TeenOrAbove && IsHuman && !IsEP11Bot; }
        }

        public bool IsImmuneToAllergiesAndSickness()
        {
            // Robots, which include Frankenstein sims, plus mummies, ghosts, vampires, plant sims
            // and all pets are immune.
            return IsRobot || IsMummy || IsGhost || IsVampire || IsPlantSim || IsPet;
        }

        /// <summary>
        /// Restores the defaults of these seven flags: never-selectable and no-decay are turned off
        /// and the rest on. The creation, adoption, snowman and waxing fields are left as they are.
        /// </summary>
        public void ClearSpecialFlags()
        {
            mIsNeverSelectable = false;
            mMotivesDontDecay = false;
            mShowSocialsOnSim = true;
            mCanBeKilledOnJob = true;
            mCanStartFires = true;
            mContactable = true;
            mMarryable = true;
        }

        // Pregnancy
        public Pregnancy Pregnancy
        {
            get { return mPregnancy; }
            set { mPregnancy = value; }
        }

        public bool IsPregnant
        {
            // Pregnancy is tracked by the Pregnancy object alone; the visual check also needs a
            // belly shape above 0.
            get { return mPregnancy != null; }
        }

        public bool IsVisuallyPregnant
        {
            get { return mPregnancy != null && mCurrentShape.Pregnant > 0f; }
        }

        public void ShowPregnancy()
        {
            SetPregnancy(1f);
        }

        public void SetPregnancy(float amount)
        {
            // Passes true for fromDelivery.
            SetPregnancy(amount, true);
        }

        // The shape follows the amount; an amount of 0 ends the pregnancy, as the delivering callers expect.
        public void SetPregnancy(float amount, bool fromDelivery)
        {
            // The stored shape is clamped to 0..1, but only an exact 0 clears the pregnancy: -0.5
            // sets the shape to 0 and keeps mPregnancy, while 1.5 is stored as 1.
            mCurrentShape.Pregnant = Math.Max(0f, Math.Min(1f, amount));
            if (amount == 0f)
            {
                mPregnancy = null;
            }
        }

        /// <summary>
        /// Drops only the pregnancy object; unlike ClearPregnancyData, it leaves the belly shape
        /// and maternity outfits in place.
        /// </summary>
        public void NullOutPregnancy()
        {
            mPregnancy = null;
        }

        public void ClearPregnancyData()
        {
            mPregnancy = null;
            mCurrentShape.Pregnant = 0f;
            ClearMaternityOutfits();
        }

        private bool mIsPetPregnant;

        /// <summary>
        /// Ending a pet pregnancy passes 0 to SetPregnancy, which also clears mPregnancy.
        /// </summary>
        public void SetPetPregnant(bool pregnant)
        {
            mIsPetPregnant = pregnant;
            SetPregnancy(pregnant ? 1f : 0f);
        }

        public void MergePregnancyInformation(SimDescription imported)
        {
            // Merging is skipped when the import carries no pregnancy, or this sim is already
            // pregnant or isn't instantiated; otherwise the imported pregnancy is started on the
            // live sim.
            if (imported == null || imported.Pregnancy == null || mPregnancy != null || mSim == null)
            {
                return;
            }
            Pregnancy.StartFromMerge(mSim, imported.Pregnancy);
        }

        // Body shape
        private float mShapeDeltaMultiplier = 1f;

        /// <summary>
        /// Starts at 1 and scales the blend speed in UpdateBodyShape. UpdateShapeDeltaMultiplier
        /// adds to it rather than replacing it, so two calls with +0.5 give 2.
        /// </summary>
        public float ShapeDeltaMultiplier
        {
            get { return mShapeDeltaMultiplier; }
        }

        public void UpdateShapeDeltaMultiplier(float delta)
        {
            mShapeDeltaMultiplier += delta;
        }

        public void SetBodyShape(float weight, float fitness)
        {
            // Weight may range from -1 to 1 while fitness stays within 0 to 1; values outside
            // those ranges are clamped.
            Weight = Math.Max(-1f, Math.Min(1f, weight));
            Fitness = Math.Max(0f, Math.Min(1f, fitness));
        }

        public void ChangeBodyShape(float fat, float fit, float thin)
        {
            // Writes only the target shape; the displayed shape catches up in UpdateBodyShape.
            mCurrentShape.Fat = Math.Max(0f, Math.Min(1f, fat));
            mCurrentShape.Fit = Math.Max(0f, Math.Min(1f, fit));
            mCurrentShape.Thin = Math.Max(0f, Math.Min(1f, thin));
        }

        [Tunable, TunableComment("Share of the gap between shown and real body shape closed per sim minute")]
        public static float kBodyShapeBlendPerMinute = 0.01f;

        public void UpdateBodyShape(float minutesPassed, ObjectGuid simId)
        {
            // Only the instantiated sim whose object ID matches may update, so calls for another
            // sim or a missing one do nothing.
            if (mSim == null || mSim.ObjectId != simId)
            {
                return;
            }
            // Zero or negative minutes snap fully to the target; otherwise the share is minutes
            // times rate times multiplier, capped at 1. At 30 minutes, a rate of 0.01 and a
            // multiplier of 1, the step is 0.3, moving fat from 0.2 toward 0.8 to 0.38; at 200
            // minutes the step caps at 1.
            float step = minutesPassed <= 0f ? 1f : Math.Min(1f, minutesPassed * kBodyShapeBlendPerMinute * mShapeDeltaMultiplier);
            mDisplayedShape.Owner = this;
            mDisplayedShape.Fat += (mCurrentShape.Fat - mDisplayedShape.Fat) * step;
            mDisplayedShape.Thin += (mCurrentShape.Thin - mDisplayedShape.Thin) * step;
            mDisplayedShape.Fit += (mCurrentShape.Fit - mDisplayedShape.Fit) * step;
            // The pregnant value is copied directly rather than eased.
            mDisplayedShape.Pregnant = mCurrentShape.Pregnant;
        }
    }
}
