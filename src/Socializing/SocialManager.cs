/*
 * Loads social-interaction tuning from two XML databases and registers it in static lookup tables
 * held by other classes. CreateSocialsTable reads the "Socializing" data and hands it to
 * ParseData, which fills commodity definitions, the commodity change matrix, short-term contexts,
 * long-term relationships, per-product action files, action names, rule left-hand sides, buff
 * effects and parent menus in a fixed order. It then reads "SocializingActionAvailability" for
 * context and topic availability and for active topics. STCData keeps the parsed short-term
 * contexts in static dictionaries, links contexts that share a commodity into next/previous chains
 * in file order, and maps a commodity value to a change through piecewise-linear tuning points.
 * Saved games store an STCData only by its context name and resolve it back to the loaded
 * instance, so a saved reference resolves to null when that context is not in the table.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;

using OpportunityManager = Sims3.Gameplay.Opportunities.OpportunityManager;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.Socializing
{

	/// <summary>
	/// Static parser for the social tables. Of the name constants below, this file itself reads
	/// only kXmlTagTextElement (in ParseSTC) and kXmlTagActionElement, kXmlCommodityAttName and
	/// kXmlAttKey (in ParseAction), so renaming any of those four changes which column, element or
	/// attribute is read here.
	/// </summary>
	public class SocialManager
	{
		// Names of the xml tags and attributes used by the social data files
		// The tag Element version
		public const string kXmlTabSingle = "\n\t";
		public const string kXmlTabDouble = "\n\t\t";
		public const string kXmlTabTriple = "\n\t\t\t";
		public const string kXmlTabForth = "\n\t\t\t\t";

		public const string kXmlTagCodeVersion = "CodeVersion";

		public const string kXmlTagSpeechAct			= "SA";
		public const string kXmlTagMisc					= "Misc";
		public const string kXmlTagAge					= "AGE";
		public const string kXmlTagAnim					= "Anim";
		public const string kXmlTagTuning				= "TUN";


		// The attribute version
		public const string kXmlCommodityAttName		= "com";
		public const string kXmlAttContextName			= "stc";
		public const string kXmlAttMood					= "mood";
		/// <summary>
		/// Attribute on each Action element whose value becomes the ActionData key;
		/// ParseActionNames later matches its "Key" column against these keys.
		/// </summary>
		public const string kXmlAttKey					= "key";
		public const string kXmlAttVersionName			= "ver";
		public const string kXmlAttVal					= "val";
		public const string kXmlAttActor				= "x";
		public const string kXmlAttTarget				= "y";
		public const string kXmlAttActorRemove			= "remX";
		public const string kXmlAttTargetRemove			= "remY";
		public const string kXmlAttMin					= "min";
		public const string kXmlAttMax					= "max";
		public const string kXmlAttRem					= "rem";
		public const string kXmlAttBool					= "is";

		
		/// <summary>
		/// ParseAction collects every element with this tag from each product's SocialData file and
		/// builds one ActionData per element.
		/// </summary>
		public const string kXmlTagActionElement		= "Action";
		public const string kXmlAttPassiveTextKey		= "pvt";
		/// <summary>
		/// Also the column name ParseSTC reads for a context's text key.
		/// </summary>
		public const string kXmlTagTextElement			= "Text";
		public const string kXmlTagIntendedCommodity	= "IC";
		public const string kXmlTagActionData			= "AD";
		public const string kXmlTagActionInfo			= "AI";
		public const string kXmlTagFreeOverlayLevel		= "FOL";
		public const string kXmlTagJealousyLevel		= "JL";
		public const string kXmlTagInterestingnessToLookAt = "ITLA";
		public const string kXmlAttRecharges			= "r";

        public const string kXmlAttChances              = "c";
        public const string kXmlAttFunDelta              = "fun";
        public const string kXmlTagActionAvailability    = "AA";
		public const string kXmlAttOnlyAvailableNDays	= "oaend";
		public const string kXmlAttReinforcementAmount	= "ra";
        public const string kXmlTagUserAvailability      = "Available";
        public const string kXmlAttAutonomous            = "auto";
        public const string kXmlAttUserDirectedOnly      = "udo";
        
		public const string kXmlTagProcTest				= "ProcTest";
		public const string kXmlTagParentMenu			= "ParMen";

        public const string kXmlTagActionLtr             = "ALTR";
        public const string kXmlTagAllowedWorldTypes		= "AWT";
        public const string kXmlTagActorKnowsTargetTrait = "AKTT";
        public const string kXmlTagTraitRestricts        = "ATR";
        public const string kXmlTagTraitRequired        = "ATREQ";
        public const string kXmlTagTraitRestrictsAutonomous = "ATRA";
        public const string kXmlTagTraitEncourages       = "ATE";
        
		public const string kXmlTagJazzInfo				= "Jazz";
        public const string kXmlTagGraph                 = "Graph";
        
		public const string kXmlAttSuiteName			= "suite";
        public const string kXmlAttGraphProductVer       = "data";
        public const string kXmlTagAttJig                = "jig";
        public const string kXmlTagAttJigMedatorName     = "jigM";
        public const string kXmlTagAttJigDataVersion     = "jigData";
        
		public const string kXmlTagStartStance			= "Stance";
		public const string kXmlTagLoopStates			= "LS";
        public const string kXmlAttStatename            = "state";
        public const string kXmlTagRules                 = "Rules";
        public const string kXmlTagRhs                   = "RHS";
        public const string kXmlTagEndStance             = "EndStance";
        public const string kXmlAttRiderOfX				= "w";
		public const string kXmlAttRiderOfY				= "z";
		public const string kXmlAttRider				= "r";
		public const string kXmlAttHorse				= "h";
		public const string kXmlAttThirdPartyAnim		= "tpa";
        
		public const string kXmlTagLTRInteractionBits	= "LTRBits";
        public const string kXmlTagTopic                 = "Topic";
        public const string kXmlAttTopicParameter        = "teo";
        public const string kXmlTagBuff                  = "Buff";
        public const string kXmlAttCustomBuff            = "cus";

		public const string kXmlAttProcBefore			= "pebu";
		public const string kXmlAttProcAfter			= "peau";
        public const string kXmlAttLevel                 = "lvl";
        public const string kXmlCharismaInc              = "charInc";
        public const string kXmlTagTrait                 = "Trait";
        public const string kXmlTagRhsProcTests          = "RPROC";
        public const string kXmlAttUseGenericPetReject   = "petRej";
		public const string kXmlTagReinforcement			= "Reinforce";

        public const string kXmlTagLhs                   = "LHS";
        public const string kXmlAttThirdPerson			= "TP";
        public const string kXmlAttIsCommodityPositive	= "cp";
		public const string kXmlTagLHSLtr				= "LLTR";
		public const string kXmlAttLtrOverride          = "ltro";
        public const string kXmlAttSpecOverride         = "sover";

        public const string kXmlTagSTC                   = "SC";
        public const string kXmlTagSocialEffectiveness   = "SE";
        public const string kXmlTagMaybeBool             = "MAYBE";
        public const string kXmlAttPartner               = "part";
        public const string kXmlAttWrongGenderPref       = "wgp";

        public const string kXmlAttRepition              = "rep";
        public const string kXmlTargetBetrayed           = "tb";
        public const string kXmlTagSkill                 = "SK";
        
		/// <summary>
		/// Backed by a byte, so it can hold at most 256 members; None is the zero value, so a
		/// default-initialised field of this type reads as None.
		/// </summary>
		public enum SocialEffectiveness : byte
		{
			None,
			Humor,
			Impressive,
			Romance,
			Social,
			Talk,
            AcceptingOfHumor,
            AcceptingOfImpressive,
            AcceptingOfRomance,
            AcceptingOfSocials,
            AcceptingOfTalk,
            DoingWhatOthersTellYou,
            RomanceWithTraitSpecificSims,
            TeenMoodSwingReducedEffectiveness,
            VampireSocialIncreasedEffectiveness,
        }

        /// <summary>
        /// Entry point that must run before any lookup on the tables it fills. The second file is
        /// parsed after ParseData has finished, so action and context availability rows are
        /// processed once all actions and contexts are registered.
        /// </summary>
        public static void CreateSocialsTable()
        {
            // Source of every table consumed by ParseData; tables read with the indexer rather
            // than TryGetValue (STC, CommodityTable, LTR, ActionNames, BuffEffects) are treated as
            // required.
            XmlDbData xmlSocialData = XmlDbData.ReadData("Socializing");
			ParseData(xmlSocialData);
            
			// Holds the SAA, TAA and ActiveTopic tables; ParseActiveTopic also parses TAA at its
			// end.
			XmlDbData xmlNameData = XmlDbData.ReadData("SocializingActionAvailability");
			ParseStcActionAvailability(xmlNameData);
			ParseActiveTopic(xmlNameData);
		}

		/// <summary>
		/// The order matters: ParseSTC writes range bounds into CommodityData after
		/// ParseCommodityDefinition has added the definitions, and ParseActionNames looks actions
		/// up with ActionData.Get, so it only finds actions that ParseAction has already added.
		/// ParseAction takes no argument because it loads its own per-product files.
		/// </summary>
		private static void ParseData(XmlDbData socialData)
		{
			ParseCommodityDefinition(socialData); 
        	ParseCommodityTable(socialData);
            ParseSTC(socialData);
			ParseLTR(socialData);
			ParseAction();
            ParseActionNames(socialData);
            SocialRuleLHS.ParseXML(socialData);
            ParseBuffEffects(socialData);
            ParseParentMenu(socialData);
		}

		/// <summary>
		/// Builds one STCData per row and chains consecutive rows that share a commodity. Example:
		/// rows A(c1), B(c1), C(c2), D(c1) link A to B only; C starts after a c1 row, and D follows
		/// C, so neither is linked, and D is not linked to B.
		/// </summary>
		private static void ParseSTC(XmlDbData socialData)
		{
			ShortTermContextTypes lastSTC = ShortTermContextTypes.Undefined;
			CommodityTypes lastCommodity = CommodityTypes.Undefined;

			XmlDbTable table = socialData.Tables["STC"];
			foreach (XmlDbRow row in table.Rows)
			{
				// These two counts are written from every row, so the values in the last row of
				// the table are the ones that remain.
				STCData.SetNumInitialSocials(row.GetInt("NumInitialSocials"));
				STCData.SetNumSocialsDuringConversation(row.GetInt("NumSocialsDuringConversation"));
				
				ShortTermContextTypes name = Relationship.GetStcEnumValue(row.GetString("Name"));

				string text			= row.GetString(kXmlTagTextElement);
				// The prefix turns the cell into a localization key path; STCData.Text later
				// appends "Female" when the speaking sim is female.
				text = "Gameplay/Excel/Socializing/STC:" + text;
				string passiveText	= row.GetString("PassiveText");
				passiveText = "Gameplay/Excel/Socializing/STC:" + passiveText;
				
				CommodityTypes commodity = Relationship.GetCommodityEnumValue(row.GetString("Commodity"));
				int rangeMin = row.GetInt("RangeMin");
				int rangeMax = row.GetInt("RangeMax");

				// Each row overwrites its commodity's bounds, so when several contexts share a
				// commodity, CommodityData keeps the range of the last such row while each STCData
				// keeps its own range.
				CommodityData.SetMin(commodity, rangeMin);
				CommodityData.SetMax(commodity, rangeMax);

				string idleJazzState							= row.GetString("IdleJazzState");

				float ltrDecayFromBelow							= row.GetFloat("LTRDecayFromBelow");
				float ltrDecayFromAbove							= row.GetFloat("LTRDecayFromAbove");
				float visitLengthChange							= row.GetFloat("VisitLengthChange");
				int charismaIncrease							= row.GetInt("CharismaIncrease");
				// Three tuning points (integer X, float Y) used by GetCommodityChange to map a
				// commodity value to a change for this context.
				int x1 = row.GetInt("X1");
				float y1 = row.GetFloat("Y1");
				int x2 = row.GetInt("X2");
				float y2 = row.GetFloat("Y2");
				int x3 = row.GetInt("X3");
				float y3 = row.GetFloat("Y3");
                float moodThresholdForAcceptRequest = row.GetFloat("MoodThresholdForAcceptRequest");
                
				STCData.Add(new STCData(name, text, passiveText, commodity, rangeMin, rangeMax, idleJazzState, ltrDecayFromBelow, ltrDecayFromAbove, visitLengthChange, charismaIncrease, x1, y1, x2, y2, x3, y3, moodThresholdForAcceptRequest));
										
				// The Undefined check skips linking on the first row, whose predecessor does not
				// exist; a row whose name parses to Undefined also breaks the chain for the row
				// after it.
				if (lastSTC != ShortTermContextTypes.Undefined && lastCommodity == commodity)
				{
					STCData.SetNextSTC(lastSTC, name);
				}

				lastSTC = name;
				lastCommodity = commodity;
			}
		}

		/// <summary>
		/// Optional table: when it is absent no commodity definitions are added and the method
		/// returns without error.
		/// </summary>
		private static void ParseCommodityDefinition(XmlDbData socialData)
		{
			XmlDbTable table;
			if (socialData.Tables.TryGetValue("CommodityDefinition", out table))
			{
				foreach (XmlDbRow row in table.Rows)
				{
					CommodityTypes name				= Relationship.GetCommodityEnumValue(row.GetString("Name"));
					string changeTone				= row.GetString("ChangeTone");
					// Only a stored 1 counts as true for these flags; 0, 2 or any other value
					// gives false.
					bool isPositive					= row.GetInt("IsPositive") == 1;
					bool isSymmetric				= row.GetInt("IsSymmetric") == 1;
					bool appearsAsSubMenu			= row.GetInt("AppearsAsSubMenu") == 1;
					string endStanceX				= row.GetString("EndStanceX");
					string endStanceY				= row.GetString("EndStanceY");
					int numSocialsDecremented		= row.GetInt("NumSocialsDecremented");
					CommodityTypes nextCommodity1	= Relationship.GetCommodityEnumValue(row.GetString("NextCommodity1"));
					CommodityTypes nextCommodity2	= Relationship.GetCommodityEnumValue(row.GetString("NextCommodity2"));
					float x1						= row.GetFloat("X1");
					float x2						= row.GetFloat("X2");
					float y1						= row.GetFloat("Y1");
					float y2						= row.GetFloat("Y2");
					float y3						= row.GetFloat("Y3");

					CommodityData.Add(new CommodityData(name, changeTone, isPositive, isSymmetric, appearsAsSubMenu, endStanceX, endStanceY, numSocialsDecremented, nextCommodity1, nextCommodity2, x1, x2, y1, y2, y3));
				}
			}
		}

		/// <summary>
		/// Reads a matrix with one row per commodity and one column per CommodityTypes member.
		/// Example: the row named A with 0.5 in column B records Add(A, B, 0.5).
		/// CommodityTable.Initialize is called before any Add, and rows whose name does not map to
		/// a commodity are skipped.
		/// </summary>
		private static void ParseCommodityTable(XmlDbData socialData)
		{
			XmlDbTable table = socialData.Tables["CommodityTable"];

			CommodityTable.Initialize();

			foreach (XmlDbRow commodityRow in table.Rows)
			{
				CommodityTypes commodity = Relationship.GetCommodityEnumValue(commodityRow.GetString("Name"));
				if (commodity == CommodityTypes.Undefined) continue;

				// Column names come from the enum member names via ToString, so renaming a member
				// changes which column is read, and Undefined never gets a column.
				foreach (CommodityTypes otherCommodity in Enum.GetValues(typeof(Socializing.CommodityTypes)))
				{
					if (otherCommodity == CommodityTypes.Undefined) continue;

					float change = commodityRow.GetFloat(otherCommodity.ToString());
					CommodityTable.Add(commodity, otherCommodity, change);
				}
			}
			
		}

		/// <summary>
		/// Builds one LTRData per row. The main male and female name keys are always prefixed,
		/// while each species-specific key is prefixed only when its cell has a value, so an absent
		/// optional name stays null or empty.
		/// </summary>
		private static void ParseLTR(XmlDbData socialData)
		{
			XmlDbTable table = socialData.Tables["LTR"];
			foreach (XmlDbRow row in table.Rows)
			{
				LongTermRelationshipTypes name					= Relationship.GetLtrEnumValue(row.GetString("Name"));
				string maleName									= row.GetString("MaleName");
				// Prefixed even when the cell is empty or null, in which case the key is just the
				// bare prefix.
				maleName										= "Gameplay/Excel/Socializing/LTR:" + maleName;
				string femaleName								= row.GetString("FemaleName");
				femaleName										= "Gameplay/Excel/Socializing/LTR:" + femaleName;
				string malePetName								= row.GetString("MalePetName");
				if (!String.IsNullOrEmpty(malePetName))
				{
					malePetName									= "Gameplay/Excel/Socializing/LTR:" + malePetName;
				}
				string femalePetName							= row.GetString("FemalePetName");
				if (!String.IsNullOrEmpty(femalePetName))
				{
					femalePetName								= "Gameplay/Excel/Socializing/LTR:" + femalePetName;
				}
				string maleHumanName							= row.GetString("MaleHumanName");
				if (!String.IsNullOrEmpty(maleHumanName))
				{
					maleHumanName								= "Gameplay/Excel/Socializing/LTR:" + maleHumanName;
				}
				string femaleHumanName							= row.GetString("FemaleHumanName");
				if (!String.IsNullOrEmpty(femaleHumanName))
				{
					femaleHumanName								= "Gameplay/Excel/Socializing/LTR:" + femaleHumanName;
				}
				string maleDogName								= row.GetString("MaleDogName");
				if (!String.IsNullOrEmpty(maleDogName))
				{
					maleDogName									= "Gameplay/Excel/Socializing/LTR:" + maleDogName;
				}
				string femaleDogName							= row.GetString("FemaleDogName");
				if (!String.IsNullOrEmpty(femaleDogName))
				{
					femaleDogName								= "Gameplay/Excel/Socializing/LTR:" + femaleDogName;
				}
				string maleCatName								= row.GetString("MaleCatName");
				if (!String.IsNullOrEmpty(maleCatName))
				{
					maleCatName									= "Gameplay/Excel/Socializing/LTR:" + maleCatName;
				}
				string femaleCatName							= row.GetString("FemaleCatName");
				if (!String.IsNullOrEmpty(femaleCatName))
				{
					femaleCatName								= "Gameplay/Excel/Socializing/LTR:" + femaleCatName;
				}
				string maleHorseName							= row.GetString("MaleHorseName");
				if (!String.IsNullOrEmpty(maleHorseName))
				{
					maleHorseName								= "Gameplay/Excel/Socializing/LTR:" + maleHorseName;
				}
				string femaleHorseName							= row.GetString("FemaleHorseName");
				if (!String.IsNullOrEmpty(femaleHorseName))
				{
					femaleHorseName								= "Gameplay/Excel/Socializing/LTR:" + femaleHorseName;
				}
				CommodityTypes intendedCommodity1				= Relationship.GetCommodityEnumValue(row.GetString("IntendedCommodity1"));
				CommodityTypes intendedCommodity2				= Relationship.GetCommodityEnumValue(row.GetString("IntendedCommodity2"));
				int group										= row.GetInt("Group");
				bool isPositive									= row.GetInt("IsPositive") == 1;
				bool isFriendly									= row.GetInt("IsFriendly") == 1;
				bool isRomantic									= row.GetInt("IsRomantic") == 1;
				bool isEx										= row.GetInt("IsEx") == 1;
				LTRData.RelationshipClassification classification;
				// Read through the row indexer, with None passed as the fallback classification.
				ParserFunctions.TryParseEnum<LTRData.RelationshipClassification>(row["RelationshipClass"], out classification, LTRData.RelationshipClassification.None);
				int careerRating								=row.GetInt("CareerRating");
				int visitorPriveleges							= row.GetInt("VisitorPriveleges");
				float visitLength								= row.GetFloat("VisitLength");
				int howWellWeKnowEachOther						= row.GetInt("HowWellWeKnowEachOther");
				int liking										= row.GetInt("Liking");
				string interactionBits							= row.GetString("InteractionBits");
				int relationshipLength							= row.GetInt("RelationshipLength");
				// The defaults passed to GetInt, 32767 and -32768, are the limits of a 16-bit
				// signed integer.
				int storyProgressionEntry						= row.GetInt("StoryProgressionEntry", 32767);
				int storyProgressionExit						= row.GetInt("StoryProgressionExit", -32768);
				int score										= row.GetInt("Score");
				bool setsPartner								= row.GetInt("SetsPartner") == 1;
				float autonomyMultiplier						= row.GetFloat("AutonomyMultiplier");
                float moodThresholdForAcceptRequest				= row.GetFloat("MoodThresholdForAcceptRequest");
                float ltrDecayFromBelow							= row.GetFloat("LTRDecayFromBelow");
                float ltrDecayFromAbove							= row.GetFloat("LTRDecayFromAbove");
                float minDefaultLikingFromCAS					= row.GetFloat("MinDefaultLikingFromCAS");
                float maxDefaultLikingFromCAS					= row.GetFloat("MaxDefaultLikingFromCAS");
                string effect									= row.GetString("Effect");

                LTRData.Add(new LTRData(name, maleName, femaleName, malePetName, femalePetName, maleHumanName, femaleHumanName, maleDogName, femaleDogName, maleCatName, femaleCatName, maleHorseName, femaleHorseName, intendedCommodity1, intendedCommodity2, group, isPositive, isFriendly, isRomantic, isEx, classification, careerRating, visitorPriveleges, visitLength, howWellWeKnowEachOther, liking, interactionBits, relationshipLength, storyProgressionEntry, storyProgressionExit, score, setsPartner, autonomyMultiplier, moodThresholdForAcceptRequest, ltrDecayFromBelow, ltrDecayFromAbove, minDefaultLikingFromCAS, maxDefaultLikingFromCAS, effect));
			}
        }

        /// <summary>
        /// For each product version returned by OpportunityManager, loads the XML file
        /// "SocialData_" plus the version name and registers one ActionData per Action element,
        /// tagged with that product.
        /// </summary>
        private static void ParseAction()
        {
            // Computed once for all products and passed to every ActionData: true when EP6 is
            // installed.
            bool alwaysKnownByPets = GameUtils.IsInstalled(ProductVersion.EP6);
            //For every valid product, parse its SocialData_<product> file
            foreach(ProductVersion productVersion in OpportunityManager.GetValidProductsToParseSocialAndOpportunityTuning())
            {
                string productFileName = "SocialData_" + productVersion.ToString();
                XmlDocument xmlDoc = Simulator.LoadXML(productFileName);
                
                // A product whose file does not load is skipped without error.
                if (xmlDoc != null)
                {
                    XmlElementLookup elementLookup = new XmlElementLookup(xmlDoc);

                    List<XmlElement> actionList = elementLookup[kXmlTagActionElement];

                    foreach (XmlElement actionElement in actionList)
                    {
                        // Scoped to this Action element, so ActionData reads only its own child
                        // elements.
                        XmlElementLookup actionSubElementLookup = new XmlElementLookup(actionElement);

                        CommodityTypes intendedCommodity;
                        ParserFunctions.TryParseEnum<CommodityTypes>(actionElement.GetAttribute(kXmlCommodityAttName), out intendedCommodity, CommodityTypes.Undefined);

                        ActionData data = new ActionData(actionElement.GetAttribute(kXmlAttKey), intendedCommodity, productVersion, actionSubElementLookup, alwaysKnownByPets);
                        ActionData.Add(data);
                    }
                }
            }
        }
        
        /// <summary>
        /// Resolves a method by name in one of two forms. With commas, the first two pieces are
        /// rejoined as an assembly-qualified type name and the third, with spaces removed, is the
        /// method: "A.B, C, Test" gives type "A.B, C" and method "Test". Pieces after the third are
        /// ignored, and fewer than three makes the indexing throw. Without a comma, the name is
        /// looked up on SocialTest. GetMethod returns null when no public method has that name.
        /// </summary>
        public static System.Reflection.MethodInfo FindMethod(string methodName)
        {
            if (methodName.Contains(","))
            {
                string[] pieces = methodName.Split(new char[] { ',' });
                string typeName = pieces[0] + "," + pieces[1];
                // Passing true makes GetType throw if the type cannot be resolved, instead of
                // returning null.
                Type t = Type.GetType(typeName, true);

                string m = pieces[2];
                m = m.Replace(" ", "");
                return t.GetMethod(m);
            }
            else
            {
                Type t = typeof(SocialTest);
                return t.GetMethod(methodName);
            }
        }
        
        /// <summary>
        /// Adds naming and requirement data for actions that ParseAction has registered; rows whose
        /// key has no ActionData are skipped silently.
        /// </summary>
        private static void ParseActionNames(XmlDbData nameData)
        {
            XmlDbTable table = nameData.Tables["ActionNames"];
    
            foreach (XmlDbRow row in table.Rows)
            {
                String actionKey = row.GetString("Key");
                ActionData actionData = ActionData.Get(actionKey);
                
                if (actionData != null)
                {
                    String career		= row.GetString("Career");
                    int careerLevel		= row.GetInt("CareerLevel");
                    String skill		= row.GetString("Skill");
                    int skillLevel		= row.GetInt("SkillLevel");
                    string actorTrait	= row.GetString("ActorTrait");
                    bool onlyCoworkerOrBoss = row.GetBool("OnlyCoworkerOrBoss");
                    String name			= row.GetString("Name");
                    String passiveName		= row.GetString("PassiveName");
                    bool useOpportunityName   = row.GetBool("UseOpportunityName");
                    
					MethodInfo function		= null;
                    string functionName		= row.GetString("Function");
					CASAgeGenderFlags actorAge		= ParserFunctions.ParseAgeRestrictions(row, "ActorAge");
                    
                    // An empty or missing name leaves the callback null; a name with no public
                    // method on SocialCallback also yields null from GetMethod.
                    if (functionName != null && functionName != "")
                    {
                        Type t = typeof(SocialCallback);
                        function = t.GetMethod(functionName);
                    }

					MethodInfo passiveFunction		= null;
                    string passiveFunctionName		= row.GetString("PassiveFunction");
                    if (passiveFunctionName != null && passiveFunctionName != "")
                    {
                        Type t = typeof(SocialCallback);
                        passiveFunction = t.GetMethod(passiveFunctionName);
                    }

					ActionNameData.Add(new ActionNameData(actionKey, career, careerLevel, skill, skillLevel, actorTrait, actorAge, onlyCoworkerOrBoss, name, passiveName, useOpportunityName, function, passiveFunction));

                }
            }
        }

		/// <summary>
		/// Optional TAA table. Rows are processed between ActionAvailabilityData.Initialize(true)
		/// and FreeMemory; ParseStcActionAvailability uses the same bracket with false and
		/// ProcessStcRow for the SAA table.
		/// </summary>
		private static void ParseActiveTopicActionAvailability(XmlDbData socialData)
		{
			XmlDbTable table;
			if (socialData.Tables.TryGetValue("TAA", out table))
			{
				ActionAvailabilityData.Initialize(true);

				foreach (XmlDbRow row in table.Rows)
				{
					ActionAvailabilityData.ProcessActiveTopicRow(row);
				}

				ActionAvailabilityData.FreeMemory();
			}
		}

		/// <summary>
		/// Optional SAA table, parsed from the availability file after ParseData has registered
		/// actions and contexts.
		/// </summary>
		private static void ParseStcActionAvailability(XmlDbData socialData)
		{
			XmlDbTable table;
			if (socialData.Tables.TryGetValue("SAA", out table))
			{
				ActionAvailabilityData.Initialize(false);

				foreach (XmlDbRow row in table.Rows)
				{
					ActionAvailabilityData.ProcessStcRow(row);
				}

				ActionAvailabilityData.FreeMemory();
			}
		}

		/// <summary>
		/// Registers one ActiveTopicData per row of the required ActiveTopic table, then parses
		/// topic availability, so availability rows run after every topic is added.
		/// </summary>
		private static void ParseActiveTopic(XmlDbData socialData)
		{
			XmlDbTable table = socialData.Tables["ActiveTopic"];
			foreach (XmlDbRow row in table.Rows)
			{
				string name										= row.GetString("Name");

				string pieMenuOverride							= row.GetString("PieMenuOverride");
				// Only a non-empty override is prefixed, so an empty cell stays empty rather than
				// becoming the bare prefix.
				if (!String.IsNullOrEmpty(pieMenuOverride))
				{
					pieMenuOverride								= "Gameplay/Excel/SocializingActiveTopics/ActiveTopic:" + pieMenuOverride;
				}

				bool availableWhenConversationStarts			= row.GetInt("AvailableWhenConversationStarts") == 1;
				bool availableBeforeTargetHasBeenGreeted		= row.GetInt("AvailableBeforeTargetHasBeenGreeted") == 1;
				bool usedUpAfterDoneOnce						= row.GetInt("UsedUpAfterDoneOnce") == 1;
				bool availableForOtherSim						= row.GetInt("AvailableForOtherSim") == 1;

				MethodInfo testFunction							= null;
				string testFunctionString						= row.GetString("TestFunction");
				// An empty string means the topic has no test function.
				if(testFunctionString != "")
				{
                    // Here a comma only selects the qualified form, and the split is on a colon:
                    // "A.B, C:IsReady" gives type "A.B, C" and method "IsReady". Type.GetType
                    // without the throw flag returns null when the type cannot be resolved.
                    if(testFunctionString.Contains(","))
                    {
                        string[] fullName       = testFunctionString.Split(new char[] { ':' });
                        Type fullType           = Type.GetType(fullName[0]);
                        testFunction            = fullType.GetMethod(fullName[1]);
                    }
                    else
                    {
					    // Unqualified names are looked up as public methods of
					    // ActiveTopicTestFunctions.
					    Type t						= typeof(ActiveTopicTestFunctions);
					    testFunction				= t.GetMethod(testFunctionString);
				    }
                }

				string balloon									= row.GetString("Balloon");

				bool forgettable								= row.GetInt("Forgettable") == 1;

				bool checkRecency								= row.GetBool("CheckRecency");

				int staticPriority								= row.GetInt("StaticPriority");

				// The duration is read as an integer and then widened to float.
				float duration									= row.GetInt("Duration");

				ActiveTopicData.Add(new ActiveTopicData(name, forgettable, staticPriority, pieMenuOverride, availableWhenConversationStarts, availableBeforeTargetHasBeenGreeted, usedUpAfterDoneOnce, availableForOtherSim, testFunction, duration, balloon, checkRecency));
			}

			ParseActiveTopicActionAvailability(socialData);
		}

		/// <summary>
		/// Required table, processed between BuffEffectsData.Initialize and FreeMemory in the same
		/// way as the availability tables.
		/// </summary>
		private static void ParseBuffEffects(XmlDbData socialData)
		{
			XmlDbTable table = socialData.Tables["BuffEffects"];

			BuffEffectsData.Initialize();

			foreach (XmlDbRow buffEffectsRow in table.Rows)
			{
				BuffEffectsData.ProcessRow(buffEffectsRow);
			}

			BuffEffectsData.FreeMemory();
		}

		/// <summary>
		/// Optional table mapping a parent menu type to one or more localization keys; rows whose
		/// type does not parse are skipped.
		/// </summary>
		private static void ParseParentMenu(XmlDbData socialData)
		{
			XmlDbTable table;
			if (socialData.Tables.TryGetValue("ParentMenu", out table))
			{
				foreach (XmlDbRow row in table.Rows)
				{
					ActionDataBase.ParentMenuType type;
					if (!ParserFunctions.TryParseEnum<ActionDataBase.ParentMenuType>(row.GetString("ParentMenuType"), out type, default(ActionDataBase.ParentMenuType)))
						continue;

					string localizationKey		= row.GetString("LocalizationKey");
					// The cell is a comma-separated list: "A, B" becomes the two keys
					// ".../ParentMenu:A" and ".../ParentMenu:B" after trimming. An empty cell
					// splits into one empty entry and yields the bare prefix.
					string[] keys = localizationKey.Split(new char[] { ',' });
					for (int i = 0; i < keys.Length; i++)
					{
						keys[i] = "Gameplay/Excel/Socializing/ParentMenu:" + keys[i].Trim();
					}
					ActionData.AddParentMenu(type, keys);
				}
			}
		}
    };


	/// <summary>
	/// Persisted through the nested Formatter, which stores only the context name, so loading
	/// returns the shared instance from the registry rather than a separate copy.
	/// </summary>
	[Persistable(FormatterType = typeof(STCData.Formatter))]
    public class STCData
    {
		private STCData() { }

		/// <summary>
		/// Also records the first context constructed for each commodity in sFirstSTC; with
		/// ParseSTC's file order this is the first row for that commodity, and later rows never
		/// replace it.
		/// </summary>
		public STCData(ShortTermContextTypes name, string text, string passiveText, CommodityTypes commodity, int rangeMin, int rangeMax, string idleJazzState, float ltrDecayFromBelow, float ltrDecayFromAbove, float visitLengthChange, int charismaIncrease, int x1, float y1, int x2, float y2, int x3, float y3, float moodThresholdForAcceptRequest)
		{
			Name = name;
			mText = text;
			mPassiveText = passiveText; 
			Commodity = commodity;
			if(!sFirstSTC.ContainsKey(commodity))
			{
				sFirstSTC[commodity] = name;
			}
			RangeMin = rangeMin;
			RangeMax = rangeMax;
			IdleJazzState = idleJazzState;
			LTRDecayFromBelow = ltrDecayFromBelow;
			LTRDecayFromAbove = ltrDecayFromAbove;
			VisitLengthChange = visitLengthChange;
			CharismaIncrease = charismaIncrease;
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
			X3 = x3;
			Y3 = y3;
            MoodThresholdForAcceptRequest = moodThresholdForAcceptRequest;
		}

		public readonly ShortTermContextTypes Name;
		private readonly string mText;
		private readonly string mPassiveText;
		public readonly CommodityTypes Commodity;
		public readonly int RangeMin;
		public readonly int RangeMax;
		public readonly float LTRDecayFromBelow;
		public readonly float LTRDecayFromAbove;
		public readonly string IdleJazzState;
		public readonly float VisitLengthChange;
		public readonly int CharismaIncrease;

		public readonly int X1;
		public readonly float Y1;
		public readonly int X2;
		public readonly float Y2;
		public readonly int X3;
		public readonly float Y3;
        public readonly float MoodThresholdForAcceptRequest;
		public bool IsSymmetric
		{
			get
			{
				return CommodityData.IsSymmetric(Commodity);
			}
		}

		/// <summary>
		/// Looks up the commodity's definition on each call rather than caching it.
		/// </summary>
		public bool IsPositive
		{
			get
			{
				CommodityData commodityData		= CommodityData.Get(Commodity);
				return commodityData.mIsPositive;
			}
		}

		#region Parsing/Initialization
		
		/// <summary>
		/// Registry keyed by context name. Add overwrites, so with a duplicate name the last row
		/// parsed wins.
		/// </summary>
		private static Dictionary<ShortTermContextTypes, STCData> sData = new Dictionary<ShortTermContextTypes, STCData>();
		private static Dictionary<CommodityTypes, ShortTermContextTypes> sFirstSTC = new Dictionary<CommodityTypes, ShortTermContextTypes>();
		/// <summary>
		/// Two-way chain between contexts of one commodity, filled only through SetNextSTC so both
		/// directions stay consistent.
		/// </summary>
		private static Dictionary<ShortTermContextTypes, ShortTermContextTypes> sNextSTC = new Dictionary<ShortTermContextTypes, ShortTermContextTypes>();
		private static Dictionary<ShortTermContextTypes, ShortTermContextTypes> sPreviousSTC = new Dictionary<ShortTermContextTypes, ShortTermContextTypes>();

		public static void Add(STCData data)
		{
			sData[data.Name] = data;
		}

		/// <summary>
		/// Returns null for a context that was never added; GetCommodityChange and
		/// Formatter.Precreate both depend on this lookup.
		/// </summary>
		public static STCData Get(ShortTermContextTypes stc)
		{
			STCData data;
			if(sData.TryGetValue(stc, out data))
            {
                return data;
            }
            return null;
		}

		/// <summary>
		/// Zero until ParseSTC runs; ParseSTC sets both counts.
		/// </summary>
		private static int sNumInitialSocials = 0;
		private static int sNumSocialsDuringConversation = 0;

		public static void SetNumSocialsDuringConversation(int n)
		{
			sNumSocialsDuringConversation = n;
		}

		public static void SetNumInitialSocials(int n)
		{
			sNumInitialSocials = n;
		}

		/// <summary>
		/// A null conversation selects the initial count; any existing conversation gets the
		/// in-conversation count.
		/// </summary>
		public static int GetNumSocials(Conversation c)
		{
			if(c == null)
			{
				return sNumInitialSocials;
			}

			return sNumSocialsDuringConversation;
		}
		public static int NumSocialsDuringConversation
		{
			get {return sNumSocialsDuringConversation;}
		}
		
		#endregion

        public static float GetCommodityChange(ShortTermContextTypes stc, float current)
        {
            STCData data			= STCData.Get(stc);
            
            // Piecewise-linear lookup on the stage's tuning points: below X1 gives Y1, from X1 up
            // to just below X3 the value is interpolated between neighbouring points, and X3 or
            // more gives Y3. With X2=20, X3=60, a current value of 40 returns midway between Y2
            // and Y3. Throws if the stage was never loaded,
            // because Get returns null.
            if (current < data.X1)
		    {
		        return data.Y1;
		    }
		    else if (current < data.X2)
		    {
		        return Lerp(data.X1, data.Y1, data.X2, data.Y2, current);
		    }
		    else if (current < data.X3)
		    {
		        return Lerp(data.X2, data.Y2, data.X3, data.Y3, current);
		    }
            
            return data.Y3;
        }

		/// <summary>
		/// A live view of the registry's keys, so it reflects later additions.
		/// </summary>
		public static IEnumerable<ShortTermContextTypes> AllSTCs
		{
			get
			{
				return sData.Keys;
			}
		}
		/// <summary>
		/// Returns the registry dictionary itself, not a copy, so changes made through it alter
		/// what Get returns.
		/// </summary>
		public static Dictionary<ShortTermContextTypes, STCData> AllData
		{
			get
			{
				return sData;
			}
		}

		/// <summary>
		/// Uses the dictionary indexer, so a commodity with no registered context throws
		/// KeyNotFoundException.
		/// </summary>
		public static ShortTermContextTypes FirstSTC(CommodityTypes commodity)
		{
			return sFirstSTC[commodity];
		}

		/// <summary>
		/// Writes both directions at once: SetNextSTC(A, B) makes NextSTC(A) return B and
		/// PreviousSTC(B) return A.
		/// </summary>
		public static void SetNextSTC(ShortTermContextTypes lastSTC, ShortTermContextTypes stc)
		{
			sNextSTC[lastSTC] = stc;
			sPreviousSTC[stc] = lastSTC;
		}

		/// <summary>
		/// The end of a chain returns its input: for A to B to C, NextSTC(C) is C, so repeated
		/// stepping stops at the last context rather than wrapping.
		/// </summary>
		public static ShortTermContextTypes NextSTC(ShortTermContextTypes stc)
		{
			ShortTermContextTypes next;
			if(sNextSTC.TryGetValue(stc, out next))
			{
				return next;
			}
			else
			{
				return stc;
			}
		}

		/// <summary>
		/// Mirrors NextSTC: the first context of a chain is its own previous.
		/// </summary>
		public static ShortTermContextTypes PreviousSTC(ShortTermContextTypes stc)
		{
			ShortTermContextTypes previous;
			if (sPreviousSTC.TryGetValue(stc, out previous))
			{
				return previous;
			}
			else
			{
				return stc;
			}
		}

		/// <summary>
		/// The "Female" suffix follows the speaking sim, while the gender flag passed to
		/// LocalizeString is the other sim's; the other sim and ours are passed as tokens in that
		/// order. Example: a key ending in "X" becomes "XFemale" for a female speaker.
		/// </summary>
		public string Text(Sim ourSim, Sim other)
		{
			string key							= mText;
			if (ourSim.IsFemale)
			{
				key += "Female";
			}
			return Localization.LocalizeString(other.IsFemale, key, other, ourSim);
		}

		public string PassiveText(Sim ourSim, Sim other)
		{
			string key							= mPassiveText;
			if (ourSim.IsFemale)
			{
				key += "Female";
			}
			return Localization.LocalizeString(other.IsFemale, key, other, ourSim);
		}

        /// <summary>
        /// Same key and gender rules as the Sim overload, for callers holding SimDescriptions.
        /// </summary>
        public string Text(SimDescription ourSim, SimDescription other)
		{
			string key							= mText;
			if (ourSim.IsFemale)
			{
				key += "Female";
			}
			return Localization.LocalizeString(other.IsFemale, key, other, ourSim);
		}

		public string PassiveText(SimDescription ourSim, SimDescription other)
		{
			string key							= mPassiveText;
			if (ourSim.IsFemale)
			{
				key += "Female";
			}
			return Localization.LocalizeString(other.IsFemale, key, other, ourSim);
		}

		/// <summary>
		/// Writes the context's enum name as a reference string. Reading converts it back through
		/// GetStcEnumValue and returns the registered instance, giving null if the string is null
		/// or the context is not in the registry.
		/// </summary>
		internal class Formatter : IPersistFormatter
		{
			public object Precreate(FastStreamReader reader, IPersistReader persistReader, Type type)
			{
				string stcStr							= (string)persistReader.ReadReference();
				if (stcStr == null)
				{
					return null;
				}

				ShortTermContextTypes stc = Relationship.GetStcEnumValue(stcStr);

				return STCData.Get(stc);
			}

			/// <summary>
			/// An object that already exists is left as it is; only a null object is resolved
			/// through Precreate.
			/// </summary>
			public void Read(ref object obj, FastStreamReader reader, IPersistReader persistReader, Type type)
			{
				if (obj == null)
				{
					obj = Precreate(reader, persistReader, type);
				}
			}

			public void Write(object obj, FastStreamWriter writer, IPersistWriter persistWriter)
			{
				persistWriter.WriteReference(((STCData)obj).Name.ToString());
			}
		}

		/// <summary>
		/// Evaluates the line through both points, working back from the second point. Example:
		/// (20, 1) and (60, 3) at 40: slope 2/40 = 0.05, offset 60 - 40 = 20, result 3 - 20 * 0.05
		/// = 2. GetCommodityChange only calls it when x1 &lt;= value &lt; x2, which requires x1
		/// &lt; x2, so the divisor is never zero there.
		/// </summary>
		private static float Lerp(float x1, float y1, float x2, float y2, float atPointX)
		{
			// y = mx + b
			float m		= y2 - y1;
			m /= (x2 - x1);
			float coordsOffsetFromSorted = (x2 - atPointX);
			return y2 - coordsOffsetFromSorted * m;
		}

	};

}
