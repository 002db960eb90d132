/*
 * Represents one value a challenge node is checked against: a subject type plus either enum
 * values, string keys, or a pointer to a live game object or sim. The static Create overloads
 * build each kind. They reset a fresh instance, set the type, then fill whichever list or pointer
 * matches that type. String arrays for enum-backed types are parsed by name through
 * GetTypeFromSubjectType and CreateFromEnumName. EnumValue and KeyValue expose only the first
 * entry of each list, and equality, hashing and ToString each switch on the type to choose which
 * of the two to use. IsSupportedWithCurrentInstall checks the value against game data tables or
 * installed content, and sim subjects resolve the live sim from a description id when that id is
 * set.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.DynamicChallenges
{
    /// <summary>
    /// A node subject about which data needs to be gathered.
    /// </summary>
    [Persistable]
    public class ChallengeNodeSubject
    {
        #region Fields
        /// <summary>
        /// The type of data this subject represents.
        /// </summary>
        public ChallengeSubjectType mType;

        /// <summary>
        /// Enum values representing this subject.
        /// </summary>
        private List<ulong> mEnumValues;

        /// <summary>
        /// Values which can be compared against to represent this subject.
        /// </summary>
        private List<string> mKeyValues;

        /// <summary>
        /// Names of the enum values which can be compared against to represent this subject.
        /// </summary>
        private List<string> mEnumNames;

        /// <summary>
        /// Used when this subject is an object in the game world, and needs an outside reference.
        /// </summary>
        public object mObjectPointer;

        /// <summary>
        /// In order to persist a pointer to a sim, we need to store the id of his or her descriptoin.
        /// </summary>
        public ulong mSimDescriptionId;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every list and the pointer null and the type at its default value; the public
        /// Create() factory is the only way outside code reaches it.
        /// </summary>
        private ChallengeNodeSubject()
        {
        }

        /// <summary>
        /// Sets only the type; the value lists stay null, so EnumValue reads 0 and KeyValue reads
        /// an empty string until something is added.
        /// </summary>
        private ChallengeNodeSubject(ChallengeSubjectType type)
        {
            this.mType = type;
        }
        #endregion

        /// <summary>
        /// Whether or not this subject is supported by the current install type.
        /// </summary>
        public bool IsSupportedWithCurrentInstall
        {
            // Each case checks the subject's first value (EnumValue or KeyValue) against the
            // game's own tables or installed-content checks, so a subject can be valid data yet
            // still report false on an install that lacks its content.
            get
            {
                switch (mType)
                {
                    case ChallengeSubjectType.Fish:
                        // The first enum value is cast to FishType and must be a key of the loaded
                        // fish data.
                        return Fish.sFishData.ContainsKey((FishType)EnumValue);
                    case ChallengeSubjectType.Buff:
                        return BuffManager.BuffDictionary.ContainsKey(EnumValue);
                    case ChallengeSubjectType.Skill:
                        // A non-null static skill for the first enum value counts as supported;
                        // the same pattern is used for careers below.
                        Skill staticSkillA = SkillManager.GetStaticSkill((SkillNames)EnumValue);
                        return staticSkillA != null;
                    case ChallengeSubjectType.Career:
                        Occupation staticOccupationOne = CareerManager.GetStaticOccupation((OccupationNames)EnumValue);
                        return staticOccupationOne != null;
                    case ChallengeSubjectType.ObjectCategory:
                        // KeyValue is an empty string when no keys are stored, so a key-based
                        // subject with no keys is looked up under "".
                        ObjectCategoryInfo categoryInfo = ObjectCategoryInfo.GetObjectCategoryInfo(KeyValue);
                        return categoryInfo != null;
                    case ChallengeSubjectType.Meal:
                        return Recipe.NameToRecipeHash.ContainsKey(KeyValue);
                    case ChallengeSubjectType.Plantable:
                        return PlantDefinition.mDictionary.ContainsKey(KeyValue);
                    case ChallengeSubjectType.Harvestable:
                        // A harvestable may come from either table, so a name found in either one
                        // is enough.
                        return (PlantableNonIngredientData.NameToDataMap.ContainsKey(KeyValue)) || (PlantDefinition.mDictionary.ContainsKey(KeyValue));
                    case ChallengeSubjectType.Ingredient:
                        return IngredientData.NameToDataMap.ContainsKey(KeyValue);
                    case ChallengeSubjectType.PhotoSubject:
                        return PhotographySubjects.GetDefinition(KeyValue) != null;
                    case ChallengeSubjectType.Trick:
                    case ChallengeSubjectType.Song:
                    case ChallengeSubjectType.JobType:
                    case ChallengeSubjectType.GigQuality:
                        // These types depend only on one expansion being installed; the stored
                        // value itself is not checked.
                        return GameUtils.IsInstalled(ProductVersion.EP6);
                    case ChallengeSubjectType.Pet:
                        return GameUtils.IsInstalled(ProductVersion.EP5);
                    case ChallengeSubjectType.None:
                    case ChallengeSubjectType.Sim:
                    case ChallengeSubjectType.Object:
                    case ChallengeSubjectType.Interaction:
                    case ChallengeSubjectType.GemCut:
                    case ChallengeSubjectType.Lot:
                    case ChallengeSubjectType.ChallengeId:
                    case ChallengeSubjectType.Age:
                    case ChallengeSubjectType.OpportunityType:
                        // These types are supported on every install, whatever value they hold.
                        return true;
                    case ChallengeSubjectType.Wish:
                        // The first enum value is narrowed to uint for the index, dropping any
                        // high bits in the default unchecked context; for example 0x100000005
                        // becomes 5.
                        DreamNodePrimitive primitive = DreamsAndPromisesManager.sNodePrimitves[(uint)EnumValue];
                        return GameUtils.IsInstalled(primitive.RequiredProductVersions);
                    case ChallengeSubjectType.AlchemyObject:
                        return AlchemyRecipe.IsSupportedWithCurrentInstall(KeyValue);
                    case ChallengeSubjectType.GemName:
                        RockGemMetal rockGem = RockGemMetal.Undefined;
                        // Both the parse and the table lookup must succeed; a name that fails to
                        // parse yields Undefined and false, and a parsed value missing from the
                        // data also yields false.
                        bool rockGemParse = ParserFunctions.TryParseEnum(KeyValue, out rockGem, RockGemMetal.Undefined) && (RockGemMetalBase.sData.ContainsKey(rockGem));
                        return rockGemParse;
                    case ChallengeSubjectType.MetalName:
                        RockGemMetal metal = RockGemMetal.Undefined;
                        bool metalParse = ParserFunctions.TryParseEnum(KeyValue, out metal, RockGemMetal.Undefined) && (RockGemMetalBase.sData.ContainsKey(metal));
                        return metalParse;
                    case ChallengeSubjectType.Opportunity:
                        Opportunity opportunity = OpportunityManager.GetStaticOpportunity((OpportunityNames)EnumValue);
                        // The null check short-circuits, so SharedData is read only when the
                        // static opportunity exists.
                        return (opportunity != null && GameUtils.IsInstalled(opportunity.SharedData.mProductVersion));
                    case ChallengeSubjectType.AcademicDegreeName:
                        return GameUtils.IsInstalled(ProductVersion.EP9);
                    case ChallengeSubjectType.SeashellType:
                    case ChallengeSubjectType.SeashellRarity:
                        return GameUtils.IsInstalled(ProductVersion.EP10);
                    default:
                        // Any type without a case here, such as Trait, World, Service, Quality or
                        // Branch, reports false.
                        return false;
                }
            }
        }

        #region Properties
        /// <summary>
        /// The game object that this subject represents.
        /// </summary>
        public GameObject Object
        {
            get
            {
                // A hard cast: it throws InvalidCastException when the pointer holds something
                // other than a GameObject, whereas mObject returns null in that case.
                return (GameObject)this.mObjectPointer;
            }
            set
            {
                // Stores the object without touching mSimDescriptionId, so that field is left at
                // its previous value.
                this.mObjectPointer = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of subject to consider.
        /// </summary>
        public ChallengeSubjectType SubjectType
        {
            get { return mType; }
            // Changing the type does not clear stored values, so old enum or key values are then
            // read under the new type's rules.
            set { mType = value; }
        }

        /// <summary>
        /// Retrieves the sim that this subject represents.
        /// </summary>
        public Actors.Sim mSim
        {
            get
            {
                // Returns null when the pointer is empty or holds a non-sim object.
                return this.mObjectPointer as Actors.Sim;
            }
        }

        /// <summary>
        /// Gets or sets the id of the sim description that we are considering in this subject.
        /// 
        /// This property should implicitly set the sim's SimDescriptionId.
        /// </summary>
        public ulong SimDescriptionId
        {
            get
            {
                // The id is read from the live sim's description, not from mSimDescriptionId.
                if (this.SimDescription != null)
                {
                    return this.SimDescription.SimDescriptionId;
                }
                // Returns 0 when no live sim is held, even if the setter stored a non-zero id in
                // mSimDescriptionId.
                return 0;
            }
            set
            {
                // The id is kept before the lookup, so it survives even when no description is
                // found.
                this.mSimDescriptionId = value;
                CAS.SimDescription description = CAS.SimDescription.Find(this.mSimDescriptionId);
                // Replaces any previous pointer. If the description is missing or its CreatedSim
                // is null, the pointer becomes null and the getter reads 0.
                this.mObjectPointer = (description != null) ? description.CreatedSim : null;
            }
        }

        /// <summary>
        /// Gets the sim description that we're considering in this subject.
        /// </summary>
        public CAS.SimDescription SimDescription
        {
            get
            {
                // Resolved through mSim, so it is null whenever the pointer holds no sim.
                if (this.mSim != null)
                {
                    return this.mSim.SimDescription;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the sim description that we're considering in this subject.
        /// </summary>
        public CAS.SimDescription mSimDescription
        {
            get
            {
                // Same value as SimDescription.
                return this.SimDescription;
            }
        }

        /// <summary>
        /// Gets the game object that we are considering in this subject.
        /// </summary>
        public GameObject mObject
        {
            get
            {
                // Soft cast: returns null instead of throwing when the pointer is empty or of
                // another type.
                return this.mObjectPointer as GameObject;
            }
        }

        /// <summary>
        /// Gets or Sets the string value of a key to compare against.
        /// </summary>
        public string KeyValue
        {
            get
            {
                // A subject can hold several keys, but readers of this property see only the first
                // one.
                if (this.mKeyValues == null)
                {
                    return string.Empty;
                }
                else
                {
                    // An empty but non-null list is treated like a missing one and gives an empty
                    // string.
                    if (this.mKeyValues.Count >= 1)
                    {
                        return this.mKeyValues[0];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            set
            {
                if (this.mKeyValues == null)
                {
                    this.mKeyValues = new List<string>();
                }

                // Appends rather than replaces: after KeyValue = "A" then KeyValue = "B", the list
                // is ["A","B"] and the getter still returns "A". Setting a value already present
                // does nothing.
                if (!this.mKeyValues.Contains(value))
                {
                    this.mKeyValues.Add(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the enum value to consider when evaluating this subject.
        /// </summary>
        public ulong EnumValue
        {
            get
            {
                // 0 is returned both for no values and for a stored 0, so callers cannot tell
                // those cases apart here.
                if (this.mEnumValues == null)
                {
                    return 0;
                }
                else
                {
                    if (this.mEnumValues.Count >= 1)
                    {
                        return this.mEnumValues[0];
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                if (this.mEnumValues == null)
                {
                    this.mEnumValues = new List<ulong>();
                }

                // Like KeyValue, this appends new values only: setting 5 then 7 gives [5,7] and
                // the getter returns 5; setting 5 again leaves the list unchanged.
                if (!this.mEnumValues.Contains(value))
                {
                    this.mEnumValues.Add(value);
                }
            }
        }

        /// <summary>
        /// Gets the key values to consider when evaluating this subject.
        /// </summary>
        public List<string> KeyValues
        {
            get
            {
                // Returns the live list, not a copy, so changes made by callers alter this
                // subject. It is null after Reset or Create().
                return this.mKeyValues;
            }
        }

        /// <summary>
        /// Gets the enum values to consider when evaluating this subject.
        /// </summary>
        public List<ulong> EnumValues
        {
            get
            {
                // Live list, possibly null; the Create overload taking an array may leave
                // duplicates in it, unlike the EnumValue setter.
                return this.mEnumValues;
            }
        }

        /// <summary>
        /// Gets the enum names to consider when evaluating this subject.
        /// </summary>
        public List<string> EnumNames
        {
            get
            {
                // Only CreateFromEnumName fills this list. It holds every input name, including
                // names that failed to parse, so its indexes may not line up with EnumValues.
                return this.mEnumNames;
            }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Enum-backed cases cast the first enum value to its enum and print the member name;
            // Enum.ToString prints the number when the value matches no member.
            switch (this.mType)
            {
                case ChallengeSubjectType.None:
                    return "None";
                case ChallengeSubjectType.Sim:
                    return "Sim";
                case ChallengeSubjectType.Buff:
                    // Buff and Skill names get a suffix, so a Buff subject prints as the buff
                    // member name followed by "Buff".
                    return ((BuffNames)this.EnumValue).ToString() + "Buff";
                case ChallengeSubjectType.Object:
                    return "Object";
                case ChallengeSubjectType.Wish:
                    return "Wish";
                case ChallengeSubjectType.Career:
                    return ((OccupationNames)this.EnumValue).ToString();
                case ChallengeSubjectType.BookGenre:
                    return ((BookData.BookGenres)this.EnumValue).ToString();
                case ChallengeSubjectType.Trick:
                    return ((PerformanceTricks)this.EnumValue).ToString();
                case ChallengeSubjectType.Song:
                    return ((SingerSongType)this.EnumValue).ToString();
                case ChallengeSubjectType.JobType:
                    return ((JobId)this.EnumValue).ToString();
                case ChallengeSubjectType.Skill:
                    return ((SkillNames)this.EnumValue).ToString() + "Skill";
                case ChallengeSubjectType.GigQuality:
                    return ((PerformanceMeter.PerformanceResult)this.EnumValue).ToString();
                case ChallengeSubjectType.Lot:
                    return ((Lot.MetaAutonomyType)this.EnumValue).ToString();
                case ChallengeSubjectType.Fish:
                    return ((FishType)this.EnumValue).ToString();
                case ChallengeSubjectType.RabbitHole:
                    return ((RabbitHoleType)this.EnumValue).ToString();
                case ChallengeSubjectType.Trait:
                    return ((TraitNames)this.EnumValue).ToString();
                case ChallengeSubjectType.World:
                    return ((WorldName)this.EnumValue).ToString();
                case ChallengeSubjectType.Service:
                    return ((ServiceType)this.EnumValue).ToString();
                case ChallengeSubjectType.SocialFeature:
                    return ((SocialFeatureEventType)this.EnumValue).ToString();
                case ChallengeSubjectType.Occult:
                    return ((OccultTypesAll)this.EnumValue).ToString();
                case ChallengeSubjectType.Opportunity:
                    return ((OpportunityNames)this.EnumValue).ToString();
                case ChallengeSubjectType.Quality:
                    return ((Quality)this.EnumValue).ToString();
                case ChallengeSubjectType.Age:
                    return ((CASAgeGenderFlags)this.EnumValue).ToString();
                case ChallengeSubjectType.AcademicDegreeName:
                    return ((AcademicDegreeNames)this.EnumValue).ToString();
                case ChallengeSubjectType.OpportunityType:
                    return ((OpportunityType)this.EnumValue).ToString();
                case ChallengeSubjectType.SeashellType:
                    return ((SeashellTypes)this.EnumValue).ToString();
                case ChallengeSubjectType.SeashellRarity:
                    return ((SeashellRarity)this.EnumValue).ToString();
                case ChallengeSubjectType.Ingredient:
                case ChallengeSubjectType.Harvestable:
                case ChallengeSubjectType.Meal:
                case ChallengeSubjectType.ObjectCategory:
                case ChallengeSubjectType.Plantable:
                case ChallengeSubjectType.ChallengeId:
                case ChallengeSubjectType.Branch:
                case ChallengeSubjectType.AlchemyObject:
                case ChallengeSubjectType.Interaction:
                case ChallengeSubjectType.GemCut:
                case ChallengeSubjectType.GemName:
                case ChallengeSubjectType.MetalName:
                    // Key-backed types print their first key; when that key is empty they leave
                    // the switch and fall to the invalid text.
                    if (!string.IsNullOrEmpty(this.KeyValue))
                    {
                        return this.KeyValue;
                    }
                    else
                    {
                        break;
                    }
            }

            // Reached for an empty key or for a type with no case, such as Pet or PhotoSubject;
            // for example, a Meal subject with no keys prints "InvalidMeal".
            return "Invalid" + mType;
        }

        /// <summary>
        /// Creates a new subject with no initialization.
        /// </summary>
        /// <returns></returns>
        public static ChallengeNodeSubject Create()
        {
            // All lists and the pointer are null; callers fill them later through the setters.
            return new ChallengeNodeSubject();
        }

        /// <summary>
        /// Creates a new subject with the provided subject type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type)
        {
            // Only the type is set; values are added afterwards through EnumValue or KeyValue.
            return new ChallengeNodeSubject(type);
        }

        /// <summary>
        /// Creates a new subject to compare against that is a specific sim.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, Sim s)
        {
            // The cast steers the call to the IMiniSimDescription overload, which stores the
            // description id. A null sim throws when its SimDescription is read.
            return ChallengeNodeSubject.Create(type, s.SimDescription as IMiniSimDescription);
        }

        /// <summary>
        /// Create a new subject to compare against.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, IMiniSimDescription s)
        {
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            // On a fresh instance, Reset only restates the defaults, and it also sets the type to
            // None, so the type must be assigned after it, as done on the next line.
            subject.Reset();
            subject.mType = type;
            // Goes through the SimDescriptionId setter so that the live sim is looked up and
            // stored in mObjectPointer.
            subject.SimDescriptionId = s.SimDescriptionId;

            return subject;
        }

        /// <summary>
        /// Create a new subject to compare against.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, GameObject obj)
        {
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;
            // The pointer is set directly, so mSimDescriptionId stays 0 for subjects built this
            // way.
            subject.mObjectPointer = obj;

            return subject;
        }

        /// <summary>
        /// Creates a new subject to compare against from an enum of some kind.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, ulong[] vals)
        {
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;

            if (vals != null)
            {
                // The List constructor copies the array, so later changes to vals do not affect
                // the subject, and duplicates are kept.
                subject.mEnumValues = new List<ulong>(vals);
            }
            else
            {
                // A null array becomes an empty list, so EnumValue reads 0.
                subject.mEnumValues = new List<ulong>();
            }

            return subject;
        }

        /// <summary>
        /// Creates a subject based on an enum value
        /// </summary>
        /// <param name="type"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, ulong val)
        {
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;
            // Goes through the setter, giving a one-element list.
            subject.EnumValue = val;

            return subject;
        }

        /// <summary>
        /// Creates a new subject to compare against from a string.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="keyVals"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, string[] keyVals)
        {
            // Enum-backed types have their strings parsed as enum member names; every other type
            // keeps the strings as keys. Sim, Pet and None are also routed here, but
            // GetTypeFromSubjectType maps them to no enum, so they come back with null lists.
            if (type == ChallengeSubjectType.None
                || type == ChallengeSubjectType.Career
                || type == ChallengeSubjectType.Fish
                || type == ChallengeSubjectType.Skill
                || type == ChallengeSubjectType.Lot
                || type == ChallengeSubjectType.Buff
                || type == ChallengeSubjectType.GigQuality
                || type == ChallengeSubjectType.Sim
                || type == ChallengeSubjectType.Pet
                || type == ChallengeSubjectType.World
                || type == ChallengeSubjectType.Trait
                || type == ChallengeSubjectType.Service
                || type == ChallengeSubjectType.SocialFeature
                || type == ChallengeSubjectType.Occult
                || type == ChallengeSubjectType.Trick
                || type == ChallengeSubjectType.Song
                || type == ChallengeSubjectType.Opportunity
                || type == ChallengeSubjectType.Quality
                || type == ChallengeSubjectType.BookGenre
                || type == ChallengeSubjectType.RabbitHole
                || type == ChallengeSubjectType.JobType
                || type == ChallengeSubjectType.AcademicDegreeName
                || type == ChallengeSubjectType.Age
                || type == ChallengeSubjectType.OpportunityType
                || type == ChallengeSubjectType.SeashellType
                || type == ChallengeSubjectType.SeashellRarity)
            {
                return CreateFromEnumName(type, keyVals);
            }
             ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;
            // The List constructor copies keyVals and throws ArgumentNullException when it is
            // null; on the enum path, null is accepted instead. Duplicate keys are kept.
            subject.mKeyValues = new List<string>(keyVals);

            return subject;
        }

        private static ChallengeNodeSubject CreateFromEnumName(ChallengeSubjectType type, string[] names)
        {
            // A type with no mapped enum returns a subject that has only its type set, leaving
            // both lists null.
            Type enumType = ChallengeNodeSubject.GetTypeFromSubjectType(type);
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;

            if (enumType == null)
            {
                return subject;
            }

            if (names != null)
            {
                // Both lists are created only when names are given, so EnumNames stays null for a
                // null input.
                subject.mEnumValues = new List<ulong>();
                subject.mEnumNames = new List<string>();

                foreach (string name in names)
                {
                    try
                    {
                        // Unboxing the boxed enum that Enum.Parse returns must use the enum's
                        // exact underlying type, or it throws InvalidCastException. Each branch
                        // therefore unboxes to the type these enums are stored in before widening
                        // to ulong.
                        if ((type == ChallengeSubjectType.Lot)
                            || (type == ChallengeSubjectType.Trick)
                            || (type == ChallengeSubjectType.Quality))
                        {
                            // Widening from int sign-extends: a parsed value of -1 is stored as
                            // 18446744073709551615.
                            subject.mEnumValues.Add((ulong)(int)Enum.Parse(enumType, name));
                        }
                        else if ((type == ChallengeSubjectType.JobType)
                            || (type == ChallengeSubjectType.BookGenre)
                            || (type == ChallengeSubjectType.Occult)
                            || (type == ChallengeSubjectType.Age))
                        {
                            subject.mEnumValues.Add((ulong)(uint)Enum.Parse(enumType, name));
                        }
                        else if ((type == ChallengeSubjectType.GigQuality)
                            || (type == ChallengeSubjectType.OpportunityType))
                        {
                            // These enums are unboxed as byte; a value of 200 is stored as 200.
                            subject.mEnumValues.Add((ulong)(byte)Enum.Parse(enumType, name));
                        }
                        else
                        {
                            // Every other mapped enum is unboxed straight to ulong.
                            subject.mEnumValues.Add((ulong)Enum.Parse(enumType, name));
                        }
                    }
                    catch (Exception)
                    {
                        // A failed parse, such as an unknown name, a null name or a mismatched
                        // unboxing type, skips that value and moves on to the next name.
                        continue;
                    }
                    finally
                    {
                        // The finally block runs even after continue, so the name is recorded
                        // whether or not it parsed. For example, ["A","Bad","C"] gives three names
                        // but only two values.
                        subject.mEnumNames.Add(name);
                    }
                }
            }
            else
            {
                // A null array gives an empty value list, so EnumValue reads 0 and EnumNames stays
                // null.
                subject.mEnumValues = new List<ulong>();
            }

            return subject;
        }
        private static Type GetTypeFromSubjectType(ChallengeSubjectType subjectType)
        {
            Type enumType;
            // Maps enum-backed subject types to the enum used to parse their names; None, Sim, Pet
            // and all key-backed types fall to null.
            switch (subjectType)
            {
                case ChallengeSubjectType.Career:
                    enumType = typeof(OccupationNames);
                    break;
                case ChallengeSubjectType.Skill:
                    enumType = typeof(SkillNames);
                    break;
                case ChallengeSubjectType.Lot:
                    enumType = typeof(Lot.MetaAutonomyType);
                    break;
                case ChallengeSubjectType.GigQuality:
                    enumType = typeof(PerformanceMeter.PerformanceResult);
                    break;
                case ChallengeSubjectType.Buff:
                    enumType = typeof(BuffNames);
                    break;
                case ChallengeSubjectType.Fish:
                    enumType = typeof(FishType);
                    break;
                case ChallengeSubjectType.Service:
                    enumType = typeof(ServiceType);
                    break;
                case ChallengeSubjectType.SocialFeature:
                    enumType = typeof(SocialFeatureEventType);
                    break;
                case ChallengeSubjectType.Occult:
                    enumType = typeof(OccultTypesAll);
                    break;
                case ChallengeSubjectType.BookGenre:
                    enumType = typeof(BookData.BookGenres);
                    break;
                case ChallengeSubjectType.Trait:
                    enumType = typeof(TraitNames);
                    break;
                case ChallengeSubjectType.World:
                    enumType = typeof(WorldName);
                    break;
                case ChallengeSubjectType.RabbitHole:
                    enumType = typeof(RabbitHoleType);
                    break;
                case ChallengeSubjectType.Trick:
                    enumType = typeof(PerformanceTricks);
                    break;
                case ChallengeSubjectType.Song:
                    enumType = typeof(SingerSongType);
                    break;
                case ChallengeSubjectType.JobType:
                    enumType = typeof(JobId);
                    break;
                case ChallengeSubjectType.Opportunity:
                    enumType = typeof(OpportunityNames);
                    break;
                case ChallengeSubjectType.Quality:
                    enumType = typeof(Quality);
                    break;
                case ChallengeSubjectType.Age:
                    enumType = typeof(CASAgeGenderFlags);
                    break;
                case ChallengeSubjectType.AcademicDegreeName:
                    enumType = typeof(AcademicDegreeNames);
                    break;
                case ChallengeSubjectType.OpportunityType:
                    enumType = typeof(OpportunityType);
                    break;
                case ChallengeSubjectType.SeashellType:
                    enumType = typeof(SeashellTypes);
                    break;
                case ChallengeSubjectType.SeashellRarity:
                    enumType = typeof(SeashellRarity);
                    break;
                default:
                    enumType = null;
                    break;
            }
            return enumType;
        }
        /// <summary>
        /// Creates a new subject to compare against from a string.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="keyVal"></param>
        /// <returns></returns>
        public static ChallengeNodeSubject Create(ChallengeSubjectType type, string keyVal)
        {
            // Builds a key-backed subject holding a single key, whatever the type.
            ChallengeNodeSubject subject = new ChallengeNodeSubject();
            subject.Reset();
            subject.mType = type;
            // Goes through the setter, so the subject ends up with a one-element key list.
            subject.KeyValue = keyVal;

            return subject;
        }

        /// <summary>
        /// Resets the subject's entries.
        /// </summary>
        public void Reset()
        {
            // mEnumNames and mSimDescriptionId are left unchanged, so a reset subject can still
            // report old enum names.
            this.mType = ChallengeSubjectType.None;
            this.mObjectPointer = null;
            this.mKeyValues = null;
            this.mEnumValues = null;
        }

        /// <summary>
        /// Returns a hash code value for this object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Enum-backed types hash the first enum value and key-backed types hash the first key.
            // None hashes to 0, Object, Sim and Pet hash the first enum value, and every other
            // type uses the reference hash.
            switch (mType)
            {
                case ChallengeSubjectType.None:
                    return 0;
                case ChallengeSubjectType.Career:
                case ChallengeSubjectType.Service:
                case ChallengeSubjectType.SocialFeature:
                case ChallengeSubjectType.World:
                case ChallengeSubjectType.RabbitHole:
                case ChallengeSubjectType.Fish:
                case ChallengeSubjectType.Skill:
                case ChallengeSubjectType.Buff:
                case ChallengeSubjectType.Trait:
                case ChallengeSubjectType.Trick:
                case ChallengeSubjectType.Song:
                case ChallengeSubjectType.BookGenre:
                case ChallengeSubjectType.JobType:
                case ChallengeSubjectType.Wish:
                case ChallengeSubjectType.Lot:
                case ChallengeSubjectType.GigQuality:
                case ChallengeSubjectType.Occult:
                case ChallengeSubjectType.Opportunity:
                case ChallengeSubjectType.Quality:
                case ChallengeSubjectType.Age:
                case ChallengeSubjectType.AcademicDegreeName:
                case ChallengeSubjectType.OpportunityType:
                case ChallengeSubjectType.SeashellType:
                case ChallengeSubjectType.SeashellRarity:
                case ChallengeSubjectType.Object:
                case ChallengeSubjectType.Sim:
                case ChallengeSubjectType.Pet:
                    // EnumValue reads 0 when no values are stored, and ulong 0 hashes to 0, so
                    // such subjects share the hash of None. Object, Sim and Pet subjects built
                    // from a pointer usually store no enum value, so they land here too.
                    return EnumValue.GetHashCode();
                case ChallengeSubjectType.Ingredient:
                case ChallengeSubjectType.Harvestable:
                case ChallengeSubjectType.Meal:
                case ChallengeSubjectType.ObjectCategory:
                case ChallengeSubjectType.Plantable:
                case ChallengeSubjectType.ChallengeId:
                case ChallengeSubjectType.Branch:
                case ChallengeSubjectType.AlchemyObject:
                case ChallengeSubjectType.Interaction:
                case ChallengeSubjectType.GemCut:
                case ChallengeSubjectType.GemName:
                case ChallengeSubjectType.MetalName:
                    // Uses the same first key that == compares, so subjects that are equal under
                    // == also get equal hashes.
                    return KeyValue.GetHashCode();
                default:
                    // Types without a case, such as PhotoSubject, use the reference hash; == also
                    // treats them as equal only when they are the same instance, so the two stay
                    // consistent.
                    return base.GetHashCode();

            }
        }

        /// <summary>
        /// Compares the equality of two ChallengeSubjectTypes.  This method is used to test the 
        /// equality of this subject to another subject of the same type.
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public static bool operator ==(ChallengeNodeSubject node1, ChallengeNodeSubject node2)
        {
            // Check for the instance of both nodes trying to be equaled is the same.
            if (object.ReferenceEquals(node1, node2))
            {
                // Covers the same instance and also two nulls.
                return true;
            }

            // Check for nulls and the type since we're here:
            if (((object)node1 != null) && ((object)node2 != null) && (node1.mType == node2.mType))
            {
                // Different types are never equal, and two None subjects are always equal,
                // whatever values they hold.
                switch (node1.mType)
                {
                    case ChallengeSubjectType.None:
                        return true;
                    case ChallengeSubjectType.Career:
                    case ChallengeSubjectType.Service:
                    case ChallengeSubjectType.SocialFeature:
                    case ChallengeSubjectType.World:
                    case ChallengeSubjectType.RabbitHole:
                    case ChallengeSubjectType.Fish:
                    case ChallengeSubjectType.Object:
                    case ChallengeSubjectType.Skill:
                    case ChallengeSubjectType.Buff:
                    case ChallengeSubjectType.Trait:
                    case ChallengeSubjectType.Sim:
                    case ChallengeSubjectType.Pet:
                    case ChallengeSubjectType.Trick:
                    case ChallengeSubjectType.Song:
                    case ChallengeSubjectType.BookGenre:
                    case ChallengeSubjectType.JobType:
                    case ChallengeSubjectType.Wish:
                    case ChallengeSubjectType.Lot:
                    case ChallengeSubjectType.GigQuality:
                    case ChallengeSubjectType.Occult:
                    case ChallengeSubjectType.Opportunity:
                    case ChallengeSubjectType.Quality:
                    case ChallengeSubjectType.Age:
                    case ChallengeSubjectType.AcademicDegreeName:
                    case ChallengeSubjectType.OpportunityType:
                    case ChallengeSubjectType.SeashellType:
                    case ChallengeSubjectType.SeashellRarity:
                        // Only the first enum value is compared. Object, Sim and Pet subjects are
                        // compared this way too, not by mObjectPointer, so two subjects for
                        // different sims that both store no enum value compare equal.
                        return node1.EnumValue == node2.EnumValue;
                    case ChallengeSubjectType.Ingredient:
                    case ChallengeSubjectType.Harvestable:
                    case ChallengeSubjectType.Meal:
                    case ChallengeSubjectType.ObjectCategory:
                    case ChallengeSubjectType.Plantable:
                    case ChallengeSubjectType.ChallengeId:
                    case ChallengeSubjectType.Branch:
                    case ChallengeSubjectType.AlchemyObject:
                    case ChallengeSubjectType.Interaction:
                    case ChallengeSubjectType.GemCut:
                    case ChallengeSubjectType.GemName:
                    case ChallengeSubjectType.MetalName:
                        // Compares the first keys as strings by value; a subject with no keys
                        // compares as an empty string.
                        return node1.KeyValue == node2.KeyValue;
                }
            }

            // Reached when exactly one side is null, when the types differ, or when the type has
            // no case above.
            return false;
        }

        /// <summary>
        /// Compares the effective '!=' of two ChallengeSubjects.
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public static bool operator !=(ChallengeNodeSubject node1, ChallengeNodeSubject node2)
        {
            // Defined as the exact negation of == so the two operators never disagree.
            return (node1 == node2) == false;
        }

        /// <summary>
        /// Returns whether a ChallengeNodeSubject is equal to the provided object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A non-subject argument becomes null through the as cast, so the comparison returns
            // false.
            return this == (obj as ChallengeNodeSubject);
        }

        /// <summary>
        /// Returns true if two subjects are functionally equivalent but not necessarily the same object.
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public bool IsEquivalent(ChallengeNodeSubject subject)
        {
            // Uses the overloaded ==, which returns true against null only when subject itself is
            // null.
            if (subject == null)
            {
                return false;
            }

            // Unlike ==, this also compares mObjectPointer by reference, so subjects for different
            // sims are not equivalent. Only the first key and the first enum value are compared.
            return ((this.mType == subject.mType) && (this.mObjectPointer == subject.mObjectPointer) && (this.KeyValue == subject.KeyValue) && (this.EnumValue == subject.EnumValue));
        }

        #endregion
    }
}
