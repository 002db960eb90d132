/*
 * Tracks a horse's jumping skill: counts of attempted, low-success and high-success jumps,
 * competition wins per level for show jumping and cross-country, and per-rider tallies of wins and
 * successful jumps. Gameplay code reports results through AddJumpAttempted and AddCompetitionWon,
 * which update the counters and then ask the base skill to check for newly met lifetime
 * opportunities. CreateSkillJournalInfo builds small view objects that read these counters live
 * for the skill journal, and SecondaryTabs turns the rider map into a table whose columns follow
 * HeaderInfo. ExportContent, ImportContent and MergeTravelData carry the counters, rider tallies
 * and "is new" flags through travel, keyed by the constants in the Persistence region.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.Skills
{
    public class Jumping : Skill
    {
        /// <summary>
        /// Prefixes the key with this skill's localization namespace and a colon before the lookup,
        /// so callers pass only the entry name.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/Jumping:" + name, parameters);
        }

        const string sLocalizationKey = "Gameplay/Skills/Jumping";

        #region Persistence

        //ids for the flags within the travel data
        const uint kJumpingSkill = 0xBB66A6F;
        /// <summary>
        /// Each key tags one value in the travel property stream; ExportContent and ImportContent
        /// must use the same key for a value, or imported data falls back to its default.
        /// </summary>
        const uint kJumpsAttempted = 0xBB66A75;
        const uint kLowSuccesses = 0xBB66A7B;
        const uint kHighSuccesses =     0xBB66A80;
        const uint kJumpCompetitionsWon = 0xBB66A85;
        const uint kCrossCountryCompetitionsWon = 0xBB66A8A;
        /// <summary>
        /// The three rider keys hold parallel arrays written together: rider ids, their competition
        /// wins and their successful jumps, matched by index.
        /// </summary>
        const uint kRiderIds =          0xBB66A8F;
        const uint kCompetitionsWon =   0xBB66A94;
        const uint kSuccessfulJumps =   0xBB66A98;

        /// <summary>
        /// Keys for the three "is new" flags of the lifetime opportunities.
        /// </summary>
        const uint kShowJumpingStarIsNew = 0xBB66CEC;
        const uint kTirelessLeaperIsNew = 0xBB66CF0;
        const uint kFrequentFlyerIsNew = 0xBB66CF4;

        #endregion

        /// <summary>
        /// Compared against the sum of Advanced and International show-jumping wins in
        /// IsShowJumpingStar; Beginner wins do not count.
        /// </summary>
        [Tunable, TunableComment("Description:  Number of advanced or higher competitions to win for Show Jumping Star")]
        static int kShowJumpingStarRequirement = 100; //original game value is 100

        public static int ShowJumpingStarRequirement
        {
            get
            {

                return Jumping.kShowJumpingStarRequirement;
            }
        }

        /// <summary>
        /// Compared against mJumpsAttempted, which counts failed jumps as well as successes.
        /// </summary>
        [Tunable, TunableComment("Description:  Total jumps attempted for Tireless Leaper")]
        static int kTirelessLeaperRequirement = 100; //original game value is 100

        public static int TirelessLeaperRequirement
        {
            get
            {

                return Jumping.kTirelessLeaperRequirement;
            }
        }

        /// <summary>
        /// Compared against mHighSuccesses only; low successes do not count toward it.
        /// </summary>
        [Tunable, TunableComment("Description:  Total high success jumps needed for Frequent Flyer")]
        static int kFrequentFlyerRequirement = 100; //original game value is 100

        public static int FrequentFlyerRequirement
        {
            get
            {

                return Jumping.kFrequentFlyerRequirement;
            }
        }

        /// <summary>
        /// Minimum skill levels checked by CanCompete, HasJumpOutfit and CanGetNothingButAirBuff;
        /// each check passes when SkillLevel is greater than or equal to the value.
        /// </summary>
        [Tunable, TunableComment("Range:  Skill level.  Description:  Skill level to enter beginner level competitions")]
        static int kLevelForBeginnerComps = 00; //original game value is 0

        [Tunable, TunableComment("Range:  Skill level.  Description:  Skill level to unlock Jumping Outfit")]
        static int kLevelForJumpingOutfit = 001; //original game value is 1

        [Tunable, TunableComment("Range:  Skill level.  Description:  Skill level to enter advanced level competitions")]
        static int kLevelForAdvancedComps = 003; //original game value is 3

        [Tunable, TunableComment("Range:  Skill level.  Description:  Skill level to allow Nothing But Air moodlet")]
        static int kLevelForNothingButAir = 005; //original game value is 5

        [Tunable, TunableComment("Range:  Skill level.  Description:  Skill level to enter international level competitions")]
        static int kLevelForInternationalComps = 007; //original game value is 7


        /// <summary>
        /// Result of one jump as passed to AddJumpAttempted; Failure has no case of its own there
        /// and only raises the attempt count.
        /// </summary>
        public enum SuccessTypes : uint
        {
            Failure,
            LowSuccess,
            HighSuccess
        }

        /// <summary>
        /// Per-rider tallies stored in mRiderInfos under the rider's SimDescriptionId.
        /// </summary>
        [Persistable]
        class  RiderInfo
        {
            public uint CompetitionsWon = 0;
            public uint SuccessfulJumps = 0;

            public RiderInfo()
            {
            }

            public RiderInfo(uint competitionsWon, uint successfulJumps)
            {
                CompetitionsWon = competitionsWon;
                SuccessfulJumps = successfulJumps;
            }
        }

        uint        mJumpsAttempted = 0;
        uint mLowSuccesses = 0;
        uint mHighSuccesses = 0;
        /// <summary>
        /// Win counts indexed by the competition level cast to a number, so every level used must
        /// map into the three slots.
        /// </summary>
        uint[] mJumpCompetitionsWon = new uint[3];
        uint[] mCrossCountryCompetitionsWon = new uint[3];

        /// <summary>
        /// Keyed by rider SimDescriptionId; entries are created on a rider's first success, first
        /// win or via AddRiderIfNeccessary, and each key becomes one row in SecondaryTabs.
        /// </summary>
        Dictionary<ulong, RiderInfo> mRiderInfos = new Dictionary<ulong, RiderInfo>();

        /// <summary>
        /// Journal view lists are not persisted and stay null until CreateSkillJournalInfo builds
        /// them.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats = null;
        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities = null;

        /// <summary>
        /// Start true so each lifetime opportunity counts as new until its IsNew setter clears it.
        /// </summary>
        bool mShowJumpingStarIsNew = true;
        bool mTirelessLeaperIsNew = true;
        bool mFrequentFlyerIsNew = true;


        /// <summary>
        /// Can this SimDescription actually pursue this skill in their current state?
        /// </summary>
        public override bool OwnerCanAcquireSkill()
        {
            // All three conditions must hold: the base check passes and the owner is a horse that
            // is adult or older.
            bool value = base.OwnerCanAcquireSkill();

            value &= SkillOwner.AdultOrAbove && SkillOwner.IsHorse;

            return value;
        }

        /// <summary>
        /// Journal line that formats the live attempt count each time Description is read, so it
        /// never holds a stale value.
        /// </summary>
        class JumpsAttempted : ITrackedStat
        {
            const string sLocalizationKey = "Gameplay/Skills/Jumping/JumpsAttempted";

            Jumping mSkill;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Jumping/JumpsAttempted:" + name, parameters);
            }

            public JumpsAttempted(Jumping skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("JumpsAttempted", mSkill.mJumpsAttempted); }
            }
        }

        class HighSuccesses : ITrackedStat
        {
            const string sLocalizationKey = "Gameplay/Skills/Jumping/HighSuccesses";

            Jumping mSkill;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Jumping/HighSuccesses:" + name, parameters);
            }

            public HighSuccesses(Jumping skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("HighSuccesses", mSkill.mHighSuccesses); }
            }
        }

        class LowSuccesses : ITrackedStat
        {
            const string sLocalizationKey = "Gameplay/Skills/Jumping/LowSuccesses";

            Jumping mSkill;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Jumping/LowSuccesses:" + name, parameters);
            }

            public LowSuccesses(Jumping skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("LowSuccesses", mSkill.mLowSuccesses); }
            }
        }

        class JumpingCompetitionsWon : ITrackedStat
        {
            const string sLocalizationKey = "Gameplay/Skills/Jumping/JumpingCompetitionsWon";

            Jumping mSkill;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Jumping/JumpingCompetitionsWon:" + name, parameters);
            }

            public JumpingCompetitionsWon(Jumping skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Passes the three level slots in array order as format arguments, so the
                // localized text must expect them in that order.
                get { return LocalizeString("JumpingCompetitionsWon", mSkill.mJumpCompetitionsWon[0], mSkill.mJumpCompetitionsWon[1], mSkill.mJumpCompetitionsWon[2]); }
            }
        }

        class CrossCountryCompetitionsWon : ITrackedStat
        {
            const string sLocalizationKey = "Gameplay/Skills/Jumping/CrossCountryCompetitionsWon";

            Jumping mSkill;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Skills/Jumping/CrossCountryCompetitionsWon:" + name, parameters);
            }

            public CrossCountryCompetitionsWon(Jumping skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Same three-slot layout as the show-jumping line, read from the cross-country
                // array.
                get { return LocalizeString("CrossCountryCompetitionsWon", mSkill.mCrossCountryCompetitionsWon[0], mSkill.mCrossCountryCompetitionsWon[1], mSkill.mCrossCountryCompetitionsWon[2]); }
            }
        }

        /// <summary>
        /// Lifetime opportunity whose completion is evaluated on each read through
        /// IsShowJumpingStar, with its "is new" state stored on the owning skill so it travels with
        /// it.
        /// </summary>
        class ShowJumpingStar : ILifetimeOpportunity
        {
            Jumping mSkill;

            public ShowJumpingStar(Jumping skill)
            {
                mSkill = skill;
            }

            #region Lifetime Opportunity Implementation

            public string Title
            {
                get { return Jumping.LocalizeString("ShowJumpingStarTitle"); }
            }

            public string RewardDescription
            {
                // Shows the tuned requirement, so changing the tunable changes both the text and
                // the check.
                get { return Jumping.LocalizeString("ShowJumpingStarDescription", Jumping.kShowJumpingStarRequirement); }
            }

            public string AchievedDescription
            {
                get { return Jumping.LocalizeString("ShowJumpingStarAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsShowJumpingStar(); }
            }

            public bool IsNew
            {
                get { return mSkill.mShowJumpingStarIsNew; }
                // Writes only when the value changes; the flag lives on the skill, not on this
                // view object, so rebuilding the journal keeps it.
                set { if (value != mSkill.mShowJumpingStarIsNew) { mSkill.mShowJumpingStarIsNew = value; } }
            }
            #endregion
        }

        class TirelessLeaper : ILifetimeOpportunity
        {
            Jumping mSkill;

            public TirelessLeaper(Jumping skill)
            {
                mSkill = skill;
            }

            #region Lifetime Opportunity Implementation

            public string Title
            {
                get { return Jumping.LocalizeString("TirelessLeaperTitle"); }
            }

            public string RewardDescription
            {
                get { return Jumping.LocalizeString("TirelessLeaperDescription", Jumping.kTirelessLeaperRequirement); }
            }

            public string AchievedDescription
            {
                get { return Jumping.LocalizeString("TirelessLeaperAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                // Completed once total attempts, failures included, reach the tuned requirement.
                get { return mSkill.IsTirelessLeaper(); }
            }

            public bool IsNew
            {
                get { return mSkill.mTirelessLeaperIsNew; }
                set { if (value != mSkill.mTirelessLeaperIsNew) { mSkill.mTirelessLeaperIsNew = value; } }
            }
            #endregion
        }

        class FrequentFlyer : ILifetimeOpportunity
        {
            Jumping mSkill;

            public FrequentFlyer(Jumping skill)
            {
                mSkill = skill;
            }

            #region Lifetime Opportunity Implementation

            public string Title
            {
                get { return Jumping.LocalizeString("FrequentFlyerTitle"); }
            }

            public string RewardDescription
            {
                get { return Jumping.LocalizeString("FrequentFlyerDescription", Jumping.kFrequentFlyerRequirement); }
            }

            public string AchievedDescription
            {
                get { return Jumping.LocalizeString("FrequentFlyerAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                // Completed once high-success jumps reach the tuned requirement.
                get { return mSkill.IsFrequentFlyer(); }
            }

            public bool IsNew
            {
                get { return mSkill.mFrequentFlyerIsNew; }
                set { if (value != mSkill.mFrequentFlyerIsNew) { mSkill.mFrequentFlyerIsNew = value; } }
            }
            #endregion
        }

        /// <summary>
        /// The base level-up handling runs first; the tutorial lesson is triggered only on reaching
        /// level 1, and only when the owner has an instantiated Sim that the player can select.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            //if the Sim just leveled up to level 1, then trigger the skill tutorial!
            if (SkillLevel == 1)
            {
                 Sim mySim = SkillOwner.CreatedSim;
                 if(mySim != null && mySim.IsSelectable == true)
                 {
                     Tutorialette.TriggerLesson(Lessons.JumpingSkill, SkillOwner.CreatedSim);                   
                 }
            }
        }

        /// <summary>
        /// Trait modifiers are applied before the base addition runs. With a hates-jumping
        /// multiplier of 0.5 the gain modifier drops by 1 - 0.5 = 0.5; with an agile multiplier of
        /// 1.5 it rises by 1.5 - 1 = 0.5. A horse with both traits gets both adjustments.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.HatesJumpingPet))
            {
                SkillOwner.SkillManager.SubtractFromSkillGainModifier(SkillNames.Jumping, 1 - TraitTuning.HatesJumpingSkillMultiplier);
            }
            if (SkillOwner.TraitManager.HasElement(TraitNames.AgilePet))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Jumping, TraitTuning.AgilePetJumpingSkillMultiplier - 1.0F);
            }

            base.OnSkillAddition(suppressTNS);
        }

        #region Skill Images
        /// <summary>
        /// Replaces the clone's win arrays and rider map with fresh empty ones, so the clone starts
        /// with no competition wins or rider entries and shares no container with this skill.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            Jumping skill = base.Clone(owner) as Jumping;

            skill.mJumpCompetitionsWon = new uint[3];
            skill.mCrossCountryCompetitionsWon = new uint[3];
            skill.mRiderInfos = new Dictionary<ulong, RiderInfo>();
         
            return skill;
        }

        #endregion

        #region Methods

        public Jumping(SkillNames guid)
            : base(guid)
        {
        }

        Jumping()
            : base()
        { }

        /// <summary>
        /// Checks the desired level against the owning Sim's skill level to determine if
        /// they are able to compete in competitions of this level.
        /// </summary>
        /// <param name="level">The level of the competition trying to enter.</param>
        /// <returns>True if the Sim can enter competitions of this type, false otherwise.</returns>
        public bool CanCompete(CompetitionLevel level)
        {
            // Competition levels outside the three handled cases are refused. Example: at skill
            // level 3, Beginner (0) and Advanced (3) pass but International (7) fails.
            switch (level)
            {
                case CompetitionLevel.Beginner:
                    return (SkillLevel >= kLevelForBeginnerComps);
                case CompetitionLevel.Advanced:
                    return (SkillLevel >= kLevelForAdvancedComps);
                case CompetitionLevel.International:
                    return (SkillLevel >= kLevelForInternationalComps);
                default:
                    return false;
            }
        }

        public bool HasJumpOutfit
        {
            // Requires both the outfit level and that the skill is not hidden.
            get { return SkillLevel >= kLevelForJumpingOutfit && !IsHiddenSkill(); }
        }

        public bool CanGetNothingButAirBuff
        {
            get { return SkillLevel >= kLevelForNothingButAir; }
        }

        /// <summary>
        /// Each call raises the attempt count, whatever the result. A high success at or above the
        /// Nothing But Air level also adds that buff, which requires the owner's Sim to be
        /// instantiated.
        /// </summary>
        public void AddJumpAttempted(SuccessTypes type, SimDescription rider)
        {
            mJumpsAttempted++;
            switch (type)
            {
                case SuccessTypes.LowSuccess:
                    mLowSuccesses++;
                    break;
                case SuccessTypes.HighSuccess:
                    mHighSuccesses++;
                    if (CanGetNothingButAirBuff)
                    {
                        SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.NothingButAir, Origin.FromFlawlessJump);
                    }
                    break;
            }

            // Rider tallies are kept only for successful jumps with a rider; the rider's entry is
            // created on their first success.
            if (type != SuccessTypes.Failure && rider != null)
            {
                RiderInfo riderInfo;
                if (!mRiderInfos.TryGetValue(rider.SimDescriptionId, out riderInfo))
                {
                    riderInfo = new RiderInfo();
                    mRiderInfos.Add(rider.SimDescriptionId, riderInfo);
                }
                riderInfo.SuccessfulJumps++;
            }

            // Runs after the counters are updated so the check sees the new totals; e.g. going
            // from 99 to 100 attempts meets a Tireless Leaper requirement of 100 on this call.
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// The rider must be non-null, since its id is read before anything else. The rider's win
        /// count rises for any competition type, but the per-level arrays are updated only for
        /// CrossCountry and Jumping, at the slot given by the level's numeric value.
        /// </summary>
        public void AddCompetitionWon(CompetitionType type, CompetitionLevel level, SimDescription rider)
        {
            RiderInfo riderInfo;
            if (!mRiderInfos.TryGetValue(rider.SimDescriptionId, out riderInfo))
            {
                riderInfo = new RiderInfo();
                mRiderInfos.Add(rider.SimDescriptionId, riderInfo);
            }
            riderInfo.CompetitionsWon++;

            switch (type)
            {
                case CompetitionType.CrossCountry:
                    mCrossCountryCompetitionsWon[(byte)level]++;
                    break;
                case CompetitionType.Jumping:
                    mJumpCompetitionsWon[(byte)level]++;
                    break;
            }

            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Adds a zeroed entry so the rider appears in the journal table before any recorded
        /// success; an existing entry is left as it is.
        /// </summary>
        public void AddRiderIfNeccessary(SimDescription rider)
        {
            if (!mRiderInfos.ContainsKey(rider.SimDescriptionId))
            {
                mRiderInfos.Add(rider.SimDescriptionId, new RiderInfo());
            }
        }

        public bool IsShowJumpingStar()
        {
            // Sums only the Advanced and International slots; e.g. 60 + 40 = 100 wins meets a
            // requirement of 100, while Beginner wins are ignored.
            UInt32 count = mJumpCompetitionsWon[(int)CompetitionLevel.Advanced] + mJumpCompetitionsWon[(int)CompetitionLevel.International];
            return count >= kShowJumpingStarRequirement;
        }

        public bool IsTirelessLeaper()
        {
            return mJumpsAttempted >= kTirelessLeaperRequirement;
        }

        public bool IsFrequentFlyer()
        {
            return mHighSuccesses >= kFrequentFlyerRequirement;
        }

        #endregion

        #region Skill Journal info
        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Must run before TrackedStats or LifetimeOpportunities are read, since both return null
        /// until then. Each view object holds this skill and reads its fields live, and list order
        /// is the order exposed through the two properties.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new JumpsAttempted(this));
            mTrackedStats.Add(new LowSuccesses(this));
            mTrackedStats.Add(new HighSuccesses(this));
            mTrackedStats.Add(new JumpingCompetitionsWon(this));
            mTrackedStats.Add(new CrossCountryCompetitionsWon(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new ShowJumpingStar(this));
            mLifetimeOpportunities.Add(new TirelessLeaper(this));
            mLifetimeOpportunities.Add(new FrequentFlyer(this));
        }

        /// <summary>
        /// Ignores page and returns the same five headers; their order and widths (180, 50, 200,
        /// 70, 70) must match the column order built in SecondaryTabs.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            List<HeaderInfo> headers = new List<HeaderInfo>(new HeaderInfo[]{
                new HeaderInfo("Gameplay/Skills/Jumping:RiderName", "Gameplay/Skills/Jumping:RiderTooltip", 180),
                new HeaderInfo("Gameplay/Skills/Jumping:SkillsLevelName", "Gameplay/Skills/Jumping:SkillsLevelTooltip", 50),
                new HeaderInfo("Gameplay/Skills/Jumping:RelationshipStatName", "Gameplay/Skills/Jumping:RelationshipStatTooltip", 200),
                new HeaderInfo("Gameplay/Skills/Jumping:CompetitionsStatName", "Gameplay/Skills/Jumping:CompetitionsStatTooltip", 70),
                new HeaderInfo("Gameplay/Skills/Jumping:JumpStatName", "Gameplay/Skills/Jumping:JumpStatTooltip", 70),
            });

            return headers;
        }

        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                // Builds one row per rider key; a rider found by neither the full nor the mini
                // description lookup is skipped, so the table can have fewer rows than mRiderInfos
                // has entries.
                List<RowInfo> rows = new List<RowInfo>();
                foreach (ulong key in mRiderInfos.Keys)
                {
                    IMiniSimDescription rider = SimDescription.Find(key);
                    if (rider == null)
                    {
                        rider = MiniSimDescription.Find(key);
                    }
                    if (rider != null)
                    {
                        List<ColumnInfo> columns = new List<ColumnInfo>();
                        ThumbnailKey thumbKey = rider.GetThumbnailKey(ThumbnailSize.Medium, 0);
                        columns.Add(new ThumbAndTextColumn(thumbKey, rider.FullName));

                        SimDescription riderSim = rider as SimDescription;
                        // The riding level is read only for a full description with an
                        // instantiated Sim; otherwise the column shows 0, and Math.Max turns any
                        // negative level into 0.
                        if (riderSim != null && riderSim.CreatedSim != null)
                        {
                            columns.Add(new NumberColumn(System.Math.Max(riderSim.CreatedSim.SkillManager.GetSkillLevel(SkillNames.Riding), 0)));
                        }
                        else
                        {
                            columns.Add(new NumberColumn(0));
                        }

                        // Get relationship status
                        List<IMiniRelationship> relationships = Relationship.GetMiniRelationships(SkillOwner);
                        // Linear scan of the owner's relationships for the one whose other side is
                        // this rider; with no match the status column shows the Stranger name.
                        IMiniRelationship partnerRelationship = null;
                        foreach (IMiniRelationship relationship in relationships)
                        {
                            if (relationship.GetOtherSimDescriptionId(SkillOwner) == key)
                            {
                                partnerRelationship = relationship;
                                break;
                            }
                        }

                        LongTermRelationshipTypes currentLTR = LongTermRelationshipTypes.Stranger;
                        if (partnerRelationship != null)
                        {
                            currentLTR = partnerRelationship.CurrentLTR;
                        }

                        LTRData ltrData = LTRData.Get(currentLTR);
                        string ltrString = ltrData.GetName(SkillOwner, rider);
                        columns.Add(new TextColumn(ltrString));

                        RiderInfo riderInfo;
                        // The key comes from the map's own keys, so this lookup finds the entry
                        // and the row gets both count columns, cast from uint to int for display.
                        if (mRiderInfos.TryGetValue(key, out riderInfo))
                        {
                            columns.Add(new NumberColumn((int)riderInfo.CompetitionsWon));
                            columns.Add(new NumberColumn((int)riderInfo.SuccessfulJumps));
                        }

                        rows.Add(new RowInfo(null, columns));
                    }
                }

                List<TabInfo> tabs = new List<TabInfo>(new TabInfo[]{
                    new TabInfo("coupon", "", rows)
                });

                return tabs;
            }
        }

        #endregion

        #region Travel Data

        /// <summary>
        /// Identifies this skill's block in travel data.
        /// </summary>
        public override System.UInt32 GetSkillHash()
        {
            return kJumpingSkill;
        }


        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteUint32(kJumpsAttempted, mJumpsAttempted);
            writer.WriteUint32(kLowSuccesses, mLowSuccesses);
            writer.WriteUint32(kHighSuccesses, mHighSuccesses);
            writer.WriteUint32(kJumpCompetitionsWon, mJumpCompetitionsWon);
            writer.WriteUint32(kCrossCountryCompetitionsWon, mCrossCountryCompetitionsWon);

            // The rider map is flattened into three parallel arrays filled in one enumeration, so
            // index i of each array refers to the same rider; nothing is written when the map is
            // empty.
            if (mRiderInfos.Count > 0)
            {
                ulong[] ids = new ulong[mRiderInfos.Count];
                uint[] competitionCounts = new uint[mRiderInfos.Count];
                uint[] jumpCounts = new uint[mRiderInfos.Count];

                int index = 0;
                foreach (KeyValuePair<ulong, RiderInfo> riderInfo in mRiderInfos)
                {
                    ids[index] = riderInfo.Key;
                    competitionCounts[index] = riderInfo.Value.CompetitionsWon;
                    jumpCounts[index] = riderInfo.Value.SuccessfulJumps;
                    ++index;
                }

                writer.WriteUint64(kRiderIds, ids);
                writer.WriteUint32(kCompetitionsWon, competitionCounts);
                writer.WriteUint32(kSuccessfulJumps, jumpCounts);
            }

            // Export always returns true and writes the base skill data first.
            writer.WriteBool(kShowJumpingStarIsNew, mShowJumpingStarIsNew);
            writer.WriteBool(kTirelessLeaperIsNew, mTirelessLeaperIsNew);
            writer.WriteBool(kFrequentFlyerIsNew, mFrequentFlyerIsNew);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            // Missing counters import as 0. Win arrays are copied slot by slot into the existing
            // arrays, so a missing key leaves the current counts in place.
            reader.ReadUint32(kJumpsAttempted, out mJumpsAttempted, 0);
            reader.ReadUint32(kLowSuccesses, out mLowSuccesses, 0);
            reader.ReadUint32(kHighSuccesses, out mHighSuccesses, 0);

            uint[] temps;
            if(reader.ReadUint32(kJumpCompetitionsWon, out temps))
            {
                for (int i = 0; i < temps.Length; i++)
                {
                    mJumpCompetitionsWon[i] = temps[i];
                }
            }
            if (reader.ReadUint32(kCrossCountryCompetitionsWon, out temps))
            {
                for (int i = 0; i < temps.Length; i++)
                {
                    mCrossCountryCompetitionsWon[i] = temps[i];
                }
            }

            // These preallocated arrays are replaced by the out parameters of the reads. The rider
            // map is cleared and rebuilt only when all three rider arrays are read; each stored id
            // is translated through the household's old-to-new id map, and riders with no mapping,
            // or all riders when that map is null, are dropped.
            ulong[] ids = new ulong[mRiderInfos.Count];
            uint[] competitionCounts = new uint[mRiderInfos.Count];
            uint[] jumpCounts = new uint[mRiderInfos.Count];

            if (reader.ReadUint64(kRiderIds, out ids) &&
                reader.ReadUint32(kCompetitionsWon, out competitionCounts) &&
                reader.ReadUint32(kSuccessfulJumps, out jumpCounts))
            {
                mRiderInfos.Clear();
                for (int i = 0; i < ids.Length; ++i)
                {
                    SimDescription rider;
                    if (Household.sOldIdToNewSimDescriptionMap != null && Household.sOldIdToNewSimDescriptionMap.TryGetValue(ids[i], out rider))
                    {
                        mRiderInfos.Add(rider.SimDescriptionId, new RiderInfo(competitionCounts[i], jumpCounts[i]));
                    }
                }
            }

            // Missing flags import as false, unlike the true set when a skill is constructed.
            reader.ReadBool(kShowJumpingStarIsNew, out mShowJumpingStarIsNew, false);
            reader.ReadBool(kTirelessLeaperIsNew, out mTirelessLeaperIsNew, false);
            reader.ReadBool(kFrequentFlyerIsNew, out mFrequentFlyerIsNew, false);

            return true;
        }

        /// <summary>
        /// The skill passed in must be a Jumping, as the cast result is used unchecked. Arrays and
        /// the rider map are assigned by reference, so after the merge both skills hold the same
        /// containers.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            Jumping grt = skill as Jumping;

            mJumpsAttempted = grt.mJumpsAttempted;
            mLowSuccesses = grt.mLowSuccesses;
            mHighSuccesses = grt.mHighSuccesses;
            mJumpCompetitionsWon = grt.mJumpCompetitionsWon;
            mCrossCountryCompetitionsWon = grt.mCrossCountryCompetitionsWon;
            mRiderInfos = grt.mRiderInfos;
            mShowJumpingStarIsNew = grt.mShowJumpingStarIsNew;
            mTirelessLeaperIsNew = grt.mTirelessLeaperIsNew;
            mFrequentFlyerIsNew = grt.mFrequentFlyerIsNew;
        }

        #endregion
    }
}
