/*
 * Holds the left-hand side, the condition set, of social rules, and registers every rule it builds
 * in static tables keyed by action key and, for general rules keyed "GR", also by general
 * commodity. ParseXML reads each row of the "GR" table and turns its columns into conditions: a
 * leading '~' on a string marks it negated, and -1, 0 or 1 in an integer column means false,
 * either, or true. Each constructor gives the rule a per-key index, scores its specificity and
 * registers it through AddLhs. Once all rows are loaded, every list is sorted so that the most
 * specific rule comes first, and the lookup methods then read these tables. The classification
 * methods compare the intended commodity with the effect commodity.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.UI.Controller;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.Socializing
{
    public class SocialRuleLHS : SocialRuleLHSBase
    {

        /// <summary>
        /// For rows keyed "GR", the commodity read from column "GC"; action rows get Undefined. The
        /// XmlElement constructor never assigns it, so there it keeps its default value.
        /// </summary>
        public readonly CommodityTypes GeneralCommodity;
        /// <summary>
        /// Public method of SocialTest named by the row's "Proc" column or the element's "ProcTest"
        /// attribute. It is null when no name is given or when Type.GetMethod finds no public
        /// method by that name.
        /// </summary>
        public readonly MethodInfo ProceduralPrecondition;
        /// <summary>
        /// Key that marks a general rule; AddLhs, IntendedCommodity and Specificity compare keys
        /// against it.
        /// </summary>
        public static string GeneralRule = "GR";

        /// <summary>
        /// Next index to hand out for each key; read and advanced by UpdateIndex.
        /// </summary>
        private static Dictionary<string, int> sIndices = new Dictionary<string, int>();
        /// <summary>
        /// General rules only, grouped by their general commodity. Each list is also present under
        /// "GR" in sDictionary.
        /// </summary>
        private static Dictionary<CommodityTypes, List<SocialRuleLHS>> sGeneralRules = new Dictionary<CommodityTypes, List<SocialRuleLHS>>();
        /// <summary>
        /// Every rule grouped by key, general rules included. ParseXML sorts each list by
        /// descending specificity.
        /// </summary>
        private static Dictionary<string, List<SocialRuleLHS>> sDictionary = new Dictionary<string, List<SocialRuleLHS>>();

        /// <summary>
        /// Applies a three-state condition to a boolean result. True returns test unchanged, False
        /// inverts it, and EitherTrueOrFalse or any other value returns test unchanged. For
        /// example, (False, true) gives false.
        /// </summary>
        public static bool Test(MaybeBool condition, bool test)
        {
            if (condition == MaybeBool.True)
            {
                return test;
            }
            else if (condition == MaybeBool.False)
            {
                return (test == false);
            }
            return test;
        }

        #region Accessors

        /// <summary>
        /// Returns the rule at position index in the key's list, which after ParseXML is ordered
        /// most specific first. It returns null when the key is unknown or index is at or past the
        /// end. The index must not be negative.
        /// </summary>
        public static SocialRuleLHS Get(string key, int index)
        {
            List<SocialRuleLHS> rules;
            if (sDictionary.TryGetValue(key, out rules))
            {
                if (rules.Count > index)
                {
                    return rules[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Scans in list order, so after sorting it returns the most specific rule under key whose
        /// effect commodity equals outputCommodity. It returns null when the key or a match is
        /// missing.
        /// </summary>
        public static SocialRuleLHS Get(string key, CommodityTypes outputCommodity)
        {
            List<SocialRuleLHS> rules;
            if (sDictionary.TryGetValue(key, out rules))
            {
                foreach (SocialRuleLHS rule in rules)
                {
                    if (rule.STEffectCommodity == outputCommodity)
                    {
                        return rule;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the other Get overloads, a miss creates and stores an empty list. A lookup of an
        /// unknown key therefore leaves an entry in sDictionary, and the caller always gets the
        /// live list.
        /// </summary>
        public static List<SocialRuleLHS> Get(string key)
        {
            List<SocialRuleLHS> rules;
            if (!sDictionary.TryGetValue(key, out rules))
            {
                rules = new List<SocialRuleLHS>();
                sDictionary.Add(key, rules);
            }
            return rules;
        }

        /// <summary>
        /// As with Get(key), a miss adds an empty list for the commodity and returns that stored
        /// list.
        /// </summary>
        public static List<SocialRuleLHS> GeneralRules(CommodityTypes commodity)
        {
            List<SocialRuleLHS> rules;
            if (!sGeneralRules.TryGetValue(commodity, out rules))
            {
                rules = new List<SocialRuleLHS>();
                sGeneralRules.Add(commodity, rules);
            }
            return rules;
        }

        #endregion

        #region XML

        /// <summary>
        /// Parses social data and loads it into the SocialRuleLHS database.
        /// </summary>
        /// <param name="socialData">The XML data containing social association data.</param>
        public static void ParseXML(XmlDbData socialData)
        {
            // Only the "GR" table is read. Its rows hold both general rules and action-keyed
            // rules, told apart by the Key column. If the table is absent, nothing loads and no
            // sorting runs.
            XmlDbTable leftSide = socialData.Tables["GR"];
            if (leftSide == null)
            {
                return;
            }

            foreach (XmlDbRow row in leftSide.Rows)
            {
                string key = row.GetString("Key");
                CommodityTypes generalCommodity = CommodityTypes.Undefined;
                // General rows take their commodity from "GC". Any other key must name an action
                // known to ActionData, or the row is skipped before anything is built.
                if (key == "GR")
                {
                    generalCommodity = Relationship.GetCommodityEnumValue(row.GetString("GC"));
                }
                else
                {
                    // Ignore unknown keys.
                    ActionData ad = ActionData.Get(key);
                    if (ad == null)
                    {
                        continue;
                    }
                }

                // basic right side data, always defined
                int thirdParty = row.GetInt("ThP");
                int sTCommodityPositive = row.GetInt("STCPos");

                Pair<CommodityTypes, bool> sTCommodity;
                string commodity = row.GetString("STCom");
                // A leading '~' makes the pair (value, false), a negated condition. Otherwise the
                // whole string is looked up and paired with true. The same pattern is used for the
                // context and the long-term relationship below.
                if (commodity.Length > 0 && commodity[0] == '~')
                {
                    CommodityTypes negatedCommodity = Relationship.GetCommodityEnumValue(commodity.Substring(1));
                    sTCommodity = new Pair<CommodityTypes, bool>(negatedCommodity, false);
                }
                else
                {
                    CommodityTypes nonNegatedCommodity = Relationship.GetCommodityEnumValue(commodity);
                    sTCommodity = new Pair<CommodityTypes, bool>(nonNegatedCommodity, true);
                }

                Pair<ShortTermContextTypes, bool> sTContext;
                string contextString = row.GetString("STContext");
                if (contextString.Length > 0 && contextString[0] == '~')
                {
                    ShortTermContextTypes negatedContext = Relationship.GetStcEnumValue(contextString.Substring(1));
                    sTContext = new Pair<ShortTermContextTypes, bool>(negatedContext, false);
                }
                else
                {
                    ShortTermContextTypes nonNegatedContext = Relationship.GetStcEnumValue(contextString);
                    sTContext = new Pair<ShortTermContextTypes, bool>(nonNegatedContext, true);
                }

                // LHS constructor has defaults that denote "not tested"
                SpeechAct speechAct = SpeechAct.None;
                // Specificity and ToString treat a mood of -101 as no mood condition.
                int tm = row.GetInt("Mood");

                // get lhs-only values after we know we're reading something
                Pair<LongTermRelationshipTypes, bool> ltRelationship = new Pair<LongTermRelationshipTypes, bool>();
                string relationship = row.GetString("LTRelationship");
                if (relationship.Length > 0 && relationship[0] == '~')
                {
                    LongTermRelationshipTypes negatedRelationship = Relationship.GetLtrEnumValue(relationship.Substring(1));
                    ltRelationship = new Pair<LongTermRelationshipTypes, bool>(negatedRelationship, false);
                }
                else
                {
                    LongTermRelationshipTypes nonNegatedRelationship = Relationship.GetLtrEnumValue(relationship);
                    ltRelationship = new Pair<LongTermRelationshipTypes, bool>(nonNegatedRelationship, true);
                }

                // Specificity and ToString treat -100 and 100 as the untested full range of the
                // relationship bounds.
                int rmin = row.GetInt("LTRMin");
                int rmax = row.GetInt("LTRMax");

                string actorTraits = row.GetString("AcTr");
                string traits = row.GetString("TaTr");

                // get skill things
                string skill = row.GetString("Skill");
                int level = row.GetInt("SkillLevel");
                bool skillThresholdAbove = true;
                // A '~' prefix clears skillThresholdAbove and is stripped here, so the constructor
                // parses only the bare skill name.
                if (skill.Length > 0 && skill[0] == '~')
                {
                    skillThresholdAbove = false;
                    skill = skill.Substring(1);
                }

                // Get the effectiveness values
                string actorIncreasedEffectiveness = row.GetString("AIE");
                string actorReducedEffectiveness = row.GetString("ARE");
                string targetIncreasedEffectiveness = row.GetString("TIE");
                string targetReducedEffectiveness = row.GetString("TRE");

                string procFunction = row.GetString("Proc");

                // Each tri-state column goes through ParseInt: -1 becomes False, 1 becomes True,
                // and anything else becomes EitherTrueOrFalse.
                MaybeBool partner = ParseInt(row.GetInt("Partner"));

                MaybeBool repetition = ParseInt(row.GetInt("Repetition"));

                MaybeBool wrongGender = ParseInt(row.GetInt("WrongGender"));

                // GSAvailability
                CASAGSAvailabilityFlags actorAgeGender = 0;
                if (!String.IsNullOrEmpty(row.GetString("ActorAge")))
                {
                    CASAgeGenderFlags availablity = Sims3.Gameplay.Utilities.ParserFunctions.ParseAllowableAges(row, "ActorAge");
                    actorAgeGender = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(availablity);
                }

                CASAGSAvailabilityFlags targetAgeGender = 0;
                if (!String.IsNullOrEmpty(row.GetString("TargetAge")))
                {
                    CASAgeGenderFlags availablity = Sims3.Gameplay.Utilities.ParserFunctions.ParseAllowableAges(row, "TargetAge");
                    targetAgeGender = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(availablity);
                }

                MaybeBool targetBetrayed = ParseInt(row.GetInt("TargetBetrayed"));

                // Becomes the specificity override. A nonzero value replaces the computed score;
                // zero lets the constructor compute one.
                float specificity = row.GetFloat("Spec");

                CommodityTypes resultCom = Relationship.GetCommodityEnumValue(row.GetString("Result"));

                int ltrOverride = 0;
                ltrOverride = row.GetInt("LTROverride");

                SpeechAct tempSpeech = SpeechAct.None;
                // ParserFunctions.TryParseEnum is given SpeechAct.None as its fallback. None is
                // the value that Specificity and ToString skip.
                Sims3.Gameplay.Utilities.ParserFunctions.TryParseEnum<SpeechAct>(row.GetString("SpAct"), out tempSpeech, SpeechAct.None);
                speechAct = tempSpeech;

                // The new instance is not kept in a local, because the constructor registers
                // itself in the static tables through AddLhs.
                new SocialRuleLHS(key, generalCommodity, speechAct, thirdParty, sTCommodityPositive, sTCommodity, sTContext,
                    tm, ltRelationship, rmin, rmax, actorTraits, traits, skill, level, skillThresholdAbove,
                    actorIncreasedEffectiveness, actorReducedEffectiveness, targetIncreasedEffectiveness,
                    targetReducedEffectiveness,
                    procFunction, partner, wrongGender, repetition, actorAgeGender, targetAgeGender, targetBetrayed,
                    specificity, resultCom, ltrOverride);
            }
            // Sorting happens only after every row is built, so list positions reflect
            // specificity. The mIndex values set by UpdateIndex still record load order and no
            // longer match list positions.
            foreach (List<SocialRuleLHS> cous in sGeneralRules.Values)
            {
                cous.Sort(SortSocialRules);
            }
            foreach (List<SocialRuleLHS> reacts in sDictionary.Values)
            {
                reacts.Sort(SortSocialRules);
            }
        }

        /// <summary>
        /// Orders by descending SpecificityOverride, so a rule scoring 12.5 comes before one
        /// scoring 3. Equal scores return 0, and because List.Sort is not stable, ties keep no
        /// fixed order.
        /// </summary>
        private static int SortSocialRules(SocialRuleLHS a, SocialRuleLHS b)
        {
            if (a.SpecificityOverride > b.SpecificityOverride)
            {
                return -1;
            }

            if (b.SpecificityOverride > a.SpecificityOverride)
            {
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// The default branch and case 0 both give EitherTrueOrFalse, the untested state, so only
        /// exactly 1 or -1 set a condition.
        /// </summary>
        private static MaybeBool ParseInt(int x)
        {
            switch (x)
            {
                default:
                    return MaybeBool.EitherTrueOrFalse;
                case 0:
                    return MaybeBool.EitherTrueOrFalse;
                case 1:
                    return MaybeBool.True;
                case -1:
                    return MaybeBool.False;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// This constructor gets used for actions.  They have no data on the left hand
        /// side, but, they do have a key, and intended commodity, speech act and proc test.
        /// The actionIntentionCommodity is the intended outcome of the social action.
        /// </summary>
        /// <param name="intendedCommodity">For a GeneralRule the commodity type, for all others this will be Commodity.None.</param>
        public SocialRuleLHS(string key, CommodityTypes intendedCommodity, XmlElement element)
            : base(key, element)
        {
            // XmlElement.GetAttribute returns an empty string when the attribute is missing, which
            // leaves no procedural test.
            string procTest = element.GetAttribute("ProcTest");
            if (procTest != "")
            {
                Type t = typeof(SocialTest);
                MethodInfo m = t.GetMethod(procTest);
                ProceduralPrecondition = m;
            }
            else
            {
                ProceduralPrecondition = null;
            }

            // Order matters here: the index is assigned first, then the score is computed, then
            // AddLhs registers the rule in the static tables.
            UpdateIndex(key);
            // Specificity returns the existing override when it is nonzero, otherwise a score
            // computed from the current fields. Storing the result means later Specificity calls
            // return it directly.
            mSpecificityOverride = Specificity();
            AddLhs(key, intendedCommodity);
        }

        /// <summary>
        /// This constructor is used by the XML and accepts all of LHS
        /// </summary>
        public SocialRuleLHS(string key, CommodityTypes generalCommodity,
                    SpeechAct speechAct, int thirdParty, int sTCommodityPositive,
                    Pair<CommodityTypes, bool> sTCommodity, Pair<ShortTermContextTypes, bool> sTContext,
                    int targetMood, Pair<LongTermRelationshipTypes, bool> ltRelationship, int ltrMin, int ltrMax,
                    string actorTraits, string traits,
                    string skill, int skillLevel, bool skillThresholdAbove, string actorIncreasedEffectiveness, string actorReducedEffectiveness, string targetIncreasedEffectiveness, string targetReducedEffectiveness,
                    string proceduralPrecondition, MaybeBool partner, MaybeBool wrongGenderPreference, MaybeBool repetition,
                    CASAGSAvailabilityFlags actorAgeSpeciesRestrictions, CASAGSAvailabilityFlags targetAgeSpeciesRestrictions, MaybeBool targetBetrayed,
                     float specificityOverride, CommodityTypes sTEffectCommodity, int ltrOverride)
            : base(key)
        {
            //////////////////
            // UP-KEEP INFO //
            //////////////////
            UpdateIndex(key);
            // GeneralCommodity is readonly and can only be set here or in the other constructor.
            GeneralCommodity = generalCommodity;
            mSpeechAct = speechAct;
            mThirdParty = thirdParty;
            mSTCommodityPositive = sTCommodityPositive;
            mSTCommodity = sTCommodity;
            mSTContext = sTContext;
            mTargetMood = targetMood;
            mLTRelationship = ltRelationship;
            mLTRMin = ltrMin;
            mLTRMax = ltrMax;

            // Trait strings are comma-separated lists in which '~' marks a negated entry. A failed
            // parse or an empty list leaves the field unassigned, and Specificity and ToString
            // both check it for null.
            List<Pair<TraitNames, bool>> actorTraitList;
            if (ParserFunctions.TryParseCommaSeparatedListContainingNegations<TraitNames>(actorTraits, out actorTraitList, TraitNames.Unknown) && actorTraitList.Count > 0)
            {
                mActorTraits = actorTraitList;
            }
            List<Pair<TraitNames, bool>> targetTraitList;
            if (ParserFunctions.TryParseCommaSeparatedListContainingNegations<TraitNames>(traits, out targetTraitList, TraitNames.Unknown) && targetTraitList.Count > 0)
            {
                mTargetTraits = targetTraitList;
            }
            // An empty skill leaves mSkill unassigned; otherwise the name is parsed with
            // SkillNames.None as the fallback.
            if (!String.IsNullOrEmpty(skill))
            {
                ParserFunctions.TryParseEnum<SkillNames>(skill, out mSkill, SkillNames.None);
            }
            mSkillLevel = skillLevel;
            mSkillThresholdAbove = skillThresholdAbove;
            // Each effectiveness string follows the same rule: an empty or null string sets None,
            // and any other string is parsed with None as the fallback. Specificity adds weight
            // only for values other than None.
            if (actorIncreasedEffectiveness != null && actorIncreasedEffectiveness != "")
            {
                if (!ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(actorIncreasedEffectiveness, out mActorIncreasedEffectiveness, SocialManager.SocialEffectiveness.None))
                {
                }
            }
            else
            {
                mActorIncreasedEffectiveness = SocialManager.SocialEffectiveness.None;
            }

            if (actorReducedEffectiveness != null && actorReducedEffectiveness != "")
            {
                if (!ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(actorReducedEffectiveness, out mActorReducedEffectiveness, SocialManager.SocialEffectiveness.None))
                {
                }
            }
            else
            {
                mActorReducedEffectiveness = SocialManager.SocialEffectiveness.None;
            }

            if (targetIncreasedEffectiveness != null && targetIncreasedEffectiveness != "")
            {
                if (!ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(targetIncreasedEffectiveness, out mTargetIncreasedEffectiveness, SocialManager.SocialEffectiveness.None))
                {
                }
            }
            else
            {
                mTargetIncreasedEffectiveness = SocialManager.SocialEffectiveness.None;
            }

            if (targetReducedEffectiveness != null && targetReducedEffectiveness != "")
            {
                if (!ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(targetReducedEffectiveness, out mTargetReducedEffectiveness, SocialManager.SocialEffectiveness.None))
                {
                }
            }
            else
            {
                mTargetReducedEffectiveness = SocialManager.SocialEffectiveness.None;
            }
            // Resolves the procedural test in the same way as the element constructor, by public
            // method name on SocialTest.
            if (proceduralPrecondition != "")
            {
                Type t = typeof(SocialTest);
                MethodInfo m = t.GetMethod(proceduralPrecondition);
                ProceduralPrecondition = m;
            }
            else
            {
                ProceduralPrecondition = null;
            }
            mPartner = partner;
            mWrongGenderPreference = wrongGenderPreference;
            mRepetition = repetition;
            mActorAgeRestrictions = actorAgeSpeciesRestrictions;
            mTargetAgeRestrictions = targetAgeSpeciesRestrictions;
            mTargetBetrayed = targetBetrayed;
            // The row's spec is stored first so that Specificity returns it when it is nonzero.
            // When it is zero, the computed score replaces it in the field on the next step.
            mSpecificityOverride = specificityOverride;
            mSTEffectCommodity = sTEffectCommodity;
            mLTROverride = ltrOverride;

            mSpecificityOverride = Specificity();
            AddLhs(key, generalCommodity);
        }

        private void SetEffectiveness(string actorIncreasedEffectiveness, string actorReducedEffectiveness, string targetIncreasedEffectiveness, string targetReducedEffectiveness) 
        {
        }

        /// <summary>
        /// The first rule for a key gets index 0 and sets the counter to 1. Each later rule takes
        /// the stored counter as its index, and the counter is then set one past Index.
        /// </summary>
        private void UpdateIndex(string key)
        {
            if (!sIndices.ContainsKey(key))
            {
                mIndex = 0;
                sIndices[key] = 1;
            }
            else
            {
                mIndex = sIndices[key];
                sIndices[key] = Index + 1;
            }
        }

        /// <summary>
        /// General rules go into their commodity list and also into the "GR" list in sDictionary.
        /// Every other rule goes only into its key's list. Lists are created on first use.
        /// </summary>
        private void AddLhs(string key, CommodityTypes generalCommodity)
        {
            List<SocialRuleLHS> left;
            if (key == GeneralRule)
            {
                if (!sGeneralRules.TryGetValue(generalCommodity, out left))
                {
                    sGeneralRules[generalCommodity] = new List<SocialRuleLHS>();
                }
                sGeneralRules[generalCommodity].Add(this);
            }
            if (!sDictionary.TryGetValue(key, out left))
            {
                sDictionary[key] = new List<SocialRuleLHS>();
            }
            sDictionary[key].Add(this);
        }

        #endregion

        #region Accessors
        /// <summary>
        /// The general commodity for general rules, otherwise the intended commodity of the action.
        /// </summary>
        public CommodityTypes IntendedCommodity
        {
            get
            {
                // General rules carry their own commodity. Action rules defer to ActionData for
                // their key.
                if (Key == GeneralRule)
                {
                    return GeneralCommodity;
                }
                else
                {
                    return ActionData.IntendedCommodity(Key);
                }
            }
        }

        /// <summary>
        /// Right Side Positive(+, 0) or Negative(-)
        /// </summary>
        public bool IsSocialAccepted()
        {
            // With a Neutral intent, the rule is accepted exactly when the effect is positive.
            // Otherwise it is accepted when the intent is not positive, whatever the effect, or
            // when the effect is positive and not Neutral. So a positive intent with a Neutral
            // effect is not accepted.
            if (IntendedCommodity == CommodityTypes.Neutral)
            {
                return CommodityData.IsPositive(STEffectCommodity);
            }
            else
            {
                return (!CommodityData.IsPositive(IntendedCommodity) || 
                    (STEffectCommodity != CommodityTypes.Neutral && CommodityData.IsPositive(STEffectCommodity)));
            }
        }

        /// <summary>
        /// These is the +, helpful case, actress intends positive, creates positive.
        /// </summary>
        public bool IsActionIntentionallyPositive()
        {
            // True only when both the intended commodity and the effect commodity are positive.
            bool flag = CommodityData.IsPositive(IntendedCommodity);
            bool rhs = CommodityData.IsPositive(STEffectCommodity);

            if (flag)
            {
                return rhs;
            }
            return false;
        }

        /// <summary>
        /// Intended to be positive, accidentally negative
        /// </summary>
        public bool IsActionUnintentionallyNegative()
        {
            // True when the intent is positive but the effect is not.
            bool flag = CommodityData.IsPositive(IntendedCommodity);
            bool flag2 = CommodityData.IsPositive(STEffectCommodity);
            return (flag && !flag2);
        }

        /// <summary>
        /// intended bad act and created bad act -   evil case
        /// </summary>
        public bool IsActionIntentionallyNegative()
        {
            // True when neither the intent nor the effect is positive.
            bool flag = CommodityData.IsPositive(IntendedCommodity);
            bool flag2 = CommodityData.IsPositive(STEffectCommodity);
            return (!flag && !flag2);
        }

        /// <summary>
        /// A rule with no conditions scores 1.0, or 0.9 under "GR", so it counts as default. A
        /// nonzero override of 1 or less also counts as default, because Specificity returns it as
        /// is.
        /// </summary>
        public bool IsDefault()
        {
            return (Specificity() <= 1f);
        }

        /// <summary>
        /// Adds target-dependent bonuses to the stored score without saving them. FeelingFestive
        /// adds 10. For Amorous general rules, LoinsBurning adds 10, or else LoinsFreezing
        /// subtracts 10. A score of 9.4 with a festive, burning target gives 29.4. targetSim must
        /// not be null.
        /// </summary>
        public float GetSimSpecificSpecificity(Sim targetSim)
        {
            float spec = Specificity();

            if (targetSim.BuffManager.HasElement(BuffNames.FeelingFestive))
            {
                spec += 10;
            }

            if (this.GeneralCommodity == CommodityTypes.Amorous)
            {
                if (targetSim.BuffManager.HasElement(BuffNames.LoinsBurning))
                {
                    spec += 10;
                }
                else if (targetSim.BuffManager.HasElement(BuffNames.LoinsFreezing))
                {
                    spec -= 10;
                }
            }

            return spec;
        }

        /// <summary>
        /// Measure of input specificity.  LHS more likely to match than zero.
        /// </summary>
        public float Specificity()
        {
            // A nonzero override short-circuits the calculation. Once a constructor has stored a
            // nonzero result here, later calls return it and do not recheck the holiday bonus
            // below.
            if (SpecificityOverride != 0)
            {
                return SpecificityOverride;
            }
            // Start at 1.0, or 0.9 for general rules, then add a weight for each condition that is
            // set. For example, a general rule with a speech act and one target trait scores 0.9 +
            // 0.5 + 8 = 9.4.
            float spec = 1.0f;

            if (Key == GeneralRule)
            {
                spec = 0.9f;
            }

            if (SpeechAct != SpeechAct.None)
            {
                spec += 0.5f;
            }

            if (STCommodityPositive != 0)
            {
                spec += 0.5f;
            }

            if (STCommodity.First != CommodityTypes.Undefined)
            {
                spec += 1.0f;
            }

            if (STContext.First != ShortTermContextTypes.Neutral)
            {
                spec += 2.0f;
            }

            // A mood of -101 means untested; any other mood adds 10.
            if (TargetMood != -101)
            {
                spec += 10f;
            }

            // An unset relationship, enum value 0, adds nothing.
            if (LTRelationship.First != 0)
            {
                spec += 3f;
            }

            // Adds 3 plus how narrow the range is. For 0 to 100, the range is 100, so 100/200 =
            // 0.5 and the total added is 3.5. A single point such as 50 to 50 adds 4. The full
            // -100 to 100 range adds nothing.
            if (LTRMin != -100 || LTRMax != 100)
            {
                float range = LTRMax - LTRMin;
                float rangeSpecificity = range / 200f;
                float inverseSpecificity = (1f - rangeSpecificity);
                spec += 3f + inverseSpecificity;
            }

            // Each actor trait entry adds 4 and each target trait entry adds 8, so two actor
            // traits and one target trait add 16.
            int count = ActorTraits != null ? ActorTraits.Count : 0;

            if (count > 0)
            {
                spec += (4.0f * count);
            }

            count = TargetTraits != null ? TargetTraits.Count : 0;

            if (count > 0)
            {
                spec += (8.0f * count);
            }

            // A skill adds 4.5 plus a tenth of its level, so level 7 adds 5.2.
            if (Skill != SkillNames.None)
            {
                spec += (4.5f + ((float)SkillLevel) * .1f);
            }

            if (ActorIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                spec += (5.0f);
            }

            if (ActorReducedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                spec += (5.0f);
            }

            if (TargetIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                spec += (4.0f);
            }

            if (TargetReducedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                spec += (4.0f);
            }

            // A procedural test adds 25, second only to a third party's 50 among the
            // single-condition weights.
            if (ProceduralPrecondition != null)
            {
                spec += (25.0f);
            }

            if (Partner != MaybeBool.EitherTrueOrFalse)
            {
                spec += (8.0f);
            }

            if (Repetition != MaybeBool.EitherTrueOrFalse)
            {
                spec += (10.0f);
            }

            if (ActorAgeRestrictions != 0)
            {
                spec += 20f;
            }

            if (TargetAgeRestrictions != 0)
            {
                spec += 20f;
            }

            if (TargetBetrayed != MaybeBool.EitherTrueOrFalse)
            {
                spec += 20f;
            }

            if (WrongGenderPreference != MaybeBool.EitherTrueOrFalse)
            {
                spec += 30f;
            }

            // Only a third-party value of exactly 1 counts; 0 and other values add nothing.
            if (ThirdParty == 1)
            {
                spec += 50f;
            }

            // When a holiday manager exists, Friendly general rules gain 10 during the winter
            // holiday and Amorous ones during the spring holiday. Action rules have no general
            // commodity set by ParseXML, so they never get this bonus.
            HolidayManager holidayManager = Sims3.Gameplay.Seasons.HolidayManager.Instance;
            if (holidayManager != null)
            {
                switch (GeneralCommodity)
                {
                    case CommodityTypes.Friendly:
                        if (holidayManager.IsWinterHoliday == true)
                        {
                            spec += 10;
                        }
                        break;
                    case CommodityTypes.Amorous:
                        if (holidayManager.IsSpringHoliday == true)
                        {
                            spec += 10;
                        }
                        break;
                }
            }

            return spec;
        }

        /// <summary>
        /// Builds "Key: Effect &lt;- " followed only by the conditions that differ from their
        /// untested defaults, with '~' before negated ones. For example, a rule with a negated
        /// short-term commodity prints "STCommodity(...)" preceded by "~".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(Key + ": " + STEffectCommodity + " <- ");

            if (SpeechAct != SpeechAct.None)
            {
                builder.Append(SpeechAct.ToString() + " ");
            }
            if (STCommodityPositive != 0)
            {
                builder.Append("STCommodityPositive(" + STCommodityPositive.ToString() + ") ");
            }

            if (STCommodity.First != CommodityTypes.Undefined)
            {
                if (STCommodity.Second == false)
                {
                    builder.Append("~");
                }
                builder.Append("STCommodity(" + STCommodity.First.ToString() + ") ");
            }

            if (STContext.First != ShortTermContextTypes.Neutral)
            {
                if (STContext.Second == false)
                {
                    builder.Append("~");
                }
                builder.Append("STContext(" + STContext.First.ToString() + ") ");
            }

            if (LTRelationship.First != 0)
            {
                if (LTRelationship.Second == false)
                {
                    builder.Append("~");
                }
                builder.Append("LTRelationship(" + LTRelationship.First.ToString() + ") ");
            }

            // The minimum and maximum are printed separately, whereas Specificity tests them
            // together as one range.
            if (LTRMin != -100)
            {
                builder.Append("LTRMin(" + LTRMin + ") ");
            }

            if (LTRMax != 100)
            {
                builder.Append("LTRMax(" + LTRMax + ") ");
            }
            if (ActorTraits != null)
            {
                foreach (Pair<TraitNames, bool> trait in ActorTraits)
                {
                    TraitNames currTrait = trait.First;
                    bool state = trait.Second;
                    if (state == false)
                    {
                        builder.Append("~");
                    }
                    builder.Append("ActorTrait(" + currTrait.ToString() + ") ");
                }
            }

            if (TargetTraits != null)
            {
                foreach (Pair<TraitNames, bool> trait in TargetTraits)
                {
                    TraitNames currTrait = trait.First;
                    bool state = trait.Second;
                    if (state == false)
                    {
                            builder.Append("~");
                    }
                    builder.Append("TargetTrait(" + currTrait.ToString() + ") ");
                }
            }

            if (ActorReducedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                builder.Append("ActorReducedEffectiveness(" + ActorReducedEffectiveness + ")");
            }

            if (ActorIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                builder.Append("ActorIncreasedEffectiveness(" + ActorIncreasedEffectiveness + ")");
            }

            if (TargetReducedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                builder.Append("TargetReducedEffectiveness(" + TargetReducedEffectiveness + ")");
            }

            if (TargetIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
            {
                builder.Append("TargetIncreasedEffectiveness(" + TargetIncreasedEffectiveness + ")");
            }

            // Tri-state conditions print only when set: True prints the bare name and False
            // prefixes '~'.
            if (Partner != MaybeBool.EitherTrueOrFalse)
            {
                builder.Append((Partner == MaybeBool.True ? "" : "~") + "HasPartner ");
            }

            if (Repetition != MaybeBool.EitherTrueOrFalse)
            {
                builder.Append((Repetition == MaybeBool.True ? "" : "~") + "Repetition ");
            }

            if (WrongGenderPreference != MaybeBool.EitherTrueOrFalse)
            {
                builder.Append((WrongGenderPreference == MaybeBool.True ? "" : "~") + "WrongGenderPreference ");
            }

            if (ProceduralPrecondition != null)
            {
                builder.Append("ProceduralFunction ");
            }

            if (TargetBetrayed != MaybeBool.EitherTrueOrFalse)
            {
                builder.Append((TargetBetrayed == MaybeBool.True ? "" : "~") + "TargetBetrayed ");
            }
            return builder.ToString();
        }
        #endregion
    }
}
