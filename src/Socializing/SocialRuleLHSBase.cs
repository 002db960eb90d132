/*
 * Holds the left-hand-side conditions of one social rule and fills them from an XML head element.
 * Attributes on the head element set the effect commodity, specificity override, relationship
 * override, third party, commodity-positive value and speech act. Child elements SC, SK, SE, AGE,
 * Trait, LLTR and MAYBE each fill one group of fields. After the child loop, the relationship
 * group and the skill group get fixed defaults if their element never appeared. Read-only
 * properties expose every value, and the four effectiveness values are also public fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Socializing
{
	#region SocialRuleLHSBase

	public class SocialRuleLHSBase
	{
		#region Data
		protected string mKey;
		protected int mIndex;
		protected SpeechAct mSpeechAct;
		protected int mThirdParty;
		/// <summary>
		/// Read from the head's "cp" attribute as a plain int, 0 when missing.
		/// </summary>
		protected int mSTCommodityPositive;
		/// <summary>
		/// The commodity from the SC element's "com" attribute, paired with that element's "is"
		/// flag.
		/// </summary>
		protected Pair<CommodityTypes, bool> mSTCommodity;
		protected Pair<ShortTermContextTypes, bool> mSTContext;
		/// <summary>
		/// Defaults to -101 when no LLTR element or no "mood" attribute is given.
		/// </summary>
		protected int mTargetMood;
		protected Pair<LongTermRelationshipTypes, bool> mLTRelationship;
		/// <summary>
		/// Together with mLTRMax this forms the range -100..100 by default.
		/// </summary>
		protected int mLTRMin;
		protected int mLTRMax;
		/// <summary>
		/// Set only by a Trait element, so without one this class leaves both trait lists null.
		/// </summary>
		protected List<Pair<TraitNames, bool>> mActorTraits;
		protected List<Pair<TraitNames, bool>> mTargetTraits;
		protected SkillNames mSkill;
		protected int mSkillLevel;
		protected bool mSkillThresholdAbove;
		protected MaybeBool mPartner;
		protected MaybeBool mWrongGenderPreference;
		protected MaybeBool mRepetition;
		protected MaybeBool mTargetBetrayed;
        /// <summary>
        /// Flag sets parsed from the AGE element; zero when that element is absent.
        /// </summary>
        protected CASAGSAvailabilityFlags mActorAgeRestrictions;
        protected CASAGSAvailabilityFlags mTargetAgeRestrictions;
		protected float mSpecificityOverride;
		protected CommodityTypes mSTEffectCommodity;
		protected int mLTROverride;
		/// <summary>
		/// These four are public fields as well as being exposed through the getters below.
		/// </summary>
		public SocialManager.SocialEffectiveness mActorIncreasedEffectiveness;
		public SocialManager.SocialEffectiveness mActorReducedEffectiveness;
		public SocialManager.SocialEffectiveness mTargetIncreasedEffectiveness;
		public SocialManager.SocialEffectiveness mTargetReducedEffectiveness;
		#endregion // Data

		#region Public Interfaces
		public string Key
		{
			get
			{
				return mKey;
			}
		}

		public int Index
		{
			get
			{
				return mIndex;
			}
		}

		public SpeechAct SpeechAct
		{
			get
			{
				return mSpeechAct;
			}
		}

		public int ThirdParty
		{
			get
			{
				return mThirdParty;
			}
		}

		public int STCommodityPositive
		{
			get
			{
				return mSTCommodityPositive;
			}
		}

		public Pair<CommodityTypes, bool> STCommodity
		{
			get
			{
				return mSTCommodity;
			}
		}

		public Pair<ShortTermContextTypes, bool> STContext
		{
			get
			{
				return mSTContext;
			}
		}

		public int TargetMood
		{
			get
			{
				return mTargetMood;
			}
		}

		public Pair<LongTermRelationshipTypes, bool> LTRelationship
		{
			get
			{
				return mLTRelationship;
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

		public List<Pair<TraitNames, bool>> ActorTraits
		{
			get
			{
				return mActorTraits;
			}
		}

		public List<Pair<TraitNames, bool>> TargetTraits
		{
			get
			{
				return mTargetTraits;
			}
		}

		public SkillNames Skill
		{
			get
			{
				return mSkill;
			}
		}

		public int SkillLevel
		{
			get
			{
				return mSkillLevel;
			}
		}

		public bool SkillThresholdAbove
		{
			get
			{
				return mSkillThresholdAbove;
			}
		}

		public MaybeBool Partner
		{
			get
			{
				return mPartner;
			}
		}

		public MaybeBool WrongGenderPreference
		{
			get
			{
				return mWrongGenderPreference;
			}
		}

		public MaybeBool Repetition
		{
			get
			{
				return mRepetition;
			}
		}

		public MaybeBool TargetBetrayed
		{
			get
			{
				return mTargetBetrayed;
			}
		}

        public CASAGSAvailabilityFlags ActorAgeRestrictions
        {
            get
            {
                return mActorAgeRestrictions;
            }
        }

        public CASAGSAvailabilityFlags TargetAgeRestrictions
        {
            get
            {
                return mTargetAgeRestrictions;
            }
        }

		public float SpecificityOverride
		{
			get
			{
				return mSpecificityOverride;
			}
		}

		public CommodityTypes STEffectCommodity
		{
			get
			{
				return mSTEffectCommodity;
			}
		}

		public int LTROverride
		{
			get
			{
				return mLTROverride;
			}
		}

		public SocialManager.SocialEffectiveness ActorIncreasedEffectiveness
		{
			get
			{
				return mActorIncreasedEffectiveness;
			}
		}

		public SocialManager.SocialEffectiveness ActorReducedEffectiveness
		{
			get
			{
				return mActorReducedEffectiveness;
			}
		}

		public SocialManager.SocialEffectiveness TargetIncreasedEffectiveness
		{
			get
			{
				return mTargetIncreasedEffectiveness;
			}
		}

		public SocialManager.SocialEffectiveness TargetReducedEffectiveness
		{
			get
			{
				return mTargetReducedEffectiveness;
			}
		}
		#endregion // Public Interfaces

		#region Construction
		/// <summary>
		/// Sets only the key, so every other field keeps its type default: for example mLTRMax is 0
		/// here rather than the 100 the XML constructor uses.
		/// </summary>
		public SocialRuleLHSBase(string key)
		{
			mKey = key;
		}

		public SocialRuleLHSBase(string key, XmlElement headElement)
			: this(key)
		{
			// Each head attribute falls back to its given default when missing or unparsable, e.g.
			// Undefined for "com" and 0 for "ltro".
			ParserFunctions.TryParseEnum<CommodityTypes>(headElement.GetAttribute("com"), out mSTEffectCommodity, CommodityTypes.Undefined);
			mSpecificityOverride = ParserFunctions.ParseFloat(headElement.GetAttribute("val"), 0.0f);
			mLTROverride = ParserFunctions.ParseInt(headElement.GetAttribute("ltro"), 0);
			mThirdParty = ParserFunctions.ParseInt(headElement.GetAttribute("TP"), 0);
			mSTCommodityPositive = ParserFunctions.ParseInt(headElement.GetAttribute("cp"), 0);
			ParserFunctions.TryParseEnum<SpeechAct>(headElement.GetAttribute("SA"), out mSpeechAct, SpeechAct.None);

            mActorAgeRestrictions = (CASAGSAvailabilityFlags)0x00;
            mTargetAgeRestrictions = (CASAGSAvailabilityFlags)0x00;

			// These flags record whether an LLTR or SK child was seen, so the defaults after the
			// loop do not overwrite parsed values.
			bool parseLTRDefaults = true;
			bool parseSkillDefaults = true;
			// Scratch flag shared by the SC and LLTR cases; its value carries over between child
			// elements.
			bool stBool = false;
			
			// Children are handled in document order, so a repeated element overwrites the values
			// set by an earlier one.
			foreach (XmlNode node in headElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				// Non-element nodes such as comments have names like "#comment" and fall to the
				// default case.
				switch (node.Name)
				{
					case "SC": // Short Term Commodity Context of the Actor
						// Debug.Assert only fires in debug builds; release builds continue past
						// it.
						System.Diagnostics.Debug.Assert(element != null);
						string stCommodity = element.GetAttribute("com");
						CommodityTypes stCom = CommodityTypes.Undefined;
						ParserFunctions.TryParseEnum<CommodityTypes>(stCommodity, out stCom, CommodityTypes.Undefined);
						stBool = ParserFunctions.ParseBool(element.GetAttribute("is"));
						mSTCommodity = new Pair<CommodityTypes, bool>(stCom, stBool);

						string stcContext = element.GetAttribute("stc");
						// Here "val" is read as a bool, unlike the head's "val", which is a float.
						stBool = ParserFunctions.ParseBool(element.GetAttribute("val"));
						ShortTermContextTypes stContext = ShortTermContextTypes.Undefined;
						ParserFunctions.TryParseEnum<ShortTermContextTypes>(stcContext, out stContext, ShortTermContextTypes.Undefined);
						mSTContext = new Pair<ShortTermContextTypes, bool>(stContext, stBool);
						break;

					case "SK": // Skill condition for Actor/Target
						System.Diagnostics.Debug.Assert(element != null);
						ParserFunctions.TryParseEnum<SkillNames>(element.GetAttribute("key"), out mSkill, SkillNames.None);
						// A missing "val" gives -1, the same level used when no SK element exists.
						mSkillLevel = ParserFunctions.ParseInt(element.GetAttribute("val"), -1);
						mSkillThresholdAbove = ParserFunctions.ParseBool(element.GetAttribute("is"));
						parseSkillDefaults = false;
						break;

					case "SE": // Social Effectiveness
						System.Diagnostics.Debug.Assert(element != null);
						// "x" attributes describe the actor and "y" the target; the "rem" forms
						// fill the reduced-effectiveness fields.
						ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(element.GetAttribute("x"), out mActorIncreasedEffectiveness, SocialManager.SocialEffectiveness.None);
						ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(element.GetAttribute("remX"), out mActorReducedEffectiveness, SocialManager.SocialEffectiveness.None);
						ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(element.GetAttribute("y"), out mTargetIncreasedEffectiveness, SocialManager.SocialEffectiveness.None);
						ParserFunctions.TryParseEnum<SocialManager.SocialEffectiveness>(element.GetAttribute("remY"), out mTargetReducedEffectiveness, SocialManager.SocialEffectiveness.None);
						break;

                    case "AGE": // Age Restrictions
                        System.Diagnostics.Debug.Assert(element != null);
                        mActorAgeRestrictions = ParserFunctions.ParseAllowableAgeSpecies(element.GetAttribute("x"));
                        mTargetAgeRestrictions = ParserFunctions.ParseAllowableAgeSpecies(element.GetAttribute("y"));
                        break;

					case "Trait": // Trait dependency thing
						System.Diagnostics.Debug.Assert(element != null);
						// Each list entry pairs a trait with a flag taken from its negation marker
						// in the comma-separated text.
						ParserFunctions.TryParseCommaSeparatedListContainingNegations<TraitNames>(element.GetAttribute("x"), out mActorTraits, TraitNames.Unknown);
						ParserFunctions.TryParseCommaSeparatedListContainingNegations<TraitNames>(element.GetAttribute("y"), out mTargetTraits, TraitNames.Unknown);
						break;

					case "LLTR": // Long Term Relationship value between Actor and Target
						parseLTRDefaults = false;
						
						// These fallbacks equal the no-LLTR defaults, so an LLTR element without
						// attributes acts like an absent one, apart from the pair below.
						mTargetMood = ParserFunctions.ParseInt(element.GetAttribute("mood"), -101);
						mLTRMin = ParserFunctions.ParseInt(element.GetAttribute("min"), -100);
						mLTRMax = ParserFunctions.ParseInt(element.GetAttribute("max"), 100);

						LongTermRelationshipTypes lt_type = LongTermRelationshipTypes.Undefined;
						
						string lt_key = element.GetAttribute("key");
						// With an empty key the type stays Undefined and "is" is not read, so the
						// pair takes whatever stBool last held: the SC context flag, or false.
						if (!String.IsNullOrEmpty(lt_key))
						{
							// Lets a key written with spaces match the enum name written without
							// them.
							lt_key = lt_key.Replace(" ",""); // remove any spaces

							ParserFunctions.TryParseEnum<LongTermRelationshipTypes>(lt_key, out lt_type, LongTermRelationshipTypes.Undefined);
							stBool = ParserFunctions.ParseBool(element.GetAttribute("is"));
						}

						mLTRelationship = new Pair<LongTermRelationshipTypes, bool>(lt_type, stBool);

						break;

					case "MAYBE": // MaybeBool conditions
						// Each missing or unparsable attribute becomes Maybe.
						ParserFunctions.TryParseEnum<MaybeBool>(element.GetAttribute("part"), out mPartner, MaybeBool.Maybe);
						ParserFunctions.TryParseEnum<MaybeBool>(element.GetAttribute("wgp"), out mWrongGenderPreference, MaybeBool.Maybe);
						ParserFunctions.TryParseEnum<MaybeBool>(element.GetAttribute("rep"), out mRepetition, MaybeBool.Maybe);
						ParserFunctions.TryParseEnum<MaybeBool>(element.GetAttribute("tb"), out mTargetBetrayed, MaybeBool.Maybe);
						break;

					default:
						// In release builds an unknown child is skipped silently.
						System.Diagnostics.Debug.Assert(false); // unknown node type
						break;
				}
			}

			// Without an LLTR element: mood -101, range -100..100, and an Undefined relationship
			// paired with false.
			if (parseLTRDefaults)
			{
				mTargetMood = -101;
				mLTRMin = -100;
				mLTRMax = 100;

				mLTRelationship = new Pair<LongTermRelationshipTypes, bool>(LongTermRelationshipTypes.Undefined, false);
			}

			// Without an SK element no skill applies: None, level -1, threshold flag false.
			if (parseSkillDefaults)
			{
				mSkill = SkillNames.None;
				mSkillLevel = -1;
				mSkillThresholdAbove = false;
			}
		}
		#endregion // Construction
	}

	#endregion
}
