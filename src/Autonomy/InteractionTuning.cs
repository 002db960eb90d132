/*
 * Loads autonomy tuning for one interaction on one object from an XML document and offers text
 * searches over collections of the resulting InteractionTuning objects. LoadTuning indexes every
 * element of the document by tag name with XmlElementLookup and reads the names and code versions.
 * It then builds the instance, whose constructor registers it in the static sAllTunings map, and
 * fills checks, Availability (through LoadAvailability), disallow flags, a Tradeoff made from
 * commodity changes (through ReadCommodityChange and its helpers) and posture preconditions.
 * FilterList walks a dictionary such as sAllTunings and keeps the entries whose chosen field
 * contains a search string, ignoring case, using the private matching helpers. Several boolean
 * settings live as bits in mFlags, changed only through AddFlags, RemoveFlags and SetFlags, and
 * the LoadField handlers add bits back from stored values.
 */
namespace Sims3.Gameplay.Autonomy
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI.Hud;

    [Persistable]
    public class InteractionTuning : IPersistGroupAffinity
    {
        /// <summary>
        /// Selects which test FilterList applies. FirstType and InteractionName share the value 0,
        /// so the FirstType case in FilterList is also the interaction-name search. All keeps every
        /// entry, and LastType has no case there, so filtering by it returns an empty dictionary.
        /// </summary>
        public enum FieldType
        {
            FirstType = 0,
            InteractionName = 0,
            ObjectName = 1,
            OutputCommodity = 2,
            RequiresPosture = 3,
            InvolvesTrait = 4,
            InvolvesBuff = 5,
            Check = 6,
            RestrictsAge = 7,
            AcceptsAge = 8,
            RequiredMotive = 9,
            RequiredSkill = 10,
            RequiredCareer = 11,
            InputCommodity = 12,
            ActionTopic = 13,
            All = 14,
            LastType = 15,
        }

        /// <summary>
        /// Tag names that ReadCommodityChange parses an element's local name against to choose a
        /// reader, so renaming a member changes which XML tag it accepts.
        /// </summary>
        private enum CommodityChangeType : byte
        {
            TimeToRoute = 0,
            Requirement = 1,
            EvaluableChange = 2,
            Change = 3,
        }

        /// <summary>
        /// Bit set stored in mFlags. Each named member is a distinct single bit, so members combine
        /// with | and HasFlags can test several at once.
        /// </summary>
        [Flags]
        internal enum FlagField : byte
        {
            None = 0x0,
            ConsiderCodeVersion = 1 << 0, // Set if we need to do codeVersion checks
            /// <summary>
            /// Set or cleared by LoadTuning from the ActionTopic element's
            /// ActionTopicUnavailableAfterActionFinishes attribute.
            /// </summary>
            ActionTopicUnavailableAfterActionFinishes = 1 << 1,
            /// <summary>
            /// This bit and the two below are set from Disallow elements by LoadTuning, and only
            /// when the matching attribute is non-empty.
            /// </summary>
            DisallowAutonomous = 1 << 2,
            DisallowUserDirected = 1 << 3,
            DisallowPlayerSim = 1 << 4
        }

        /// <summary>
        /// LoadAvailability ORs this into the age/species mask when an AgeSpecies element is read
        /// after Toddlers was already set to true.
        /// </summary>
        private const CASAGSAvailabilityFlags HumanToddlerFlag = (CASAGSAvailabilityFlags)1;

        /// <summary>
        /// This stores data about the XML elements in a specific section of a xml file.
        /// The name of each element is used as a key to generate a list of elements
        /// that match that key.  e.g. if there are ten elements with the name "Change"
        /// then element-lookup["Change"] will give the list of those ten elements.
        /// This is more efficient in most cases than repeatedly traversing the XML document.
        /// </summary>
        class XmlElementLookup
        {
            /// <summary>
            /// Element lists keyed by tag name, filled once by the constructor and only read
            /// afterwards.
            /// </summary>
            Dictionary<string, List<XmlElement>> mDatabase = new Dictionary<string, List<XmlElement>>();
            List<XmlElement> mEmptyList = new List<XmlElement>(); // used as the return value when a name has no elements with that name

            /// <summary>
            /// Indexes the descendants of root, not root itself, because scanning starts at its
            /// first child. When a document is passed, non-element top-level nodes such as an XML
            /// declaration are skipped, since FindAllXmlElements records only element nodes.
            /// </summary>
            public XmlElementLookup(XmlNode root)
            {
                XmlNode node = root.FirstChild;
                if (node != null)
                {
                    FindAllXmlElements(node);
                }
            }

            /// <summary>
            /// Returns the stored list for name, or the shared empty list when no element had that
            /// name. Callers should only read the result: adding to the empty list would make it
            /// non-empty for every later missing name on this lookup.
            /// </summary>
            public List<XmlElement> this[string name]
            {
                get
                {
                    List<XmlElement> elements;
                    if (mDatabase.TryGetValue(name, out elements))
                    {
                        return elements;
                    }
                    return mEmptyList;
                }
            }

            /// <summary>
            /// Walks n and each following sibling, records every element under its Name, then
            /// recurses into that element's children before moving on, so each list ends up in
            /// document order. Text, comment and other non-element nodes are neither recorded nor
            /// descended into. Recursion depth equals the element nesting depth.
            /// </summary>
            private void FindAllXmlElements(XmlNode n)
            {
                for (; n != null; n = n.NextSibling)
                {
                    if (n.NodeType == XmlNodeType.Element)
                    {
                        // Name is the qualified name, so a prefixed tag is stored under its prefix
                        // and will not be found by the bare name.
                        string name = n.Name;
                        List<XmlElement> elementList;
                        if (!mDatabase.TryGetValue(name, out elementList))
                        {
                            elementList = new List<XmlElement>();
                            mDatabase[name] = elementList;
                        }
                        elementList.Add((XmlElement)n);
                        XmlNode firstChild = n.FirstChild;
                        if (firstChild != null)
                        {
                            FindAllXmlElements(firstChild);
                        }
                    }
                }
            }
        };

        /// <summary>
        /// Packed boolean settings; read and written only through HasFlags, AddFlags, RemoveFlags
        /// and SetFlags.
        /// </summary>
        private FlagField mFlags;
        /// <summary>
        /// Full names come from the Interaction and Object elements. Short names come from the
        /// caller or, when either is empty, are derived from the full names by LoadTuning.
        /// </summary>
        public readonly string FullInteractionName;
        public readonly string FullObjectName;
        public readonly string ShortInteractionName;
        public readonly string ShortObjectName;
        /// <summary>
        /// LoadTuning leaves this null when the document is loaded in game without
        /// considerCodeVersion, and sets an empty array when versions were requested but none
        /// parsed.
        /// </summary>
        public ProductVersion[] CodeVersion;
        /// <summary>
        /// The scoring method's name as written in the ScoringFunction element, kept as text beside
        /// the delegate that Autonomy.GetScoringFunction resolves from it.
        /// </summary>
        public string ScoringFunctionString;
        /// <summary>
        /// Null unless a Tradeoff contains an ActionTopic element; FilterList checks for null
        /// before searching it.
        /// </summary>
        public string ActionTopic;
        public ScoringFunctionDelegate ScoringFunction;
        /// <summary>
        /// Set only when the ScoringFunction element has a non-empty specificCommodity attribute;
        /// otherwise it keeps the enum's default value.
        /// </summary>
        public CommodityKind ScoringFunctionOnlyAppliesToSpecificCommodity;
        /// <summary>
        /// Read from the ScoringFunction element's alwaysChooseBest attribute; unchanged when there
        /// is no such element.
        /// </summary>
        public bool AlwaysChooseBest;
        /// <summary>
        /// Replaced by each Tradeoff element LoadTuning reads, so with several Tradeoff elements
        /// the last one in document order wins. NewTuning supplies an empty one instead, and the
        /// input and output searches return false when it is null.
        /// </summary>
        public Tradeoff mTradeoff;
        /// <summary>
        /// Checks read from the direct Check children of Current_Tuning elements, in document
        /// order; HasCheck searches their type names.
        /// </summary>
        public List<CheckWhat> mChecks = new List<CheckWhat>();
        /// <summary>
        /// Filled by LoadAvailability. Its trait and buff lists are created there on first use if
        /// they are null.
        /// </summary>
        public Availability Availability = new Availability();
        /// <summary>
        /// Null unless the document has at least one PosturePrecondition element; UsesPosture
        /// treats null as no match.
        /// </summary>
        public PosturePreconditionOptionsData PosturePreconditions;

        /// <summary>
        /// Built once when the type is initialized; AcceptsAge and RestrictsAge iterate it in the
        /// order GetAgesAndSpeciesList produced.
        /// </summary>
        public static List<CASAGSAvailabilityFlags> AgesAndSpeciesList = GetAgesAndSpeciesList();
        /// <summary>
        /// Every tuning built through the public constructor registers here, keyed by the 32-bit
        /// hash of FullInteractionName followed directly by FullObjectName. A second tuning for the
        /// same pair replaces the first.
        /// </summary>
        public static Dictionary<uint, InteractionTuning> sAllTunings = new Dictionary<uint, InteractionTuning>();

        // Constructor
        public InteractionTuning(string fullInteractionName, string fullObjectName, string shortInteractionName, string shortObjectName, ProductVersion[] codeVersion, bool considerCodeVersion)
        {
            Availability = new Availability();

            FullInteractionName = fullInteractionName;
            FullObjectName = fullObjectName;
            ShortInteractionName = shortInteractionName;
            ShortObjectName = shortObjectName;
            CodeVersion = codeVersion;
            // Only the ConsiderCodeVersion bit is set here; the other flags start cleared and are
            // set later by LoadTuning.
            SetFlags(FlagField.ConsiderCodeVersion, considerCodeVersion);

            // Registering in the constructor means every public construction, including those made
            // by NewTuning and LoadTuning, overwrites whatever tuning was already stored for the
            // same interaction/object pair. The key comes from plain concatenation with no
            // separator between the two names.
            string interactionNameObjectPair = FullInteractionName + FullObjectName;
            uint hash = ResourceUtils.HashString32(interactionNameObjectPair);
            sAllTunings[hash] = this;
        }

        // FACTORY FUNCTION
        public static InteractionTuning NewTuning(string fullInteractionName, string fullObjectName, string shortInteractionName, string shortObjectName, ProductVersion[] codeVersion, bool considerCodeVersion)
        {
            // The constructor has already placed newTuning in sAllTunings before its tradeoff is
            // attached.
            InteractionTuning newTuning = new InteractionTuning(fullInteractionName, fullObjectName, shortInteractionName, shortObjectName, codeVersion, considerCodeVersion);
            // A default tradeoff named after the short interaction name with empty input and
            // output lists, so HasInputCommodity and HasOutputCommodity find nothing in a tuning
            // made here.
            newTuning.mTradeoff = new Tradeoff(shortInteractionName, 1, new List<CommodityChange>(), new List<CommodityChange>(), new ArrayList());
            return newTuning;
        }

        // LOAD TUNING
        public static InteractionTuning LoadTuning(string shortInteractionName, string shortObjectName, XmlDocument doc, bool inGame)
        {
            // A null document yields null and registers nothing in sAllTunings.
            if (doc == null)
            {
                return null;
            }

            // One pass indexes every element in the document, including those nested under
            // Tradeoff and Current_Tuning. Later lookups such as Disallow and PosturePrecondition
            // therefore match at any depth.
            XmlElementLookup lookup = new XmlElementLookup(doc);
            List<XmlElement> interactionNodes = lookup["Interaction"];
            // The document must contain an Interaction element and an Object element. Only the
            // first of each is used, and an empty list makes the [0] index throw.
            XmlElement interaction = interactionNodes[0];
            string fullInteractionName = interaction.GetAttribute("name");

            List<XmlElement> objectNodes = lookup["Object"];
            XmlElement obj = objectNodes[0];
            string fullObjectName = obj.GetAttribute("name");

            List<XmlElement> codeVersionList = lookup["CodeVersion"];
            XmlElement codeVersionElement;
            if (codeVersionList.Count > 0)
            {
                codeVersionElement = codeVersionList[0];
            }
            else
            {
                // A missing CodeVersion element is replaced by a new unattached element with no
                // attributes. The reads below then get empty strings from GetAttribute, so
                // considerCodeVersion stays false.
                codeVersionElement = doc.CreateElement("CodeVersion");
            }

            string considerCodeVersionAttr = codeVersionElement.GetAttribute("considerCodeVersion");
            // An absent or empty considerCodeVersion attribute means no version check; only
            // non-empty text is handed to ParserFunctions.ParseBool.
            bool considerCodeVersion = false;
            if (!string.IsNullOrEmpty(considerCodeVersionAttr))
            {
                considerCodeVersion = ParserFunctions.ParseBool(considerCodeVersionAttr);
            }

            List<ProductVersion> newCodeVersionList = null;
            ProductVersion[] codeVersion = null;
            // Versions are parsed when they will be checked, or whenever inGame is false. In game
            // without considerCodeVersion, codeVersion stays null.
            if (considerCodeVersion || !inGame)
            {
                ParserFunctions.TryParseCommaSeparatedList<ProductVersion>(codeVersionElement.GetAttribute("name"), out newCodeVersionList, default(ProductVersion));
                // When versions were wanted but the name list is missing or empty, the check is
                // switched off and an empty array is stored rather than null.
                if (newCodeVersionList == null || newCodeVersionList.Count == 0)
                {
                    considerCodeVersion = false;
                    codeVersion = new ProductVersion[0];
                }
                else
                {
                    codeVersion = newCodeVersionList.ToArray();
                }
            }

            // When either short name is empty, both are recomputed from the full names. For
            // example, A.B.Outer+Inner+Definition gives Outer+Inner+Definition after the last dot,
            // Outer+Inner after cutting at the last plus, and then Inner after the remaining last
            // plus; A.B+Definition gives B. The object name is the text after its last dot, or the
            // whole name if it has none.
            if (shortInteractionName == "" || shortObjectName == "")
            {
                shortInteractionName = fullInteractionName.Substring(fullInteractionName.LastIndexOf('.') + 1);
                if (shortInteractionName.Contains("+"))
                {
                    int index = shortInteractionName.LastIndexOf('+');
                    shortInteractionName = shortInteractionName.Substring(0, index);
                    if (shortInteractionName.Contains("+"))
                    {
                        shortInteractionName = shortInteractionName.Substring(shortInteractionName.LastIndexOf('+') + 1);
                    }
                }
                shortObjectName = fullObjectName.Substring(fullObjectName.LastIndexOf('.') + 1);
            }

            // Constructing the tuning here registers it in sAllTunings, so it stays registered
            // even if a later step, such as Enum.Parse below, throws.
            InteractionTuning interactionTuning = new InteractionTuning(fullInteractionName, fullObjectName, shortInteractionName, shortObjectName, codeVersion, considerCodeVersion);

            // Current_Tuning elements are found at any depth, but only their direct Check children
            // are read.
            List<XmlElement> currentTuningList = lookup["Current_Tuning"];

            foreach (XmlNode node in currentTuningList)
            {
                XmlElement element = node as XmlElement;
                foreach (XmlNode childNode in element.ChildNodes)
                {
                    if (childNode.Name == "Check")
                    {
                        XmlElement checkElement = childNode as XmlElement;
                        string typeString = checkElement.GetAttribute("type");
                        // Enum.Parse is case-sensitive and throws for text that names no CheckType
                        // member, which aborts the rest of the load.
                        CheckType checkType = (CheckType)Enum.Parse(typeof(CheckType), typeString);
                        if (checkElement.HasAttribute("value"))
                        {
                            string valueString = checkElement.GetAttribute("value");
                            float value = 0f;
                            // An unparsable value leaves 0, the same result as an absent
                            // attribute. Parsing follows the current culture's number format.
                            float.TryParse(valueString, out value);
                            interactionTuning.mChecks.Add(new CheckWhat(checkType, value));
                        }
                        else
                        {
                            interactionTuning.mChecks.Add(new CheckWhat(checkType, 0f));
                        }
                    }
                }
            }

            {
                // Availability
                LoadAvailability(lookup, interactionTuning, doc, "BaseAvailability");

                // Disallow
                {
                    // Disallow elements anywhere in the document are applied in order. An absent
                    // or empty attribute leaves its flag unchanged. Other text goes through
                    // bool.TryParse, which accepts true or false in any letter case and gives
                    // false for anything else, so a misspelt value clears the flag. Later elements
                    // override earlier ones attribute by attribute.
                    List<XmlElement> disallowElements = lookup["Disallow"];
                    XmlElement disallowElement;
                    foreach (XmlElement element2 in disallowElements)
                    {
                        disallowElement = element2 as XmlElement;
                        string disallowAutonomousString = disallowElement.GetAttribute("DisallowAutonomous");
                        if (disallowAutonomousString != "")
                        {
                            bool disallowAutonomous;
                            bool.TryParse(disallowAutonomousString, out disallowAutonomous);
                            interactionTuning.SetFlags(FlagField.DisallowAutonomous, disallowAutonomous);
                        }
                        string disallowUserDirectedString = disallowElement.GetAttribute("DisallowUserDirected");
                        if (disallowUserDirectedString != "")
                        {
                            bool disallowUserDirected;
                            bool.TryParse(disallowUserDirectedString, out disallowUserDirected);
                            interactionTuning.SetFlags(FlagField.DisallowUserDirected, disallowUserDirected);
                        }
                        string disallowPlayerSimString = disallowElement.GetAttribute("DisallowPlayerSim");
                        if (disallowPlayerSimString != "")
                        {
                            bool disallowPlayerSim;
                            bool.TryParse(disallowPlayerSimString, out disallowPlayerSim);
                            interactionTuning.SetFlags(FlagField.DisallowPlayerSim, disallowPlayerSim);
                        }
                    }
                }

                // Others...
                {
                    // Tradeoff XML
                    List<XmlElement> tradeoffElements = lookup["Tradeoff"];
                    // Each Tradeoff element is parsed on its own and replaces mTradeoff, so with
                    // several Tradeoff elements the last in document order decides the tradeoff. A
                    // later Tradeoff without a ScoringFunction or ActionTopic child keeps the
                    // tuning-level values set from an earlier one.
                    foreach (XmlElement element3 in tradeoffElements)
                    {
                        // A lookup limited to this tradeoff's descendants, so its children are not
                        // mixed with same-named elements elsewhere in the document.
                        XmlElementLookup tradeoffLookup = new XmlElementLookup(element3);
                        string name = element3.GetAttribute("name");

                        // Scoring function
                        {
                            // Only the first ScoringFunction element is read; the assert reports
                            // when there are more.
                            List<XmlElement> scoringFunctionNodes = tradeoffLookup["ScoringFunction"];
                            XmlElement scoringFunctionElement;
                            Autonomy.Assert(scoringFunctionNodes.Count <= 1, "Tradeoff must contain <= 1 scoringFunctionNodes node");
                            if (scoringFunctionNodes.Count > 0)
                            {
                                scoringFunctionElement = scoringFunctionNodes[0];
                                string alwaysChooseBestString = scoringFunctionElement.GetAttribute("alwaysChooseBest");
                                // The attribute text goes to ParserFunctions.ParseBool even when
                                // it is empty, which is the case when the attribute is missing.
                                bool alwaysChooseBest = ParserFunctions.ParseBool(alwaysChooseBestString);
                                string methodName = scoringFunctionElement.GetAttribute("name");
                                interactionTuning.ScoringFunctionString = methodName;
                                interactionTuning.ScoringFunction = Autonomy.GetScoringFunction(methodName);
                                interactionTuning.AlwaysChooseBest = alwaysChooseBest;
                                string specificCommodityString = scoringFunctionElement.GetAttribute("specificCommodity");
                                // GetAttribute returns an empty string, not null, for a missing
                                // attribute, so the empty comparison is what skips absent values
                                // here.
                                if (specificCommodityString != null && specificCommodityString != "")
                                {
                                    ParserFunctions.TryParseEnum<CommodityKind>(specificCommodityString, out interactionTuning.ScoringFunctionOnlyAppliesToSpecificCommodity, CommodityKind.None);
                                }
                            }
                        }

                        // Action Topic
                        {
                            List<XmlElement> actionTopicNodes = tradeoffLookup["ActionTopic"];
                            XmlElement actionTopicElement;
                            Autonomy.Assert(actionTopicNodes.Count <= 1, "Too many action topics");
                            if (actionTopicNodes.Count > 0)
                            {
                                actionTopicElement = actionTopicNodes[0];
                                string actionTopic = actionTopicElement.GetAttribute("name");
                                interactionTuning.ActionTopic = actionTopic;
                                string actionTopicUnavailableAfterActionFinishesString = actionTopicElement.GetAttribute("ActionTopicUnavailableAfterActionFinishes");
                                // The flag is set or cleared from the attribute, so a later
                                // ActionTopic element can clear a bit that an earlier one set.
                                interactionTuning.SetFlags(FlagField.ActionTopicUnavailableAfterActionFinishes, ParserFunctions.ParseBool(actionTopicUnavailableAfterActionFinishesString));
                            }
                        }

                        // Allow route lead in
                        bool allowRouteLeadIn = true;
                        {
                            // Route lead-in defaults to allowed when there is no RouteLeadIn
                            // element, while the exit, join and reinforcement settings below
                            // default to false.
                            List<XmlElement> routeLeadInNodes = tradeoffLookup["RouteLeadIn"];
                            XmlElement routeLeadInElement;
                            Autonomy.Assert(routeLeadInNodes.Count <= 1, "Tradeoff must contain <=1 route lead in node.");
                            if (routeLeadInNodes.Count > 0)
                            {
                                routeLeadInElement = routeLeadInNodes[0];
                                string allowedString = routeLeadInElement.GetAttribute("allowed");
                                allowRouteLeadIn = ParserFunctions.ParseBool(allowedString);
                            }
                        }

                        // localization
                        bool useLocalization = false;
                        {
                            // Without a Localization element the tradeoff does not use
                            // localization; with one, autoGenerate decides.
                            List<XmlElement> localization = tradeoffLookup["Localization"];
                            XmlElement localizationElement;
                            Autonomy.Assert(localization.Count <= 1, "Tradeoff must contain <= 1 Localization node");
                            if (localization.Count > 0)
                            {
                                localizationElement = localization[0];
                                string autoGenerateString = localizationElement.GetAttribute("autoGenerate");
                                useLocalization = ParserFunctions.ParseBool(autoGenerateString);
                            }
                        }

                        // Time Estimate
                        float timeEstimate = 0f;
                        // Without a Time element the estimate starts at 0, which is later raised
                        // to 1, and route time is added. A Time element replaces both values.
                        bool addRouteToTime = true;
                        {
                            List<XmlElement> timeEstimateNodes = tradeoffLookup["Time"];
                            XmlElement timeEstimateElement;
                            Autonomy.Assert(timeEstimateNodes.Count <= 1, "Tradeoff must contain <= 1 Time node");
                            if (timeEstimateNodes.Count > 0)
                            {
                                timeEstimateElement = timeEstimateNodes[0];
                                string estimateString = timeEstimateElement.GetAttribute("value");
                                // An unparsable value leaves timeEstimate at 0. A Time-commodity
                                // input read below can still replace it.
                                float.TryParse(estimateString, out timeEstimate);
                                string addRouteString = timeEstimateElement.GetAttribute("addRoute");
                                addRouteToTime = ParserFunctions.ParseBool(addRouteString);
                            }
                        }

                        bool funExit = false;
                        bool stressExit = false;
                        bool interruptible = false;
                        {
                            // Exit attributes are read only from the first Exit element; all three
                            // stay false without one.
                            List<XmlElement> exitNodes = tradeoffLookup["Exit"];
                            XmlElement exitElement;
                            Autonomy.Assert(exitNodes.Count <= 1, "Tradeoff must contain <= 1 Exit node");
                            if (exitNodes.Count > 0)
                            {
                                exitElement = exitNodes[0];
                                string funExitString = exitElement.GetAttribute("funExit");
                                funExit = ParserFunctions.ParseBool(funExitString);
                                string stressExitString = exitElement.GetAttribute("stressExit");
                                stressExit = ParserFunctions.ParseBool(stressExitString);
                                string interruptibleString = exitElement.GetAttribute("interruptible");
                                interruptible = ParserFunctions.ParseBool(interruptibleString);
                            }
                        }

                        bool joinable = false;
                        {
                            // Joinability is false unless an AskJoinInteraction element says
                            // otherwise.
                            List<XmlElement> joinNodes = tradeoffLookup["AskJoinInteraction"];
                            XmlElement joinElement;
                            Autonomy.Assert(joinNodes.Count <= 1, "Tradeoff must contain <= 1 AskJoinInteraction node");
                            if (joinNodes.Count > 0)
                            {
                                joinElement = joinNodes[0];
                                string joinableString = joinElement.GetAttribute("joinable");
                                joinable = ParserFunctions.ParseBool(joinableString);
                            }
                        }

                        bool allowPraiseAutonomousReinforcement = false;
                        bool allowScoldAutonomousReinforcement = false;
                        {
                            List<XmlElement> allowAutoPrefNodes = tradeoffLookup["AllowAutonomousReinforcement"];
                            XmlElement allowAutoPrefElement;
                            Autonomy.Assert(allowAutoPrefNodes.Count <= 1, "Tradeoff must contain <= 1 AllowAutonomousReinforcement node");
                            if (allowAutoPrefNodes.Count > 0)
                            {
                                allowAutoPrefElement = allowAutoPrefNodes[0];
                                string allowPraise = allowAutoPrefElement.GetAttribute("allowPraise");
                                allowPraiseAutonomousReinforcement = ParserFunctions.ParseBool(allowPraise);
                                // The same local is reused to read allowScold from the same
                                // element.
                                allowPraise = allowAutoPrefElement.GetAttribute("allowScold");
                                allowScoldAutonomousReinforcement = ParserFunctions.ParseBool(allowPraise);
                            }
                        }

                        // Commodity changes parsed from the Input and Output children. An element
                        // that fails to parse is dropped and the load continues.
                        List<CommodityChange> inputs = new List<CommodityChange>();
                        List<CommodityChange> outputs = new List<CommodityChange>();
                        {
                            List<XmlElement> inputNodes = tradeoffLookup["Input"];
                            XmlElement inputElement;
                            Autonomy.Assert(inputNodes.Count <= 1, "Tradeoff must contain <=1 node");
                            if (inputNodes.Count > 0)
                            {
                                inputElement = inputNodes[0];
                                // GetElementsByTagName finds Change elements at any depth below
                                // Input, in document order.
                                XmlNodeList changeNodes = inputElement.GetElementsByTagName("Change");
                                foreach (XmlElement element in changeNodes)
                                {
                                    CommodityChange change = ReadCommodityChange(element);
                                    if (change == null)
                                    {
                                        continue;
                                    }
                                    // A Time-commodity input is not kept as an input. Its constant
                                    // change becomes the time estimate and overrides the Time
                                    // element read above. With several such inputs the last one
                                    // wins.
                                    if (change.Commodity != CommodityKind.Time)
                                    {
                                        inputs.Add(change);
                                    }
                                    else
                                    {
                                        timeEstimate = change.ConstantChange;
                                    }
                                }
                            }
                        }
                        {
                            List<XmlElement> outputNodes = tradeoffLookup["Output"];
                            XmlElement outputElement;
                            Autonomy.Assert(outputNodes.Count <= 1, "Tradeoff must contain <=1 node");
                            if (outputNodes.Count > 0)
                            {
                                outputElement = outputNodes[0];
                                // Outputs keep every parsed change, Time commodities included.
                                XmlNodeList changeNodes = outputElement.GetElementsByTagName("Change");
                                foreach (XmlElement element in changeNodes)
                                {
                                    CommodityChange change = ReadCommodityChange(element);
                                    if (change != null)
                                    {
                                        outputs.Add(change);
                                    }
                                }
                            }
                        }

                        Tradeoff tradeoff = Tradeoffs.New(name, 0, inputs, outputs);
                        // Every setting parsed from this tradeoff is copied onto the new Tradeoff.
                        // The scoring function and action topic went onto the tuning itself
                        // instead.
                        tradeoff.UseLocalization = useLocalization;
                        tradeoff.TimeEstimate = timeEstimate;
                        // A zero estimate, coming from a missing or unparsable Time value or from
                        // a zero Time input, becomes 1. The stored TimeEstimate is therefore never
                        // 0 here; a negative value is kept as it is.
                        if (tradeoff.TimeEstimate == 0f)
                        {
                            tradeoff.TimeEstimate = 1f;
                        }
                        tradeoff.AddRouteToTime = addRouteToTime;
                        tradeoff.AllowRouteLeadIn = allowRouteLeadIn;
                        tradeoff.Interruptible = interruptible;
                        tradeoff.FunExit = funExit;
                        tradeoff.StressExit = stressExit;
                        tradeoff.JoinableInteraction = joinable;
                        tradeoff.AllowPraiseAutonomousReinforcement = allowPraiseAutonomousReinforcement;
                        tradeoff.AllowScoldAutonomousReinforcement = allowScoldAutonomousReinforcement;
                        interactionTuning.mTradeoff = tradeoff;
                    }

                    // Preconditions
                    List<XmlElement> preconditionElements = lookup["PosturePrecondition"];
                    // Posture preconditions come from PosturePrecondition elements anywhere in the
                    // document. The data object is created whenever at least one exists, even if
                    // every option is later skipped.
                    if (preconditionElements.Count > 0)
                    {
                        PosturePreconditionOptionsData posturePreconditions = new PosturePreconditionOptionsData();
                        foreach (XmlElement element in preconditionElements)
                        {
                            string name = element.GetAttribute("name");
                            // The value defaults to 1 when absent. A present but unparsable value
                            // is reported and skips this option entirely.
                            float value = 1f;
                            if (element.HasAttribute("value"))
                            {
                                string valueAttr = element.GetAttribute("value");
                                if (!float.TryParse(valueAttr, out value))
                                {
                                    Autonomy.AssertFail("InteractionTuning: " + shortInteractionName + ": Malformed value \"" + valueAttr + "\"" + "for precondition " + name);
                                    continue;
                                }
                            }
                            CommodityKind postureName;
                            // The option is kept only when the parsed commodity passes
                            // CommodityTest.IsPosture; otherwise it is reported and skipped.
                            ParserFunctions.TryParseEnum<CommodityKind>(name, out postureName, CommodityKind.None);
                            if (!CommodityTest.IsPosture(postureName))
                            {
                                Autonomy.AssertFail("InteractionTuning: " + shortInteractionName + ": Posture precondition commodity " + name + " is not a posture");
                                continue;
                            }
                            // Check elements at any depth under this precondition become its
                            // conditions. Each must pass IsPostureCheck; one that fails is
                            // reported and dropped on its own, and the option is still added.
                            XmlNodeList conditions = element.GetElementsByTagName("Check");
                            PosturePreconditionSetData setData = new PosturePreconditionSetData(postureName, value);
                            if (conditions.Count > 0)
                            {
                                foreach (XmlElement condElement in conditions)
                                {
                                    string condName = condElement.GetAttribute("name");
                                    CommodityKind condCommodity;
                                    ParserFunctions.TryParseEnum<CommodityKind>(condName, out condCommodity, CommodityKind.None);
                                    if (!CommodityTest.IsPostureCheck(condCommodity))
                                    {
                                        Autonomy.AssertFail("InteractionTuning: " + shortInteractionName + ": Precondition check commodity " + condName + " for " + name + " is not a precondition check");
                                        continue;
                                    }
                                    setData.AddCheck(condCommodity);
                                }
                            }
                            // Options are added in document order.
                            posturePreconditions.AddOption(setData);
                        }
                        interactionTuning.PosturePreconditions = posturePreconditions;
                    }
                }
            }

            // The returned object is the same instance now stored in sAllTunings.
            return interactionTuning;
        }

        /// <summary>
        /// Applies every direct child of each element named name to tuning.Availability, choosing a
        /// branch by the child's tag. Tags with no branch are ignored. When several children set
        /// the same field, the last in document order wins, and fields whose tags are absent keep
        /// their previous values.
        /// </summary>
        static void LoadAvailability(XmlElementLookup xmlElements, InteractionTuning tuning, XmlDocument doc, string name)
        {
            List<XmlElement> baseAvailabilityList = xmlElements[name];
            foreach (XmlNode node in baseAvailabilityList)
            {
                XmlElement element = node as XmlElement;
                foreach (XmlNode childNode in element.ChildNodes)
                {
                    string childName = childNode.Name;
                    switch (childName)
                    {
                        // Every age attribute is parsed with bool.TryParse, so a missing or
                        // unrecognised attribute sets that age to false rather than leaving it
                        // unchanged.
                        case "Age":
                            {
                                XmlElement ageElement = childNode as XmlElement;
                                string childrenString = ageElement.GetAttribute("Children");
                                string adultsString = ageElement.GetAttribute("Adults");
                                string toddlerString = ageElement.GetAttribute("Toddlers");
                                string teensString = ageElement.GetAttribute("Teens");
                                string eldersString = ageElement.GetAttribute("Elders");
                                bool childrenAvailability;
                                bool.TryParse(childrenString, out childrenAvailability);
                                tuning.Availability.Children = childrenAvailability;
                                bool adultAvailability;
                                bool.TryParse(adultsString, out adultAvailability);
                                tuning.Availability.Adults = adultAvailability;
                                bool toddlerAvailability;
                                bool.TryParse(toddlerString, out toddlerAvailability);
                                tuning.Availability.Toddlers = toddlerAvailability;
                                bool teensAvailability;
                                bool.TryParse(teensString, out teensAvailability);
                                tuning.Availability.Teens = teensAvailability;
                                bool eldersAvailability;
                                bool.TryParse(eldersString, out eldersAvailability);
                                tuning.Availability.Elders = eldersAvailability;
                                break;
                            }
                        // Both tag names replace the whole age/species mask. Only AgeSpecies adds
                        // HumanToddlerFlag, and only when Toddlers is already true, so an Age
                        // element must be processed before it for the flag to be added.
                        case "AgeSpeciesAvail":
                        case "AgeSpecies":
                            {
                                XmlElement ageSpeciesElement = childNode as XmlElement;
                                string ageSpeciesString = ageSpeciesElement.GetAttribute("AgeSpeciesValue");
                                tuning.Availability.AgeSpeciesAvailabilityFlags = ParserFunctions.ParseAllowableAgeSpecies(ageSpeciesString);
                                if (childName == "AgeSpecies" && tuning.Availability.Toddlers)
                                {
                                    tuning.Availability.AgeSpeciesAvailabilityFlags |= HumanToddlerFlag;
                                }
                                break;
                            }
                        // Parsed straight into the Availability fields. A failed float parse
                        // stores 0, and a missing or unrecognised MotiveBelowCheck clears that
                        // flag.
                        case "MotiveThreshold":
                            {
                                XmlElement thresholdElement = childNode as XmlElement;
                                string motiveTypeString = thresholdElement.GetAttribute("MotiveThresholdType");
                                string value = thresholdElement.GetAttribute("MotiveThresholdValue");
                                string motiveBelowCheckString = thresholdElement.GetAttribute("MotiveBelowCheck");
                                ParserFunctions.TryParseEnum<CommodityKind>(motiveTypeString, out tuning.Availability.MotiveThresholdType, CommodityKind.None);
                                float.TryParse(value, out tuning.Availability.MotiveThresholdValue);
                                bool motiveBelowCheck;
                                bool.TryParse(motiveBelowCheckString, out motiveBelowCheck);
                                tuning.Availability.SetFlags(Availability.FlagField.MotiveBelowCheck, motiveBelowCheck);
                                break;
                            }
                        case "MoodThreshold":
                            {
                                XmlElement thresholdElement = childNode as XmlElement;
                                string moodTypeString = thresholdElement.GetAttribute("MoodThresholdType");
                                // A failed float parse of the mood value stores 0.
                                ParserFunctions.TryParseEnum<MoodThresholdType>(moodTypeString, out tuning.Availability.MoodThresholdType, default(MoodThresholdType));
                                string value = thresholdElement.GetAttribute("MoodThresholdValue");
                                float.TryParse(value, out tuning.Availability.MoodThresholdValue);
                                break;
                            }
                        // A failed int parse stores 0. GetAvailabilitySkillLevel later reports
                        // this value when asked about the matching skill.
                        case "SkillThreshold":
                            {
                                XmlElement thresholdElement = childNode as XmlElement;
                                string skillTypeString = thresholdElement.GetAttribute("SkillThresholdType");
                                string value = thresholdElement.GetAttribute("SkillThresholdValue");
                                ParserFunctions.TryParseEnum<SkillNames>(skillTypeString, out tuning.Availability.SkillThresholdType, SkillNames.None);
                                int.TryParse(value, out tuning.Availability.SkillThresholdValue);
                                break;
                            }
                        // Only trait names that parse are added. The list is created on first use,
                        // and duplicates are kept.
                        case "ExcludingTrait":
                            {
                                XmlElement traitElement = childNode as XmlElement;
                                string typeString = traitElement.GetAttribute("type");
                                TraitNames type = TraitNames.Unknown;
                                if (ParserFunctions.TryParseEnum<TraitNames>(typeString, out type, TraitNames.Unknown))
                                {
                                    if (tuning.Availability.ExcludingTraits == null)
                                    {
                                        tuning.Availability.ExcludingTraits = new List<TraitNames>();
                                    }
                                    tuning.Availability.ExcludingTraits.Add(type);
                                }
                                break;
                            }
                        // Same handling as ExcludingTrait, but for the list of required traits.
                        case "RequiredTrait":
                            {
                                XmlElement traitElement = childNode as XmlElement;
                                string typeString = traitElement.GetAttribute("type");
                                TraitNames type = TraitNames.Unknown;
                                if (ParserFunctions.TryParseEnum<TraitNames>(typeString, out type, TraitNames.Unknown))
                                {
                                    if (tuning.Availability.RequiredTraits == null)
                                    {
                                        tuning.Availability.RequiredTraits = new List<TraitNames>();
                                    }
                                    tuning.Availability.RequiredTraits.Add(type);
                                }
                                break;
                            }
                        // A failed level parse stores 0. IncludePastCareers is set or cleared from
                        // its attribute, so a missing attribute clears it.
                        case "CareerThreshold":
                            {
                                XmlElement careerElement = childNode as XmlElement;
                                string typeString = careerElement.GetAttribute("CareerThresholdType");
                                string valueString = careerElement.GetAttribute("CareerThresholdValue");
                                string includePastString = careerElement.GetAttribute("IncludePastCareers");
                                ParserFunctions.TryParseEnum<OccupationNames>(typeString, out tuning.Availability.CareerThresholdType, OccupationNames.Undefined);
                                int.TryParse(valueString, out tuning.Availability.CareerThresholdValue);
                                bool include;
                                bool.TryParse(includePastString, out include);
                                tuning.Availability.SetFlags(Availability.FlagField.IncludePastCareers, include);
                                break;
                            }
                        // Buff names that parse are appended, creating the list on first use; this
                        // branch and the next differ only in the target list.
                        case "ExcludingBuff":
                            {
                                XmlElement buffElement = childNode as XmlElement;
                                string typeString = buffElement.GetAttribute("type");
                                BuffNames type = BuffNames.Undefined;
                                if (ParserFunctions.TryParseEnum<BuffNames>(typeString, out type, BuffNames.Undefined))
                                {
                                    if (tuning.Availability.ExcludingBuffs == null)
                                    {
                                        tuning.Availability.ExcludingBuffs = new List<BuffNames>();
                                    }
                                    tuning.Availability.ExcludingBuffs.Add(type);
                                }
                                break;
                            }
                        case "RequiredBuff":
                            {
                                XmlElement buffElement = childNode as XmlElement;
                                string typeString = buffElement.GetAttribute("type");
                                BuffNames type = BuffNames.Undefined;
                                if (ParserFunctions.TryParseEnum<BuffNames>(typeString, out type, BuffNames.Undefined))
                                {
                                    if (tuning.Availability.RequiredBuffs == null)
                                    {
                                        tuning.Availability.RequiredBuffs = new List<BuffNames>();
                                    }
                                    tuning.Availability.RequiredBuffs.Add(type);
                                }
                                break;
                            }
                        // Lot permissions default to false when their attribute is absent. The
                        // exception is AllowNonGreetedSimsIfObjectOutsideUserDirected, which
                        // defaults to true when missing or empty; a non-empty value that does not
                        // parse still gives false.
                        case "Lot":
                            {
                                XmlElement lotElement = childNode as XmlElement;
                                string nonGreetedString = lotElement.GetAttribute("AllowNonGreetedSimsIfObjectOutside");
                                string nonGreetedUserString = lotElement.GetAttribute("AllowNonGreetedSimsIfObjectOutsideUserDirected");
                                string greetedString = lotElement.GetAttribute("AllowGreetedSims");
                                string communityString = lotElement.GetAttribute("AllowOnCommunityLots");
                                string allString = lotElement.GetAttribute("AllowOnAllLots");
                                bool nonGreeted;
                                bool.TryParse(nonGreetedString, out nonGreeted);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideAutonomous, nonGreeted);
                                if (string.IsNullOrEmpty(nonGreetedUserString))
                                {
                                    tuning.Availability.SetFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideUserDirected, true);
                                }
                                else
                                {
                                    bool nonGreetedUser;
                                    bool.TryParse(nonGreetedUserString, out nonGreetedUser);
                                    tuning.Availability.SetFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideUserDirected, nonGreetedUser);
                                }
                                bool greeted;
                                bool.TryParse(greetedString, out greeted);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowGreetedSims, greeted);
                                bool community;
                                bool.TryParse(communityString, out community);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowOnCommunityLots, community);
                                bool all;
                                bool.TryParse(allString, out all);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowOnAllLots, all);
                                break;
                            }
                        // Type and name lists are read only when RestrictionType parses to a
                        // non-default value. Each list is replaced only when its own parse
                        // succeeds, so a failed parse, or a default restriction type, keeps any
                        // lists set earlier.
                        case "World":
                            {
                                XmlElement worldElement = childNode as XmlElement;
                                if (ParserFunctions.TryParseEnum<WorldRestrictionType>(worldElement.GetAttribute("RestrictionType"), out tuning.Availability.WorldRestrictionType, default(WorldRestrictionType)))
                                {
                                    if (tuning.Availability.WorldRestrictionType != default(WorldRestrictionType))
                                    {
                                        string types = worldElement.GetAttribute("Types");
                                        List<WorldType> typeList;
                                        if (ParserFunctions.TryParseCommaSeparatedList<WorldType>(types, out typeList, (WorldType)(-1)))
                                        {
                                            tuning.Availability.WorldRestrictionWorldTypes = typeList;
                                        }
                                        string names = worldElement.GetAttribute("Names");
                                        List<WorldName> nameList;
                                        if (ParserFunctions.TryParseCommaSeparatedList<WorldName>(names, out nameList, (WorldName)(-1)))
                                        {
                                            tuning.Availability.WorldRestrictionWorldNames = nameList;
                                        }
                                    }
                                }
                                break;
                            }
                        case "Occult":
                            {
                                XmlElement occultElement = childNode as XmlElement;
                                OccultRestrictionType restrictionType;
                                ParserFunctions.TryParseEnum<OccultRestrictionType>(occultElement.GetAttribute("OccultRestrictionType"), out restrictionType, default(OccultRestrictionType));
                                tuning.Availability.OccultRestrictionType = restrictionType;
                                string occultString = occultElement.GetAttribute("OccultTypes");
                                // Occult types accept either a 0x-prefixed hexadecimal mask, where
                                // 0x10 gives 16 and unparsable hex gives None, or any other text
                                // handed to ParserFunctions.ParseInt with 0 as its fallback
                                // argument.
                                if (occultString.StartsWith("0x"))
                                {
                                    int value;
                                    // NumberStyles.HexNumber does not accept a 0x prefix, which is
                                    // why the first two characters are removed first.
                                    bool success = int.TryParse(occultString.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value);
                                    if (success)
                                    {
                                        tuning.Availability.OccultRestrictions = (OccultTypes)value;
                                    }
                                    else
                                    {
                                        tuning.Availability.OccultRestrictions = OccultTypes.None;
                                    }
                                }
                                else
                                {
                                    tuning.Availability.OccultRestrictions = (OccultTypes)ParserFunctions.ParseInt(occultElement.GetAttribute("OccultTypes"), 0);
                                }
                                // A missing or unparsable OccultTypesHumanAllowed counts as true,
                                // so the HumanDisallowed flag is set only by an explicit false.
                                bool humanAllowed;
                                if (!bool.TryParse(occultElement.GetAttribute("OccultTypesHumanAllowed"), out humanAllowed))
                                {
                                    humanAllowed = true;
                                }
                                tuning.Availability.SetFlags(Availability.FlagField.OccultRestrictionsHumanDisallowed, !humanAllowed);
                                break;
                            }
                        // Both room flags are set or cleared from their attributes, so a missing
                        // attribute clears the flag.
                        case "Room":
                            {
                                XmlElement roomElement = childNode as XmlElement;
                                string tombString = roomElement.GetAttribute("AllowInTombRoomAutonomous");
                                bool tomb;
                                bool.TryParse(tombString, out tomb);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowInTombRoomAutonomous, tomb);
                                string allowString = roomElement.GetAttribute("AllowEvenIfNotAllowedInRoomAutonomous");
                                bool allow;
                                bool.TryParse(allowString, out allow);
                                tuning.Availability.SetFlags(Availability.FlagField.AllowEvenIfNotAllowedInRoomAutonomous, allow);
                                break;
                            }
                        // An empty or missing attribute leaves the matching flag unchanged; any
                        // other text sets or clears it through bool.TryParse.
                        case "Misc":
                            {
                                XmlElement miscElement = childNode as XmlElement;
                                string disallowIfPregnantString = miscElement.GetAttribute("DisallowedIfPregnant");
                                if (disallowIfPregnantString != "")
                                {
                                    bool disallow;
                                    bool.TryParse(disallowIfPregnantString, out disallow);
                                    tuning.Availability.SetFlags(Availability.FlagField.DisallowedIfPregnant, disallow);
                                }
                                string disallowedFromInventoryString = miscElement.GetAttribute("DisallowedFromInventory");
                                if (disallowedFromInventoryString != "")
                                {
                                    bool disallow;
                                    bool.TryParse(disallowedFromInventoryString, out disallow);
                                    tuning.Availability.SetFlags(Availability.FlagField.DisallowedFromInventory, disallow);
                                }
                                break;
                            }
                        // ParseInt is given 0 as its fallback argument. The result is cast to
                        // short, which keeps only the low 16 bits of a larger number.
                        case "Seasons":
                            {
                                XmlElement seasonElement = childNode as XmlElement;
                                string levelString = seasonElement.GetAttribute("SnowLevelValue");
                                tuning.Availability.SnowLevelValue = (short)ParserFunctions.ParseInt(levelString, 0);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the availability skill threshold when the tuning's single threshold skill is
        /// skillName, and -1 otherwise. tuning must not be null.
        /// </summary>
        public static int GetAvailabilitySkillLevel(InteractionTuning tuning, SkillNames skillName)
        {
            Availability availability = tuning.Availability;
            if (availability.SkillThresholdType == skillName)
            {
                return availability.SkillThresholdValue;
            }
            return -1;
        }

        public bool SaveTuning(string pathName)
        {
            return true;
        }

        private void WriteAvailability(XmlTextWriter writer, string name, int type)
        {
            // No-op
        }

        /// <summary>
        /// Keeps each CASAGSAvailabilityFlags value that shares a bit with either mask and is not
        /// equal to any entry in combinedFlags. The values come in the order Enum.GetValues gives
        /// them, which is ascending by unsigned magnitude. Values that overlap neither mask are
        /// left out.
        /// </summary>
        static List<CASAGSAvailabilityFlags> GetAgesAndSpeciesList()
        {
            const long humanAgeFlags = 0x7F;
            const long otherSpeciesAgeFlags = 0x7FFF000;
            long[] combinedFlags = new long[] { 0x7F, 0x7000, 0x38000, 0x1C0000, 0xE00000, 0x4FFF000, 0x3000000, 0x7FFF000, -1 };

            List<CASAGSAvailabilityFlags> list = new List<CASAGSAvailabilityFlags>();
            foreach (CASAGSAvailabilityFlags flags in Enum.GetValues(typeof(CASAGSAvailabilityFlags)))
            {
                // Converting to long lets the value be compared with the long masks and with the
                // combinedFlags entries through Array.IndexOf.
                long value = (long)flags;
                if ((value & humanAgeFlags) != 0 || (value & otherSpeciesAgeFlags) != 0)
                {
                    if (Array.IndexOf(combinedFlags, value) < 0)
                    {
                        list.Add(flags);
                    }
                }
            }
            return list;
        }

        // FILTER BY TYPE
        public static Dictionary<uint, InteractionTuning> FilterList(Dictionary<uint, InteractionTuning> original, FieldType type, string argument)
        {
            // Builds a new dictionary that keeps the original keys of matching tunings and leaves
            // original unchanged. Text tests lower-case both sides and use substring containment,
            // so bed matches Bed and Bedroom, and an empty argument matches every searched name.
            // argument must not be null for any case except All.
            Dictionary<uint, InteractionTuning> dictionary = new Dictionary<uint, InteractionTuning>();
            foreach (KeyValuePair<uint, InteractionTuning> kvp in original)
            {
                uint key = kvp.Key;
                InteractionTuning tuning = kvp.Value;
                switch (type)
                {
                    // Also handles FieldType.InteractionName, which has the same value.
                    case FieldType.FirstType:
                        if (tuning.ShortInteractionName.ToLower().Contains(argument.ToLower()))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.ObjectName:
                        if (tuning.ShortObjectName.ToLower().Contains(argument.ToLower()))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.InputCommodity:
                        if (tuning.HasInputCommodity(argument))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.Check:
                        if (tuning.HasCheck(argument))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.OutputCommodity:
                        if (tuning.HasOutputCommodity(argument))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    // The helpers take a second int argument. The call is made with both 0 and 1,
                    // and a match from either one keeps the entry.
                    case FieldType.RestrictsAge:
                        if (tuning.RestrictsAge(argument, 0) || tuning.RestrictsAge(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.AcceptsAge:
                        if (tuning.AcceptsAge(argument, 0) || tuning.AcceptsAge(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.RequiredMotive:
                        if (tuning.RequiredMotive(argument, 0) || tuning.RequiredMotive(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.RequiredSkill:
                        if (tuning.RequiredSkill(argument, 0) || tuning.RequiredSkill(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.RequiredCareer:
                        if (tuning.RequiredCareer(argument, 0) || tuning.RequiredCareer(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.ActionTopic:
                        // ActionTopic is null for tunings without an ActionTopic element, so it is
                        // checked before lowering.
                        if (tuning.ActionTopic != null && tuning.ActionTopic.ToLower().Contains(argument.ToLower()))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.InvolvesTrait:
                        if (tuning.InvolvesTrait(argument, 0) || tuning.InvolvesTrait(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.InvolvesBuff:
                        if (tuning.InvolvesBuff(argument, 0) || tuning.InvolvesBuff(argument, 1))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    // Matches the condition names inside the posture preconditions through
                    // UsesPosture.
                    case FieldType.RequiresPosture:
                        if (tuning.UsesPosture(argument))
                        {
                            dictionary.Add(key, tuning);
                        }
                        break;
                    case FieldType.All:
                        dictionary.Add(key, tuning);
                        break;
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Matches argument against the names of the check commodities inside each precondition
        /// option, not against the option's posture. Returns true at the first condition name that
        /// contains it, and false when there are no preconditions. Each option is cast to
        /// PosturePreconditionSetData.
        /// </summary>
        private bool UsesPosture(string argument)
        {
            if (PosturePreconditions != null)
            {
                string arg = argument.ToLower();
                foreach (object option in PosturePreconditions.Options)
                {
                    PosturePreconditionSetData setData = (PosturePreconditionSetData)option;
                    foreach (CommodityKind condition in setData.Conditions)
                    {
                        string condString = condition.ToString().ToLower();
                        if (condString.Contains(arg))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any required or excluded buff name contains argument, ignoring case. A match
        /// does not say which of the two lists held the buff.
        /// </summary>
        private bool InvolvesBuff(string argument, int type)
        {
            string lowerArg = argument.ToLower();
            if (Availability.RequiredBuffs != null)
            {
                foreach (object buffName in Availability.RequiredBuffs)
                {
                    // Enum values are turned into their names for matching; a value with no
                    // defined name prints as its number.
                    string nameString = buffName.ToString().ToLower();
                    if (nameString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            if (Availability.ExcludingBuffs != null)
            {
                foreach (object buffName in Availability.ExcludingBuffs)
                {
                    string nameString = buffName.ToString().ToLower();
                    if (nameString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as InvolvesBuff, over the required and excluded trait lists.
        /// </summary>
        private bool InvolvesTrait(string argument, int type)
        {
            string lowerArg = argument.ToLower();
            if (Availability.RequiredTraits != null)
            {
                foreach (object traitName in Availability.RequiredTraits)
                {
                    string nameString = traitName.ToString().ToLower();
                    if (nameString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            if (Availability.ExcludingTraits != null)
            {
                foreach (object traitName in Availability.ExcludingTraits)
                {
                    string nameString = traitName.ToString().ToLower();
                    if (nameString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares against the single career threshold type. A tuning without a CareerThreshold
        /// element is matched against whatever name that field's current value prints as.
        /// </summary>
        private bool RequiredCareer(string argument, int type)
        {
            string careerString = Availability.CareerThresholdType.ToString().ToLower();
            return careerString.Contains(argument.ToLower());
        }

        /// <summary>
        /// Same containment test against the single skill threshold type.
        /// </summary>
        private bool RequiredSkill(string argument, int type)
        {
            string skillString = Availability.SkillThresholdType.ToString().ToLower();
            return skillString.Contains(argument.ToLower());
        }

        /// <summary>
        /// Same containment test against the single motive threshold type.
        /// </summary>
        private bool RequiredMotive(string argument, int type)
        {
            string motiveString = Availability.MotiveThresholdType.ToString().ToLower();
            return motiveString.Contains(argument.ToLower());
        }

        /// <summary>
        /// Containment runs in reverse here: the argument may name several ages or species, and the
        /// tuning matches if any listed flag's name appears in the argument and that flag's bit is
        /// set in the age/species mask. With an argument naming two flags, having either bit is
        /// enough.
        /// </summary>
        private bool AcceptsAge(string argument, int type)
        {
            string lowerArg = argument.ToLower();
            foreach (CASAGSAvailabilityFlags ageOrSpecies in AgesAndSpeciesList)
            {
                if (lowerArg.Contains(ageOrSpecies.ToString().ToLower()) && (ageOrSpecies & Availability.AgeSpeciesAvailabilityFlags) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counterpart of AcceptsAge: matches when a flag named in the argument is missing from the
        /// mask. For an argument naming several flags, one tuning can therefore both accept and
        /// restrict.
        /// </summary>
        private bool RestrictsAge(string argument, int type)
        {
            string lowerArg = argument.ToLower();
            foreach (CASAGSAvailabilityFlags ageOrSpecies in AgesAndSpeciesList)
            {
                if (lowerArg.Contains(ageOrSpecies.ToString().ToLower()) && (ageOrSpecies & Availability.AgeSpeciesAvailabilityFlags) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a tuning without names, code versions or an entry in sAllTunings. Field
        /// initializers still supply mChecks and Availability, and mFlags starts with no bits set.
        /// </summary>
        private InteractionTuning()
        {
        }

        /// <summary>
        /// Same matching as UsesPosture, but it iterates the options with a typed foreach and needs
        /// PosturePreconditions to be non-null.
        /// </summary>
        private bool HasPosture(string argument)
        {
            string lowerArg = argument.ToLower();
            foreach (PosturePreconditionSetData setData in PosturePreconditions.Options)
            {
                foreach (CommodityKind condition in setData.Conditions)
                {
                    string condString = condition.ToString().ToLower();
                    if (condString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the input changes of mTradeoff by commodity name. Time-commodity inputs read
        /// from XML are not in this list, because LoadTuning turns them into the time estimate.
        /// </summary>
        private bool HasInputCommodity(string argument)
        {
            if (mTradeoff != null)
            {
                string lowerArg = argument.ToLower();
                foreach (CommodityChange change in mTradeoff.mInputs)
                {
                    string commString = change.Commodity.ToString().ToLower();
                    if (commString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches against each check's type name, in the order the checks were loaded.
        /// </summary>
        private bool HasCheck(string argument)
        {
            string lowerArg = argument.ToLower();
            foreach (CheckWhat check in mChecks)
            {
                string checkString = check.mType.ToString().ToLower();
                if (checkString.Contains(lowerArg))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the output changes by commodity name; unlike inputs, outputs keep Time changes.
        /// </summary>
        private bool HasOutputCommodity(string argument)
        {
            if (mTradeoff != null)
            {
                string lowerArg = argument.ToLower();
                foreach (CommodityChange change in mTradeoff.mOutputs)
                {
                    string commString = change.Commodity.ToString().ToLower();
                    if (commString.Contains(lowerArg))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses a reader from the element's local name. Only TimeToRoute, Requirement and Change
        /// have readers; EvaluableChange or a failed parse returns null, which both callers skip.
        /// LoadTuning collects elements with GetElementsByTagName("Change"), so for those calls the
        /// name seen here is Change.
        /// </summary>
        private static CommodityChange ReadCommodityChange(XmlElement element)
        {
            string elementName = element.LocalName;
            CommodityChangeType type;
            if (ParserFunctions.TryParseEnum<CommodityChangeType>(elementName, out type, CommodityChangeType.Change))
            {
                switch (type)
                {
                    case CommodityChangeType.TimeToRoute:
                        return ReadTimeToRoute(element);
                    case CommodityChangeType.Requirement:
                        return ReadRequirement(element);
                    case CommodityChangeType.Change:
                        return ReadChange(element);
                }
            }
            return null;
        }

        /// <summary>
        /// extra defaults to 0 when absent or unparsable; Tradeoffs.TimeDistanceCommodityChange
        /// builds the change from it.
        /// </summary>
        private static CommodityChange ReadTimeToRoute(XmlElement element)
        {
            float extra = 0f;
            if (element.HasAttribute("extra"))
            {
                string extraString = element.GetAttribute("extra");
                float.TryParse(extraString, out extra);
            }
            return Tradeoffs.TimeDistanceCommodityChange(extra);
        }

        /// <summary>
        /// Requirements use the same attribute format and parser as Change elements.
        /// </summary>
        private static CommodityChange ReadRequirement(XmlElement element)
        {
            return ReadChange(element);
        }

        /// <summary>
        /// Six attributes must parse or the element yields null without a report: type, advertised,
        /// locked, actual, updateType and timeDependsOn. The other three are optional, with
        /// updateEvenOnFailure and toReinforce defaulting to false and updateAboveAndBelowZero to
        /// Either. For example, a Change with valid numbers but no locked attribute is dropped,
        /// because bool.TryParse fails on the empty string GetAttribute returns.
        /// </summary>
        private static CommodityChange ReadChange(XmlElement element)
        {
            string commString = element.GetAttribute("type");
            CommodityKind commType;
            if (!ParserFunctions.TryParseEnum<CommodityKind>(commString, out commType, CommodityKind.None))
            {
                return null;
            }

            string advertisedString = element.GetAttribute("advertised");
            float advertised;
            if (!float.TryParse(advertisedString, out advertised))
            {
                return null;
            }

            string lockedString = element.GetAttribute("locked");
            bool locked;
            if (!bool.TryParse(lockedString, out locked))
            {
                return null;
            }

            string actualString = element.GetAttribute("actual");
            float actual;
            if (!float.TryParse(actualString, out actual))
            {
                return null;
            }

            string updateTypeString = element.GetAttribute("updateType");
            OutputUpdateType updateType;
            if (!ParserFunctions.TryParseEnum<OutputUpdateType>(updateTypeString, out updateType, OutputUpdateType.ImmediateDelta))
            {
                return null;
            }

            string dependsOnString = element.GetAttribute("timeDependsOn");
            bool dependsOn;
            if (!bool.TryParse(dependsOnString, out dependsOn))
            {
                return null;
            }

            string updateEvenOnFailureString = element.GetAttribute("updateEvenOnFailure");
            bool updateEvenOnFailure = false;
            // bool.TryParse sets false when it fails, so a missing attribute gives false.
            bool.TryParse(updateEvenOnFailureString, out updateEvenOnFailure);

            string toReinforceString = element.GetAttribute("toReinforce");
            bool toReinforce = false;
            if (!string.IsNullOrEmpty(toReinforceString))
            {
                bool.TryParse(toReinforceString, out toReinforce);
            }

            string updateAboveAndBelowZeroString = element.GetAttribute("updateAboveAndBelowZero");
            UpdateAboveAndBelowZeroType updateAboveAndBelowZero = UpdateAboveAndBelowZeroType.Either;
            // The local is initialised to Either and the same value is passed to the parser as its
            // fallback.
            ParserFunctions.TryParseEnum<UpdateAboveAndBelowZeroType>(updateAboveAndBelowZeroString, out updateAboveAndBelowZero, UpdateAboveAndBelowZeroType.Either);

            return new CommodityChange(commType, advertised, locked, actual, updateType, dependsOn, updateEvenOnFailure, updateAboveAndBelowZero, toReinforce);
        }

        /// <summary>
        /// Every instance reports the same CacheManager group.
        /// </summary>
        public object PersistGroup => CacheManager.PersistGroup;

        /// <summary>
        /// True only when every bit in test is set. For None the mask is empty, so the result is
        /// always true.
        /// </summary>
        internal bool HasFlags(FlagField test)
        {
            return (mFlags & test) == test;
        }

        internal void AddFlags(FlagField add)
        {
            // Adds the given bits and leaves the others as they were.
            mFlags |= add;
        }

        internal void RemoveFlags(FlagField remove)
        {
            // Clears only the given bits and leaves the rest.
            mFlags &= ~remove;
        }

        /// <summary>
        /// Setting false clears the bits, so a parsed false value removes a bit that an earlier
        /// element had set.
        /// </summary>
        internal void SetFlags(FlagField flags, bool add)
        {
            if (add)
            {
                AddFlags(flags);
            }
            else
            {
                RemoveFlags(flags);
            }
        }

        /// <summary>
        /// These handlers add the bit for a true argument and ignore false, so the resulting flags
        /// match the stored values only when mFlags starts clear, as it does after the private
        /// constructor.
        /// </summary>
        [LoadField("ConsiderCodeVersion")]
        private void LoadFieldConsiderCodeVersion(bool considerCodeVersion)
        {
            if (considerCodeVersion)
            {
                AddFlags(FlagField.ConsiderCodeVersion);
            }
        }

        /// <summary>
        /// Same rule for the action-topic bit that LoadTuning otherwise takes from the ActionTopic
        /// element.
        /// </summary>
        [LoadField("ActionTopicUnavailableAfterActionFinishes")]
        private void LoadFieldActionTopicUnavailableAfterActionFinishes(bool actionTopicUnavailableAfterActionFinishes)
        {
            if (actionTopicUnavailableAfterActionFinishes)
            {
                AddFlags(FlagField.ActionTopicUnavailableAfterActionFinishes);
            }
        }

        /// <summary>
        /// Same rule for the DisallowAutonomous bit, which LoadTuning otherwise takes from Disallow
        /// elements.
        /// </summary>
        [LoadField("DisallowAutonomous")]
        private void LoadFieldDisallowAutonomous(bool disallowAutonomous)
        {
            if (disallowAutonomous)
            {
                AddFlags(FlagField.DisallowAutonomous);
            }
        }

        /// <summary>
        /// Same rule for the DisallowUserDirected bit.
        /// </summary>
        [LoadField("DisallowUserDirected")]
        private void LoadFieldDisallowUserDirected(bool disallowUserDirected)
        {
            if (disallowUserDirected)
            {
                AddFlags(FlagField.DisallowUserDirected);
            }
        }

        /// <summary>
        /// Same rule for the DisallowPlayerSim bit.
        /// </summary>
        [LoadField("DisallowPlayerSim")]
        private void LoadFieldDisallowPlayerSim(bool disallowPlayerSim)
        {
            if (disallowPlayerSim)
            {
                AddFlags(FlagField.DisallowPlayerSim);
            }
        }
    }
}
