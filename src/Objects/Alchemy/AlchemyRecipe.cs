/*
 * Loads alchemy recipe rows from the "AlchemyRecipes" XML table into a shared list and a
 * key-to-recipe dictionary, keeping only rows whose required code and data versions are installed,
 * and exposes each recipe's tuning through read-only accessors. The parsed tuning lives in a
 * nested object that is not saved; only the key persists. After a load, PersistPostLoad or
 * FixupIfNecessary reattaches the table data by key, and recipes whose key is no longer loaded
 * stay invalid so FixupAndPruneAlchemyRecipeList can drop them. Callers ask
 * CanSimConsumeAlchemyRecipe whether a target may receive a recipe, then use
 * GiveConsumptionEffects, CallConsumptionEffectCallback and the TNS localizers to apply and report
 * it. Ingredient cells become typed records that drive thumbnail and localized-name lookups,
 * static queries filter the loaded list by learnability, skill level and category, and recipes
 * compare and hash by key.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Sims3.Gameplay.Objects.Alchemy
{
    /// <summary>
    /// Recipe whose only saved field is mKey. All parsed tuning sits in mNonPersistableData, a
    /// reference-type object that a restored recipe shares with the table instance of the same key,
    /// so anything changed through one recipe's returned lists is seen by every recipe with that
    /// key.
    /// </summary>
    [Persistable]
    public class AlchemyRecipe : IPersistPostLoad
    {
        /// <summary>
        /// Every recipe built from the table, in the order its rows passed AddNewRecipe's install
        /// check. The static potion, dew and learnable-recipe queries scan this list, and Shutdown
        /// empties it.
        /// </summary>
        public static List<AlchemyRecipe> AlchemyRecipes = new List<AlchemyRecipe>();
        /// <summary>
        /// Key-to-recipe index filled alongside AlchemyRecipes; PersistPostLoad, FixupIfNecessary,
        /// GetAlchemyRecipe and IsSupportedWithCurrentInstall resolve keys through it.
        /// Dictionary.Add throws on a key already present, so each table key must be unique within
        /// one load.
        /// </summary>
        public static Dictionary<string, AlchemyRecipe> NameToRecipeMap = new Dictionary<string, AlchemyRecipe>();
        /// <summary>
        /// Counts constructed recipes that have at least one of the three learn flags set,
        /// incremented by the row constructor; for example, 10 loaded rows of which 7 set any learn
        /// flag raise it by 7.
        /// </summary>
        public static int NumLearnableRecipes = 0;

        // This class holds the non-persistable data while the AlchemyRecipe
        //    object can be instanced outside of the class itself.
        [Persistable(false)]
        class NonPersistableData
        {
            // Excel data
            public string mKey;
            /// <summary>
            /// Name and description hold full localization keys, already prefixed with kLocPath by
            /// the constructor, not display text; the Name and Description accessors localize them
            /// on each read.
            /// </summary>
            public string mName;
            public string mDescription;
            public AlchemyRecipeCategory mCategory;
            public string mCustomClassName;
            public bool mCanBeLearnedByResearch = true;
            public bool mAutoLearnAtSkillLevel;
            public bool mCanBeLearnedSomeOtherWay;
            public int mSpellcraftSkillLevelRequired = 1;
            public bool mItemCanBeRandomAward = true;
            public GameObject.EnvironmentMotive mEnvironmentTuning;
            /// <summary>
            /// Null rather than empty when the cell lists no occults, and
            /// CanSimConsumeAlchemyRecipe treats null as no occult restriction at all.
            /// </summary>
            public List<OccultTypes> mDisallowedOccults = null;
            public bool mDisallowAliens;
            public CASAGSAvailabilityFlags mAvailabilityFlags;
            /// <summary>
            /// Also null when its cell is empty, but for services a null list refuses every service
            /// Sim, the opposite of the occult list's meaning.
            /// </summary>
            public List<ServiceType> mServicesAllowed;
            /// <summary>
            /// Role lists follow the services rule: null means no Sim holding a role of that kind
            /// (active here, inactive in the next field) may consume the recipe.
            /// </summary>
            public List<Role.RoleType> mActiveRolesAllowed;
            public List<Role.RoleType> mInactiveRolesAllowed;

            public ProductVersion mRequiredCodeVersion = ProductVersion.BaseGame;
            public ProductVersion mRequiredDataVersion = ProductVersion.BaseGame;
            public bool mCanConsumeIfPregnant = true;
            public bool mCanConsumeIfIsGhost = true;
            public string mConsumptionTestFunctionName = string.Empty;
            /// <summary>
            /// Resolved by name from AlchemyConsumptionTestFunctions when the row is read; null
            /// when the name is empty or no public static method of that name exists, in which case
            /// the custom test is skipped.
            /// </summary>
            public MethodInfo mConsumptionTestFunction;

            public string mModelName;
            public string mMedatorName;
            /// <summary>
            /// Comma-separated geometry state names from the row; GetThumbnailKey hashes the entry
            /// at the index the caller passes.
            /// </summary>
            public string[] mGeometryState;
            public string mMaterialName;
            public string mIdleVFXName;
            public string mDrinkVFXName;
            public string mThrowAtSelfHandVFXName;
            public string mThrowAtSelfGroundVFXName;
            public string mThrowAtSimThrowerVFXName;
            public string mThrowAtSimTargetVFXName;
            public string mFailureVFXName;
            public string mCreationCauldronBubbleVFXName;
            public int mPrice;
            public int mCreationSpellcraftSkillPoints;
            /// <summary>
            /// Three raw Ingredient cells, possibly empty; mIngredientInfo holds the parsed record
            /// for the cell at the same index.
            /// </summary>
            public string[] mIngredient;
            public AlchemyRecipe.AlchemyIngredientInfo[] mIngredientInfo;
            public int mBenefitValue;
            public string[] mConsumptionEffects;
            /// <summary>
            /// RewardInfo entries for only those Effect cells that parsed; RewardsManager reads
            /// this list when granting effects and when answering the occult and transformation
            /// queries.
            /// </summary>
            public ArrayList mParsedConsumptionEffects;

            public string mConsumptionEffectTNSLocKey = string.Empty;
            public string mThrownAtEffectTNSLocKey = string.Empty;
            public string mFailureEffectTNSLocKey = string.Empty;

            public ProductVersion mConsumptionEffectJazzGraphVersion = ProductVersion.BaseGame;
            public string mConsumptionEffectJazzGraphName = string.Empty;
            public string mConsumptionEffectCallbackName = string.Empty;
            /// <summary>
            /// Resolved from AlchemyCallback in the same way as the consumption test and invoked by
            /// CallConsumptionEffectCallback with actor, target and this recipe.
            /// </summary>
            public MethodInfo mConsumptionEffectCallback;
            public bool mIsEffectPermanent;
        }
        // NonPersistable portion
        [Persistable(false)]
        NonPersistableData mNonPersistableData;

        /// <summary>
        /// Prefix joined to the Name, Description and TNS cells so they become full localization
        /// keys; a Name cell "X" becomes "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:X".
        /// </summary>
        public const string kLocPath = "Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:";

        #region Accessors
        /// <summary>
        /// False for a restored recipe whose key was not found in NameToRecipeMap. Most accessors
        /// below dereference mNonPersistableData directly and throw NullReferenceException in that
        /// state, so callers must check this first; Key, Name and Price are the ones that stay
        /// usable.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (mNonPersistableData != null);
            }
        }

        /// <summary>
        /// Reads the persisted mKey rather than the nested copy, so it works on invalid recipes;
        /// equality, hashing and the post-load lookups all depend on it.
        /// </summary>
        public string Key
        {
            get
            {
                return mKey;
            }
        }

        /// <summary>
        /// An invalid recipe yields a marker string containing its key instead of throwing, which
        /// also keeps ToString usable on such recipes.
        /// </summary>
        public string Name
        {
            get
            {
                if (IsValid)
                {
                    return Localization.LocalizeString(mNonPersistableData.mName);
                }
                else
                {
                    return "**INVALID POTION: " + mKey;
                }
            }
        }

        /// <summary>
        /// Returns the kLocPath-prefixed key without localizing it.
        /// </summary>
        public string NameLocKey
        {
            get
            {
                return mNonPersistableData.mName;
            }
        }

        public string Description
        {
            get
            {
                return Localization.LocalizeString(mNonPersistableData.mDescription);
            }
        }

        public ProductVersion RequiredCodeVersion
        {
            get
            {
                return mNonPersistableData.mRequiredCodeVersion;
            }
        }

        public ProductVersion RequiredDataVersion
        {
            get
            {
                return mNonPersistableData.mRequiredDataVersion;
            }
        }

        public AlchemyRecipeCategory Category
        {
            get
            {
                return mNonPersistableData.mCategory;
            }
        }

        public string CustomClassName
        {
            get
            {
                return mNonPersistableData.mCustomClassName;
            }
        }

        public bool CanBeLearnedByResearch
        {
            get
            {
                return mNonPersistableData.mCanBeLearnedByResearch;
            }
        }

        public bool AutoLearnAtSkillLevel
        {
            get
            {
                return mNonPersistableData.mAutoLearnAtSkillLevel;
            }
        }

        public bool CanBeLearnedSomeOtherWay
        {
            get
            {
                return mNonPersistableData.mCanBeLearnedSomeOtherWay;
            }
        }

        /// <summary>
        /// True if any learn flag is set; the same three-way test the constructor uses to count
        /// NumLearnableRecipes.
        /// </summary>
        public bool CanBeLearnedSomeHow
        {
            get
            {
                return (this.CanBeLearnedByResearch ||
                    this.AutoLearnAtSkillLevel  ||
                    this.CanBeLearnedSomeOtherWay);
            }
        }

        public int SpellcraftSkillLevelRequired
        {
            get
            {
                return mNonPersistableData.mSpellcraftSkillLevelRequired;
            }
        }

        public bool ItemCanBeRandomAward
        {
            get
            {
                return mNonPersistableData.mItemCanBeRandomAward;
            }
        }

        public GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return mNonPersistableData.mEnvironmentTuning;
            }
        }

        public List<OccultTypes> DisallowedOccults
        {
            get
            {
                return mNonPersistableData.mDisallowedOccults;
            }
        }

        public bool DisallowAliens
        {
            get
            {
                return mNonPersistableData.mDisallowAliens;
            }
        }

        public CASAGSAvailabilityFlags AvailabilityFlags
        {
            get
            {
                return mNonPersistableData.mAvailabilityFlags;
            }
        }

        public List<ServiceType> ServicesAllowed
        {
            get
            {
                return mNonPersistableData.mServicesAllowed;
            }
        }

        public List<Role.RoleType> ActiveRolesAllowed
        {
            get
            {
                return mNonPersistableData.mActiveRolesAllowed;
            }
        }

        public List<Role.RoleType> InactiveRolesAllowed
        {
            get
            {
                return mNonPersistableData.mInactiveRolesAllowed;
            }
        }

        public bool CanConsumeIfPregnant
        {
            get
            {
                return mNonPersistableData.mCanConsumeIfPregnant;
            }
        }

        public bool CanConsumeIfGhost
        {
            get
            {
                return mNonPersistableData.mCanConsumeIfIsGhost;
            }
        }

        public string ConsumptionTestFunctionName
        {
            get
            {
                return mNonPersistableData.mConsumptionTestFunctionName;
            }
        }

        public MethodInfo ConsumptionTestFunction
        {
            get
            {
                return mNonPersistableData.mConsumptionTestFunction;
            }
        }

        public string MedatorName
        {
            get
            {
                return mNonPersistableData.mMedatorName;
            }
        }

        public string ModelName
        {
            get
            {
                return mNonPersistableData.mModelName;
            }
        }

        public string[] GeometryStates
        {
            get
            {
                return mNonPersistableData.mGeometryState;
            }
        }

        public string MaterialName
        {
            get
            {
                return mNonPersistableData.mMaterialName;
            }
        }

        public string IdleVFXName
        {
            get
            {
                return mNonPersistableData.mIdleVFXName;
            }
        }

        public string DrinkVFXName
        {
            get
            {
                return mNonPersistableData.mDrinkVFXName;
            }
        }

        public string ThrowAtSelfHandVFXName
        {
            get
            {
                return mNonPersistableData.mThrowAtSelfHandVFXName;
            }
        }

        public string ThrowAtSelfGroundVFXName
        {
            get
            {
                return mNonPersistableData.mThrowAtSelfGroundVFXName;
            }
        }
        

        public string ThrowAtSimThrowerVFXName
        {
            get
            {
                return mNonPersistableData.mThrowAtSimThrowerVFXName;
            }
        }

        public string ThrowAtSimTargetVFXName
        {
            get
            {
                return mNonPersistableData.mThrowAtSimTargetVFXName;
            }
        }

        public string FailureVFXName
        {
            get
            {
                return mNonPersistableData.mFailureVFXName;
            }
        }

        public string CreationCauldronBubbleVFXName
        {
            get
            {
                return mNonPersistableData.mCreationCauldronBubbleVFXName;
            }
        }

        /// <summary>
        /// Invalid recipes report a price of 0 rather than throwing.
        /// </summary>
        public int Price
        {
            get
            {
                if (IsValid)
                {
                    return mNonPersistableData.mPrice;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int CreationSpellcraftSkillPoints
        {
            get
            {
                return mNonPersistableData.mCreationSpellcraftSkillPoints;
            }
        }

        public string[] Ingredients
        {
            get
            {
                return mNonPersistableData.mIngredient;
            }
        }

        public string[] ConsumptionEffects
        {
            get
            {
                return mNonPersistableData.mConsumptionEffects;
            }
        }

        public ArrayList ParsedConsumptionEffects
        {
            get
            {
                return mNonPersistableData.mParsedConsumptionEffects;
            }
        }

        public int BenefitValue
        {
            get
            {
                return mNonPersistableData.mBenefitValue;
            }
        }

        /// <summary>
        /// The empty check also turns a null field into string.Empty; the constructor itself stores
        /// either a prefixed key or string.Empty, and the LocalizeX methods rely on empty meaning
        /// no notification.
        /// </summary>
        public string ConsumptionEffectTNSLocKey
        {
            get
            {
                if (!string.IsNullOrEmpty(mNonPersistableData.mConsumptionEffectTNSLocKey))
                {
                    return mNonPersistableData.mConsumptionEffectTNSLocKey;
                }

                return string.Empty;
            }
        }

        public string ThrowAtEffectTNSLocKey
        {
            get
            {
                if (!string.IsNullOrEmpty(mNonPersistableData.mThrownAtEffectTNSLocKey))
                {
                    return mNonPersistableData.mThrownAtEffectTNSLocKey;
                }

                return string.Empty;
            }
        }

        public string FailureEffectTNSLocKey
        {
            get
            {
                if (!string.IsNullOrEmpty(mNonPersistableData.mFailureEffectTNSLocKey))
                {
                    return mNonPersistableData.mFailureEffectTNSLocKey;
                }

                return string.Empty;
            }
        }

        public ProductVersion ConsumptionEffectJazzGraphVersion
        {
            get
            {
                return mNonPersistableData.mConsumptionEffectJazzGraphVersion;
            }
        }

        public string ConsumptionEffectJazzGraphName
        {
            get
            {
                return mNonPersistableData.mConsumptionEffectJazzGraphName;
            }
        }

        public string ConsumptionEffectCallbackName
        {
            get
            {
                return mNonPersistableData.mConsumptionEffectCallbackName;
            }
        }

        public MethodInfo ConsumptionEffectCallback
        {
            get
            {
                return mNonPersistableData.mConsumptionEffectCallback;
            }
        }

        public AlchemyIngredientInfo[] IngredientInfo
        {
            get
            {
                return mNonPersistableData.mIngredientInfo;
            }
        }

        public bool ConsumptionEffectPermanent
        {
            get
            {
                return mNonPersistableData.mIsEffectPermanent;
            }
        }

        /// <summary>
        /// Builds a fresh array of parsed ingredient names, one per slot, which is three for table
        /// recipes; slots with empty cells give empty strings and wildcard slots give "Any".
        /// </summary>
        public string[] IngredientNames
        {
            get
            {
                int numIngredients = mNonPersistableData.mIngredientInfo.Length;

                string[] outArray = new string[numIngredients];

                for (int i = 0; i < numIngredients; i++)
                {
                    outArray[i] = this.mNonPersistableData.mIngredientInfo[i].mIngredientName;
                }

                return outArray;
            }
        }
        #endregion //Accessors

        // Do not change the order of these enum entries!
        //    This matches the string step value in the Excel sheet
        public enum AlchemyIngredientType
        {
            /// <summary>
            /// Default for slots whose cell is empty or whose type text does not parse; no parser
            /// case matches it, so such slots keep an empty name and the lookups return an invalid
            /// thumbnail and an empty name.
            /// </summary>
            InvalidType = -1,
            Ingredient,
            Fish,
            Insect,
            Gem,
            Rock,
            Metal,
            Mushroom
        };

        /// <summary>
        /// One parsed ingredient slot. Gem stores its third cell part in mData1 and its fourth in
        /// mBoolData1; Metal stores its third and fourth parts in mBoolData1 and mBoolData2, which
        /// GetIngredientLocalizedName passes as the alloy and powdered flags.
        /// </summary>
        [Persistable]
        public class AlchemyIngredientInfo
        {
            public AlchemyIngredientType mIngredientType = AlchemyIngredientType.InvalidType;
            public string mIngredientName = string.Empty;

            // This data is stored and parsed to resolve which item to search for
            //  based on the enum AlchemyIngredientType value above.
            public string mData1;    // Gem
            public string mData2;
            public string mData3;
            public bool mBoolData1;  // Metal, Gem
            public bool mBoolData2;  // Metal

            public bool mIsMushroom;
            public bool mIsEdible;
            public bool mIsPlant;
            public bool mCanBuyFromStore;
        };

        /// <summary>
        /// Parsed from the Category cell with Undefined as the fallback; IsPotionRecipe accepts
        /// PotionDrink and PotionThrow, and IsCuriousDewRecipe accepts CuriousDew.
        /// </summary>
        public enum AlchemyRecipeCategory
        {
            Undefined = 0x0,
            PotionDrink,
            PotionThrow,
            Candle,
            CuriousDew            
        };

        /// <summary>
        /// The only saved state of a recipe; copied from the row's Key at the end of the
        /// constructor and used to reattach table data after a load.
        /// </summary>
        public string mKey = string.Empty;

        /// <summary>
        /// Builds the full tuning from one table row. Unparsable enum cells fall back to BaseGame
        /// or Undefined, empty restriction lists become null, method names are resolved by
        /// reflection, and the three ingredient and five effect cells are parsed into typed
        /// records.
        /// </summary>
        AlchemyRecipe(XmlDbRow row)
        {
            // Created first because every assignment below writes into it.
            mNonPersistableData = new NonPersistableData();

            mNonPersistableData.mKey = row.GetString("Key");
            mNonPersistableData.mName = kLocPath + row.GetString("Name");
            mNonPersistableData.mDescription = kLocPath + row.GetString("Description");

            ProductVersion version = ProductVersion.BaseGame;
            // One local version variable serves the code, data and jazz graph versions; each
            // TryParseEnum call overwrites it with the parsed value or BaseGame.
            ParserFunctions.TryParseEnum<ProductVersion>(row["CodeVersion"], out version, ProductVersion.BaseGame);
            mNonPersistableData.mRequiredCodeVersion = version;

            ParserFunctions.TryParseEnum<ProductVersion>(row["DataVersion"], out version, ProductVersion.BaseGame);
            mNonPersistableData.mRequiredDataVersion = version;

            AlchemyRecipeCategory category = AlchemyRecipeCategory.Undefined;
            ParserFunctions.TryParseEnum<AlchemyRecipeCategory>(row["Category"], out category, AlchemyRecipeCategory.Undefined);
            mNonPersistableData.mCategory = category;

            mNonPersistableData.mCustomClassName = row.GetString("CustomClassName");

            mNonPersistableData.mCanBeLearnedByResearch = row.GetBool("ResearchAlchemy");
            mNonPersistableData.mAutoLearnAtSkillLevel = row.GetBool("AutoLearnAtSkillLevel");
            mNonPersistableData.mCanBeLearnedSomeOtherWay = row.GetBool("CanBeLearnedSomeOtherWay");

            // Same test as CanBeLearnedSomeHow, run once for each constructed recipe.
            if (mNonPersistableData.mCanBeLearnedByResearch ||
                mNonPersistableData.mAutoLearnAtSkillLevel ||
                mNonPersistableData.mCanBeLearnedSomeOtherWay
                )
            {
                AlchemyRecipe.NumLearnableRecipes++;
            }

            // A missing cell gives level 1. Research lists include the recipe once skill reaches
            // this level, while auto-learn lists include it only at exactly this level.
            mNonPersistableData.mSpellcraftSkillLevelRequired = row.GetInt("SpellcraftSkillLevel", 1);
            mNonPersistableData.mItemCanBeRandomAward = row.GetBool("ItemCanBeRandomAward");

            // Only EnvironmentScore is set on a fresh motive; a missing cell gives 0.
            mNonPersistableData.mEnvironmentTuning = new GameObject.EnvironmentMotive();
            mNonPersistableData.mEnvironmentTuning.EnvironmentScore = row.GetFloat("EnvironmentScore", 0.0f);

            // Parses a comma-separated list of occult names; the empty-to-null step below makes
            // null mean no restriction.
            ParserFunctions.TryParseCommaSeparatedList<OccultTypes>(row["DisallowedOccults"], out mNonPersistableData.mDisallowedOccults,
                OccultTypes.None);

            if (mNonPersistableData.mDisallowedOccults.Count == 0)
            {
                mNonPersistableData.mDisallowedOccults = null;
            }

            mNonPersistableData.mDisallowAliens = row.GetBool("DisallowAliens");

            string ASCAvail = row.GetString("AgeSpeciesAvailability");

            // An empty cell allows every human age from baby to elder; a non-empty cell replaces
            // that set entirely with the parsed flags, so a cell listing only adults excludes
            // teens.
            if (string.IsNullOrEmpty(ASCAvail))
            {
                mNonPersistableData.mAvailabilityFlags = CASAGSAvailabilityFlags.HumanBaby | CASAGSAvailabilityFlags.HumanToddler | CASAGSAvailabilityFlags.HumanChild |
                    CASAGSAvailabilityFlags.HumanTeen | CASAGSAvailabilityFlags.HumanYoungAdult | CASAGSAvailabilityFlags.HumanAdult | CASAGSAvailabilityFlags.HumanElder;
            }
            else
            {
                mNonPersistableData.mAvailabilityFlags = ParserFunctions.ParseAllowableAgeSpecies(ASCAvail);
            }

            // As with occults, an empty list becomes null, but here null refuses: a service Sim
            // passes only if its service type is listed.
            ParserFunctions.TryParseCommaSeparatedList<ServiceType>(row["ServicesAllowed"], out mNonPersistableData.mServicesAllowed,
                ServiceType.None);
            if (mNonPersistableData.mServicesAllowed.Count == 0)
            {
                mNonPersistableData.mServicesAllowed = null;
            }

            // Same empty-to-null rule for both role lists; null refuses any Sim whose assigned
            // role matches that list's active or inactive state.
            ParserFunctions.TryParseCommaSeparatedList<Sims3.Gameplay.Roles.Role.RoleType>(row["ActiveRolesAllowed"], out mNonPersistableData.mActiveRolesAllowed,
                Sims3.Gameplay.Roles.Role.RoleType.None);
            if (mNonPersistableData.mActiveRolesAllowed.Count == 0)
            {
                mNonPersistableData.mActiveRolesAllowed = null;
            }

            ParserFunctions.TryParseCommaSeparatedList<Sims3.Gameplay.Roles.Role.RoleType>(row["InactiveRolesAllowed"], out mNonPersistableData.mInactiveRolesAllowed,
                Sims3.Gameplay.Roles.Role.RoleType.None);
            if (mNonPersistableData.mInactiveRolesAllowed.Count == 0)
            {
                mNonPersistableData.mInactiveRolesAllowed = null;
            }

            mNonPersistableData.mCanConsumeIfPregnant = row.GetBool("CanConsumeIfPregnant");
            mNonPersistableData.mCanConsumeIfIsGhost = row.GetBool("CanConsumeIfIsGhost");

            mNonPersistableData.mConsumptionTestFunctionName = row.GetString("ConsumptionTestFunction");
            // Looks up a public static method by exact name on AlchemyConsumptionTestFunctions;
            // Type.GetMethod returns null when none matches, and the recipe then runs no custom
            // test.
            if (!string.IsNullOrEmpty(mNonPersistableData.mConsumptionTestFunctionName))
            {
                Type t = typeof(AlchemyConsumptionTestFunctions);
                mNonPersistableData.mConsumptionTestFunction = t.GetMethod(mNonPersistableData.mConsumptionTestFunctionName, 
                    BindingFlags.Static | BindingFlags.Public);
            }
            else
            {
                mNonPersistableData.mConsumptionTestFunction = null;
            }

            mNonPersistableData.mMedatorName = row.GetString("MedatorName");
            mNonPersistableData.mModelName = row.GetString("ModelName");
            // Splits the GeometryStates cell on commas into mGeometryState, which GetThumbnailKey
            // indexes.
            ParserFunctions.ParseCommaSeparatedString(row["GeometryStates"], out mNonPersistableData.mGeometryState);
            mNonPersistableData.mMaterialName = row.GetString("MaterialName");

            mNonPersistableData.mIdleVFXName = row.GetString("IdleVFX");
            mNonPersistableData.mDrinkVFXName = row.GetString("DrinkVFX");
            mNonPersistableData.mThrowAtSelfHandVFXName = row.GetString("ThrowAtSelfHandVFX");
            mNonPersistableData.mThrowAtSelfGroundVFXName = row.GetString("ThrowAtSelfGroundVFX");
            mNonPersistableData.mThrowAtSimThrowerVFXName = row.GetString("ThrowAtSimThrowerVFX");
            mNonPersistableData.mThrowAtSimTargetVFXName = row.GetString("ThrowAtSimTargetVFX");
            mNonPersistableData.mFailureVFXName = row.GetString("FailureVFX");
            mNonPersistableData.mCreationCauldronBubbleVFXName = row.GetString("CreationCauldronBubbleVFX");

            // Missing Price and CreationSpellcraftSkillPoints cells both give 0.
            mNonPersistableData.mPrice = row.GetInt("Price", 0);
            mNonPersistableData.mCreationSpellcraftSkillPoints = row.GetInt("CreationSpellcraftSkillPoints", 0);

            // Fixed at three slots; these are parallel arrays, so ingredient i's raw cell and
            // parsed record share index i.
            mNonPersistableData.mIngredient = new string[3];
            mNonPersistableData.mIngredientInfo = new AlchemyRecipe.AlchemyIngredientInfo[3];

            mNonPersistableData.mIngredient[0] = row.GetString("Ingredient1");
            mNonPersistableData.mIngredient[1] = row.GetString("Ingredient2");
            mNonPersistableData.mIngredient[2] = row.GetString("Ingredient3");

            int i = 0;
            // i tracks the slot index alongside foreach. Each slot gets a record even when its
            // cell is empty, so mIngredientInfo holds no null entries.
            foreach (string ingredientString in mNonPersistableData.mIngredient)
            {
                mNonPersistableData.mIngredientInfo[i] = new AlchemyIngredientInfo();

                if (!string.IsNullOrEmpty(ingredientString))
                {
                    string[] parts;
                    bool trim = false;

                    // Splits the cell on ':' without trimming; the loop below trims each part, so
                    // "Gem : A" yields "Gem" and "A".
                    if (ParserFunctions.ParseDelimitedString(ingredientString,
                        ':', out parts, trim))
                    {

                        for (int j = 0; j < parts.Length; j++)
                        {
                            parts[j] = parts[j].Trim();
                        }

                        // An empty type part leaves the type at InvalidType, and a non-empty part
                        // that does not parse also ends as InvalidType through the fallback.
                        if (!string.IsNullOrEmpty(parts[0]))
                        {
                            ParserFunctions.TryParseEnum<AlchemyIngredientType>(parts[0],
                                out mNonPersistableData.mIngredientInfo[i].mIngredientType,
                                AlchemyIngredientType.InvalidType);
                        }

                        // Each case stores the second part as the name; Gem, Rock and Metal first
                        // check that a second part exists, and Mushroom ignores the parts.
                        switch (mNonPersistableData.mIngredientInfo[i].mIngredientType)
                        {
                            case AlchemyIngredientType.Ingredient:
                                {
                                    mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];
                                }
                                break;
                            case AlchemyIngredientType.Fish:
                                {
                                    mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];
                                }
                                break;
                            // Gem cell form is Gem:Name, optionally followed by a size and a flag;
                            // "Gem:A:B:true" gives name A, mData1 B and mBoolData1 true.
                            case AlchemyIngredientType.Gem:
                                {
                                    if (parts.Length >= 2)
                                    {
                                        mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];

                                        if (parts.Length >= 3)
                                        {
                                            mNonPersistableData.mIngredientInfo[i].mData1 = parts[2];

                                        }

                                        // Reset to false before parsing, so a missing fourth part
                                        // or one that bool.TryParse rejects, such as "yes", leaves
                                        // false; TryParse accepts "true" or "false" in any letter
                                        // case.
                                        mNonPersistableData.mIngredientInfo[i].mBoolData1 = false;

                                        if (parts.Length >= 4)
                                        {
                                            bool processed = false;

                                            if (bool.TryParse(parts[3], out processed))
                                            {
                                                mNonPersistableData.mIngredientInfo[i].mBoolData1 = processed;
                                            }
                                        }
                                    }
                                }
                                break;
                            case AlchemyIngredientType.Insect:
                                {
                                    mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];
                                }
                                break;
                            case AlchemyIngredientType.Rock:
                                {
                                    // A rock keeps its name whenever the cell has a part after
                                    // the type.
                                    if (parts.Length >= 2)
                                    {
                                        mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];
                                    }
                                    // Ignore characteristics for rocks
                                }
                                break;
                            // Metal cell form is Metal:Name, optionally followed by two flags;
                            // "Metal:A:true" gives mBoolData1 true and mBoolData2 false.
                            case AlchemyIngredientType.Metal:
                                {
                                    if (parts.Length >= 2)
                                    {
                                        mNonPersistableData.mIngredientInfo[i].mIngredientName = parts[1];

                                        mNonPersistableData.mIngredientInfo[i].mBoolData1 = false;

                                        if (parts.Length >= 3)
                                        {
                                            bool processed = false;

                                            if (bool.TryParse(parts[2], out processed))
                                            {
                                                mNonPersistableData.mIngredientInfo[i].mBoolData1 = processed;
                                            }
                                        }

                                        mNonPersistableData.mIngredientInfo[i].mBoolData2 = false;

                                        if (parts.Length >= 4)
                                        {
                                            bool processed = false;

                                            if (bool.TryParse(parts[3], out processed))
                                            {
                                                mNonPersistableData.mIngredientInfo[i].mBoolData2 = processed;
                                            }
                                        }
                                    }
                                }
                                break;
                            case AlchemyIngredientType.Mushroom:
                                {
                                    // Mushroom slots are wildcards whatever the cell says, so
                                    // GetIngredientLocalizedName takes its Any branch for them.
                                    mNonPersistableData.mIngredientInfo[i].mIngredientName = "Any";
                                }
                                break;
                        }

                        // Normalizes any letter case of "any" to "Any" so later exact comparisons
                        // with "Any" match; "Fish:ANY" is stored as "Any". An InvalidType slot
                        // reaches here with an empty name and is left unchanged.
                        string nameLow = mNonPersistableData.mIngredientInfo[i].mIngredientName.ToLower();

                        if (nameLow == "any")
                        {
                            mNonPersistableData.mIngredientInfo[i].mIngredientName = "Any";
                        }
                    }
                }

                // Advances for empty cells too, keeping slot indices aligned with the three cells.
                i++;
            }


            int nRewardValue = 0;
            nRewardValue = row.GetInt("BenefitValue", 0);
            mNonPersistableData.mBenefitValue = nRewardValue;

            // The five raw Effect cells are kept as they are, empty ones included.
            mNonPersistableData.mConsumptionEffects = new string[5];

            mNonPersistableData.mConsumptionEffects[0] = row.GetString("Effect1");
            mNonPersistableData.mConsumptionEffects[1] = row.GetString("Effect2");
            mNonPersistableData.mConsumptionEffects[2] = row.GetString("Effect3");
            mNonPersistableData.mConsumptionEffects[3] = row.GetString("Effect4");
            mNonPersistableData.mConsumptionEffects[4] = row.GetString("Effect5");

            mNonPersistableData.mParsedConsumptionEffects = new ArrayList();
            // Only cells that RewardsManager.TryParseReward accepts are added, in cell order, so
            // the parsed list holds zero to five rewards and its indices need not match the cells;
            // effects in cells 1 and 3 give a two-entry list.
            for (int e = 1; e <= 5; e++)
            {
                RewardInfo resultReward;

                if (RewardsManager.TryParseReward(row.GetString("Effect" + e.ToString()), out resultReward))
                {
                    mNonPersistableData.mParsedConsumptionEffects.Add(resultReward);
                }
            }

            // Each TNS key gets kLocPath only when the cell is non-empty; an empty cell stays
            // empty, so the LocalizeX methods return null instead of localizing a bare prefix.
            string tnsKey = row.GetString("EffectTNS");
            if (!string.IsNullOrEmpty(tnsKey))
            {
                mNonPersistableData.mConsumptionEffectTNSLocKey = kLocPath + tnsKey;
            }
            else
            {
                mNonPersistableData.mConsumptionEffectTNSLocKey = string.Empty;
            }

            tnsKey = row.GetString("EffectThrowAtTNS");
            if (!string.IsNullOrEmpty(tnsKey))
            {
                mNonPersistableData.mThrownAtEffectTNSLocKey = kLocPath + tnsKey;
            }
            else
            {
                mNonPersistableData.mThrownAtEffectTNSLocKey = string.Empty;
            }

            tnsKey = row.GetString("FailureEffectTNS");
            if (!string.IsNullOrEmpty(tnsKey))
            {
                mNonPersistableData.mFailureEffectTNSLocKey = kLocPath + tnsKey;
            }
            else
            {
                mNonPersistableData.mFailureEffectTNSLocKey = string.Empty;
            }

            // Reuses version; a missing cell gives BaseGame.
            ParserFunctions.TryParseEnum<ProductVersion>(row["EffectCustomJazzGraphVersion"], out version, ProductVersion.BaseGame);
            mNonPersistableData.mConsumptionEffectJazzGraphVersion = version;

            mNonPersistableData.mConsumptionEffectJazzGraphName = row.GetString("EffectCustomJazzGraph");

            mNonPersistableData.mConsumptionEffectCallbackName = row.GetString("EffectCallback");            
            // Resolved like the consumption test but on AlchemyCallback; null makes
            // CallConsumptionEffectCallback do nothing.
            if (!string.IsNullOrEmpty(mNonPersistableData.mConsumptionEffectCallbackName))
            {
                Type t = typeof(AlchemyCallback);
                mNonPersistableData.mConsumptionEffectCallback = t.GetMethod(mNonPersistableData.mConsumptionEffectCallbackName, 
                    BindingFlags.Static | BindingFlags.Public);
            }
            else
            {
                mNonPersistableData.mConsumptionEffectCallback = null;
            }

            mNonPersistableData.mIsEffectPermanent = row.GetBool("IsEffectPermanent");

            // Copied last into the persisted field, which Key reads instead of the nested copy.
            this.mKey = mNonPersistableData.mKey;
        }

        /// <summary>
        /// Leaves mNonPersistableData null, so a recipe built this way is invalid until
        /// PersistPostLoad or FixupIfNecessary finds its key in NameToRecipeMap.
        /// </summary>
        AlchemyRecipe()
        {
        }

        /// <summary>
        /// Reads the "AlchemyRecipes" resource and appends its rows; call Shutdown before loading
        /// again, since NameToRecipeMap.Add throws on keys already present.
        /// </summary>
        public static void LoadAlchemyRecipeData()
        {
            XmlDbData AlchemyRecipeData = XmlDbData.ReadData("AlchemyRecipes");
            LoadAlchemyRecipeData(AlchemyRecipeData);
        }

        /// <summary>
        /// Does nothing when the data, its table set, or the "AlchemyRecipes" table is absent;
        /// otherwise each row goes through AddNewRecipe's install check in table order.
        /// </summary>
        public static void LoadAlchemyRecipeData(XmlDbData masterListData)
        {
            if (masterListData == null || masterListData.Tables == null)
                return;

            if (!masterListData.Tables.ContainsKey("AlchemyRecipes"))
                return;

            XmlDbTable table = masterListData.Tables["AlchemyRecipes"];

            foreach (XmlDbRow row in table.Rows)
            {
                AddNewRecipe(row);
            }
        }

        /// <summary>
        /// Empties the list and the key map. Recipes that already reattached data keep their
        /// reference, but key lookups fail until data is loaded again.
        /// </summary>
        public static void Shutdown()
        {
            AlchemyRecipes.Clear();
            NameToRecipeMap.Clear();
        }


        /// <summary>
        /// Rows whose version cells do not parse, or whose versions are not installed, are skipped
        /// entirely, so they appear in neither collection and saved recipes with those keys stay
        /// invalid.
        /// </summary>
        private static void AddNewRecipe(XmlDbRow row)
        {
            ProductVersion requiredCodeVersion;

            // Make sure the user has the required expansion packs installed
            if (!row.TryGetEnum<ProductVersion>("CodeVersion", out requiredCodeVersion, ProductVersion.BaseGame))
                return;

            ProductVersion requiredDataVersion;

            // Make sure the user has the required expansion packs installed
            if (!row.TryGetEnum<ProductVersion>("DataVersion", out requiredDataVersion, ProductVersion.BaseGame))
                return;

            if (!GameUtils.IsInstalled(requiredCodeVersion) ||
                !GameUtils.IsInstalled(requiredDataVersion))
                return;

            AlchemyRecipe newRecipe = new AlchemyRecipe(row);
            AlchemyRecipes.Add(newRecipe);
            NameToRecipeMap.Add(newRecipe.Key, newRecipe);
        }

        /// <summary>
        /// Reattaches table data only when none is attached; a recipe whose key is absent from the
        /// map stays invalid.
        /// </summary>
        public void FixupIfNecessary()
        {
            AlchemyRecipe newRecipe;

            if (mNonPersistableData == null && NameToRecipeMap.TryGetValue(this.Key, out newRecipe))
            {
                mNonPersistableData = newRecipe.mNonPersistableData;
            }
        }

        /// <summary>
        /// Runs after a save loads. Unlike FixupIfNecessary, it replaces any attached data whenever
        /// the key is found, so the recipe ends up sharing the current table instance's data.
        /// </summary>
        public void PersistPostLoad()
        {
            AlchemyRecipe newRecipe;

            if (NameToRecipeMap != null && NameToRecipeMap.TryGetValue(this.Key, out newRecipe))
            {
                mNonPersistableData = newRecipe.mNonPersistableData;
            }
        }
        
        public ThumbnailKey GetThumbnailKey()
        {
            return GetThumbnailKey(ThumbnailSize.Medium, 0);
        }

        /// <summary>
        /// Builds the thumbnail from product, geometry and material hashes.
        /// currentGeometryStateIndex must lie within GeometryStates when that array is non-empty,
        /// and an empty or null array gives geometry hash 0.
        /// </summary>
        public ThumbnailKey GetThumbnailKey(ThumbnailSize size, int currentGeometryStateIndex)
        {
            uint geomHash = 0;

            if (mNonPersistableData.mGeometryState != null &&
                mNonPersistableData.mGeometryState.Length > 0)
            {
                geomHash = ResourceUtils.HashString32(mNonPersistableData.mGeometryState[currentGeometryStateIndex]);
            }

            // Only a null material gives hash 0; an empty name is still hashed.
            uint matHash = (mNonPersistableData.mMaterialName == null ? 0 : ResourceUtils.HashString32(mNonPersistableData.mMaterialName));

            ResourceKey productKey = ResourceKey.kInvalidResourceKey;

            // ModelName takes priority; the mediator name builds the product key only when
            // ModelName is empty, and both use the required data version.
            if (string.IsNullOrEmpty(mNonPersistableData.mModelName))
            {
                productKey = GlobalFunctions.CreateProductKey(mNonPersistableData.mMedatorName,
                    mNonPersistableData.mRequiredDataVersion);
            }
            else
            {
                productKey = UIUtils.GetModelResourceKey(mNonPersistableData.mModelName,
                    mNonPersistableData.mRequiredDataVersion);
            }

            ThumbnailKey pngKey = new ThumbnailKey(productKey,
                size, geomHash, matHash);

            return pngKey;
        }

        /// <summary>
        /// Grants the parsed effects through RewardsManager, passing Target before Actor, and
        /// returns false without granting when the recipe is invalid; rewardText is passed by ref
        /// so RewardsManager can fill it.
        /// </summary>
        public bool GiveConsumptionEffects(Sim Actor, Sim Target, Origin origin,
            ref string rewardText)
        {
            bool outFlag = false;

            if (mNonPersistableData != null)
            {
                outFlag = RewardsManager.GiveRewards(
                    mNonPersistableData.mParsedConsumptionEffects,
                    Target, Actor, null, null, origin, ref rewardText, false, false);
            }

            return outFlag;
        }

        /// <summary>
        /// One key per ingredient slot, in slot order; slots that resolve to nothing add
        /// kInvalidThumbnailKey rather than being skipped.
        /// </summary>
        public List<ThumbnailKey> GetIngredientThumbnailKeys(ThumbnailSize size)
        {
            List<ThumbnailKey> keys = new List<ThumbnailKey>();

            for (int i = 0; i < mNonPersistableData.mIngredientInfo.Length; i++)
            {
                ThumbnailKey key = GetIngredientThumbnailKey(size, i);
                keys.Add(key);
            }

            return keys;
        }

        public ThumbnailKey GetIngredientThumbnailKey(ThumbnailSize size, int index)
        {
            switch (mNonPersistableData.mIngredientInfo[index].mIngredientType)
            {
                case AlchemyIngredientType.Ingredient:
                    {
                        string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

                        if (name == "Any")
                        {
                            name = "Ingredient";
                        }

                        IngredientData data = null;

                        IngredientData.NameToDataMap.TryGetValue(name, out data);

                        if (data != null)
                        {
                            return (data.GetThumbnailKey(size));
                        }
                    }
                    break;
                case AlchemyIngredientType.Fish:
                    {
                        string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

                        if (name == "Any")
                        {
                            name = "Minnow";
                        }

                        IngredientData data = null;

                        IngredientData.NameToDataMap.TryGetValue(name, out data);

                        if (data != null)
                        {
                            return (data.GetThumbnailKey(size));
                        }
                    }
                    break;
                case AlchemyIngredientType.Rock:
                    {
                        return RockThumbnailKey(size, index);
                    }
                case AlchemyIngredientType.Metal:
                    {
                        return MetalThumbnailKey(size, index);
                    }
                case AlchemyIngredientType.Gem:
                    {
                        return GemThumbnailKey(size, index);
                    }
                case AlchemyIngredientType.Insect:
                    {
                        string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

                        if (name == "Any")
                        {
                            name = "ButterflyMoth";
                        }

                        InsectType data = InsectType.Undefined;

                        // The insect name must parse as an InsectType, which then keys
                        // InsectData.sData.
                        if (ParserFunctions.TryParseEnum<InsectType>(name, out data, InsectType.ButterflyBlue))
                        {
                            InsectData mData = null;

                            InsectData.sData.TryGetValue(data, out mData);

                            if (mData != null)
                            {
                                return (mData.GetThumbnailKey(size));
                            }
                        }
                    }
                    break;
                case AlchemyIngredientType.Mushroom:
                    {
                        // Mushroom slots use one fixed PNG in the EP8 product group, whatever the
                        // slot's name.
                        ResourceKey productKey = ResourceKey.CreatePNGKey("w_mushrooms", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8));
                        ThumbnailKey tempKey = new ThumbnailKey(productKey, size);

                        if (!tempKey.Equals(ThumbnailKey.kInvalidThumbnailKey))
                        {
                            return (tempKey);
                        }
                    }
                    break;
                default:
                    break;
            }

            return (ThumbnailKey.kInvalidThumbnailKey);
        }

        /// <summary>
        /// An "Any" rock is shown as SpaceRockSmall; the cast yields null when the name resolves to
        /// data that is not rock data, giving the invalid key.
        /// </summary>
        private ThumbnailKey RockThumbnailKey(ThumbnailSize size, int index)
        {
            string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

            if (name == "Any")
            {
                name = "SpaceRockSmall";
            }

            RockData data = RockGemMetalBase.GetRockGemMetalData(name) as RockData;

            if (data != null)
            {
                return (data.GetThumbnailKey(size));
            }

            return (ThumbnailKey.kInvalidThumbnailKey);
        }

        /// <summary>
        /// An "Any" gem is shown as Diamond, and the slot's mData1, its third cell part, is passed
        /// as the gem's size argument.
        /// </summary>
        private ThumbnailKey GemThumbnailKey(ThumbnailSize size, int index)
        {
            string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

            if (name == "Any")
            {
                name = "Diamond";
            }

            GemData data = RockGemMetalBase.GetRockGemMetalData(name) as GemData;

            if (data != null)
            {
                return (data.GetThumbnailKey(size,
                    mNonPersistableData.mIngredientInfo[index].mData1,
                    string.Empty));
            }

            return (ThumbnailKey.kInvalidThumbnailKey);
        }

        /// <summary>
        /// An "Any" metal is shown as Iron; the thumbnail flags passed are always true and false,
        /// whatever the slot's mBoolData1 and mBoolData2 hold.
        /// </summary>
        private ThumbnailKey MetalThumbnailKey(ThumbnailSize size, int index)
        {
            string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;

            if (name == "Any")
            {
                name = "Iron";
            }

            MetalData data = RockGemMetalBase.GetRockGemMetalData(name) as MetalData;

            if (data != null)
            {
                return (data.GetThumbnailKey(size,
                    true, false));
            }

            return (ThumbnailKey.kInvalidThumbnailKey);
        }


        /// <summary>
        /// One name per slot, in slot order; unresolved slots give empty strings.
        /// </summary>
        public List<string> GetIngredientLocalizedNames()
        {
            List<string> names = new List<string>();

            for (int i = 0; i < mNonPersistableData.mIngredientInfo.Length; i++)
            {
                string name = GetIngredientLocalizedName(i);

                names.Add(name);
            }

            return names;
        }

        /// <summary>
        /// Wildcards map to a fixed "any" localization key per type; other names are looked up in
        /// that type's data table. Returns string.Empty for InvalidType, for failed lookups and for
        /// a Mushroom slot not named Any.
        /// </summary>
        public string GetIngredientLocalizedName(int index)
        {
            string name = mNonPersistableData.mIngredientInfo[index].mIngredientName;
            // Exact match with "Any" is enough because the constructor normalizes every letter
            // case to this spelling.
            bool isAny = (name == "Any");

            switch (mNonPersistableData.mIngredientInfo[index].mIngredientType)
            {
                case AlchemyIngredientType.Ingredient:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:AnyFoodIngredient");
                        }

                        IngredientData data = null;

                        IngredientData.NameToDataMap.TryGetValue(name, out data);
                        if (data != null)
                        {
                            return (data.Name);
                        }
                    }
                    break;
                case AlchemyIngredientType.Fish:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Fish:AnyFish");
                        }

                        IngredientData data = null;

                        IngredientData.NameToDataMap.TryGetValue(name, out data);
                        if (data != null)
                        {
                            return (data.Name);
                        }
                    }
                    break;
                case AlchemyIngredientType.Rock:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Rock:AnyRock");
                        }

                        RockData data = RockGemMetalBase.GetRockGemMetalData(name) as RockData;
                        
                        if (data != null)
                        {
                            return (data.GetLocalizedName());
                        }
                    }
                    break;
                case AlchemyIngredientType.Metal:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Metal:AnyMetal");
                        }

                        MetalData data = RockGemMetalBase.GetRockGemMetalData(name) as MetalData;

                        if (data != null)
                        {
                            // The metal flags from the third and fourth cell parts select the
                            // alloy and powdered forms of the name.
                            bool isAlloy = mNonPersistableData.mIngredientInfo[index].mBoolData1;
                            bool isPowdered = mNonPersistableData.mIngredientInfo[index].mBoolData2;

                            return data.GetLocalizedName(isAlloy, isPowdered);
                        }
                    }
                    break;
                case AlchemyIngredientType.Gem:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:AnyGemOrGemPowder");
                        }

                        GemData data = RockGemMetalBase.GetRockGemMetalData(name) as GemData;

                        if (data != null)
                        {
                            // The gem size comes from mData1; the powder flag passed is fixed at
                            // false, and mBoolData1 is not read here.
                            string size = mNonPersistableData.mIngredientInfo[index].mData1;
                            bool isPowder = false;

                            return data.GetLocalizedName(size, isPowder);
                        }
                    }
                    break;
                case AlchemyIngredientType.Insect:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:AnyInsect");
                        }

                        InsectType data = InsectType.Undefined;

                        if (ParserFunctions.TryParseEnum<InsectType>(name, out data, InsectType.ButterflyBlue))
                        {
                            InsectData mData = null;

                            InsectData.sData.TryGetValue(data, out mData);

                            if (mData != null)
                            {
                                return (mData.GetLocalizedName());
                            }
                        }
                    }
                    break;
                case AlchemyIngredientType.Mushroom:
                    {
                        if (isAny)
                        {
                            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/AlchemyRecipes/AlchemyRecipes:AnyMushroom");
                        }
                    }
                    break;
                default:
                    break;
            }

            return string.Empty;
        }


        /// <summary>
        /// Self-use form: the actor is also the target, and any tooltip the custom test sets is
        /// discarded.
        /// </summary>
        public bool CanSimConsumeAlchemyRecipe(Sim actor)
        {
            GreyedOutTooltipCallback greyedOutTooltip = null;

            return CanSimConsumeAlchemyRecipe(actor, actor, ref greyedOutTooltip);
        }

        public bool CanSimConsumeAlchemyRecipe(Sim actor, Sim target)
        {
            GreyedOutTooltipCallback greyedOutTooltip = null;

            return CanSimConsumeAlchemyRecipe(actor, target, ref greyedOutTooltip);
        }

        /// <summary>
        /// Checks run in order and the first failure returns false: occults, aliens, age and
        /// species, pregnancy, ghost, Bonehilda, hologram, role, passport, service, transformation
        /// buff, then the custom test. Built-in rules look only at the target; the actor reaches
        /// only the custom test. The recipe must be valid, since the accessors used here throw
        /// otherwise.
        /// </summary>
        public bool CanSimConsumeAlchemyRecipe(Sim actor, Sim target,
            ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Each listed occult refuses targets that have it, while a None entry instead refuses
            // targets with no occult at all; a list holding only None limits the recipe to occult
            // Sims.
            if (DisallowedOccults != null)
            {
                OccultManager om = target.OccultManager;

                foreach (OccultTypes type in DisallowedOccults)
                {
                    if (type != 0 && om.HasOccultType(type))
                    {
                        return false;
                    }
                    else if (type == OccultTypes.None && !om.HasAnyOccultType())
                    {
                        // Positive Special Case:  Has to have no occults
                        //  and this was set in the disallowed list
                        return false;
                    }
                }
            }

            // The alien check applies only when the DisallowAliens cell was true.
            if (DisallowAliens)
            {
                if (target.SimDescription.IsAlien)
                {
                    return false;
                }
            }

            // Any overlap between the target's flags and the recipe's passes and zero overlap
            // fails; a recipe whose cell lists only adults refuses a teen target.
            if ((target.SimDescription.GetCASAGSAvailabilityFlags() & AvailabilityFlags) == 0)
            {
                return false;
            }

            // Pregnancy and ghost checks apply only when the recipe's cell forbids them.
            if (!CanConsumeIfPregnant)
            {
                if (target.SimDescription.IsPregnant)
                {
                    return false;
                }
            }

            if (!CanConsumeIfGhost)
            {
                if (target.SimDescription.IsGhost)
                {
                    return false;
                }
            }

            // Bonehilda targets and holographic projections are refused whatever the recipe's
            // tuning says.
            if (target.SimDescription.IsBonehilda)
            {
                return false;
            }

            // Your hologram version of yourself cannot use potions because the effects
            //  in this game are applied to the parent Sim.
            if (HolographicProjectionSituation.IsSimHolographicallyProjected(target))
            {
                return false;
            }

            // A Sim with a role passes only if its role type appears in the list matching whether
            // that role is active; a null list or one containing None refuses every such Sim, and
            // Sims without a role skip this block.
            if (target.SimDescription.AssignedRole != null)
            {
                Role.RoleType activeRole = target.SimDescription.AssignedRole.Type;

                if (target.SimDescription.AssignedRole.IsActive)
                {
                    if (ActiveRolesAllowed == null)
                    {
                        return false;
                    }
                    else if (ActiveRolesAllowed.Contains(Role.RoleType.None))
                    {
                        return false;
                    }
                    else if (ActiveRolesAllowed.Contains(activeRole) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    if (InactiveRolesAllowed == null)
                    {
                        return false;
                    }
                    else if (InactiveRolesAllowed.Contains(Role.RoleType.None))
                    {
                        return false;
                    }
                    else if (InactiveRolesAllowed.Contains(activeRole) == false)
                    {
                        return false;
                    }
                }
            }

            // Passport Sims are refused whatever the recipe's tuning says.
            if (Passport.Passport.IsPassportSim(target))
            {
                return false;
            }

            // For service Sims the Grim Reaper is always refused; any other must be socializing in
            // a visit and have its service type listed, and a null list or a None entry refuses
            // all of them.
            if (target.Service != null)
            {
                if (target.Service is GrimReaper)
                {
                    return false;
                }

                if (VisitSituation.IsSocializing(target) == false)
                {
                    return false;
                }

                if (ServicesAllowed == null)
                {
                    return false;
                }
                else if (ServicesAllowed.Contains(ServiceType.None))
                {
                    return false;
                }
                else if (ServicesAllowed.Contains(target.Service.ServiceType) == false)
                {
                    return false;
                }
            }

            // Prevent receipt if there is a transformation restriction
            if (target.BuffManager != null)
            {
                // A transformation buff already on the target refuses the recipe when
                // RewardsManager reports that the parsed effects could award a transformation buff
                // that this one would block.
                BuffTransformation transformBuff = target.BuffManager.TransformBuff;
                if (transformBuff != null)
                {
                    if (CouldPossiblyAwardATransformationBuffThatGetsBlocked((BuffNames)transformBuff.Guid))
                    {
                        return false;
                    }
                }
            }

            // The table-named test runs last, after every cheaper check has passed. It receives
            // actor, target, this recipe and the tooltip callback, and its result is cast to bool.
            // Any value it writes to its fourth argument is copied back to
            // greyedOutTooltipCallback.
            if (mNonPersistableData.mConsumptionTestFunction != null)
            {
                object[] objArr = new object[4];
                objArr[0] = actor;
                objArr[1] = target;
                objArr[2] = this;
                objArr[3] = greyedOutTooltipCallback;
                bool result = (bool)mNonPersistableData.mConsumptionTestFunction.Invoke(null, objArr);
                greyedOutTooltipCallback = objArr[3] as GreyedOutTooltipCallback;

                if (!result)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when no TNS key was set, letting callers skip the notification; the actor
        /// supplies both the gender choice and the token.
        /// </summary>
        public string LocalizeEffectTNS(Sim actor)
        {
            if (!string.IsNullOrEmpty(ConsumptionEffectTNSLocKey))
            {
                return Localization.LocalizeString(actor.IsFemale, ConsumptionEffectTNSLocKey,
                        actor);
            }

            return null;
        }

        /// <summary>
        /// Two-Sim form: the gender array and the tokens are both ordered actor first, then target.
        /// </summary>
        public string LocalizeEffectThrowAtTNS(Sim actor, Sim target)
        {
            if (!string.IsNullOrEmpty(ThrowAtEffectTNSLocKey))
            {
                bool[] genders = new bool[] { actor.IsFemale, target.IsFemale };

                return Localization.LocalizeString(genders, ThrowAtEffectTNSLocKey,
                        actor, target);
            }

            return null;
        }

        public string LocalizeFailureEffectTNS(Sim actor)
        {
            if (!string.IsNullOrEmpty(FailureEffectTNSLocKey))
            {
                return Localization.LocalizeString(actor.IsFemale, FailureEffectTNSLocKey,
                    actor);
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no callback was resolved; otherwise calls the static method with
        /// actor, target and this recipe and discards its return value. The recipe must be valid.
        /// </summary>
        public void CallConsumptionEffectCallback(Sim actor, Sim target)
        {
            if (mNonPersistableData.mConsumptionEffectCallback != null)
            {
                object[] objArr = new object[3];
                objArr[0] = actor;
                objArr[1] = target;
                objArr[2] = this;
                mNonPersistableData.mConsumptionEffectCallback.Invoke(null, objArr);
            }
        }

        /// <summary>
        /// This and the next three occult queries delegate to RewardsManager over the parsed
        /// effects and answer false or OccultTypes.None for invalid recipes.
        /// </summary>
        public bool CanRemoveOccults(OccultTypes occults)
        {
            if (mNonPersistableData != null)
            {
                return RewardsManager.CanRemoveOccults(mNonPersistableData.mParsedConsumptionEffects,
                    occults);
            }

            return false;
        }

        public OccultTypes GetOccultsThatCanBeRemoved()
        {
            if (mNonPersistableData != null)
            {
                return RewardsManager.GetOccultsThatCanBeRemoved(mNonPersistableData.mParsedConsumptionEffects);
            }

            return OccultTypes.None;
        }

        public bool CanAddOccults(OccultTypes occults)
        {
            if (mNonPersistableData != null)
            {
                return RewardsManager.CanAddOccults(mNonPersistableData.mParsedConsumptionEffects,
                    occults);
            }

            return false;
        }

        public OccultTypes GetOccultsThatCanBeAdded()
        {
            if (mNonPersistableData != null)
            {
                return RewardsManager.GetOccultsThatCanBeAdded(mNonPersistableData.mParsedConsumptionEffects);
            }

            return OccultTypes.None;
        }

        /// <summary>
        /// Delegates to RewardsManager over the parsed effects and returns false for an invalid
        /// recipe.
        /// </summary>
        public bool CouldPossiblyAwardATransformationBuffThatGetsBlocked(BuffNames existingTransformBuff)
        {
            if (mNonPersistableData != null)
            {
                return RewardsManager.CouldPossiblyAwardATransformationBuffThatGetsBlocked(mNonPersistableData.mParsedConsumptionEffects, existingTransformBuff);
            }

            return false;
        }

        /// <summary>
        /// Research-learnable recipes at or below the given level; skill 3 returns research recipes
        /// requiring 1, 2 or 3, and a level of 0 or below returns an empty list.
        /// </summary>
        public static List<AlchemyRecipe> GetAllResearchLearnableRecipesForSkillLevel(int skillLevel)
        {
            List<AlchemyRecipe> outRecipe = new List<AlchemyRecipe>();

            if (skillLevel <= 0)
            {
                return outRecipe;
            }

            foreach (AlchemyRecipe recipe in AlchemyRecipes)
            {
                if (recipe.CanBeLearnedByResearch && skillLevel >= recipe.SpellcraftSkillLevelRequired)
                {
                    outRecipe.Add(recipe);
                }
            }

            return outRecipe;
        }

        /// <summary>
        /// As above, minus recipes in knownRecipes. Contains uses the key-based Equals, so a
        /// restored copy counts as known even when it is a different instance; knownRecipes must be
        /// non-null when skillLevel is positive.
        /// </summary>
        public static List<AlchemyRecipe> GetAllUnlearnedResearchLearnableRecipesForSkillLevel(int skillLevel, List<AlchemyRecipe> knownRecipes)
        {
            List<AlchemyRecipe> outRecipe = new List<AlchemyRecipe>();

            if (skillLevel <= 0)
            {
                return outRecipe;
            }

            foreach (AlchemyRecipe recipe in AlchemyRecipes)
            {
                if (recipe.CanBeLearnedByResearch && skillLevel >= recipe.SpellcraftSkillLevelRequired
                    && !knownRecipes.Contains(recipe))
                {
                    outRecipe.Add(recipe);
                }
            }

            return outRecipe;
        }

        /// <summary>
        /// Every loaded recipe not in knownRecipes, whatever its learn flags or level; skillLevel
        /// only gates the result, which is empty for 0 or below.
        /// </summary>
        public static List<AlchemyRecipe> GetAllUnlearnedRecipes(int skillLevel, List<AlchemyRecipe> knownRecipes)
        {
            List<AlchemyRecipe> outRecipe = new List<AlchemyRecipe>();

            if (skillLevel <= 0)
            {
                return outRecipe;
            }

            foreach (AlchemyRecipe recipe in AlchemyRecipes)
            {
                if ( !knownRecipes.Contains(recipe))
                {
                    outRecipe.Add(recipe);
                }
            }

            return outRecipe;
        }

        /// <summary>
        /// Matches the required level exactly, so each auto-learn recipe is reported once, at the
        /// level it unlocks; skill 4 does not return a level 3 recipe.
        /// </summary>
        public static List<AlchemyRecipe> GetAllAutoLearnedRecipesForSkillLevel(int skillLevel)
        {
            List<AlchemyRecipe> outRecipe = new List<AlchemyRecipe>();

            if (skillLevel <= 0)
            {
                return outRecipe;
            }

            foreach (AlchemyRecipe recipe in AlchemyRecipes)
            {
                if (recipe.AutoLearnAtSkillLevel && skillLevel == recipe.SpellcraftSkillLevelRequired)
                {
                    outRecipe.Add(recipe);
                }
            }

            return outRecipe;
        }

        /// <summary>
        /// Potion means drinkable or throwable; Candle, CuriousDew and Undefined recipes are not
        /// potions.
        /// </summary>
        public static bool IsPotionRecipe(AlchemyRecipe recipe)
        {
            return (recipe.Category == AlchemyRecipeCategory.PotionDrink || recipe.Category == AlchemyRecipeCategory.PotionThrow);
        }

        public static bool IsCuriousDewRecipe(AlchemyRecipe recipe)
        {
            return (recipe.Category == AlchemyRecipeCategory.CuriousDew);
        }

        /// <summary>
        /// Potions whose ItemCanBeRandomAward cell is set; GetRandomAwardPotionRecipe draws from
        /// these.
        /// </summary>
        public static bool IsAwardPotionRecipe(AlchemyRecipe recipe)
        {
            return (IsPotionRecipe(recipe) && recipe.ItemCanBeRandomAward);
        }

        /// <summary>
        /// The key overloads return false for unknown, null or empty keys instead of throwing.
        /// </summary>
        public static bool IsPotionRecipe(string recipeKey)
        {
            AlchemyRecipe recipe = GetAlchemyRecipe(recipeKey);

            return (recipe != null && IsPotionRecipe(recipe));
        }

        public static bool IsCuriousDewRecipe(string recipeKey)
        {
            AlchemyRecipe recipe = GetAlchemyRecipe(recipeKey);

            return (recipe != null && IsCuriousDewRecipe(recipe));
        }

        public static bool IsAwardPotionRecipe(string recipeKey)
        {
            AlchemyRecipe recipe = GetAlchemyRecipe(recipeKey);

            return (recipe != null && IsAwardPotionRecipe(recipe));
        }

        /// <summary>
        /// FindAll takes the recipe overloads as predicates and keeps table order.
        /// </summary>
        public static List<AlchemyRecipe> GetAllPotionRecipes()
        {
            return AlchemyRecipes.FindAll(IsPotionRecipe);
        }

        public static List<AlchemyRecipe> GetAllCuriousDewRecipes()
        {
            return AlchemyRecipes.FindAll(IsCuriousDewRecipe);
        }

        public static List<AlchemyRecipe> GetAllAwardPotionRecipes()
        {
            return AlchemyRecipes.FindAll(IsAwardPotionRecipe);
        }

        /// <summary>
        /// Cache for GetFirstCuriousDewRecipe, searched again when empty or when the cached recipe
        /// has become invalid.
        /// </summary>
        private static AlchemyRecipe mCachedCuriousDewRecipe = null;

        /// <summary>
        /// Returns the first CuriousDew recipe in table order, or null when none is loaded; a null
        /// result is stored but fails the check above, so each such call searches again.
        /// </summary>
        public static AlchemyRecipe GetFirstCuriousDewRecipe()
        {
            if (mCachedCuriousDewRecipe != null && mCachedCuriousDewRecipe.IsValid)
            {
                return mCachedCuriousDewRecipe;
            }

            mCachedCuriousDewRecipe = AlchemyRecipes.Find(IsCuriousDewRecipe);

            return mCachedCuriousDewRecipe;
        }

        /// <summary>
        /// Uniform pick from the potion recipes through RandomUtil; FindAll returns an empty list
        /// rather than null when nothing matches.
        /// </summary>
        public static AlchemyRecipe GetRandomPotionRecipe()
        {
            AlchemyRecipe recipe = null;
            List<AlchemyRecipe> potionRecipes = GetAllPotionRecipes();

            if (potionRecipes != null)
            {
                recipe = RandomUtil.GetRandomObjectFromList<AlchemyRecipe>(potionRecipes);
            }

            return recipe;
        }

        /// <summary>
        /// Same pick, restricted to potions that may be random awards.
        /// </summary>
        public static AlchemyRecipe GetRandomAwardPotionRecipe()
        {
            AlchemyRecipe recipe = null;
            List<AlchemyRecipe> potionRecipes = GetAllAwardPotionRecipes();

            if (potionRecipes != null)
            {
                recipe = RandomUtil.GetRandomObjectFromList<AlchemyRecipe>(potionRecipes);
            }

            return recipe;
        }

        /// <summary>
        /// True exactly when the key was loaded, which AddNewRecipe allows only for installed
        /// versions; recipeKey must be non-null, since Dictionary.TryGetValue throws on a null key.
        /// </summary>
        public static bool IsSupportedWithCurrentInstall(string recipeKey)
        {
            AlchemyRecipe recipe = null;

            if (NameToRecipeMap != null)
            {
                if (NameToRecipeMap.TryGetValue(recipeKey, out recipe))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or empty keys return null without touching the map.
        /// </summary>
        public static AlchemyRecipe GetAlchemyRecipe(string recipeKey)
        {
            AlchemyRecipe instance = null;

            if (!string.IsNullOrEmpty(recipeKey) && NameToRecipeMap.TryGetValue(recipeKey, out instance))
            {
                return instance;
            }

            return null;
        }

        /// <summary>
        /// Recipes are equal when their keys match, so a restored recipe equals the table instance
        /// with the same key; two recipes with empty keys also compare equal.
        /// </summary>
        public static bool operator ==(AlchemyRecipe a, AlchemyRecipe b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Key == b.Key;
        }

        public static bool operator !=(AlchemyRecipe a, AlchemyRecipe b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The null test goes through the overloaded == above, which is true only for a null
        /// reference, so null and objects that are not recipes both return false.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null, return false.
            if (obj as AlchemyRecipe == null)
            {
                return false;
            }

            return this.Key == (obj as AlchemyRecipe).Key;
        }

        /// <summary>
        /// Hashes the key to stay consistent with Equals and ==; mKey starts as string.Empty rather
        /// than null.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        /// <summary>
        /// Uses Name, so invalid recipes print their marker text instead of throwing.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Reattaches data to each recipe in place, then removes the ones still invalid in a second
        /// pass, since removing inside the first foreach would throw InvalidOperationException;
        /// Remove matches by key through Equals.
        /// </summary>
        public static void FixupAndPruneAlchemyRecipeList(List<AlchemyRecipe> alchemyRecipes)
        {
            List<AlchemyRecipe> removeList = new List<AlchemyRecipe>();

            foreach (AlchemyRecipe recipe in alchemyRecipes)
            {
                recipe.FixupIfNecessary();

                if (!recipe.IsValid)
                {
                    removeList.Add(recipe);
                }
            }

            foreach (AlchemyRecipe recipe in removeList)
            {
                alchemyRecipes.Remove(recipe);
            }
        }
    }
}
