/*
 * Holds one configured node of a dream tree. The constructor copies a ConstructorData record into
 * compact fields and bit flags, and resolves the text input subject into a typed NodeSubject
 * according to the primitive's subject type. The scoring methods for age, traits, relationship,
 * mood, career and skill each turn a sim's state into a number, mostly in 0..1 through
 * Interpolate; TraitsScore can also return -1 as a hard reject. The weights are exposed alongside
 * the scores so callers can combine them. Text keys, icons and callbacks come from the
 * DreamNodePrimitive looked up by id, with per-instance localization overrides winning when set.
 * CreateNode turns the definition into an ActiveDreamNode for a sim.
 */
using System;
using System.IO;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Relationship = Sims3.Gameplay.Socializing.Relationship;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Interfaces;

using ObjectGuid = Sims3.SimIFace.ObjectGuid;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using CandyBarType = Sims3.Gameplay.Objects.FoodObjects.CandyBar.CandyBarType;

namespace Sims3.Gameplay.DreamsAndPromises
{
    /// <summary>
    /// Each ActiveDreamNode built by CreateNode receives a reference to this instance, so per-sim
    /// state lives there rather than here.
    /// </summary>
    public class DreamNodeInstance : DreamNodeInstanceBase, IInitialMajorWish
    {
        #region Constructor and Data

        /// <summary>
        /// Raw configuration for one node. The constructor narrows its ints and floats into smaller
        /// fields and stores empty lists as null.
        /// </summary>
        public struct ConstructorData
        {
            public uint id;
            public uint primitiveId;
            public ulong ownerTree;
            public bool repeatable;
            public bool visible;
            public bool promiseLink;

            //zero check conditions
            public ZeroCheckExclusionFlags zeroCheckExclusionFlags;

            //gating conditions
            public CASAgeGenderFlags ageFlags;

            public List<TraitInfo> traits;
            /// <summary>
            /// Number of owned non-required traits that earns a full TraitsScore. It is stored as a
            /// byte.
            /// </summary>
            public uint minTraitsReqired;

            /// <summary>
            /// When set, SkillScore also scores the skill passed in by the caller as inherited.
            /// </summary>
            public bool inheritSkill;
            public List<SkillNames> skills;
            /// <summary>
            /// Bounds of the Interpolate range in SkillScore. When both are zero, any positive
            /// level scores 1.
            /// </summary>
            public int minSkill;
            public int maxSkill;

            public bool inheritCareer;
            public List<OccupationNames> careers;
            /// <summary>
            /// Bounds of the Interpolate range over occupation level in CareerScore. When both are
            /// zero, any matching occupation scores 1.
            /// </summary>
            public int minCareer;
            public int maxCareer;

            //weights
            public float ageWeight;
            public float traitsWeight;
            public float relationshipWeight;
            public float moodWeight;
            public float careersWeight;
            public float skillsWeight;

            //active conditions
            public List<MoodFlavor> moodFlavors;
            /// <summary>
            /// Range over the sim's mood value used by MoodScore.
            /// </summary>
            public int minMood;
            public int maxMood;
            public List<LongTermRelationshipTypes> relationships;
            /// <summary>
            /// Range over relationship liking used by RelationshipScore.
            /// </summary>
            public int minRelationship;
            public int maxRelationship;

            //timing
            public float displayTime;
            public float satisfyTime;
            public float repeatTime;
            public float timeBetweenRepeats;
            public float minAdvertisement;
            public float maxAdvertisement;

            //fulfillment
            public float fulfillment;

            //input subject
            public bool inheritsSubject; //inherit the input subject from the parent
            public string inputSubject; //subject resource key name
            public int inputNumber; //subject number used to text replace the number in the dream balloon

            /// <summary>
            /// Kept as a byte after construction, so any fractional part is dropped.
            /// </summary>
            public float nextDreamSelectionProbability;

            /// <summary>
            /// Ends up as the PotentialStartNode bit in mFlags.
            /// </summary>
            public bool potentialStartNode;

            //localization overrides
            public string localizationDescriptionKeyOverride;
            public string localizationGenericNameKeyOverride;
            public string localizationMaleNameKeyOverride;
            public string localizationFemaleNameKeyOverride;
        }

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        protected DreamNodeInstance() { }

        /// <summary>
        /// Localizes the generic name key, picking the female or male form from the sim's sex.
        /// </summary>
        public string GetMajorWishName(ISimDescription iSim)
        {
            return Localization.LocalizeString(iSim.IsFemale, GenericNameKey);
        }

        public string GetMajorWishDescription(ISimDescription sim)
        {
            return Localization.LocalizeString(sim.IsFemale, DescriptionKey);
        }

        public string GetMajorWishBullet1(ISimDescription sim)
        {
            return GetMajorWishBullet(sim, 1);
        }

        public string GetMajorWishBullet2(ISimDescription sim)
        {
            return GetMajorWishBullet(sim, 2);
        }

        /// <summary>
        /// Bullet 1 uses FemaleNameKey and bullet 2 uses MaleNameKey, both already resolved against
        /// the overrides. Any other number localizes an empty key. The number substituted into the
        /// text is normally InputNumber. For the two primitive ids tested below, it comes instead
        /// from a freshly built test node's InternalCount.
        /// </summary>
        public string GetMajorWishBullet(ISimDescription sim, int number)
        {
            string key;
            switch (number)
            {
            case 1:
                key = FemaleNameKey;
                break;
            case 2:
                key = MaleNameKey;
                break;
            default:
                key = "";
                break;
            }

            // The test node can only be built when the description belongs to an instantiated sim.
            // Otherwise, or if no node is produced, the code falls back to InputNumber.
            if (PrimitiveId == 2004388412u || PrimitiveId == 3609988628u)
            {
                SimDescription desc = sim as SimDescription;
                if (desc != null && desc.CreatedSim != null)
                {
                    ActiveDreamNode node = ActiveDreamNode.CreateNodeForPotentialStartTesting(desc.CreatedSim, this);
                    if (node != null)
                        return Localization.LocalizeString(sim.IsFemale, key, node.InternalCount);
                }
            }

            return Localization.LocalizeString(sim.IsFemale, key, InputNumber);
        }

        /// <summary>
        /// Returns an empty string when no primitive is registered for this id.
        /// </summary>
        public string PrimaryIconName
        {
            get
            {
                return (Primitive == null ? string.Empty : Primitive.PrimaryIcon);
            }
        }

        public string SecondaryIconName
        {
            get
            {
                return (Primitive == null ? string.Empty : Primitive.SecondaryIcon);
            }
        }

        /// <summary>
        /// Builds a PNG key in the group derived from the primitive's required product versions. If
        /// no such resource exists, the group id is zeroed so group 0 is used instead. A missing
        /// primitive or an empty icon name yields kInvalidResourceKey.
        /// </summary>
        public ResourceKey PrimaryIconKey
        {
            get
            {
                DreamNodePrimitive primitive = Primitive;
                if (primitive != null && !string.IsNullOrEmpty(primitive.PrimaryIcon))
                {
                    ResourceKey key = ResourceKey.CreatePNGKey(primitive.PrimaryIcon, ResourceUtils.ProductVersionToGroupId(primitive.RequiredProductVersions));
                    if (!(World.ResourceExists(key)))
                        key.GroupId = 0;
                    return key;
                }
                return ResourceKey.kInvalidResourceKey;
            }
        }

        /// <summary>
        /// Same lookup as PrimaryIconKey, applied to the secondary icon.
        /// </summary>
        public ResourceKey SecondaryIconKey
        {
            get
            {
                DreamNodePrimitive primitive = Primitive;
                if (primitive != null && !string.IsNullOrEmpty(primitive.SecondaryIcon))
                {
                    ResourceKey key = ResourceKey.CreatePNGKey(primitive.SecondaryIcon, ResourceUtils.ProductVersionToGroupId(primitive.RequiredProductVersions));
                    if (!(World.ResourceExists(key)))
                        key.GroupId = 0;
                    return key;
                }
                return ResourceKey.kInvalidResourceKey;
            }
        }

        /// <summary>
        /// Copies the configuration into fields. Each list in instanceData must be non-null,
        /// because its Count is read.
        /// </summary>
        public DreamNodeInstance(ConstructorData instanceData, bool isRoot)
            : base(instanceData.id, instanceData.ownerTree, instanceData.primitiveId, isRoot)
        {
            if (instanceData.repeatable)
                mFlags |= FlagsField.Repeatable;
            if (instanceData.visible)
                mFlags |= FlagsField.Visible;
            mPromiseLink = instanceData.promiseLink;

            // ORed into the initial None value, so the stored flags equal the passed ones.
            mZeroCheckFlags |= instanceData.zeroCheckExclusionFlags;

            mAgeFlags = instanceData.ageFlags;

            // Narrowing casts happen here and below: counts and weights become bytes, and ranges
            // become sbyte or short. Configured values must therefore fit those types.
            mMinTraitsReqired = (byte)instanceData.minTraitsReqired;
            // An empty trait list stays null, so TraitsList falls back to the shared empty list.
            // The loop stops at the first required or excluded entry, because one is enough to set
            // the flag.
            if (instanceData.traits.Count > 0)
            {
                mTraitsList = instanceData.traits;
                foreach (TraitInfo info in mTraitsList)
                {
                    if (info.Excluded || info.Required)
                    {
                        mFlags |= FlagsField.HasRequiredOrExcludedTraits;
                        break;
                    }
                }
            }

            if (instanceData.inheritSkill)
                mFlags |= FlagsField.InheritsSkill;
            // Empty skill, career and mood-flavor lists are stored as null. SkillScore then scores
            // only the inherited skill, and MoodScore accepts any flavor.
            mSkillsList = (instanceData.skills.Count == 0 ? null : instanceData.skills);
            mMinSkill = (sbyte)instanceData.minSkill;
            mMaxSkill = (sbyte)instanceData.maxSkill;

            if (instanceData.inheritCareer)
                mFlags |= FlagsField.InheritsCareer;
            mCareersList = (instanceData.careers.Count == 0 ? null : instanceData.careers);
            mMinCareer = (sbyte)instanceData.minCareer;
            mMaxCareer = (sbyte)instanceData.maxCareer;

            // Weights arrive as floats but are kept as bytes, which drops fractions.
            mAgeWeight = (byte)instanceData.ageWeight;
            mTraitsWeight = (byte)instanceData.traitsWeight;
            mRelationshipWeight = (byte)instanceData.relationshipWeight;
            mMoodWeight = (byte)instanceData.moodWeight;
            mCareersWeight = (byte)instanceData.careersWeight;
            mSkillsWeight = (byte)instanceData.skillsWeight;

            mMoodFlavors = (instanceData.moodFlavors.Count == 0 ? null : instanceData.moodFlavors);
            mMinMood = (short)instanceData.minMood;
            mMaxMood = (short)instanceData.maxMood;
            // An empty relationship list is stored as null, so RelationshipScore then scores on
            // liking alone.
            mRelationshipsList = (instanceData.relationships.Count == 0 ? null : instanceData.relationships);
            mMinRelationship = (sbyte)instanceData.minRelationship;
            mMaxRelationship = (sbyte)instanceData.maxRelationship;

            mDisplayTime = instanceData.displayTime;
            mSatisfyTime = instanceData.satisfyTime;
            mRepeatTime = instanceData.repeatTime;
            mTimeBetweenRepeats = instanceData.timeBetweenRepeats;
            mMinAdvertisement = instanceData.minAdvertisement;
            mMaxAdvertisement = instanceData.maxAdvertisement;

            //fulfillment
            Fulfillment = instanceData.fulfillment;

            if(instanceData.inheritsSubject)
                mFlags |= FlagsField.InheritsSubject;

            // Starts from an empty subject. It is replaced only when a primitive id is set and a
            // subject name is given, and for enum types only when the name parses.
            mInputSubject = ActiveNodeBase.NodeSubject.Create();
            if (mPrimitiveId != 0 && !string.IsNullOrEmpty(instanceData.inputSubject))
            {
                // SubjectType reads the primitive from DreamsAndPromisesManager, so the primitive
                // must already be registered whenever a subject name is present. Subject types
                // with no case here keep the empty subject.
                switch (SubjectType)
                {
                    case DreamNodePrimitive.InputSubjectType.Career:
                    {
                        OccupationNames career;
                        // Enum-backed subjects are stored as their numeric value cast to ulong. A
                        // name that fails to parse leaves the empty subject in place.
                        if (ParserFunctions.TryParseEnum<OccupationNames>(instanceData.inputSubject, out career, OccupationNames.Undefined))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)career);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.Fish:
                    {
                        FishType fish;
                        if (ParserFunctions.TryParseEnum<FishType>(instanceData.inputSubject, out fish, FishType.None))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)fish);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.Skill:
                    {
                        SkillNames skill;
                        if (ParserFunctions.TryParseEnum<SkillNames>(instanceData.inputSubject, out skill, SkillNames.None))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)skill);
                        }
                        break;
                    }

                    // These subject types are stored by name rather than as a parsed value.
                    case DreamNodePrimitive.InputSubjectType.Harvestable:
                    case DreamNodePrimitive.InputSubjectType.Meal:
                    case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                    case DreamNodePrimitive.InputSubjectType.Plantable:
                    case DreamNodePrimitive.InputSubjectType.PhotoSubject:
                    case DreamNodePrimitive.InputSubjectType.AlchemyObject:
                    case DreamNodePrimitive.InputSubjectType.GemCutObject:
                    case DreamNodePrimitive.InputSubjectType.DreamTheme:
                    {
                        mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, instanceData.inputSubject);
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.Trick:
                    {
                        PerformanceTricks trick;
                        if (ParserFunctions.TryParseEnum<PerformanceTricks>(instanceData.inputSubject, out trick, PerformanceTricks.Unknown))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)trick);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.Song:
                    {
                        SingerSongType song;
                        if (ParserFunctions.TryParseEnum<SingerSongType>(instanceData.inputSubject, out song, SingerSongType.ThreeChordRock))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)song);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.JobType:
                    {
                        JobId job;
                        if (ParserFunctions.TryParseEnum<JobId>(instanceData.inputSubject, out job, JobId.Invalid))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)job);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
                    {
                        FateBallQuestion question;
                        if (ParserFunctions.TryParseEnum<FateBallQuestion>(instanceData.inputSubject, out question, FateBallQuestion.Invalid))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)question);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.OccultType:
                    {
                        OccultTypesAll occult;
                        if (ParserFunctions.TryParseEnum<OccultTypesAll>(instanceData.inputSubject, out occult, OccultTypesAll.None))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)(uint)occult);
                        }
                        break;
                    }
					
                    case DreamNodePrimitive.InputSubjectType.Quality:
                    {
                        Quality quality;
                        if (ParserFunctions.TryParseEnum<Quality>(instanceData.inputSubject, out quality, Quality.Neutral))
                        {
                            // Quality is converted through QualityHelper instead of a direct cast.
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, QualityHelper.GetQualityAsUlong(quality));
                        }
						break;
                    }

                    case DreamNodePrimitive.InputSubjectType.TraitChip:
                    {
                        TraitChipName chip;
                        if (ParserFunctions.TryParseEnum<TraitChipName>(instanceData.inputSubject, out chip, TraitChipName.Undefined))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)chip);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.TimeStatue:
                    {
                        TimeStatueType type;
                        if (ParserFunctions.TryParseEnum<TimeStatueType>(instanceData.inputSubject, out type, TimeStatueType.TimeKeeper))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)type);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                    {
                        ImprovedProtestSituationType type;
                        if (ParserFunctions.TryParseEnum<ImprovedProtestSituationType>(instanceData.inputSubject, out type, ImprovedProtestSituationType.Invalid))
                        {
                            // Passed as the enum value itself, using a different
                            // NodeSubject.Create overload.
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, type);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.Soda:
                    {
                        Soda.SodaType type;
                        if (ParserFunctions.TryParseEnum<Soda.SodaType>(instanceData.inputSubject, out type, Soda.SodaType.Invalid))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)type);
                        }
                        break;
                    }

                    case DreamNodePrimitive.InputSubjectType.CandyBar:
                    {
                        CandyBarType type;
                        if (ParserFunctions.TryParseEnum<CandyBarType>(instanceData.inputSubject, out type, CandyBarType.Invalid))
                        {
                            mInputSubject = ActiveNodeBase.NodeSubject.Create(SubjectType, (ulong)type);
                        }
                        break;
                    }
                }
            }

            // This number is substituted into the dream text. GetMajorWishBullet uses it unless a
            // test node supplies a count.
            InputNumber = instanceData.inputNumber;

            mNextDreamSelectionProbability = (byte)instanceData.nextDreamSelectionProbability;

            if (instanceData.potentialStartNode)
                mFlags |= FlagsField.PotentialStartNode;

            mLocalizationDescriptionKeyOverride = instanceData.localizationDescriptionKeyOverride;
            mLocalizationGenericNameKeyOverride = instanceData.localizationGenericNameKeyOverride;
            mLocalizationMaleNameKeyOverride = instanceData.localizationMaleNameKeyOverride;
            mLocalizationFemaleNameKeyOverride = instanceData.localizationFemaleNameKeyOverride;
        }

        /// <summary>
        /// Boolean options packed into one byte; each property below tests its own bit.
        /// </summary>
        [Flags]
        enum FlagsField : byte
        {
            Repeatable = 0x01,
            Visible = 0x02,
            HasRequiredOrExcludedTraits = 0x04,
            InheritsSkill = 0x08,
            InheritsCareer = 0x10,
            InheritsSubject = 0x20,
            PotentialStartNode = 0x40
        }

        /// <summary>
        /// One bit per scoring category. The k-prefixed members are aliases with the same bit
        /// values as the short names.
        /// </summary>
        public enum ZeroCheckExclusionFlags : byte
        {
            None = (0),
            Age = (1 << 0),
            Relationship = (1 << 1),
            Mood = (1 << 2),
            Skills = (1 << 3),
            Careers = (1 << 4),
            Traits = (1 << 5),
            kAgeZeroCheckExcluded = Age,
            kRelationshipZeroCheckExcluded = Relationship,
            kMoodZeroCheckExcluded = Mood,
            kSkillsZeroCheckExcluded = Skills,
            kCareersZeroCheckExcluded = Careers,
            kTraitsZeroCheckExcluded = Traits
        }

        FlagsField mFlags = 0;
        ZeroCheckExclusionFlags mZeroCheckFlags = ZeroCheckExclusionFlags.None;

        /// <summary>
        /// This and the other flag properties return true when their bit is set.
        /// </summary>
        public bool IsRepeatable
        {
            get { return (((mFlags & FlagsField.Repeatable) == 0) ? false : true); }
        }

        public bool ZeroAgeExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Age) == 0) ? false : true); }
        }

        public bool ZeroRelationshipExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Relationship) == 0) ? false : true); }
        }

        public bool ZeroMoodExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Mood) == 0) ? false : true); }
        }

        public bool ZeroSkillsExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Skills) == 0) ? false : true); }
        }

        public bool ZeroCareersExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Careers) == 0) ? false : true); }
        }

        public bool ZeroTraitsExclusionCheck
        {
            get { return (((mZeroCheckFlags & ZeroCheckExclusionFlags.Traits) == 0) ? false : true); }
        }

        public ZeroCheckExclusionFlags ZeroCheckFlags
        {
            get
            {
                return mZeroCheckFlags;
            }
        }

        public bool HasRequiredOrExcludedTraits
        {
            get { return (((mFlags & FlagsField.HasRequiredOrExcludedTraits) == 0) ? false : true); }
        }

        /// <summary>
        /// Sets the repeatable bit after construction. No member clears it again.
        /// </summary>
        public override void SetRepeatable()
        {
            mFlags |= FlagsField.Repeatable;
        }

        /// <summary>
        /// Maps a value onto 0..1 across the min..max range as (value - max)/(max - min) + 1, then
        /// clamps. With min 0 and max 10, value 5 gives -0.5 + 1 = 0.5, value 12 gives 1.2 clamped
        /// to 1, and value -3 gives 0. Callers pass max before min.
        /// </summary>
        private float Interpolate(float value, float max, float min)
        {
            if (max == min)
            {
                // No range given; return 0 or 1 depending on whether
                // we're above/below the value.
                return value >= max ? 1.0f : 0.0f;
            }

            float val = ((value - max) / (max - min)) + 1;
            val = MathUtils.Clamp(val, 0.0f, 1.0f);

            return val;
        }

        /// <summary>
        /// Returns 0 when the sims have no relationship record. If a relationship-type list is set,
        /// the current long-term type must be in it or the score is 0. Without a list, only liking
        /// matters. Liking is interpolated over the min..max relationship range.
        /// </summary>
        public float RelationshipScore(SimDescription toCheck, IMiniSimDescription target)
        {
            IMiniRelationship ltr = toCheck.GetMiniRelationship(target);

            if (ltr != null)
            {
                return mRelationshipsList!=null ? 
                        ( mRelationshipsList.Contains(ltr.CurrentLTR) ? Interpolate(ltr.CurrentLTRLiking, mMaxRelationship, mMinRelationship) : 0.0f ) 
                        : Interpolate(ltr.CurrentLTRLiking, mMaxRelationship, mMinRelationship);
            }

            return 0.0f;
        }

        /// <summary>
        /// A null or empty flavor list accepts any mood flavor; otherwise the sim's current flavor
        /// must be listed. The mood value is then interpolated over min..max mood, and a
        /// non-matching flavor gives 0.
        /// </summary>
        public float MoodScore(Sim toCheck)
        {
            if(mMoodFlavors == null || mMoodFlavors.Count <= 0 || mMoodFlavors.Contains(toCheck.MoodManager.MoodFlavor))
                return Interpolate(toCheck.MoodManager.MoodValue, mMaxMood, mMinMood);
            return 0.0f;
        }

        /// <summary>
        /// Returns -1 as soon as a required trait is missing or an excluded trait is present, so -1
        /// means rejected rather than a low score. Otherwise it counts owned non-required traits
        /// and divides by mMinTraitsReqired, clamped to 1. With 1 of 2 needed the score is 0.5, and
        /// with 3 of 2 it is 1. A zero minimum returns 1 whatever was counted.
        /// </summary>
        public float TraitsScore(Sim toCheck)
        {
            int count = 0;

            foreach (TraitInfo info in TraitsList)
            {
                if (info.Required && !toCheck.HasTrait(info.Trait))
                {
                    return -1;
                }
                else if (info.Excluded && toCheck.HasTrait(info.Trait))
                {
                    return -1;
                }
                else if (!info.Required && toCheck.HasTrait(info.Trait))
                {
                    count++;
                }
            }

            if (mMinTraitsReqired == 0f)
                return 1.0f;

            float val = (float)count / (float)mMinTraitsReqired;
            val = MathUtils.Clamp(val, 0.0f, 1.0f);

            return val;
        }

        /// <summary>
        /// Counts the listed traits the sim has, with each required trait counting twice; Excluded
        /// is not consulted. For a list {A required, B} and a sim with both traits, the result is
        /// 3.
        /// </summary>
        public int GetNumTraitMatchesForMajorDream(SimDescription toCheck)
        {
            int count = 0;

            foreach (TraitInfo info in TraitsList)
            {
                if (toCheck.TraitManager.HasElement(info.Trait))
                {
                    count++;

                    if (info.Required)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public float AgeScore(Sim toCheck)
        {
            return AgeScore(toCheck.SimDescription);
        }

        /// <summary>
        /// Returns 1 if any bit of the sim's age is in the node's age flags, otherwise 0.
        /// </summary>
        public float AgeScore(SimDescription toCheck)
        {
            return (mAgeFlags & toCheck.Age) != 0 ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Requires an occupation that is in the career list or equals the inherited career; the
        /// inherited career is ignored when it is Undefined. A 0..0 range gives 1 for any level;
        /// otherwise the occupation level is interpolated. No occupation, or no match, gives 0.
        /// </summary>
        public float CareerScore(Sim toCheck, OccupationNames inheritedCareer)
        {
            if (toCheck.Occupation != null)
            {
                if (Lazy.Contains<List<OccupationNames>, OccupationNames>(mCareersList, toCheck.Occupation.Guid) || (inheritedCareer != OccupationNames.Undefined && toCheck.Occupation.Guid == inheritedCareer))
                {
                    if (mMaxCareer == mMinCareer && mMaxCareer == 0.0f)
                        return 1.0f;
                    return Interpolate(toCheck.Occupation.Level, mMaxCareer, mMinCareer);
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Takes the highest per-skill score across the listed skills and the inherited skill,
        /// starting from 0. The running maximum is passed into the helper, so it never goes down.
        /// </summary>
        public float SkillScore(Sim toCheck, SkillNames inheritedSkill)
        {
            float maxVal = 0f;
            if (mSkillsList != null)
            {
                foreach (SkillNames skill in mSkillsList)
                {
                    maxVal = SkillScoreHelper(toCheck, maxVal, skill);
                }
            }
            if (inheritedSkill != SkillNames.None)
            {
                maxVal = SkillScoreHelper(toCheck, maxVal, inheritedSkill);
            }
            return maxVal;
        }
        /// <summary>
        /// A skill at level 0 or below leaves maxVal unchanged. A 0..0 range counts any positive
        /// level as a full 1. Otherwise the interpolated value replaces maxVal only if it is
        /// higher. Example: with range 2..8, level 5 gives (5-8)/6 + 1 = 0.5.
        /// </summary>
        private float SkillScoreHelper(Sim toCheck, float maxVal, SkillNames skill)
        {
            int level = toCheck.SkillManager.GetSkillLevel(skill);

            if (level > 0)
            {
                if (mMaxSkill == mMinSkill && mMaxSkill == 0.0f)
                {
                    maxVal = 1.0f;
                }
                else
                {
                    float val = Interpolate(level, mMaxSkill, mMinSkill);

                    if (val > maxVal)
                        maxVal = val;
                }
            }
            return maxVal;
        }

        /// <summary>
        /// Can return null. When the node inherits its subject, a Pet-subject node is refused under
        /// a parent whose subject sim is not a pet, and a Sim-subject node under a non-human
        /// subject. Callers must handle the null.
        /// </summary>
        public override ActiveNodeBase CreateNode(Sim owner, ActiveNodeBase parent, bool activateListener)
        {
            //inherited subject does not inherit dog->human
            if(InheritsSubject && parent!=null)
            {
                if (SubjectType == DreamNodePrimitive.InputSubjectType.Pet && parent.Subject.SimDescription != null && !parent.Subject.SimDescription.IsPet)
                    return null;
                if (SubjectType == DreamNodePrimitive.InputSubjectType.Sim && parent.Subject.SimDescription != null && !parent.Subject.SimDescription.IsHuman)
                    return null;   
            }

            return new ActiveDreamNode(owner, this, parent, activateListener);
        }

        /// <summary>
        /// Rebuilds an active node with no parent, taking its subject from the exported data.
        /// </summary>
        public override ActiveNodeBase CreateNodeFromExport(Sim owner, DreamExport data, bool activateListener)
        {
            return new ActiveDreamNode(owner, this, null, activateListener, data.Subject);
        }

        /// <summary>
        /// Goes through CreateNode, so the same subject rules and possible null apply, and the
        /// listener is not activated.
        /// </summary>
        public override ActiveNodeBase CreateDebugNodeForTesting(Sim owner, ActiveNodeBase parent)
        {
            return CreateNode(owner, parent, false);
        }

        public override bool IsVisible
        {
            get { return (((mFlags & FlagsField.Visible) == 0) ? false : true); }
        }

        public override bool PotentialStartNode
        {
            get { return (((mFlags & FlagsField.PotentialStartNode) == 0) ? false : true); }
        }

        /// <summary>
        /// Weights are stored as bytes and widened to float for callers.
        /// </summary>
        public float AgeWeight { get { return mAgeWeight; } }
        public float TraitsWeight { get { return mTraitsWeight; } }
        public float RelationshipWeight { get { return mRelationshipWeight; } }
        public float MoodWeight { get { return mMoodWeight; } }
        public float CareersWeight { get { return mCareersWeight; } }
        public float SkillsWeight { get { return mSkillsWeight; } }

        public float DisplayTime { get { return mDisplayTime; } }
        public float SatisfyTime { get { return mSatisfyTime; } }
        public float RepeatTime { get { return mRepeatTime; } }
        public float TimeBetweenRepeats { get { return mTimeBetweenRepeats; } }
        public float MinAdvertisement { get { return mMinAdvertisement; } }
        public float MaxAdvertisement { get { return mMaxAdvertisement; } }

        public bool InheritsCareer { get { return (((mFlags & FlagsField.InheritsCareer) == 0) ? false : true); } }
        public bool InheritsSkill { get { return (((mFlags & FlagsField.InheritsSkill) == 0) ? false : true); } }
        public bool InheritsSubject { get { return (((mFlags & FlagsField.InheritsSubject) == 0) ? false : true); } }
        public ActiveNodeBase.NodeSubject InputSubject { get { return mInputSubject; } }
        /// <summary>
        /// These pass-throughs dereference Primitive, so they need a primitive registered for
        /// mPrimitiveId.
        /// </summary>
        public DreamNodePrimitive.InputSubjectType SubjectType { get { return Primitive.SubjectType; } }
        public EventTypeId TriggerEvent { get { return Primitive.TriggerEvent; } }

        public DreamsAndPromisesFeedbackFunctionDelegate FeedbackFunction
        {
            get { return Primitive.FeedbackFunction; }
        }

        public DreamsAndPromisesCheckFunctionDelegate CheckFunction
        {
            get { return Primitive.CheckFunction; }
        }

        public DreamsAndPromisesPotentialStartCheckFunctionDelegate PotentialStartFunction
        {
            get { return Primitive.PotentialStartFunction; }
        }

        public DreamsAndPromisesCountTextFunctionDelegate CountTextFunction
        {
            get { return Primitive.CountTextFunction; }
        }

        /// <summary>
        /// Each key prefers the instance's override when it is non-empty, and otherwise uses the
        /// primitive's key.
        /// </summary>
        public string DescriptionKey
        {
            get { return (string.IsNullOrEmpty(mLocalizationDescriptionKeyOverride) ? Primitive.DescriptionKey : mLocalizationDescriptionKeyOverride); }
        }

        public string MaleNameKey
        {
            get { return (string.IsNullOrEmpty(mLocalizationMaleNameKeyOverride) ? Primitive.MaleNameKey : mLocalizationMaleNameKeyOverride); }
        }

        public string FemaleNameKey
        {
            get { return (string.IsNullOrEmpty(mLocalizationFemaleNameKeyOverride) ? Primitive.FemaleNameKey : mLocalizationFemaleNameKeyOverride); }
        }

        public string GenericNameKey
        {
            get { return (string.IsNullOrEmpty(mLocalizationGenericNameKeyOverride) ? Primitive.GenericNameKey : mLocalizationGenericNameKeyOverride); }
        }

        /// <summary>
        /// Never null: when no traits were configured it returns the shared empty list, so the
        /// scoring loops need no null check.
        /// </summary>
        public IEnumerable<TraitInfo> TraitsList
        {
            get
            {
                return mTraitsList ?? NoTraitsList;
            }
        }

        /// <summary>
        /// One trait condition. A Required trait must be owned and an Excluded one must not be; a
        /// trait with neither flag only counts toward the optional total.
        /// </summary>
        public struct TraitInfo
        {
            public TraitNames Trait;
            public bool Required;
            public bool Excluded;
        }

        List<TraitInfo> mTraitsList = null;
        byte mMinTraitsReqired = 0;

        List<SkillNames> mSkillsList = null;
        sbyte mMinSkill;
        sbyte mMaxSkill;

        List<OccupationNames> mCareersList = null;
        sbyte mMinCareer;
        sbyte mMaxCareer;

        List<MoodFlavor> mMoodFlavors = null;
        short mMinMood;
        short mMaxMood;

        List<LongTermRelationshipTypes> mRelationshipsList = null;
        sbyte mMinRelationship;
        sbyte mMaxRelationship;

        CASAgeGenderFlags mAgeFlags = CASAgeGenderFlags.None;

        //weights
        byte mAgeWeight;
        byte mTraitsWeight;
        byte mRelationshipWeight;
        byte mMoodWeight;
        byte mCareersWeight;
        byte mSkillsWeight;

        float mDisplayTime;
        float mSatisfyTime;
        float mRepeatTime;
        float mTimeBetweenRepeats;
        float mMinAdvertisement;
        float mMaxAdvertisement;

        /// <summary>
        /// Shared by every instance and exposed only as IEnumerable through TraitsList.
        /// </summary>
        private static List<TraitInfo> NoTraitsList = new List<TraitInfo>(0);
        #endregion
        #region Input Subject
        public float Fulfillment;
        ActiveNodeBase.NodeSubject mInputSubject = ActiveNodeBase.NodeSubject.Create();
        public int InputNumber = 0;
        #endregion

        string mLocalizationDescriptionKeyOverride;
        string mLocalizationGenericNameKeyOverride;
        string mLocalizationMaleNameKeyOverride;
        string mLocalizationFemaleNameKeyOverride;

        /// <summary>
        /// Appends the input number and subject type after the id, tree name and root flag written
        /// by the base export.
        /// </summary>
        public override void DnPExport(CustomXmlWriter writer)
        {
            base.DnPExport(writer);

            writer.WriteElementString("InputNumber", InputNumber.ToString());
            writer.WriteElementString("SubjectType", SubjectType.ToString());
        }
    }
}
