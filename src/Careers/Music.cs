/*
 * Extends the base career with a Music track that splits into "ElectricRock" and "Symphonic"
 * branches, and gates its perks on tunable career levels. SetLevel grants branch perks whenever
 * the level changes, while IsCelebrity and CanGiveAutograph read the current level on demand.
 * GetCareerCar uses the level to pick a travel vehicle. StartWorking and FinishWorking add and
 * then remove a trait-based hourly performance bonus. The nested tone classes decide which work
 * tones appear by branch. PerformTone turns time spent into concerts, which
 * MetricConcertsPerformed reports to performance review and which Export/ImportContent save across
 * sessions.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// This class implements the Music career track.
    /// Sims can choose a direction in rock or symphonic music.
    /// </summary>
    public class Music : Career
    {
        /// <summary>
        /// Property-stream key under which the concert count is written and read back; both calls
        /// must use the same key.
        /// </summary>
        private const uint kHashConcertsPerformed = 0x8A0697B4;

        // Pertinent Statistics
        private float mPreparationForConcert;
        /// <summary>
        /// Running concert preparation from 0 up to 100, filled by PerformTone; it is reset to 0
        /// each time a concert completes.
        /// </summary>
        private int mConcertsPerformed;
        /// <summary>
        /// Bonus added to PerformanceBonusPerHour at the start of a shift, kept so FinishWorking
        /// can take away exactly the same amount.
        /// </summary>
        private float mPerformanceModifier;

        /// <summary>
        /// Incremented by PerformTone when preparation reaches 100, and read by
        /// MetricConcertsPerformed through its backing field.
        /// </summary>
        public int ConcertsPerformed
        {
            get { return mConcertsPerformed; }
            set { mConcertsPerformed = value; }
        }

        /// <summary>
        /// Parameterless constructor; it leaves all state at defaults.
        /// </summary>
        public Music()
        { }

        /// <summary>
        /// Builds the career from its data row and its level and event tables, all handled by the
        /// base class.
        /// </summary>
        public Music(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        /// <summary>
        /// Music Career level at which the sim can be worshipped by other
        /// Sims in the Rock branch.
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim can be worshipped by other Sims in the Rock branch.")]
        private static int kRockWorshipInteractionLevel=8;
        /// <summary>
        /// Read-only view of the Rock threshold, which this class also uses for celebrity status
        /// and autographs.
        /// </summary>
        public static int RockWorshipInteractionLevel
        {
            get { return kRockWorshipInteractionLevel; }
        }

        /// <summary>
        /// Music Career level at which the sim can be worshipped by other
        /// Sims in the Symphonic branch.
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim can be worshipped by other Sims in the Symphonic branch.")]
        private static int kSymphonicWorshipInteractionLevel = 9;
        /// <summary>
        /// Read-only view of the Symphonic threshold, used the same way as the Rock one.
        /// </summary>
        public static int SymphonicWorshipInteractionLevel
        {
            get { return kSymphonicWorshipInteractionLevel; }
        }

        /// <summary>
        /// What level you get the rock wave and idles
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim gets the rock wave and idle (only for Electric Rock branch).")]
        private static int kRockIdleLevel = 7;

        /// <summary>
        /// What level you get to call a limo whenever you travel instead of just a taxi
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim gets a limo instead of a taxi.")]
        private static int kLevelForLimo = 10;

        /// <summary>
        /// What level you get a tour bus whenever you travel instead of just a taxi
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim gets a tour bus instead of a taxi.")]
        private static int kLevelForTourBus = 6;

        /// <summary>
        /// What level you get free interactions with theatre plays
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level in the Symphonic branch in which the Sim gets to go to shows at the theater for free.")]
        private static int kFreeTheatreShowLevel = 8;
        /// <summary>
        /// Exposed for use outside this class; the field's own comment ties it to the Symphonic
        /// branch.
        /// </summary>
        public static int FreeTheatreShowLevel
        {
            get { return kFreeTheatreShowLevel; }
        }

        /// <summary>
        /// This is the music career level at which the guitar grants a bonus
        /// to anyone who watches the Sim play.
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level in either branch at which the Sim gets a bonus added to playing the guitar, making listeners always react positively and have fun.")]
        private static int kGuitarBonusLevel = 6;
        public static int GuitarBonusLevel
        {
            get { return kGuitarBonusLevel; }
        }

        /// <summary>
        /// This is the fun multiplier applied when listeners watch the sim who
        /// is playing the guitar.
        /// </summary>
        [Tunable, TunableComment("Range:  Multiplier above 1.0f.  Description:  When a sim has a guitar bonus due to music career level, this is the fun multiplier applies to Sims watching the guitar player.")]
        private static float kGuitarBonusFunMultiplier = 2.0f;
        public static float GuitarBonusFunMultiplier
        {
            get { return kGuitarBonusFunMultiplier; }
        }

        /// <summary>
        /// This is a multiplier on the advertised autonomy of the sim performing in the guitar.
        /// </summary>
        [Tunable, TunableComment("Range:  Autonomy multiplier.  Description:  Sims in the music career playing guitar above level 6 have an increased advertisement for other Sims to do the 'Watch' interaction.")]
        private static float kGuitarAutonomyBonusMultiplier = 5.0f;
        public static float GuitarAutonomyBonusMultiplier
        {
            get { return kGuitarAutonomyBonusMultiplier; }
        }

        /// <summary>
        /// This is the level at which the sim will get paid for the concerts the
        /// Sim performs.
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which Sims get paid for performing concerts.")]
        private static int kLevelToGetPaidForConcerts = 10;
        public static int LevelToGetPaidForConcerts
        {
            get { return kLevelToGetPaidForConcerts; }
        }

        /// <summary>
        /// Used only by CanGiveAutograph, for autograph types other than GiveAutograph, in either
        /// branch.
        /// </summary>
        [Tunable, TunableComment("Range:  Career level.  Description:  Career level at which the Sim can hold an autograph session.")]
        private static int kHoldAutographSessionLevel = 10;

        public override bool ShowRockStarUI
        {
            get
            {
                // Level 10 here is a literal, not one of the tunables, so retuning kLevelForLimo
                // or the other levels does not move this check.
                if (CareerLevel == 10 && CurLevel.BranchName == "ElectricRock")
                {
                    return true;
                }
                return base.ShowRockStarUI;
            }
        }

        public override bool IsMissingWork()
        {
            // A top-level ElectricRock Sim is never counted as missing work; every other level and
            // branch uses the base rule.
            if (CareerLevel == 10 && CurLevel.BranchName == "ElectricRock")
            {
                return false;
            }
            return base.IsMissingWork();
        }

        public override string GetHoursUntilWorkString()
        {
            // Matches the exemption above: the hours-until-work text is blank for top-level
            // ElectricRock.
            if (CareerLevel == 10 && CurLevel.BranchName == "ElectricRock")
            {
                return "";
            }
            return base.GetHoursUntilWorkString();
        }

        protected override void SetLevel(CareerLevel level)
        {
            // Base runs first so the new level is in place before the perk checks and the
            // celebrity update below.
            base.SetLevel(level);

            // The CreatedSim null check skips the topic when the Sim has no in-world object; the
            // hidden trait below needs only the description, so it is added either way.
            if (level.BranchName == "ElectricRock" && level.Level >= kRockWorshipInteractionLevel && OwnerDescription.CreatedSim != null)
            {                
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Music");                
            }

            if (level.BranchName == "ElectricRock" && level.Level >= kRockIdleLevel)
            {
                // Rock idles come from a hidden Rocker trait granted at level 7 or higher in
                // ElectricRock. Nothing in this method removes it.
                OwnerDescription.TraitManager.AddHiddenElement(TraitNames.Rocker);
            }

            if (level.BranchName == "Symphonic" && level.Level >= kSymphonicWorshipInteractionLevel && OwnerDescription.CreatedSim != null)
            {
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Music");
            }

            // Runs after the level change on every SetLevel, so celebrity status follows
            // IsCelebrity's new answer.
            if (OwnerDescription.CreatedSim != null)
            {
                OwnerDescription.CreatedSim.UpdateCelebrity();
            }
        }

        public override bool IsCelebrity
        {
            get
            {
                // Any branch other than the two named ones, or no level at all, is never a
                // celebrity.
                if (CurLevel == null || (CurLevel.BranchName != "ElectricRock" && CurLevel.BranchName != "Symphonic"))
                {
                    return false;
                }
                // Example: ElectricRock level 8 meets its threshold of 8 and returns true, while
                // Symphonic level 8 is below its 9 and returns false.
                int levelForCelebrity = (CurLevel.BranchName == "ElectricRock") ? kRockWorshipInteractionLevel : kSymphonicWorshipInteractionLevel;
                return CurLevel.Level >= levelForCelebrity;
            }
        }

        public override bool CanGiveAutograph(AutographType autographType)
        {
            if (CurLevel == null || (CurLevel.BranchName != "ElectricRock" && CurLevel.BranchName != "Symphonic"))
            {
                return false;
            }

            // The starting 10 is always overwritten by one of the two branches below.
            int levelForCelebrity = 10;
            // A plain GiveAutograph uses the branch's celebrity level. Any other type, such as
            // holding a session, needs kHoldAutographSessionLevel. So a Rock level 8 Sim can sign
            // autographs but cannot hold a session until level 10.
            if (autographType == AutographType.GiveAutograph)
            {
                levelForCelebrity = (CurLevel.BranchName == "ElectricRock") ? kRockWorshipInteractionLevel : kSymphonicWorshipInteractionLevel;
            }
            else
            {
                levelForCelebrity = kHoldAutographSessionLevel;
            }

            return CurLevel.Level >= levelForCelebrity;
        }

        public override void StartWorking()
        {
            // Reset every shift so a Sim who stopped being Rebellious does not carry an old bonus;
            // a Sim without the trait then subtracts 0 at FinishWorking.
            mPerformanceModifier = 0f;
            if (OwnerDescription.TraitManager.HasElement(TraitNames.Rebellious))
            {
                mPerformanceModifier = TraitTuning.RebelliousSimPerformanceBonus;
                // Added before base.StartWorking, so the base shift logic sees the raised hourly
                // bonus from the start.
                this.PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        public override void FinishWorking()
        {
            // Undoes exactly what StartWorking added, keeping PerformanceBonusPerHour balanced
            // across shifts. It relies on StartWorking having run first in the same shift.
            this.PerformanceBonusPerHour -= mPerformanceModifier;

            base.FinishWorking();
        }

        public override Car GetCareerCar()
        {
            Car tmpCar = null;
            if (CurLevel != null)
            {
                // The limo check ignores branch, so either branch at level 10 or higher gets a
                // limo, chosen pink or blue by the owner's sex.
                if (CurLevel.Level >= kLevelForLimo)
                {
                    if (OwnerDescription.IsFemale)
                    {
                        tmpCar = GlobalFunctions.CreateObjectOutOfWorld("CarLimoPink") as Car;
                    }
                    else
                    {
                        tmpCar = GlobalFunctions.CreateObjectOutOfWorld("CarLimoBlue") as Car;
                    }
                }
                else if (CurLevel.BranchName == "ElectricRock" && CurLevel.Level >= kLevelForTourBus)
                {
                    tmpCar = GlobalFunctions.CreateObjectOutOfWorld("CarBusSchoolRock") as Car;
                }

                // The cast with as yields null if the created object is not a Car. Marking it
                // DestroyOnRelease means the vehicle is removed once released.
                if (tmpCar != null)
                {
                    tmpCar.DestroyOnRelease = true;
                }
            }

            // Null means this career supplies no special vehicle.
            return tmpCar;
        }

        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Only the concert count is written here. Preparation progress and the shift modifier
            // are not part of this stream.
            writer.WriteInt32(kHashConcertsPerformed, mConcertsPerformed);
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            // Missing data reads as 0 concerts through the supplied default.
            reader.ReadInt32(kHashConcertsPerformed, out mConcertsPerformed, 0);
            return true;
        }

        /// <summary>
        /// Replaces the coworker-meeting tone with a band version for non-Symphonic levels.
        /// </summary>
        public class MeetBandTone : MeetCoworkersTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                /// <summary>
                /// Each definition creates its own tone subclass, so the branch filter in
                /// ShouldAddTone applies.
                /// </summary>
                protected override CareerTone CreateToneOverride()
                {
                    return new MeetBandTone();
                }
            }

            /// <summary>
            /// This tone social will be hidden if the level being checked is from the
            /// symphonic branch.  Only Electric Rock people can see it.
            /// </summary>
            public override bool ShouldAddTone(Career career)
            {
                // Any branch that is not "Symphonic" gets this tone, not only ElectricRock;
                // MeetSymphonyTone covers the opposite case, so exactly one of the two passes.
                return (career.CurLevel.BranchName != "Symphonic");
            }
        }

        /// <summary>
        /// This tone social will be hidden if the level being checked is from the
        /// symphonic branch.  Only Electric Rock people can see it.
        /// </summary>
        public class ChillWithBandTone : HangWithCoworkersTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                protected override CareerTone CreateToneOverride()
                {
                    return new ChillWithBandTone();
                }
            }

            public override bool ShouldAddTone(Career career)
            {
                // Complement of SocializeWithSymphonyTone, which accepts only "Symphonic".
                return (career.CurLevel.BranchName != "Symphonic");
            }
        }

        /// <summary>
        /// Symphonic counterpart of MeetBandTone; the two branch tests are exact opposites.
        /// </summary>
        public class MeetSymphonyTone : MeetCoworkersTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                protected override CareerTone CreateToneOverride()
                {
                    return new MeetSymphonyTone();
                }
            }

            public override bool ShouldAddTone(Career career)
            {
                // Exact string match, so only the "Symphonic" branch passes.
                return (career.CurLevel.BranchName == "Symphonic");
            }
        }

        /// <summary>
        /// Symphonic counterpart of ChillWithBandTone.
        /// </summary>
        public class SocializeWithSymphonyTone : HangWithCoworkersTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                protected override CareerTone CreateToneOverride()
                {
                    return new SocializeWithSymphonyTone();
                }
            }

            public override bool ShouldAddTone(Career career)
            {
                return (career.CurLevel.BranchName == "Symphonic");
            }
        }

        /// <summary>
        /// Work tone that trades performance for guitar and logic skill gain while active, in every
        /// branch.
        /// </summary>
        public class StudyMusicTheoryTone : CareerTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                protected override CareerTone CreateToneOverride()
                {
                    return new StudyMusicTheoryTone();
                }
            }

            /// <summary>
            /// Negative, so while the tone runs, performance per hour drops by 2 at the default
            /// tuning.
            /// </summary>
            [Tunable, TunableComment("Performance Modifier for Study Music Theory tone.")]
            private static float kPerformanceModifier = -2.0f;

            [Tunable, TunableComment("Guitar Skill gain rate for Study Music Theory tone.")]
            private static float kGuitarSkillGainRate = 1;

            [Tunable, TunableComment("Logic Skill gain rate for Study Music Theory tone.")]
            private static float kLogicSkillGainRate = 1;

            /// <summary>
            /// Starts both skill gains and the penalty together; EndCareerTone must mirror each
            /// call with the same values.
            /// </summary>
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Guitar, kGuitarSkillGainRate, true);
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Logic, kLogicSkillGainRate, true);
                Career.PerformanceBonusPerHour += kPerformanceModifier;
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                // Stops gain with the same rates passed at start, and subtracting the negative
                // modifier restores the hourly bonus.
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Guitar, kGuitarSkillGainRate);
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Logic, kLogicSkillGainRate);
                Career.PerformanceBonusPerHour -= kPerformanceModifier;
            }

            /// <summary>
            /// Overridden as empty; all of this tone's effects come from Begin and EndCareerTone.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {

            }

            /// <summary>
            /// Offered at every level and branch.
            /// </summary>
            public override bool ShouldAddTone(Career career)
            {
                return true;
            }
        }

        /// <summary>
        /// Progress-bar tone that fills mPreparationForConcert and turns each full bar into one
        /// performed concert.
        /// </summary>
        public class PerformTone : CareerTone
        {
            private const string sLocalizationKey = "Gameplay/Careers/Music/PerformTone";

            public class Definition : CareerToneDefinition
            {
                public Definition(string name) :
                    base(name)
                { }

                protected override CareerTone CreateToneOverride()
                {
                    return new PerformTone();
                }
            }

            /// <summary>
            /// The /60 in OnTimePassed turns this per-hour rate into a per-minute one.
            /// </summary>
            [Tunable, TunableComment("Range: Value per sim hour.  Description:  Maximum preparation is 100.  Minimum is 0.  This is the amount of 'preparation' a Sim gets when using the 'Prepare for Concert' tone at the Theatre.")]
            private static float kPrepareForConcertPerSimHour = 20.0f;

            /// <summary>
            /// Prefixes the name with the tone's key path and a colon before localizing, picking
            /// the gendered form from isFemale.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Music/PerformTone:" + name, parameters);
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                Music Career = this.Career as Music;
                if (Career != null && Career.CurLevel != null)
                {
                    // Example: with deltaTime 30 and the default 20 per hour, 30 * 20 / 60 adds
                    // 10. Filling 0 to 100 takes 5 sim hours.
                    Career.mPreparationForConcert += (deltaTime * kPrepareForConcertPerSimHour / 60.0f);
                }

                // Any overshoot past 100 is dropped, because the value resets to 0, not to the
                // remainder.
                if (Career.mPreparationForConcert >= 100)
                {
                    Career.mPreparationForConcert = 0;
                    ++Career.ConcertsPerformed;

                    // The owner description is passed as a localization parameter for the
                    // notification text.
                    Career.ShowOccupationTNS(LocalizeString(interactionInstance.InstanceActor.IsFemale, "ConcertPerformed", Career.OwnerDescription));
                }

                // Sent every tick, whether or not a concert completed, so the progress display
                // stays current.
                this.OnProgressChanged(this);
            }

            public override bool ShouldAddTone(Career Career)
            {
                // Offered only when the current level's metrics include the concerts metric, so
                // the tone appears just where concerts count toward performance.
                foreach (PerfMetric metric in Career.CurLevel.Metrics)
                {
                    if (metric is Music.MetricConcertsPerformed)
                    {
                        return true;
                    }
                }
                return false;
            }

            public override bool IsProgressTone
            {
                get
                {
                    return true;
                }
            }

            public override float Progress
            {
                get
                {
                    Music Career = this.Career as Music;
                    if (Career != null && Career.CurLevel != null)
                    {
                        // Raw preparation value on the 0 to 100 scale, returned as-is.
                        return Career.mPreparationForConcert;
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Performance metric whose value is the career's concert count.
        /// </summary>
        public class MetricConcertsPerformed : PerfMetric
        {
            public MetricConcertsPerformed(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            { }

            protected override float FindMetricValue(Career career)
            {
                // Reads the private field directly as a nested class. The int count is returned as
                // a float metric value.
                Music myCareer = career as Music;
                return myCareer.mConcertsPerformed;
            }

            #region Public Methods

            /// <summary>
            /// Title and description are fixed localized strings; the career argument is not used.
            /// </summary>
            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleConcertsPerformed");
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionConcertsPerformed");
            }
            #endregion
        }
    }
}
