/*
 * Loads the outcome data of one social rule from an XML element and exposes it through read-only
 * properties. The XML constructor reads the "com" and "state" attributes of the head element, then
 * walks its direct children by name. Buff, TUN, Trait, Topic and Reinforce children fill fields
 * here, while Anim, EndStance, RPROC and LTRBits children go to virtual loaders that do nothing in
 * this class. After the loop it supplies defaults for any Buff, TUN or Topic section that was
 * absent, and turns empty trait lists into null. Callers therefore test those lists for null, not
 * for a zero count. ReinforcementData holds one trait reinforcement setting and renders it as
 * compact text.
 */
using System.Xml;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using System.Collections.Generic;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
    public class SocialRuleRHSBase
    {
        // -------------------------------------------------------------------------------------------
        public const string kDefaultThirdPartyAnim = "a2a_soc_Neutral_EnthuseAbout_Friendly_Neutral_y";
        /// <summary>
        /// Passed as the fallback when parsing TUN's "val" attribute, and assigned outright when no
        /// TUN child exists.
        /// </summary>
        public const int kDefaultSTEffectAmount = 40;
        /// <summary>
        /// Passed as the fallback for TUN's "lvl" attribute, and assigned when no TUN child exists.
        /// </summary>
        public const int kDefaultIntimacyLevel = 10;
        /// <summary>
        /// Passed as the fallback for TUN's "charInc" attribute, and assigned when no TUN child
        /// exists.
        /// </summary>
        public const int kDefaultCharismaInc = -1;
        // -------------------------------------------------------------------------------------------

        // -------------------------------- //
        public class ReinforcementData
        {
            public TraitNames TraitToReinforce;
            public float AmountToReinforce;
            public bool AllowPraiseAutonomous;
            public bool AllowScoldAutonomous;

            public ReinforcementData( TraitNames traitName, float amount, bool allowPraise, bool allowScold )
            {
                TraitToReinforce = traitName;
                AmountToReinforce = amount;
                AllowPraiseAutonomous = allowPraise;
                AllowScoldAutonomous = allowScold;
            }

            /// <summary>
            /// Builds "trait : amount" and then a suffix from the two flags: " - P|S" when both are
            /// set, " - P" for praise only, " - S" for scold only, and nothing when neither is set.
            /// For example, amount 0.5 with both flags set gives "&lt;trait&gt; : 0.5 - P|S".
            /// </summary>
            public override string ToString()
            {
                string result = string.Format("{0} : {1}", TraitToReinforce.ToString(), AmountToReinforce.ToString());
                
                if ( AllowPraiseAutonomous )
                {
                    result += " - P";
                    if ( AllowScoldAutonomous )
                    {
                        // Scold is joined with "|" only when praise was already written; otherwise
                        // the else branch below writes it with its own " - " prefix.
                        result += "|S";
                    }
                }
                else if ( AllowScoldAutonomous )
                {
                    result += " - S";
                }

                return result;
            }
        }

        // -------------------------------- //
        protected string mKey;
        protected CommodityTypes mSTEffectCommodity;
        protected string mJazzState;
        protected string mThirdPartyAnim;
        protected string mTopicEffectOnActor;
        protected string mTopicEffectOnTarget;
        protected string mTopicParameter;
        protected string mTopicToRemove;
        protected BuffNames mBuff;
        protected BuffNames mBuffRemove;
        protected BuffNames mTargetBuff;
        protected BuffNames mTargetBuffRemove;
        protected string mCustomBuff;
        protected string mAnimX;
        protected string mAnimY;
        protected string mEndStanceX;
        protected string mEndStanceY;
        /// <summary>
        /// From TUN's "val" attribute, or kDefaultSTEffectAmount when there is no TUN child.
        /// </summary>
        protected int    mSTEffectAmount;
        protected bool   mUseGenericPetReject;
        protected bool   mLearnRandomTrait;
        /// <summary>
        /// Null when there is no Trait child or when its "x" list parsed to nothing, because the
        /// constructor nulls empty lists.
        /// </summary>
        protected List<TraitNames> mActorTraitsLearned;
        protected List<TraitNames> mTargetTraitsLearned;
        protected int    mIntimacyLevel;
        protected int    mCharismaIncrease;
        protected string mAnimW;
        protected string mAnimZ;
        protected string mAnimRider;
        protected string mAnimHorse;
        /// <summary>
        /// Stays null unless a Reinforce child names a trait other than TraitNames.Unknown.
        /// </summary>
        protected ReinforcementData mReinforcementData = null;
        // -------------------------------- //

        #region Properties

        public string Key
        {
            get { return mKey; }
        }

        /// <summary>
        /// The type of commodity that is improved by this social.
        /// </summary>
        public CommodityTypes STEffectCommodity
        {
            get { return mSTEffectCommodity; }
        }

        /// <summary>
        /// The name of the "jazz" state to enter in the social's animation.
        /// </summary>
        public string JazzState
        {
            get { return mJazzState; }
        }

        /// <summary>
        /// The third party animation used to animate more than two people. If null, a default animation will be used.
        /// </summary>
        public string ThirdPartyAnim
        {
            get { return mThirdPartyAnim; }
        }

        /// <summary>
        /// The key of the topic that will be learnt by actor.
        /// </summary>
        public string TopicEffectOnActor
        {
            get { return mTopicEffectOnActor; }
        }
        
        /// <summary>
        /// The key of the topic that will be learnt by target.
        /// </summary>
        public string TopicEffectOnTarget
        {
            get { return mTopicEffectOnTarget; }
        }
        
        /// <summary>
        /// The topic that will have its parameter set.
        /// </summary>
        public string TopicParameter
        {
            get { return mTopicParameter; }
        }

        /// <summary>
        /// The topic that will be removed from both the actor and target.
        /// </summary>
        public string TopicToRemove
        {
            get { return mTopicToRemove; }
        }

        /// <summary>
        /// Parsed from the Buff child's "x" attribute. It is BuffNames.Undefined when that fails to
        /// parse or when there is no Buff child.
        /// </summary>
        public BuffNames Buff
        {
            get { return mBuff; }
        }

        /// <summary>
        /// Parsed from the Buff child's "remX" attribute, and Undefined under the same conditions
        /// as Buff.
        /// </summary>
        public BuffNames BuffRemove
        {
            get { return mBuffRemove; }
        }


        /// <summary>
        /// Parsed from the Buff child's "y" attribute, and Undefined when missing or unparsable.
        /// </summary>
        public BuffNames TargetBuff
        {
            get { return mTargetBuff; }
        }

        /// <summary>
        /// Parsed from the Buff child's "remY" attribute, and Undefined when missing or unparsable.
        /// </summary>
        public BuffNames TargetBuffRemove
        {
            get { return mTargetBuffRemove; }
        }

        /// <summary>
        /// The raw "cus" attribute of the Buff child. It is an empty string when there is no Buff
        /// child.
        /// </summary>
        public string CustomBuff
        {
            get { return mCustomBuff; }
        }

        /// <summary>
        /// This class never assigns mAnimX, mAnimY, mAnimW, mAnimZ, mAnimRider or mAnimHorse, so
        /// they stay null unless a subclass's loader fills them.
        /// </summary>
        public string AnimX
        {
            get { return mAnimX; }
        }

        public string AnimY
        {
            get { return mAnimY; }
        }

        public string AnimW
        {
            get { return mAnimW; }
        }

        public string AnimZ
        {
            get { return mAnimZ; }
        }

        public string AnimRider
        {
            get { return mAnimRider; }
        }

        public string AnimHorse
        {
            get { return mAnimHorse; }
        }

        /// <summary>
        /// The end stance fields are also never assigned here. They are left to an override of
        /// LoadEndStanceNames.
        /// </summary>
        public string EndStanceX
        {
            get { return mEndStanceX; }
        }

        public string EndStanceY
        {
            get { return mEndStanceY; }
        }

        /// <summary>
        /// The amount of Short Term in the commodity defined by STEffectCommodity that the social will improve with.
        /// </summary>
        public int STEffectAmount
        {
            get { return mSTEffectAmount; }
        }

        /// <summary>
        /// Read from TUN's "petRej" attribute. When there is no TUN child it keeps the field
        /// default of false, because the missing-tuning block does not touch it.
        /// </summary>
        public bool UseGenericPetReject
        {
            get { return mUseGenericPetReject; }
        }

        /// <summary>
        /// Read from TUN's "is" attribute, and set to false when no TUN child exists.
        /// </summary>
        public bool LearnRandomTrait
        {
            get { return mLearnRandomTrait; }
        }

        public List<TraitNames> ActorTraitsLearned
        {
            get { return mActorTraitsLearned; }
        }

        public List<TraitNames> TargetTraitsLearned
        {
            get { return mTargetTraitsLearned; }
        }

        /// <summary>
        /// Read from TUN's "lvl" attribute, defaulting to kDefaultIntimacyLevel.
        /// </summary>
        public int IntimacyLevel
        {
            get { return mIntimacyLevel; }
        }

        /// <summary>
        /// Read from TUN's "charInc" attribute, defaulting to kDefaultCharismaInc.
        /// </summary>
        public int CharismaIncrease
        {
            get { return mCharismaIncrease; }
        }

        public ReinforcementData ReinforceData
        {
            get { return mReinforcementData; }
        }

        #endregion

        /// <summary>
        /// Leaves every field at its type default. None of the XML constructor's post-parse
        /// defaults apply, so ThirdPartyAnim is null here rather than the fallback animation.
        /// </summary>
        public SocialRuleRHSBase()
        {
        }

        public SocialRuleRHSBase( string key )
        {
            mKey = key;
            
            return;
        }

        /// <summary>
        /// Only direct children of headElement are visited, so nested elements of the same names
        /// are ignored. If a child name repeats, the later element overwrites the earlier one's
        /// values.
        /// </summary>
        public SocialRuleRHSBase(string key, XmlElement headElement)
            : this(key)
        {
            // A missing or unrecognised "com" value leaves the commodity as
            // CommodityTypes.Undefined.
            ParserFunctions.TryParseEnum<CommodityTypes>( headElement.GetAttribute("com"), out mSTEffectCommodity, CommodityTypes.Undefined );
            mJazzState = headElement.GetAttribute( "state" );
            // Cleared up front so that reinforcement data exists only when a valid Reinforce child
            // is found during the loop.
            mReinforcementData = null;

            // These flags record which sections appeared, so the blocks after the loop can fill
            // defaults for the absent ones. Trait has no flag, because its lists are left null.
            bool buffMissing = true;
            bool tuningMissing = true;
            bool topicMissing = true;

            // Iterate through the child nodes
            foreach ( XmlNode n in headElement.ChildNodes )
            {
                // The cast yields null for non-element nodes such as text or comments. Their DOM
                // names ("#text", "#comment") match no case, so the null child is never
                // dereferenced.
                XmlElement child = n as XmlElement;
                switch ( n.Name )
                {
                    case "Anim":
                        mThirdPartyAnim = child.GetAttribute("tpa");
                        // Runs after "tpa" has been read, so an override sees the same Anim
                        // element and can read further attributes from it.
                        LoadAnimNameOverrides(child);
                        break;
                    case "EndStance":
                        LoadEndStanceNames(child);
                        break;
                    case "RPROC":       // RuleProceduralTest
                        LoadProceduralTests(child);
                        break;
                    case "LTRBits":    // LTRBits
                        LoadInteractionBits(child);
                        break;
                    case "Buff":
                        ParserFunctions.TryParseEnum<BuffNames>(child.GetAttribute("x"), out mBuff, BuffNames.Undefined);
                        ParserFunctions.TryParseEnum<BuffNames>(child.GetAttribute("y"), out mTargetBuff, BuffNames.Undefined);
                        ParserFunctions.TryParseEnum<BuffNames>(child.GetAttribute("remX"), out mBuffRemove, BuffNames.Undefined);
                        ParserFunctions.TryParseEnum<BuffNames>(child.GetAttribute("remY"), out mTargetBuffRemove, BuffNames.Undefined);
                        mCustomBuff = child.GetAttribute("cus");
                        buffMissing = false;
                        break;
                    case "TUN":
                        // Each numeric attribute is parsed with its own default, so a TUN element
                        // with only some attributes still gets sensible values for the rest.
                        mSTEffectAmount = ParserFunctions.ParseInt(child.GetAttribute("val"), kDefaultSTEffectAmount);
                        mUseGenericPetReject = ParserFunctions.ParseBool( child.GetAttribute("petRej") );
                        mLearnRandomTrait = ParserFunctions.ParseBool(child.GetAttribute("is"));
                        mIntimacyLevel = ParserFunctions.ParseInt(child.GetAttribute("lvl"), kDefaultIntimacyLevel);
                        mCharismaIncrease = ParserFunctions.ParseInt(child.GetAttribute("charInc"), kDefaultCharismaInc);
                        tuningMissing = false;
                        break;
                    case "Trait":
                        // Both lists are parsed from comma-separated trait names, with
                        // TraitNames.Unknown passed as the parse fallback.
                        ParserFunctions.TryParseCommaSeparatedList<TraitNames>(child.GetAttribute("x"), out mActorTraitsLearned, TraitNames.Unknown);
                        ParserFunctions.TryParseCommaSeparatedList<TraitNames>(child.GetAttribute("y"), out mTargetTraitsLearned, TraitNames.Unknown);
                        break;
                    case "Topic":
                        mTopicEffectOnActor = child.GetAttribute("x");
                        mTopicEffectOnTarget = child.GetAttribute("y");
                        mTopicParameter = child.GetAttribute("teo");
                        mTopicToRemove = child.GetAttribute("rem");
                        topicMissing = false;
                        break;
                    case "Reinforce":
                        {
                            TraitNames traitKey;
                            // A Reinforce element whose key is missing or unrecognised is skipped
                            // entirely, so mReinforcementData stays as it was.
                            ParserFunctions.TryParseEnum<TraitNames>(child.GetAttribute("key"), out traitKey, TraitNames.Unknown);
                            if ( traitKey != TraitNames.Unknown )
                            {
                                // Amount defaults to 0. The praise flag comes from "val" and the
                                // scold flag from "is", the same attribute names that TUN uses for
                                // other meanings.
                                float reinforcementAmount = ParserFunctions.ParseFloat( child.GetAttribute("ra"), 0.0f );
                                bool allowPraise = ParserFunctions.ParseBool( child.GetAttribute("val") );
                                bool allowScold = ParserFunctions.ParseBool( child.GetAttribute("is") );

                                mReinforcementData = new ReinforcementData( traitKey, reinforcementAmount, allowPraise, allowScold );
                            }
                            break;
                        }
                }
            }

            // This catches both an absent Anim child (null) and an empty "tpa" attribute.
            if (string.IsNullOrEmpty(ThirdPartyAnim))
            {
                mThirdPartyAnim = SocialRuleRHSBase.kDefaultThirdPartyAnim;
            }

            // Without a Buff child these fields were never written. The enums are set explicitly
            // to Undefined rather than left at their zero value, and the custom buff to an empty
            // string rather than null.
            if ( buffMissing )
            {
                mBuff = BuffNames.Undefined;
                mTargetBuff = BuffNames.Undefined;
                mBuffRemove = BuffNames.Undefined;
                mTargetBuffRemove = BuffNames.Undefined;
                mCustomBuff = string.Empty;
            }

            // Restores the tuning defaults when no TUN child was seen. UseGenericPetReject is not
            // reset here and stays false.
            if ( tuningMissing )
            {
                mSTEffectAmount = SocialRuleRHSBase.kDefaultSTEffectAmount;
                mLearnRandomTrait = false;
                mIntimacyLevel = SocialRuleRHSBase.kDefaultIntimacyLevel;
                mCharismaIncrease = kDefaultCharismaInc;
            }

            // Topic keys become empty strings rather than null when there is no Topic child.
            if ( topicMissing )
            {
                mTopicEffectOnActor = string.Empty;
                mTopicEffectOnTarget = string.Empty;
                mTopicParameter = string.Empty;
                mTopicToRemove = string.Empty;
            }

            // An empty trait list is folded into null, so "no traits" has a single representation.
            // For example, x="" that parses to zero entries ends as null, the same as having no
            // Trait child.
            if ( ( mActorTraitsLearned != null ) && ( mActorTraitsLearned.Count == 0 ) )
            {
                mActorTraitsLearned = null;
            }

            if ( ( mTargetTraitsLearned != null ) && ( mTargetTraitsLearned.Count == 0 ) )
            {
                mTargetTraitsLearned = null;
            }
        }

        /// <summary>
        /// These loaders are called from the base constructor. An override therefore runs before
        /// the derived class's constructor body, and must not depend on state that body sets.
        /// </summary>
        protected virtual void LoadEndStanceNames( XmlElement element )
        {
            // Should be overridden
        }

        protected virtual void LoadAnimNameOverrides( XmlElement element )
        {
            // Should be overridden
        }

        /// <summary>
        /// Receives the RPROC child.
        /// </summary>
        protected virtual void LoadProceduralTests( XmlElement element )
        {
            // Should be overridden
        }

        /// <summary>
        /// Receives the LTRBits child.
        /// </summary>
        protected virtual void LoadInteractionBits( XmlElement element )
        {
            // Should be overridden
        }
    }
}
