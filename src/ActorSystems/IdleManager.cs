/*
 * Chooses and schedules a sim's idle animations. Static tables, filled by ParseIdleData from the
 * Idles XML data, hold the standing, seated, pet, mood, trait, buff, reaction, route lead-in and
 * facial idle rows that all instances share. Each instance holds one sim's distress and
 * non-distress queues, facial clip controller, last-chosen idle details and crying flags. The
 * choosers first draw a category by weight (standing, seated, mood, trait or buff), then draw a
 * row in that category that passes TestIdleInfo, and store details of that row such as awareness
 * level, facial overlay, distress flag and audio flag for callers to read back. Buff, trait and
 * mood changes are also mirrored into the standing state machine's parameters, and crying reasons
 * drive a "Cry" parameter and a repeating alarm.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using static Sims3.Gameplay.Objects.Umbrella;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;
using System.Text;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Note: The IdleManager is now one instance per sim that's preserved across posture changes.
    /// Previously the StandingPosture and IdlePosture each owned an IdleManager.  This is important because a sim
    /// can be on the idle alarm indefinitely and create multiple idle postures.  When those idle postures were destroyed
    /// so was the state they were tracking like which distress idle animations currently exit. 
    /// </summary>
    [Persistable]
    public class IdleManager
    {
        #region Facial Overlay Chances

        /// <summary>
        /// Relative weight of the mood facial group against the buff and trait facial weights
        /// below. With the defaults of 3, 6 and 6 and all three groups present,
        /// ChooseFacialMoodIdle picks the mood group 3 out of 15 times.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a facial idle based on mood when idling.  Probability chance is this weight divided by weights of buff + trait + mood facial idles.")]
        static int kFacialMoodIdleChance = 3;
        public static int FacialMoodIdleChance { get { return kFacialMoodIdleChance; } }

        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a facial idle based on buffs when idling.  Probability chance is this weight divided by weights of buff + trait + mood facial idles.")]
        static int kFacialBuffIdleChance = 6;
        public static int FacialBuffIdleChance { get { return kFacialBuffIdleChance; } }

        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a facial idle based on traits when idling.  Probability chance is this weight divided by weights of buff + trait + mood facial idles.")]
        static int kFacialTraitIdleChance = 6;
        public static int FacialTraitIdleChance { get { return kFacialTraitIdleChance; } }

        /// <summary>
        /// A group of facial idle names that share a single integer weight. ChooseFacialMoodIdle
        /// draws a group by this weight and then draws a name uniformly from IdleName.
        /// </summary>
        public class FacialIdleChance : IWeightable
        {
            public List<string> IdleName;
            public int Probability;

            public FacialIdleChance() : base() { }
            public FacialIdleChance(List<string> idleName, int probability)
            {
                IdleName = idleName;
                Probability = probability;
            }

            #region IWeightable Members

            /// <summary>
            /// The integer Probability converts to float for the weighted random helper, so a
            /// weight of 0 leaves the group with no chance of being drawn.
            /// </summary>
            public float Weight
            {
                get { return Probability; }
            }

            #endregion
        }

        /// <summary>
        /// Holds a single facial idle name with a float weight. GetFacialMoodIdles splits a group
        /// weight across several names (for example 6 / 4 = 1.5), and the float keeps those
        /// fractions from being truncated.
        /// </summary>
        public class FacialIdleChanceC : IWeightable
        {
            public string IdleName;
            public float Probability;

            public FacialIdleChanceC() : base() { }
            public FacialIdleChanceC(string idleName, float probability)
            {
                IdleName = idleName;
                Probability = probability;
            }

            #region IWeightable Members
            public float Weight
            {
                get { return Probability; }
            }
            #endregion
        }

        #endregion

        #region Distress Idle

        /// <summary>
        /// Minutes between timed distress idles for each priority. sDistressIdleFrequency copies
        /// these values into low, medium, high order.
        /// </summary>
        [Tunable]
        static float kHighPriorityDistressIdleFrequencyInMinutes = 60;

        [Tunable]
        static float kMediumPriorityDistressIdleFrequencyInMinutes = 75;

        [Tunable]
        static float kLowPriorityDistressIdleFrequencyInMinutes = 90;

        /// <summary>
        /// The following five weights compete against each other when the idle category is drawn.
        /// With the defaults and all of standing, mood, trait and buff available, a standing idle
        /// is drawn 1 time in 16 and a trait idle 6 times in 16.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a standing idle when idling.  Probability chance is this weight divided by weights of buff + trait + mood + standing idle.")]
		static int kStandingIdleChance = 1;
        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a seated idle when idling.  Probability chance is this weight divided by weights of buff + trait + mood + standing idle.")]
		static int kSeatedIdleChance = 1;
		[Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a mood idle when idling.  Probability chance is this weight divided by weights of buff + trait + mood + standing idle.")]
		static int kMoodIdleChance = 3;
        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a buff idle when idling.  Probability chance is this weight divided by weights of buff + trait + mood + standing idle.")]
		static int kBuffIdleChance = 6;
        [Tunable]
        [TunableComment("Range: Positive integers.  Description: Chance to choose a trait idle when idling.  Probability chance is this weight divided by weights of buff + trait + mood + standing idle.")]
		static int kTraitIdleChance = 6;

        /// <summary>
        /// Indexed by the integer value of an IdleAnimationPriority. Low sits at slot 0, medium at
        /// 1 and high at 2, so DistressIdle resets a high-priority timer to 60 minutes and a
        /// low-priority one to 90. The array is built from the three tunables when the type
        /// initializes.
        /// </summary>
        static float[] sDistressIdleFrequency =
        {
            kLowPriorityDistressIdleFrequencyInMinutes,
            kMediumPriorityDistressIdleFrequencyInMinutes,
            kHighPriorityDistressIdleFrequencyInMinutes
        };

        /// <summary>
        /// State-name prefixes passed to the animation tracks. Every distress track gets the first
        /// one, and the single non-distress track gets the second.
        /// </summary>
        static string sJazzDistressStateNamePrefix = "Distress";
        static string sJazzNonDistressStateNamePrefix = "NonDistress";

        /// <summary>
        /// One queue per distress priority for idles that should play on the next DistressIdle
        /// call. AddIdleAnimData fills them and DistressIdle empties all of them at the end of
        /// every call.
        /// </summary>
        IdleAnimationTrack[] mDistressImmediate = new IdleAnimationTrack[3];

        /// <summary>
        /// One timer-gated queue per distress priority. ScheduleCurrentDistressIdles fills a slot
        /// only after DistressIdle finds that slot's timer expired.
        /// </summary>
        TimedIdleAnimationTrack[] mDistressTimed = new TimedIdleAnimationTrack[3];
        /// <summary>
        /// Loop count of the last idle chosen, updated from the row's loop counts on each choice
        /// that goes through AnimationNameOrCustomJazzGraph and on trait jazz-graph choices. It
        /// starts at 1 until a choice or a load sets it.
        /// </summary>
        int mLastLoopCount = 1;
        /// <summary>
        /// Awareness level of the last chosen row. It keeps its old value when a chooser returns
        /// early or when a trait idle resolves to a custom jazz graph.
        /// </summary>
        AwarenessLevel mLastAwarenessLevel = AwarenessLevel.OverlayUpperbody;
        /// <summary>
        /// Facial overlay drawn at random from the last chosen row's overlay list, or None when
        /// that list is null or empty.
        /// </summary>
        ReactionTypes mFacialOverlay = ReactionTypes.None;

        /// <summary>
        /// Returns the buff weight as a share of the buff, trait and standing weights only. With
        /// the defaults this is 6 / (6 + 6 + 1) = 6 / 13, about 0.46.
        /// </summary>
        public static float GetBuffIdleChance()
        {
            return (float)kBuffIdleChance / (float)(kBuffIdleChance + kTraitIdleChance + kStandingIdleChance);
        }

        /// <summary>
        /// Receives a persisted value stored under the field name mLastCustomJazzGraphLoopCount and
        /// places it in mLastLoopCount when a save is loaded.
        /// </summary>
        [LoadField("mLastCustomJazzGraphLoopCount")]
        void LoadFieldAllowInTombRoomAutonomous(int lastCustomJazzGraphLoopCount)
        {
            mLastLoopCount = lastCustomJazzGraphLoopCount;
        }

        public string LastCustomJazzGraph { get { return mLastCustomJazzGraph; } }

        public int LastLoopCount { get { return mLastLoopCount; } }

        public AwarenessLevel LastAwarenessLevel { get { return mLastAwarenessLevel; } }

        public ReactionTypes FacialOverlay { get { return mFacialOverlay; } }

        /// <summary>
        /// Distress flag copied from the last row chosen by ChooseIdleFromType.
        /// </summary>
        public bool IsDistress { get { return mIsDistress; } }

        /// <summary>
        /// Cleared whenever a chooser finds nothing to play and set from the row's HasAudio
        /// otherwise. ChooseStandingIdleWithoutAudio also clears it.
        /// </summary>
        public bool LastIdleHasAudio { get { return mLastIdleHasAudio; } }

        /// <summary>
        /// None of the choosers in this class write this value. It changes only through its setter.
        /// </summary>
        string mLastIdle = string.Empty;
        public string LastIdle 
        { 
            get { return mLastIdle; }
            set { mLastIdle = value; }
        }

        /// <summary>
        /// Handle of the catch-fly buzz sound. uint.MaxValue means no sound is running, and
        /// StopIdleSound restores that value after stopping the sound.
        /// </summary>
        uint mIdleSoundHandle = uint.MaxValue;

        /// <summary>
        /// Creates an instance with no sim and no tracks filled in. OnLoadFixUp recreates only
        /// mNonDistress, so the distress arrays keep whatever the loaded data put into them.
        /// </summary>
        IdleManager()
        { }

        /// <summary>
        /// Builds one immediate track and one timed track for each distress priority. The arrays
        /// have three slots, so the priorities from LowestDistressPriority to DistressHigh must map
        /// to 0 through 2.
        /// </summary>
        public IdleManager(Sim sim)
        {
            mSim = sim;

            for (int i = (int)IdleAnimationPriority.LowestDistressPriority; i <= (int)IdleAnimationPriority.DistressHigh; i++)
            {
                mDistressImmediate[i] = new IdleAnimationTrack(sJazzDistressStateNamePrefix);
                mDistressTimed[i] = new TimedIdleAnimationTrack(sJazzDistressStateNamePrefix);
            }
            mNonDistress = new IdleAnimationTrack(sJazzNonDistressStateNamePrefix);
        }

        /// <summary>
        /// Instances loaded without a non-distress track get a fresh, empty one here, so
        /// PlayNonDistressIdleIfNecessary and AddIdleAnimData can rely on it being non-null.
        /// </summary>
        public void OnLoadFixUp()
        {
            if (mNonDistress == null)
            {
                mNonDistress = new IdleAnimationTrack(sJazzNonDistressStateNamePrefix);
            }
        }

        /// <summary>
        /// Releases the facial state machine client and sets the field to null, so that
        /// StopFacialIdle skips the jazz-graph request from then on.
        /// </summary>
        public void Dispose()
        {
            if (FacialIdleStateMachineClient != null)
            {
                FacialIdleStateMachineClient.Dispose();
                FacialIdleStateMachineClient = null;
            }
        }

        #endregion

        #region CreateIdleTable

        /// <summary>
        /// Loads the Idles data and fills every static table. It must run before any chooser or
        /// reaction lookup, because all of them read those tables.
        /// </summary>
        public static void CreateIdleTable()
        {
            ParseIdleData(XmlDbData.ReadData("Idles"));
        }

        /// <summary>
        /// On a repeat parse every table is cleared first, because the dictionaries use Add and
        /// would throw on keys already present. The standing list having entries is what marks an
        /// earlier parse.
        /// </summary>
        public static void ParseIdleData(XmlDbData data)
        {
            if (IdleManager.sStandingIdleAnimations.Count > 0)
            {
                sReactionAnimations.Clear();
                sStandingIdleAnimations.Clear();
                sSeatedLivingIdleAnimations.Clear();
                sSeatedDiningIdleAnimations.Clear();
                sPetSittingOnGroundIdleAnimations.Clear();
                sMoodIdleAnimations.Clear();
                sTraitIdleAnimations.Clear();
                sBuffIdleAnimations.Clear();
                sRouteLeadInAnimations.Clear();
                sFacialIdles.Clear();
            }
            else
            {
                // On the first parse only, the posture-name cache is built.
                // ParsePostureAnimationNames walks that cache for every row, so this step has to
                // come before any table is read.
                SetupScriptPostureToStringDictionary();
            }
            // Each table is read independently into its own static collection. Facial overlays are
            // the only table that may be absent without effect.
            ParseReactionData(data);
            ParsePostureIdleData(data, "StandingIdle", sStandingIdleAnimations);
            ParseSeatedIdleData(data);
            ParsePostureIdleData(data, "PetSittingOnGroundIdle", sPetSittingOnGroundIdleAnimations);
            ParseMoodIdleData(data);
            ParseTraitIdleData(data);
            ParseRouteLeadInData(data);
            ParseBuffIdleData(data);
            ParseFacialIdleData(data);
        }

        /// <summary>
        /// Caches each ScriptPosture value with its name. The name becomes the column prefix that
        /// ParsePostureAnimationNames looks for.
        /// </summary>
        static void SetupScriptPostureToStringDictionary()
        {
            sScriptPostureToStringDictionary = new Dictionary<ScriptPosture, string>();
            foreach (ScriptPosture scriptPosture in Enum.GetValues(typeof(ScriptPosture)))
            {
                sScriptPostureToStringDictionary.Add(scriptPosture, scriptPosture.ToString());
            }
        }

        /// <summary>
        /// Builds the per-posture animation map for one row. A posture is included only if its
        /// column exists and is non-empty. For example, a filled "SitAnimationName" column adds an
        /// entry under ScriptPosture.Sit, and the plain "AnimationName" column maps to Undefined.
        /// </summary>
        static Dictionary<ScriptPosture, string> ParsePostureAnimationNames(XmlDbRow dr, ProductVersion productVersion, bool bVerifyAnimClipNames)
        {
            Dictionary<ScriptPosture, string> result = new Dictionary<ScriptPosture, string>();

            foreach (KeyValuePair<ScriptPosture, string> kvp in sScriptPostureToStringDictionary)
            {
                ScriptPosture scriptPosture = kvp.Key;
                string sScriptPostureAsString = kvp.Value;
                string columnName;
                // Undefined reads the unprefixed column, which becomes the posture-neutral
                // animation name of the row.
                if (scriptPosture == ScriptPosture.Undefined)
                {
                    columnName = "AnimationName";
                }
                else
                {
                    columnName = sScriptPostureAsString + "AnimationName";
                }
                if (dr.Exists(columnName))
                {
                    string columnValue = dr.GetString(columnName);
                    if (!string.IsNullOrEmpty(columnValue))
                    {
                        result.Add(scriptPosture, columnValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does nothing unless the row's pack is installed. Otherwise it splits the name into
        /// header, body and forehead clip names and asks the animation system whether each
        /// non-empty clip exists.
        /// </summary>
        static void VerifyIdleClip(string animationName, ProductVersion productVersion, string tableName)
        {
            if (!GameUtils.IsInstalled(productVersion)) return;

            string headerClipName;
            string[] bodyClipNames;
            string foreheadClipName;
            IdleInstance.ParseAnimNames(animationName, out headerClipName, out bodyClipNames, out foreheadClipName);
            if (!string.IsNullOrEmpty(headerClipName))
            {
                Animation.ClipExists(headerClipName, productVersion);
            }

            if (bodyClipNames != null)
            {
                for (int i = 0; i < bodyClipNames.Length; i++)
                {
                    if (!string.IsNullOrEmpty(bodyClipNames[i]))
                    {
                        Animation.ClipExists(bodyClipNames[i], productVersion);
                    }
                }
            }

            if (!string.IsNullOrEmpty(foreheadClipName))
            {
                Animation.ClipExists(foreheadClipName, productVersion);
            }
        }

        /// <summary>
        /// Turns one idle table row into an IdleInfo. Blank or unreadable enum columns fall back to
        /// the defaults written beside them: BaseGame for SKU, None for awareness, Unknown for
        /// TraitRequired, kNeutral for the balloon axis and None for the role.
        /// </summary>
        static IdleInfo ParseIdleInfoFromRow(XmlDbRow dr, bool bVerifyAnimClipNames)
        {
            ProductVersion productVersion;
            dr.TryGetEnum<ProductVersion>("SKU", out productVersion, ProductVersion.BaseGame);

            string sCustomJazzGraph = dr.GetString("CustomJazzGraph");

            // Clip verification is requested only for rows that have no custom jazz graph.
            Dictionary<ScriptPosture, string> dAnimationNames = ParsePostureAnimationNames(dr, productVersion, bVerifyAnimClipNames && string.IsNullOrEmpty(sCustomJazzGraph));

            // Loop counts stay null when the column is blank or fails to parse as a
            // comma-separated integer list. For example, "2,3,4" becomes {2, 3, 4}.
            int[] nLoopCounts = null;
            string sLoop = dr.GetString("LoopCounts");
            List<int> loopCounts;
            if (!string.IsNullOrEmpty(sLoop) && ParserFunctions.ParseCommaSeperatedInt(sLoop, out loopCounts))
            {
                nLoopCounts = loopCounts.ToArray();
            }

            int iProbability = dr.GetInt("AnimationProbability");
            bool bDistressIdle = dr.GetBool("DistressIdle");
            bool bCASOnly = dr.GetBool("CASOnly");
            bool bGameplayOnly = dr.GetBool("GameplayOnly");
            string sProceduralTest = dr.GetString("ProceduralTest");
            bool bIsAllowedWhileHoldingDrink = dr.GetBool("IsAllowedWhileHoldingDrink");
            bool bIsAllowedWhileHoldingUmbrella = dr.GetBool("IsAllowedWhileHoldingUmbrella");
            string[] sThoughtBalloons = ParseIdleInfoThoughtBalloons(dr);
            string awarenessOverlayLevel = dr.GetString("AwarenessOverlayLevel");
            AwarenessLevel awarenessLevel;
            // An unreadable awareness level falls back to None.
            ParserFunctions.TryParseEnum<AwarenessLevel>(awarenessOverlayLevel, out awarenessLevel, AwarenessLevel.None);

            CASAGSAvailabilityFlags ageSpeciesAllowed = ParserFunctions.ParseAgeSpeciesRestrictions(dr, "AgesSpeciesAllowed");

            TraitNames traitRequired;
            ParserFunctions.TryParseEnum<TraitNames>(dr.GetString("TraitRequired"), out traitRequired, TraitNames.Unknown);

            ThoughtBalloonAxis thoughtBalloonAxis;
            ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(dr.GetString("ThoughtBalloonAxis"), out thoughtBalloonAxis, ThoughtBalloonAxis.kNeutral);

            string facialOverlayColumn = dr.GetString("FacialOverlay");
            List<ReactionTypes> facialOverlay;
            // FacialOverlay may hold several reaction types, and ChooseIdleFromType later draws
            // one of them at random for each choice.
            ParserFunctions.TryParseCommaSeparatedList<ReactionTypes>(facialOverlayColumn, out facialOverlay, ReactionTypes.None);

            bool hasAudio = dr.GetBool("HasAudio");

            bool hidden = dr.GetBool("IsHidden");

            Role.RoleType roleRequirement;
            dr.TryGetEnum<Role.RoleType>("RoleRequirement", out roleRequirement, Role.RoleType.None);

            bool disallowOverlay = dr.GetBool("DisallowOverlay");

            bool disallowedOnSlopes = dr.GetBool("DisallowedOnSlopes");

            // Compared with ParseReactionInfo's call, idle rows pass null for the excluded traits
            // and false for the good-mood-only and own-child arguments. Idle rows also supply the
            // custom jazz graph, procedural test, distress flag, facial overlays, hidden flag and
            // role, which reaction rows leave empty.
            IdleInfo result = new IdleInfo(dAnimationNames, sCustomJazzGraph, nLoopCounts, iProbability, null, 
                false, bCASOnly, bGameplayOnly, bDistressIdle, traitRequired, sProceduralTest, bIsAllowedWhileHoldingDrink, 
                bIsAllowedWhileHoldingUmbrella, sThoughtBalloons, thoughtBalloonAxis, awarenessLevel, ageSpeciesAllowed, 
                false, facialOverlay, hasAudio, hidden, roleRequirement, productVersion, disallowOverlay, disallowedOnSlopes);
            
            return result;
        }

        /// <summary>
        /// Returns null when the ThoughtBalloon column is blank. Otherwise the column is split on
        /// commas so that PickThoughtBalloon can choose among the entries.
        /// </summary>
        private static string[] ParseIdleInfoThoughtBalloons(XmlDbRow dr)
        {
            string[] sThoughtBalloons = null;
            string sThoughtBalloons_VectorOfStrings = dr.GetString("ThoughtBalloon");
            if (!string.IsNullOrEmpty(sThoughtBalloons_VectorOfStrings))
            {
                ParserFunctions.ParseCommaSeparatedString(sThoughtBalloons_VectorOfStrings, out sThoughtBalloons);
            }
            return sThoughtBalloons;
        }

        /// <summary>
        /// Rows are grouped by buff. A row with a BuffName starts a new group keyed by the enum
        /// value cast to long, and following rows with a blank BuffName are added to that group.
        /// For example, rows "A", "", "" yield a single group A with three animations.
        /// </summary>
        private static void ParseBuffIdleData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("BuffIdle", out values);

            BuffNames currentBuffName = BuffNames.Undefined;
            foreach (XmlDbRow dr in values.Rows)
            {
                string sBuffName = dr.GetString("BuffName");
                if (sBuffName != string.Empty)
                {
                    BuffNames buffName;
                    // An unreadable buff name becomes Undefined. The group is still added under
                    // that key, but continuation rows that follow it are skipped, because
                    // Undefined also marks "no current group". A second group under the same key
                    // would make Add throw.
                    ParserFunctions.TryParseEnum<BuffNames>(sBuffName, out buffName, BuffNames.Undefined);
                    sBuffIdleAnimations.Add((long)buffName, new IdleAnimationInfo(ParseIdleInfoFromRow(dr, true)));
                    currentBuffName = buffName;
                }
                else if ((currentBuffName != BuffNames.Undefined)
                    && (sBuffIdleAnimations.TryGetValue((long)currentBuffName, out IdleAnimationInfo info)))
                {
                    info.AddAnimation(ParseIdleInfoFromRow(dr, true));
                }
            }
        }

        /// <summary>
        /// Works like the buff parser, keyed by TraitNames. The difference is that a header row
        /// whose trait name does not parse adds nothing.
        /// </summary>
        private static void ParseTraitIdleData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("TraitIdle", out values);

            TraitNames currentTraitName = TraitNames.Unknown;
            foreach (XmlDbRow dr in values.Rows)
            {
                string sTraitName = dr.GetString("Trait");
                if (sTraitName != string.Empty)
                {
                    if (ParserFunctions.TryParseEnum<TraitNames>(sTraitName, out TraitNames traitName, TraitNames.Unknown))
                    {
                        sTraitIdleAnimations.Add((long)traitName, new IdleAnimationInfo(ParseIdleInfoFromRow(dr, true)));
                    }

                    // When parsing fails, traitName holds the Unknown default, so continuation
                    // rows after an unreadable header are dropped.
                    currentTraitName = traitName;
                }
                else if ((currentTraitName != TraitNames.Unknown)
                    && sTraitIdleAnimations.TryGetValue((long)currentTraitName, out IdleAnimationInfo info))
                {
                    // Continuation rows are kept only when their pack is installed. The header row
                    // of a group is added whatever its SKU.
                    var idleInfo = ParseIdleInfoFromRow(dr, true);
                    if (GameUtils.IsInstalled(idleInfo.ProductVersion))
                    {
                        info.AddAnimation(idleInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the route lead-in lists per trait. A header row creates a list holding one
        /// lead-in, and each blank-trait row after it appends another lead-in to that list.
        /// ChooseRouteLeadIn matches each list against a trait's Guid.
        /// </summary>
        private static void ParseRouteLeadInData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("RouteLeadIn", out values);
            TraitNames currentTraitName = TraitNames.Unknown;

            foreach (XmlDbRow dr in values.Rows)
            {
                string sTraitName = dr.GetString("Trait");
                if (sTraitName != string.Empty)
                {
                    TraitNames trait;
                    ParserFunctions.TryParseEnum<TraitNames>(sTraitName, out trait, TraitNames.Unknown);

                    string overlayString = dr.GetString("OverlayName");
                    ReactionTypes overlay;
                    ParserFunctions.TryParseEnum<ReactionTypes>(overlayString, out overlay, ReactionTypes.None);

                    int overlayProbability = dr.GetInt("OverlayProbability");

                    CASAGSAvailabilityFlags ageSpeciesAllowed = ParserFunctions.ParseAgeSpeciesRestrictions(dr, "AgesSpeciesAllowed");

                    // The list is added with Add, so two header rows naming the same trait make
                    // the parse throw.
                    List<RouteLeadIn> routeLeadInList = new List<RouteLeadIn>();
                    routeLeadInList.Add(new RouteLeadIn(overlay, overlayProbability, ageSpeciesAllowed));
                    sRouteLeadInAnimations.Add((long)trait, routeLeadInList);
                    currentTraitName = trait;
                }
                else if (currentTraitName != TraitNames.Unknown)
                {
                    // The current trait always has a list here, because a header row that set it
                    // also added the list.
                    sRouteLeadInAnimations.TryGetValue((long)currentTraitName, out List<RouteLeadIn> routeLeadInList);

                    string overlayString = dr.GetString("OverlayName");
                    ReactionTypes overlay;
                    ParserFunctions.TryParseEnum<ReactionTypes>(overlayString, out overlay, ReactionTypes.None);

                    int overlayProbability = dr.GetInt("OverlayProbability");

                    CASAGSAvailabilityFlags ageSpeciesAllowed = ParserFunctions.ParseAgeSpeciesRestrictions(dr, "AgesSpeciesAllowed");

                    routeLeadInList.Add(new RouteLeadIn(overlay, overlayProbability, ageSpeciesAllowed));
                }
            }
        }

        /// <summary>
        /// Groups mood rows by MoodFlavor the same way the buff parser groups buff rows. Fulfilled
        /// serves as both the parse fallback and the "no current group" marker, so continuation
        /// rows under a Fulfilled header are dropped.
        /// </summary>
        private static void ParseMoodIdleData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("MoodIdle", out values);

            MoodFlavor moodFlavor = MoodFlavor.Fulfilled;
            foreach (XmlDbRow dr in values.Rows)
            {
                string sMoodFlavor = dr.GetString("MoodFlavor");
                if (sMoodFlavor != string.Empty)
                {
                    MoodFlavor moodName;
                    ParserFunctions.TryParseEnum<MoodFlavor>(sMoodFlavor, out moodName, MoodFlavor.Fulfilled);
                    sMoodIdleAnimations.Add((long)moodName, new IdleAnimationInfo(ParseIdleInfoFromRow(dr, true)));
                    moodFlavor = moodName;
                }
                else if ((moodFlavor != MoodFlavor.Fulfilled) && sMoodIdleAnimations.TryGetValue((long)moodFlavor, out IdleAnimationInfo info))
                {
                    info.AddAnimation(ParseIdleInfoFromRow(dr, true));
                }
            }
        }

        /// <summary>
        /// Used for posture tables that are flat lists, such as standing and pets sitting on the
        /// ground. Every row becomes one weighted IdleInfo, with no grouping.
        /// </summary>
        private static void ParsePostureIdleData(XmlDbData data, string tableName, List<IdleInfo> idleAnimations)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue(tableName, out values);

            foreach (XmlDbRow dr in values.Rows)
            {
                IdleInfo newIdleInfo = ParseIdleInfoFromRow(dr, true);
                idleAnimations.Add(newIdleInfo);
            }
        }

        /// <summary>
        /// Sorts seated rows into living-chair and dining lists by the IsLivingChair column.
        /// ChooseSeatedIdle and ChooseIdleFromType draw from one list or the other.
        /// </summary>
        private static void ParseSeatedIdleData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("SeatedIdle", out values);

            foreach (XmlDbRow dr in values.Rows)
            {
                IdleInfo newIdleInfo = ParseIdleInfoFromRow(dr, true);
                bool isLivingChair = dr.GetBool("IsLivingChair");
                if (isLivingChair)
                {
                    sSeatedLivingIdleAnimations.Add(newIdleInfo);
                }
                else
                {
                    sSeatedDiningIdleAnimations.Add(newIdleInfo);
                }
            }
        }

        /// <summary>
        /// Builds the reaction table. A row with a ReactionType starts a new IdleAnimationInfo, and
        /// rows with a blank type add further variants to the most recent reaction. A reaction type
        /// that appears twice makes Add throw.
        /// </summary>
        private static void ParseReactionData(XmlDbData data)
        {
            XmlDbTable values = null;
            data.Tables.TryGetValue("Reactions", out values);

            // None marks that no reaction has started yet, so continuation rows before the first
            // header are ignored.
            ReactionTypes currentReaction = ReactionTypes.None;
            foreach (XmlDbRow dr in values.Rows)
            {
                string sReactionType = dr.GetString("ReactionType");
                if (sReactionType != string.Empty)
                {
                    // new reaction.

                    ReactionTypes reactionType;
                    ParserFunctions.TryParseEnum<ReactionTypes>(sReactionType, out reactionType, ReactionTypes.None);

                    string interactionName = dr.GetString("InteractionName");
                    // The interaction name becomes a localization key under the reactions path
                    // that GetReactionName later localizes. Rows with no name get the NoName key.
                    if (interactionName != "")
                    {
                        interactionName = "Gameplay/Excel/Idles/Reactions:" + interactionName;
                    }
                    else
                    {
                        interactionName = "Gameplay/Excel/Idles/Reactions:NoName";
                    }

                    string sAnimationType = dr.GetString("AnimationType");
                    bool positive = dr.GetBool("Positive");
                    // AnimationType holds either a single type or a type followed by two numbers.
                    // For example, "X,2.5,4" gives type X with 2.5 and 4.0, and numbers that fail
                    // to parse become -1.
                    ParserFunctions.ParseCommaSeparatedString(sAnimationType, out string[] animationTypeList);

                    IdleInfo reactionInfo = ParseReactionInfo(dr);
                    IdleAnimationInfo animationInfo;
                    // Any list length other than three uses only the first entry and sets both
                    // numbers to -1.
                    if (animationTypeList.Length == 1)
                    {
                        animationInfo = new IdleAnimationInfo(interactionName, animationTypeList[0], -1.0f, -1.0f, reactionInfo, positive);
                    }
                    else if (animationTypeList.Length == 3)
                    {
                        animationInfo = new IdleAnimationInfo(interactionName, animationTypeList[0], ParserFunctions.ParseFloat(animationTypeList[1], -1.0f), 
                            ParserFunctions.ParseFloat(animationTypeList[2], -1.0f), reactionInfo, positive);
                    }
                    else
                    {
                        animationInfo = new IdleAnimationInfo(interactionName, animationTypeList[0], -1.0f, -1.0f, reactionInfo, positive);
                    }

                    sReactionAnimations.Add(reactionType, animationInfo);
                    currentReaction = reactionType;
                }
                else if ((currentReaction != ReactionTypes.None) && sReactionAnimations.ContainsKey(currentReaction))
                {
                    // additional entries for loaded reaction.
                    sReactionAnimations.TryGetValue(currentReaction, out IdleAnimationInfo animationInfo);

                    // Variants added to an existing reaction carry their own weight, tests and
                    // balloons. They share the header's interaction name and animation type.
                    IdleInfo reactionInfo = ParseReactionInfo(dr);
                    animationInfo.AddAnimation(reactionInfo);
                }
            }
        }

        /// <summary>
        /// Turns a reaction row into an IdleInfo. Unlike idle rows, reaction rows can carry
        /// excluded traits, good-mood-only and own-child flags, but no custom jazz graph,
        /// procedural test, facial overlay or role.
        /// </summary>
        public static IdleInfo ParseReactionInfo(XmlDbRow dr)
        {
            ProductVersion productVersion;
            dr.TryGetEnum<ProductVersion>("SKU", out productVersion, ProductVersion.BaseGame);

            // Clip verification is always off for reaction rows.
            Dictionary<ScriptPosture, string> dAnimationNames = ParsePostureAnimationNames(dr, productVersion, false);

            int iProbability = dr.GetInt("AnimationProbability");

            int[] nLoopCounts = null;
            string sLoop = dr.GetString("LoopCounts");
            List<int> loopCounts;
            if (!string.IsNullOrEmpty(sLoop) && ParserFunctions.ParseCommaSeperatedInt(sLoop, out loopCounts))
            {
                nLoopCounts = loopCounts.ToArray();
            }

            string sTraitsExcluded = dr.GetString("TraitsExcluded");
            List<TraitNames> lTraitsExcluded;
            ParserFunctions.TryParseCommaSeparatedList<TraitNames>(sTraitsExcluded, out lTraitsExcluded, TraitNames.Unknown);

            TraitNames traitRequired;
            ParserFunctions.TryParseEnum<TraitNames>(dr.GetString("TraitRequired"), out traitRequired, TraitNames.Unknown);

            bool bIsAllowedWhileHoldingDrink = dr.GetBool("IsAllowedWhileHoldingDrink");
            bool bIsAllowedWhileHoldingUmbrella = dr.GetBool("IsAllowedWhileHoldingUmbrella");

            bool bGoodMoodOnly = dr.GetBool("GoodMoodOnly");
            bool bCASOnly = dr.GetBool("CASOnly");
            bool bGameplayOnly = dr.GetBool("GameplayOnly");

            string[] sThoughtBalloons = ParseIdleInfoThoughtBalloons(dr);

            ThoughtBalloonAxis thoughtBalloonAxis;
            ParserFunctions.TryParseEnum<ThoughtBalloonAxis>(dr.GetString("ThoughtBalloonAxis"), out thoughtBalloonAxis, ThoughtBalloonAxis.kNeutral);

            string awarenessOverlayLevel = dr.GetString("AwarenessOverlayLevel");
            AwarenessLevel awarenessLevel;
            ParserFunctions.TryParseEnum<AwarenessLevel>(awarenessOverlayLevel, out awarenessLevel, AwarenessLevel.None);

            CASAGSAvailabilityFlags ageSpeciesAllowed = ParserFunctions.ParseAgeSpeciesRestrictions(dr, "AgesSpeciesAllowed");

            bool hasAudio = dr.GetBool("HasAudio");

            bool bDisallowedForOwnChild = dr.GetBool("DisallowedForOwnChild");

            bool disallowOverlay = dr.GetBool("DisallowOverlay");

            bool disallowedOnSlopes = dr.GetBool("DisallowedOnSlopes");

            // Reaction rows are never distress idles and never hidden, and they carry
            // RoleType.None, so TestIdleInfo is the only filter they pass through.
            IdleInfo result = new IdleInfo(dAnimationNames, null, nLoopCounts, iProbability, lTraitsExcluded, bGoodMoodOnly, bCASOnly, bGameplayOnly, 
                false, traitRequired, null, bIsAllowedWhileHoldingDrink, bIsAllowedWhileHoldingUmbrella, sThoughtBalloons, thoughtBalloonAxis, awarenessLevel, 
                ageSpeciesAllowed, bDisallowedForOwnChild, null, hasAudio, false, Role.RoleType.None, productVersion, disallowOverlay, disallowedOnSlopes);

            return result;
        }

        /// <summary>
        /// Groups facial overlay clips by category name. The category names are the strings
        /// returned by the mood, buff and trait managers' facial idle properties, which
        /// StartFacialIdle looks up here.
        /// </summary>
        private static void ParseFacialIdleData(XmlDbData data)
        {
            if (!data.Tables.TryGetValue("FacialOverlays", out XmlDbTable values))
            {
                //This is OK since if the table doesn't exist we just don't have facial idles.
                return;
            }

            foreach (XmlDbRow dr in values.Rows)
            {
                string sCategory = dr.GetString("Category");
                // A weight of zero or less disqualifies the row. Repeat is stored as given and
                // passed to the clip controller.
                float weight = dr.GetFloat("Weight");
                float repeat = dr.GetFloat("Repeat");
                string resourceName = dr.GetString("Clip");

                //Ignore this record if missing the category or resource name, or if we don't have a positive weight for it
                if (string.IsNullOrEmpty(sCategory) || string.IsNullOrEmpty(resourceName) || (weight <= 0))
                {
                    continue;
                }

                //If category exists for this row, add it
                if (!sFacialIdles.TryGetValue(sCategory, out List<FacialIdleRecord> records))
                {
                    // The first row of a category creates that category's list, and later rows of
                    // the same category append to it.
                    records = new List<FacialIdleRecord>();
                    sFacialIdles[sCategory] = records;
                }

                records.Add(new FacialIdleRecord(resourceName, weight, repeat));
            }
        }
        #endregion

        #region Reactions

        #region Catch Fly

        /// <summary>
        /// Event handler that starts the buzz sound on the sim and keeps the handle for
        /// StopIdleSound. A second start before a stop overwrites the stored handle.
        /// </summary>
        public void PlayCatchFlySound(StateMachineClient sender, IEvent evt)
        {
            mIdleSoundHandle = Audio.StartObjectSound(mSim.ObjectId, "trait_ins_catchfly_buzz", false);
        }

        /// <summary>
        /// Does nothing when no handle is stored, so calling it repeatedly is harmless.
        /// </summary>
        public void StopIdleSound()
        {
            if (mIdleSoundHandle != uint.MaxValue)
            {
                Audio.StopObjectSound(mSim.ObjectId, mIdleSoundHandle);
                mIdleSoundHandle = uint.MaxValue;
            }
        }

        #endregion Catch Fly
        #endregion Reactions

        #region Route Lead-in

        /// <summary>
        /// Returns true only when a lead-in overlay was actually started. A current interaction
        /// with a tradeoff can veto the lead-in, while no interaction or no tradeoff leaves it
        /// allowed.
        /// </summary>
        public bool PlayRouteLeadIn()
        {

            // check the interaction if there is one
            bool playRouteLeadIn = true;
            // Only the interaction that is running now is consulted, not any queued ones.
            InteractionInstance currentInteraction = mSim.CurrentInteraction;
            if (currentInteraction != null && currentInteraction.InteractionObjectPair.Tradeoff != null)
            {
                playRouteLeadIn = currentInteraction.InteractionObjectPair.Tradeoff.AllowRouteLeadIn;
            }

            if (playRouteLeadIn == true)
            {
                // Find and play an appropriate route lead-in reaction.
                ReactionTypes overlay = ChooseRouteLeadIn();
                // None means no trait offered a lead-in that suits this sim's age and species.
                if (overlay != ReactionTypes.None)
                {
                    mSim.OverlayComponent.PlayReaction(overlay, null);

                    // Excitable sims also get a trait tip, counted against the Excitable counter
                    // and its lead-in threshold.
                    if (mSim.HasTrait(TraitNames.Excitable))
                    {
                        TraitTipsManager.ShowTraitTip(0xB82D0015B92942B0uL, mSim, TraitTipsManager.TraitTipCounterIndex.Excitable, TraitTipsManager.kExcitableCountOfRouteLeadIns);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pools every lead-in from all of the sim's traits and makes one weighted draw across the
        /// whole pool. A sim whose two traits carry two lead-ins each draws from four candidates.
        /// </summary>
        ReactionTypes ChooseRouteLeadIn()
        {
            // Create a list of the route lead-ins based on existing traits.
            SimDescription simDescription = mSim.SimDescription;
            // The sim's age and species are turned into availability flags so they can be tested
            // against each lead-in's restriction bits.
            CASAGSAvailabilityFlags ageGenderSpeciesAvailability = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(simDescription.Age | simDescription.Species);

            List<RouteLeadIn> routeLeadInList = new List<RouteLeadIn>();
            foreach (Trait trait in mSim.TraitManager.List)
            {
                if (sRouteLeadInAnimations.TryGetValue((long)trait.Guid, out List<RouteLeadIn> animationRouteLeadIns))
                {
                    // check the age, species for this row
                    foreach (RouteLeadIn routeLeadIn in animationRouteLeadIns)
                    {
                        // A lead-in is kept only when none of its restriction bits match the sim's
                        // flags, so set bits mark the ages and species it is barred from.
                        if ((routeLeadIn.AgeSpeciesRestrictions & ageGenderSpeciesAvailability) == CASAGSAvailabilityFlags.None)
                        {
                            routeLeadInList.Add(routeLeadIn);
                        }
                    }
                }
            }

            if (routeLeadInList.Count > 0)
            {
                RouteLeadIn newRouteLeadIn = RandomUtil.GetWeightedRandomObjectFromList(routeLeadInList.ToArray()) as RouteLeadIn;
                return newRouteLeadIn.Overlay;
            }
            else
            {
                // no info found, this sim should not play a route lead in
                return ReactionTypes.None;
            }
        }

        #endregion Route Lead-in

        #region Facial Idle

        /// <summary>
        /// This is called when the sim starts on a std idle.  It chooses what facial idle to overlay on it based on chance.
        /// </summary>
        public void StartFacialIdle()
        {
            // Builds three parallel arrays (clip, chance and repeat) for one random clip
            // controller, which then picks the facial clips itself. Each chance is the group
            // weight from GetFacialMoodIdles times the clip record's weight.
            CASAgeGenderFlags simAge = mSim.SimDescription.Age;

            List<ResourceKey> idleClip = new List<ResourceKey>();
            List<float> idleChance = new List<float>();
            List<float> idleRepeat = new List<float>();

            //Collect all facial idles and their wieghts since random controller can pick for us
            List<FacialIdleChanceC> idles = GetFacialMoodIdles();

            // Names with no category in sFacialIdles add nothing, and neither do records with no
            // clip for the sim's age.
            foreach (FacialIdleChanceC idle in idles)
            {
                //Find the facial based on idle name
                if (sFacialIdles.TryGetValue(idle.IdleName, out List<FacialIdleRecord> records))
                {
                    foreach (FacialIdleRecord idleRecord in records)
                    {
                        //We could receive an idle, but not be able to play any animation because we missed an animation or maybe have the wrong age.
                        //If we don't get a resource skip to the next set of animations in case they have a valid animation.
                        if (idleRecord.GetClipForAge(simAge, out ResourceKey resource))
                        {
                            // For example, a mood facial weighted 3 whose record weighs 0.5 gets a
                            // chance of 1.5. A buff facial sharing the buff weight of 6 with one
                            // other buff facial gets 3, and the same record then gives it 1.5.
                            float chance = idle.Weight * idleRecord.Weight;
                            if (chance > 0)
                            {
                                idleClip.Add(resource);
                                idleChance.Add(chance);
                                idleRepeat.Add(idleRecord.Repeat);
                            }
                        }
                    }
                }
            }

            //We might not have any facials on idles.  In this case, we just drop this request
            if (idleClip.Count > 0)
            {
                // The controller id is kept so that StopFacialIdle can stop this controller later.
                // When no clip qualified, no controller starts and the stored id is left
                // unchanged.
                mFacialIdleControllerId = Animation.StartRandomClipController(mSim.ObjectId, 17500, kFacialIdleBlendTime, kFacialIdleTrackMask
                    , idleClip.ToArray(), idleChance.ToArray(), idleRepeat.ToArray());
            }
        }

        /// <summary>
        /// Track mask resource passed to the random clip controller together with the blend time.
        /// </summary>
        public static readonly ResourceKey kFacialIdleTrackMask = new ResourceKey(0x0BAF26EFDF41AB63, 0x033260E3, 0x00000000);
        static float kFacialIdleBlendTime = 0.26666668f;

        /// <summary>
        /// A stop will come in for this state when the sim leaves an idle.
        /// </summary>
        public void StopFacialIdle(bool isJazzGraph)
        {
            // A sim whose object is no longer valid has nothing left to stop.
            if (!Sims3.SimIFace.Objects.IsValid(mSim.ObjectId))
            {
                return;
            }

            // Jazz-graph facials are stopped by moving the facial state machine to its FacialNone
            // state. Script-driven facials are stopped by ending the random clip controller and
            // clearing its id.
            if (isJazzGraph)
            {
                if (FacialIdleStateMachineClient != null)
                {
                    RequestFacialIdleState("FacialNone");
                }
            }
            else if (mFacialIdleControllerId != 0)
            {
                // Zero marks that no controller is running. PlayOneFacialIdle depends on this
                // value to decide whether to start one.
                Animation.StopRandomClipController(mSim.ObjectId, 17500, mFacialIdleControllerId);
                mFacialIdleControllerId = 0;
            }
        }

        /// <summary>
        /// Sends a state request only when the state differs from the cached one. The cache is
        /// updated before the destroyed-sim check, so after a sim is destroyed a repeat of the same
        /// state is not sent either. FacialIdleStateMachineClient must be set before calling this.
        /// </summary>
        public void RequestFacialIdleState(string jazzStateName)
        {
            if (jazzStateName != FacialIdleStateMachineCurrentState)
            {
                FacialIdleStateMachineCurrentState = jazzStateName;
                if (!mSim.HasBeenDestroyed)
                {
                    // The request targets actor "x" and asks for the state to persist to the sim.
                    FacialIdleStateMachineClient.RequestState(false, "x", jazzStateName, DriverRequestFlags.PersistToSim | DriverRequestFlags.PersistableNow);
                }
            }
        }

        /// <summary>
        /// This is called when the sim is forced to go into idle because they are in a jazz motive.
        /// </summary>
        public void PlayOneFacialIdle()
        {
            // Skips the whole sequence when a controller is already running, so an idle in
            // progress is not cut short.
            if (mFacialIdleControllerId == 0)
            {
                StartFacialIdle();
                // Yields the current task once between the start and the stop.
                Simulator.Sleep(0);
                StopFacialIdle(false);
            }
        }

        /// <summary>
        /// This chooses which facial idle type is available for the mood, traits, and buffs that this sim is under.
        /// </summary>
        /// <returns></returns>
        public string ChooseFacialMoodIdle()
        {
            // Draws a group of facial idles by weight, then draws a name uniformly within that
            // group. For example, with a mood facial and two buff facials, the mood one wins 3
            // times in 9, and each buff facial wins half of the remaining 6 in 9.
            List<FacialIdleChance> availableFacialIdles = new List<FacialIdleChance>();

            string facialIdleFromMood = mSim.MoodManager.FacialIdleForMood;
            List<string> moods;
            if (!string.IsNullOrEmpty(facialIdleFromMood))
            {
                moods = new List<string>();
                moods.Add(facialIdleFromMood);
                // The mood contributes at most one name and always uses the mood weight.
                availableFacialIdles.Add(new FacialIdleChance(moods, kFacialMoodIdleChance));
            }

            List<string> facialIdlesFromBuffs = mSim.BuffManager.FacialIdleForBuffs;
            if (facialIdlesFromBuffs.Count > 0)
            {
                availableFacialIdles.Add(new FacialIdleChance(facialIdlesFromBuffs, kFacialBuffIdleChance));
            }

            List<string> facialIdlesFromTraits = mSim.TraitManager.FacialIdleForTraits;
            if (facialIdlesFromTraits.Count > 0)
            {
                availableFacialIdles.Add(new FacialIdleChance(facialIdlesFromTraits, kFacialTraitIdleChance));
            }

            if (availableFacialIdles.Count > 0)
            {
                FacialIdleChance traitMoodChance = RandomUtil.GetWeightedRandomObjectFromList(availableFacialIdles.ToArray()) as FacialIdleChance;
                return RandomUtil.GetRandomObjectFromList(traitMoodChance.IdleName);
            }
            else
            {
                // A sim with no mood, buff or trait facial falls back to this fixed name.
                return "FacialHappy";
            }
        }

        /// <summary>
        /// Gets a list of all facial idles that are available from a sims mood, traits, and buffs.
        /// </summary>
        private List<FacialIdleChanceC> GetFacialMoodIdles()
        {
            // Produces a flat list for StartFacialIdle. The mood facial keeps its full weight,
            // while the buff and trait weights are split evenly across their names, so each
            // group's total stays fixed however many names it holds.
            List<FacialIdleChanceC> availableFacialIdles = new List<FacialIdleChanceC>();

            string facialIdleFromMood = mSim.MoodManager.FacialIdleForMood;
            if (!string.IsNullOrEmpty(facialIdleFromMood))
            {
                availableFacialIdles.Add(new FacialIdleChanceC(facialIdleFromMood, kFacialMoodIdleChance));
            }

            List<string> facialIdlesFromBuffs = mSim.BuffManager.FacialIdleForBuffs;
            if (facialIdlesFromBuffs.Count > 0)
            {
                //The buff list has multiple entries, each getting equal chance.
                float traitWeightPercentage = (float)kFacialBuffIdleChance / facialIdlesFromBuffs.Count;
                // For example, with the default buff weight of 6 and three buff facials, each
                // entry gets weight 2.
                foreach (string facial in facialIdlesFromBuffs)
                {
                    availableFacialIdles.Add(new FacialIdleChanceC(facial, traitWeightPercentage));
                }
            }

            List<string> facialIdlesFromTraits = mSim.TraitManager.FacialIdleForTraits;
            if (facialIdlesFromTraits.Count > 0)
            {
                //The trait list has multiple entries, each getting equal chance.
                float traitWeightPercentage = (float)kFacialTraitIdleChance / facialIdlesFromTraits.Count;
                // The same split applies to traits. Four trait facials would get 1.5 each.
                foreach (string facial in facialIdlesFromTraits)
                {
                    availableFacialIdles.Add(new FacialIdleChanceC(facial, traitWeightPercentage));
                }
            }

            return availableFacialIdles;
        }

        #endregion  Facial Idle

        #region Idle

        /// <summary>
        /// True if any row in the group has a seated animation. ChooseSeatedIdle uses this so that
        /// it does not offer a category that cannot play while sitting.
        /// </summary>
        private bool HasSeatedAnimation(IdleAnimationInfo info)
        {
            foreach (IdleInfo animationInfo in info.Animations)
            {
                if (!string.IsNullOrEmpty(animationInfo.SeatedAnimationName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sitting variant of ChoosePostureIdle. A category is offered only if it has at least one
        /// seated animation, and the final choice is made with the Sit posture and the isSeated
        /// path of ChooseIdleFromType.
        /// </summary>
        public string ChooseSeatedIdle(out string thoughtBalloon, bool isLivingChair, out bool hidden, out ProductVersion productVersion)
        {
            List<IdleChance> availableIdleTypes = new List<IdleChance>();
            // The seated category is offered only when the list for this chair kind has rows,
            // because the seated path of ChooseIdleFromType draws from that list directly.
            if (((isLivingChair) && (sSeatedLivingIdleAnimations.Count > 0)) || ((!isLivingChair) && (sSeatedDiningIdleAnimations.Count > 0)))
            {
                availableIdleTypes.Add(new IdleChance(IdleChanceType.Seated, kSeatedIdleChance));
            }

            // The mood category also requires that at least one of the mood's rows has a seated
            // animation.
            if (sMoodIdleAnimations.TryGetValue((long)mSim.MoodManager.MoodFlavor, out IdleAnimationInfo info) && HasSeatedAnimation(info))
            {
                availableIdleTypes.Add(new IdleChance(IdleChanceType.Mood, kMoodIdleChance));
            }

            // Trait and buff categories are added once at most, at their fixed weights. A sim with
            // three qualifying traits still gets weight 6, not 18.
            if (!DisallowUniqueIdleAnimations)
            {
                foreach (Trait trait in mSim.TraitManager.List)
                {
                    if (sTraitIdleAnimations.TryGetValue((long)trait.Guid, out info) && HasSeatedAnimation(info))
                    {
                        availableIdleTypes.Add(new IdleChance(IdleChanceType.Trait, kTraitIdleChance));
                        break;
                    }
                }

                foreach (BuffInstance buffInstance in mSim.BuffManager.List)
                {
                    if (sBuffIdleAnimations.TryGetValue((long)buffInstance.Guid, out info) && HasSeatedAnimation(info))
                    {
                        availableIdleTypes.Add(new IdleChance(IdleChanceType.Buff, kBuffIdleChance));
                        break;
                    }
                }
            }

            // This draw sees only the categories added above. An empty list gives the weighted
            // helper nothing to choose from.
            IdleChance selectedType = RandomUtil.GetWeightedRandomObjectFromList(availableIdleTypes.ToArray()) as IdleChance;

            // Passes no posture list, because the seated path picks from the chair lists and the
            // other categories test for a Sit animation.
            string result = ChooseIdleFromType(ScriptPosture.Sit, null, selectedType, out thoughtBalloon, out ThoughtBalloonAxis balloonAxis, out bool customJazzGraph, true, isLivingChair, out hidden, out productVersion, out _);
            return result;
        }

        /// <summary>
        /// Returns the fixed neutral loop and clears the audio flag. No tables are consulted and no
        /// other last-idle details change.
        /// </summary>
        public string ChooseStandingIdleWithoutAudio()
        {
            mLastIdleHasAudio = false;

            return "a_idle_neutral_loop_1";
        }

        /// <summary>
        /// Ghost and death walk styles return fixed float animations before any table is read. In
        /// those cases loop count, awareness level, facial overlay and the other last-idle details
        /// are left as they were.
        /// </summary>
        public string ChooseStandingIdle(out object thoughtBalloon, out ThoughtBalloonAxis thoughtBalloonAxis, out bool customJazzGraph, out ProductVersion productVersion, out int nLoops)
        {
            nLoops = 0;

            if (mSim.SimDescription.IsGhost && (mSim.SimWalkStyle == Sim.WalkStyle.GhostWalk))
            {
                thoughtBalloon = string.Empty;
                thoughtBalloonAxis = ThoughtBalloonAxis.kAutoSelect;
                customJazzGraph = false;
                // Human ghosts use the base-game clip, and every other ghost uses the EP5 pack
                // version.
                productVersion = mSim.IsHuman ? ProductVersion.BaseGame : ProductVersion.EP5;
                return "a_ghost_float_x";
            }
            else if (mSim.SimWalkStyle == Sim.WalkStyle.DeathWalk)
            {
                thoughtBalloon = string.Empty;
                thoughtBalloonAxis = ThoughtBalloonAxis.kAutoSelect;
                customJazzGraph = false;
                productVersion = ProductVersion.BaseGame;
                return "a_death_float_x";
            }

            // Standing idles are looked up under the Undefined posture, which is the unprefixed
            // AnimationName column.
            string idle = ChoosePostureIdle(ScriptPosture.Undefined, sStandingIdleAnimations, out thoughtBalloon, out thoughtBalloonAxis, out customJazzGraph, out productVersion, out nLoops);
            return idle;
        }

        /// <summary>
        /// Picks an idle category by weight, then a row from it, and chooses a thought balloon.
        /// Standing rows without balloon text may get a random balloon from ChooseBalloon. Any
        /// category can come back null when none of its rows pass TestIdleInfo for this posture.
        /// </summary>
        public string ChoosePostureIdle(ScriptPosture scriptPosture, List<IdleInfo> postureIdleAnimations, out object thoughtBalloon, out ThoughtBalloonAxis thoughtBalloonAxis, out bool customJazzGraph, out ProductVersion productVersion, out int nLoops)
        {
            nLoops = 0;
            List<IdleChance> availableIdleTypes = new List<IdleChance>();
            bool hidden = false;
            IdleChance selectedType;

            // check if our sim disallows idles because they have a baby about to show up, Bug fix 7434
            if (mSim.BuffManager.HasElement(BuffNames.BabyIsComing))
            {
                // With this buff present the standing category is forced, so mood, trait and buff
                // idles are never drawn.
                selectedType = new IdleChance(IdleChanceType.Standing, kStandingIdleChance);
            }
            else
            {
                // Unlike the seated chooser, this offers the mood category whenever the mood has
                // rows, without checking the posture. ChooseIdleFromType filters by posture
                // afterwards.
                if (postureIdleAnimations.Count > 0)
                {
                    availableIdleTypes.Add(new IdleChance(IdleChanceType.Standing, kStandingIdleChance));
                }

                if (sMoodIdleAnimations.ContainsKey((long)mSim.MoodManager.MoodFlavor))
                {
                    availableIdleTypes.Add(new IdleChance(IdleChanceType.Mood, kMoodIdleChance));
                }

                if (!DisallowUniqueIdleAnimations)
                {
                    foreach (Trait trait in mSim.TraitManager.List)
                    {
                        // Traits and buffs each add their category once, on the first match found.
                        if (sTraitIdleAnimations.ContainsKey((long)trait.Guid))
                        {
                            availableIdleTypes.Add(new IdleChance(IdleChanceType.Trait, kTraitIdleChance));
                            break;
                        }
                    }

                    foreach (BuffInstance buff in mSim.BuffManager.List)
                    {
                        if (sBuffIdleAnimations.ContainsKey((long)buff.Guid))
                        {
                            availableIdleTypes.Add(new IdleChance(IdleChanceType.Buff, kBuffIdleChance));
                            break;
                        }
                    }
                }

                // For example, with standing, mood and buff available, the weights 1, 3 and 6 give
                // the buff category 6 chances in 10.
                selectedType = RandomUtil.GetWeightedRandomObjectFromList(availableIdleTypes.ToArray()) as IdleChance;
            }

            // Non-seated call: the posture list given here is filtered by TestIdleInfo and by role
            // inside ChooseIdleFromType.
            string returnString = ChooseIdleFromType(scriptPosture, postureIdleAnimations,
                selectedType, out string thoughtBalloonText, out thoughtBalloonAxis, out customJazzGraph, false, false, out hidden, out productVersion, out nLoops);

            // Only standing idles without their own balloon text get the random balloon. Mood,
            // trait and buff idles without text return an empty string.
            if (string.IsNullOrEmpty(thoughtBalloonText) && (selectedType.IdleType == IdleChanceType.Standing))
            {
                // No random balloon is chosen while an outfit switch helper is active.
                if (mSim.ActiveSwitchOutfitHelper == null)
                {
                    thoughtBalloon = ChooseBalloon();
                }
                else
                {
                    thoughtBalloon = null;
                }
            }
            else
            {
                thoughtBalloon = thoughtBalloonText;
            }

            return returnString;
        }

        /// <summary>
        /// Sources a random thought balloon can come from. Trait is defined here but is not among
        /// the entries of sBalloonWeights.
        /// </summary>
        private enum RandomBalloonTypes
        {
            Buff,
            Trait,
            Dream,
            ActiveTopic
        }

        // Adding a wrapper in order to adapt IWeightable to existing RandomBalloonTypes Enum
        private class BalloonTypeWeight : IWeightable
        {
            /// <summary>
            /// The weight is read from the tunables each time it is asked for, so changing the
            /// tunables changes the odds without rebuilding sBalloonWeights.
            /// </summary>
            public RandomBalloonTypes Type;

            public BalloonTypeWeight(RandomBalloonTypes t)
            {
                Type = t;
            }

            #region IWeightable Members

            public float Weight
            {
                get
                {

                    switch (Type)
                    {
                        case RandomBalloonTypes.Buff:
                            return kBuffWeight;

                        case RandomBalloonTypes.Dream:
                            return kDreamWeight;

                        case RandomBalloonTypes.ActiveTopic:
                            return kActiveTopicWeight;

                        // Types that are not mapped, including Trait, weigh 0.
                        default:
                            return 0f;
                    }

                }
            }

            #endregion
        }

        /// <summary>
        /// The gate percentage is taken as 0 to 100, as RandomUtil.RandomChance uses it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 100  Description:  Percent chance that if the idle doesn't have a thought balloon it will try to find one from the sims traits or buffs or dreams or other")]
        static float kThoughtBalloonChance = 50.0f;

        [Tunable]
        [TunableComment("Description:  Weight to select a Buff Balloon")]
        static float kBuffWeight = 50f;

        [Tunable]
        [TunableComment("Description:  Weight to selct a dream ballon")]
        static float kDreamWeight = 50f;

        [Tunable, TunableComment("Description:  Weight to selct an active topic ballon")]
        static float kActiveTopicWeight = 100f;

        /// <summary>
        /// Shared source list. ChooseBalloon copies it for each call before removing entries, so
        /// these entries are never removed themselves.
        /// </summary>
        static BalloonTypeWeight[] sBalloonWeights = {
				new BalloonTypeWeight(RandomBalloonTypes.Buff),
				new BalloonTypeWeight(RandomBalloonTypes.Dream),
				new BalloonTypeWeight(RandomBalloonTypes.ActiveTopic) };

        /// <summary>
        /// After passing the percentage gate, draws a balloon type by weight and removes it, then
        /// tries to collect balloons of that type. If none are found, it draws again from the types
        /// left. With defaults, ActiveTopic is tried first half the time.
        /// </summary>
        public object ChooseBalloon()
        {
            // Failing the gate returns null without looking at any source.
            if (RandomUtil.RandomChance(kThoughtBalloonChance))
            {
                // Create a list of the possible balloon types as well as chance for each type
                List<BalloonTypeWeight> availableBalloonWeights = new List<BalloonTypeWeight>(sBalloonWeights);

                // We iterate this loop until we find a valid balloon type with available balloons.
                while (availableBalloonWeights.Count > 0)
                {
                    // Choose between idle balloon types
                    BalloonTypeWeight balloonType = RandomUtil.GetWeightedRandomObjectFromList(availableBalloonWeights.ToArray()) as BalloonTypeWeight;

                    // Remove the balloon options from the list of things we're choosing
                    availableBalloonWeights.Remove(balloonType);

                    // Choose a balloon of that type
                    List<object> availableBalloons = new List<object>();

                    // Each type fills availableBalloons with candidate icons. When it yields
                    // nothing, the loop moves on to the remaining types. For example, a sim with
                    // no balloon-showing buffs falls through to Dream or ActiveTopic.
                    switch (balloonType.Type)
                    {
                        case RandomBalloonTypes.Buff:
                            {
                                // Create a list of the possible buffs this Sim can have, and choose a random balloon
                                IEnumerator<BuffInstance> buffEnumerator = mSim.BuffManager.List.GetEnumerator();

                                while (buffEnumerator.MoveNext())
                                {
                                    // Only buffs with a valid thumbnail that are flagged to show a
                                    // balloon contribute an icon.
                                    if (buffEnumerator.Current.ThumbKey != ResourceKey.kInvalidResourceKey && buffEnumerator.Current.ShowBallon)
                                    {
                                        availableBalloons.Add(buffEnumerator.Current.ThumbKey);
                                    }
                                }

                                break;
                            }

                        case RandomBalloonTypes.Dream:
                            {
                                // A sim without a dreams manager adds nothing from this source.
                                if (mSim.DreamsAndPromisesManager != null)
                                {
                                    availableBalloons = mSim.DreamsAndPromisesManager.GetIconsForBalloon();
                                }

                                break;
                            }

                        case RandomBalloonTypes.ActiveTopic:
                            {
                                // Always adds exactly one entry, so once ActiveTopic is drawn the
                                // count check below passes.
                                availableBalloons.Add(mSim.GetGroupTalkSpeechBalloonIcon(mSim.SimDescription, out _));
                                break;
                            }
                    }

                    // Choose a random balloon among the ones we have at this point
                    if (availableBalloons.Count > 0)
                    {
                        // Returns a uniformly random candidate from the type that was drawn.
                        return RandomUtil.GetRandomObjectFromList(availableBalloons);
                    }
                }
            }

            // Reached only when the percentage gate fails.
            return null;
        }

        /// <summary>
        /// Resolves a drawn category into an animation name or a custom jazz graph name and records
        /// the chosen row's details on this instance. Outputs start at neutral values so that every
        /// return path leaves them assigned. Mood, buff and trait return null with
        /// ProductVersion.Undefined when no row passes.
        /// </summary>
        public string ChooseIdleFromType(ScriptPosture scriptPosture, List<IdleInfo> postureIdleAnimations, 
            IdleChance selectedType, out string thoughtBalloon, out ThoughtBalloonAxis thoughtBalloonAxis, out bool customJazzGraph, bool isSeated, bool isLivingChair, out bool hidden, out ProductVersion productVersion, out int nLoops)
        {
            nLoops = 0;
            hidden = false;
            customJazzGraph = false;
            IdleInfo chosenIdleInfo = null;
            thoughtBalloon = string.Empty;
            thoughtBalloonAxis = ThoughtBalloonAxis.kNeutral;

            // Standing and Seated share one branch. The isSeated argument, not the category,
            // decides whether the chair lists or the given posture list are used.
            switch (selectedType.IdleType)
            {
                case IdleChanceType.Standing:
                case IdleChanceType.Seated:
                    {
                        // Seated rows are drawn without TestIdleInfo or role checks. Only the
                        // seated path sets hidden from the row.
                        if (isSeated)
                        {
                            if (isLivingChair)
                            {
                                chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(sSeatedLivingIdleAnimations.ToArray()) as IdleInfo;
                            }
                            else
                            {
                                chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(sSeatedDiningIdleAnimations.ToArray()) as IdleInfo;
                            }
                            hidden = chosenIdleInfo.Hidden;
                        }
                        else
                        {
                            // Standing candidates must pass TestIdleInfo and, when a row names a
                            // role, the sim must hold that role type and the role must be active.
                            List<IdleInfo> availableIdleAnimations = new List<IdleInfo>();
                            foreach (IdleInfo idleInfo in postureIdleAnimations)
                            {
                                if (!TestIdleInfo(idleInfo, false, false))
                                {
                                    continue;
                                }

                                // Check role
                                if (idleInfo.RoleRequirement != Role.RoleType.None)
                                {
                                    if (mSim.SimDescription.AssignedRole == null)
                                    {
                                        continue;
                                    }

                                    if (mSim.SimDescription.AssignedRole.Type != idleInfo.RoleRequirement || !mSim.SimDescription.AssignedRole.IsActive)
                                    {
                                        continue;
                                    }
                                }

                                availableIdleAnimations.Add(idleInfo);
                            }

                            // A weighted draw over the rows that survived the filters.
                            chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(availableIdleAnimations.ToArray()) as IdleInfo;
                        }

                        // The unprefixed AnimationName is used for this branch whatever posture
                        // was passed.
                        string chosenIdleAnimationName = chosenIdleInfo.AnimationName;
                        thoughtBalloon = chosenIdleInfo.PickThoughtBalloon();
                        thoughtBalloonAxis = chosenIdleInfo.ThoughtBalloonAxis;
                        mLastAwarenessLevel = chosenIdleInfo.AwarenessLevel;
                        // The row's facial overlays are resolved to a single value now, so
                        // FacialOverlay reflects this choice.
                        if ((chosenIdleInfo.FacialOverlay == null) || (chosenIdleInfo.FacialOverlay.Count == 0))
                        {
                            mFacialOverlay = ReactionTypes.None;
                        }
                        else
                        {
                            mFacialOverlay = RandomUtil.GetRandomObjectFromList(chosenIdleInfo.FacialOverlay);
                        }
                        mIsDistress = chosenIdleInfo.DistressIdle;
                        mLastIdleHasAudio = chosenIdleInfo.HasAudio;

                        // This overload also passes out nLoops, so the caller receives the row's
                        // loop count.
                        return AnimationNameOrCustomJazzGraph(chosenIdleInfo, chosenIdleAnimationName, ref customJazzGraph, out productVersion , out nLoops);
                    }

                case IdleChanceType.Mood:
                    {
                        // Choose from available mood idles
                        sMoodIdleAnimations.TryGetValue((long)mSim.MoodManager.MoodFlavor, out IdleAnimationInfo idleAnimationInfo);

                        // Rows must pass TestIdleInfo and have an animation for the requested
                        // posture. The mood group itself is assumed to exist, as both choosers
                        // confirm before this point.
                        List<IdleInfo> availableIdleAnimations = new List<IdleInfo>();
                        foreach (IdleInfo idle in idleAnimationInfo.Animations)
                        {
                            if (TestIdleInfo(idle, false, false) && idle.HasValidAnimationForPosture(scriptPosture))
                            {
                                availableIdleAnimations.Add(idle);
                            }
                        }

                        // The null return tells the caller that nothing suitable exists for this
                        // posture right now.
                        if (availableIdleAnimations.Count == 0)
                        {
                            mLastIdleHasAudio = false;
                            productVersion = ProductVersion.Undefined;
                            return null;
                        }

                        chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(availableIdleAnimations.ToArray()) as IdleInfo;
                        string animationName = chosenIdleInfo.GetAnimationNameForPosture(scriptPosture);
                        thoughtBalloon = chosenIdleInfo.PickThoughtBalloon();
                        thoughtBalloonAxis = chosenIdleInfo.ThoughtBalloonAxis;
                        mLastAwarenessLevel = chosenIdleInfo.AwarenessLevel;
                        if ((chosenIdleInfo.FacialOverlay == null) || (chosenIdleInfo.FacialOverlay.Count == 0))
                        {
                            mFacialOverlay = ReactionTypes.None;
                        }
                        else
                        {
                            mFacialOverlay = RandomUtil.GetRandomObjectFromList(chosenIdleInfo.FacialOverlay);
                        }
                        mIsDistress = chosenIdleInfo.DistressIdle;
                        mLastIdleHasAudio = chosenIdleInfo.HasAudio;

                        // Uses the overload without nLoops, so nLoops stays 0 for mood idles
                        // although mLastLoopCount is still updated.
                        return AnimationNameOrCustomJazzGraph(chosenIdleInfo, animationName, ref customJazzGraph, out productVersion);
                    }

                // Pools the rows of every buff the sim has into one weighted draw, so a sim with
                // more idle-bearing buffs has more rows to choose among.
                case IdleChanceType.Buff:
                    {
                        // Choose from available buff idles
                        List<IdleInfo> availableIdleAnimations = new List<IdleInfo>();

                        // Buffs without a group in the table contribute nothing.
                        foreach (BuffInstance buffInstance in mSim.BuffManager.List)
                        {
                            if (sBuffIdleAnimations.TryGetValue((long)buffInstance.Guid, out IdleAnimationInfo info))
                            {
                                foreach (IdleInfo buffIdle in info.Animations)
                                {
                                    if (TestIdleInfo(buffIdle, false, false) && buffIdle.HasValidAnimationForPosture(scriptPosture))
                                    {
                                        availableIdleAnimations.Add(buffIdle);
                                    }
                                }
                            }
                        }

                        if (availableIdleAnimations.Count == 0)
                        {
                            mLastIdleHasAudio = false;
                            productVersion = ProductVersion.Undefined;
                            return null;
                        }

                        chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(availableIdleAnimations.ToArray()) as IdleInfo;
                        string animationName = chosenIdleInfo.GetAnimationNameForPosture(scriptPosture);
                        thoughtBalloon = chosenIdleInfo.PickThoughtBalloon();
                        thoughtBalloonAxis = chosenIdleInfo.ThoughtBalloonAxis;
                        mLastAwarenessLevel = chosenIdleInfo.AwarenessLevel;
                        if ((chosenIdleInfo.FacialOverlay == null) || (chosenIdleInfo.FacialOverlay.Count == 0))
                        {
                            mFacialOverlay = ReactionTypes.None;
                        }
                        else
                        {
                            mFacialOverlay = RandomUtil.GetRandomObjectFromList(chosenIdleInfo.FacialOverlay);
                        }
                        mIsDistress = chosenIdleInfo.DistressIdle;
                        mLastIdleHasAudio = chosenIdleInfo.HasAudio;

                        // Unlike the mood branch, the loop count is passed back to the caller.
                        string result = AnimationNameOrCustomJazzGraph(chosenIdleInfo, animationName, ref customJazzGraph, out productVersion, out nLoops);
                        return result;
                    }

                // Pools rows across all traits like the buff branch, but resolves custom jazz
                // graphs itself instead of calling AnimationNameOrCustomJazzGraph.
                case IdleChanceType.Trait:
                    {
                        // Choose from available trait idles
                        List<IdleInfo> availableIdleAnimations = new List<IdleInfo>();
                        // Each trait's group is looked up by its Guid, which matches the
                        // TraitNames keys used when parsing.
                        foreach (Trait trait in mSim.TraitManager.List)
                        {
                            if (sTraitIdleAnimations.TryGetValue((long)trait.Guid, out IdleAnimationInfo info))
                            {
                                foreach (IdleInfo traitIdle in info.Animations)
                                {
                                    if (TestIdleInfo(traitIdle, false, false) && traitIdle.HasValidAnimationForPosture(scriptPosture))
                                    {
                                        availableIdleAnimations.Add(traitIdle);
                                    }
                                }
                            }
                        }

                        if (availableIdleAnimations.Count == 0)
                        {
                            mLastIdleHasAudio = false;
                            productVersion = ProductVersion.Undefined;
                            return null;
                        }

                        chosenIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(availableIdleAnimations.ToArray()) as IdleInfo;
                        string animationName = chosenIdleInfo.GetAnimationNameForPosture(scriptPosture);
                        thoughtBalloon = chosenIdleInfo.PickThoughtBalloon();
                        thoughtBalloonAxis = chosenIdleInfo.ThoughtBalloonAxis;
                        if ((chosenIdleInfo.FacialOverlay == null) || (chosenIdleInfo.FacialOverlay.Count == 0))
                        {
                            mFacialOverlay = ReactionTypes.None;
                        }
                        else
                        {
                            mFacialOverlay = RandomUtil.GetRandomObjectFromList(chosenIdleInfo.FacialOverlay);
                        }
                        mIsDistress = chosenIdleInfo.DistressIdle;
                        mLastIdleHasAudio = chosenIdleInfo.HasAudio;
                        // The product version is set here because this branch does not go through
                        // AnimationNameOrCustomJazzGraph.
                        productVersion = chosenIdleInfo.ProductVersion;

                        // The custom jazz graph is used only when the row has no animation for the
                        // posture. A row that has both returns the animation name, and in that
                        // case loop count and nLoops are left untouched.
                        if (string.IsNullOrEmpty(animationName))
                        {
                            customJazzGraph = true;
                            mLastCustomJazzGraph = chosenIdleInfo.CustomJazzGraph;
                            mLastLoopCount = chosenIdleInfo.PickCustomJazzGraphLoopCount();
                            nLoops = mLastLoopCount;
                            return chosenIdleInfo.CustomJazzGraph;
                        }
                        else
                        {
                            // Awareness level is recorded only on the animation-name path of this
                            // branch.
                            mLastAwarenessLevel = chosenIdleInfo.AwarenessLevel;
                            return animationName;
                        }
                    }

                // An unknown category yields no idle and clears the audio flag.
                default:
                    {
                        mLastIdleHasAudio = false;
                        productVersion = ProductVersion.Undefined;
                        return null;
                    }
            }
        }

        /// <summary>
        /// Returns an empty string when the buff has no idle group. It returns null when a group
        /// exists but none of its rows has a clip for this posture that passes TestIdleInfo.
        /// </summary>
        public string GetBuffIdleClipForPosture(ulong buffGuid, ScriptPosture scriptPosture, out ProductVersion productVersion)
        {
            productVersion = ProductVersion.BaseGame;
            if (sBuffIdleAnimations.TryGetValue((long)buffGuid, out IdleAnimationInfo info))
            {
                return ChooseIdleClipForPosture(info, scriptPosture, out productVersion);
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the first row in table order that has a clip for the posture and passes
        /// TestIdleInfo. No random draw and no weights are involved.
        /// </summary>
        public string ChooseIdleClipForPosture(IdleAnimationInfo idleAnimInfo, ScriptPosture scriptPosture, out ProductVersion productVersion)
        {
            productVersion = ProductVersion.BaseGame;

            List<IdleInfo> idleAnimations = idleAnimInfo.Animations;
            foreach (IdleInfo idle in idleAnimations)
            {
                string animationName = idle.GetAnimationNameForPosture(scriptPosture);
                if (!string.IsNullOrEmpty(animationName) && TestIdleInfo(idle, false, false))
                {
                    productVersion = idle.ProductVersion;
                    return animationName;
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the loop count.
        /// </summary>
        private string AnimationNameOrCustomJazzGraph(IdleInfo idle, string animationName, ref bool customJazzGraph, out ProductVersion productVersion)
        {
            return AnimationNameOrCustomJazzGraph(idle, animationName, ref customJazzGraph, out productVersion, out _);
        }  

        /// <summary>
        /// Sets the product version and the loop count from the row, then returns the row's custom
        /// jazz graph when it has one, or the given animation name otherwise. customJazzGraph is
        /// passed by ref, so it keeps the caller's false unless a graph is found.
        /// </summary>
        private string AnimationNameOrCustomJazzGraph(IdleInfo idle, string animationName, ref bool customJazzGraph, out ProductVersion productVersion, out int nLoops)
        {
            productVersion = idle.ProductVersion;

            // Generate a loop count
            mLastLoopCount = idle.PickCustomJazzGraphLoopCount();
            // The loop count is drawn even for plain animations, so LastLoopCount always follows
            // the last row that passed through here.
            nLoops = mLastLoopCount;

            if (string.IsNullOrEmpty(idle.CustomJazzGraph))
            {
                // No custom jazz graph
                return animationName;
            }
            else
            {
                // The graph name is kept so that LastCustomJazzGraph reports it.
                customJazzGraph = true;
                mLastCustomJazzGraph = idle.CustomJazzGraph;
                return idle.CustomJazzGraph;
            }
        }

        /// <summary>
        /// The reaction must have been loaded from the Reactions table, because the looked-up entry
        /// is used directly.
        /// </summary>
        public float GetAnimationTime(ReactionTypes reaction)
        {
            sReactionAnimations.TryGetValue(reaction, out IdleAnimationInfo info);
            return info.AnimationTime;
        }

        public string GetAnimationType(ReactionTypes reaction)
        {
            sReactionAnimations.TryGetValue(reaction, out IdleAnimationInfo info);
            return info.AnimationType;
        }

        /// <summary>
        /// Filters the reaction's variants through TestIdleInfo, applying the own-child and overlay
        /// checks as the caller asks, and makes a weighted draw. It returns null with neutral
        /// outputs when no variant passes. The reaction must exist in the table.
        /// </summary>
        public string GetAnimationName(ReactionTypes reaction, out AwarenessLevel level, out string thoughtBalloon, out ThoughtBalloonAxis axis,
            bool checkOwnChild, bool checkOverlayable)
        {
            level = AwarenessLevel.None;
            thoughtBalloon = string.Empty;
            axis = ThoughtBalloonAxis.kNeutral;

            sReactionAnimations.TryGetValue(reaction, out IdleAnimationInfo info);

            List<IdleInfo> availableIdleAnimationInfo = new List<IdleInfo>();
            foreach (IdleInfo idle in info.Animations)
            {
                if (TestIdleInfo(idle, checkOwnChild, checkOverlayable))
                {
                    availableIdleAnimationInfo.Add(idle);
                }
            }

            // Awareness level, balloon and axis are taken from the variant that was drawn, so they
            // always agree with the animation returned.
            if (availableIdleAnimationInfo.Count > 0)
            {
                IdleInfo[] animations = availableIdleAnimationInfo.ToArray();
                IdleInfo idleInfo = (IdleInfo)RandomUtil.GetWeightedRandomObjectFromList(animations);
                level = idleInfo.AwarenessLevel;
                thoughtBalloon = idleInfo.PickThoughtBalloon();
                axis = idleInfo.ThoughtBalloonAxis;
                // Reactions use the unprefixed animation name whatever posture the sim is in.
                return idleInfo.AnimationName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shared eligibility test for one row against this sim. Each check rejects on failure, and
        /// the row passes only if every check passes. GameplayOnly is not checked here.
        /// </summary>
        private bool TestIdleInfo(IdleInfo info, bool checkOwnChild, bool checkOverlayable)
        {
            // Rows meant only for Create-a-Sim are never played in gameplay.
            if (info.CasOnly)
            {
                return false;
            }

            // Rows with audio are refused while the sim is already playing audio, so two sounds do
            // not overlap.
            if (info.HasAudio && mSim.IsPlayingAudio)
            {
                return false;
            }

            if (info.DisallowedForOwnChild && checkOwnChild)
            {
                return false;
            }

            if (info.DisallowOverlay && checkOverlayable)
            {
                return false;
            }

            // Age and species restrictions work as in ChooseRouteLeadIn: any overlap between the
            // row's restriction bits and the sim's flags rejects the row.
            CASAGSAvailabilityFlags ageGenderSpeciesAvailability = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mSim.SimDescription.Age | mSim.SimDescription.Species);
            if ((info.AgeSpeciesRestrictions & ageGenderSpeciesAvailability) != CASAGSAvailabilityFlags.None)
            {
                return false;
            }

            // Good-mood-only rows are refused while the sim's mood is negative.
            if (info.GoodMoodOnly && mSim.MoodManager.IsInNegativeMood)
            {
                return false;
            }

            // Unknown means no trait is required.
            if (info.TraitRequired != TraitNames.Unknown && !mSim.HasTrait(info.TraitRequired))
            {
                return false;
            }

            IGameObject obj;
            // Owning any one excluded trait is enough to reject the row.
            foreach (TraitNames excludedTrait in info.TraitsExcluded)
            {
                if (mSim.TraitManager.HasElement(excludedTrait))
                {
                    return false;
                }
            }

            // Rows not allowed with a drink are refused when the object in the right hand is a
            // glass.
            if (!info.IsAllowedWhileHoldingDrink)
            {
                obj = mSim.GetObjectInRightHand();
                if (obj is IGlass)
                {
                    return false;
                }
            }

            // The umbrella check runs only when the EP8 pack is installed.
            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                if (!info.IsAllowedWhileHoldingUmbrella && (mSim.Posture is HoldingUmbrella))
                {
                    return false;
                }
            }

            // The procedural test is invoked as a static method with the sim as its only argument,
            // and its boolean result decides whether the row passes. It runs after the cheaper
            // checks above.
            object[] args = new object[] { mSim };
            if (info.ProceduralTest != null)
            {
                bool pass = (bool)info.ProceduralTest.Invoke(null, args);

                if (!pass)
                {
                    return false;
                }
            }

            // Rows marked for level ground are refused while the sim stands on a hill.
            if (info.DisallowedOnSlopes && World.IsSimOnHill(mSim.ObjectId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Localizes the reaction's interaction key with the sim's gender. The reaction must exist
        /// in the table.
        /// </summary>
        public string GetReactionName(ReactionTypes reaction)
        {
            sReactionAnimations.TryGetValue(reaction, out IdleAnimationInfo info);
            return Localization.LocalizeString(mSim.IsFemale, info.InteractionName);
        }

        /// <summary>
        /// Routes one piece of idle data by priority. Undefined is dropped. Non-distress data is
        /// queued only when the sim has no current interaction, otherwise the data only shows its
        /// thought balloon. Distress data is always queued for immediate play.
        /// </summary>
        private void AddIdleAnimData(IIdleAnimationData animData, IdleAnimationPriority priority)
        {
            if (priority == IdleAnimationPriority.Undefined)
            {
                return;
            }

            // The interaction is read from the queue at the time of the call, so the routing
            // depends on what the sim is doing at that moment.
            InteractionInstance currentInteraction = mSim.InteractionQueue.GetCurrentInteraction();
            if (currentInteraction == null)
            {
                // Distress data is not queued in this branch, because the range check below
                // handles it whether or not an interaction is running.
                if (priority == IdleAnimationPriority.NonDistress)
                {
                    mNonDistress.Add(animData);
                }
            }
            else
            {
                // Allow the interaction to show a thought balloon even in NonDistress
                animData.ThoughtBalloon(mSim, priority != IdleAnimationPriority.NonDistress);
            }

            // The priority's integer value indexes mDistressImmediate, so only the three distress
            // priorities may reach the array.
            const IdleAnimationPriority distressLowestPriority = IdleAnimationPriority.LowestDistressPriority;
            const IdleAnimationPriority distressHighPriority = IdleAnimationPriority.DistressHigh;
            if (priority >= distressLowestPriority && priority <= distressHighPriority)
            {
                mDistressImmediate[(int)priority].Add(animData);
            }
        }

        /// <summary>
        /// Children and older sims get buff idle data at any priority. Toddlers get toddler data
        /// only for distress priorities, and younger sims get nothing.
        /// </summary>
        public void ScheduleIdle(IdleAnimationPriority priority, BuffInstance bi)
        {
            if (ShouldScheduleIdles(priority, bi))
            {
                // The age checks come after ShouldScheduleIdles, so a suppressed priority never
                // creates data.
                if (mSim.SimDescription.ChildOrAbove)
                {
                    BuffIdleAnimationData animData = new BuffIdleAnimationData(bi);
                    AddIdleAnimData(animData, priority);
                }
                else if (mSim.SimDescription.Toddler)
                {
                    if (priority == IdleAnimationPriority.LowestDistressPriority ||
                        priority == IdleAnimationPriority.DistressMedium ||
                        priority == IdleAnimationPriority.DistressHigh)
                    {
                        ToddlerBuffIdleAnimationData animData = new ToddlerBuffIdleAnimationData(bi);
                        AddIdleAnimData(animData, priority);
                    }
                }
            }
        }

        /// <summary>
        /// Mood idles are scheduled for sims of every age once the NPC filter passes.
        /// </summary>
        public void ScheduleIdle(IdleAnimationPriority priority, MoodFlavor mf)
        {
            if (ShouldScheduleIdles(priority, null))
            {
                MoodFlavorIdleAnimationData animData = new MoodFlavorIdleAnimationData(mf);
                AddIdleAnimData(animData, priority);
            }
        }

        /// <summary>
        /// On inactive lots, NPCs keep extreme buffs at every priority, lose distress priorities
        /// for everything else, and still get non-distress idles. Sims on active lots, player sims
        /// and sims with no current lot pass every time.
        /// </summary>
        private bool ShouldScheduleIdles(IdleAnimationPriority priority, BuffInstance bi)
        {
            // NPCs in inactive lots should still see extreme moods.
            if (mSim.IsNPC && mSim.LotCurrent != null && !mSim.LotCurrent.IsActive)
            {
                // Extremeness is checked before priority, so an extreme buff passes even at a
                // distress priority.
                if (bi != null && bi.mBuff.IsExtreme)
                {
                    return true;
                }

                // Non-distress and Undefined fall through to true.
                switch (priority)
                {
                    case IdleAnimationPriority.LowestDistressPriority:
                    case IdleAnimationPriority.DistressMedium:
                    case IdleAnimationPriority.DistressHigh:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Plays one random queued non-distress idle unless one is already playing. The queue is
        /// cleared in both cases, so entries never carry over to a later call.
        /// </summary>
        public void PlayNonDistressIdleIfNecessary()
        {
            if (mNonDistress.Count > 0)
            {
                if (!mIsPlayingNonDistressIdle)
                {
                    mNonDistress.PlayRandomAnimation(mSim, false);
                }
                mNonDistress.Clear();
            }
        }

        /// <summary>
        /// Checks the table before calling GetAnimationName, which uses the looked-up entry
        /// directly, so unknown reaction types return false here.
        /// </summary>
        public bool TestReactionAnimation(ReactionTypes reactionType, bool checkOwnChildConditions, bool playingAsOverlay)
        {
            if (!sReactionAnimations.TryGetValue(reactionType, out IdleAnimationInfo info))
            {
                return false;
            }

            // The drawn variant is discarded. Only whether any variant passed matters.
            string animationName = GetAnimationName(reactionType, out AwarenessLevel level, out string thoughtBalloon, out ThoughtBalloonAxis axis,
                checkOwnChildConditions, playingAsOverlay);

            if (animationName == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static trait idle chooser that needs only an age and a species, not a sim. It applies
        /// only the age/species restriction and drops GameplayOnly rows instead of calling
        /// TestIdleInfo. It returns null with Undefined when nothing qualifies.
        /// </summary>
        public static string ChooseTraitIdle(TraitNames trait, CASAgeGenderFlags age, CASAgeGenderFlags species, out bool useCustomJazzGraph, out ProductVersion productVersion)
        {
            useCustomJazzGraph = false;

            if (!sTraitIdleAnimations.TryGetValue((long)trait, out IdleAnimationInfo traitAnimations))
            {
                productVersion = ProductVersion.Undefined;
                return null;
            }

            List<IdleInfo> availableIdleAnimations = traitAnimations.Animations;
            List<IdleInfo> availableIdleAnimationsAfterTest = new List<IdleInfo>();
            CASAGSAvailabilityFlags ageGenderSpeciesAvailability = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(age | species);
            foreach (IdleInfo idleInfo in availableIdleAnimations)
            {
                // As in TestIdleInfo, any overlap with the restriction bits rejects the row.
                if (((idleInfo.AgeSpeciesRestrictions & ageGenderSpeciesAvailability) == CASAGSAvailabilityFlags.None) && !idleInfo.GameplayOnly)
                {
                    availableIdleAnimationsAfterTest.Add(idleInfo);
                }
            }

            if (availableIdleAnimationsAfterTest.Count == 0)
            {
                productVersion = ProductVersion.Undefined;
                return null;
            }

            IdleInfo selectedIdleInfo = RandomUtil.GetWeightedRandomObjectFromList(availableIdleAnimationsAfterTest.ToArray()) as IdleInfo;
            // A row with a custom jazz graph returns the graph name and sets the flag, even when
            // it also has an animation name.
            if (!string.IsNullOrEmpty(selectedIdleInfo.CustomJazzGraph))
            {
                useCustomJazzGraph = true;
                productVersion = selectedIdleInfo.ProductVersion;
                return selectedIdleInfo.CustomJazzGraph;
            }
            else
            {
                productVersion = selectedIdleInfo.ProductVersion;
                return selectedIdleInfo.AnimationName;
            }
        }

        /// <summary>
        /// Returns false without playing when a human is not standing idle or a pet's posture
        /// refuses reactions. The reaction must exist, because its type and time are read before
        /// those checks.
        /// </summary>
        public bool PlayReactionAnimation(ReactionTypes reactionType)
        {
            string animationType = GetAnimationType(reactionType); // Grab this first for bug reporting
            float animationTime = GetAnimationTime(reactionType);

            // We send this through in all cases (even at the default of 0) to make sure the debug bug reporter knows the descriptiveName
            string descriptiveName = "Reaction - " + animationType;
            bool retVal = false;
            // Humans and pets are gated differently. A sim that is neither passes through to the
            // play call.
            if ((mSim.IsHuman && !mSim.IsStandingIdle) || (mSim.IsPet && !mSim.Posture.ReactionAllowed()))
            {
                return false;
            }

            // Passes the animation time read from the reaction table together with the descriptive
            // name.
            retVal = mSim.OverlayComponent.PlayReaction(reactionType, null, true, descriptiveName, animationTime);

            return retVal;
        }

        /// <summary>
        /// Scheduling form used by DistressIdle, which fills the timed queue.
        /// </summary>
        private bool ScheduleCurrentDistressIdles(IdleAnimationPriority desiredPriority)
        {
            return ScheduleCurrentDistressIdles(desiredPriority, false);
        }

        /// <summary>
        /// Collects the distress candidates whose priority equals the one asked for. Buffs are
        /// checked first, then the current mood. With testOnly set, no queue is touched, but buff
        /// and mood candidates still set the return value. Priorities outside the distress range
        /// return false.
        /// </summary>
        private bool ScheduleCurrentDistressIdles(IdleAnimationPriority desiredPriority, bool testOnly)
        {
            // Set when a buff or the mood matches the desired priority. In test-only mode, buff
            // matches count only for toddlers and older sims, while a mood match counts at every
            // age.
            bool foundCandidate = false;

            const IdleAnimationPriority lowest = IdleAnimationPriority.LowestDistressPriority;
            const IdleAnimationPriority highest = IdleAnimationPriority.DistressHigh;
            // The priority indexes mDistressTimed, so anything outside the distress range returns
            // false.
            if (desiredPriority >= lowest && desiredPriority <= highest)
            {
                foreach (BuffInstance bi in mSim.BuffManager.List)
                {
                    // The NPC filter applies per buff, so extreme buffs still pass for NPCs on
                    // inactive lots.
                    if (ShouldScheduleIdles(desiredPriority, bi))
                    {
                        IdleAnimationPriority priority = bi.GetDistressIdlePriority();
                        if (priority == desiredPriority)
                        {
                            // The test-only branch mirrors the ages that the scheduling branch
                            // below can actually queue for.
                            if (testOnly && (mSim.SimDescription.ChildOrAbove || mSim.SimDescription.Toddler))
                            {
                                foundCandidate = true;
                            }
                            if (!testOnly)
                            {
                                // Children and older sims get buff data and toddlers get toddler
                                // data. A match for a younger sim neither queues data nor counts
                                // as a candidate.
                                if (mSim.SimDescription.ChildOrAbove)
                                {
                                    BuffIdleAnimationData animData = new BuffIdleAnimationData(bi);
                                    mDistressTimed[(int)desiredPriority].Add(animData);
                                    foundCandidate = true;
                                }
                                else if (mSim.SimDescription.Toddler)
                                {
                                    ToddlerBuffIdleAnimationData animData = new ToddlerBuffIdleAnimationData(bi);
                                    mDistressTimed[(int)desiredPriority].Add(animData);
                                    foundCandidate = true;
                                }
                            }
                        }
                    }
                }

                // The mood is checked after the buffs, so both a buff and the mood can be queued
                // at the same priority.
                if (ShouldScheduleIdles(desiredPriority, null))
                {
                    MoodFlavor moodFlavor = mSim.MoodManager.MoodFlavor;
                    // Maps the current mood flavor to its distress priority. The mood is queued
                    // only when that priority equals the one requested.
                    IdleAnimationPriority priority = MoodManager.GetDistressIdlePriority(moodFlavor);
                    if (desiredPriority == priority)
                    {
                        if (!testOnly)
                        {
                            MoodFlavorIdleAnimationData animData = new MoodFlavorIdleAnimationData(moodFlavor);
                            mDistressTimed[(int)desiredPriority].Add(animData);
                        }
                        foundCandidate = true;
                    }
                }
            }

            return foundCandidate;
        }

        /// <summary>
        /// Test-only scan from DistressHigh down to one level above the desired priority. For
        /// example, a desired LowestDistressPriority checks High and then Medium, and stops at the
        /// first that has a candidate.
        /// </summary>
        private bool ExistsHigherPriorityDistressState(IdleAnimationPriority desiredPriority)
        {
            // Casting the loop integer back to the enum relies on the distress priorities being
            // consecutive values.
            for (int priority = (int)IdleAnimationPriority.DistressHigh; priority > (int)desiredPriority; priority--)
            {
                if (ScheduleCurrentDistressIdles((IdleAnimationPriority)priority, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plays at most one distress idle per call. Immediate queues go first, highest priority
        /// first. If none plays, timed priorities whose timers expired are tried from highest down,
        /// and a lower priority yields when a higher one has candidates. All queues are cleared at
        /// the end, and a successful play resets every timer.
        /// </summary>
        public void DistressIdle()
        {
            const int lowest = (int)IdleAnimationPriority.LowestDistressPriority;
            const int highest = (int)IdleAnimationPriority.DistressHigh;
            bool didPlay = false;

            // The first immediate track that plays ends the loop, so lower-priority immediate data
            // is discarded this call.
            for (int i = highest; (i >= lowest && !didPlay); i--)
            {
                if (mDistressImmediate[i].Count > 0)
                {
                    didPlay = mDistressImmediate[i].PlayRandomAnimation(mSim, true);
                }
            }

            // Timed idles are considered only when nothing immediate played.
            if (!didPlay)
            {
                bool waitingForHigherPriority = false;

                // we haven't played an animation yet, so find a sequence of animation to play
                for (int i = highest; (i >= lowest && !didPlay && !waitingForHigherPriority); i--)
                {
                    // Priorities whose timer is still running are skipped, and the scan moves on
                    // to the next lower priority.
                    if (mDistressTimed[i].IsTimerExpired())
                    {
                        // The timer is restarted before the attempt. A priority that finds no
                        // candidate, or that yields to a higher one, still waits its full
                        // interval. For example, medium waits another 75 minutes.
                        mDistressTimed[i].ResetTimer(sDistressIdleFrequency[i]);

                        IdleAnimationPriority priority = (IdleAnimationPriority)i;
                        // Candidates are queued into this priority's timed track before the
                        // higher-priority test.
                        if (ScheduleCurrentDistressIdles(priority))
                        {
                            // check the higher priorities until higher priority animations are exhausted
                            if (!ExistsHigherPriorityDistressState(priority))
                            {
                                // Plays only when no higher priority has a candidate. For example,
                                // a medium buff plays only if no high-priority buff or mood is
                                // present.
                                didPlay = mDistressTimed[i].PlayRandomAnimation(mSim, true);
                            }
                            else
                            {
                                // Stops the scan without playing, so lower priorities do not play
                                // while a higher distress state is still waiting for its own
                                // timer.
                                waitingForHigherPriority = true;
                            }
                        }
                    }
                }
            }

            // Clearing every slot drops anything scheduled this call that did not play.
            for (int i = highest; i >= lowest; i--)
            {
                mDistressImmediate[i].Clear();
                mDistressTimed[i].Clear();

                // After any play, all three timers restart. For example, a high idle pushes the
                // medium timer back to 75 minutes and the low timer back to 90.
                if (didPlay)
                {
                    mDistressTimed[i].ResetTimer(sDistressIdleFrequency[i]);
                }
            }
        }

        #endregion

        #region Jazz States
        /// <summary>
        /// Buff and trait changes are mirrored as yes/no parameters on actor "x" of the standing
        /// state machine, keyed by enum type and value.
        /// </summary>
        public void NotifyBuffAdded(Buff buff)
        {
            ChangeJazzParam(typeof(BuffNames), (ulong)buff.BuffGuid, YesOrNo.yes);
        }

        public void NotifyBuffRemoved(Buff buff)
        {
            ChangeJazzParam(typeof(BuffNames), (ulong)buff.BuffGuid, YesOrNo.no);
        }

        public void NotifyTraitAdded(Trait trait)
        {
            ChangeJazzParam(typeof(TraitNames), (ulong)trait.Guid, YesOrNo.yes);
        }

        public void NotifyTraitRemoved(Trait trait)
        {
            ChangeJazzParam(typeof(TraitNames), (ulong)trait.Guid, YesOrNo.no);
        }

        /// <summary>
        /// Fair and Fulfilled are never set as parameters, so moving between them sends nothing.
        /// Any other old flavor is set to no and any other new flavor to yes.
        /// </summary>
        public void NotifyMoodFlavorChanged(MoodFlavor originalMoodFlavor, MoodFlavor newMoodFlavor)
        {
            switch (originalMoodFlavor)
            {
                case MoodFlavor.Fair:
                case MoodFlavor.Fulfilled:
                    // nothing to remove at this time
                    break;
                default:
                    ChangeJazzParam(typeof(MoodFlavor), (ulong)originalMoodFlavor, YesOrNo.no);
                    break;
            }

            switch (newMoodFlavor)
            {
                case MoodFlavor.Fair:
                case MoodFlavor.Fulfilled:
                    //Nothing to add right now
                    break;
                default:
                    ChangeJazzParam(typeof(MoodFlavor), (ulong)newMoodFlavor, YesOrNo.yes);
                    break;
            }
        }

        /// <summary>
        /// The change is dropped when the sim has no standing posture or that posture has no state
        /// machine. Nothing is queued to send later.
        /// </summary>
        private void ChangeJazzParam(Type enumType, ulong value, YesOrNo newValue)
        {
            if (mSim != null && mSim.Standing != null && mSim.Standing.CurrentStateMachine != null)
            {
                mSim.Standing.CurrentStateMachine.SetParameter("x", enumType, value, newValue);
            }
        }

        /// <summary>
        /// Called when the state machine enters a non-distress idle. It marks the idle as playing,
        /// which stops PlayNonDistressIdleIfNecessary from starting another, ends any jazz facial
        /// idle and adds the PlayIdle exit reason to the sim.
        /// </summary>
        public void OnEnterNonDistressIdle(StateMachineClient smc, IEvent evt)
        {
            mIsPlayingNonDistressIdle = true;
            StopFacialIdle(true);
            mSim.AddExitReason(ExitReason.PlayIdle);
        }

        /// <summary>
        /// Clearing the flag allows the next queued non-distress idle to play.
        /// </summary>
        public void OnExitNonDistressIdle(StateMachineClient smc, IEvent evt)
        {
            mIsPlayingNonDistressIdle = false;
        }

        /// <summary>
        /// Distress counterpart of OnEnterNonDistressIdle. It sets the distress flag and makes the
        /// same facial stop and exit-reason calls.
        /// </summary>
        public void OnEnterDistressIdle(StateMachineClient smc, IEvent evt)
        {
            mIsPlayingDistressIdle = true;
            StopFacialIdle(true);
            mSim.AddExitReason(ExitReason.PlayIdle);
        }

        public void OnExitDistressIdle(StateMachineClient smc, IEvent evt)
        {
            mIsPlayingDistressIdle = false;
        }

        #endregion Jazz States

        #region Crying Baby
        /// <summary>
        /// Crying reasons combine as bit flags. Each need has a full bit and a separate warning
        /// bit, and some reasons are one-off events.
        /// </summary>
        [Flags]
        public enum CryingReasons
        {
            None = 0x00,
            Smelly = 0x01,
            Hungry = 0x02,
            Energy = 0x04,
            Social = 0x08,
            Fell = 0x10,
            StolenCandy = 0x20,
            Scared = 0x40,
            SmellyWarning = 0x80,
            HungryWarning = 0x100,
            EnergyWarning = 0x200,
            SocialWarning = 0x400,
            /// <summary>
            /// Union of Smelly, Hungry, Energy and Social (0x01 + 0x02 + 0x04 + 0x08). Any of these
            /// makes the crying heard across the lot.
            /// </summary>
            CryingForLot = 0x0F,
            /// <summary>
            /// Union of the four warning bits (0x80 + 0x100 + 0x200 + 0x400). Any of these makes
            /// the crying heard in the room.
            /// </summary>
            CryingForRoom = 0x780,
            /// <summary>
            /// Union of Fell, StolenCandy and Scared (0x10 + 0x20 + 0x40). These fall in neither
            /// the lot mask nor the room mask.
            /// </summary>
            OneShot = 0x70,
        }
        /// <summary>
        /// Adds a reason and reacts only to transitions. The first lot-level reason turns on the
        /// "Cry" parameters and a lot pulse alarm. A first room-level reason with no lot reason
        /// starts a room pulse alarm. Children and older sims are ignored.
        /// </summary>
        public void StartCrying(CryingReasons reason)
        {
            // bugfix 8368, avoid loading idle data for crying for ChildOrAbove sims
            if (mSim.SimDescription.ChildOrAbove)
            {
                return;
            }

            // The lot and room state are captured before the new reason is added, so the
            // transitions can be detected afterwards.
            bool cryingForLot = (cryingCauses & CryingReasons.CryingForLot) != 0;
            bool cryingForRoom = (cryingCauses & CryingReasons.CryingForRoom) != 0;

            // Reasons accumulate. Adding a reason already present changes nothing and triggers no
            // transition.
            cryingCauses |= reason;

            bool isCryingForLot = (cryingCauses & CryingReasons.CryingForLot) != 0;
            bool isCryingForRoom = (cryingCauses & CryingReasons.CryingForRoom) != 0;

            // For example, Hungry (0x02) added while only HungryWarning (0x100) is set turns lot
            // crying on, and the room alarm is replaced by the lot alarm.
            if (!cryingForLot)
            {
                if (isCryingForLot)
                {
                    //Started Crying
                    if ((mSim.Standing != null) && (mSim.Standing.CurrentStateMachine != null))
                    {
                        // Room-level crying does not set this parameter.
                        mSim.Standing.CurrentStateMachine.SetParameter("Cry", YesOrNo.yes);
                    }
                    if ((mSim.Posture != null) && (mSim.Posture.CurrentStateMachine != null))
                    {
                        mSim.Posture.CurrentStateMachine.SetParameter("Cry", YesOrNo.yes);
                    }
                    // Any existing alarm, lot or room, is removed first, so only one crying alarm
                    // is active at a time.
                    if (mSim.CryingAlarm != AlarmHandle.kInvalidHandle)
                    {
                        mSim.RemoveAlarm(mSim.CryingAlarm);
                    }
                    // Pulses once immediately, then repeats every CryingBabyPulseTime minutes.
                    mSim.CryingBabyInLot();
                    mSim.CryingAlarm = mSim.AddAlarmRepeating(Sim.CryingBabyPulseTime, TimeUnit.Minutes, mSim.CryingBabyInLot,
                            Sim.CryingBabyPulseTime, TimeUnit.Minutes, "Crying Baby in Lot", AlarmType.DeleteOnReset);
                    return;
                }
            }

            // A room alarm starts only if the sim is not crying for the lot and was not already
            // crying for the room. For example, adding a room reason while a lot reason is active
            // leaves the lot alarm in place.
            if (!isCryingForLot && !cryingForRoom)
            {
                if (isCryingForRoom)
                {
                    if (mSim.CryingAlarm != AlarmHandle.kInvalidHandle)
                    {
                        mSim.RemoveAlarm(mSim.CryingAlarm);
                    }
                    // Unlike the lot alarm, the room alarm has no immediate pulse. The first pulse
                    // comes after one interval.
                    mSim.CryingAlarm = mSim.AddAlarmRepeating(Sim.CryingBabyPulseTime, TimeUnit.Minutes, mSim.CryingBabyInRoom,
                            Sim.CryingBabyPulseTime, TimeUnit.Minutes, "Crying Baby in Room", AlarmType.DeleteOnReset);
                }
            }
        }

        /// <summary>
        /// Clears the given reasons. Side effects happen only once no reason at all remains. For
        /// example, removing Hungry while HungryWarning is still set keeps the current alarm and
        /// the "Cry" parameters.
        /// </summary>
        public void StopCrying(CryingReasons reason)
        {
            // Clearing a reason that was never set leaves the flags unchanged.
            cryingCauses = (cryingCauses & ~reason);

            if (cryingCauses == CryingReasons.None)
            {
                // Stopped
                if (mSim != null && mSim.Standing != null && mSim.Standing.CurrentStateMachine != null)
                {
                    mSim.Standing.CurrentStateMachine.SetParameter("Cry", YesOrNo.no);
                }
                if (mSim != null && mSim.Posture != null && mSim.Posture.CurrentStateMachine != null)
                {
                    mSim.Posture.CurrentStateMachine.SetParameter("Cry", YesOrNo.no);
                }

                // The handle is reset to invalid so that a later StartCrying does not remove the
                // alarm again.
                if (mSim.CryingAlarm != AlarmHandle.kInvalidHandle)
                {
                    mSim.RemoveAlarm(mSim.CryingAlarm);
                    mSim.CryingAlarm = AlarmHandle.kInvalidHandle;
                }
            }
        }

        /// <summary>
        /// True for any reason at all, including one-shot reasons that set no parameter and start
        /// no alarm.
        /// </summary>
        public bool IsCrying
        {
            get
            {
                return cryingCauses != CryingReasons.None;
            }
        }

        public bool IsCryingOnLot
        {
            get
            {
                return (cryingCauses & CryingReasons.CryingForLot) != 0;
            }
        }

        public bool IsCryingOnRoom
        {
            get
            {
                return (cryingCauses & CryingReasons.CryingForRoom) != 0;
            }
        }

        /// <summary>
        /// Public, so outside code can change the flags directly without the transitions in
        /// StartCrying and StopCrying running.
        /// </summary>
        public CryingReasons cryingCauses = CryingReasons.None;
        #endregion Crying Baby

        #region Data
        /// <summary>
        /// The sim this instance serves. Every per-sim check, sound, alarm and state machine call
        /// goes through it.
        /// </summary>
        Sim mSim;

        /// <summary>
        /// Set from the last row chosen by ChooseIdleFromType.
        /// </summary>
        bool mIsDistress = false;

        /// <summary>
        /// Flag for the IdleManager the specifies a standard idle animation type should not be shown.  Only flower and whim
        /// idles will be shown instead.
        /// </summary>
        public bool DisallowUniqueIdleAnimations = false;

        /// <summary>
        /// The facial state machine client used for jazz-graph facials. It must be non-null before
        /// RequestFacialIdleState is called, and Dispose releases it and sets it to null.
        /// </summary>
        public StateMachineClient FacialIdleStateMachineClient;

        /// <summary>
        /// The last facial state requested. RequestFacialIdleState uses it to skip repeat requests.
        /// </summary>
        public string FacialIdleStateMachineCurrentState;

        /// <summary>
        /// Name of the last custom jazz graph chosen, exposed through LastCustomJazzGraph.
        /// </summary>
        string mLastCustomJazzGraph;

        bool mLastIdleHasAudio = false;

        /// <summary>
        /// Id of the running random clip controller, or 0 when none is running.
        /// </summary>
        uint mFacialIdleControllerId;

        /// <summary>
        /// Static reaction table keyed by reaction type, built by ParseReactionData and read by
        /// every reaction lookup.
        /// </summary>
        public static Dictionary<ReactionTypes, IdleAnimationInfo> sReactionAnimations = new Dictionary<ReactionTypes, IdleAnimationInfo>();

        /// <summary>
        /// Static posture idle lists shared by all sims, refilled on every ParseIdleData call.
        /// </summary>
        public static List<IdleInfo> sStandingIdleAnimations = new List<IdleInfo>();
        public static List<IdleInfo> sSeatedLivingIdleAnimations = new List<IdleInfo>();
        public static List<IdleInfo> sSeatedDiningIdleAnimations = new List<IdleInfo>();
        public static List<IdleInfo> sPetSittingOnGroundIdleAnimations = new List<IdleInfo>();
        /// <summary>
        /// Keyed by the enum value cast to long. Lookups cast the sim's mood flavor, or the trait's
        /// or buff's Guid, the same way.
        /// </summary>
        public static Dictionary<long, IdleAnimationInfo> sMoodIdleAnimations = new Dictionary<long, IdleAnimationInfo>();
        public static Dictionary<long, IdleAnimationInfo> sTraitIdleAnimations = new Dictionary<long, IdleAnimationInfo>();
        public static Dictionary<long, IdleAnimationInfo> sBuffIdleAnimations = new Dictionary<long, IdleAnimationInfo>();
        /// <summary>
        /// Per-trait route lead-in lists, with each list holding the header row's lead-in followed
        /// by its continuation rows.
        /// </summary>
        public static Dictionary<long, List<RouteLeadIn>> sRouteLeadInAnimations = new Dictionary<long, List<RouteLeadIn>>();
        /// <summary>
        /// Facial clip records grouped by category name. The table may stay empty when the data has
        /// no facial overlays.
        /// </summary>
        public static Dictionary<string, List<FacialIdleRecord>> sFacialIdles = new Dictionary<string, List<FacialIdleRecord>>();

        /// <summary>
        /// Built once by the first ParseIdleData call and kept across later parses.
        /// </summary>
        private static Dictionary<ScriptPosture, string> sScriptPostureToStringDictionary = null;

        /// <summary>
        /// True if the idle manager is playing an animation.  
        /// </summary>
        public bool IsPlayingNonDistressIdle { get { return mIsPlayingNonDistressIdle; } }
        /// <summary>
        /// Set by OnEnterNonDistressIdle and cleared by OnExitNonDistressIdle.
        /// </summary>
        bool mIsPlayingNonDistressIdle = false;

        /// <summary>
        /// True if playing a distress animation
        /// </summary>
        public bool IsPlayingDistressIdle { get { return mIsPlayingDistressIdle; } }
        /// <summary>
        /// Set by OnEnterDistressIdle and cleared by OnExitDistressIdle.
        /// </summary>
        bool mIsPlayingDistressIdle = false;
        /// <summary>
        /// Single queue for non-distress idle data. AddIdleAnimData fills it and
        /// PlayNonDistressIdleIfNecessary plays one entry and empties it.
        /// </summary>
        IdleAnimationTrack mNonDistress;

        #endregion
    }
}
