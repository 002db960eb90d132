/*
 * Builds random Sims and households from editable specifications, and takes specifications from
 * existing Sims and households. SimCreationSpec holds one Sim's parameters: Normalize fills in any
 * unset random parts, and Instantiate turns the spec into a SimDescription in one of three ways:
 * from scratch, as a descendant of one or two parents, or as a robot. HouseholdCreationSpec holds
 * a list of those specs, built by MakeTypicalFamily, MakeFamilyForRoles or MakeFromHousehold. Its
 * Instantiate normalizes every spec and creates the adult group first. It then creates the youth
 * group as descendants of those adults, and finally sets romance and liking for every pair of
 * members. The name helpers build a string-table key by appending a random index to a base key
 * chosen by locale or kind, and RelationshipSpec keeps a liking value clamped to [-100, 100] with
 * an LTR state and interaction bits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.Interfaces;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.CAS
{
    /// <summary>
    /// A set of utilities for creating random Sims and households.
    /// </summary>
    public static class SimUtils
    {
        #region Sim Tunable Constants
        /// <summary>
        /// Name key bases for the default locale and for the China, France and Egypt locales.
        /// GetLocalizedStringFromRandomCountAndKey appends a random index to one of them, and the
        /// index count comes from the kLocaleSpecificNumber arrays at the matching locale slot.
        /// </summary>
        private const string kFamilyNameKeyBase = "Gameplay/SimNames/FamilyName:Name";
        private const string kFamilyNameKeyChinaBase = "Gameplay/SimNames/FamilyName/China:Name";
        private const string kFamilyNameKeyFranceBase = "Gameplay/SimNames/FamilyName/France:Name";
        private const string kFamilyNameKeyEgyptBase = "Gameplay/SimNames/FamilyName/Egypt:Name";
        private const string kMaleGivenNameKeyBase = "Gameplay/SimNames/MaleName:Name";
        private const string kMaleGivenNameKeyChinaBase = "Gameplay/SimNames/MaleName/China:Name";
        private const string kMaleGivenNameKeyFranceBase = "Gameplay/SimNames/MaleName/France:Name";
        private const string kMaleGivenNameKeyEgyptBase = "Gameplay/SimNames/MaleName/Egypt:Name";
        private const string kFemaleGivenNameKeyBase = "Gameplay/SimNames/FemaleName:Name";
        private const string kFemaleGivenNameKeyChinaBase = "Gameplay/SimNames/FemaleName/China:Name";
        private const string kFemaleGivenNameKeyFranceBase = "Gameplay/SimNames/FemaleName/France:Name";
        private const string kFemaleGivenNameKeyEgyptBase = "Gameplay/SimNames/FemaleName/Egypt:Name";

        //Mummies use the same name streams no matter the locale
        private const string kMummyFamilyNameKeyBase = "Gameplay/SimNames/Mummy/FamilyName:Name";
        /// <summary>
        /// The mummy key bases are paired with the kNumberMummy counts and are never chosen by
        /// world.
        /// </summary>
        private const string kMummyMaleNameKeyBase = "Gameplay/SimNames/Mummy/MaleName:Name";
        private const string kMummyFemaleNameKeyBase = "Gameplay/SimNames/Mummy/FemaleName:Name";

        //Pets are all assigned first and family names
        private const string kPetNameKeyPath = "Gameplay/SimNames/Pets/";

        /// <summary>
        /// Alien name key bases, paired with the kNumberAlien counts below.
        /// </summary>
        private const string kAlienFamilyNameKeyBase = "Gameplay/SimNames/Alien/FamilyName:Name";
        private const string kAlienMaleNameKeyBase = "Gameplay/SimNames/Alien/MaleName:Name";
        private const string kAlienFemaleNameKeyBase = "Gameplay/SimNames/Alien/FemaleName:Name";

        /// <summary>
        /// Robot name key bases. The two given-name keys are used by GetRandomRobotGivenName, which
        /// localizes the result, and by GetRandomUnlocalizedRobotGivenName, which returns the raw
        /// key.
        /// </summary>
        private const string kRobotFamilyNameKeyBase = "Gameplay/SimNames/Robot/FamilyName:Name";
        private const string kRobotMaleNameKeyBase = "Gameplay/SimNames/Robot/MaleName:Name";
        private const string kRobotFemaleNameKeyBase = "Gameplay/SimNames/Robot/FemaleName:Name";

        #endregion

        #region Creation

        #region Households
        /// <summary>
        /// MakeTypicalFamily uses this as the chance of skipping the partner. With the default of
        /// 40, a partner is added in the other 60 percent of households that still have room after
        /// the head.
        /// </summary>
        [Tunable, TunableComment("Chance of single parent household, in percent")]
        private static float kPercentChanceOfSingleParentHousehold = 40;

        /// <summary>
        /// Only consulted when a partner is added to a non-roommate household. If the roll fails,
        /// the partner gets the head's opposite gender.
        /// </summary>
        [Tunable, TunableComment("Chance of same sex household, in percent")]
        private static float kPercentChanceOfSameSexHousehold = 5;

        /// <summary>
        /// Only rolled when the household has at most two Sims and the world is not downtown. A
        /// success makes the head an elder and rules out the roommate roll.
        /// </summary>
        [Tunable, TunableComment("Chance of elderly household if childless, in percent")]
        private static float kPercentChanceOfElderlyHousehold = 10;

        /// <summary>
        /// Rolled only outside downtown and university worlds, and only when the household has more
        /// than one Sim and no minimum toddlers, children or teens were requested.
        /// </summary>
        [Tunable, TunableComment("Chance of a household being composed entirely of roommates, in percent")]
        private static float kPercentChanceOfRoommatesHousehold = 15;

        /// <summary>
        /// The downtown counterpart of kPercentChanceOfElderlyHousehold. It replaces the default
        /// chance in downtown worlds.
        /// </summary>
        [Tunable, TunableComment("Downtown world chance of elderly household if childless, in percent")]
        private static float kDowntownPercentChanceOfElderlyHousehold = 20;

        /// <summary>
        /// Used in place of kPercentChanceOfRoommatesHousehold when GameUtils reports a downtown
        /// world.
        /// </summary>
        [Tunable, TunableComment("Downtown world chance of a household being composed entirely of roommates, in percent")]
        private static float kDowntownPercentChanceOfRoommatesHousehold = 25;

        /// <summary>
        /// The university roll is a separate clause of the same condition. If GameUtils reported
        /// both downtown and university, either roll could make the household roommates.
        /// </summary>
        [Tunable, TunableComment("Range: [0,100] University World chance of a non-dorm household being composed entirely of roommates, in percent")]
        private static float kUniversityPercentChanceOfNonDormRoommatesHousehold = 60;

        /// <summary>
        /// Index 0 is the minimum and index 1 the maximum. UpdateHouseholdLTR divides both by
        /// kNumFamilyRelationshipUpdates, so each single draw covers only a fraction of the range.
        /// </summary>
        [Tunable, TunableComment("Range: [-100, 100] Min and max value for the relationship between newly created family members")]
        private static float[] kFamilyRelationshipRange;

        /// <summary>
        /// Each pair of household members gets this many liking draws. A value of 0 skips the
        /// liking loop entirely.
        /// </summary>
        [Tunable, TunableComment("Range: [1,x] The number of times that we update the relationship between family members.")]
        private static int kNumFamilyRelationshipUpdates;

        /// <summary>
        /// GetRandomFamilyName and GetRandomGivenName read slot 1 for China, 2 for Egypt and 3 for
        /// France, and slot 0 for any other world. The value at a slot is the count handed on as
        /// the upper bound of the random index.
        /// </summary>
        [Tunable, TunableComment("Number of family names: Default world, China, Egypt, France.")]
        private static int[] kLocaleSpecificNumberFamilyNames;

        [Tunable, TunableComment("Number of male given names: Default world, China, Egypt, France.")]
        private static int[] kLocaleSpecificNumberMaleGivenNames;

        [Tunable, TunableComment("Number of female given names: Default world, China, Egypt, France.")]
        private static int[] kLocaleSpecificNumberFemaleGivenNames;

        /// <summary>
        /// The order of these states must line up with the entries of both weight arrays below,
        /// because InitializeRomance pairs them by position.
        /// </summary>
        static LongTermRelationshipTypes[] kRomanticRelationshipStates = { LongTermRelationshipTypes.Spouse, LongTermRelationshipTypes.Fiance, LongTermRelationshipTypes.Partner };

        /// <summary>
        /// InitializeRomance picks this array when a child is involved or when both Sims are
        /// elders, and picks the without-kids array otherwise.
        /// </summary>
        [Tunable, TunableComment("Relationship distribution for couples with kids [spouse, fiancee, partner]")]
        private static float[] kRelationshipDistributionWithKids;

        [Tunable, TunableComment("Relationship distribution for couples with no kids [spouse, fiancee, partner]")]
        private static float[] kRelationshipDistributionWithoutKids;

        #endregion

        #region Mummies
        /// <summary>
        /// Index counts for the mummy name keys. They are passed to
        /// GetLocalizedStringFromRandomCountAndKey the same way as the locale counts.
        /// </summary>
        [Tunable, TunableComment("Number of mummy family names")]
        static int kNumberMummyFamilyNames = 63;

        [Tunable, TunableComment("Number of mummy male names")]
        static int kNumberMummyMaleNames = 30;

        [Tunable, TunableComment("Number of mummy female names")]
        static int kNumberMummyFemaleNames = 25;
        #endregion

        #region Aliens
        /// <summary>
        /// Index counts for the alien name keys, used by GetRandomAlienFamilyName and
        /// GetRandomAlienGivenName.
        /// </summary>
        [Tunable, TunableComment("Number of alien family names")]
        static int kNumberAlienFamilyNames = 27;

        [Tunable, TunableComment("Number of alien male names")]
        static int kNumberAlienMaleNames = 16;

        [Tunable, TunableComment("Number of alien female names")]
        static int kNumberAlienFemaleNames = 11;
        #endregion

        #region Robots
        /// <summary>
        /// Index counts for the robot given-name keys. Both the localized and the unlocalized robot
        /// name helpers read them.
        /// </summary>
        [Tunable, TunableComment("Number of robot male names")]
        static int kNumberRobotMaleNames = 16;

        [Tunable, TunableComment("Number of robot female names")]
        static int kNumberRobotFemaleNames = 16;

        /// <summary>
        /// MakeTypicalFamily rolls this only for members added after the head and the optional
        /// partner, so neither of those two can become a robot this way.
        /// </summary>
        [Tunable, TunableComment("Future World chance of a non-head-of-household Sim being a Robot, in 0-100 percent")]
        static float kFutureWorldChanceOfNonHeadSimBeingARobot = 20;

        #endregion

        /// <summary>
        /// Construct a random given name from a localized string whose key is chosen by
        /// <paramref name="bMale"/> and the locale of <paramref name="world"/>.
        /// Always a plain given name (ie "Albert").
        /// </summary>
        /// <param name="bMale"> If true, choose a random male name, else female.</param>
        /// <param name="world">Build the name from localization keys for this world's locale.</param>
        /// <returns>A random given name for the desired gender.</returns>
        public static string GetRandomGivenName(bool bMale, WorldName world)
        {
            int range;
            string keyBase;

            // Each world with its own names picks both a key base and the count slot for that
            // locale. For example, France with bMale true uses kMaleGivenNameKeyFranceBase with
            // kLocaleSpecificNumberMaleGivenNames[3].
            switch (world)
            {
                case WorldName.China:
                    keyBase = bMale ? kMaleGivenNameKeyChinaBase : kFemaleGivenNameKeyChinaBase;
                    range = bMale ? kLocaleSpecificNumberMaleGivenNames[1] : kLocaleSpecificNumberFemaleGivenNames[1];
                    break;
                case WorldName.Egypt:
                    keyBase = bMale ? kMaleGivenNameKeyEgyptBase : kFemaleGivenNameKeyEgyptBase;
                    range = bMale ? kLocaleSpecificNumberMaleGivenNames[2] : kLocaleSpecificNumberFemaleGivenNames[2];
                    break;
                case WorldName.France:
                    keyBase = bMale ? kMaleGivenNameKeyFranceBase : kFemaleGivenNameKeyFranceBase;
                    range = bMale ? kLocaleSpecificNumberMaleGivenNames[3] : kLocaleSpecificNumberFemaleGivenNames[3];
                    break;
                default:
                    keyBase = bMale ? kMaleGivenNameKeyBase : kFemaleGivenNameKeyBase;
                    range = bMale ? kLocaleSpecificNumberMaleGivenNames[0] : kLocaleSpecificNumberFemaleGivenNames[0];
                    break;
            }

            return GetLocalizedStringFromRandomCountAndKey(range, keyBase);
        }

        /// <summary>
        /// Chooses the family-name key base and count the same way GetRandomGivenName does, minus
        /// the gender choice. Any world other than China, Egypt or France falls back to the default
        /// key and slot 0.
        /// </summary>
        public static string GetRandomFamilyName(WorldName world)
        {
            int range;
            string keyBase;
            
            switch (world)
            {
                case WorldName.China:
                    keyBase = kFamilyNameKeyChinaBase;
                    range = kLocaleSpecificNumberFamilyNames[1];
                    break;
                case WorldName.Egypt:
                    keyBase = kFamilyNameKeyEgyptBase;
                    range = kLocaleSpecificNumberFamilyNames[2];
                    break;
                case WorldName.France:
                    keyBase = kFamilyNameKeyFranceBase;
                    range = kLocaleSpecificNumberFamilyNames[3];
                    break;
                default:
                    keyBase = kFamilyNameKeyBase;
                    range = kLocaleSpecificNumberFamilyNames[0];
                    break;
            }

            return GetLocalizedStringFromRandomCountAndKey(range, keyBase);
        }

        /// <summary>
        /// Gets a random surname from the mummy stream
        /// </summary>
        public static string GetRandomMummyFamilyName()
        {
            // Mummy family names use one fixed key and count whatever the current world is.
            return GetLocalizedStringFromRandomCountAndKey(kNumberMummyFamilyNames,
                kMummyFamilyNameKeyBase);
        }

        /// <summary>
        /// Gets a random forename from the mummy stream
        /// </summary>
        public static string GetRandomMummyGivenName(bool bMale)
        {
            // The key and its count are chosen together so the random index is drawn from the list
            // of the gender asked for.
            int range;
            string stringKey;

            if (bMale)
            {
                range = kNumberMummyMaleNames;
                stringKey = kMummyMaleNameKeyBase;
            }
            else
            {
                range = kNumberMummyFemaleNames;
                stringKey = kMummyFemaleNameKeyBase;
            }

            return GetLocalizedStringFromRandomCountAndKey(range, stringKey);
        }

        /// <summary>
        /// Draws from the alien family-name key with kNumberAlienFamilyNames as the index count.
        /// </summary>
        public static string GetRandomAlienFamilyName()
        {
            return GetLocalizedStringFromRandomCountAndKey(kNumberAlienFamilyNames,
                kAlienFamilyNameKeyBase);
        }

        public static string GetRandomAlienGivenName(bool bMale)
        {
            // The key and count are picked by gender together, just as for mummy names.
            int range;
            string stringKey;

            if (bMale)
            {
                range = kNumberAlienMaleNames;
                stringKey = kAlienMaleNameKeyBase;
            }
            else
            {
                range = kNumberAlienFemaleNames;
                stringKey = kAlienFemaleNameKeyBase;
            }

            return GetLocalizedStringFromRandomCountAndKey(range, stringKey);
        }

        /// <summary>
        /// No random index is appended here; the finished key is localized as it stands. The
        /// species flag's ToString becomes a path segment, giving keys of the form
        /// "Gameplay/SimNames/Pets/&lt;species&gt;/MaleName:Name". When firstName is false the
        /// family key is used and male is ignored.
        /// </summary>
        public static string GetRandomPetName(bool male, CASAgeGenderFlags species, bool firstName)
        {
            string stringKeyAppend = "/FamilyName:Name";
            if (firstName)
            {
                stringKeyAppend = male ? "/MaleName:Name" : "/FemaleName:Name";
            }

            string stringKey = kPetNameKeyPath + species + stringKeyAppend;
            return Localization.LocalizeString(stringKey);
        }

        public static string GetRandomRobotFamilyName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the key text with the index appended rather than a StringTable lookup. For
        /// example, a male robot gets kRobotMaleNameKeyBase followed by the number that
        /// RandomUtil.GetInt(15) returns with the default count of 16.
        /// </summary>
        public static string GetRandomUnlocalizedRobotGivenName(bool bMale)
        {
            int range;
            string stringKey;

            if (bMale)
            {
                range = kNumberRobotMaleNames;
                stringKey = kRobotMaleNameKeyBase;
            }
            else
            {
                range = kNumberRobotFemaleNames;
                stringKey = kRobotFemaleNameKeyBase;
            }

            return stringKey + (RandomUtil.GetInt(range - 1).ToString());
        }

        /// <summary>
        /// Same key choice as GetRandomUnlocalizedRobotGivenName, but the key is resolved through
        /// GetLocalizedStringFromRandomCountAndKey.
        /// </summary>
        public static string GetRandomRobotGivenName(bool bMale)
        {
            int range;
            string stringKey;

            if (bMale)
            {
                range = kNumberRobotMaleNames;
                stringKey = kRobotMaleNameKeyBase;
            }
            else
            {
                range = kNumberRobotFemaleNames;
                stringKey = kRobotFemaleNameKeyBase;
            }

            return GetLocalizedStringFromRandomCountAndKey(range, stringKey);
        }

        /// <summary>
        /// Gets the localized string from the given key followed by a random digit to
        /// denote which string we're grabbing.
        /// </summary>
        /// <param name="count">The upper limit of the random digit as the first character
        /// of the string</param>
        /// <param name="key">The string key</param>
        /// <returns>A string from the StringTable</returns>
        private static string GetLocalizedStringFromRandomCountAndKey(int count, string key)
        {
            // The random integer is appended as decimal text with no separator. For example, a
            // count of 63 calls RandomUtil.GetInt(62) and looks up the base key followed by that
            // number.
            return StringTable.GetLocalizedString(key +
                (RandomUtil.GetInt(count - 1).ToString()));
        }


        /// <summary>
        /// Holds large amounts of information about a Sim to be used for
        /// specifying a large group of details about a Sim to be used
        /// for the creation or adjusting of a Sim.
        /// </summary>
        [Persistable]
        public class SimCreationSpec
        {
            #region Masks
            /// <summary>
            /// These masks let a spec say "any of these ages". HouseholdCreationSpec.Instantiate
            /// also tests kAgeAnyYouthOrBaby to send a spec to the youth group, which is built
            /// after the adults.
            /// </summary>
            public const CASAgeGenderFlags kAgeAnyYouthOrBaby =
                CASAgeGenderFlags.Baby
                | CASAgeGenderFlags.Toddler
                | CASAgeGenderFlags.Child
                | CASAgeGenderFlags.Teen;

            public const CASAgeGenderFlags kAgeAnyYouth =
                CASAgeGenderFlags.Toddler
                | CASAgeGenderFlags.Child
                | CASAgeGenderFlags.Teen;

            public const CASAgeGenderFlags kAgeAnyAdult =
                CASAgeGenderFlags.YoungAdult
                | CASAgeGenderFlags.Adult;

            /// <summary>
            /// Covers every age from baby through elder. The default Age on a new spec is this
            /// mask, so Normalize decides the actual age unless the caller sets one.
            /// </summary>
            public const CASAgeGenderFlags kAgeAny =
                kAgeAnyYouthOrBaby
                | kAgeAnyAdult
                | CASAgeGenderFlags.Elder;

            /// <summary>
            /// Default Gender mask with both bits set. IsMale and IsFemale both stay false until
            /// Normalize or the caller narrows it.
            /// </summary>
            public const CASAgeGenderFlags kGenderEither =
                CASAgeGenderFlags.Male
                | CASAgeGenderFlags.Female;
            #endregion

            #region Required parameters
            /// <summary>
            /// One of the Gender flags.  Defaults to kGenderEither.
            /// </summary>
            public CASAgeGenderFlags Gender = kGenderEither;

            /// <summary>
            /// One of the age flags.  If not specified, defaults to kAgeAny.
            /// </summary>
            public CASAgeGenderFlags Age = kAgeAny;

            /// <summary>
            /// One of the CASBasics.Species enums.  If not specified, defaults to Human.
            /// </summary>
            public CASAgeGenderFlags Species = CASAgeGenderFlags.Human;
            #endregion
            #region Newly-randomized parameters
            /// <summary>
            /// The Sim's first ('given') name.  If null, pick a random male or female name.
            /// </summary>
            public string GivenName;

            /// <summary>
            /// The Sim's last name.  If null, use household's last name (if it has any Sims), or pick a random last name.
            /// </summary>
            public string FamilyName;
            #endregion

            #region Optional parameters
            /// <summary>
            /// NaN marks Fitness and Weight as not specified. Normalize replaces NaN with a random
            /// value, and MakeFromSimDescription copies the existing Sim's real values so they are
            /// kept.
            /// </summary>
            public float Fitness = float.NaN;

            /// <summary>
            /// Passed with Fitness to ForceSetBodyShape by every Instantiate path except the robot
            /// one.
            /// </summary>
            public float Weight = float.NaN;

            /// <summary>
            /// Optional description.
            /// </summary>
            public string Description;

            /// <summary>
            /// Optional initial value for InfluenceNerd skill.  If not specified or <0, default to 0 
            /// (can't be negative).   Has no effect if <see cref="Age"/> is infant or toddler.
            /// </summary>
            public int InfluenceNerdLevel = -1;

            /// <summary>
            /// Optional initial value for InfluenceRebel skill.  If not specified or <0, default to 0 
            /// (can't be negative).   Has no effect if <see cref="Age"/> is infant or toddler.
            /// </summary>
            public int InfluenceRebelLevel = -1;

            /// <summary>
            /// Optional initial value for InfluenceSocialite skill.  If not specified or <0, default to 0 
            /// (can't be negative).   Has no effect if <see cref="Age"/> is infant or toddler.
            /// </summary>
            public int InfluenceSocialiteLevel = -1;

            /// <summary>
            /// One of the Occupation Guids, or OccupationNames.Undefined if not specified.
            /// </summary>
            public OccupationNames CareerChoice;

            /// <summary>
            /// Career level (0-9).  Default if not specified is 1.
            /// 
            /// Sims with level > 0 get every career-specific skill.  Level is used to
            /// decide which career items are given to the Sim, when generating career UVs.
            /// </summary>
            public int CareerLevel;

            /// <summary>
            /// Use a specific named SERV career branch
            /// </summary>
            public string CareerBranch;

            /// <summary>
            /// Celebrity level, 0-5.  Default is 0 (not celebrity)
            /// </summary>
            public uint CelebrityLevel;

            /// <summary>
            /// Create this Sim with the Vampires occult.
            /// </summary>
            public bool IsVampire;

            /// <summary>
            /// Create this Sim with the Werewolf occult.
            /// </summary>
            public bool IsWerewolf;

            /// <summary>
            /// Create this Sim with the Fairies occult.
            /// </summary>
            public bool IsFairy;

            /// <summary>
            /// Create a Witch Sim
            /// </summary>
            public bool IsWitch;

            /// <summary>
            /// Create an Academic Degree Graduate Sim
            /// </summary>
            public bool IsAcademicDegreeGraduate;

            /// <summary>
            /// Create this Sim and any other Sim in the same HouseholdCreationSpec as a
            /// roommate in university world or a dorm roommate in university world
            /// </summary>
            public bool IsRoommate;

            /// <summary>
            /// Create this Sim with the Mermaids occult.
            /// </summary>
            public bool IsMermaid;

            /// <summary>
            /// Create this Sim with the EP11 Robot occult.
            /// </summary>
            public bool IsEP11Bot;
            #endregion

            #region Other accessors for readability
            /// <summary>
            /// An exact equality test, so a Male|Female mask reports false here and in IsFemale.
            /// </summary>
            public bool IsMale
            {
                get
                {
                    return Gender == CASAgeGenderFlags.Male;
                }
            }

            public bool IsFemale
            {
                get
                {
                    return Gender == CASAgeGenderFlags.Female;
                }
            }

            /// <summary>
            /// A Species of 0 also counts as human, so a spec whose species was never given a flag
            /// passes this test.
            /// </summary>
            public bool IsHuman
            {
                get
                {
                    return (Species == CASAgeGenderFlags.Human)
                        || (Species == 0);
                }
            }

            /// <summary>
            /// Professor means AcademicCareer at level 2, while ForceToBeAcademicCareerStudent
            /// marks a student with level 1 in the same career.
            /// </summary>
            public bool IsProfessor
            {
                get
                {
                    return (CareerChoice == OccupationNames.AcademicCareer)
                        && (CareerLevel == 2);
                }
            }
            #endregion


            /// <summary>
            /// Copies an existing Sim into a spec, returning null for a null Sim. Names, weight and
            /// fitness are copied too, so Normalize and Instantiate keep them instead of
            /// randomizing them. Each manager is checked for null, and an absent one leaves its
            /// fields at their defaults.
            /// </summary>
            public static SimCreationSpec MakeFromSimDescription(SimDescription existingSim)
            {
                if (existingSim == null)
                    return null;

                SimCreationSpec newSpec = new SimCreationSpec();
                newSpec.Age = existingSim.Age;
                newSpec.Gender = existingSim.Gender;
                newSpec.Species = existingSim.Species;
                newSpec.GivenName = existingSim.FirstName;
                newSpec.FamilyName = existingSim.LastName;
                newSpec.Weight = existingSim.Weight;
                newSpec.Fitness = existingSim.Fitness;

                CareerManager careerManager = existingSim.CareerManager;
                if (careerManager != null)
                {
                    Occupation occupation = careerManager.Occupation;
                    if (occupation != null)
                    {
                        newSpec.CareerChoice = occupation.Guid;
                        newSpec.CareerLevel = occupation.Level;
                        newSpec.CareerBranch = occupation.CurLevelBranchName;
                    }
                    AcademicDegreeManager degreeManager = careerManager.DegreeManager;
                    if (degreeManager != null)
                    {
                        // The flag is true when the Sim has finished at least one degree, as
                        // reported by HasCompletedAnyDegree.
                        newSpec.IsAcademicDegreeGraduate = degreeManager.HasCompletedAnyDegree();
                    }
                }

                CelebrityManager celebrityManager = existingSim.CelebrityManager;
                if (celebrityManager != null)
                {
                    newSpec.CelebrityLevel = celebrityManager.Level;
                }

                if (existingSim.IsVampire)
                {
                    newSpec.IsVampire = true;
                }

                if (existingSim.IsWerewolf)
                {
                    newSpec.IsWerewolf = true;
                }

                if (existingSim.IsFairy)
                {
                    newSpec.IsFairy = true;
                }

                if (existingSim.IsWitch)
                {
                    newSpec.IsWitch = true;
                }

                if (existingSim.IsMermaid)
                {
                    newSpec.IsMermaid = true;
                }

                SkillManager skillManager = existingSim.SkillManager;
                if (skillManager != null)
                {
                    // These overwrite the -1 defaults only when a SkillManager exists. Without
                    // one, the levels stay at -1.
                    newSpec.InfluenceNerdLevel = skillManager.GetSkillLevel(SkillNames.InfluenceNerd);
                    newSpec.InfluenceRebelLevel = skillManager.GetSkillLevel(SkillNames.InfluenceRebel);
                    newSpec.InfluenceSocialiteLevel = skillManager.GetSkillLevel(SkillNames.InfluenceSocialite);
                }

                // IsRoommate is only set in a university world, and only for Sims whose home lot
                // is a dormitory or an apartment.
                if (GameUtils.IsUniversityWorld())
                {
                    if(existingSim.Household != null && existingSim.Household.LotHome != null &&
                       (existingSim.Household.LotHome.IsDormitoryLot || existingSim.Household.LotHome.IsApartmentLot))
                    {
                        newSpec.IsRoommate = true;
                    }
                }
                
                newSpec.IsEP11Bot = existingSim.IsEP11Bot;

                return newSpec;
            }

            /// <summary>
            /// If any random parameters haven't been specified, fill them with valid random
            /// values.
            /// </summary>
            public virtual void Normalize()
            {
                // Gender goes through SelectOneRandomBit before a name is chosen because IsMale
                // needs an exact Male value. An unnarrowed Male|Female mask would always fall to a
                // female given name.
                Gender = (CASAgeGenderFlags)RandomUtil.SelectOneRandomBit((uint)Gender);
                Age = (CASAgeGenderFlags)RandomUtil.SelectOneRandomBit((uint)Age);

                if (GivenName == null)
                {
                    // The name locale follows the current world, not the homeWorld later given to
                    // Instantiate.
                    GivenName = SimUtils.GetRandomGivenName(IsMale, GameUtils.GetCurrentWorld());
                }

                // Description, Fitness and Weight are filled only when unset, so values given by
                // the caller or copied from an existing Sim survive.
                if (Description == null) Description = "";
                if (float.IsNaN(Fitness)) Fitness = RandomUtil.GetFloat(1);
                if (float.IsNaN(Weight)) Weight = RandomUtil.GetFloat(-1, 1);
            }

            /// <summary>
            /// Collects the mother's and then the father's last name and picks one of them at
            /// random. A random family name is used only when neither parent is given.
            /// </summary>
            public static string ChooseRandomLastName(SimDescription dad, SimDescription mom)
            {
                List<string> families = new List<string>();
                WorldName name = WorldName.Undefined;
                {
                    if (mom != null)
                    {
                        families.Add(mom.LastName);
                        name = mom.HomeWorld;
                    }
                    if (dad != null)
                    {
                        families.Add(dad.LastName);
                        if (name == WorldName.Undefined)
                        {
                            name = dad.HomeWorld;
                        }
                    }
                    // The list can only be empty when both parents are null, and in that case name
                    // is still Undefined, so the current world's names are used.
                    if (families.Count == 0)
                    {
                        if (name == WorldName.Undefined)
                        {
                            name = GameUtils.GetCurrentWorld();
                        }

                        families.Add(GetRandomFamilyName(name));
                    }
                }

                return RandomUtil.GetRandomObjectFromList(families);
            }

            /// <summary>
            /// Uses the current world, and uint.MaxValue as the outfit-category mask.
            /// </summary>
            public virtual SimDescription Instantiate()
            {
                return Instantiate(GameUtils.GetCurrentWorld(), uint.MaxValue);
            }

            public virtual SimDescription Instantiate(WorldName homeWorld, uint outfitCategoriesToBuild)
            {
                // The family name is stored on the spec before the robot branch, so the spec
                // carries a name on both paths.
                if (FamilyName == null)
                {
                    FamilyName = SimUtils.GetRandomFamilyName(homeWorld);
                }

                // Robots are always made as adults. The robot branch returns the new description
                // without copying GivenName, FamilyName, Weight or Fitness onto it.
                if(IsEP11Bot)
                {
                    Age = CASAgeGenderFlags.Adult;

                    RobotForms form = new RobotForms();
                    SimDescription bot = OccultRobot.MakeRobot(Age, Gender, form);                    
                    return bot;
                }
                else
                {

                    // Human path: the description is made from age, gender and world, then the
                    // spec's names and body shape are applied and random traits are assigned.
                    SimDescription person = Genetics.MakeSim(Age, Gender, homeWorld, outfitCategoriesToBuild);
                    person.FirstName = GivenName;
                    person.LastName = FamilyName;
                    person.ForceSetBodyShape(Weight, Fitness);

                    Genetics.AssignRandomTraits(person);
                    return person;
                }
            }

            public SimDescription Instantiate(SimDescription dad, SimDescription mom)
            {
                // Genealogy is updated only when Age has a baby, toddler, child or teen bit. For
                // example, Child gives true and Adult gives false.
                bool updateGenealogy = (((uint)CASAgeGenderFlags.Baby
                    | (uint)CASAgeGenderFlags.Toddler
                    | (uint)CASAgeGenderFlags.Child
                    | (uint)CASAgeGenderFlags.Teen) & (uint)Age) != 0;
                return Instantiate(dad, mom, updateGenealogy);
            }

            public SimDescription Instantiate(SimDescription dad, SimDescription mom, bool updateGenealogy)
            {
                return Instantiate(dad, mom, updateGenealogy, GameUtils.GetCurrentWorld());
            }

            public SimDescription Instantiate(SimDescription dad, SimDescription mom, bool updateGenealogy, WorldName homeWorld)
            {
                // With no parents this falls back to the parameterless Instantiate, which uses the
                // current world rather than homeWorld.
                if (dad == null && mom == null)
                {
                    return Instantiate();
                }

                if (FamilyName == null)
                {
                    // With one parent the child takes that parent's last name. With two parents it
                    // takes either one, chosen by ChooseRandomLastName.
                    FamilyName = ChooseRandomLastName(dad, mom);
                }

                // The Gaussian value in [-100,100] is passed to MakeDescendant together with a Random
                // seeded from the game's random numbers.
                float percentage = RandomUtil.RandomFloatGaussianDistribution(-100, 100);
                // The Random passed to MakeDescendant is seeded from RandomUtil, so the
                // descendant's genetics follow the game's random stream.
                Random r = new Random(RandomUtil.GetInt(Int32.MaxValue));
                SimDescription descendant = Genetics.MakeDescendant(
                    dad, mom, Age, Gender, percentage, r, false, updateGenealogy, false, homeWorld, false);
                descendant.FirstName = GivenName;
                descendant.LastName = FamilyName;
                descendant.ForceSetBodyShape(Weight, Fitness);
                return descendant;
            }

            /// <summary>
            /// Picks one random Sim from the list as the first parent. The partner is that Sim's
            /// existing Partner, or else a random unpartnered Sim of the other gender from the list
            /// who can have autonomous romance with the first parent. Both outputs stay null for a
            /// null or empty list.
            /// </summary>
            public static void ChooseParents(List<SimDescription> potentialParents, out SimDescription dad, out SimDescription mom)
            {
                mom = null;
                dad = null;

                if ((potentialParents != null) && (potentialParents.Count > 0))
                {
                    SimDescription actor = null;
                    actor = RandomUtil.GetRandomObjectFromList(potentialParents);

                    SimDescription partner = null;
                    // An existing Partner is used even if that Sim is not in potentialParents.
                    if (actor.Partner != null)
                    {
                        partner = actor.Partner;
                    }
                    else
                    {
                        List<SimDescription> candidates = new List<SimDescription>();
                        foreach (SimDescription person in potentialParents)
                        {
                            if ((person != actor)
                                && (person.Gender != actor.Gender)
                                && (person.Partner == null)
                                && person.CanHaveAutonomousRomance(actor))
                            {
                                candidates.Add (person);
                            }
                        }

                        if (candidates.Count > 0)
                        {
                            partner = RandomUtil.GetRandomObjectFromList(candidates);
                        }
                    }

                    // Parents are sorted into mom and dad by sex. A partner of the same sex as the
                    // first parent is dropped, which leaves a single parent.
                    if (actor.IsFemale)
                    {
                        mom = actor;

                        if ((partner != null) && partner.IsMale)
                        {
                            dad = partner;
                        }
                    }
                    else
                    {
                        dad = actor;

                        if ((partner != null) && partner.IsFemale)
                        {
                            mom = partner;
                        }
                    }
                }
            }

            /// <summary>
            /// Chooses the parents and creates the child in one call, and returns the chosen
            /// parents so the caller can link them.
            /// </summary>
            public SimDescription Instantiate(List<SimDescription> potentialParents, out SimDescription dad, out SimDescription mom)
            {
                ChooseParents(potentialParents, out dad, out mom);

                SimDescription child = Instantiate (dad, mom);                
                return child;
            }

            public override string ToString()
            {
                // "???" stands in for names not chosen yet, so specs can be printed before
                // Normalize.
                string givenName = (GivenName != null) ? GivenName : "???";
                string familyName = (FamilyName != null) ? FamilyName : "???";
                return givenName + " " + familyName + " (" + Gender + ", " + Age + ")";
            }

            /// <summary>
            /// Returns -1 for any skill other than the three influence skills.
            /// </summary>
            public int GetSocialInfluence(SkillNames skillName)
            {
                int influence = -1;
                switch (skillName)
                {
                    case SkillNames.InfluenceNerd:
                        influence = InfluenceNerdLevel;
                        break;

                    case SkillNames.InfluenceRebel:
                        influence = InfluenceRebelLevel;
                        break;

                    case SkillNames.InfluenceSocialite:
                        influence = InfluenceSocialiteLevel;
                        break;
                }

                return influence;
            }

            /// <summary>
            /// Returns the clamped value that was stored. For any other skill it returns newLevel
            /// unchanged and stores nothing.
            /// </summary>
            public int SetSocialInfluence(SkillNames skillName, int newLevel)
            {
                switch (skillName)
                {
                    case SkillNames.InfluenceNerd:
                        InfluenceNerdLevel = ClampSocialInfluenceLevel(newLevel);
                        newLevel = InfluenceNerdLevel;
                        break;

                    case SkillNames.InfluenceRebel:
                        InfluenceRebelLevel = ClampSocialInfluenceLevel(newLevel);
                        newLevel = InfluenceRebelLevel;
                        break;

                    case SkillNames.InfluenceSocialite:
                        InfluenceSocialiteLevel = ClampSocialInfluenceLevel(newLevel);
                        newLevel = InfluenceSocialiteLevel;
                        break;
                }

                return newLevel;
            }

            /// <summary>
            /// The stored value, which may be the -1 default, is added to before clamping. For
            /// example, InfluenceNerdLevel -1 plus 3 stores 2. Other skills return -1.
            /// </summary>
            public int AddSocialInfluence(SkillNames skillName, int amountToAdd)
            {
                int newLevel = -1;
                switch (skillName)
                {
                    case SkillNames.InfluenceNerd:
                        InfluenceNerdLevel = ClampSocialInfluenceLevel(InfluenceNerdLevel + amountToAdd);
                        newLevel = InfluenceNerdLevel;
                        break;

                    case SkillNames.InfluenceRebel:
                        InfluenceRebelLevel = ClampSocialInfluenceLevel(InfluenceRebelLevel + amountToAdd);
                        newLevel = InfluenceRebelLevel;
                        break;

                    case SkillNames.InfluenceSocialite:
                        InfluenceSocialiteLevel = ClampSocialInfluenceLevel(InfluenceSocialiteLevel + amountToAdd);
                        newLevel = InfluenceSocialiteLevel;
                        break;
                }

                return newLevel;
            }

            /// <summary>
            /// Keeps levels within [-1, 10]. For example, -5 becomes -1, 12 becomes 10, and 7 stays
            /// 7.
            /// </summary>
            private int ClampSocialInfluenceLevel(int socialInfluenceLevel)
            {
                if (socialInfluenceLevel < -1)
                    return -1;

                else if (socialInfluenceLevel > 10)
                    socialInfluenceLevel = 10;

                return socialInfluenceLevel;
            }

            /// <summary>
            /// Marks the spec as a level-1 AcademicCareer Sim, which is one level below what
            /// IsProfessor tests for.
            /// </summary>
            public void ForceToBeAcademicCareerStudent()
            {
                CareerChoice = OccupationNames.AcademicCareer;
                CareerLevel = 1;
            }
        }

        /// <summary>
        /// A spec variant for pets. Its names come from the pet name keys, and it is built by
        /// GeneticsPet instead of Genetics.
        /// </summary>
        public class PetCreationSpec : SimCreationSpec
        {
            public const CASAgeGenderFlags kPetAgeAny =
                CASAgeGenderFlags.Child
                | CASAgeGenderFlags.Adult
                | CASAgeGenderFlags.Elder;

            /// <summary>
            /// If any random parameters haven't been specified, fill them with valid random
            /// values.
            /// </summary>
            public override void Normalize()
            {
                Gender = (CASAgeGenderFlags)RandomUtil.SelectOneRandomBit((uint)Gender);
                // Unlike the base class, Age is always drawn from kPetAgeAny, which overwrites any
                // age already set on the spec.
                Age = (CASAgeGenderFlags)RandomUtil.SelectOneRandomBit((uint)kPetAgeAny);

                if (GivenName == null)
                {
                    // Gender was narrowed just above, so IsMale is settled before the pet name is
                    // chosen.
                    GivenName = SimUtils.GetRandomPetName(IsMale, Species, true);
                }

                if (Description == null) Description = "";
                if (float.IsNaN(Fitness)) Fitness = RandomUtil.GetFloat(1);
                if (float.IsNaN(Weight)) Weight = RandomUtil.GetFloat(-1, 1);
            }

            /// <summary>
            /// homeWorld and outfitCategoriesToBuild are not used by this override; the pet is made
            /// only from age, gender and species.
            /// </summary>
            public override SimDescription Instantiate(WorldName homeWorld, uint outfitCategoriesToBuild)
            {
                if (FamilyName == null)
                {
                    FamilyName = SimUtils.GetRandomPetName(IsMale, Species, false);
                }

                SimDescription person = GeneticsPet.MakeRandomPet(Age, Gender, Species);
                person.FirstName = GivenName;
                person.LastName = FamilyName;
                person.ForceSetBodyShape(Weight, Fitness);
                // Pet traits come from GeneticsPet rather than the human
                // Genetics.AssignRandomTraits.
                GeneticsPet.AssignRandomTraits(person);
                return person;
            }
        }

        [Persistable]
        public class HouseholdCreationSpec
        {
            /// <summary>
            /// Entries may be null; Normalize replaces each null entry with a default
            /// SimCreationSpec.
            /// </summary>
            public List<SimCreationSpec> Sims = new List<SimCreationSpec>();
            public string HouseholdName;
            /// <summary>
            /// Set by MakeFromHousehold from the existing household's home lot. It stays 0 when
            /// that household has no lot.
            /// </summary>
            public ulong HomeLotId;
            /// <summary>
            /// When true, UpdateHouseholdLTR sets up no romance, and MakeTypicalFamily gives every
            /// extra member the head's age.
            /// </summary>
            public bool Roommates;
            /// <summary>
            /// When true, Instantiate treats young-adult specs like youth specs and builds them as
            /// descendants of the adult group.
            /// </summary>
            public bool YoungAdultDescendents;

            /// <summary>
            /// The tuning histogram sample is floored to an integer size. Without the Family_Size
            /// tuning, three Sims are used.
            /// </summary>
            public static HouseholdCreationSpec MakeTypicalFamily()
            {
                int numSims = 3; // we should really wind up with 3 around 34% of the time
                DemographicTuning tuning = StoryProgressionService.GetTuning("Family_Size");
                if (tuning != null)
                {
                    // household size can be from 1 to 8, so it's safe to just cast to an int here
                    numSims = (int)Math.Floor(tuning.SampleHistogram());
                }
                return MakeTypicalFamily(numSims);
            }

            /// <summary>
            /// Create a familys suitable for SP (single adults, single parent, roomates and young adult and elder singles)
            /// </summary>
            /// <param name="numSims">0-8 to specify the size of the family group</param>
            public static HouseholdCreationSpec MakeTypicalFamily(int numSims)
            {
                return MakeTypicalFamily(numSims, 0, 0, 0);
            }
           
            /// <summary>
            /// Builds a head Sim, possibly a partner, and extra members whose ages depend on the
            /// world and on the minimum toddler, child and teen counts. The minimums are used up in
            /// that order.
            /// </summary>
            public static HouseholdCreationSpec MakeTypicalFamily(int numSims, int minToddlers, int minChildren, int minTeens)
            {
                // A size of 0 becomes 1 and sizes over 8 become 8. Negative sizes are not changed,
                // but the head is still added below.
                if (numSims == 0)
                {
                    numSims = 1;
                }
                else if (numSims > 8)
                {
                    numSims = 8;
                }

                HouseholdCreationSpec result = new SimUtils.HouseholdCreationSpec();
                SimUtils.SimCreationSpec creationSpec = new SimUtils.SimCreationSpec();
                // The head always gets a single gender, so the partner logic below can flip it.
                creationSpec.Gender = (CASAgeGenderFlags)(RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);

                bool isDowntown = GameUtils.IsDowntownWorld();
                bool isUniversity = GameUtils.IsUniversityWorld();
                bool isFuture = GameUtils.IsFutureWorld();

                bool ageChosen = false;
                // Only households of one or two can become elderly. A success fixes the head's age
                // and skips the roommate roll.
                if (numSims <= 2)
                {
                    //elder 
                    if ((!isDowntown && RandomUtil.RandomChance(kPercentChanceOfElderlyHousehold)) ||
                        (isDowntown && RandomUtil.RandomChance(kDowntownPercentChanceOfElderlyHousehold)))
                    {
                        creationSpec.Age = CASAgeGenderFlags.Elder;
                        ageChosen = true;
                    }
                }

                // A roommate household needs more than one Sim and no requested children. It makes
                // the head a young adult and sets Roommates, which later rules out romance.
                if (!ageChosen && numSims > 1 && minToddlers == 0 && minChildren == 0 && minTeens == 0)
                {
                    //roommates
                    if ((!isDowntown && !isUniversity && RandomUtil.RandomChance(kPercentChanceOfRoommatesHousehold)) ||
                        (isDowntown && RandomUtil.RandomChance(kDowntownPercentChanceOfRoommatesHousehold)) ||
                        (isUniversity && RandomUtil.RandomChance(kUniversityPercentChanceOfNonDormRoommatesHousehold)))
                    {
                        result.Roommates = true;
                        creationSpec.Age = CASAgeGenderFlags.YoungAdult;
                        ageChosen = true;
                    }
                }

                // Otherwise the head is left as a young-adult-or-adult mask, which Normalize
                // narrows later.
                if (!ageChosen)
                {
                    creationSpec.Age = CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult;
                }

                //site-specific: if uni make young adults into college age
                if (isUniversity && !result.Roommates && numSims > 2)
                {
                    // In a university world, households of three or more with no roommates get an
                    // adult head, and their young adults become descendants.
                    creationSpec.Age = CASAgeGenderFlags.Adult;
                    result.YoungAdultDescendents = true;
                }

                // The head is always added, whatever numSims was.
                result.Sims.Add(creationSpec);
                numSims--;

                // A partner is only considered when at least one more Sim is wanted. It then
                // appears in 100 minus kPercentChanceOfSingleParentHousehold percent of cases.
                if (numSims > 0 && !RandomUtil.RandomChance(kPercentChanceOfSingleParentHousehold))
                {
                    //add a partner
                    SimUtils.SimCreationSpec partner = new SimUtils.SimCreationSpec();
                    // The partner copies the head's age mask, which may still be YoungAdult|Adult
                    // and is narrowed separately by Normalize.
                    partner.Age = creationSpec.Age;
                    partner.Gender = creationSpec.Gender;

                    // Roommates keep the head's gender. Other partners switch to the opposite
                    // gender unless the same-sex roll succeeds.
                    if (!result.Roommates)
                    {
                        bool sameSex = RandomUtil.RandomChance(kPercentChanceOfSameSexHousehold);
                        if (!sameSex)
                        {
                            if (partner.Gender == CASAgeGenderFlags.Male)
                            {
                                partner.Gender = CASAgeGenderFlags.Female;
                            }
                            else
                            {
                                partner.Gender = CASAgeGenderFlags.Male;
                            }
                        }
                    }
                    result.Sims.Add(partner);
                    numSims--;
                }

                // Fills the remaining slots. For example, numSims 4 with minChildren 1 outside a
                // university world gives the head, a partner 60 percent of the time, then a Child,
                // then a Toddler|Child|Teen mask.
                while(numSims > 0)
                {
                    SimCreationSpec additionalPersonSpec = new SimCreationSpec();

                    // In a future world each extra member may instead become an adult robot. That
                    // skips the age rules below and does not use up any minimum count.
                    if (isFuture && RandomUtil.RandomChance(kFutureWorldChanceOfNonHeadSimBeingARobot))
                    {
                        additionalPersonSpec.Age = CASAgeGenderFlags.Adult;
                        additionalPersonSpec.IsEP11Bot = true;
                    }
                    else
                    {
                        //pick the kid age                  
                        if (result.Roommates)
                        {
                            // Roommates share the head's age mask.
                            additionalPersonSpec.Age = creationSpec.Age;
                        }
                        else
                        {
                            // Requested minimums are used up in order: toddlers first, then
                            // children, then teens. After that a random youth age mask is used.
                            if (minToddlers > 0)
                            {
                                additionalPersonSpec.Age = CASAgeGenderFlags.Toddler;
                                minToddlers--;
                            }
                            else if (minChildren > 0)
                            {
                                additionalPersonSpec.Age = CASAgeGenderFlags.Child;
                                minChildren--;
                            }
                            else if (minTeens > 0)
                            {
                                additionalPersonSpec.Age = CASAgeGenderFlags.Teen;
                                minTeens--;
                            }
                            else
                            {
                                additionalPersonSpec.Age = CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen;
                            }

                            // In a university world this overrides the age picked just above, even
                            // after a minimum count was used up.
                            if (isUniversity)
                            {
                                //define college age as young adult
                                additionalPersonSpec.Age = CASAgeGenderFlags.YoungAdult;
                            }
                        }
                    }

                    result.Sims.Add(additionalPersonSpec);
                    numSims--;
                }

                return result;
            }

            /// <summary>
            /// Makes numSims specs for a role, with the same 1 to 8 clamping as MakeTypicalFamily.
            /// Kissing booth roles fix the gender and draw the age from the role's allowed ages,
            /// while every other role gets a random-gender adult.
            /// </summary>
            public static HouseholdCreationSpec MakeFamilyForRoles(int numSims, RoleData data)
            {
                if (numSims == 0)
                {
                    numSims = 1;
                }
                else if (numSims > 8)
                {
                    numSims = 8;
                }

                HouseholdCreationSpec result = new SimUtils.HouseholdCreationSpec();

                while (numSims > 0)
                {                    
                    SimUtils.SimCreationSpec creationSpec = new SimUtils.SimCreationSpec();
                    switch (data.Type)
                    {
                        case Role.RoleType.KissingBoothAttendantFemale:
                            creationSpec.Gender = CASAgeGenderFlags.Female;
                            creationSpec.Age = ServiceNPCSpecifications.ChooseRandomAge(data.AvailableAgeSpecies);
                            break;
                        case Role.RoleType.KissingBoothAttendantMale:
                            creationSpec.Gender = CASAgeGenderFlags.Male;
                            creationSpec.Age = ServiceNPCSpecifications.ChooseRandomAge(data.AvailableAgeSpecies);
                            break;
                        default:
                            creationSpec.Gender = (CASAgeGenderFlags)(RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);
                            creationSpec.Age = CASAgeGenderFlags.Adult;
                            break;
                    }
                    
                    result.Sims.Add(creationSpec);

                    numSims--;
                }

                return result;
            }

            /// <summary>
            /// Converts each member of an existing household into a spec, returning null for a null
            /// household. For each pregnant member, a baby spec follows that member's own spec.
            /// </summary>
            public static HouseholdCreationSpec MakeFromHousehold(Household existingHousehold)
            {
                if (existingHousehold == null)
                    return null;

                HouseholdCreationSpec newSpec = new HouseholdCreationSpec();
                newSpec.HouseholdName = existingHousehold.Name;

                if (existingHousehold.LotHome != null)
                {
                    newSpec.HomeLotId = existingHousehold.LotHome.ObjectId.Value;
                }

                foreach (SimDescription sim in existingHousehold.AllSimDescriptions)
                {
                    SimCreationSpec simSpec = SimCreationSpec.MakeFromSimDescription(sim);
                    newSpec.Sims.Add(simSpec);

                    if (sim.Pregnancy != null)
                    {
                        simSpec = new SimCreationSpec();
                        simSpec.Age = CASAgeGenderFlags.Baby;
                        CASAgeGenderFlags gender = sim.Pregnancy.GetCurrentBabyGender();
                        // A baby gender of 0 leaves the spec at kGenderEither, so Normalize picks
                        // the gender later.
                        if (gender != 0)
                            simSpec.Gender = gender;
                        newSpec.Sims.Add(simSpec);
                    }
                }

                return newSpec;
            }

            /// <summary>
            /// If any random parameters haven't been specified, fill them with valid random
            /// values.
            /// </summary>
            public void Normalize()
            {
                // Replaces null entries in place, then normalizes each spec. Gender and Age are
                // narrowed before Instantiate sorts the specs into groups.
                for (int i = 0; i < Sims.Count; i++)
                {
                    if (Sims[i] == null) Sims[i] = new SimCreationSpec();
                    SimCreationSpec currSim = Sims[i];
                    currSim.Normalize();
                }
            }

            public Household Instantiate()
            {
                return Instantiate(GameUtils.GetCurrentWorld());
            }

            public Household Instantiate(WorldName homeWorld)
            {
                return Instantiate(homeWorld, (List<SimDescription>)null);
            }

            /// <summary>
            /// Generate a household with the spec
            /// Family Roles (primary kids and roommates) are built first so that they are a cohesive family grouping
            /// Then the secondary groups have their age set to align with either the primary group or randomly generated
            /// </summary>
            public Household Instantiate(WorldName homeWorld, List<SimDescription> ancestors)
            {
                // Normalize changes the stored specs, and the instantiation below also writes
                // FamilyName and may change Age on them, so the spec reflects the created
                // household afterwards.
                Normalize();

                List<SimDescription> primaryGroupSims = new List<SimDescription>();
                List<SimCreationSpec> secondaryGroupSpecs = new List<SimCreationSpec>();

                Household household = Household.Create();

                // Only a name that is null on the new household is replaced later. A household
                // that already has a name keeps it.
                string hosueholdName = household.Name;
                bool hosueholdNameIsNull = (hosueholdName == null);

                //The first pass builds the primary group members and randomizes family names too
                foreach (SimCreationSpec simSpec in Sims)
                {
                    //Add all primary group: (ya/adult/elder)
                    if (((uint)simSpec.Age & (uint)SimCreationSpec.kAgeAnyYouthOrBaby) > 0 ||
                        (YoungAdultDescendents && ((uint)simSpec.Age & (uint)CASAgeGenderFlags.YoungAdult) > 0))
                    {
                        // Youth specs, and young adults when YoungAdultDescendents is set, are
                        // held back so they can be made as descendants of the adults created in
                        // this pass.
                        secondaryGroupSpecs.Add(simSpec);

                        continue;
                    }

                    SimDescription person = null;

                    // With no ancestors the adult is made from scratch. With ancestors, a pair is
                    // chosen from them and the adult is made as their descendant without updating
                    // genealogy.
                    if (ancestors == null)
                    {
                        person = simSpec.Instantiate(homeWorld, uint.MaxValue);
                    }
                    else
                    {
                        SimDescription dad;
                        SimDescription mom;
                        SimCreationSpec.ChooseParents(ancestors, out dad, out mom);
                        person = simSpec.Instantiate(dad, mom, false);
                    }

                    primaryGroupSims.Add(person);
                    household.Add(person);

                    // The first adult's family name, which Instantiate has just filled in, becomes
                    // the household name.
                    if (hosueholdName == null)
                    {
                        hosueholdName = simSpec.FamilyName;
                    }
                }

                if (hosueholdNameIsNull)
                {
                    household.Name = hosueholdName;
                }

                // The spec's own HouseholdName is filled the same way when the caller left it
                // null.
                if (HouseholdName == null)
                {
                    HouseholdName = hosueholdName;
                }

                //Second pass creates the secondary group (babies/toddlers/teen)
                foreach (SimCreationSpec simSpec in secondaryGroupSpecs)
                {
                    //After the first pass, we have a family so we set the newborn or primary spec to match before scoping in the secondary instantiation
                    if (GameUtils.IsOnVacation())
                    {
                        //convert into children
                        simSpec.Age &= ~(CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler);
                        // On vacation, babies and toddlers are removed. A spec left with no age
                        // bit becomes a Child, so a Toddler spec ends up Child and a Teen spec
                        // stays Teen.
                        if ((simSpec.Age & SimCreationSpec.kAgeAny) == 0)
                        {
                            simSpec.Age |= CASAgeGenderFlags.Child;
                        }
                    }
                    else if (GameUtils.IsUniversityWorld())
                    {
                        //convert into young adult
                        simSpec.Age &= ~(CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Teen);
                        // In a university world, baby, toddler and teen bits are removed. A Teen
                        // spec becomes YoungAdult, while a Child spec keeps its age.
                        if ((simSpec.Age & SimCreationSpec.kAgeAny) == 0)
                        {
                            simSpec.Age |= CASAgeGenderFlags.YoungAdult;
                        }
                    }

                    SimDescription dad;
                    SimDescription mom;
                    // Parents are chosen from the adults made in the first pass. If there are
                    // none, both are null and the child is made from scratch.
                    SimDescription child = simSpec.Instantiate(primaryGroupSims, out dad, out mom);
                    household.Add(child);

                    // Two parents get a romantic relationship, with last names aligned through
                    // InitializeRomance. A single parent passes on their last name.
                    if (dad != null && mom != null)
                        InitializeRomance(mom, dad, child, hosueholdName);
                    else if (dad != null)
                        child.LastName = dad.LastName;
                    else if (mom != null)
                        child.LastName = mom.LastName;
                }

                // Runs after every member is added, so each pair, including parent and child, gets
                // liking updates.
                UpdateHouseholdLTR(ref household, hosueholdName, Roommates);

                return household;
            }

            /// <summary>
            /// Gives two Sims a romantic long-term relationship unless they are already each
            /// other's partner. When the result is Spouse, it aligns their last names, and the
            /// child's, on familyName.
            /// </summary>
            public static void InitializeRomance(SimDescription simA, SimDescription simB, SimDescription child, string familyName)
            {
                Relationship rel = Relationship.Get (simA, simB, true); 
                LongTermRelationship ltr = rel.LTR;
               
                // Starts from the current state, so Sims who are already partners still go through
                // the name alignment if they are spouses.
                LongTermRelationshipTypes newLiking = ltr.CurrentLTR;

                //If the parents arent yet living in a marriage
                if (simA.Partner != simB)
                {
                    float[] ltrWeights;

                    // The with-kids weights apply when a child is given or both Sims are elders.
                    // Otherwise the without-kids weights are used.
                    if ((child != null) || (simA.Elder && simB.Elder))
                    {
                        ltrWeights = kRelationshipDistributionWithKids;
                    }
                    else
                    {
                        ltrWeights = kRelationshipDistributionWithoutKids;
                    }

                    float probability;
                    // The weights are matched to Spouse, Fiance and Partner by position.
                    newLiking = RandomUtil.GetWeightedRandomObjectFromList<LongTermRelationshipTypes>(
                        ltrWeights, kRomanticRelationshipStates, out probability);
                    
                    ltr.ForceChangeState(newLiking);
                    // Both Sims are assigned as each other's partner.
                    simA.Partner = simB;
                    simB.Partner = simA;
                    // Every couple gets the Kissed bit. WooHoo is added only when a child was
                    // passed in.
                    ltr.AddInteractionBit(LongTermRelationship.InteractionBits.Kissed);

                    if (child != null)
                    {
                        ltr.AddInteractionBit(LongTermRelationship.InteractionBits.WooHoo);
                    }
                }

                //Align last names for immediate family
                if (newLiking == LongTermRelationshipTypes.Spouse)
                {
                    // The spouse whose name differs takes familyName. For example, simA "Lee",
                    // simB "Park" and familyName "Park" make simA and the child "Park". If neither
                    // name matches familyName, simB and the child take simA's name.
                    if (simA.LastName != simB.LastName)
                    {
                        if (simA.LastName == familyName)
                        {
                            simB.LastName = familyName;
                            if (child != null)
                            {                               
                                child.LastName = familyName;
                            }
                        }
                        else if (simB.LastName == familyName)
                        {
                            simA.LastName = familyName;
                            if (child != null)
                            {
                                child.LastName = familyName;
                            }
                        }
                        else
                        {
                            simB.LastName = simA.LastName;
                            if (child != null)
                            {
                                child.LastName = simA.LastName;
                            }
                        }
                    }
                    else if (child != null)
                    {
                        // Spouses who already share a name pass it on to the child.
                        child.LastName = simA.LastName;
                    }
                }
            }

            /// <summary>
            /// Update the liking value between each sim in the specified household
            /// </summary>
            /// <param name="household">The household that will have its members updated.</param>
            /// <param name="familyName">The family name used when aligning the names of new couples.</param>
            /// <param name="isRoomateHousehold">If true, no romance is set up between the members.</param>
            public static void UpdateHouseholdLTR(ref Household household, string familyName, bool isRoomateHousehold)
            {
                // Visits every ordered pair of members and acts only on those with the lower
                // SimDescriptionId first, so each unordered pair is handled once.
                foreach (SimDescription simA in household.AllSimDescriptions)
                {
                    foreach (SimDescription simB in household.AllSimDescriptions)
                    {
                        if (simA.SimDescriptionId < simB.SimDescriptionId)
                        {                            
                            Relationship rel = Relationship.Get(simA, simB, true); 
                            LongTermRelationship ltr = rel.LTR;

                            //Roommates dont get romance
                            if (!isRoomateHousehold)
                            {
                                //If they're single/unmarried adults let romance assign if their relationship random values
                                if (simA.Partner == null && simB.Partner == null && simA.CanHaveAutonomousRomance(simB))
                                {
                                    // Once a pair is linked, both Sims have partners, so each Sim
                                    // gets at most one romance from this loop.
                                    InitializeRomance(simA, simB, null, familyName);
                                }
                            }

                            //Build up a base liking value
                            for (int i = 0; i < kNumFamilyRelationshipUpdates; i++)
                            {
                                // Each draw uses the range divided by the update count. For
                                // example, a range of [-20, 60] with 4 updates gives draws in [-5,
                                // 15], whose sum stays within [-20, 60].
                                float liking = RandomUtil.GetFloat(kFamilyRelationshipRange[0] / kNumFamilyRelationshipUpdates, kFamilyRelationshipRange[1] / kNumFamilyRelationshipUpdates);
                                ltr.UpdateLiking(liking);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// "Unknown" is shown until a household name is set, either by the caller or by
            /// Instantiate.
            /// </summary>
            public override string ToString()
            {
                string householdName = (HouseholdName != null) ? HouseholdName : "Unknown";

                return householdName + " family, " + Sims.Count + " members";
            }

            /// <summary>
            /// Reports whether any member spec is marked to be created as a robot.
            /// </summary>
            public bool HasServoBot()
            {
                foreach (SimCreationSpec sim in Sims)
                {
                    if (sim.IsEP11Bot)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Keeps a relationship's liking, LTR state and interaction bits. Liking is clamped on
        /// every assignment.
        /// </summary>
        public class RelationshipSpec
        {
            private float mLiking = 0;
            public LongTermRelationshipTypes LTRName;
            public LongTermRelationship.InteractionBits Bits;

            /// <summary>
            /// A null relationship becomes NoRelationship, so callers always get a spec back.
            /// </summary>
            public static RelationshipSpec MakeFrom(Relationship r)
            {
                if (r != null)
                {
                    LongTermRelationship ltr = r.LTR;
                    return new RelationshipSpec(ltr.Liking, ltr.CurrentLTR, ltr.LTRInteractionBits);
                }
                else
                {
                    return SimUtils.RelationshipSpec.NoRelationship();
                }
            }

            public static RelationshipSpec NoRelationship()
            {
                // No relationship means liking 0, the Aquaintence state and no interaction bits.
                return new RelationshipSpec(0, LongTermRelationshipTypes.Aquaintence, LongTermRelationship.InteractionBits.None);
            }

            public RelationshipSpec(float liking, LongTermRelationshipTypes ltrName, LongTermRelationship.InteractionBits bits)
            {
                // The value is set through the Liking property, so the clamp applies to
                // constructor input too.
                Liking = liking;
                LTRName = ltrName;
                Bits = bits;
            }

            public float Liking
            {
                get
                {
                    return mLiking;
                }
                set
                {
                    // Out-of-range values are pinned to the nearest limit. For example, 150
                    // becomes 100 and -130 becomes -100.
                    if (value > 100)
                        mLiking = 100;
                    else if (value < -100)
                        mLiking = -100;
                    else
                        mLiking = value;
                }
            }

            public override string ToString()
            {
                return LTRName + ": " + mLiking;
            }
        }

        #endregion // Creation
    }
}
