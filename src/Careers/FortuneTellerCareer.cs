/*
 * Implements a fortune-teller career on top of the base Career class, with tunable values read
 * through static properties. The first constructor to run builds two static tables of
 * private-reading quality chances, keyed by level 0 to 10, that all instances share. Each instance
 * tracks how many private readings it gave, which it saves and loads under a hash key, plus
 * convention cooldown and hosting flags and a per-target timestamp of the last accepted reading. A
 * blue Mystic aura is created on startup or level change at Mystic level 10, and removed on
 * demotion from that level, on leaving the job, or on dispose. Nested career tones start and stop
 * Logic or Spellcraft skill gain depending on branch, and a performance metric reports the reading
 * count.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Careers
{
    public class FortuneTellerCareer : Career
    {
        /// <summary>
        /// Key under which ExportContent and ImportContent store the reading count; changing it
        /// stops saved counts from being found on load.
        /// </summary>
        const UInt32 kHashReadingsPerformed = 0x0DF16C37;

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  The level that fortune tellers must be in order to use the Perform Private Reading interaction.")]
        private static int kLevelNeededForPrivateReading = 4;
        /// <summary>
        /// Not marked Tunable, unlike its neighbours, so its value comes only from this
        /// initializer.
        /// </summary>
        public static int kLevelNeededForLimoRide = 8;
        [Tunable]
        [TunableComment("  Description:  The number of days that must pass after starting a psychic convention before that sim can host another psychic convention.")]
        private static int kPsychicConventionCooldownInDays = 2;
        [Tunable]
        [TunableComment("Description:  The duration of a psychic convention, in sim minutes")]
        private static float kPsychicConventionDuration = 1080;
        [Tunable]
        [TunableComment(" Description:  The number of simoleons rewarded for each possible outcome of a psychic convention. ")]
        private static int[] kPsychicConventionPayouts = { 2000, 4000, 8000, 16000 };
        [Tunable]
        [TunableComment("Description:  These parameters are to be used for the Mystic Aura")]
        private static AuraParams kMysticAuraParams = new AuraParams();
        [Tunable]
        [TunableComment(
            "Description: The chances that a level 4 Fortune Teller would perform a private reading of each level. " +
            "The first index is for Terrible readings.")]
        private static float[] kBasePsychicReadingChances = { 25, 25, 25, 25 };
        [Tunable]
        [TunableComment("Description:  The chances that a Mystic at max level would perform a private reading of each level. The first index is for Terrible readings.")]
        private static float[] kMaxMysticPsychicReadingChances = { 5, 10, 35, 50 };
        [Tunable]
        [TunableComment("Description:  The chances that a Scam Artist at max level would perform a private reading of each level. The first index is for Terrible readings.")]
        private static float[] kMaxScamArtistPsychicReadingChances = { 5, 25, 30, 40 };

        [Tunable]
        [TunableComment("Description: The base amount of simoleons to reward the fortune teller for a Terrible reading")]
        private static int kTerribleReadingBaseSimoleons = 50;
        [Tunable]
        [TunableComment("Description: The base amount of simoleons to reward the fortune teller for a Passible reading")]
        private static int kPassibleReadingBaseSimoleons = 100;
        [Tunable]
        [TunableComment("Description: The base amount of simoleons to reward the fortune teller for a Good reading")]
        private static int kGoodReadingBaseSimoleons = 150;
        [Tunable]
        [TunableComment("Description: The base amount of simoleons to reward the fortune teller for a Great reading")]
        private static int kGreatReadingBaseSimoleons = 200;
        [Tunable]
        [TunableComment("Description:  An array of multipliers, one for each level of the Mystic track, that will be multiplied by the simoleon reward from private readings.")]
        private static float[] kMysticCareerMultipliers = { 1.5f, 2, 2.75f, 4, 6 };

        [Tunable]
        [TunableComment("Range: 0 - 1  Description:  The chance that a sim will accept a request for a private reading. (.6 means they will accept 60% of the time).")]
        private static float kReadingAcceptanceChance = .50f;
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  The per-level increase that Mystics will have added to kReadingAcceptance Chance. Only applies for levels of the Mystic branch, not total level.")]
        private static float kReadingAcceptaceIncreasePerMysticLevel = .09f;
        [Tunable]
        [TunableComment("Description:  The number of hours that must pass before you can ask a particular sim for a private reading again")]
        private static int kPrivateReadingCooldownHours = 12;
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  The percentage discount that high-level Mystics receive at the potion shop")]
        private static float kMysticPotionDiscountPercentage = .2f;
        [Tunable]
        [TunableComment("Range:  6 - 10  Description:  The level a Mystic must reach to receive the potion shop discount")]
        private static int kMinMysticLevelForDiscount = 7;

        public static int LevelNeededForPrivateReading
        {
            get { return kLevelNeededForPrivateReading; }
        }

        public static int PsychicConventionCooldownInDays
        {
            get { return kPsychicConventionCooldownInDays; }
        }

        public static float PsychicConventionDuration
        {
            get { return kPsychicConventionDuration; }
        }

        public static int[] PsychicConventionPayouts
        {
            get { return kPsychicConventionPayouts; }
        }
        #region Reading Properties

        public static int TerribleReadingBaseSimoleons
        {
            get { return kTerribleReadingBaseSimoleons; }
        }
        public static int PassibleReadingBaseSimoleons
        {
            get { return kPassibleReadingBaseSimoleons; }
        }
        public static int GoodReadingBaseSimoleons
        {
            get { return kGoodReadingBaseSimoleons; }
        }
        public static int GreatReadingBaseSimoleons
        {
            get { return kGreatReadingBaseSimoleons; }
        }
        /// <summary>
        /// Returns the tunable array instance itself, not a copy, so any element written through
        /// this property changes the shared tunable values.
        /// </summary>
        public static float[] kMysticCareerPrivateReadingMultipliers
        {
            get { return kMysticCareerMultipliers; }
        }
        public static float ReadingAccpetanceChance
        {
            get { return kReadingAcceptanceChance; }
        }
        public static float ReadingAcceptanceIncreasePerMysticLevel
        {
            get { return kReadingAcceptaceIncreasePerMysticLevel; }
        }
        #endregion
        #region Discount Properties
        public static float MysticPotionDiscountPercentage
        {
            get { return kMysticPotionDiscountPercentage; }
        }
        public static int MinMysticLevelForDiscount
        {
            get { return kMinMysticLevelForDiscount; }
        }
        #endregion

        /// <summary>
        /// Backed by a byte; the values 0 to 3 line up with the index order of the four-entry
        /// reading chance arrays.
        /// </summary>
        public enum FortuneTellerEventQuality : byte
        {
            Terrible,
            Passible,
            Good,
            Great,
        }
        // Persisted Data
        private int mPrivateReadingsPerformed;
        /// <summary>
        /// Set in OnConventionCompleted and cleared only by the CompletePsychicConventionCooldown
        /// alarm callback.
        /// </summary>
        private bool mPsychicConventionOnCooldown;
        /// <summary>
        /// Set from outside through IsHostingConvention; while true, IsMissingWork reports false,
        /// and OnConventionCompleted clears it.
        /// </summary>
        private bool mIsHostingConvention;
        [Persistable(false)]
        private SimpleAura mAura;

        // Runtime Data
        public int PrivateReadingsPerfomed
        {
            get { return mPrivateReadingsPerformed; }
        }

        public bool PsychicConventionOnCooldown
        {
            get { return mPsychicConventionOnCooldown; }
        }

        public bool IsHostingConvention
        {
            get { return mIsHostingConvention; }
            set { mIsHostingConvention = value; }
        }
        /// <summary>
        /// Keyed by target sim id; CanGiveSimAPrivateReading writes an entry only when a request is
        /// accepted, and this class overwrites entries rather than removing them.
        /// </summary>
        private Dictionary<ulong, DateAndTime> mLastReadingTimes = new Dictionary<ulong, DateAndTime>();
        /// <summary>
        /// Static and shared by every instance; keys run 0 to 10 by career level, and each value is
        /// a four-entry chance row in quality order.
        /// </summary>
        public static Dictionary<int, float[]> sMysticPsychicReadingChances;
        public static Dictionary<int, float[]> sScamArtistPsychicReadingChances;
        public bool HasMysticAura
        {
            get { return mAura != null; }
        }

        #region Constructors
        public FortuneTellerCareer()
            : base()
        {
            mPrivateReadingsPerformed = 0;
            // Checking only the Mystic table is enough because CreateReadingChancesArrays always
            // fills both tables together.
            if (sMysticPsychicReadingChances == null)
            {
                CreateReadingChancesArrays();
            }
        }

        public FortuneTellerCareer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
            mPrivateReadingsPerformed = 0;
            if (sMysticPsychicReadingChances == null)
            {
                CreateReadingChancesArrays();
            }
        }

        /// <summary>
        /// Rows 0 and 10 hold the tunable arrays themselves; rows 1 to 9 are new arrays, each entry
        /// blended between the base and max values at fraction i/10, so at i = 4 a straight-line
        /// blend takes the Mystic Terrible chance from 25 toward 5 and gives 17, and every row
        /// still sums to 100.
        /// </summary>
        private static void CreateReadingChancesArrays()
        {
            sScamArtistPsychicReadingChances = new Dictionary<int, float[]>();
            sMysticPsychicReadingChances = new Dictionary<int, float[]>();
            sScamArtistPsychicReadingChances.Add(0, kBasePsychicReadingChances);
            sMysticPsychicReadingChances.Add(0, kBasePsychicReadingChances);
            sScamArtistPsychicReadingChances.Add(10, kMaxScamArtistPsychicReadingChances);
            sMysticPsychicReadingChances.Add(10, kMaxMysticPsychicReadingChances);

            for (int i = 1; i < 10; i++)
            {
                float[] scamPsychicReadingChance = new float[4];
                for (int j = 0; j < 4; j++)
                {
                    scamPsychicReadingChance[j] = MathHelpers.LinearInterpolate(0, 1, kBasePsychicReadingChances[j], kMaxScamArtistPsychicReadingChances[j], ((float)i / 10));
                }
                sScamArtistPsychicReadingChances.Add(i, scamPsychicReadingChance);
                float[] mysticPsychicReadingChance = new float[4];
                for (int j = 0; j < 4; j++)
                {
                    mysticPsychicReadingChance[j] = MathHelpers.LinearInterpolate(0, 1, kBasePsychicReadingChances[j], kMaxMysticPsychicReadingChances[j], ((float)i / 10));
                }
                sMysticPsychicReadingChances.Add(i, mysticPsychicReadingChance);
            }
        }
        #endregion
        #region Persistance

        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Only the reading count is written here; the other fields of this class are not part
            // of this stream.
            writer.WriteInt32(kHashReadingsPerformed, mPrivateReadingsPerformed);

            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            // Reads the count back with the same key used by ExportContent, passing 0 as the
            // fallback argument.
            reader.ReadInt32(kHashReadingsPerformed, out mPrivateReadingsPerformed, 0);

            return true;
        }
        #endregion
        #region EventListening

        /// <summary>
        /// Fires the convention event, ends hosting and starts the cooldown, then schedules an
        /// alarm on the owner sim that clears the cooldown after kPsychicConventionCooldownInDays
        /// days; the AlwaysPersisted alarm type is passed so the pending cooldown end is kept with
        /// the sim.
        /// </summary>
        public void OnConventionCompleted(FortuneTellerEventQuality quality, int payout)
        {
            EventTracker.SendEvent(EventTypeId.kHeldPsychicConvention, OwnerSim);

            this.mPsychicConventionOnCooldown = true;
            this.mIsHostingConvention = false;
            OwnerSim.AddAlarm(kPsychicConventionCooldownInDays, TimeUnit.Days, CompletePsychicConventionCooldown, "CompletePsychicConventionCooldown", AlarmType.AlwaysPersisted);

        }

        /// <summary>
        /// Raises the reading event for both sims and bumps the counter that MetricRedingsPerformed
        /// reports and ExportContent saves.
        /// </summary>
        public void OnPrivateReadingCompleted(Sim actor, Sim target)
        {
            EventTracker.SendEvent(EventTypeId.kGavePrivateReading, actor, target);
            mPrivateReadingsPerformed++;
        }

        /// <summary>
        /// First rejects targets still inside the cooldown window, then rolls the acceptance
        /// chance; only an accepted roll stamps the current time, so a refused target can be asked
        /// again right away.
        /// </summary>
        public bool CanGiveSimAPrivateReading(ulong targetId)
        {
            if (mLastReadingTimes.ContainsKey(targetId)
                && (SimClock.ElapsedTime(TimeUnit.Hours, mLastReadingTimes[targetId]) < kPrivateReadingCooldownHours))
            {
                return false;
            }
            float readingAcceptanceChance = kReadingAcceptanceChance;
            // Branch is matched by exact string, so the bonus applies only to the "Mystic" branch.
            if (CurLevelBranchName == "Mystic")
            {
                // The bonus grows with career level above 5, for example a level 10 Mystic gets
                // 0.50 + 0.09 × 5 = 0.95, while level 6 gets 0.59.
                readingAcceptanceChance += (kReadingAcceptaceIncreasePerMysticLevel) * (Level - 5);
            }
            bool readingAccepted = RandomUtil.RandomChance01(readingAcceptanceChance);
            if (readingAccepted)
            {
                mLastReadingTimes[targetId] = SimClock.CurrentTime();
            }
            return readingAccepted;
        }

        private void CompletePsychicConventionCooldown()
        {
            this.mPsychicConventionOnCooldown = false;
        }
        #endregion
        #region Career

        /// <summary>
        /// A sim hosting a convention is never counted as missing work; otherwise the base rule
        /// decides.
        /// </summary>
        public override bool IsMissingWork()
        {
            if (mIsHostingConvention == true)
            {
                return false;
            }
            return base.IsMissingWork();
        }
        /// <summary>
        /// Base startup runs first so CurLevel and the owner are in place before the aura
        /// conditions are checked.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            TryCreateMysticAura();
        }
        /// <summary>
        /// The aura is removed before base disposal tears down career state.
        /// </summary>
        public override void OnDispose()
        {
            TryDestroyMysticAura();
            base.OnDispose();
        }
        /// <summary>
        /// After every level assignment the aura is tried again, so reaching Mystic level 10
        /// creates it.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            TryCreateMysticAura();
        }
        /// <summary>
        /// Removes the aura when the old level was Mystic level 10, whatever the new level is.
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);
            if ((oldLevel.Level == 10) && (oldLevel.BranchName == "Mystic"))
            {
                TryDestroyMysticAura();
            }
        }
        /// <summary>
        /// Leaving the job always drops the aura once base handling is done.
        /// </summary>
        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);
            TryDestroyMysticAura();
        }
        #endregion
        #region Aura
        /// <summary>
        /// Creates the aura only when the owner has a live sim and the current level is Mystic
        /// level 10, attaching it to that sim with kMysticAuraParams and the named visual effect.
        /// </summary>
        public void TryCreateMysticAura()
        {
            if ((OwnerDescription.CreatedSim != null)
                && (CurLevel != null)
                && (CurLevel.BranchName == "Mystic")
                && (CurLevel.Level == 10))
            {
                mAura = new SimpleAura(OwnerDescription.CreatedSim, kMysticAuraParams, "ep7BuffFortuneTellerBlue_main");
            }
        }

        /// <summary>
        /// Disposes the aura and nulls the field, so calling it again does nothing and
        /// HasMysticAura turns false.
        /// </summary>
        private void TryDestroyMysticAura()
        {
            if (mAura != null)
            {
                mAura.Dispose();
                mAura = null;
            }
        }
        #endregion
        #region CareerTones
        /// <summary>
        /// Career tone that runs hidden Logic skill gain while active; ShouldAddTone limits it to
        /// the ScamArtist branch.
        /// </summary>
        public class StudyBodyLanguage : CareerTone
        {
            [TunableComment("Logic Skill gain rate for Study Body Language tone.")]
            [Tunable]
            static float kLogicSkillGainRate = 1;
            public new class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new StudyBodyLanguage();
                }
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Starts Logic gain at kLogicSkillGainRate without showing the skill meter;
                // EndCareerTone stops gain with the same rate so the two calls stay matched.
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Logic, kLogicSkillGainRate, true);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Logic, kLogicSkillGainRate);
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            public override bool ShouldAddTone(Sims3.Gameplay.Careers.Career career)
            {
                // Reads career.CurLevel directly, so it relies on the career having a current
                // level when asked.
                return career.CurLevel.BranchName == "ScamArtist";
            }

        }

        /// <summary>
        /// Career tone that runs hidden Spellcraft skill gain while active, offered only on the
        /// Mystic branch.
        /// </summary>
        public class PeerIntoUnknown : CareerTone
        {
            [Tunable]
            [TunableComment("Spellcraft Skill gain rate for Peer Into Unknown tone.")]
            static float kSpellcraftSkillGainRate = 1;
            public new class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new PeerIntoUnknown();
                }
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Begin and End pass the same kSpellcraftSkillGainRate so the stop matches the
                // start.
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Spellcraft, kSpellcraftSkillGainRate, true);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Spellcraft, kSpellcraftSkillGainRate);
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            public override bool ShouldAddTone(Sims3.Gameplay.Careers.Career career)
            {
                return career.CurLevel.BranchName == "Mystic";
            }

        }
        #endregion
        #region PerformanceMetrics
        /// <summary>
        /// Performance metric whose value is the owner's private reading count.
        /// </summary>
        public class MetricRedingsPerformed : PerfMetric
        {
            public MetricRedingsPerformed(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            protected override float FindMetricValue(Career career)
            {
                // Uses an "as" cast and then reads the result at once, so it expects to be
                // attached only to FortuneTellerCareer.
                FortuneTellerCareer ft = career as FortuneTellerCareer;
                return ft.PrivateReadingsPerfomed;
            }

            public override string MetricTitle(Career career)
            {
                // Title and description are localized with the owner's gender so gendered text
                // variants can be picked.
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleReadingsPerformed");
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionReadingsPerformed");
            }
        }
        #endregion
    }
}
