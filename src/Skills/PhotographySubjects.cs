/*
 * Loads photography subject and collection definitions from XML tables into static dictionaries,
 * then scores screen grabs against them. Startup reads subjects first, creating collection entries
 * on demand, then fills in collection details from the Collections table, but only for collections
 * that some subject already references. ScoreScreenGrab starts a background task that walks the
 * subject definitions available to the photographer. For each one it invokes the reflected scorer
 * through a SubjectScoringHelper, which caches scores and type-filtered entity lists for one grab,
 * and writes the scaled results into the shared sLastScoreResults dictionary. The static
 * sScoreHelper field is both the handle to that running task and its completion signal, because
 * Run sets it back to null when it ends.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using OpportunityData = Sims3.Gameplay.Opportunities.Opportunity.OpportunitySharedData;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Holds the static tables and tunables, and coordinates loading and background scoring; the
    /// three other classes below are the records and helpers it builds and hands to scorer methods.
    /// </summary>
    public class PhotographySubjects
    {
        /// <summary>
        /// Key of the fallback subject that every scoring pass includes. The same string is also
        /// written as a literal in GetDefinition calls and in the key check in Run, so all of them
        /// must change together.
        /// </summary>
        public const string NothingKey = "Nothing";

        /// <summary>
        /// Subject definitions keyed by their Key, filled only by LoadSubjectDefinitions.
        /// Dictionary.Add throws on a repeated key, which would stop loading part-way.
        /// </summary>
        public static Dictionary<string, SubjectDefinition> sSubjectDefinitions = new Dictionary<string, SubjectDefinition>();
        /// <summary>
        /// Collections keyed by name. Entries are created only when a subject row names them, so
        /// each one here holds at least one subject.
        /// </summary>
        public static Dictionary<string, CollectionDefinition> sCollectionDefinitions = new Dictionary<string, CollectionDefinition>();

        /// <summary>
        /// Reset on every load and subtracted in GetCount; a subject counts as hidden when its row
        /// has a negative MinLevel.
        /// </summary>
        private static int sHiddenSubjectCount;
        private static int sHiddenCollectionCount;

        /// <summary>
        /// Count the definitions whose Bonus flag is set when loaded; GetCount subtracts them
        /// unless bonus subjects are requested.
        /// </summary>
        private static int sBonusSubjectCount;
        private static int sBonusCollectionCount;

        /// <summary>
        /// Highest SkillPoints and Value among loaded subjects, used as Difficulty's denominators.
        /// They stay 0 when no subject loads or none has a positive value.
        /// </summary>
        public static int sMaxSubjectSkillPoints;
        public static int sMaxSubjectValue;

        /// <summary>
        /// Only one of the two multipliers is applied, and never to Nothing: new-subject takes
        /// precedence over new-today. For example, a scaled score of 1.2 becomes 24 for a
        /// never-captured subject, or 12 for one not captured today.
        /// </summary>
        [Tunable, TunableComment("Multiplier applied to the score of subjects that have never been captured by the photographer before.")]
        public static float kScoreMultiplierNewSubject = 20.0f;
        [Tunable, TunableComment("Multiplier applied to the score of subjects that have not yet been captured by the photographer this day.")]
        public static float kScoreMultiplierNewToday = 10.0f;
        /// <summary>
        /// For example, with SkillPoints 50 of max 100 and Value 200 of max 400, Difficulty is
        /// (0.5*5 + 0.5*1) / 6 = 0.5, so results stay between 0 and 1 while values are
        /// non-negative.
        /// </summary>
        [Tunable, TunableComment("Weight of the subject's SkillPoints in determining the difficulty rating displayed in the skill journal for a subject.")]
        public static float kDifficultyWeightSubjectSkillPoints = 5.0f;
        [Tunable, TunableComment("Weight of the subject's Value in determining the difficulty rating displayed in the skill journal for a subject.")]
        public static float kDifficultyWeightSubjectValue = 1.0f;

        /// <summary>
        /// Shared between the caller and Run. Run writes into whichever dictionary this references
        /// when it takes each grab, and a waiting caller sets it to null once the task ends.
        /// </summary>
        public static Dictionary<SubjectDefinition, SubjectScoringFunctionResult> sLastScoreResults;
        /// <summary>
        /// Non-null only while a Run task is active. ScoreScreenGrab starts a new task only when
        /// this is null, and it polls for null to know scoring has finished.
        /// </summary>
        private static ScoreScreenGrabHelper sScoreHelper;

        /// <summary>
        /// Initializes the system by loading the subject definition data.
        /// </summary>
        public static void Startup(XmlDbData photographyData)
        {
            XmlDbTable data = null;

            // Both tables are emptied before reloading so a second Startup does not keep keys from
            // an earlier load; the hidden, bonus and max counters are reset inside the loaders
            // instead.
            sSubjectDefinitions.Clear();
            sCollectionDefinitions.Clear();

            // TryGetValue sets data to null when a table is missing, so a missing Collections
            // table passes null on rather than reusing the Subjects table. The loaders then only
            // reset their counters.
            photographyData.Tables.TryGetValue("Subjects", out data);
            LoadSubjectDefinitions(data);

            // Must follow the subject load, because collections exist only once a subject row has
            // created them.
            photographyData.Tables.TryGetValue("Collections", out data);
            LoadCollectionDefinitions(data);
        }

        /// <summary>
        /// A row is kept only if its SKU is installed, its Class resolves to a type, its Key is
        /// non-empty, and that type has a static method named by Method that takes exactly
        /// (SubjectDefinition, SubjectScoringHelper). Any other row is skipped without notice.
        /// </summary>
        private static void LoadSubjectDefinitions(XmlDbTable table)
        {
            sHiddenSubjectCount = 0;
            sBonusSubjectCount = 0;

            sMaxSubjectSkillPoints = 0;
            sMaxSubjectValue = 0;

            if (table == null)
            {
                return;
            }
            foreach (XmlDbRow row in table.Rows)
            {
                ProductVersion def1;
                // A row whose SKU is not read as a ProductVersion is kept, so an absent SKU makes
                // the subject available in every installation.
                bool tryGetEnum = row.TryGetEnum<ProductVersion>("SKU", out def1, ProductVersion.Undefined);
                if (tryGetEnum && !GameUtils.IsInstalled(def1))
                {
                    continue;
                }

                string className = row.GetString("Class");
                // With throwOnError false, an unknown class name yields null and the row is
                // dropped rather than throwing.
                Type type = Type.GetType(className, false);
                if (type != null)
                {
                    SubjectDefinition def = new SubjectDefinition();
                    def.Key = row.GetString("Key");
                    if (!string.IsNullOrEmpty(def.Key))
                    {
                        string methodName = row.GetString("Method");
                        // Public and non-public static methods are both searched, but the
                        // parameter types must match exactly. A scorer with another signature is
                        // not found and its subject is never loaded.
                        def.Scorer = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(SubjectDefinition), typeof(SubjectScoringHelper) }, null);
                        if (def.Scorer != null)
                        {
                            CollectionDefinition collDef;
                            string collectionName = row.GetString("Collection");
                            if (!string.IsNullOrEmpty(collectionName))
                            {
                                // Subjects naming the same collection share one
                                // CollectionDefinition instance, with fields filled in later by
                                // LoadCollectionDefinitions.
                                if (!sCollectionDefinitions.TryGetValue(collectionName, out collDef))
                                {
                                    collDef = new CollectionDefinition();
                                    collDef.Key = collectionName;
                                    sCollectionDefinitions[collectionName] = collDef;
                                }
                                collDef.Subjects.Add(def);
                                def.Collection = collDef;
                            }

                            int level = row.GetInt("MinLevel");
                            // MinLevel only decides Hidden for subjects; the level itself is not
                            // stored, so VisibleForSort never compares it.
                            if (level < 0)
                            {
                                def.Hidden = true;
                            }
                            // Location stays Undefined when the column is absent or unparsed,
                            // which VisibleForSort treats as any world.
                            row.TryGetEnum<WorldName>("Location", out def.Location, WorldName.Undefined);

                            def.SkillPoints = row.GetInt("SkillPoints");
                            def.Value = row.GetInt("Value");
                            // Scale multiplies the scorer's output in Run, after the collection
                            // score has already been applied in SubjectDefinition.Score.
                            def.Scale = row.GetFloat("Scale");

                            List<Photography.TrackedStat> stats = new List<Photography.TrackedStat>();
                            // Names that do not parse as a TrackedStat are dropped, so
                            // TrackedStats can be shorter than the column's list, or empty.
                            foreach (string statNameStr in row.GetStringList("Stats", ',', true))
                            {
                                Photography.TrackedStat stat;
                                if (ParserFunctions.TryParseEnum<Photography.TrackedStat>(statNameStr, out stat, Photography.TrackedStat.UniqueSims))
                                {
                                    stats.Add(stat);
                                }
                            }
                            def.TrackedStats = stats.ToArray();
                            def.NameKey = row.GetString("NameKey");
                            def.TitleKey = row.GetString("TitleKey");
                            def.DescriptionKey = row.GetString("DescriptionKey");

                            // Exactly four argument columns, Arg0 to Arg3, are read; each passes
                            // through the placeholder check below.
                            def.Arg0 = LoadSubjectDefinitionArg(row, 0);
                            def.Arg1 = LoadSubjectDefinitionArg(row, 1);
                            def.Arg2 = LoadSubjectDefinitionArg(row, 2);
                            def.Arg3 = LoadSubjectDefinitionArg(row, 3);

                            sSubjectDefinitions.Add(def.Key, def);

                            if (def.Hidden)
                            {
                                ++sHiddenSubjectCount;
                            }
                            if (def.Bonus)
                            {
                                ++sBonusSubjectCount;
                            }

                            // Only subjects that reached this point raise the maximums, so skipped
                            // rows never affect Difficulty.
                            if (def.SkillPoints > sMaxSubjectSkillPoints)
                            {
                                sMaxSubjectSkillPoints = def.SkillPoints;
                            }
                            if (def.Value > sMaxSubjectValue)
                            {
                                sMaxSubjectValue = def.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads column "Arg"+i; for example, i = 2 reads Arg2. A value that trims to ")" becomes
        /// an empty string, and any other value is returned untrimmed.
        /// </summary>
        private static string LoadSubjectDefinitionArg(XmlDbRow row, int i)
        {
            string arg = row.GetString("Arg" + i);
            if (arg.Trim().Equals(")"))
            {
                return string.Empty;
            }
            else
            {
                return arg;
            }
        }

        /// <summary>
        /// Applies a Collections row only when its key matches a collection some subject created;
        /// rows for other keys are ignored. A collection with no matching row keeps default fields,
        /// including Score 0, which zeroes its subjects' scores in SubjectDefinition.Score.
        /// </summary>
        private static void LoadCollectionDefinitions(XmlDbTable table)
        {
            sHiddenCollectionCount = 0;
            sBonusCollectionCount = 0;

            if (table == null)
            {
                return;
            }
            // Starts as every known collection and loses each one a row matches, because Remove
            // uses the key-based Equals. After the loop it holds the collections that had no row.
            List<CollectionDefinition> unusedKeyNames = new List<CollectionDefinition>(sCollectionDefinitions.Values);
            foreach (XmlDbRow row in table.Rows)
            {
                string key = row.GetString("Key");
                CollectionDefinition def;
                if (!string.IsNullOrEmpty(key) && sCollectionDefinitions.TryGetValue(key, out def))
                {
                    unusedKeyNames.Remove(def);

                    // Empty Styles or Sizes lists mean WouldAccept admits any style or size.
                    ParserFunctions.TryParseCommaSeparatedList<PaintingStyle>(row.GetString("Styles"), out def.Styles, PaintingStyle.Human);
                    ParserFunctions.TryParseCommaSeparatedList<PhotographSize>(row.GetString("Sizes"), out def.Sizes, PhotographSize.Small);

                    row.TryGetEnum<ProductVersion>("SKU", out def.RequiredProductVersion, ProductVersion.Undefined);
                    def.MinLevel = row.GetInt("MinLevel");
                    row.TryGetEnum<WorldName>("Location", out def.Location, WorldName.Undefined);
                    def.HideInCaptureUI = row.GetBool("HideInCaptureUI");
                    def.NameKey = row.GetString("NameKey");
                    def.DescriptionKey = row.GetString("DescriptionKey");

                    def.Score = row.GetFloat("Score");
                    def.ValueMultiplier = row.GetFloat("ValueMultiplier");
                    def.ValueMultiplierWhenComplete = row.GetFloat("ValueMultiplierWhenComplete");

                    // A negative MinLevel is counted as hidden here, but collections have no
                    // Hidden flag; their VisibleForSort compares MinLevel against the skill level
                    // instead.
                    if (def.MinLevel < 0)
                    {
                        ++sHiddenCollectionCount;
                    }
                    if (def.Bonus)
                    {
                        ++sBonusCollectionCount;
                    }
                }
            }
            foreach (CollectionDefinition collection in unusedKeyNames)
            {
            }
        }

        /// <summary>
        /// This is expected to be called by a background thread or Task.  When the score results are complete control will be
        /// returned to the calling task.
        /// </summary>
        /// <param name="photographer">The Sim snapping the picture</param>
        /// <param name="grab">The metadata records from the ScreenGrab object</param>
        /// <param name="waitForFinalResultAndClearScoreCache">If true then always wait for the score to finish otherwise don't.</param>
        /// <returns>null if the score could not be calculated, otherwise the Dictionary of <see cref="SubjectDefinition"/> scores</returns>
        /// <remarks>The current deisgn of the game is such that the scoring function and the getting of the score must occur on the same background thread so that the score
        /// can be retrieved before the scorer function's thread terminates.  In short the Main thread requests a background task to compute the score (via Run) then another
        /// background thread needs to the "Get the score".  In order to acheive this you can set the waitForFinalResultAndClearScoreCache to true and Then the function
        /// calling here will do a Sleep() until the score is complete and then get it and return to you.  This can be used when you want the score to process on the Main
        /// task but wait for it to complete rather than returning.</remarks>
        public static Dictionary<SubjectDefinition, SubjectScoringFunctionResult> ScoreScreenGrab(Sim photographer, ScreenGrab grab, bool waitForFinalResultAndClearScoreCache)
        {
            // The first call while no task runs creates the helper, starts Run as a one-shot task
            // and seeds a fresh results dictionary with Nothing at float.MaxValue. Until scoring
            // finishes, Nothing therefore outranks every subject. The photographer is fixed at
            // this point, so later calls made while the task still runs reuse the earlier Sim.
            if (sScoreHelper == null)
            {
                sScoreHelper = new ScoreScreenGrabHelper();
                sScoreHelper.photographer = photographer;
                Simulator.AddObject(new OneShotFunctionTask(sScoreHelper.Run));
                sLastScoreResults = new Dictionary<SubjectDefinition, SubjectScoringFunctionResult>();

                SubjectDefinition definition = GetDefinition("Nothing");
                sLastScoreResults.Add(definition, new SubjectScoringFunctionResult(float.MaxValue)); // Nothing is always the winning subject.
            }
            // Run takes nextGrab after finishing its current grab. If several calls arrive before
            // it does, only the last grab is scored.
            sScoreHelper.nextGrab = grab;

            //Temp result
            Dictionary<SubjectDefinition, SubjectScoringFunctionResult> result = sLastScoreResults;
            // The dictionary captured above is the same object Run fills, so after the wait it
            // holds the final scores even though the static reference is then cleared. The loop
            // yields until Run exits, which happens only once no grab is pending.
            if (waitForFinalResultAndClearScoreCache)
            {
                //Garbage Warning!!
                while (sScoreHelper != null) Simulator.Sleep(0);
                // Clearing this makes the next call build a new dictionary along with the new
                // helper, so results from different waits do not mix.
                sLastScoreResults = null;
            }
            // Always return whatever we've got...
            return result;
        }

        /// <summary>
        /// Run keeps scoring while grabs keep arriving, because it empties nextGrab before scoring;
        /// a grab set during scoring starts another pass.
        /// </summary>
        private class ScoreScreenGrabHelper
        {
            public Sim photographer;
            ScreenGrab grab;
            public ScreenGrab nextGrab;

            public void Run()
            {
                while (nextGrab != null)
                {
                    grab = nextGrab;
                    nextGrab = null;

                    // When the Sim lacks the skill this is null. AvailableForSkill then rejects
                    // every subject, so only Nothing is scored and no multiplier applies.
                    Photography photographySkill = photographer.SkillManager.GetSkill<Photography>(SkillNames.Photography);
                    // A new helper for each grab keeps its score and entity-list caches from
                    // carrying over between grabs.
                    SubjectScoringHelper helper = new SubjectScoringHelper(photographer, grab.VisibleObjects);
                    Dictionary<SubjectDefinition, SubjectScoringFunctionResult> result = sLastScoreResults;
                    List<SubjectDefinition> definitions = new List<SubjectDefinition>();
                    SubjectDefinition nothing = GetDefinition("Nothing");
                    foreach (SubjectDefinition definition in sSubjectDefinitions.Values)
                    {
                        if (!ReferenceEquals(definition, nothing) && definition.AvailableForSkill(photographySkill))
                        {
                            definitions.Add(definition);
                        }
                    }

                    // Nothing is added exactly once, last, whatever its availability. Its scorer's
                    // result replaces the float.MaxValue seed.
                    definitions.Add(nothing); // Add nothing at the end

                    // For example, 25 definitions give count 2 and a yield after every third
                    // definition (i > 2). With fewer than 10 definitions, count is 0 and Run
                    // yields after each one.
                    int count = definitions.Count / 10; // Every 10% sleep for a bit.
                    int i = 0;
                    foreach (SubjectDefinition definition in definitions)
                    {
                        SubjectScoringFunctionResult score = helper.Score(definition);
                        // The object returned is the one held in the helper's cache, so scaling
                        // and the multipliers also change that cached instance. For example,
                        // scorer 0.4 times collection Score 1.5 gives 0.6, and times Scale 2 gives
                        // 1.2.
                        score.Score *= definition.Scale;
                        // Multipliers apply only to positive scores, so a zero stays zero. They
                        // also need the skill, which answers whether the subject is new.
                        if (score.Score > 0 && photographySkill != null && definition.Key != "Nothing")
                        {
                            if (photographySkill.WouldBeNewSubject(definition))
                            {
                                score.Score *= kScoreMultiplierNewSubject;
                            }
                            else if (photographySkill.WouldBeNewToday(definition))
                            {
                                score.Score *= kScoreMultiplierNewToday;
                            }
                        }
                        result[definition] = score;
                        i++;
                        if (i > count)
                        {
                            i = 0;
                            Simulator.Sleep(0);
                        }
                    }
                }
                // Signals ScoreScreenGrab that the pass is over. The next call will then start a
                // fresh task.
                sScoreHelper = null;
            }
        }

        /// <summary>
        /// Returns null for a null or empty key and for any key that was not loaded.
        /// </summary>
        public static SubjectDefinition GetDefinition(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return null;
            }
            SubjectDefinition def;
            if (sSubjectDefinitions.TryGetValue(subject, out def))
            {
                return def;
            }
            else if (subject != "Any")
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown key; a null key makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static CollectionDefinition GetCollection(string collectionKey)
        {
            CollectionDefinition def;
            if (sCollectionDefinitions.TryGetValue(collectionKey, out def))
            {
                return def;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Three outcomes: null for a null subject, an empty string for an unknown one, and the
        /// localized name for a loaded one.
        /// </summary>
        public static string GetDefinitionName(string subject)
        {
            if (subject == null)
            {
                return null;
            }
            SubjectDefinition def;
            if (sSubjectDefinitions.TryGetValue(subject, out def))
            {
                return def.Name;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Starts from all loaded subjects and subtracts the hidden and bonus counts when those are
        /// excluded. For example, 40 loaded with 3 hidden and 5 bonus gives 32 when both are
        /// excluded.
        /// </summary>
        public static int GetCount(bool includeHidden, bool includeBonus)
        {
            if (sSubjectDefinitions == null)
            {
                return 0;
            }
            int count = sSubjectDefinitions.Count;
            if (!includeHidden)
            {
                count -= sHiddenSubjectCount;
            }
            if (!includeBonus)
            {
                count -= sBonusSubjectCount;
            }
            return count;
        }

        /// <summary>
        /// The count without hidden or bonus subjects.
        /// </summary>
        public static int Count
        {
            get { return GetCount(false, false); }
        }
    }

    /// <summary>
    /// Filled in two steps: the subject loader sets Key and Subjects, and the collection loader
    /// sets the rest from its own row.
    /// </summary>
    public class CollectionDefinition
    {
        public string Key;
        public int MinLevel;
        public WorldName Location;
        public bool Bonus;
        public bool HideInCaptureUI;
        public float Score;
        public float ValueMultiplier;
        public float ValueMultiplierWhenComplete;
        public List<PhotographSize> Sizes;
        public List<PaintingStyle> Styles;
        public string NameKey;
        public string DescriptionKey;
        public ProductVersion RequiredProductVersion;
        public List<SubjectDefinition> Subjects = new List<SubjectDefinition>();

        /// <summary>
        /// Hashing and equality both use Key only, so instances with the same key match in
        /// dictionaries and in List.Remove.
        /// </summary>
        public override int GetHashCode()
        {
            return (Key != null) ? Key.GetHashCode() : 0;
        }

        public override bool Equals(object obj)
        {
            CollectionDefinition def = obj as CollectionDefinition;
            return (def != null) && (def.Key == Key);
        }

        public string Name
        {
            get
            {
                return Photography.LocalizeExcelString("Collections", NameKey);
            }
        }
        public string Description
        {
            get
            {
                return Photography.LocalizeExcelString("Collections", DescriptionKey);
            }
        }

        /// <summary>
        /// A collection counts as available when it is visible at the skill's level in any world,
        /// or when any of its subjects has already been captured. A collection the Sim has started
        /// therefore stays listed.
        /// </summary>
        public bool AvailableForSkill(Photography skill)
        {
            if (skill == null)
            {
                return false;
            }
            else if (VisibleForSort(skill.SkillLevel, WorldName.Undefined, skill.OppShutternutCompleted))
            {
                return true;
            }
            foreach (SubjectDefinition def in Subjects)
            {
                if (skill.HasCapturedSubject(def.Key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A level below MinLevel hides the collection, and a bonus collection needs the bonus
        /// flag. The world filter applies only when both the given world and Location are defined,
        /// so passing Undefined skips it.
        /// </summary>
        public bool VisibleForSort(int level, WorldName world, bool bonus)
        {
            if (level < MinLevel)
            {
                return false;
            }
            if ((Bonus) && (!bonus))
            {
                return false;
            }
            if ((world != WorldName.Undefined) && (Location != WorldName.Undefined) && (Location != world))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null or empty Styles or Sizes list accepts every grab. Otherwise the grab's style and
        /// its derived photograph size must each appear in the list.
        /// </summary>
        public bool WouldAccept(ScreenGrab grab)
        {
            if ((Styles != null) && (Styles.Count > 0) && (!Styles.Contains(grab.Style)))
            {
                return false;
            }
            if ((Sizes != null) && (Sizes.Count > 0) && (!Sizes.Contains(Photography.GetPhotographSizeForScreenGrab(grab))))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One loaded subject row. Equality and hashing use Key alone, which is what lets
    /// sLastScoreResults and the helper cache treat it as the identity.
    /// </summary>
    public class SubjectDefinition
    {
        public string Key;
        public MethodInfo Scorer;
        public CollectionDefinition Collection;
        public WorldName Location;
        public bool Bonus;
        public bool Hidden;
        public int SkillPoints;
        public int Value;
        public float Scale;
        public Photography.TrackedStat[] TrackedStats;
        public string NameKey;
        public string TitleKey;
        public string DescriptionKey;
        public string Arg0;
        public string Arg1;
        public string Arg2;
        public string Arg3;

        public override int GetHashCode()
        {
            return (Key != null) ? Key.GetHashCode() : 0;
        }

        public override bool Equals(object obj)
        {
            SubjectDefinition def = obj as SubjectDefinition;
            return (def != null) && (def.Key == Key);
        }

        public string Name
        {
            get
            {
                return Photography.LocalizeExcelString("Subjects", NameKey);
            }
        }

        /// <summary>
        /// An empty TitleKey falls back to Name. Otherwise the format arguments are the game
        /// objects behind the result's key objects, in order, skipping non-game entities and null
        /// objects.
        /// </summary>
        public string Title(SubjectScoringFunctionResult result)
        {
            if (string.IsNullOrEmpty(TitleKey))
            {
                return Name;
            }
            List<object> args = new List<object>();
            foreach (ScreenGrabEntity entity in result.KeyObjects)
            {
                if (entity.mType == ScreenGrabEntity.Type.GameEntity)
                {
                    object obj = entity.GetObject();
                    if (obj != null)
                    {
                        args.Add(obj);
                    }
                }
            }
            return Photography.LocalizeExcelString("Subjects", TitleKey, args.ToArray());
        }

        /// <summary>
        /// Returns null rather than an empty string when there is no key.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(DescriptionKey))
                {
                    return null; //So passing it to UIUtils.SetText doesn't do anything (null != "")
                }
                return Photography.LocalizeExcelString("Subjects", DescriptionKey);
            }
        }

        /// <summary>
        /// A subject counts as available when it is visible at the skill's level, or when one of
        /// the Sim's current opportunities asks for a photograph whose parsed subject name equals
        /// this Key. With no created Sim, only the visibility check applies.
        /// </summary>
        public bool AvailableForSkill(Photography skill)
        {
            if (skill == null)
            {
                return false;
            }
            else if (VisibleForSort(skill.SkillLevel, WorldName.Undefined, skill.OppShutternutCompleted))
            {
                return true;
            }
            Sim createdSim = skill.SkillOwner.CreatedSim;

            if (createdSim != null)
            {
                foreach (Opportunity opp in createdSim.OpportunityManager.List)
                {
                    List<OpportunityData.RequiredItem> requiredItems = opp.SharedData.mRequiredItems;
                    if (requiredItems != null)
                    {
                        for (int i = 0; i < requiredItems.Count; i++)
                        {
                            // Each required item slot is checked by index. Only slots whose target
                            // type is assignable to IPhotograph are parsed for a subject name.
                            if (typeof(IPhotograph).IsAssignableFrom(opp.TargetInteractionItemRequired(i)))
                            {
                                string name = "";
                                string unused1 = "No"; // Note: Look in LoadSubjectDefinitions to see where this might come from if you need it...
                                int unused2 = -1; // Note: Look in LoadSubjectDefinitions to see where this might come from if you need it...
                                WorldName unused3 = (WorldName)(-1); // Note: Look in LoadSubjectDefinitions to see where this might come from if you need it...
                                // Only the parsed name is compared; the world, number and string
                                // outputs are discarded.
                                Photography.ParseOpportunityTargetInteractionItemData(opp, ref name, ref unused3, ref unused2, ref unused1);
                                if (string.Equals(Key, name))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Level is not compared here; the negative MinLevel was already turned into Hidden at
        /// load. The world filter applies only when both sides are defined.
        /// </summary>
        public bool VisibleForSort(int level, WorldName world, bool bonus)
        {
            if (Hidden)
            {
                return false;
            }
            if ((Bonus) && (!bonus))
            {
                return false;
            }
            if ((world != WorldName.Undefined) && (Location != WorldName.Undefined) && (Location != world))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The scorer is static, so it is invoked with a null target, and its result is multiplied
        /// by the collection's Score. A caught exception other than ResetException yields an empty
        /// result with Score 0, so that subject simply loses.
        /// </summary>
        public SubjectScoringFunctionResult Score(SubjectDefinition definition, SubjectScoringHelper helper)
        {
            if (Scorer == null)
            {
                return new SubjectScoringFunctionResult(0.0f);
            }
            SubjectScoringFunctionResult score;
            try
            {
                score = (SubjectScoringFunctionResult)Scorer.Invoke(null, new object[] { definition, helper });
                score.Score *= Collection.Score;
                return score;
            }
            catch (ResetException)
            {
                throw; // always rethrow these...
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                return new SubjectScoringFunctionResult();
            }
        }

        /// <summary>
        /// A weighted average of the two values, each normalised by the loaded maximum, with 0
        /// returned whenever either maximum is 0.
        /// </summary>
        public float Difficulty
        {
            get
            {
                if ((PhotographySubjects.sMaxSubjectSkillPoints == 0) || (PhotographySubjects.sMaxSubjectValue == 0))
                {
                    // Avoid Division By Zero
                    return 0.0f;
                }
                else
                {
                    float skillPointsRatio = (float)SkillPoints / PhotographySubjects.sMaxSubjectSkillPoints;
                    float valueRatio = (float)Value / PhotographySubjects.sMaxSubjectValue;

                    skillPointsRatio *= PhotographySubjects.kDifficultyWeightSubjectSkillPoints;
                    valueRatio *= PhotographySubjects.kDifficultyWeightSubjectValue;

                    float weightTotal = PhotographySubjects.kDifficultyWeightSubjectSkillPoints + PhotographySubjects.kDifficultyWeightSubjectValue;

                    return (skillPointsRatio + valueRatio) / weightTotal;
                }
            }
        }
    }

    /// <summary>
    /// Handed to every scorer for one grab, so scorers can reuse cached entity filters and ask for
    /// other subjects' scores through Score(string).
    /// </summary>
    public class SubjectScoringHelper
    {
        private const int kListCacheInitialSize = 20;

        private Sim mPhotographer;
        private List<ScreenGrabEntity> mEntities;
        private Dictionary<string, SubjectScoringFunctionResult> mScoreCache;
        private Dictionary<Type, List<ScreenGrabEntity>> mListCache;

        public SubjectScoringHelper(Sim photographer, List<ScreenGrabEntity> entities)
        {
            mPhotographer = photographer;
            mEntities = entities;
        }

        public List<ScreenGrabEntity> Entities
        {
            get
            {
                return mEntities;
            }
        }

        public Sim Photographer
        {
            get
            {
                return mPhotographer;
            }
        }

        /// <summary>
        /// Results are cached by Key for the life of this helper, so each subject's scorer runs at
        /// most once per grab.
        /// </summary>
        public SubjectScoringFunctionResult Score(SubjectDefinition definition)
        {
            SubjectScoringFunctionResult score;
            if (TryGetCachedScore(definition.Key, out score))
            {
                return score;
            }
            else
            {
                return CacheScore(definition);
            }
        }

        /// <summary>
        /// An unknown subject makes GetDefinition return null and CacheScore return a new empty
        /// result. That result is not cached, so a repeated lookup builds another.
        /// </summary>
        public SubjectScoringFunctionResult Score(string subject)
        {
            SubjectScoringFunctionResult score;
            if (TryGetCachedScore(subject, out score))
            {
                return score;
            }
            else
            {
                SubjectDefinition definition = PhotographySubjects.GetDefinition(subject);
                return CacheScore(definition);
            }
        }

        private bool TryGetCachedScore(string subject, out SubjectScoringFunctionResult score)
        {
            if ((mScoreCache != null) && (mScoreCache.TryGetValue(subject, out score)))
            {
                return true;
            }
            else
            {
                score = null;
                return false;
            }
        }

        /// <summary>
        /// The cache is created on first use, sized to the number of loaded subjects, since one
        /// pass can score each of them.
        /// </summary>
        private SubjectScoringFunctionResult CacheScore(SubjectDefinition definition)
        {
            if (definition == null)
            {
                return new SubjectScoringFunctionResult();
            }
            if (mScoreCache == null)
            {
                mScoreCache = new Dictionary<string, SubjectScoringFunctionResult>(PhotographySubjects.sSubjectDefinitions.Count);
            }
            SubjectScoringFunctionResult score = definition.Score(definition, this);
            mScoreCache[definition.Key] = score;
            return score;
        }

        /// <summary>
        /// Filters the grab's entities by whether their object is a T, and caches the list per
        /// type. Every caller for the same T gets the same list instance, so changing it changes
        /// later results.
        /// </summary>
        public List<ScreenGrabEntity> GetEntities<T>() where T : class
        {
            if (mListCache == null)
            {
                mListCache = new Dictionary<Type, List<ScreenGrabEntity>>(kListCacheInitialSize);
            }
            List<ScreenGrabEntity> entities;
            if (mListCache.TryGetValue(typeof(T), out entities))
            {
                return entities;
            }
            entities = new List<ScreenGrabEntity>(mEntities.Count);
            foreach (ScreenGrabEntity entity in mEntities)
            {
                T t = entity.GetObject() as T;
                if (t != null)
                {
                    entities.Add(entity);
                }
            }
            mListCache[typeof(T)] = entities;
            return entities;
        }

        /// <summary>
        /// Builds a new, uncached list on each call from the cached type list. The predicate only
        /// ever receives non-null T values.
        /// </summary>
        public List<ScreenGrabEntity> GetEntities<T>(Predicate<T> match) where T : class
        {
            List<ScreenGrabEntity> entities = GetEntities<T>();
            List<ScreenGrabEntity> results = new List<ScreenGrabEntity>();
            foreach (ScreenGrabEntity entity in entities)
            {
                T t = entity.GetObject() as T;
                if (match(t))
                {
                    results.Add(entity);
                }
            }
            return results;
        }
    }

    /// <summary>
    /// Marked Persistable so instances can be saved with game state.
    /// </summary>
    [Persistable]
    public class SubjectScoringFunctionResult
    {
        private const int kKeyObjectsInitialCapacity = 10;

        public float Score;
        private List<ScreenGrabEntity> mKeyObjects;

        public SubjectScoringFunctionResult()
        {
        }

        public SubjectScoringFunctionResult(float score)
        {
            Score = score;
        }

        /// <summary>
        /// Converts pass/fail to a score of 1 or 0.
        /// </summary>
        public SubjectScoringFunctionResult(bool pass)
            : this(pass ? 1 : 0)
        {
        }

        public SubjectScoringFunctionResult(float score, List<ScreenGrabEntity> keyObjects)
        {
            Score = score;
            mKeyObjects = keyObjects;
        }

        /// <summary>
        /// Uses the entity's screen coverage as its contribution to the score.
        /// </summary>
        public void AddKeyObject(ScreenGrabEntity entity)
        {
            AddKeyObject(entity, entity.mCoverage);
        }

        /// <summary>
        /// Adding the first key object resets Score to 0, so a score given to the constructor is
        /// discarded unless the list was supplied. Each distinct entity then adds once. For
        /// example, coverages 0.3 and 0.2 give 0.5, and adding the 0.3 entity again changes
        /// nothing.
        /// </summary>
        public void AddKeyObject(ScreenGrabEntity entity, float score)
        {
            if (mKeyObjects == null)
            {
                mKeyObjects = new List<ScreenGrabEntity>(kKeyObjectsInitialCapacity);
                Score = 0f;
            }
            if (!mKeyObjects.Contains(entity))
            {
                mKeyObjects.Add(entity);
                Score += score;
            }
        }

        /// <summary>
        /// Returns an empty array when no key objects exist, so callers such as Title can enumerate
        /// without a null check.
        /// </summary>
        public IEnumerable<ScreenGrabEntity> KeyObjects
        {
            get
            {
                if (mKeyObjects == null)
                {
                    return new ScreenGrabEntity[] { };
                }
                else
                {
                    return mKeyObjects;
                }
            }

        }

        /// <summary>
        /// Returns 0 when no key object has been added.
        /// </summary>
        public int GetKeyObjectCount()
        {
            if (mKeyObjects == null)
            {
                return 0;
            }
            return mKeyObjects.Count;
        }
    }
}
