/*
 * Holds a sim description's age, gender and species as three masked flag fields, and derives from
 * them the life-stage, species, occult and death tests the rest of the game reads. Outfit data
 * feeds back in through UpdateFromOutfit, which splits an outfit's combined flags into the three
 * fields. The first Everyday outfit supplies the skin and normal-map values. Aging flags are
 * pushed to the shared aging manager on request, and happiness points and gourmet aging boosts
 * accumulate in counters. Death types and ghost mood IDs convert into each other by a fixed
 * offset.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.CAS
{
    public partial class SimDescription
    {
        /// <summary>
        /// The setter keeps only the age bits, so assigning Adult combined with Female stores just
        /// Adult; gender and species stay in their own fields.
        /// </summary>
        public CASAgeGenderFlags Age
        {
            get { return mAge; }
            set { mAge = value & CASAgeGenderFlags.AgeMask; }
        }

        public CASAgeGenderFlags Gender
        {
            get { return mGender; }
            set { mGender = value & CASAgeGenderFlags.GenderMask; }
        }

        /// <summary>
        /// Unlike SetAgeGenderSpecies, this setter stores None when no species bit is given, which
        /// is why IsHuman also accepts None.
        /// </summary>
        public CASAgeGenderFlags Species
        {
            get { return mSpecies; }
            set { mSpecies = value & CASAgeGenderFlags.SpeciesMask; }
        }

        /// <summary>
        /// Rebuilds the combined flags by OR-ing the three masked fields; SimFlags hands out the
        /// same bits as a uint.
        /// </summary>
        public CASAgeGenderFlags AgeGenderSpecies
        {
            get { return mAge | mGender | mSpecies; }
        }

        public uint SimFlags
        {
            get { return (uint)AgeGenderSpecies; }
        }

        /// <summary>
        /// Splits combined flags into the three fields; a value without any species bit is stored
        /// as Human rather than None.
        /// </summary>
        private void SetAgeGenderSpecies(CASAgeGenderFlags flags)
        {
            mAge = flags & CASAgeGenderFlags.AgeMask;
            mGender = flags & CASAgeGenderFlags.GenderMask;
            CASAgeGenderFlags species = flags & CASAgeGenderFlags.SpeciesMask;
            mSpecies = species == CASAgeGenderFlags.None ? CASAgeGenderFlags.Human : species;
        }

        /// <summary>
        /// Only the first outfit of the category is read; if it is missing or invalid, the current
        /// age, gender and species stay as they are.
        /// </summary>
        public void UpdateFromOutfit(OutfitCategories category)
        {
            SimOutfit outfit = GetOutfit(category, 0);
            if (outfit != null && outfit.IsValid)
            {
                SetAgeGenderSpecies(outfit.AgeGenderSpecies);
            }
        }

        /// <summary>
        /// The outfit-backed properties read the first Everyday outfit and fall back to an invalid
        /// key, 0 or an empty array when there is none.
        /// </summary>
        public ResourceKey DefaultOutfitKey
        {
            get
            {
                SimOutfit outfit = GetOutfit(OutfitCategories.Everyday, 0);
                return outfit != null ? outfit.Key : ResourceKey.kInvalidResourceKey;
            }
        }

        public ResourceKey SkinToneKey
        {
            get
            {
                SimOutfit outfit = GetOutfit(OutfitCategories.Everyday, 0);
                return outfit != null ? outfit.SkinToneKey : ResourceKey.kInvalidResourceKey;
            }
        }

        public float SkinToneIndex
        {
            get
            {
                SimOutfit outfit = GetOutfit(OutfitCategories.Everyday, 0);
                return outfit != null ? outfit.SkinToneIndex : 0f;
            }
        }

        public float[] SecondaryNormalMapWeights
        {
            get
            {
                SimOutfit outfit = GetOutfit(OutfitCategories.Everyday, 0);
                // A new empty array is built on each call that finds no outfit.
                return outfit != null ? outfit.SecondaryNormalMapWeights : new float[0];
            }
        }

        /// <summary>
        /// Gender is left out of the lookup, so availability depends only on age and species.
        /// </summary>
        public CASAGSAvailabilityFlags GetCASAGSAvailabilityFlags()
        {
            return CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mAge | mSpecies);
        }

        /// <summary>
        /// True when the two flag sets share at least one bit, not only when they are equal, so an
        /// overlap on age alone already counts.
        /// </summary>
        public bool HasSameCASAGSFlags(CASAGSAvailabilityFlags flags)
        {
            return (GetCASAGSAvailabilityFlags() & flags) != CASAGSAvailabilityFlags.None;
        }

        public bool IsFemale { get { return mGender == CASAgeGenderFlags.Female; } }
        public bool IsMale { get { return mGender == CASAgeGenderFlags.Male; } }

        public bool Baby { get { return mAge == CASAgeGenderFlags.Baby; } }
        public bool Toddler { get { return mAge == CASAgeGenderFlags.Toddler; } }
        public bool Child { get { return mAge == CASAgeGenderFlags.Child; } }
        public bool Teen { get { return mAge == CASAgeGenderFlags.Teen; } }
        public bool YoungAdult { get { return mAge == CASAgeGenderFlags.YoungAdult; } }
        public bool Adult { get { return mAge == CASAgeGenderFlags.Adult; } }
        public bool Elder { get { return mAge == CASAgeGenderFlags.Elder; } }

        /// <summary>
        /// These range tests compare the raw flag values, so they read as life-stage ranges only as
        /// far as the age flags grow in numeric value with age.
        /// </summary>
        public bool ToddlerOrBelow { get { return mAge <= CASAgeGenderFlags.Toddler; } }
        public bool ChildOrBelow { get { return mAge <= CASAgeGenderFlags.Child; } }
        public bool TeenOrBelow { get { return mAge <= CASAgeGenderFlags.Teen; } }
        public bool YoungAdultOrBelow { get { return mAge <= CASAgeGenderFlags.YoungAdult; } }
        public bool AdultOrBelow { get { return mAge <= CASAgeGenderFlags.Adult; } }
        public bool ToddlerOrAbove { get { return mAge >= CASAgeGenderFlags.Toddler; } }
        public bool ChildOrAbove { get { return mAge >= CASAgeGenderFlags.Child; } }
        public bool TeenOrAbove { get { return mAge >= CASAgeGenderFlags.Teen; } }
        public bool YoungAdultOrAbove { get { return mAge >= CASAgeGenderFlags.YoungAdult; } }
        public bool AdultOrAbove { get { return mAge >= CASAgeGenderFlags.Adult; } }
        public bool YoungAdultOrAdult { get { return YoungAdult || Adult; } }

        /// <summary>
        /// None counts as human because the Species setter can store it; every other species value
        /// makes IsPet true.
        /// </summary>
        public bool IsHuman { get { return mSpecies == CASAgeGenderFlags.Human || mSpecies == CASAgeGenderFlags.None; } }
        public bool IsPet { get { return !IsHuman; } }
        public bool IsHorse { get { return mSpecies == CASAgeGenderFlags.Horse; } }
        public bool IsCat { get { return mSpecies == CASAgeGenderFlags.Cat; } }
        public bool IsFullSizeDog { get { return mSpecies == CASAgeGenderFlags.Dog; } }
        public bool IsLittleDog { get { return mSpecies == CASAgeGenderFlags.LittleDog; } }
        public bool IsADogSpecies { get { return IsFullSizeDog || IsLittleDog; } }
        public bool IsDeer { get { return mSpecies == CASAgeGenderFlags.Deer; } }
        public bool IsRaccoon { get { return mSpecies == CASAgeGenderFlags.Raccoon; } }
        /// <summary>
        /// Puppy, kitten and foal each mean the Child age of their species.
        /// </summary>
        public bool IsPuppy { get { return IsADogSpecies && Child; } }
        public bool IsKitten { get { return IsCat && Child; } }
        public bool IsFoal { get { return IsHorse && Child; } }

        public bool IsStray
        {
            // Cats are checked against the stray-cat pool, and every other pet species, horses
            // included, against the stray-dog pool; humans are never strays.
            get { return IsPet && PetPoolManager.IsPetInPoolType(this, IsCat ? PetPoolType.StrayCat : PetPoolType.StrayDog); }
        }

        /// <summary>
        /// Babies and toddlers share one limit; the default branch covers young adults, adults,
        /// elders and any value that matches no case, such as combined flags.
        /// </summary>
        public static int GetMaxTraitsFor(CASAgeGenderFlags age)
        {
            switch (age)
            {
                case CASAgeGenderFlags.Baby:
                case CASAgeGenderFlags.Toddler:
                    return TraitManager.kTraitsForBabiesAndToddlers;
                case CASAgeGenderFlags.Child:
                    return TraitManager.kTraitsForChildren;
                case CASAgeGenderFlags.Teen:
                    return TraitManager.kTraitsForTeens;
                default:
                    return TraitManager.kTraitsForYoungAdultAndOlder;
            }
        }

        public int MaxTraits
        {
            // Humans ask the trait manager for the count for their current age; any other species
            // gets a fixed 3 without consulting the manager.
            get { return IsHuman ? mTraitManager.NumTraitsForAge() : 3; }
        }

        public bool AgingEnabled
        {
            get { return mAgingEnabled; }
            set { mAgingEnabled = value; }
        }

        public AgingState AgingState
        {
            get { return mAgingState; }
            set { mAgingState = value; }
        }

        /// <summary>
        /// Does nothing until the sim has an aging state and the aging manager exists. After that
        /// it adds or removes this description to match mAgingEnabled, so it must run again after
        /// AgingEnabled changes, because the setter only stores the flag.
        /// </summary>
        public void PushAgingEnabledToAgingManager()
        {
            if (mAgingState == null || AgingManager.Singleton == null)
            {
                return;
            }
            if (mAgingEnabled)
            {
                AgingManager.Singleton.AddSimDescription(this);
            }
            else
            {
                AgingManager.Singleton.RemoveSimDescription(this);
            }
        }

        public bool WillAgeUpOnInstantiation
        {
            get { return mAgingState != null && mAgingState.WillAgeUpOnInstantiation; }
        }

        /// <summary>
        /// Predicts the age the sim will have once created: the current age, or the next older age
        /// for its species when its aging state says it will age up on instantiation.
        /// </summary>
        public CASAgeGenderFlags AgeAfterInstantiation
        {
            get
            {
                if (!WillAgeUpOnInstantiation)
                {
                    return mAge;
                }
                return AgingState.GetNextOlderAge(mAge, mSpecies);
            }
        }

        public bool IsDueToAgeUp()
        {
            // The checks run in order, so the aging state and the manager are known to be non-null
            // before the manager is asked whether the sim has lived long enough.
            return mAgingEnabled && mAgingState != null && AgingManager.Singleton != null && AgingManager.Singleton.SimIsOldEnoughToTransition(mAgingState);
        }

        public int UserDaysInCurrentAge
        {
            get { return mUserDaysInCurrentAge; }
            set { mUserDaysInCurrentAge = value; }
        }

        public float YearsSinceLastAgeTransition
        {
            get { return AgingYearsSinceLastAgeTransition; }
        }

        [Tunable, TunableComment("Most sim days of life that gourmet food may add to one sim")]
        public static float kMaxAgingBoostFromGourmetFood = 10f;

        private float mAgingBoostFromGourmetFood;

        /// <summary>
        /// Grants at most what remains of the per-sim cap and records it. With the default cap of
        /// 10 and 7 already used, asking for 5 returns 3 and the total becomes 10; every later call
        /// returns 0, and a negative request also returns 0.
        /// </summary>
        public float GetAgingBoostFromGourmetFood(float days)
        {
            float allowed = Math.Max(0f, Math.Min(days, kMaxAgingBoostFromGourmetFood - mAgingBoostFromGourmetFood));
            mAgingBoostFromGourmetFood += allowed;
            return allowed;
        }

        public ulong LifetimeHappiness
        {
            get { return mLifetimeHappiness; }
        }

        public ulong SpendableHappiness
        {
            get { return mSpendableHappiness; }
            set { mSpendableHappiness = value; }
        }

        /// <summary>
        /// Non-positive amounts are ignored. The cast drops fractions, so 2.9 points adds 2 to both
        /// the lifetime and the spendable totals.
        /// </summary>
        public void IncrementLifetimeHappiness(float points)
        {
            if (points <= 0f)
            {
                return;
            }
            mLifetimeHappiness += (ulong)points;
            mSpendableHappiness += (ulong)points;
        }

        public void ResetLifetimeHappinessStatistics()
        {
            mLifetimeHappiness = 0;
            mSpendableHappiness = 0;
        }

        public bool HasLifetimeWish
        {
            // Any nonzero LifetimeWish value counts as having one.
            get { return LifetimeWish != 0; }
        }

        public bool HasCompletedLifetimeWish;

        // Occult and special states
        private bool HasOccult(OccultTypes type)
        {
            // A sim without an occult manager has no occult type, so the Is tests below read false
            // instead of failing.
            return mOccultManager != null && mOccultManager.HasOccultType(type);
        }

        public OccultManager OccultManager
        {
            get { return mOccultManager; }
        }

        public bool IsVampire { get { return HasOccult(OccultTypes.Vampire); } }
        public bool IsMummy { get { return HasOccult(OccultTypes.Mummy); } }
        public bool IsFrankenstein { get { return HasOccult(OccultTypes.Frankenstein); } }
        public bool IsUnicorn { get { return HasOccult(OccultTypes.Unicorn); } }
        public bool IsGenie { get { return HasOccult(OccultTypes.Genie); } }
        public bool IsWerewolf { get { return HasOccult(OccultTypes.Werewolf); } }
        public bool IsWitch { get { return HasOccult(OccultTypes.Witch); } }
        public bool IsFairy { get { return HasOccult(OccultTypes.Fairy); } }
        public bool IsMermaid { get { return HasOccult(OccultTypes.Mermaid); } }
        public bool IsPlantSim { get { return HasOccult(OccultTypes.PlantSim); } }
        public bool IsEP11Bot { get { return HasOccult(OccultTypes.Robot); } }
        /// <summary>
        /// Robot covers both the Robot occult type and Frankenstein.
        /// </summary>
        public bool IsRobot { get { return IsEP11Bot || IsFrankenstein; } }
        public bool IsImaginaryFriend { get { return HasOccult(OccultTypes.ImaginaryFriend); } }
        public bool IsTimeTraveler { get { return HasOccult(OccultTypes.TimeTraveler); } }
        public bool IsMatureMermaid { get { return IsMermaid && TeenOrAbove; } }

        /// <summary>
        /// An alien is a sim whose DNA share reaches kMinAlienDNAPercentToBeAlien. A share above 0
        /// but under that threshold gives HasAlienDNAButNotAlien instead, and a full share of 1
        /// makes IsAlienEvolved true.
        /// </summary>
        public bool IsAlien
        {
            get { return mAlienDNAPercentage >= kMinAlienDNAPercentToBeAlien; }
        }

        public bool HasAlienDNAButNotAlien
        {
            get { return mAlienDNAPercentage > 0f && !IsAlien; }
        }

        public bool IsAlienEvolved
        {
            get { return IsAlien && mAlienDNAPercentage >= 1f; }
        }

        public void SetAlienDNAPercentage(float percentage)
        {
            // Clamps to 0..1, so 1.4 is stored as 1 and -0.2 as 0.
            mAlienDNAPercentage = Math.Max(0f, Math.Min(1f, percentage));
        }

        /// <summary>
        /// With both parents, the child gets the average. With one parent missing, a baby gets half
        /// the present parent's share and any other case gets the full share: a dad at 0.8 and no
        /// mom gives 0.4 for a baby and 0.8 otherwise. No parents gives 0.
        /// </summary>
        public static float GetAlienDNAPercentage(SimDescription dad, SimDescription mom, bool isBaby)
        {
            float dadPercent = dad != null ? dad.AlienDNAPercentage : 0f;
            float momPercent = mom != null ? mom.AlienDNAPercentage : 0f;
            if (dad == null || mom == null)
            {
                return isBaby ? (dadPercent + momPercent) * 0.5f : dadPercent + momPercent;
            }
            return (dadPercent + momPercent) * 0.5f;
        }

        private bool mIsZombie;
        private bool mIsBonehilda;

        public bool IsZombie
        {
            get { return mIsZombie; }
            set { mIsZombie = value; }
        }

        public bool IsBonehilda
        {
            get { return mIsBonehilda; }
        }

        public bool IsTombMummy
        {
            // Only mummies living in a service NPC household count.
            get { return IsMummy && mHousehold != null && mHousehold.IsServiceNpcHousehold; }
        }

        public bool IsGhost
        {
            get { return mIsGhost; }
            set { mIsGhost = value; }
        }

        public bool IsDead
        {
            // Death is tracked by the death style alone; IsGhost is a separate flag and can differ
            // from it.
            get { return mDeathStyle != DeathType.None; }
        }

        public bool IsPlayableGhost
        {
            // A playable ghost must belong to a non-service household that has a home lot.
            get { return mIsGhost && mHousehold != null && !mHousehold.IsServiceNpcHousehold && mHousehold.LotHome != null; }
        }

        public DeathType DeathStyle
        {
            get { return mDeathStyle; }
        }

        public DeathType SetDeathStyle(DeathType deathType, bool isSelectable)
        {
            // Pet old-age deaths are split by the instantiated sim's mood. A negative mood gives
            // PetOldAgeBad; a missing sim, a missing mood manager or a mood of 0 or above gives
            // PetOldAgeGood.
            if (deathType == DeathType.OldAge && IsPet)
            {
                deathType = (mSim != null && mSim.MoodManager != null && mSim.MoodManager.MoodValue < 0) ? DeathType.PetOldAgeBad : DeathType.PetOldAgeGood;
            }
            mDeathStyle = deathType;
            // Setting None revives the description: the ghost flag is cleared, and the genealogy
            // and partner updates below are skipped.
            if (deathType == DeathType.None)
            {
                mIsGhost = false;
                return deathType;
            }
            if (mGenealogy != null)
            {
                mGenealogy.SimDies();
            }
            // The partnership is broken on both sides, but only when isSelectable is true;
            // otherwise the partner link stays.
            if (mPartner != null && isSelectable)
            {
                mPartner.mPartner = null;
                mPartner = null;
            }
            return deathType;
        }

        /// <summary>
        /// Copies only the death style and the ghost flag; genealogy and partner are untouched, and
        /// a null source changes nothing.
        /// </summary>
        public void CopyGhostInfo(SimDescription source)
        {
            if (source == null)
            {
                return;
            }
            mDeathStyle = source.mDeathStyle;
            mIsGhost = source.mIsGhost;
        }

        /// <summary>
        /// Ghost moods sit at GhostBase plus the death type's numeric value, so
        /// GetDeathTypeFromMoodID is the inverse.
        /// </summary>
        public static MoodID GetMoodIDFromDeathType(DeathType deathType)
        {
            return (MoodID)((int)MoodID.GhostBase + (int)deathType);
        }

        public static DeathType GetDeathTypeFromMoodID(MoodID moodId)
        {
            // A mood below GhostBase gives a negative index, which wraps to a large uint when
            // cast; any value that isn't a defined death type returns None.
            int index = (int)moodId - (int)MoodID.GhostBase;
            return Enum.IsDefined(typeof(DeathType), (uint)index) ? (DeathType)(uint)index : DeathType.None;
        }
    }
}
