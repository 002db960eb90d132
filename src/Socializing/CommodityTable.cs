/*
 * Holds three sets of static social tuning data. CommodityTable maps a pair of intended and actual
 * commodities to a transition score, and it must be initialized before any scores are added.
 * LTRData registers one record per long-term relationship type and lists the registered types
 * newest first. It turns a record into localized relationship text by choosing a gendered,
 * species-specific key with fallbacks. ActionDataBase reads one social action's settings from an
 * XML element lookup in its third constructor, fills defaults for optional sections and exposes
 * the results through read-only properties.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.Socializing
{
    public class CommodityTable
    {
        /// <summary>
        /// The outer key is the intended commodity and the inner key is the actual one; the inner
        /// dictionaries exist only after Initialize.
        /// </summary>
        static Dictionary<CommodityTypes, Dictionary<CommodityTypes, float>> sMap = new Dictionary<CommodityTypes, Dictionary<CommodityTypes, float>>();

        /// <summary>
        /// Creates an empty inner map for every CommodityTypes value except Neutral, so Neutral can
        /// never be an intended commodity. Calling this again replaces each inner map and drops
        /// every score already added.
        /// </summary>
        public static void Initialize()
        {
            foreach (CommodityTypes commodityType in Enum.GetValues(typeof(CommodityTypes)))
            {
                if (commodityType != CommodityTypes.Neutral)
                {
                    sMap[commodityType] = new Dictionary<CommodityTypes, float>();
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when intended has no inner map, that is, before Initialize
        /// or for Neutral. Adding the same pair again overwrites the earlier score.
        /// </summary>
        public static void Add(CommodityTypes intended, CommodityTypes actual, float transitionScore)
        {
            sMap[intended][actual] = transitionScore;
        }

        /// <summary>
        /// Both keys must be present: a pair never passed to Add throws KeyNotFoundException rather
        /// than returning a default.
        /// </summary>
        public static float Get(CommodityTypes intended, CommodityTypes actual)
        {
            return sMap[intended][actual];
        }
    }

    public class LTRData
    {
        static Dictionary<LongTermRelationshipTypes, LTRData> sData = new Dictionary<LongTermRelationshipTypes, LTRData>();
        /// <summary>
        /// Holds names in the reverse of the order they were added, because Add inserts at the
        /// front. A type added twice appears twice here, although sData keeps only one record for
        /// it.
        /// </summary>
        static List<LongTermRelationshipTypes> sAllStates = new List<LongTermRelationshipTypes>();

        public readonly LongTermRelationshipTypes Name;
        /// <summary>
        /// The name fields hold localization keys, not display text; GetName chooses one and passes
        /// it to Localization.LocalizeString.
        /// </summary>
        private readonly string mMaleName;
        private readonly string mFemaleName;
        private readonly string mMalePetName;
        private readonly string mFemalePetName;
        private readonly string mMaleHumanName;
        private readonly string mFemaleHumanName;
        private readonly string mMaleDogName;
        private readonly string mFemaleDogName;
        private readonly string mMaleCatName;
        private readonly string mFemaleCatName;
        private readonly string mMaleHorseName;
        private readonly string mFemaleHorseName;
        public readonly CommodityTypes IntendedCommodity1;
        public readonly CommodityTypes IntendedCommodity2;
        public readonly int Group;
        public readonly bool IsPositive;
        public readonly bool IsFriendly;
        public readonly bool IsRomantic;
        public readonly bool IsEx;
        public readonly RelationshipClassification RelationshipClass;
        public readonly int CareerRating;
        public readonly int VisitorPriveleges;
        public readonly float VisitLength;
        public readonly int HowWellWeKnowEachOther;
        public readonly int Liking;
        public readonly LongTermRelationship.InteractionBits InteractionBits;
        public readonly int RelationshipLength;
        public readonly int StoryProgressionEntry;
        public readonly int StoryProgressionExit;
        public readonly int Score;
        public readonly bool SetsPartner;
        public readonly float AutonomyMultiplier;
        public readonly float MoodThresholdForAcceptRequest;
        public readonly float LTRDecayFromBelow;
        public readonly float LTRDecayFromAbove;
        public readonly float MinDefaultLikingFromCAS;
        public readonly float MaxDefaultLikingFromCAS;
        public readonly string Effect;
        public readonly bool IsAllowedForPets;

        public enum RelationshipClassification : uint
        {
            None,
            Low,
            Medium,
            High
        }

        public LTRData(LongTermRelationshipTypes ltr, string maleName, string femaleName, string malePetName, string femalePetName, string maleHumanName, string femaleHumanName, string maleDogName, string femaleDogName, string maleCatName, string femaleCatName, string maleHorseName, string femaleHorseName, CommodityTypes intendedCommodity1, CommodityTypes intendedCommodity2, int group, bool isPositive, bool isFriendly, bool isRomantic, bool isEx, RelationshipClassification relationshipClass, int careerRating, int visitorPriveleges, float visitLength, int howWellWeKnowEachOther, int liking, string interactionBits, int relationshipLength, int storyProgressionEntry, int storyProgressionExit, int score, bool setsPartner, float autonomyMultiplier, float moodThresholdForAcceptRequest, float ltrDecayFromBelow, float ltrDecayFromAbove, float minDefaultLikingFromCAS, float maxDefaultLikingFromCAS, string effect)
        {
            this.Name = ltr;
            this.mMaleName = maleName;
            this.mFemaleName = femaleName;
            this.mMalePetName = malePetName;
            this.mFemalePetName = femalePetName;
            this.mMaleHumanName = maleHumanName;
            this.mFemaleHumanName = femaleHumanName;
            this.mMaleDogName = maleDogName;
            this.mFemaleDogName = femaleDogName;
            this.mMaleCatName = maleCatName;
            this.mFemaleCatName = femaleCatName;
            this.mMaleHorseName = maleHorseName;
            this.mFemaleHorseName = femaleHorseName;
            this.IntendedCommodity1 = intendedCommodity1;
            this.IntendedCommodity2 = intendedCommodity2;
            this.Group = group;
            this.IsPositive = isPositive;
            this.IsFriendly = isFriendly;
            this.IsRomantic = isRomantic;
            this.IsEx = isEx;
            this.RelationshipClass = relationshipClass;
            this.CareerRating = careerRating;
            this.VisitorPriveleges = visitorPriveleges;
            this.VisitLength = visitLength;
            this.HowWellWeKnowEachOther = howWellWeKnowEachOther;
            this.Liking = liking;
            // An empty string means no bits. Any other text is parsed as InteractionBits names,
            // with None given as the fallback.
            if (interactionBits != "")
            {
                if (!ParserFunctions.TryParseEnum<LongTermRelationship.InteractionBits>(interactionBits, out this.InteractionBits, LongTermRelationship.InteractionBits.None))
                {
                    // oh dear!
                }
            }
            else
            {
                this.InteractionBits = LongTermRelationship.InteractionBits.None;
            }
            this.RelationshipLength = relationshipLength;
            this.StoryProgressionEntry = storyProgressionEntry;
            this.StoryProgressionExit = storyProgressionExit;
            this.Score = score;
            this.SetsPartner = setsPartner;
            this.AutonomyMultiplier = autonomyMultiplier;
            this.MoodThresholdForAcceptRequest = moodThresholdForAcceptRequest;
            this.LTRDecayFromBelow = ltrDecayFromBelow;
            this.LTRDecayFromAbove = ltrDecayFromAbove;
            this.MinDefaultLikingFromCAS = minDefaultLikingFromCAS;
            this.MaxDefaultLikingFromCAS = maxDefaultLikingFromCAS;
            this.Effect = effect;
            // A relationship counts as allowed for pets when at least one generic pet name key is
            // set; the dog, cat and horse keys are not checked here.
            this.IsAllowedForPets = (!string.IsNullOrEmpty(this.mMalePetName) || !string.IsNullOrEmpty(this.mFemalePetName));
        }

        /// <summary>
        /// Replaces any earlier record for the same type but still inserts the name at index 0, so
        /// the newest addition becomes NthState(0).
        /// </summary>
        public static void Add(LTRData data)
        {
            sData[data.Name] = data;
            sAllStates.Insert(0, data.Name);
        }

        /// <summary>
        /// Returns the list itself, so it reflects later Add calls and yields types newest first.
        /// </summary>
        public static IEnumerable<LongTermRelationshipTypes> AllStates
        {
            get
            {
                return sAllStates;
            }
        }

        /// <summary>
        /// n indexes the reversed list, so NthState(0) is the last type added. An n outside 0 to
        /// count minus one throws ArgumentOutOfRangeException.
        /// </summary>
        public static LongTermRelationshipTypes NthState(int n)
        {
            return sAllStates[n];
        }

        /// <summary>
        /// Invalid returns null at once without a lookup; an unregistered type also returns null.
        /// </summary>
        public static LTRData Get(LongTermRelationshipTypes ltr)
        {
            if (ltr == LongTermRelationshipTypes.Invalid)
            {
                return null;
            }

            LTRData answer = null;
            sData.TryGetValue(ltr, out answer);
            return answer;
        }

        /// <summary>
        /// The other sim is passed as the actor and the inspected sim as the target. The inspected
        /// sim's gender and species therefore choose the key, and the other sim's gender chooses
        /// the localized variant. The current LTR must have a registered record, or the call on the
        /// null result throws.
        /// </summary>
        public static string LTRText(Sim inspectedSim, Relationship r)
        {
            LTRData ltrData = Get(r.LTR.CurrentLTR);

            SimDescription otherSim = r.GetOtherSimDescription(inspectedSim.SimDescription);

            return ltrData.GetName(otherSim, inspectedSim.SimDescription);
        }

        /// <summary>
        /// Both arguments must also implement INameProxy, because the results of the as casts are
        /// used without a null check.
        /// </summary>
        public string GetName(IMiniSimDescription Actor, IMiniSimDescription Target)
        {
            return GetName((Actor as INameProxy).IsFemale, Actor.IsHuman, (Target as INameProxy).IsFemale, Target.IsHuman, Target.Species);
        }

        /// <summary>
        /// When either side is not human, the target's species picks a species key, then the
        /// generic pet key, then the plain key, skipping each that is null or empty. For a human
        /// owner and a female cat target the order is mFemaleCatName, then mFemalePetName, then
        /// mFemaleName. A species outside the four cases leaves the key empty and falls straight to
        /// the pet key. Two humans use the plain key, and ownerIsFemale only selects the gendered
        /// form of the localized string.
        /// </summary>
        public string GetName(bool ownerIsFemale, bool ownerIsHuman, bool targetIsFemale, bool targetIsHuman, CASAgeGenderFlags targetSpecies)
        {
            string keyName = string.Empty;

            if (!ownerIsHuman || !targetIsHuman)
            {
                switch (targetSpecies)
                {
                    case CASAgeGenderFlags.Horse:
                        keyName = (targetIsFemale ? mFemaleHorseName : mMaleHorseName);
                        break;
                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                        keyName = (targetIsFemale ? mFemaleDogName : mMaleDogName);
                        break;
                    case CASAgeGenderFlags.Cat:
                        keyName = (targetIsFemale ? mFemaleCatName : mMaleCatName);
                        break;
                    // Reached when the owner is not human but the target is, so a pet's view of a
                    // human can have its own key.
                    case CASAgeGenderFlags.Human:
                        keyName = (targetIsFemale ? mFemaleHumanName : mMaleHumanName);
                        break;
                }
                if (string.IsNullOrEmpty(keyName))
                {
                    keyName = (targetIsFemale ? mFemalePetName : mMalePetName);
                }
                if (string.IsNullOrEmpty(keyName))
                {
                    keyName = (targetIsFemale ? mFemaleName : mMaleName);
                }
            }
            else
            {
                keyName = (targetIsFemale ? mFemaleName : mMaleName);
            }
            return Localization.LocalizeString(ownerIsFemale, keyName);
        }

        /// <summary>
        /// A non-empty family description replaces the relationship name, unless the target is the
        /// actor's partner, in which case the relationship name is kept.
        /// </summary>
        public string GetRelationshipText(SimDescription Actor, SimDescription Target)
        {
            string answer = GetName(Actor, Target);

            string familialDescription = Actor.GetMyFamilialDescriptionFor(Target);

            if ((familialDescription != "") && (Actor.Partner != Target))
            {
                answer = familialDescription;
            }

            return answer;
        }

        /// <summary>
        /// True only for Enemy and ArchEnemy; every other type returns false.
        /// </summary>
        public bool IsEnemy
        {
            get 
            {
                switch (this.Name)
                {
                    case LongTermRelationshipTypes.Enemy:
                    case LongTermRelationshipTypes.ArchEnemy:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

    public class ActionDataBase
    {
        /// <summary>
        /// Prefix added to the Text and pvt keys read from the XML to form full localization keys.
        /// </summary>
        public const string sLocalizationKey = "Gameplay/Excel/Socializing/Action:";

        /// <summary>
        /// These are passed as defaults when parsing the Misc section's c and r attributes, and are
        /// used outright when that section is missing.
        /// </summary>
        public const int kDefaultNumChances   = 2;
        public const int kDefaultNumRecharges = 2;

        protected string mKey;
        protected string mActionText;
        protected string mActionTextKey;
        protected string mPassiveText;
        protected CommodityTypes mIntendedCommodity;
        protected ActionDataBits mDataBits;
        protected ParentMenuType mParentMenu;
        protected bool mAutonomous;
        protected bool mUserDirectedOnly;
        protected CASAGSAvailabilityFlags mActorAgeAllowed;
        protected CASAGSAvailabilityFlags mTargetAgeAllowed;
        protected string mJazzGraph;
        protected string mAnimationSuite;
        protected string mJigMedatorName;
        protected ProductVersion mJigVersion;
        protected string mStartStanceX;
        protected string mStartStanceY;
        protected string mLoopState;
        protected int mMinNumLoops;
        protected int mMaxNumLoops;
        protected AwarenessLevel mActorFreeOverlayLevel;
        protected AwarenessLevel mTargetFreeOverlayLevel;
        protected JealousyLevel mJealousyLevel;
        protected WorldType[] mAllowedWorldTypes;
        protected ProductVersion mProductVersion;
        protected SpeechAct mSpeechAct;
        protected List<TraitNames> mActorKnowsTargetHasTraitList;
        protected List<TraitNames> mActorTraitsRequired;
        protected List<TraitNames> mActorTraitsRestrict;
        protected List<TraitNames> mActorTraitsRestrictWhenAutonomous;
        protected List<TraitNames> mActorTraitsEncourage;
        protected int mInterestingnessToLookAt;
        protected int mOnlyAvailableEveryNDays;
        protected int mLTRMin;
        protected int mLTRMax;
        protected int mNumChances;
        protected int mNumRecharges;
        protected float mFunMotiveDeltaPerHour;

        /// <summary>
        /// Each member is a single distinct bit from bit 0 to bit 20, so values combine with
        /// bitwise OR; the constructor fills mDataBits from one parsed number.
        /// </summary>
        [Flags]
        public enum ActionDataBits : uint
        {
            None                                  = 0,
            DisallowedIfPregnant                  = (1 << 0),
            IsGroupSocial                         = (1 << 1),
            IsTerminating                         = (1 << 2),
            DisallowWhileCarryingChild            = (1 << 3),
            IsADominantSTCSocial                  = (1 << 4),
            DoesSocialOnlyAppearWhenSTCIsCurrent  = (1 << 5),
            TurnOffLookAtsDuringSocial            = (1 << 6),
            CanUngreetedSimsReceiveThisSocial     = (1 << 7),
            IsAllowedWhileHoldingADrink           = (1 << 8),
            AppearsOnTopLevel                     = (1 << 9),
            ReverseAfterLoop                      = (1 << 10),
            CelebrityImpressCheck                 = (1 << 11),
            FunMotiveExit                         = (1 << 12),
            ForceCreateJig                        = (1 << 13),
            SocialCanBeDoneToMounedHorse          = (1 << 14),
            DisallowAutonomousWhileSunburnt       = (1 << 15),
            AllowPetToInitiate                    = (1 << 16),
            AllowInteractionWithSimOnHorse        = (1 << 17),  
            DisallowWhileCarryingMinorPet         = (1 << 18),
            IsAllowedWhileCarryingUmbrella        = (1 << 19),
            IsAllowedWhileScubaDiving             = (1 << 20)
        }

        public enum ParentMenuType : short
        {
            None,
            GiveLove,
            Play,
            Mean,
            Care,
            Skills,
            Reinforcement,
            Saddle,
            SocialGroupNerd,
            SocialGroupSocialite,
            SocialGroupRebel,
            PlantSim,
            Special,
            UniversityDare,
            UniversityRomance,
            UniversityInfluence,
            UniversityPhone,
            UniversityAcademics,
            Roommates,
            ServoBot,
            InstructBot,
            TimeTraveler,
            // The social sits in the base social menu, under no parent menu.
            ParentMenu_BaseSocial = None
        }

        #region Public Properties

        public string Key
        {
            get
            {
                return mKey;
            }
        }

        public string ActionTextKey
        {
            get
            {
                return mActionTextKey;
            }
        }

        public string ActionText
        {
            get
            {
                return mActionText;
            }
        }

        public string PassiveText
        {
            get
            {
                return mPassiveText;
            }
        }

        public CommodityTypes IntendedCommodityString
        {
            get
            {
                return mIntendedCommodity;
            }
        }

        public ActionDataBits DataBits
        {
            get
            {
                return mDataBits;
            }
        }

        public ParentMenuType ParentMenu
        {
            get
            {
                return mParentMenu;
            }
        }

        public bool Autonomous
        {
            get
            {
                return mAutonomous;
            }
        }

        public bool UserDirectedOnly
        {
            get
            {
                return mUserDirectedOnly;
            }
        }

        public CASAGSAvailabilityFlags ActorAgeSpeciesAllowed
        {
            get
            {
                return mActorAgeAllowed;
            }
        }

        public CASAGSAvailabilityFlags TargetAgeSpeciesAllowed
        {
            get
            {
                return mTargetAgeAllowed;
            }
        }

        public string JazzGraph
        {
            get
            {
                return mJazzGraph;
            }
        }
        public string AnimationSuite
        {
            get
            {
                return mAnimationSuite;
            }
        }

        public string StartStanceX
        {
            get
            {
                return mStartStanceX;
            }
        }

        public string StartStanceY
        {
            get
            {
                return mStartStanceY;
            }
        }

        public string LoopState
        {
            get
            {
                return mLoopState;
            }
        }

        public int MinNumLoops
        {
            get
            {
                return mMinNumLoops;
            }
        }

        public int MaxNumLoops
        {
            get
            {
                return mMaxNumLoops;
            }
        }

        public string JigMedatorName
        {
            get
            {
                return mJigMedatorName;
            }
        }

        public ProductVersion JigDataVersion
        {
            get
            {
                return mJigVersion;
            }
        }

        public AwarenessLevel ActorFreeOverlayLevel
        {
            get
            {
                return mActorFreeOverlayLevel;
            }
        }

        public AwarenessLevel TargetFreeOverlayLevel
        {
            get
            {
                return mTargetFreeOverlayLevel;
            }
        }

        public JealousyLevel JealousyLevel
        {
            get
            {
                return mJealousyLevel;
            }
        }

        public WorldType[] AllowedWorldTypes
        {
            get
            {
                return mAllowedWorldTypes;
            }
        }

        public ProductVersion ProductVersion
        {
            get
            {
                return mProductVersion;
            }
        }

        public SpeechAct SpeechAct
        {
            get
            {
                return mSpeechAct;
            }
        }

        public List<TraitNames> ActorKnowsTargetHasTraitList
        {
            get
            {
                return mActorKnowsTargetHasTraitList;
            }
        }

        public List<TraitNames> ActorTraitsRequired
        {
            get
            {
                return mActorTraitsRequired;
            }
        }

        public List<TraitNames> ActorTraitsRestrict
        {
            get
            {
                return mActorTraitsRestrict;
            }
        }

        public List<TraitNames> ActorTraitsRestrictWhenAutonomous
        {
            get
            {
                return mActorTraitsRestrictWhenAutonomous;
            }
        }

        public List<TraitNames> ActorTraitsEncourage
        {
            get
            {
                return mActorTraitsEncourage;
            }
        }

        public int InterestingnessToLookAt
        {
            get
            {
                return mInterestingnessToLookAt;
            }
        }

        public int OnlyAvailableEveryNDays
        {
            get
            {
                return mOnlyAvailableEveryNDays;
            }
        }

        public int LTRMin
        {
            get
            {
                return mLTRMin;
            }
        }

        public int LTRMax
        {
            get
            {
                return mLTRMax;
            }
        }

        public int NumChances
        {
            get
            {
                return mNumChances;
            }
        }

        public int NumRecharges
        {
            get
            {
                return mNumRecharges;
            }
        }

        public float FunMotiveDeltaPerHour
        {
            get
            {
                return mFunMotiveDeltaPerHour;
            }
        }

        #endregion

        /// <summary>
        /// Leaves every field at its type default, including a null key and null trait lists.
        /// </summary>
        public ActionDataBase()
        {
        }

        /// <summary>
        /// Sets only the key; every parsed field keeps its type default.
        /// </summary>
        public ActionDataBase(string actionKey)
        {
            mKey = actionKey;
        }

        /// <summary>
        /// Reads each section from the table by tag name and uses only the first element of each.
        /// Text, AD, AA, AGE and Graph are read with no count check, so each must have at least one
        /// element. Every other section is optional and falls back to defaults.
        /// </summary>
        public ActionDataBase(string actionKey, CommodityTypes intendedCom, XmlElementLookup table) : this(actionKey)
        {
            mIntendedCommodity = intendedCom;

            List<System.Xml.XmlElement> nodes = table["Text"];
            var element = nodes[0] as System.Xml.XmlElement;
            string value = element.GetAttribute("key");
            // Without a key, mActionText and mActionTextKey stay null. mActionText carries the
            // table prefix, while mActionTextKey keeps the bare key.
            if (!string.IsNullOrEmpty(value))
            {
                mActionText = sLocalizationKey + value;
                mActionTextKey = value;
            }
            value = element.GetAttribute("pvt");
            if (!string.IsNullOrEmpty(value))
            {
                mPassiveText = sLocalizationKey + value;
            }

            // A missing SA section, or a key that does not parse, ends with SpeechAct.None.
            nodes = table["SA"];
            if (nodes.Count > 0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("key");
                ParserFunctions.TryParseEnum<SpeechAct>(value, out mSpeechAct, SpeechAct.None);
            }
            else
            {
                mSpeechAct = SpeechAct.None;
            }

            nodes = table["AD"];
            element = nodes[0] as System.Xml.XmlElement;
            value = element.GetAttribute("val");
            if (!string.IsNullOrEmpty(value))
            {
                // The parsed number is cast straight to the flags, so a value of 5 sets
                // DisallowedIfPregnant and IsTerminating; an empty attribute gives None.
                mDataBits = (ActionDataBits)ParserFunctions.ParseHex(value);
            }
            else
            {
                mDataBits = ActionDataBits.None;
            }

            nodes = table["FOL"];
            if (nodes.Count > 0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("x");
                // Engaged is the parse fallback for both sims, yet a missing FOL section gives the
                // actor Awake and the target Engaged.
                ParserFunctions.TryParseEnum<AwarenessLevel>(value, out mActorFreeOverlayLevel, AwarenessLevel.Engaged);
                value = element.GetAttribute("y");
                ParserFunctions.TryParseEnum<AwarenessLevel>(value, out mTargetFreeOverlayLevel, AwarenessLevel.Engaged);
            }
            else
            {
                mActorFreeOverlayLevel = AwarenessLevel.Awake;
                mTargetFreeOverlayLevel = AwarenessLevel.Engaged;
            }

            nodes = table["Misc"];
            if (nodes.Count > 0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                // Chances and recharges default to 2 each, look-at interest to 0 and jealousy to
                // None. These serve both as parse defaults and as the values used when Misc is
                // missing.
                mNumRecharges = ParserFunctions.ParseInt(element.GetAttribute("r"), kDefaultNumRecharges);
                value = element.GetAttribute("c");
                mNumChances = ParserFunctions.ParseInt(element.GetAttribute("c"), kDefaultNumChances);
                mInterestingnessToLookAt = ParserFunctions.ParseInt(element.GetAttribute("ITLA"), 0);
                value = element.GetAttribute("JL");
                ParserFunctions.TryParseEnum<JealousyLevel>(value, out mJealousyLevel, JealousyLevel.None);
            }
            else
            {
                mNumChances = kDefaultNumChances;
                mNumRecharges = kDefaultNumRecharges;
                mInterestingnessToLookAt = 0;
                mJealousyLevel = JealousyLevel.None;
            }

            nodes = table["AA"];
            element = nodes[0] as System.Xml.XmlElement;
            mOnlyAvailableEveryNDays = ParserFunctions.ParseInt(element.GetAttribute("oaend"), 0);

            nodes = table["ALTR"];
            if (nodes.Count > 0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                // The allowed relationship range defaults to the full span from -100 to 100, both
                // as parse defaults and when ALTR is missing.
                mLTRMin = ParserFunctions.ParseInt(element.GetAttribute("min"), -100);
                mLTRMax = ParserFunctions.ParseInt(element.GetAttribute("max"), 100);
            }
            else
            {
                mLTRMin = -100;
                mLTRMax = 100;
            }

            nodes = table["AGE"];
            element = nodes[0] as System.Xml.XmlElement;
            // The x attribute holds the actor's allowed ages and species and y holds the target's;
            // each is parsed and cast to the availability flags.
            mActorAgeAllowed = (CASAGSAvailabilityFlags)ParserFunctions.ParseAllowableAgeSpecies(element.GetAttribute("x"));
            mTargetAgeAllowed = (CASAGSAvailabilityFlags)ParserFunctions.ParseAllowableAgeSpecies(element.GetAttribute("y"));

            nodes = table["AWT"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                List<WorldType> list;
                // mAllowedWorldTypes stays null both when AWT is missing and when its list fails
                // to parse, so readers must allow for null.
                if(ParserFunctions.TryParseCommaSeparatedList<WorldType>(element.GetAttribute("val"), out list, WorldType.Undefined))
                {
                    mAllowedWorldTypes = list.ToArray();
                }
            }
            else
            {
                mAllowedWorldTypes = null;
            }

            nodes = table["Available"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                // An absent attribute yields an empty string, which bool.Parse rejects with a
                // FormatException. So when this section exists, both auto and udo must read true
                // or false. A missing section makes the social autonomous and not
                // user-directed-only.
                mAutonomous = bool.Parse(element.GetAttribute("auto"));
                mUserDirectedOnly = bool.Parse(element.GetAttribute("udo"));
            }
            else
            {
                mAutonomous = true;
                mUserDirectedOnly = false;
            }

            nodes = table["ParMen"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                // A missing or unparsable key leaves the social in the base social menu.
                ParserFunctions.TryParseEnum<ActionDataBase.ParentMenuType>(element.GetAttribute("key"), out mParentMenu, ActionDataBase.ParentMenuType.None);
            }
            else
            {
                mParentMenu = ActionDataBase.ParentMenuType.None;
            }

            // Each trait list stays null when its section is missing, so the matching property
            // returns null rather than an empty list.
            nodes = table["AKTT"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("val");
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(value, out mActorKnowsTargetHasTraitList, TraitNames.Unknown);
            }
            nodes = table["ATE"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("val");
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(value, out mActorTraitsEncourage, TraitNames.Unknown);
            }
            nodes = table["ATREQ"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("val");
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(value, out mActorTraitsRequired, TraitNames.Unknown);
            }
            nodes = table["ATR"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("val");
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(value, out mActorTraitsRestrict, TraitNames.Unknown);
            }
            nodes = table["ATRA"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                value = element.GetAttribute("val");
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(value, out mActorTraitsRestrictWhenAutonomous, TraitNames.Unknown);
            }

            nodes = table["Graph"];
            element = nodes[0] as System.Xml.XmlElement;
            mJazzGraph = element.GetAttribute("val");
            mAnimationSuite = element.GetAttribute("suite");
            value = element.GetAttribute("data");
            // Both the graph data version here and the jig version below fall back to BaseGame.
            ParserFunctions.TryParseEnum<ProductVersion>(value, out mProductVersion, ProductVersion.BaseGame);
            mStartStanceX = element.GetAttribute("x");
            mStartStanceY = element.GetAttribute("y");
            // Empty or absent stance attributes become "Neutral" for both actor and target.
            if (string.IsNullOrEmpty(mStartStanceX))
            {
                mStartStanceX = "Neutral";
            }
            if (string.IsNullOrEmpty(mStartStanceY))
            {
                mStartStanceY = "Neutral";
            }
            mJigMedatorName = element.GetAttribute("jigM");
            value = element.GetAttribute("jigData");
            ParserFunctions.TryParseEnum<ProductVersion>(value, out mJigVersion, ProductVersion.BaseGame);

            // Without an LS section there is no loop state: the name is empty, and the loop counts
            // and fun change are zero.
            nodes = table["LS"];
            if (nodes.Count>0)
            {
                element = nodes[0] as System.Xml.XmlElement;
                mLoopState = element.GetAttribute("state");
                mMinNumLoops = ParserFunctions.ParseInt(element.GetAttribute("min"), 0);
                mMaxNumLoops = ParserFunctions.ParseInt(element.GetAttribute("max"), 0);
                mFunMotiveDeltaPerHour = ParserFunctions.ParseFloat(element.GetAttribute("fun"), 0f);
            }
            else
            {
                mLoopState = string.Empty;
                mMinNumLoops = 0;
                mMaxNumLoops = 0;
                mFunMotiveDeltaPerHour = 0f;
            }
        }
    }
}
