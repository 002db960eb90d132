/*
 * Turns social-rule XML entries into right-hand-side records and looks them up by action key and
 * result commodity. It saves and restores a SocialRule as string keys plus an index, then rebuilds
 * it from those registries. It also groups candidate social interactions by commodity and by actor
 * trait. Each candidate list is ordered as must-show socials, then topic socials sorted by topic,
 * then optional socials shuffled. The static registries fill as SocialRuleRHS objects are built,
 * so lookups and loading depend on that having happened first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
    /// <summary>
    /// Right-hand side of a social rule: end stances, animation names, interaction bits and
    /// optional procedural effect methods. Several instances may share one action key if their
    /// STEffectCommodity values differ.
    /// </summary>
    public class SocialRuleRHS : SocialRuleRHSBase
    {
        // XML fields:
        private LongTermRelationship.InteractionBits mInteractionBitsAdded;
        /// <summary>
        /// Bit masks read as hex from the "val" and "rem" attributes in LoadInteractionBits.
        /// </summary>
        private LongTermRelationship.InteractionBits mInteractionBitsRemoved;
        /// <summary>
        /// Resolved by SocialRule.FindMethod in LoadProceduralTests; null when the attribute is
        /// empty.
        /// </summary>
        private MethodInfo mProceduralEffectBeforeUpdate = null;
        private MethodInfo mProceduralEffectAfterUpdate = null;

        public SocialRuleRHS() { }

        public SocialRuleRHS(string key, string jazzGraph, string startStanceX, string startStanceY, string animationSuite, XmlElement element, bool bNeedWandZAnimations)
            : base(key, element)
        {
            // The commodity named by "val" picks both the default end stances and the commodity
            // segment of the generated animation names.
            CommodityTypes result = CommodityTypes.Undefined;
            string val = element.GetAttribute("val");
            if (!ParserFunctions.TryParseEnum<CommodityTypes>(val, out result, CommodityTypes.Undefined))
            {
                // When "val" does not parse as a CommodityTypes name, the rule's own
                // STEffectCommodity is used instead.
                result = STEffectCommodity;
            }

            // If no end stance is set after the base constructor, use the commodity's default
            // stance, or "Neutral" when the commodity has no CommodityData.
            if (string.IsNullOrEmpty(EndStanceX))
            {
                CommodityData data = CommodityData.Get(result);
                if (data != null)
                {
                    mEndStanceX = data.EndStanceX;
                }
                else
                {
                    mEndStanceX = "Neutral";
                }
            }
            if (string.IsNullOrEmpty(EndStanceY))
            {
                CommodityData data2 = CommodityData.Get(result);
                if (data2 != null)
                {
                    mEndStanceY = data2.EndStanceY;
                }
                else
                {
                    mEndStanceY = "Neutral";
                }
            }

            // Generated names take the form a2a_soc_{start stance}_{suite}_{commodity}_{end
            // stance}_{side}. For example, start "Neutral", suite "s", a commodity whose enum name
            // is C, and end "Neutral" give "a2a_soc_Neutral_s_C_Neutral_x". The end stance is
            // already settled above, so these lines must stay after that step.
            if (string.IsNullOrEmpty(AnimX))
            {
                mAnimX = string.Format("a2a_soc_{0}_{1}_{2}_{3}_x", startStanceX, animationSuite, result, EndStanceX);
            }

            if (string.IsNullOrEmpty(mAnimY))
            {
                mAnimY = string.Format("a2a_soc_{0}_{1}_{2}_{3}_y", startStanceY, animationSuite, result, EndStanceY);
            }

            // The w name pairs the x start and end stances, and the z name pairs the y stances.
            // Both are only generated when the caller asks for them.
            if (bNeedWandZAnimations)
            {
                if (string.IsNullOrEmpty(mAnimW))
                {
                    mAnimW = string.Format("a2a_soc_{0}_{1}_{2}_{3}_w", startStanceX, animationSuite, result, EndStanceX);
                }

                if (string.IsNullOrEmpty(mAnimZ))
                {
                    mAnimZ = string.Format("a2a_soc_{0}_{1}_{2}_{3}_z", startStanceY, animationSuite, result, EndStanceY);
                }
            }

            // Only the "social_generic" graph changes the jazz state. Any other graph leaves
            // mJazzState as it was.
            if (jazzGraph == "social_generic")
            {
                mJazzState = "social";
            }

            // Every constructed instance is appended, with no check for duplicates. Building the
            // same XML twice therefore leaves two entries under the key, and Get(action,
            // commodity) returns the first.
            List<SocialRuleRHS> list;
            if (!sDictionary.TryGetValue(key, out list))
            {
                list = new List<SocialRuleRHS>();
                sDictionary.Add(key, list);
            }

            list.Add(this);

            Dictionary<CommodityTypes, bool> results;
            if (!sResults.TryGetValue(key, out results))
            {
                results = new Dictionary<CommodityTypes, bool>();
                sResults.Add(key, results);
            }
            // Keyed by STEffectCommodity, not by the parsed "val" commodity, so it matches how the
            // Get overloads below select an entry.
            results[this.STEffectCommodity] = true;
        }

        /// <summary>
        /// Returns the shared list itself, or null when the key was never registered. This hides
        /// the base class Get.
        /// </summary>
        public static new List<SocialRuleRHS> Get(string action)
        {
            List<SocialRuleRHS> list;
            sDictionary.TryGetValue(action, out list);

            return list;
        }

        /// <summary>
        /// Linear scan in registration order. Returns null when the key is unknown or no entry has
        /// the requested STEffectCommodity.
        /// </summary>
        public static SocialRuleRHS Get(string action, CommodityTypes resultCommodity)
        {
            // Return the RHS that matches both the action and the commodity

            List<SocialRuleRHS> list = Get(action);
            if (list == null)
            {
                return null;
            }

            foreach (SocialRuleRHS rhs in list)
            {
                if (rhs.STEffectCommodity == resultCommodity)
                {
                    return rhs;
                }
            }

            return null;
        }

        public LongTermRelationship.InteractionBits InteractionBitsAdded
        {
            get { return mInteractionBitsAdded; }
        }

        public LongTermRelationship.InteractionBits InteractionBitsRemoved
        {
            get { return mInteractionBitsRemoved; }
        }

        public MethodInfo ProceduralEffectBeforeUpdate
        {
            get { return mProceduralEffectBeforeUpdate; }
        }

        public MethodInfo ProceduralEffectAfterUpdate
        {
            get { return mProceduralEffectAfterUpdate; }
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute. That empty
        /// value is what triggers the constructor's fallback stances and generated animation names.
        /// </summary>
        protected override void LoadEndStanceNames(XmlElement element)
        {
            mEndStanceX = element.GetAttribute("x");
            mEndStanceY = element.GetAttribute("y");
        }

        /// <summary>
        /// Empty attributes leave the names blank, so the constructor can generate x, y, w and z.
        /// The r and h names have no generated fallback.
        /// </summary>
        protected override void LoadAnimNameOverrides(XmlElement element)
        {
            mAnimX = element.GetAttribute("x");
            mAnimY = element.GetAttribute("y");
            mAnimW = element.GetAttribute("w");
            mAnimZ = element.GetAttribute("z");
            mAnimRider = element.GetAttribute("r");
            mAnimHorse = element.GetAttribute("h");
        }

        /// <summary>
        /// "pebu" and "peau" are handled the same way. An empty attribute clears the method. A
        /// non-empty one is resolved with SocialRule.FindMethod, which can throw or return null as
        /// described there.
        /// </summary>
        protected override void LoadProceduralTests(XmlElement element)
        {
            // The method name must be "x.y.ClassName, AssemblyName, Method-Name()" or the name of a method in the SocialCallback class.

            string methodName = element.GetAttribute("pebu");
            if (methodName != "")
            {
                MethodInfo info = SocialRule.FindMethod(methodName);
                mProceduralEffectBeforeUpdate = info;
            }
            else
            {
                mProceduralEffectBeforeUpdate = null;
            }

            methodName = element.GetAttribute("peau");
            if (methodName != "")
            {
                MethodInfo info = SocialRule.FindMethod(methodName);
                mProceduralEffectAfterUpdate = info;
            }
            else
            {
                mProceduralEffectAfterUpdate = null;
            }
        }

        /// <summary>
        /// A missing attribute comes back from GetAttribute as an empty string; what ParseHex
        /// returns for it is up to that helper.
        /// </summary>
        protected override void LoadInteractionBits(XmlElement element)
        {
            mInteractionBitsAdded = (LongTermRelationship.InteractionBits)ParserFunctions.ParseHex(element.GetAttribute("val"));
            mInteractionBitsRemoved = (LongTermRelationship.InteractionBits)ParserFunctions.ParseHex(element.GetAttribute("rem"));
        }

        // This needs to be in our class because we might need to handle more than one RHS per key, so the 
        // SocialRuleRHSBase.sDictionary is not sufficient any more.
        private static Dictionary<string, List<SocialRuleRHS>> sDictionary = new Dictionary<string, List<SocialRuleRHS>>();

        // This holds one boolean value for each (key,result commodity type) lookup that is known to have an RHS defined for it.
        public static Dictionary<string, Dictionary<CommodityTypes, bool>> sResults = new Dictionary<string, Dictionary<CommodityTypes, bool>>();

        /// <summary>
        /// Parameter shape for a procedural effect: actor, target, interaction name, active topic
        /// and the running interaction instance.
        /// </summary>
        public delegate void ProceduralEffectDelegate(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i);
    }

    /// <summary>
    /// Persists a SocialRule as its keys and indices instead of its object graph. On load the rule
    /// is rebuilt from the static LHS and RHS registries, so those must be filled before loading.
    /// </summary>
    public class SocialRuleFormatter : IPersistFormatter
    {
        private const short kSocialRuleFormatterVersion = 1;

        /// <summary>
        /// Passes a null object into Read so that Read builds the instance. The result stays null
        /// when any lookup fails.
        /// </summary>
        public object Precreate(FastStreamReader reader, IPersistReader persistReader, System.Type type)
        {
            object obj = null;
            this.Read(ref obj, reader, persistReader, type);

            return obj;
        }

        /// <summary>
        /// An already-built object is left untouched. The read order must match Write exactly:
        /// version, LHS key, RHS key, LHS index, response flag, commodity name.
        /// </summary>
        public void Read(ref object obj, FastStreamReader reader, IPersistReader persistReader, System.Type type)
        {
            if (obj != null) { return; }

            short version = reader.ReadInt16();
            // A version mismatch returns null without reading the rest of the record.
            if (version != kSocialRuleFormatterVersion)
            {
                obj = null;
                return;
            }

            string lhsKey = reader.ReadString();
            string rhsKey = reader.ReadString();
            int index = reader.ReadInt32();
            bool resultingResponsePositive = reader.ReadBoolean();
            // The commodity is stored by name, not number, and is converted back here.
            CommodityTypes savedResult = Relationship.GetCommodityEnumValue(reader.ReadString());

            SocialRuleLHS lhs = SocialRuleLHS.Get(lhsKey, index);
            // The saved index may no longer point at the same LHS. If it points at nothing, or at
            // one with a different commodity, the LHS is looked up again by key and commodity.
            // Saves with an Undefined commodity trust the index alone.
            if (savedResult != CommodityTypes.Undefined)
            {
                if ((lhs == null) || (lhs.STEffectCommodity != savedResult))
                {
                    // Look up the correct LHS for this result commodity.
                    lhs = SocialRuleLHS.Get(lhsKey, savedResult);
                }
            }
            if (lhs == null) { return; }

            // The RHS is chosen from the LHS's commodity, so the restored pair always shares one
            // STEffectCommodity.
            SocialRuleRHS rhs = SocialRuleRHS.Get(rhsKey, lhs.STEffectCommodity);
            if (rhs == null) { return; }

            obj = new SocialRule(lhs, rhs);
            ((SocialRule)obj).ResultingResponsePositive = resultingResponsePositive;
        }

        /// <summary>
        /// Any field added here must also be read at the same position in Read, and the version
        /// constant bumped so older records are rejected.
        /// </summary>
        public void Write(object obj, FastStreamWriter writer, IPersistWriter persistWriter)
        {
            SocialRule rule = obj as SocialRule;

            writer.Write(kSocialRuleFormatterVersion);

            writer.Write(rule.LHS.Key);
            writer.Write(rule.RHS.Key);
            writer.Write(rule.LHS.Index);
            writer.Write(rule.ResultingResponsePositive);
            writer.Write(rule.LHS.STEffectCommodity.ToString());
        }
    }

    /// <summary>
    /// Pairs a left-hand and right-hand rule that share a result commodity. The pair is fixed once
    /// constructed.
    /// </summary>
    [Persistable(FormatterType = typeof(SocialRuleFormatter))]
    public class SocialRule
    {
        public readonly SocialRuleLHS LHS;
        public readonly SocialRuleRHS RHS;
        public bool ResultingResponsePositive;

        /// <summary>
        /// Leaves LHS and RHS null. Persisted rules are instead rebuilt through the two-argument
        /// constructor in SocialRuleFormatter.Read.
        /// </summary>
        public SocialRule() { }

        /// <summary>
        /// RHS stays null when the action has no registered RHS list or none matches the LHS's
        /// commodity.
        /// </summary>
        public SocialRule(string action, SocialRuleLHS lhs)
        {
            LHS = lhs;

            List<SocialRuleRHS> list = SocialRuleRHS.Get(action);
            if (null != list)
            {
                foreach (SocialRuleRHS rhs in list)
                {
                    if (rhs.STEffectCommodity == lhs.STEffectCommodity)
                    {
                        RHS = rhs;
                        break;
                    }
                }
            }
        }

        public SocialRule(SocialRuleLHS lhs, SocialRuleRHS rhs)
        {
            LHS = lhs;
            RHS = rhs;
        }

        /// <summary>
        /// Resolves a callback by name. A name with a comma is split as "Type, Assembly, Method":
        /// for "A.B.C, Asm, Do" the type "A.B.C, Asm" is loaded and method "Do" is looked up. Parts
        /// after the third are ignored. A plain name is looked up on SocialCallback.
        /// </summary>
        public static MethodInfo FindMethod(string methodName)
        {
            // Determine if we're in a different assembly.

            if (methodName.Contains(","))
            {
                string[] nameArray = methodName.Split(new char[] { ',' });
                string typeName = nameArray[0] + "," + nameArray[1];
                // With throwOnError true, an unresolvable type throws instead of returning null.
                Type classType = Type.GetType(typeName, true);

                string callBackMethodName = nameArray[2];
                // Strips the space left after the comma. Type.GetMethod returns null when no
                // public method has that name.
                callBackMethodName = callBackMethodName.Replace(" ", "");

                return classType.GetMethod(callBackMethodName);
            }

            Type callBackClass = typeof(SocialCallback);
            return callBackClass.GetMethod((string)methodName);
        }
    }

    /// <summary>
    /// One social action offered in a menu, optionally tied to a conversation topic. Sorting puts
    /// topic-bearing candidates first.
    /// </summary>
    public class SocialInteractionCandidate : IComparable<SocialInteractionCandidate>
    {
        public string Name;
        public ActiveTopic Topic;
        public bool OnlyAppearsInTraitMenu;

        public SocialInteractionCandidate(string name, string[] parentMenu, ActiveTopic topic)
        {
            Name = name;
            Topic = topic;

            // Always false here. CreateFromCandidates reads it to keep a candidate out of the
            // commodity buckets.
            OnlyAppearsInTraitMenu = false;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Sorts candidates that have a topic before those that don't, using the ActiveTopic.CompareTo() method.
        /// </summary>
        /// <param name="other">Another instance of SocialInteractionCandidate</param>
        public int CompareTo(SocialInteractionCandidate other)
        {
            // A candidate without a topic sorts after one with a topic, two topic-less candidates
            // compare equal, and two topic-bearing ones defer to ActiveTopic.CompareTo.
            if ((other.Topic != null) && (Topic == null)) return 1;
            if ((other.Topic == null) && (Topic != null)) return -1;
            if ((other.Topic == null) && (Topic == null)) return 0;

            return Topic.CompareTo(other.Topic);
        }
    }

    /// <summary>
    /// One bucket of candidates split three ways. Topic candidates go in one list. Topic-less
    /// candidates go in either the dominant-STC list or the optional list. Each list holds at most
    /// one candidate per Name.
    /// </summary>
    public class SocialInteractionCandidateForCommodity
    {
        private List<SocialInteractionCandidate> mTopicalSocials = new List<SocialInteractionCandidate>();
        private List<SocialInteractionCandidate> mObligatorySTCSocials = new List<SocialInteractionCandidate>();
        private List<SocialInteractionCandidate> mOptionalSTCSocials = new List<SocialInteractionCandidate>();


        public void AddSocial(SocialInteractionCandidate candidate)
        {
            // The topic check comes first, so a topic candidate never reaches the ActionData
            // dominance test.
            if (candidate.Topic != null)
            {
                if (!ContainsSocial(candidate, mTopicalSocials))
                {
                    mTopicalSocials.Add(candidate);
                }
            }
            else
            {
                ActionData data = ActionData.Get(candidate.Name);
                if (data.IsADominantSTCSocial)
                {
                    if (!ContainsSocial(candidate, mObligatorySTCSocials))
                    {
                        mObligatorySTCSocials.Add(candidate);
                    }
                }
                else
                {
                    if (!ContainsSocial(candidate, mOptionalSTCSocials))
                    {
                        mOptionalSTCSocials.Add(candidate);
                    }
                }
            }
        }

        /// <summary>
        /// The sort changes mTopicalSocials in place. Names already added from an earlier group are
        /// skipped. The optional group is drawn in random order, so two calls can return different
        /// sequences.
        /// </summary>
        public List<SocialInteractionCandidate> GetSocials()
        {
            mTopicalSocials.Sort();

            List<SocialInteractionCandidate> candidates = new List<SocialInteractionCandidate>();

            foreach (SocialInteractionCandidate candidate in mObligatorySTCSocials)
            {
                if (!ContainsSocial(candidate, candidates))
                {
                    candidates.Add(candidate);
                }
            }

            foreach (SocialInteractionCandidate candidate in mTopicalSocials)
            {
                if (!ContainsSocial(candidate, candidates))
                {
                    candidates.Add(candidate);
                }
            }

            // Works on a copy so the stored optional list keeps all its entries. Each pass removes
            // one drawn candidate, so the loop ends after Count draws.
            List<SocialInteractionCandidate> optionalSTCSocials = new List<SocialInteractionCandidate>(mOptionalSTCSocials);

            while (optionalSTCSocials.Count > 0)
            {
                SocialInteractionCandidate candidate = RandomUtil.GetRandomObjectFromList(optionalSTCSocials);
                if (!ContainsSocial(candidate, candidates))
                {
                    candidates.Add(candidate);
                }
                optionalSTCSocials.Remove(candidate);
            }

            return candidates;
        }

        /// <summary>
        /// Matches by Name only, with ordinal string equality, in linear time.
        /// </summary>
        private bool ContainsSocial(SocialInteractionCandidate candidate, List<SocialInteractionCandidate> list)
        {
            foreach (SocialInteractionCandidate entry in list)
            {
                if (entry.Name == candidate.Name)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Builds, for one actor and target, candidate buckets keyed by result commodity and by actor
    /// trait. One candidate can appear in several buckets.
    /// </summary>
    public class SocialInteractionCandidateCollection
    {
        private Sim mActor;
        private Sim mTarget;

        private Dictionary<CommodityTypes, SocialInteractionCandidateForCommodity> mCommodityDictionary = new Dictionary<CommodityTypes, SocialInteractionCandidateForCommodity>();
        private Dictionary<TraitNames, SocialInteractionCandidateForCommodity> mTraitDictionary = new Dictionary<TraitNames, SocialInteractionCandidateForCommodity>();

        public SocialInteractionCandidateCollection(Sim actor, Sim target, Relationship r, Conversation c, bool isAutonomous)
        {
            mActor = actor;
            mTarget = target;

            // Topic interactions are passed with Undefined, so each is filed under its action's
            // own IntendedCommodityString.
            List<SocialInteractionCandidate> list = Conversation.GetActiveTopicInteractions(r.LTR.CurrentLTR, actor, target, c, isAutonomous);
            CreateFromCandidates(CommodityTypes.Undefined, list);

            // Per-commodity base socials are gathered only when both sims are human. Otherwise
            // only topic interactions are present.
            if (actor.IsHuman && target.IsHuman)
            {
                // Get the base social interactions.
                foreach (CommodityTypes resultCommodity in CommodityData.AllPlayableCommodities)
                {
                    List<SocialInteractionCandidate> stList = Conversation.GetSocialsForSTC(resultCommodity, actor, target, r, c, isAutonomous);
                    CreateFromCandidates(resultCommodity, stList);
                }
            }
        }

        /// <summary>
        /// A null list is ignored. OnlyAppearsInTraitMenu keeps a candidate out of commodity
        /// buckets but not out of trait buckets.
        /// </summary>
        private void CreateFromCandidates(CommodityTypes intendedCommodity, List<SocialInteractionCandidate> candidates)
        {
            if (candidates != null)
            {
                ActionData data;

                foreach (SocialInteractionCandidate candidate in candidates)
                {
                    data = ActionData.Get(candidate.Name);

                    if (!candidate.OnlyAppearsInTraitMenu)
                    {
                        if (intendedCommodity == CommodityTypes.Undefined)
                        {
                            AddEntry(data.IntendedCommodityString, candidate);
                        }
                        else
                        {
                            AddEntry(intendedCommodity, candidate);
                        }
                    }

                    // Required and encouraged traits only add the candidate to a trait bucket when
                    // the actor has that trait. A trait listed in both places still lands in one
                    // bucket, where AddSocial drops the repeat by Name.
                    if (data.ActorTraitsRequired != null)
                    {
                        foreach (TraitNames tName in data.ActorTraitsRequired)
                        {
                            if (mActor.TraitManager.HasElement(tName))
                            {
                                AddEntry(tName, candidate);
                            }
                        }
                    }

                    List<TraitNames> traits = data.GetActorTraitsEncourage(mActor.SimDescription, mTarget);
                    if (traits != null)
                    {
                        foreach (TraitNames tName in traits)
                        {
                            if (mActor.TraitManager.HasElement(tName))
                            {
                                AddEntry(tName, candidate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the bucket on first use; AddSocial then sorts the candidate into one of its
        /// three lists.
        /// </summary>
        private void AddEntry(CommodityTypes keyName, SocialInteractionCandidate candidate)
        {
            SocialInteractionCandidateForCommodity list;
            if (!mCommodityDictionary.TryGetValue(keyName, out list))
            {
                list = new SocialInteractionCandidateForCommodity();
                mCommodityDictionary.Add(keyName, list);
            }

            list.AddSocial(candidate);
        }

        private void AddEntry(TraitNames keyName, SocialInteractionCandidate candidate)
        {
            SocialInteractionCandidateForCommodity list;
            if (!mTraitDictionary.TryGetValue(keyName, out list))
            {
                list = new SocialInteractionCandidateForCommodity();
                mTraitDictionary.Add(keyName, list);
            }

            list.AddSocial(candidate);
        }

        /// <summary>
        /// Returns null when no candidate was filed under the commodity. Otherwise returns a newly
        /// built, newly ordered list on each call.
        /// </summary>
        public List<SocialInteractionCandidate> GetSocialsFor(CommodityTypes commodity)
        {
            SocialInteractionCandidateForCommodity list;

            if (mCommodityDictionary.TryGetValue(commodity, out list))
            {
                return list.GetSocials();
            }

            return null;
        }

        /// <summary>
        /// Same as the commodity overload, but reads the trait buckets filled by the required and
        /// encouraged trait checks.
        /// </summary>
        public List<SocialInteractionCandidate> GetSocialsFor(TraitNames trait)
        {
            SocialInteractionCandidateForCommodity list;

            if (mTraitDictionary.TryGetValue(trait, out list))
            {
                return list.GetSocials();
            }

            return null;
        }
    }
}
