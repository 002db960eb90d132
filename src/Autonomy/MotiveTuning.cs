/*
 * Loads motive (commodity) tuning from the "Motives" XML resource into a static table keyed by
 * commodity and serves lookups from it. Load clears the table, then LoadTuning turns each Motive
 * element into a MotiveTuning and registers the commodity's value range with Commodities. Each
 * instance holds a desire curve, a looping auto-satisfy curve with a decay curve derived from it,
 * a mood-contribution curve and a list of buff triggers. A commodity can have several entries,
 * each with its own age, species, world and trait restrictions. GetTuning returns the first entry,
 * and GetAllTunings returns them all.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Autonomy
{
    public class MotiveTuning
    {
        /// <summary>
        /// Holds one BuffTrigger element: a trigger value range, a decay, a buff to add, buffs to
        /// remove and an optional method on Motive that is looked up by name.
        /// </summary>
        public class MotiveBuffTrigger
        {
            /// <summary>
            /// Both bounds fall back to -1000 when their attribute is absent.
            /// </summary>
            public float mTriggerValueStart;
            public float mTriggerValueEnd;
            public float mDecay;
            public BuffNames mAddBuff;
            public List<BuffNames> mRemoveBuff;
            /// <summary>
            /// Null when CustomClass is empty, and also when Motive has no public method with that
            /// name, because GetMethod returns null in that case.
            /// </summary>
            public MethodInfo mCustomClass;
        }

        public enum MotiveBuffTriggerType
        {
            None,
            LessThanEqual,
            GreaterThan
        }

        /// <summary>
        /// Each list holds entries in XML order. The dictionary is created in the static
        /// constructor and emptied at the start of every Load.
        /// </summary>
        private static Dictionary<int, List<MotiveTuning>> sTuning;

        private CommodityKind mCommodity;

        /// <summary>
        /// Holds both age bits and species bits; AgeSpecificity and SpeciesSpecificity separate
        /// them with masks.
        /// </summary>
        public readonly CASAgeGenderFlags AgeSpeciesSpecificity;

        public WorldRestrictionType WorldRestrictionType;

        /// <summary>
        /// The constructor replaces these empty lists with whatever LoadTuning parsed.
        /// </summary>
        public List<WorldType> WorldRestrictionWorldTypes = new List<WorldType>();

        public List<WorldName> WorldRestrictionWorldNames = new List<WorldName>();

        /// <summary>
        /// Null when the attribute is empty or names no trait other than Unknown.
        /// </summary>
        public readonly List<TraitNames> TraitSpecificity;

        private DesireCurve mCurve;

        private DecayType mDecayType;

        private float mDecayValue;

        private MotiveSatisfactionCurve mAutoSatisfyCurve;

        private Curve mMotiveDecayCurve;

        private Curve mMotiveMoodContributionCurve;

        public readonly bool Universal;

        public readonly bool Insatiable;

        /// <summary>
        /// These four fields are read only by GetInitialValue, which uses either the min/max range
        /// or the time jitter, never both.
        /// </summary>
        private bool mHasDefaultValue;

        private float mInitialMin;

        private float mInitialMax;

        private float mTimeRandomness;

        private List<MotiveBuffTrigger> mBuffTriggers;

        /// <summary>
        /// True only when the Tuning element had a codeVersions list that parsed and named at least
        /// one installed version.
        /// </summary>
        public readonly bool AddIfUniversalOnLoadFixUp;

        /// <summary>
        /// Min and Max are the x extents of the desire curve; GetInitialValue clamps to them and
        /// Commodities is registered with them.
        /// </summary>
        public float Min => mCurve.MinX;

        public float Max => mCurve.MaxX;

        public DesireCurve Curve => mCurve;

        public bool DecayToZero => mDecayType == DecayType.DecayToZero;

        public DecayType DecayType => mDecayType;

        public float DecayValue => mDecayValue;

        public MotiveSatisfactionCurve AutoSatisfyCurve => mAutoSatisfyCurve;

        public Curve MotiveDecayCurve => mMotiveDecayCurve;

        public Curve MotiveMoodContributionCurve => mMotiveMoodContributionCurve;

        public List<MotiveBuffTrigger> BuffTriggers => mBuffTriggers;

        public bool IsTrait => CommodityTest.IsTrait(mCommodity);

        /// <summary>
        /// Keeps only the seven age flags, so any species bits OR'd in during loading are dropped.
        /// </summary>
        public CASAgeGenderFlags AgeSpecificity => AgeSpeciesSpecificity & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder);

        public CASAgeGenderFlags SpeciesSpecificity => AgeSpeciesSpecificity & (CASAgeGenderFlags)0xCF00u;

        /// <summary>
        /// Returns the first entry loaded for the commodity. Returns null when the commodity is
        /// absent or its list is empty, including before Load has run.
        /// </summary>
        public static MotiveTuning GetTuning(CommodityKind commodity)
        {
            if (sTuning.TryGetValue((int)commodity, out var value) && value != null && value.Count > 0)
            {
                return value[0];
            }

            return null;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the commodity was never loaded, so
        /// callers must check before enumerating.
        /// </summary>
        public static IEnumerable<MotiveTuning> GetAllTunings(CommodityKind commodity)
        {
            sTuning.TryGetValue((int)commodity, out var value);
            return value;
        }

        private MotiveTuning(CommodityKind commodity, bool universal, bool insatiable, CASAgeGenderFlags ageSpeciesSpecificity, WorldRestrictionType worldRestrictionType, List<WorldType> worldRestrictionWorldTypes, List<WorldName> worldRestrictionWorldNames, List<TraitNames> traitSpecificity, DesireCurve curve, DecayType decayType, float decayValue, MotiveSatisfactionCurve autoSatisfyCurve, Curve motiveDecayCurve, Curve motiveMoodContributionCurve, bool hasDefaultValue, float initialMin, float initialMax, float timeRandomness, List<MotiveBuffTrigger> buffTriggers, bool addIfUniversalOnLoadFixUp)
        {
            mCommodity = commodity;
            Universal = universal;
            Insatiable = insatiable;
            AgeSpeciesSpecificity = ageSpeciesSpecificity;
            WorldRestrictionType = worldRestrictionType;
            WorldRestrictionWorldTypes = worldRestrictionWorldTypes;
            WorldRestrictionWorldNames = worldRestrictionWorldNames;
            TraitSpecificity = traitSpecificity;
            mCurve = curve;
            mDecayType = decayType;
            mDecayValue = decayValue;
            mAutoSatisfyCurve = autoSatisfyCurve;
            mMotiveDecayCurve = motiveDecayCurve;
            mMotiveMoodContributionCurve = motiveMoodContributionCurve;
            mHasDefaultValue = hasDefaultValue;
            mInitialMin = initialMin;
            mInitialMax = initialMax;
            mTimeRandomness = timeRandomness;
            mBuffTriggers = buffTriggers;
            AddIfUniversalOnLoadFixUp = addIfUniversalOnLoadFixUp;
        }

        /// <summary>
        /// Insatiable motives start at 0. Motives with a default value get a uniform draw between
        /// initialMin and initialMax: with -100 and 100 and a draw of 0.75, the result is -100 +
        /// 0.75*200 = 50. Otherwise the auto-satisfy curve is sampled at hours24 shifted by a
        /// random jitter, then clamped to Min..Max. The jitter is reported through timeDelta and is
        /// 0 on the first two paths.
        /// </summary>
        public float GetInitialValue(float hours24, out float timeDelta)
        {
            if (Insatiable)
            {
                timeDelta = 0f;
                return 0f;
            }

            if (mHasDefaultValue)
            {
                float max = mInitialMax - mInitialMin;
                float result = mInitialMin + (float)(RandomGen.NextDouble() * max);
                timeDelta = 0f;
                return result;
            }
            // The jitter is uniform in [-mTimeRandomness, mTimeRandomness): with randomness 2 and
            // a draw of 0.25, it is 0.25*4 - 2 = -1.
            timeDelta = (float)(RandomGen.NextDouble() * 2.0 * mTimeRandomness) - mTimeRandomness;
            float num = mAutoSatisfyCurve.Fx(hours24 + timeDelta);
            float min2 = Min;
            float max2 = Max;

            // Example: a curve value of 120 with Max 100 becomes 100.
            if (num > max2)
            {
                num = max2;
            }
            else if (num < min2)
            {
                num = min2;
            }

            return num;
        }

        /// <summary>
        /// Samples the decay curve that LoadTuning derived from the auto-satisfy curve.
        /// </summary>
        public float GetDecay(float hours24)
        {
            return mMotiveDecayCurve.Fx(hours24);
        }

        public float GetMoodContribution(float hours24)
        {
            return mMotiveMoodContributionCurve.Fx(hours24);
        }

        /// <summary>
        /// The finally block runs whether LoadXML returns or throws. When no document was obtained,
        /// it throws ApplicationException, which replaces any exception LoadXML raised. Otherwise
        /// the table is cleared before parsing, so a second Load replaces the earlier entries
        /// rather than adding to them.
        /// </summary>
        public static void Load()
        {
            string resourceName = "Motives";
            XmlDocument xmlDocument = null;

            try
            {
                xmlDocument = Simulator.LoadXML(resourceName);
            }
            finally
            {
                if (xmlDocument == null)
                {
                    throw new ApplicationException("Xml does not exist, and needs to before running mono: " + resourceName);
                }
                sTuning.Clear();
                LoadTuning(xmlDocument);
            }
        }

        private static void LoadTuning(XmlDocument doc)
        {
            XmlNodeList elementsByTagName = doc.GetElementsByTagName("Motive");

            foreach (XmlElement item in elementsByTagName)
            {
                XmlNodeList elementsByTagName2 = item.GetElementsByTagName("Tuning");
                // Only the first Tuning child of each Motive is read.
                XmlElement xmlElement = elementsByTagName2[0] as XmlElement;
                bool flag = false;

                // If codeVersions parses but none of its versions is installed, the whole Motive
                // is skipped. If it fails to parse, the motive loads normally and flag stays
                // false.
                if (xmlElement.HasAttribute("codeVersions"))
                {
                    List<ProductVersion> result = new List<ProductVersion>();

                    if (ParserFunctions.TryParseCommaSeparatedList(xmlElement.GetAttribute("codeVersions"), out result, default(ProductVersion)))
                    {
                        flag = true;
                        bool flag2 = false;

                        foreach (ProductVersion item2 in result)
                        {
                            if (GameUtils.IsInstalled(item2))
                            {
                                flag2 = true;
                                break;
                            }
                        }

                        if (!flag2)
                        {
                            continue;
                        }
                    }
                }

                string attribute = xmlElement.GetAttribute("kind");

                // A Motive whose kind does not parse as a CommodityKind is skipped without any
                // error.
                if (ParserFunctions.TryParseEnum(attribute, out CommodityKind result2, CommodityKind.None))
                {
                    string attribute2 = xmlElement.GetAttribute("universal");
                    // GetAttribute returns an empty string for a missing attribute, so universal
                    // defaults to true and insatiable to false.
                    bool universal = true;
                    if (attribute2 != "")
                    {
                        universal = ParserFunctions.ParseBool(attribute2);
                    }

                    string attribute3 = xmlElement.GetAttribute("insatiable");
                    bool insatiable = false;
                    if (attribute3 != "")
                    {
                        insatiable = ParserFunctions.ParseBool(attribute3);
                    }

                    string attribute4 = xmlElement.GetAttribute("ageSpecificity");
                    // Starts with all seven ages; an empty value or "All" keeps that. Otherwise
                    // the parsed value is used, with the full set passed as the fallback.
                    CASAgeGenderFlags result3 = CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder;

                    if (attribute4 != "" && attribute4 != "All")
                    {
                        ParserFunctions.TryParseEnum(attribute4, out result3, result3);
                    }

                    string attribute5 = xmlElement.GetAttribute("speciesSpecificity");

                    if (attribute5 != "")
                    {
                        CASAgeGenderFlags cASAgeGenderFlags = CASAgeGenderFlags.None;

                        if (ParserFunctions.TryParseEnum(attribute5, out CASAgeGenderFlags result4, cASAgeGenderFlags))
                        {
                            // Species flags are OR'd into the same value, so one field carries
                            // both the age and the species restrictions.
                            result3 |= result4;
                        }
                    }

                    ParserFunctions.TryParseEnum(xmlElement.GetAttribute("worldSpecificityType"), out WorldRestrictionType result5, WorldRestrictionType.None);
                    ParserFunctions.TryParseCommaSeparatedList(xmlElement.GetAttribute("worldSpecificityWorldTypes"), out List<WorldType> result6, (WorldType)(-1));
                    ParserFunctions.TryParseCommaSeparatedList(xmlElement.GetAttribute("worldSpecificityWorldNames"), out List<WorldName> result7, (WorldName)(-1));
                    string attribute6 = xmlElement.GetAttribute("traitSpecificity");
                    List<TraitNames> traitSpecificity = null;

                    if (attribute6 != "")
                    {
                        List<TraitNames> result8 = null;
                        // Unknown entries are dropped, and Lazy.Add creates the list only when the
                        // first valid trait is added.
                        ParserFunctions.TryParseCommaSeparatedList(attribute6, out result8, TraitNames.Unknown);

                        foreach (TraitNames item3 in result8)
                        {
                            if (item3 != TraitNames.Unknown)
                            {
                                Lazy.Add(ref traitSpecificity, item3);
                            }
                        }
                    }

                    string attribute7 = xmlElement.GetAttribute("decayType");
                    ParserFunctions.TryParseEnum(attribute7, out DecayType result9, DecayType.DecayFromAutoSatisfy);
                    float num = ParserFunctions.ParseFloat(xmlElement.GetAttribute("decayValue"), 0f);
                    // For AuraPower, the decay's sign may be flipped; see
                    // HackToFixupCertainMotiveDecayRates.
                    num = HackToFixupCertainMotiveDecayRates(result2, num);
                    // Without these attributes the default-value range is -100 to 100.
                    float num2 = ParserFunctions.ParseFloat(xmlElement.GetAttribute("initialMin"), -100f);
                    float num3 = ParserFunctions.ParseFloat(xmlElement.GetAttribute("initialMax"), 100f);
                    float num4 = ParserFunctions.ParseFloat(xmlElement.GetAttribute("timeRandomness"), 0f);
                    bool hasDefaultValue = ParserFunctions.ParseBool(xmlElement.GetAttribute("hasDefaultValue"));
                    // Every y value of the desire curve is multiplied by this intensity: with
                    // intensity 2, a point (6, 0.5) becomes (6, 1.0). The x values are not scaled.
                    int num5 = ParserFunctions.ParseInt(xmlElement.GetAttribute("intensity"), 1);
                    XmlNodeList elementsByTagName3 = item.GetElementsByTagName("Intensity");
                    XmlElement xmlElement2 = elementsByTagName3[0] as XmlElement;
                    XmlNodeList elementsByTagName4 = xmlElement2.GetElementsByTagName("Point");
                    int count = elementsByTagName4.Count;
                    Vector2[] observations = new Vector2[count];
                    int num6 = 0;

                    foreach (XmlElement item4 in elementsByTagName4)
                    {
                        float x = ParserFunctions.ParseFloat(item4.GetAttribute("x"), 0f);
                        float num7 = ParserFunctions.ParseFloat(item4.GetAttribute("y"), 0f) * (float)num5;
                        Vector2 vector = new Vector2(x, num7);
                        observations[num6] = vector;
                        num6++;
                    }

                    DesireCurve curve = new DesireCurve(observations);
                    MotiveSatisfactionCurve motiveSatisfactionCurve = new MotiveSatisfactionCurve();
                    // Loops is set before the points are parsed, and the decay curve is derived
                    // only after parsing, so it is built from the filled curve.
                    motiveSatisfactionCurve.Loops = true;
                    Curve curve2 = motiveSatisfactionCurve;
                    ParseCurve(item, "AutoSatisfy", curve2);
                    Curve motiveDecayCurve = motiveSatisfactionCurve.GetMotiveDecayCurve();
                    Curve motiveMoodContributionCurve = new Curve();
                    ParseCurve(item, "MoodContribution", motiveMoodContributionCurve);
                    List<MotiveBuffTrigger> list = new List<MotiveBuffTrigger>();
                    XmlNodeList elementsByTagName5 = item.GetElementsByTagName("MotiveBuffs");
                    XmlElement xmlElement3 = elementsByTagName5[0] as XmlElement;
                    XmlNodeList elementsByTagName6 = xmlElement3.GetElementsByTagName("BuffTrigger");

                    foreach (XmlElement item5 in elementsByTagName6)
                    {
                        MotiveBuffTrigger motiveBuffTrigger = new MotiveBuffTrigger();
                        motiveBuffTrigger.mTriggerValueStart = ParserFunctions.ParseFloat(item5.GetAttribute("TriggerValueStart"), -1000f);
                        motiveBuffTrigger.mTriggerValueEnd = ParserFunctions.ParseFloat(item5.GetAttribute("TriggerValueEnd"), -1000f);
                        motiveBuffTrigger.mDecay = ParserFunctions.ParseFloat(item5.GetAttribute("Decay"), 0f);
                        // Trigger decays get the same AuraPower sign adjustment as the motive's
                        // own decay.
                        motiveBuffTrigger.mDecay = HackToFixupCertainMotiveDecayRates(result2, motiveBuffTrigger.mDecay);
                        ParserFunctions.TryParseEnum(item5.GetAttribute("AddBuff"), out motiveBuffTrigger.mAddBuff, BuffNames.Undefined);
                        ParserFunctions.TryParseCommaSeparatedList(item5.GetAttribute("RemoveBuff"), out motiveBuffTrigger.mRemoveBuff, BuffNames.Undefined);
                        string attribute8 = item5.GetAttribute("CustomClass");

                        if (attribute8.Length > 0)
                        {
                            Type typeFromHandle = typeof(Motive);
                            // GetMethod(string) finds public methods of Motive only.
                            MethodInfo method = typeFromHandle.GetMethod(attribute8);
                            motiveBuffTrigger.mCustomClass = method;
                        }
                        else
                        {
                            motiveBuffTrigger.mCustomClass = null;
                        }
                        list.Add(motiveBuffTrigger);
                    }

                    // flag becomes AddIfUniversalOnLoadFixUp.
                    MotiveTuning value = new MotiveTuning(result2, universal, insatiable, result3, result5, result6, result7, traitSpecificity, curve, result9, num, motiveSatisfactionCurve, motiveDecayCurve, motiveMoodContributionCurve, hasDefaultValue, num2, num3, num4, list, flag);
                    List<MotiveTuning> value2 = null;

                    // Entries with the same kind are appended in file order, and the first one is
                    // what GetTuning returns.
                    if (!sTuning.TryGetValue((int)result2, out value2))
                    {
                        value2 = (sTuning[(int)result2] = new List<MotiveTuning>());
                    }

                    value2.Add(value);
                    // Runs once per loaded Motive element, so a kind that appears more than once
                    // is registered once for each appearance, each time with that entry's Min and
                    // Max.
                    Commodities.NewType(result2, 1, value.Min, value.Max, 0f, true, -100f, 100f);
                }
            }
        }

        /// <summary>
        /// Only AuraPower is changed: a nonzero decay is made to have the opposite sign from
        /// kAuraPowerCostPerHour. With a cost of 5, a decay of 3 becomes -3, while -3 stays -3.
        /// When the cost is 0, or for any other commodity, the value is returned unchanged.
        /// </summary>
        private static float HackToFixupCertainMotiveDecayRates(CommodityKind commodityKind, float decay)
        {
            if (commodityKind == CommodityKind.AuraPower)
            {
                if ((BuffFairyAuraProjecting.BuffInstanceCreativeAura.kAuraPowerCostPerHour > 0f && decay > 0f) || (BuffFairyAuraProjecting.BuffInstanceCreativeAura.kAuraPowerCostPerHour < 0f && decay < 0f))
                {
                    decay = 0f - decay;
                }
            }

            return decay;
        }

        /// <summary>
        /// Appends each Point of the first child element named curveName to the given curve in
        /// document order. Missing x or y values read as 0, and, unlike the desire curve, no
        /// intensity scaling is applied.
        /// </summary>
        private static void ParseCurve(XmlElement motive, string curveName, Curve curve)
        {
            XmlNodeList elementsByTagName = motive.GetElementsByTagName(curveName);
            XmlElement xmlElement = elementsByTagName[0] as XmlElement;
            XmlNodeList elementsByTagName2 = xmlElement.GetElementsByTagName("Point");

            foreach (XmlElement item in elementsByTagName2)
            {
                float x = ParserFunctions.ParseFloat(item.GetAttribute("x"), 0f);
                float y = ParserFunctions.ParseFloat(item.GetAttribute("y"), 0f);
                Vector2 value = new Vector2(x, y);
                curve.Add(value);
            }
        }

        public override string ToString()
        {
            return mCommodity.ToString();
        }

        /// <summary>
        /// Creating the dictionary here means GetTuning and GetAllTunings can run before Load and
        /// simply find nothing.
        /// </summary>
        static MotiveTuning()
        {
            sTuning = new Dictionary<int, List<MotiveTuning>>();
        }
    }
}
