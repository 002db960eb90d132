/*
 * Tracks one AgingState per SimDescription in a singleton AgingManager. A repeating alarm advances
 * every tracked state by one Sim day's worth of aging years and decides when each Sim must age up
 * or, as an elder, die. Create builds the instance and Start must follow it: Start attaches the
 * AgingQueue, adds the day alarm and loads the lifespan options, turning stage lengths stored in
 * Sim days into aging years at the chosen days-per-year rate. Each day, DayPassedCallback compares
 * elapsed years with the stage length (scaled by occult and trait multipliers), or rolls the elder
 * death chance. It then schedules message and without-cake alarms and collects young adults who
 * are due to graduate. Those alarms lead to AgeTransitionWithoutCake, which runs AgeUp or ends an
 * elder's life, and AssignNewTraitsAfterAgeUp then picks or offers a trait, while un-instantiated
 * vacation-world Sims are aged directly on their MiniSimDescription data.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Holds two kinds of stage length: human lengths live in static fields shared across
    /// instances, while pet lengths are per-instance fields. GetAgingStageLength falls back to the
    /// tunable defaults when no singleton exists. Every stored length is in aging years, and
    /// SimDaysPerAgingYear converts between those years and Sim days.
    /// </summary>
    public class AgingManager
    {
        /// <summary>
        /// A negative number of years lies outside the range a real elapsed count takes, so callers
        /// can tell an unset value apart from zero.
        /// </summary>
        public const float kUndefinedAgingYearsSinceLastAgeTransition = -1f;

        #region Global config options
        /// <summary>
        /// The constructor reads this value, but Start overwrites Enabled from the EnableAging
        /// option once it runs, so this default matters only between Create and Start.
        /// </summary>
        [Tunable, TunableComment("Range: True or False.  Description: whether aging is enabled by default in new worlds.")]
        static bool kAgingEnabledByDefault = true;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to one.  Description: minimum number of Sim days that make up each year of aging.")]
        static float kMinimumSimDaysPerAgingYear = 1.0f;

        /// <summary>
        /// The constructor assigns this rate, and GetSimDaysPerAgingYear returns it for any span
        /// level outside 0 to 4, so an unexpected option value ages Sims at this rate.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: default number of Sim days that make up each year of aging.")]
        static float kDefaultSimDaysPerAgingYear = 2.0f;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kDefaultSimDaysPerAgingYear.  Description: maximum number of Sim days that make up each year of aging.")]
        static float kMaximumSimDaysPerAgingYear = 100.0f;

        /// <summary>
        /// The five lifespan settings map span levels 0 to 4 (Short, Medium, Normal, Long, Epic) to
        /// Sim days per aging year in GetSimDaysPerAgingYear and SetSimDaysPerAgingYear. A larger
        /// value stretches every stage: for example, a 14-year child stage lasts 28 Sim days at
        /// Short and 210 at Normal.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: number of Sim days that make up each year of aging for a short lifespan.")]
        static float kShortSimDaysPerAgingYear = 2.0f;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: number of Sim days that make up each year of aging for a Medium lifespan.")]
        static float kMediumSimDaysPerAgingYear = 7.0f;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: number of Sim days that make up each year of aging for a Normal lifespan.")]
        static float kNormalSimDaysPerAgingYear = 15.0f;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: number of Sim days that make up each year of aging for a Long lifespan.")]
        static float kLongSimDaysPerAgingYear = 25.0f;

        [Tunable, TunableComment("Range: positive decimal values greater than or equal to kMinimumSimDaysPerAgingYear.  Description: number of Sim days that make up each year of aging for a Epic lifespan.")]
        static float kEpicSimDaysPerAgingYear = 75.0f;

        // How long in aging years is each stage?
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a baby.")]
        static float kAgingStageLengthBaby = 3.0f;
        /// <summary>
        /// Human stage lengths are in aging years. They seed the static m fields further down and
        /// are the fallback in GetAgingStageLengthDefault, so options loaded by Start replace the
        /// live values while these tunables stay untouched. At the Normal rate of 15 days per year,
        /// the 7-year toddler default lasts 105 Sim days.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a toddler.")]
        static float kAgingStageLengthToddler = 7.0f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a child.")]
        static float kAgingStageLengthChild = 14.0f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a teen.")]
        static float kAgingStageLengthTeen = 14.0f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a young adult.")]
        static float kAgingStageLengthYoungAdult = 14.0f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Sim is a adult.")]
        static float kAgingStageLengthAdult = 35.0f;
        /// <summary>
        /// Unlike the other stages this value is a floor, not a length. Once an elder has lived
        /// past it, old-age death is decided by the daily chance roll rather than by a length
        /// comparison, and a value of zero means there is no waiting period before the roll.
        /// </summary>
        [Tunable]
        [TunableComment("Range: non-negative decimal values.  Description: minimum number of aging years that a Sim will survive as an elder. Can be zero.")]
        static float kAgingStageLengthElderMinimum = 20.0f;

        /// <summary>
        /// Pet stages are far shorter than human ones: at the Normal rate of 15 days per year, a
        /// 0.2-year puppy stage lasts 3 Sim days and the 1-year adult stage lasts 15. Start
        /// replaces these values through SetAgingLengthFromOptions whenever the matching option is
        /// non-zero.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Dog is a puppy.")]
        static float kAgingStageLengthPuppy = 0.2f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Dog is a Adult.")]
        static float kAgingStageLengthDogAdult = 1.0f;
        [Tunable]
        [TunableComment("Range: non-negative decimal values.  Description: minimum number of aging years that a Sim will survive as an elder. Can be zero.")]
        static float kAgingStageLengthDogElderMinimum = 0.8f;

        /// <summary>
        /// Percent chances, one per lifespan setting. GetChancePerDayElderWillDie picks the entry
        /// matching the AgingInterval option and falls back to the Normal value for unknown
        /// settings. The cat and horse tables below follow the same pattern.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Short.")]
        static float kChancePerDayDogElderWillDieShort = 15.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Medium.")]
        static float kChancePerDayDogElderWillDieMedium = 12.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Normal.")]
        static float kChancePerDayDogElderWillDieNormal = 9.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Long.")]
        static float kChancePerDayDogElderWillDieLong = 6.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Epic.")]
        static float kChancePerDayDogElderWillDieEpic = 3.0f;

        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Cat is a kitten.")]
        static float kAgingStageLengthKitten = 0.2f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Cat is a Adult.")]
        static float kAgingStageLengthCatAdult = 1.0f;
        [Tunable]
        [TunableComment("Range: non-negative decimal values.  Description: minimum number of aging years that a Cat will survive as an elder. Can be zero.")]
        static float kAgingStageLengthCatElderMinimum = 0.8f;

        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Short.")]
        static float kChancePerDayCatElderWillDieShort = 15.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Medium.")]
        static float kChancePerDayCatElderWillDieMedium = 12.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Normal.")]
        static float kChancePerDayCatElderWillDieNormal = 9.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Long.")]
        static float kChancePerDayCatElderWillDieLong = 6.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Epic.")]
        static float kChancePerDayCatElderWillDieEpic = 3.0f;

        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Horse is a foal.")]
        static float kAgingStageLengthFoal = 0.2f;
        [Tunable]
        [TunableComment("Range: positive decimal values.  Description: number of aging years that a Horse is a Adult.")]
        static float kAgingStageLengthHorseAdult = 1.0f;
        [Tunable]
        [TunableComment("Range: non-negative decimal values.  Description: minimum number of aging years that a Horse will survive as an elder. Can be zero.")]
        static float kAgingStageLengthHorseElderMinimum = 0.8f;

        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Short.")]
        static float kChancePerDayHorseElderWillDieShort = 15.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Medium.")]
        static float kChancePerDayHorseElderWillDieMedium = 12.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Normal.")]
        static float kChancePerDayHorseElderWillDieNormal = 9.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Long.")]
        static float kChancePerDayHorseElderWillDieLong = 6.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Epic.")]
        static float kChancePerDayHorseElderWillDieEpic = 3.0f;

        /// <summary>
        /// Lower bound, in Sim days, for the stage-length options read by Start. Human options
        /// below it are always raised, but pet options are raised only when they are non-zero,
        /// because a pet value of zero selects the tunable default instead.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive ints.  Description: Minimum number of days for each aging stage length. Used to be 1, is now 2.")]
        public static uint kMinAgingDays = 2;

        /// <summary>
        /// This is the human and default-species table for GetChancePerDayElderWillDie.
        /// GetAverageSimLifespanInDays also reads it through that method when it estimates how long
        /// an elder survives.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Short.")]
        static float kChancePerDayElderWillDieShort = 15.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Medium.")]
        static float kChancePerDayElderWillDieMedium = 12.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Normal.")]
        static float kChancePerDayElderWillDieNormal = 9.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Long.")]
        static float kChancePerDayElderWillDieLong = 6.0f;
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: chance each day that an elder sim will die if Life Span option is Epic.")]
        static float kChancePerDayElderWillDieEpic = 3.0f;

        // Elders that are marathon runners have their chance to die each day reduced
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: If an elder is a marathon runner, the chance of them dying will be multiplied by this value.")]
        static float kChanceMultiplierElderMarathonRunnerWillDie = 0.75f; // "25% less of a chance to die"

        // Elders that are frankensteins have their chance to die each day reduced
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: If a Sim is a Frankenstein (who are always elders), the chance of them dying will be multiplied by this value.")]
        static float kChanceMultiplierElderFrankensteinWillDie = 0.15f; // "85% less of a chance to die"

        /// <summary>
        /// GetStaggeredSimAge draws a random fraction from zero up to this percent divided by 100.
        /// With 40, a new child with a 14-year stage starts anywhere up to 5.6 years into it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: positive decimal percent values.  Description: the maximum percentage of an age range used to stagger Sims' ages.")]
        static float kPercentCasOffset = 40.0f;

        /// <summary>
        /// Passed to SimIsCloseToAging as a look-ahead in Sim days. A non-elder whose elapsed years
        /// plus 4 days' worth would reach the stage length gets the early birthday message alarm
        /// that day.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values.  Description: how many days before a birthday the first warning is shown to the player.")]
        static float kDaysEarlyToShowBirthdayMessage = 4.0f;
        /// <summary>
        /// Besides timing the birthday messages, DayPassedCallback uses this hour as a cutoff: when
        /// it runs later than 6.5 hours into the day, it only adds the day's aging years and
        /// returns without scheduling anything. Message alarms are set for this hour minus the
        /// current hour, for example 6.4 hours when the callback runs at hour 0.1.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values less than 24.  Description: hour of day message about birthday should be shown to the player.")]
        static float kHourToShowBirthdayMessage = 6.5f;

        /// <summary>
        /// DayPassedCallback schedules the automatic age-up 24 + (hours until wakeup) − 13 hours
        /// from now. With wakeup 7 hours away, the transition comes 18 hours later, subject to the
        /// kLatestHourToAgeWithoutCake cap.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values.  Description: how many hours before they would wake up a Sim will age transition even without cake.")]
        static float kHourToAgeWithoutCake = 13.0f;
        /// <summary>
        /// Caps the wait above at this hour minus the current hour, for example 21.9 hours when the
        /// callback runs at hour 0.1. It is the only bound that applies when the Sim is not
        /// instantiated.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values less than 24.  Description: what hour of the day is the latest an age transition may occur, regardless of wakeup time.")]
        static float kLatestHourToAgeWithoutCake = 22.0f;

        [Tunable, TunableComment("Parameters for the camera when it zooms in on the Sim aging up.")]
        static Sims3.Gameplay.Core.Camera.LerpParams kAgeUpCameraLerp = new Sims3.Gameplay.Core.Camera.LerpParams(1.0f, 6.0f, -45.0f);

        [Tunable, TunableComment("Whether to show a message when the camera lerps to the Sim aging up.")]
        static bool kAgeUpCameraLerpShowMessage = true;

        [Tunable, TunableComment("Parameters for the broadcaster that gets nearby Sims to cheer on a Sim aging up without a cake.")]
        static ReactionBroadcasterParams kCheerForBirthdayBroadcasterParams = new ReactionBroadcasterParams();

        [Tunable, TunableComment("Minimum number of minutes a Sim will cheer before aging up.  This lets Sims come over and watch, as well as gives the camera time to reach the Sim.")]
        static float kAgeUpMinimumCheerTime = 4f;

        [Tunable, TunableComment("Minimum number of minutes a pet will cheer before aging down (as a result of the Young Again Pet Potion).  This lets Sims come over and watch, as well as gives the camera time to reach the Sim.")]
        static float kPetYoungAgainMinimumCheerTime = 2f;

        [Tunable, TunableComment("Range: positive decimal values. Description: Sim minutes spent cheering the aging sim. Initial GPE default: 25.0f")]
        static float kCheerForBirthdayInteractionLength = 15.0f; // In minutes of Sim time

        [Tunable, TunableComment("Min radius around cake/aging sim for cheering the aging sim. Positive float. Initial GPE Default: 2.0f")]
        static float kCheerForBirthdayMinDistanceToCheer = 2.0f;
        [Tunable, TunableComment("Max radius around cake/aging sim for cheering the aging sim. Positive float. Constraints: Greater than the min counterpart. Initial GPE Default: 3.5f")]
        static float kCheerForBirthdayMaxDistanceToCheer = 3.5f;

        [Tunable, TunableComment("Integer number of sim minutes we wait for a sim's outfits to be built when aging up. If it fails, don't worry! They will try again later. If you change this, please test on a fast machine in a small world at speed 3.")]
        public static int kOutfitBuilderWaitMinutes = 120;

        [Tunable, TunableComment("Skills that NPCs can be given automatically when aging up.")]
        public static SkillNames[] kNPCGrantedSkills = {
            SkillNames.Charisma,
            SkillNames.Chess,
            SkillNames.Cooking,
            SkillNames.Dancing,
            SkillNames.Fishing,
            SkillNames.Foosball,
            SkillNames.Gardening,
            SkillNames.Guitar,
            SkillNames.Hacking,
            SkillNames.Handiness,
            SkillNames.Logic,
            SkillNames.Painting,
            SkillNames.VideoGame,
            SkillNames.Writing
        };

        // Teens
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kTeenNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kTeenExistingSkills = new int[0];

        // YoungAdults
        [Tunable, TunableComment("Young adults learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kYoungAdultNewSkills = new int[] { 1, 5 };
        [Tunable, TunableComment("Young adults get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kYoungAdultExistingSkills = new int[] { 1, 3, 0, 2 };

        // Adults
        [Tunable, TunableComment("Adults learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultNewSkills = new int[] { 0, 1 };
        [Tunable, TunableComment("Adults get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultExistingSkills = new int[] { 0, 3, 0, 2 };

        // Elders
        [Tunable, TunableComment("Elders learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderNewSkills = new int[0];
        [Tunable, TunableComment("Elders get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderExistingSkills = new int[] { 1, 2 };

        // Dogs
        [Tunable, TunableComment("Skills that NPCs can be given automatically when aging up.")]
        public static SkillNames[] kNPCDogGrantedSkills = new SkillNames[] { };

        // Adults
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultDogNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultDogExistingSkills = new int[0];

        // Elders
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderDogNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderDogExistingSkills = new int[0];

        // Cats
        [Tunable, TunableComment("Skills that NPCs can be given automatically when aging up.")]
        public static SkillNames[] kNPCCatGrantedSkills = new SkillNames[] { };

        // Adults
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultCatNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultCatExistingSkills = new int[0];

        // Elders
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderCatNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderCatExistingSkills = new int[0];

        // Horses
        [Tunable, TunableComment("Skills that NPCs can be given automatically when aging up.")]
        public static SkillNames[] kNPCHorseGrantedSkills = new SkillNames[] { };

        // Adults
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultHorseNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kAdultHorseExistingSkills = new int[0];

        // Elders
        [Tunable, TunableComment("Teens learn this many new skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderHorseNewSkills = new int[] { 1, 2, 0, 1 };
        [Tunable, TunableComment("Teens get these improvements to existing skills when aging up.  Syntax is {min1, max1, min2, max2, ...}")]
        public static int[] kElderHorseExistingSkills = new int[0];

        /// <summary>
        /// GetMaximumAgingStageLength applies at most one of the mummy, vampire, unicorn, pet
        /// animal-expert, genie, werewolf or fairy multipliers, tested in that order, and then
        /// applies the long-life wish multiplier on top. For example, an adult vampire with the
        /// wish gets 35 × 5 × 2 = 350 aging years.
        /// </summary>
        [Tunable, TunableComment("The multiplier applied to a mummy's remaining days for their current age.")]
        public static float kMummyLifeSpanMultiplier = 1.5f;

        [Tunable, TunableComment("The multiplier applied to a vampire's remaining days for their current age.")]
        public static float kVampireLifeSpanMultiplier = 5.0f;

        [Tunable, TunableComment("The multiplier applied to a unicorn's remaining days for their current age.")]
        public static float kUnicornLifeSpanMultiplier = 5.0f;

        [Tunable, TunableComment("The multiplier applied to pets who live with a sim has Animal Expert trait")]
        public static float kAnimalExpertLifeSpanMultiplier = 1.3f;

        [Tunable, TunableComment("The multiplier applied to a genie's adult lifespan.")]
        public static float kGenieLifeSpanMultiplier = 2.0f;

        [Tunable, TunableComment("The multiplier applied to a were wolves's adult lifespan.")]
        public static float kWerewolfLifeSpanMultiplier = 1.4f;

        [Tunable, TunableComment("The multiplier applied to a sim that wished for long life.")]
        public static float kWishLongLifeMultiplier = 2.0f;

        [Tunable, TunableComment("The multiplier applied to a Fairy's adult lifespan.")]
        public static float kFairyLifeSpanMultiplier = 5.0f;

        // Graduation
        [Tunable, TunableComment("Range: positive decimal values.  Description: how many days before a graduation the first warning is shown to the player.")]
        static float kDaysEarlyToShowGraduationMessage = 4.0f;
        [Tunable, TunableComment("Range: positive decimal values less than 24.  Description: hour of day message about graduation should be shown to the player.")]
        static float kHourToShowGraduationMessage = 6.5f;
        /// <summary>
        /// CommonDayPassedUpdates compares this value with UserDaysInCurrentAge right after
        /// incrementing the count. The comparison is an equality, so only the day on which the
        /// count reaches exactly 1 marks a young adult for graduation.
        /// </summary>
        [Tunable, TunableComment("number of days that need to pass after becoming young adult before graduation will occur")]
        static int kDaysBeforeGraduation = 1;
        /// <summary>
        /// A selectable teen within this many Sim days of aging cancels every graduation that day,
        /// because DayPassedCallback then drops the whole graduation list.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimal values.  Description: number of days within a selectable sim aging that should result in a delay in graduation ceremony")]
        static float kDaysBeforeAgingToDelayGraduation = 2.0f;

        // Negative pet traits on age up
        [Tunable, TunableComment("Range: float values [-100,100], positive floats. Description: First value: Mood threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kMoodThresholdAndWeightForNegativeAgeUp = new float[] { -50f, 1f };
        /// <summary>
        /// Each pair is {threshold, weight}. CheckForAdditionOfNegativePetTrait adds the weight
        /// whenever the motive, or the mood for the pair above, is below the threshold.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kEnergyThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kHungerThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kFunThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kHorseExerciseThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kSocialThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kDestructionThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        [Tunable, TunableComment("Range: positive floats. Description: First value: Motive threshold, Second value: weight that is added to the sum to consider if a negative trait is added.")]
        static float[] kScratchThresholdAndWeightForNegativeAgeUp = new float[] { 10f, 1f };
        /// <summary>
        /// With every weight at 1, a dog or cat needs five of its six checks below threshold. A
        /// horse needs five of six weighted points, because low hunger counts twice for horses.
        /// </summary>
        [Tunable, TunableComment("Range: positive float. Description: Value above which the sum of the weights for each motive below the tunable threshold will trigger adding a negative trait to the Cat/Dog on age up.")]
        static float kWeightedThresholdForNegativeTrait = 5f;
        #endregion


        #region START UP
        /// <summary>
        /// Prefix for every string key built by LocalizeString.
        /// </summary>
        public static readonly string sLocalizationKey = "Gameplay/ActorSystems/AgingManager";

        /// <summary>
        /// Joins the prefix and the name with a colon, so the name "AgeToTeen" becomes
        /// "Gameplay/ActorSystems/AgingManager:AgeToTeen". Gender and parameters are passed through
        /// unchanged.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Running total of aging years applied to vacation-world Sims. It starts at −1, and
        /// AgeVacationWorldSims turns it into 0 before the first addition, so −1 means no vacation
        /// aging has run yet.
        /// </summary>
        [PersistableStatic(false)]
        public static float NumberAgingYearsElapsed = -1.0f;

        #region SINGLETON AND GLOBAL CONFIG GETTERS
        /// <summary>
        /// These getters are the public read path for the private camera and cheering tunables;
        /// they return the fields as they are, with no conversion.
        /// </summary>
        public static Sims3.Gameplay.Core.Camera.LerpParams AgeUpCameraLerp {
            get { return kAgeUpCameraLerp; }
        }

        public static ReactionBroadcasterParams CheerForBirthdayBroadcasterParams {
            get { return kCheerForBirthdayBroadcasterParams; }
        }

        public static float AgeUpMinimumCheerTime {
            get { return kAgeUpMinimumCheerTime; }
        }

        public static float PetYoungAgainMinimumCheerTime {
            get { return kPetYoungAgainMinimumCheerTime; }
        }
        public static float CheerForBirthdayInteractionLength {
            get { return kCheerForBirthdayInteractionLength; }
        }
        public static float CheerForBirthdayMinDistanceToCheer {
            get { return kCheerForBirthdayMinDistanceToCheer; }
        }
        public static float CheerForBirthdayMaxDistanceToCheer {
            get { return kCheerForBirthdayMaxDistanceToCheer; }
        }
        public static bool AgeUpCameraLerpShowMessage {
            get { return kAgeUpCameraLerpShowMessage; }
        }
        #endregion

        #region static CTOR
        /// <summary>
        /// Create sets this reference, and Destroy or Dispose clears it. Static helpers such as
        /// GetAgingStageLength check it for null, while NumDaysBeforeAging uses it directly.
        /// </summary>
        private static AgingManager sSingleton;
        public static AgingManager Singleton {
            get { return sSingleton; }
        }

        /// <summary>
        /// Calling Create again while an instance exists does nothing, so the command registration
        /// in the private constructor happens once per instance.
        /// </summary>
        public static void Create() {
            if (sSingleton == null) {
                sSingleton = new AgingManager();
            }
        }

        /// <summary>
        /// Does nothing before Create. The queue must exist before Enabled is set below, because
        /// the Enabled setter only requeues or aborts work when AgingQueue is non-null.
        /// SimDaysPerAgingYear must also be read before any stage length, because
        /// SimDaysToAgingYears divides by it.
        /// </summary>
        public static void Start() {
            if (sSingleton != null) {
                if (sSingleton.AgingQueue == null) {
                    sSingleton.AgingQueue = new AgingQueue();
                    Simulator.AddObject(sSingleton.AgingQueue);
                }
                sSingleton.AgingQueue.Start();
                sSingleton.AddDayPassedAlarm();

                // If lengths are stored as 0, make them be a minimum value of kMinAgingDays. 
                // Don't have a 0 length, otherwise the child will immediately age once loaded into the world 
                // and possibly fail older-than-child assetrules.

                // universal
                string[] orderedUniversalLengths = {
	                "AgingStageLengthBaby",
	                "AgingStageLengthToddler",
	                "AgingStageLengthChild",
	                "AgingStageLengthTeen",
	                "AgingStageLengthYoungAdult",
	                "AgingStageLengthAdult",
	                "AgingStageLengthElder" };
                // Human options of 0 or 1 are raised to kMinAgingDays (2 by default) and saved
                // before the conversions below read the same options again.
                foreach (string option in orderedUniversalLengths) {
                    uint length = 0;
                    OptionsModel.GetOptionSetting(option, out length);
                    if (length < kMinAgingDays) {
                        OptionsModel.SetOptionSetting(option, kMinAgingDays);
                    }
                }

                // AgingInterval holds the span level 0 to 4; for example, 2 gives 15 days per
                // aging year through GetSimDaysPerAgingYear.
                uint val = 0;
                OptionsModel.GetOptionSetting("AgingInterval", out val);
                sSingleton.SimDaysPerAgingYear = AgingManager.GetSimDaysPerAgingYear((int)val);

                val = 0;
                OptionsModel.GetOptionSetting("EnableAging", out val);
                sSingleton.Enabled = (val != 0);

                // Each human option holds Sim days and is stored as aging years, so a baby option
                // of 30 days at 15 days per year becomes 2 years. Unlike the pet path, these
                // values are not rounded.
                val = 0;
                OptionsModel.GetOptionSetting("AgingStageLengthBaby", out val);
                sSingleton.SetAgingStageLengthBaby(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthToddler", out val);
				sSingleton.SetAgingStageLengthToddler(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthChild", out val);
				sSingleton.SetAgingStageLengthChild(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthTeen", out val);
                sSingleton.SetAgingStageLengthTeen(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthYoungAdult", out val);
                sSingleton.SetAgingStageLengthYoungAdult(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthAdult", out val);
                sSingleton.SetAgingStageLengthAdult(sSingleton.SimDaysToAgingYears(val));
                val = 0;

                OptionsModel.GetOptionSetting("AgingStageLengthElder", out val);
                sSingleton.SetAgingStageLengthElder(sSingleton.SimDaysToAgingYears(val));


                // Dog
                SetAgingLengthFromOptions("AgingStageLengthPuppy", CASAgeGenderFlags.Dog, CASAgeGenderFlags.Child, kAgingStageLengthPuppy);
                SetAgingLengthFromOptions("AgingStageLengthDogAdult", CASAgeGenderFlags.Dog, CASAgeGenderFlags.Adult, kAgingStageLengthDogAdult);
                SetAgingLengthFromOptions("AgingStageLengthDogElder", CASAgeGenderFlags.Dog, CASAgeGenderFlags.Elder, kAgingStageLengthDogElderMinimum);

                // Cat
                SetAgingLengthFromOptions("AgingStageLengthKitten", CASAgeGenderFlags.Cat, CASAgeGenderFlags.Child, kAgingStageLengthKitten);
                SetAgingLengthFromOptions("AgingStageLengthCatAdult", CASAgeGenderFlags.Cat, CASAgeGenderFlags.Adult, kAgingStageLengthCatAdult);
                SetAgingLengthFromOptions("AgingStageLengthCatElder", CASAgeGenderFlags.Cat, CASAgeGenderFlags.Elder, kAgingStageLengthCatElderMinimum);

                // Horse
                SetAgingLengthFromOptions("AgingStageLengthFoal", CASAgeGenderFlags.Horse, CASAgeGenderFlags.Child, kAgingStageLengthFoal);
                SetAgingLengthFromOptions("AgingStageLengthHorseAdult", CASAgeGenderFlags.Horse, CASAgeGenderFlags.Adult, kAgingStageLengthHorseAdult);
                SetAgingLengthFromOptions("AgingStageLengthHorseElder", CASAgeGenderFlags.Horse, CASAgeGenderFlags.Elder, kAgingStageLengthHorseElderMinimum);
            }
        }

        /// <summary>
        /// Reads a pet stage option in Sim days. A non-zero value below kMinAgingDays is raised to
        /// that minimum and written back, while a value of 0 keeps the tunable default in aging
        /// years. Any other value is converted and rounded to one decimal: for example, 4 days at
        /// 15 days per year is 0.2666 years, stored as 0.3.
        /// </summary>
        private static void SetAgingLengthFromOptions(string key, CASAgeGenderFlags species, CASAgeGenderFlags age, float defaultValue) {
            uint val = 0;
            OptionsModel.GetOptionSetting(key, out val);
            if (val > 0 && val < kMinAgingDays) {
                val = kMinAgingDays;
                OptionsModel.SetOptionSetting(key, kMinAgingDays);
            }
            float lengthYears;
            if (val <= 0) {
                lengthYears = defaultValue;
            }else {
                lengthYears = (float)Math.Round(sSingleton.SimDaysToAgingYears(val),1);
            }
            sSingleton.SetAgingStageLength(species, age, lengthYears);
        }

        /// <summary>
        /// Enabled is set to false first, so the setter can call OnAgingDisabled and abort builder
        /// tasks while the queue still exists. The queue object is then destroyed, but the day
        /// alarm stays, because only Dispose removes it.
        /// </summary>
        public static void Stop() {
            if (sSingleton != null) {
                sSingleton.Enabled = false;
                Simulator.DestroyObject(sSingleton.AgingQueue.ObjectId);
            }
        }

        /// <summary>
        /// Dispose(false) takes the full path: it disables aging, clears the tracked states and
        /// removes the day alarm before the static reference is dropped.
        /// </summary>
        public static void Destroy() {
            if (sSingleton != null) {
                sSingleton.Dispose(false);
                sSingleton = null;
            }
        }

        /// <summary>
        /// Reads as false on vacation and university worlds whatever mEnabled holds, so in those
        /// worlds DayPassedCallback runs only its graduation loop. The setter compares against
        /// mEnabled rather than the getter, so toggling in those worlds still updates the stored
        /// flag and the queue.
        /// </summary>
        public bool Enabled {
            get {
                if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld()) { return false;}

                return mEnabled;
            }
            set {
                if (mEnabled != value) {
                    mEnabled = value;
                    if (AgingQueue != null) {
                        if (mEnabled) {
                            // Only states with a pending without-cake alarm are requeued, that is,
                            // those already scheduled to age.
                            foreach (AgingState state in AgingStates) {
                                if (state.AgeTransitionWithoutCakeAlarm != AlarmHandle.kInvalidHandle) {
                                    AgingQueue.Add(state);
                                }
                            }
                        }else {
                            // Disabling stops the queue's work and cancels any in-progress Sim
                            // builder task for each state, but it leaves the states' alarms in
                            // place.
                            AgingQueue.OnAgingDisabled();
                            foreach (AgingState state in AgingStates) {
                                state.AbortSimBuilderTask();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changing the rate notifies the HUD model; assigning the same value does not. The
        /// constructor's first assignment always notifies, because the field starts at zero and the
        /// default rate is 2.
        /// </summary>
        public float SimDaysPerAgingYear {
            get { return mSimDaysPerAgingYear; }
            set {
                if (value != mSimDaysPerAgingYear) {
                    mSimDaysPerAgingYear = value;
                    (Sims3.Gameplay.UI.Responder.Instance.HudModel as HudModel).OnSimDaysPerAgingYearChanged();
                }
            }
        }

        /// <summary>
        /// Maps span levels 0 to 4 to the tunable rates. Any other level, such as −1 or 7, returns
        /// kDefaultSimDaysPerAgingYear (2).
        /// </summary>
        public static float GetSimDaysPerAgingYear(int spanLevel) {
            switch (spanLevel) {
                case 0:
                    return kShortSimDaysPerAgingYear;
                case 1:
                    return kMediumSimDaysPerAgingYear;
                case 2:
                    return kNormalSimDaysPerAgingYear;
                case 3:
                    return kLongSimDaysPerAgingYear;
                case 4:
                    return kEpicSimDaysPerAgingYear;
                default:
                    return kDefaultSimDaysPerAgingYear;
            }
        }

        /// <summary>
        /// Unlike GetSimDaysPerAgingYear, an unknown level leaves the current rate unchanged
        /// instead of falling back to the default.
        /// </summary>
        public void SetSimDaysPerAgingYear(int spanLevel) {
            switch (spanLevel) {
                case 0:
                    SimDaysPerAgingYear = kShortSimDaysPerAgingYear;
                    break;
                case 1:
                    SimDaysPerAgingYear = kMediumSimDaysPerAgingYear;
                    break;
                case 2:
                    SimDaysPerAgingYear = kNormalSimDaysPerAgingYear;
                    break;
                case 3:
                    SimDaysPerAgingYear = kLongSimDaysPerAgingYear;
                    break;
                case 4:
                    SimDaysPerAgingYear = kEpicSimDaysPerAgingYear;
                    break;
            }
        }

        /// <summary>
        /// Sums the configured human stages, so a change to any stage option moves the result. With
        /// the defaults it is 3 + 7 + 14 + 14 + 14 + 35 + 20 = 107 aging years.
        /// </summary>
        private float GetMinimumSimLifespanInYears() {
            return mAgingStageLengthBaby
                 + mAgingStageLengthToddler
                 + mAgingStageLengthChild
                 + mAgingStageLengthTeen
                 + mAgingStageLengthYoungAdult
                 + mAgingStageLengthAdult
                 + mAgingStageLengthElderMinimum;
        }

        /// <summary>
        /// Adds the minimum lifespan in days at the requested span level to an estimate of elder
        /// days before death. That estimate is the first day on which the cumulative chance of
        /// having died reaches 50%, and its daily chance comes from the current AgingInterval
        /// option rather than from spanLevel. At 9% per day the total runs 0.09, 0.172, … 0.483
        /// after 7 days and 0.530 after 8, so 8 days are added, giving 107 × 15 + 8 = 1613 at
        /// Normal. The loop needs a positive daily chance to end.
        /// </summary>
        public float GetAverageSimLifespanInDays(int spanLevel) {
            float chanceSimDiesThisDay = 0;
            int days = 0;

            // Approximate number of days spent as an elder before dying
            do {
                // The daily chance comes back as a percentage such as 9, so it is turned into a
                // fraction before it is added.
                chanceSimDiesThisDay += (GetChancePerDayElderWillDie(CASAgeGenderFlags.Human, false, false) / 100f) * (1f-chanceSimDiesThisDay);
                days++;
            } while (chanceSimDiesThisDay < 0.5f);

            return GetMinimumSimLifespanInYears()
                 * GetSimDaysPerAgingYear(spanLevel)
                 + days;
        }

        /// <summary>
        /// Rounds the estimate for display, using a step of 10 × (digit count − 2). For 1613 (four
        /// digits) the step is 20: 1613 / 20 = 80.65 rounds to 81, shown as 1620. Two-digit values
        /// produce a step of 0, which is replaced by 5, so 93 becomes 95.
        /// </summary>
        public int GetAverageSimLifespanInDaysForUI(int spanLevel) {
            float score = (int)GetAverageSimLifespanInDays(spanLevel);
            float log = (10 * ((int)Math.Log10(score) - 1));
            if (log == 0) log = 5;
            score /= log;
            score = (float)Math.Round(score);
            score = (int)score;
            score *= log;
            return (int)score;
        }

        /// <summary>
        /// Returns a percent chance from the species table row selected by the AgingInterval
        /// option, using Normal when the option is outside 0 to 4. LittleDog shares the dog row,
        /// and every other species uses the human row. Frankenstein takes precedence over marathon
        /// runner, so with both flags the result at Normal is 9 × 0.15 = 1.35, not a combined
        /// reduction.
        /// </summary>
        public float GetChancePerDayElderWillDie(CASAgeGenderFlags species, bool isMarathonRunner, bool isFrankenstein) {
            uint intervalVal = 0;
            float chanceToDie = 0f;
            OptionsModel.GetOptionSetting("AgingInterval", out intervalVal);

            switch (species) {
                case CASAgeGenderFlags.Horse:
                    switch (intervalVal) {
                        case 0:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieShort;
                            break;
                        case 1:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieMedium;
                            break;
                        case 2:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieNormal;
                            break;
                        case 3:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieLong;
                            break;
                        case 4:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieEpic;
                            break;
                        default:
                            chanceToDie = AgingManager.kChancePerDayHorseElderWillDieNormal;
                            break;
                    }
                    break;

                case CASAgeGenderFlags.Cat:
                    switch (intervalVal) {
                        case 0:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieShort;
                            break;
                        case 1:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieMedium;
                            break;
                        case 2:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieNormal;
                            break;
                        case 3:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieLong;
                            break;
                        case 4:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieEpic;
                            break;
                        default:
                            chanceToDie = AgingManager.kChancePerDayCatElderWillDieNormal;
                            break;
                    }
                    break;

                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    switch (intervalVal) {
                        case 0:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieShort;
                            break;
                        case 1:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieMedium;
                            break;
                        case 2:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieNormal;
                            break;
                        case 3:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieLong;
                            break;
                        case 4:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieEpic;
                            break;
                        default:
                            chanceToDie = AgingManager.kChancePerDayDogElderWillDieNormal;
                            break;
                    }
                    break;

                default:
                    switch (intervalVal) {
                        case 0:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieShort;
                            break;
                        case 1:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieMedium;
                            break;
                        case 2:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieNormal;
                            break;
                        case 3:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieLong;
                            break;
                        case 4:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieEpic;
                            break;
                        default:
                            chanceToDie = AgingManager.kChancePerDayElderWillDieNormal;
                            break;
                    }
                    break;
            }

            if (isFrankenstein) {
                chanceToDie *= AgingManager.kChanceMultiplierElderFrankensteinWillDie;
            }else if (isMarathonRunner) {
                chanceToDie *= AgingManager.kChanceMultiplierElderMarathonRunnerWillDie;
            }
            return chanceToDie;
        }

        /// <summary>
        /// Writes the static field, so the value is shared with every path that reads human stage
        /// lengths, including SetAgingStageLength and GetCurrentAgeInDays. The other human stage
        /// properties below follow the same pattern.
        /// </summary>
        public float AgingStageLengthBaby {
            get { return mAgingStageLengthBaby; }
            set {
                if (value != mAgingStageLengthBaby) {
                    mAgingStageLengthBaby = value;
                }
            }
        }

        /// <summary>
        /// Returns the tunable rather than the configured value, so the result stays fixed when
        /// options change.
        /// </summary>
        public float AgingStageLengthBabyDefault {
            get { return kAgingStageLengthBaby; }
        }

        /// <summary>
        /// Uses the tunable length rather than the configured one and doubles it: at Normal, 15 × 3
        /// × 2 = 90 Sim days. The other DaysIn methods and MinimumDaysInElderStage follow the same
        /// formula.
        /// </summary>
        public static float DaysInBabyStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthBaby * 2f;
        }

        public void SetAgingStageLengthBaby(float value) {
            AgingStageLengthBaby = value;
        }

        public float AgingStageLengthToddler {
            get { return mAgingStageLengthToddler; }
            set {
                if (value != mAgingStageLengthToddler) {
                    mAgingStageLengthToddler = value;
                }
            }
        }

        public float AgingStageLengthToddlerDefault {
            get { return kAgingStageLengthToddler; }
        }

        public static float DaysInToddlerStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthToddler * 2f;
        }

        public void SetAgingStageLengthToddler(float value) {
            AgingStageLengthToddler = value;
        }

        public float AgingStageLengthChild {
            get { return mAgingStageLengthChild; }
            set {
                if (value != mAgingStageLengthChild) {
                    mAgingStageLengthChild = value;
                }
            }
        }

        public float AgingStageLengthChildDefault {
            get { return kAgingStageLengthChild; }
        }

        public static float DaysInChildStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthChild * 2f;
        }

        public void SetAgingStageLengthChild(float value) {
            AgingStageLengthChild = value;
        }

        public float AgingStageLengthTeen {
            get { return mAgingStageLengthTeen; }
            set {
                if (value != mAgingStageLengthTeen) {
                    mAgingStageLengthTeen = value;
                }
            }
        }

        public float AgingStageLengthTeenDefault {
            get { return kAgingStageLengthTeen; }
        }

        public static float DaysInTeenStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthTeen * 2f;
        }

        public void SetAgingStageLengthTeen(float value) {
            AgingStageLengthTeen = value;
        }
        
        public float AgingStageLengthYoungAdult {
            get { return mAgingStageLengthYoungAdult; }
            set {
                if (value != mAgingStageLengthYoungAdult) {
                    mAgingStageLengthYoungAdult = value;
                }
            }
        }

        public float AgingStageLengthYoungAdultDefault {
            get { return kAgingStageLengthYoungAdult; }
        }

        public static float DaysInYoungAdultStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthYoungAdult * 2f;
        }

        public void SetAgingStageLengthYoungAdult(float value) {
            AgingStageLengthYoungAdult = value;
        }

        public float AgingStageLengthAdult {
            get { return mAgingStageLengthAdult; }
            set {
                if (value != mAgingStageLengthAdult) {
                    mAgingStageLengthAdult = value;
                }
            }
        }

        public float AgingStageLengthAdultDefault {
            get { return kAgingStageLengthAdult; }
        }

        public static float DaysInAdultStage(int spanLevel)
        {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthAdult * 2f;
        }

        public void SetAgingStageLengthAdult(float value) {
            AgingStageLengthAdult = value;
        }

        /// <summary>
        /// The elder property reads and writes the human elder minimum, the value
        /// GetElderMinimumAge returns for humans.
        /// </summary>
        public float AgingStageLengthElder {
            get { return mAgingStageLengthElderMinimum; }
            set {
                if (value != mAgingStageLengthElderMinimum) {
                    mAgingStageLengthElderMinimum = value;
                }
            }
        }

        public float AgingStageLengthElderDefault {
            get { return kAgingStageLengthElderMinimum; }
        }

        public static float MinimumDaysInElderStage(int spanLevel) {
            return GetSimDaysPerAgingYear(spanLevel) * kAgingStageLengthElderMinimum * 2f;
        }

        public void SetAgingStageLengthElder(float value) {
            AgingStageLengthElder = value;
        }

        #endregion
        #endregion

        #region DEBUG
        /// <summary>
        /// Shows a system notification with the Sim's age and the aging years passed in its current
        /// stage. When the description has no AgingState, it shows a "does not age" notice instead.
        /// </summary>
        public void DEBUG_ShowAgingStatus(Sim sim) {
            if (sim.SimDescription.AgingState != null) {
                string status = string.Concat(new object[] { "Sim ", sim.Name, " is ", sim.SimDescription.Age, " +", sim.SimDescription.AgingState.AgingYearsPassedSinceLastTransition, " years." });
                StyledNotification.Format format = new StyledNotification.Format(status, sim.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
                return;
            }
            string noAgingStatus = string.Concat(new object[] { "Sim ", sim.Name, " is ", sim.SimDescription.Age, ", but does not age." });
            StyledNotification.Format noAgingFormat = new StyledNotification.Format(noAgingStatus, sim.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(noAgingFormat);
        }

        /// <summary>
        /// Shows the age-transition message for the Sim at once; it does nothing for a description
        /// with no AgingState.
        /// </summary>
        public void DEBUG_ShowAgeTransitionMessage(Sim sim) {
            if (sim.SimDescription.AgingState != null) {
                sim.SimDescription.AgingState.ShowAgeTransitionMessageCallback();
            }
        }

        /// <summary>
        /// Adds the Sim's AgingState to the queue directly, without the Enabled check that
        /// StartAgingQueue makes.
        /// </summary>
        internal void DEBUG_QueueAgeAssetBuild(Sim sim) {
            AgingQueue.Add(sim.SimDescription.AgingState);
        }

        internal void DEBUG_QueueAgeAssetBuildForEveryone() {
            foreach (AgingState state in AgingStates) {
                AgingQueue.Add(state);
            }
        }

        /// <summary>
        /// 1000 years exceeds every unmultiplied stage length, so the next day pass finds the Sim
        /// old enough. An elder still faces the random death roll.
        /// </summary>
        internal void DEBUG_MakeOldEnoughToAgeTomorrow(Sim sim) {
            sim.SimDescription.AgingState.AgingYearsPassedSinceLastTransition = 1000f;
        }

        internal void DEBUG_MakeOldEnoughToAgeTomorrowEveryone() {
            foreach (AgingState state in AgingStates) {
                state.AgingYearsPassedSinceLastTransition = 1000f;
            }
        }

        /// <summary>
        /// Runs the transition for the Sim at once, with NPC age-up through an interaction
        /// disallowed.
        /// </summary>
        internal void DEBUG_PushAgeUp(Sim sim) {
            AgeTransitionWithoutCake(sim);
        }

        /// <summary>
        /// Age transitions here need a context that can yield; when called from elsewhere, the
        /// method reschedules itself through a OneShotFunction simulator object. It iterates over a
        /// copy, so changes made to AgingStates during a transition do not break the enumeration.
        /// </summary>
        internal void DEBUG_PushAgeUpEveryone() {
            if (Simulator.CheckYieldingContext(false)) {
                foreach (AgingState state in new List<AgingState>(AgingStates)) {
                    AgeTransitionWithoutCake(state, false);
                }
            }else {
                Simulator.AddObject(new OneShotFunction(DEBUG_PushAgeUpEveryone));
            }
        }

        /// <summary>
        /// A single bool parameter switches aging on or off; otherwise the first parameter is the
        /// subcommand. The if blocks are independent, but each compares the same command string, so
        /// at most one runs. "active" or no argument targets the active Sim, and "all" targets
        /// every tracked state.
        /// </summary>
        public int CommandSystemCommandHandler(object[] parameters) {
            if (parameters.Length == 1 && parameters[0] is bool) {
                Enabled = (bool)parameters[0];
                return 0;
            }
            string command;
            bool hasArgument, argumentIsNumber;
            float floatArgument;
            int intArgument;
            string stringArgument;
            CommandSystem.ParseCommandAndArgument(parameters, out command, out hasArgument, out argumentIsNumber, out floatArgument, out intArgument, out stringArgument);
            if (command == "build") {
                if (!hasArgument || stringArgument == "active") {
                    DEBUG_QueueAgeAssetBuild(Sim.ActiveActor);
                }
                if (stringArgument == "all") {
                    DEBUG_QueueAgeAssetBuildForEveryone();
                }
            }
            if (command == "older") {
                if (!hasArgument || stringArgument == "active") {
                    DEBUG_MakeOldEnoughToAgeTomorrow(Sim.ActiveActor);
                }
                if (stringArgument == "all") {
                    DEBUG_MakeOldEnoughToAgeTomorrowEveryone();
                }
            }
            if (command == "push") {
                if (!hasArgument || stringArgument == "active") {
                    DEBUG_PushAgeUp(Sim.ActiveActor);
                }
                if (stringArgument == "all") {
                    DEBUG_PushAgeUpEveryone();
                }
            }
            if (command == "rate") {
                SimDaysPerAgingYear = floatArgument;
            }
            // Runs DayPassedCallback immediately at whatever hour it is. Past
            // kHourToShowBirthdayMessage, that call only adds the day's aging years.
            if (command == "trigger") {
                if (!hasArgument || stringArgument == "year") {
                    DayPassedCallback();
                }
            }
            // Defaults to 7 days. Each day adds 1 / SimDaysPerAgingYear years to vacation-world
            // Sims, and nothing happens while aging is disabled.
            if (command == "batch") {
                if (!hasArgument) {
                    intArgument = 7;
                }
                BatchAgeVacationWorldSims(intArgument);
            }
            if (command == "elder") {
                Sim.ActiveActor.SimDescription.AgingState.ExtendElderLifeSpan(floatArgument);
            }
            return 0;
        }

        /// <summary>
        /// Sets elapsed years to a percentage of the multiplied stage length, so 50 on a child with
        /// a 14-year stage gives 7 years. A description without an AgingState is left unchanged.
        /// </summary>
        public void DEBUG_SetSimAge(SimDescription simDescription, float percentageAgeOver) {
            if (simDescription.AgingState != null) {
                float stageLength = GetMaximumAgingStageLength(simDescription);
                simDescription.AgingState.AgingYearsPassedSinceLastTransition = stageLength * (percentageAgeOver / 100f);
            }
        }
        #endregion

        /// <summary>
        /// Per-instance pet stage lengths in aging years. They start from the tunables, Start
        /// replaces them, and GetAgingStageLengthForSpecies and GetElderMinimumAge read them.
        /// </summary>
        private float mAgingStageLengthPuppy = kAgingStageLengthPuppy;
        private float mAgingStageLengthDogAdult = kAgingStageLengthDogAdult;
        private float mAgingStageLengthDogElderMinimum = kAgingStageLengthDogElderMinimum;
        private float mAgingStageLengthKitten = kAgingStageLengthKitten;
        private float mAgingStageLengthCatAdult = kAgingStageLengthCatAdult;
        private float mAgingStageLengthCatElderMinimum = kAgingStageLengthCatElderMinimum;
        private float mAgingStageLengthFoal = kAgingStageLengthFoal;
        private float mAgingStageLengthHorseAdult = kAgingStageLengthHorseAdult;
        private float mAgingStageLengthHorseElderMinimum = kAgingStageLengthHorseElderMinimum;

        /// <summary>
        /// These fields are static, unlike the pet fields above, so they survive Destroy and a
        /// later Create and keep whatever Start last loaded.
        /// </summary>
        private static float mAgingStageLengthBaby = kAgingStageLengthBaby;
        private static float mAgingStageLengthToddler = kAgingStageLengthToddler;
        private static float mAgingStageLengthChild = kAgingStageLengthChild;
        private static float mAgingStageLengthTeen = kAgingStageLengthTeen;
        private static float mAgingStageLengthYoungAdult = kAgingStageLengthYoungAdult;
        private static float mAgingStageLengthAdult = kAgingStageLengthAdult;
        private static float mAgingStageLengthElderMinimum = kAgingStageLengthElderMinimum;

        /// <summary>
        /// Repeating day alarm that Start adds and Dispose removes; it stays kInvalidHandle until
        /// Start runs.
        /// </summary>
        private AlarmHandle DayPassedAlarm;
        private bool mEnabled;
        private float mSimDaysPerAgingYear;

        /// <summary>
        /// The constructor is private so that construction goes through Create. It sets Enabled
        /// while AgingQueue is still null, so only the flag changes, and it registers the "aging"
        /// console command with CommandSystemCommandHandler.
        /// </summary>
        private AgingManager() {
            DayPassedAlarm = AlarmHandle.kInvalidHandle;
            AgingStates = new List<AgingState>();
            SimDaysPerAgingYear = kDefaultSimDaysPerAgingYear;
            Enabled = kAgingEnabledByDefault;
            CommandSystem.RegisterCommand("aging", "Aging: true/false, build, older, push, rate, trigger, batch, elder", new CommandHandler(CommandSystemCommandHandler), true);
        }

        #region ALARMS

        // Aging is measured in days, so the day-passed callback runs once every Sim day.
        private void AddDayPassedAlarm() {
            // First fires at 24.1 minus the current hour, about six minutes past the next midnight
            // (for example, 13.6 hours from hour 10.5), then every Sim day. NeverPersisted keeps
            // the alarm out of saves, so it exists only after Start has added it in the current
            // session.
            DayPassedAlarm = AlarmManager.Global.AddAlarmRepeating(24.1f - SimClock.HoursPassedOfDay, TimeUnit.Hours,
                DayPassedCallback, 1.0f, TimeUnit.Days,
                "AgingManager.DayPassed", AlarmType.NeverPersisted, null);
        }
        #endregion

        #region DISPOSE
        /// <summary>
        /// Removes the day alarm and clears the singleton in both paths. From the finalizer
        /// (fromDtor true) it skips the Enabled setter and the list, which touch other managed
        /// objects. Otherwise it disables aging, empties AgingStates and suppresses finalization so
        /// the cleanup does not run twice.
        /// </summary>
        private void Dispose(bool fromDtor) {
            AlarmManager.Global.RemoveAlarm(DayPassedAlarm);

            if (sSingleton == this) {
                sSingleton = null;
            }

            if (!fromDtor) {
                Enabled = false;
                AgingStates.Clear();
                GC.SuppressFinalize(this);
            }
        }

        ~AgingManager() {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Every tracked state, one per SimDescription, kept free of repeated entries by
        /// AddSimDescription. The queue is created in Start.
        /// </summary>
        private List<AgingState> AgingStates;
        private AgingQueue AgingQueue;

        /// <summary>
        /// Audits the AgingStates list, only adding the indicated SimDescription if it isn’t already there.
        /// Returns the AgingState that was added.  Sets sim description’s aging field to the AgingState returned.
        /// </summary>
        public AgingState AddSimDescription(SimDescription simDescription) {
            // Compares by reference, so a description whose AgingState is already listed gets that
            // same object back unchanged.
            foreach (AgingState state in AgingStates) {
                if (state == simDescription.AgingState) {
                    return state;
                }
            }
            // Reuses an AgingState the description already carries, or creates a new one, then
            // links it back to the description so both sides point at the same object.
            AgingState agingState = simDescription.AgingState ?? new AgingState(simDescription);
            AgingStates.Add(agingState);
            simDescription.AgingState = agingState;
            return agingState;
        }

        /// <summary>
        /// If our sim description has an AgingState in our AgingStates list, remove it.
        /// </summary>
        public void RemoveSimDescription(SimDescription simDescription) {
            // Null descriptions and descriptions without an AgingState are ignored. Only the first
            // matching entry is removed, and its age-transition alarms are cancelled.
            if (simDescription == null) { return; }
            AgingState state = simDescription.AgingState;
            if (state == null) { return; }

            for (int i = 0; i < AgingStates.Count; i++) {
                if (AgingStates[i] == state) {
                    AgingStates.RemoveAt(i);
                    CancelAgingAlarmsForSim(state);
                    return;
                }
            }
        }

        /// <summary>
        /// Entry point for a Sim; NPCs are not allowed to age through an interaction on this path.
        /// </summary>
        public void AgeTransitionWithoutCake(Sim sim) {
            AgeTransitionWithoutCake(sim.SimDescription.AgingState, false);
        }

        /// <summary>
        /// Returns a random number of aging years from zero up to kPercentCasOffset percent of the
        /// configured stage length, so at most 0.4 × 35 = 14 years into the human adult stage.
        /// </summary>
        public static float GetStaggeredSimAge(CASAgeGenderFlags species, CASAgeGenderFlags age) {
            float randomPercentage = RandomUtil.GetFloat(kPercentCasOffset / 100f);
            return randomPercentage * GetAgingStageLength(species, age);
        }

        /// <summary>
        /// Current age of this SimDescription in Sim Days
        /// </summary>
        public float GetCurrentAgeInDays(SimDescription description) {
            // Sums the configured lengths of every completed stage, adds the years spent in the
            // current stage, then converts to Sim days; occult and trait multipliers are ignored.
            // A human teen 5 years in is 3 + 7 + 14 + 5 = 29 years, or 435 Sim days at 15 days per
            // year.
            float current = 0f;

            bool isHuman = description.IsHuman;
            CASAgeGenderFlags species = description.Species;

            if (isHuman) {
                if (description.ToddlerOrAbove) {
                    current += mAgingStageLengthBaby;
                }
                if (description.ChildOrAbove) {
                    current += mAgingStageLengthToddler;
                }
                if (description.TeenOrAbove) {
                    current += mAgingStageLengthChild;
                }
                if (description.YoungAdultOrAbove) {
                    current += mAgingStageLengthTeen;
                }
            }

            // Pets have only child, adult and elder stages, so once a pet is an adult its child
            // stage is the first completed stage.
            if (description.AdultOrAbove) {
                if (isHuman) {
                    current += mAgingStageLengthYoungAdult;
                }else {
                    current += GetAgingStageLength(species, CASAgeGenderFlags.Child);
                }
            }

            // The adult stage length is looked up per species, so for humans this reads the
            // configured adult length.
            if (description.Elder) {
                current += GetAgingStageLength(species, CASAgeGenderFlags.Adult);
            }

            current += description.AgingYearsSinceLastAgeTransition;
            return AgingYearsToSimDays(current);
        }

        /// <summary>
        /// Length in aging years of this SimDescription's current stage.
        /// </summary>
        public float GetCurrentAgingStageLength(SimDescription description) {
            // Includes the occult and wish multipliers, so the result can differ from
            // GetAgingStageLength for the same age.
            return GetMaximumAgingStageLength(description);
        }

        /// <summary>
        /// Converts years of aging time into Sim days.
        /// </summary>
        public float AgingYearsToSimDays(float agingYears) {
            // For example, 2 aging years at 15 days per year is 30 Sim days. SimDaysToAgingYears
            // below is the inverse and divides by the same rate.
            return agingYears * SimDaysPerAgingYear;
        }

        /// <summary>
        /// Converts Sim days into years of aging time.
        /// </summary>
        public float SimDaysToAgingYears(float simDays) {
            return simDays / SimDaysPerAgingYear;
        }

        // How many aging-years must a Sim be an "Elder" before it's eligible to die of old-age?
        public float GetElderMinimumAge(CASAgeGenderFlags species) {
            // Species without their own entry, including None and Human, use the human elder
            // minimum, and LittleDog shares the dog value.
            switch (species) {
                case CASAgeGenderFlags.Horse:
                    return mAgingStageLengthHorseElderMinimum;
                case CASAgeGenderFlags.Cat:
                    return mAgingStageLengthCatElderMinimum;
                case CASAgeGenderFlags.Dog:
                case (CASAgeGenderFlags.LittleDog):
                    return mAgingStageLengthDogElderMinimum;
                default:
                    return mAgingStageLengthElderMinimum;
            }
        }
        /// <summary>
        /// For example, a dog minimum of 0.8 years at 15 days per year is 12 Sim days.
        /// </summary>
        public float GetElderMinimumAgeInSimDays(CASAgeGenderFlags species) {
            return GetElderMinimumAge(species) * SimDaysPerAgingYear;
        }

        #region AGE UPS
        // checks for adding a new trait, and assigns one if necessary.
        public void AssignNewTraitsAfterAgeUp(SimDescription simDescription, StateMachineClient ageTransitionStateMachine) {
            // Pets are handled first, and only when they reach adult: they may get a negative
            // trait and never see a message. For humans, the new age decides which trait scores
            // are allowed and whether the player may pick. Selectable Sims get an age-up dialog. A
            // trait chosen for them is added before the reaction animation is requested on the
            // passed state machine, which may be null.
            bool gainsTrait;
            Trait trait = null;

            // this is a pet
            if (simDescription.IsPet) {
                // Age = Adult : Chance to Grant negative trait.
                if (CASAgeGenderFlags.Adult == simDescription.Age) {
                    trait = CheckForAdditionOfNegativePetTrait(simDescription);
                    if (null != trait) {
                        simDescription.TraitManager.SetSimDescription(simDescription);
                        simDescription.AddTrait(trait);
                    }
                }
                // Pets return here whether or not a trait was added, so the human dialogs and
                // reaction below never run for them.
                return;
            }

            bool negative;
            bool neutral;
            bool playerCanChoose;
            bool boardingSchoolAdd = false;
            BoardingSchool.BoardingSchoolTypes type = BoardingSchool.BoardingSchoolTypes.None;
            School.Grade grade = School.Grade.C;

            // Child: a negative trait is always possible, but a neutral or positive one only if at
            // least one toddler skill was learned. The player picks only when all three were
            // learned.
            if (CASAgeGenderFlags.Child == simDescription.Age) {
                gainsTrait = true;
                int numSkillsToBuild = 0;

                if (0 < simDescription.SkillManager.GetSkillLevel(SkillNames.LearnToTalk)) {
                    ++numSkillsToBuild;
                }

                if (0 < simDescription.SkillManager.GetSkillLevel(SkillNames.LearnToWalk)) {
                    ++numSkillsToBuild;
                }

                if (0 < simDescription.SkillManager.GetSkillLevel(SkillNames.PottyTrain)) {
                    ++numSkillsToBuild;
                }

                negative = true;
                neutral = (0 < numSkillsToBuild);
                playerCanChoose = (3 == numSkillsToBuild);
            }else if ((CASAgeGenderFlags.Teen == simDescription.Age) || (CASAgeGenderFlags.YoungAdult == simDescription.Age)) {
                gainsTrait = true;
                // A teen who graduated elementary boarding school, or a young adult who graduated
                // high boarding school, gets a trait from that school instead of a grade-based
                // one. Only non-negative scores are allowed, and there is no picker.
                if (simDescription.BoardingSchool != null && ((simDescription.Age == CASAgeGenderFlags.Teen && simDescription.BoardingSchool.GraduatedElementary != BoardingSchool.BoardingSchoolTypes.None) ||
                                                              (simDescription.Age == CASAgeGenderFlags.YoungAdult && simDescription.BoardingSchool.GraduatedHigh != BoardingSchool.BoardingSchoolTypes.None))) {
                    boardingSchoolAdd = true;
                    neutral = true;
                    negative = false;
                    playerCanChoose = false;
                    type = (simDescription.Teen) ? simDescription.BoardingSchool.GraduatedElementary
                                                 : simDescription.BoardingSchool.GraduatedHigh;
                }else {
                    // Without a school career the grade stays C, which falls into the default case
                    // below.
                    if (null != simDescription.CareerManager && null != simDescription.CareerManager.School) {
                        School school = simDescription.CareerManager.School;
                        grade = school.CurrentGrade();
                    }
                    // sims who have learned to drive get one grade better
                    if (grade != School.Grade.A && Sims3.Gameplay.Skills.LearnToDriveSkill.SimHasLearnedToDrive(simDescription)) {
                        // An A is excluded from the improvement, so a B driver is treated as an A.
                        grade--;
                    }

                    // Grade table: A allows every score and the picker; B allows only non-negative
                    // scores; F allows only negative ones; every other grade allows any score
                    // without the picker.
                    switch (grade) {
                        case School.Grade.A:
                            negative = true;
                            neutral = true;
                            playerCanChoose = true;
                            break;

                        case School.Grade.B:
                            negative = false;
                            neutral = true;
                            playerCanChoose = false;
                            break;

                        case School.Grade.F:
                            negative = true;
                            neutral = false;
                            playerCanChoose = false;
                            break;

                        default:
                            negative = true;
                            neutral = true;
                            playerCanChoose = false;
                            break;
                    }
                }
            }else {
                // Any other age gains no trait on this path, though a selectable Sim still gets
                // the plain age-up message below.
                gainsTrait = false;
                negative = false;
                neutral = false;
                playerCanChoose = false;
            }

            // Only Sims with an instantiated, selectable body get dialog text. For others,
            // agingText stays null, so every ShowAgeUpMessageDialog call does nothing.
            bool isSelectable = (simDescription.CreatedSim != null) && simDescription.CreatedSim.IsSelectable;

            string agingText = null;
            string agingTraitText = null;
            if (isSelectable) {
                // The key uses the new age's enum name, as in "AgeToTeen".
                string key = "AgeTo" + simDescription.Age;
                agingText = LocalizeString(simDescription.IsFemale, key, simDescription.CreatedSim);
            }

            // can they gain a trait?
            if (!gainsTrait) {
                if (isSelectable) {
                    ShowAgeUpMessageDialog(simDescription, agingText, agingTraitText);
                }
                return;
            }

            // Non-selectable Sims never choose. Neither do teens or young adults in the future
            // world when no school object exists.
            if (!isSelectable || (GameUtils.IsFutureWorld() && !SchoolInWorld() && ((simDescription.Age == CASAgeGenderFlags.Teen) || (simDescription.Age == CASAgeGenderFlags.YoungAdult)))) {
                playerCanChoose = false;
            }

            // The picker path sends kAgedUpWell, shows the age-up dialog first with the "may
            // choose" text, and then lets AssignNewTrait open the trait picker. Later dialogs are
            // skipped for this Sim because they require !playerCanChoose.
            if (playerCanChoose) {
                EventTracker.SendEvent(EventTypeId.kAgedUpWell, simDescription.CreatedSim);
                string key = string.Concat("MayChooseTrait", simDescription.Age);
                agingTraitText = LocalizeString(simDescription.IsFemale, key, simDescription.CreatedSim);
                ShowAgeUpMessageDialog(simDescription, agingText, agingTraitText);
            }

            // The boarding-school trait is recorded on the school data. If none is found, the
            // flags set above still let AssignNewTrait pick a non-negative trait.
            if (boardingSchoolAdd == true) {
                trait = BoardingSchool.GetRandomBoardingSchoolTrait(simDescription, type);
                if (trait != null) {
                    simDescription.BoardingSchool.AddTraitGained((TraitNames)trait.TraitGuid);
                }
            }

            // The third argument, neutral, is passed as AssignNewTrait's positive flag, which also
            // enables neutral scores there, so true allows every non-negative trait.
            if (trait == null) {
                trait = AssignNewTrait(simDescription, negative, neutral, playerCanChoose);
            }

            // When no trait is available, a selectable Sim without the picker still gets the plain
            // age-up message.
            if (trait == null) {
                if (isSelectable && !playerCanChoose) {
                    ShowAgeUpMessageDialog(simDescription, agingText, agingTraitText);
                }
                return;
            }

            // With the picker, AssignNewTrait has already added every chosen trait, so only an
            // automatically chosen trait is added here, after the trait manager is pointed at this
            // description.
            if (!playerCanChoose) {
                simDescription.TraitManager.SetSimDescription(simDescription);
                simDescription.AddTrait(trait);
            }

            // A young adult with a negative trait gets the key "BadRandomTraitYoungAdult" and the
            // "React Angry" state; neutral and positive traits both use the "Good" prefix.
            string traitName = "RandomTrait" + simDescription.Age;
            string traitReaction = "";

            // Choose text/animation based on trait just assigned
            if (trait.Score < 0) {
                traitName = "Bad" + traitName;
                traitReaction = "React Angry";
            }else if (trait.Score == 0) {
                traitName = "Good" + traitName;
                traitReaction = "React Neutral";
            }else if (trait.Score > 0) {
                traitName = "Good" + traitName;
                traitReaction = "React Happy";
            }

            // Teens and young adults in a future world with no school use one shared message key,
            // whatever the trait score.
            if (GameUtils.IsFutureWorld() && !SchoolInWorld()) {
                if ((simDescription.Age == CASAgeGenderFlags.Teen) || (simDescription.Age == CASAgeGenderFlags.YoungAdult)) {
                    traitName = "RandomTraitFuture";
                }
            }
            // The message combines the age text with the trait name in the Sim's gender.
            if (isSelectable && !playerCanChoose) {
                agingTraitText = LocalizeString(simDescription.IsFemale, traitName, new object[] { simDescription.CreatedSim, trait.TraitName(simDescription.IsFemale) });
                ShowAgeUpMessageDialog(simDescription, agingText, agingTraitText);
            }

            // Plays the angry, neutral or happy reaction chosen above on the age-transition state
            // machine when the caller supplied one.
            if (ageTransitionStateMachine != null) {
                ageTransitionStateMachine.RequestState(true, "x", traitReaction, DriverRequestFlags.UseFallbackOnInvalidState);
            }
        }

        /// <summary>
        /// Needs an instantiated Sim, because it reads live mood and motives, and returns null
        /// otherwise. It adds the weight of each reading below its threshold, and only when the sum
        /// reaches kWeightedThresholdForNegativeTrait does it draw a random negative trait. For
        /// example, a dog low on mood, energy, hunger, social, fun and destruction scores 6 ≥ 5.
        /// </summary>
        private Trait CheckForAdditionOfNegativePetTrait(SimDescription simDescription) {
            Trait trait = null;
            Sim sim = simDescription.CreatedSim;
            if (null != sim) {
                Motives motives = sim.Motives;

                float weightOfMotivesBelowThreshold = 0f;

                if (sim.MoodManager.MoodValue < AgingManager.kMoodThresholdAndWeightForNegativeAgeUp[0]) {
                    weightOfMotivesBelowThreshold += AgingManager.kMoodThresholdAndWeightForNegativeAgeUp[1];
                }

                if (motives.GetValue(CommodityKind.Energy) < AgingManager.kEnergyThresholdAndWeightForNegativeAgeUp[0]) {
                    weightOfMotivesBelowThreshold += AgingManager.kEnergyThresholdAndWeightForNegativeAgeUp[1];
                }

                // Stored because horses count low hunger a second time further down.
                bool hungerIsLowEnough = motives.GetValue(CommodityKind.Hunger) < AgingManager.kHungerThresholdAndWeightForNegativeAgeUp[0];

                if (hungerIsLowEnough) {
                    weightOfMotivesBelowThreshold += AgingManager.kHungerThresholdAndWeightForNegativeAgeUp[1];
                }

                if (motives.GetValue(CommodityKind.Social) < AgingManager.kSocialThresholdAndWeightForNegativeAgeUp[0]) {
                    weightOfMotivesBelowThreshold += AgingManager.kSocialThresholdAndWeightForNegativeAgeUp[1];
                }

                // Horses check exercise. Other pets check fun, then scratching for cats or
                // destruction for every non-cat pet.
                if (sim.IsHorse) {
                    if (motives.GetValue(CommodityKind.HorseExercise) < AgingManager.kHorseExerciseThresholdAndWeightForNegativeAgeUp[0]) {
                        weightOfMotivesBelowThreshold += AgingManager.kHorseExerciseThresholdAndWeightForNegativeAgeUp[1];
                    }
                    if (hungerIsLowEnough) {
                        weightOfMotivesBelowThreshold += AgingManager.kHungerThresholdAndWeightForNegativeAgeUp[1];
                    }
                }else {
                    if (motives.GetValue(CommodityKind.Fun) < AgingManager.kFunThresholdAndWeightForNegativeAgeUp[0]) {
                        weightOfMotivesBelowThreshold += AgingManager.kFunThresholdAndWeightForNegativeAgeUp[1];
                    }
                    if (sim.IsCat) {
                        if (motives.GetValue(CommodityKind.CatScratch) < AgingManager.kScratchThresholdAndWeightForNegativeAgeUp[0]) {
                            weightOfMotivesBelowThreshold += AgingManager.kScratchThresholdAndWeightForNegativeAgeUp[1];
                        }
                    }else {
                        if (motives.GetValue(CommodityKind.DogDestruction) < AgingManager.kDestructionThresholdAndWeightForNegativeAgeUp[0]) {
                            weightOfMotivesBelowThreshold += AgingManager.kDestructionThresholdAndWeightForNegativeAgeUp[1];
                        }
                    }
                }

                if (weightOfMotivesBelowThreshold >= AgingManager.kWeightedThresholdForNegativeTrait) {
                    trait = AssignNewTrait(simDescription, true, false, false);
                }
            }
            return trait;
        }

        /// <summary>
        /// Returns without showing anything when there is no age text. When a trait text is
        /// present, both are merged through the "AgingDialogFormat" string; otherwise the age text
        /// is shown alone.
        /// </summary>
        private static void ShowAgeUpMessageDialog(SimDescription sim, string ageToMessage, string traitMessage) {
            if (null == ageToMessage) {
                return;
            }
            string agingText = ageToMessage;
            if (null != traitMessage) {
                agingText = LocalizeString(sim.IsFemale, "AgingDialogFormat", ageToMessage, traitMessage);
            }
            SimpleMessageDialog.Show(LocalizeString(sim.IsFemale, "AgingDialogHeader"), agingText, "AgeUpDialog");
        }

        /// <summary>
        /// With the picker, every chosen trait is added here and the first one is returned. Without
        /// the picker, one random valid trait is returned but not added, so the caller adds it.
        /// Null means nothing was chosen or available.
        /// </summary>
        public static Trait AssignNewTrait(SimDescription simDescription, bool negativeTraitsAvailable, bool positiveTraitsAvailable, bool playerCanChoose) {
            Trait trait = null;
            // One flag controls both neutral and positive traits, so neutral ones are never
            // offered without positive ones.
            bool neutralTraitsAvailable = positiveTraitsAvailable;
            if (playerCanChoose) {
                // Show the player a dialog, let them pick.
                List<ulong> chosenTraitGuids = ChooseTraits(simDescription, GetValidTraits(simDescription, negativeTraitsAvailable, neutralTraitsAvailable, positiveTraitsAvailable));
                if (chosenTraitGuids != null && chosenTraitGuids.Count > 0) {
                    foreach (ulong guid in chosenTraitGuids) {
                        simDescription.AddTrait(TraitManager.GetTraitFromDictionary((TraitNames)guid));
                    }
                    trait = TraitManager.GetTraitFromDictionary((TraitNames)chosenTraitGuids[0]);
                }
            }else {
                // Choose a trait for the player.
                List<Trait> possibleTraits = GetPossibleNewTraits(simDescription, negativeTraitsAvailable, neutralTraitsAvailable, positiveTraitsAvailable);
                trait = ChooseTrait(possibleTraits, playerCanChoose);
            }
            return trait; // null implies no traits were available
        }

        /// <summary>
        /// The picker receives the Sim's current visible, non-reward, non-academic traits keyed by
        /// GUID, the candidate list and the Sim's MaxTraits. It returns the chosen GUIDs, and
        /// AssignNewTrait treats a null result as no choice.
        /// </summary>
        public static List<ulong> ChooseTraits(SimDescription simDescription, List<Trait> allTraits) {
            // Generate dictionary of GUIDs to ITraitEntryInfos from simDescription.TraitManager.List
            Dictionary<ulong, ITraitEntryInfo> sDict = new Dictionary<ulong, ITraitEntryInfo>(simDescription.TraitManager.List.Count);
            foreach (Trait trait in simDescription.TraitManager.List) {
                if (trait.IsVisible && !trait.IsReward && !simDescription.TraitManager.IsAcademicTrait(trait.Guid)) {
                    sDict.Add((ulong)trait.Guid, trait);
                }
            }

            // Generate list of ITraitEntryInfos from the trait list
            List<ITraitEntryInfo> gList = new List<ITraitEntryInfo>(allTraits.Count);
            foreach (Trait trait in allTraits) {
                gList.Add(trait);
            }

            // Show the picker dialog.
            List<ulong> traits = TraitsPickerDialog.Show(
                simDescription, simDescription.MaxTraits, sDict, gList, null, false, false, false, 0, false, 1, false, TraitSlot.kUnknown
                );
            return traits;
        }

        /// <summary>
        /// Returns null for a null or empty list, otherwise a uniformly random entry;
        /// playerCanChoose does not affect the result.
        /// </summary>
        public static Trait ChooseTrait(List<Trait> possibleTraits, bool playerCanChoose) {
            Trait trait = null;

            if (possibleTraits != null && possibleTraits.Count > 0 && trait == null) {
                trait = RandomUtil.GetRandomObjectFromList<Trait>(possibleTraits);
            }

            return trait;
        }

        /// <summary>
        /// Returns a separate list, so callers can change it without affecting the list
        /// GetValidTraits built.
        /// </summary>
        private static List<Trait> GetPossibleNewTraits(SimDescription simDescription, bool negative, bool neutral, bool positive) {
            List<Trait> possible = new List<Trait>(GetValidTraits(simDescription, negative, neutral, positive));
            return possible;
        }

        // Returns a set of all traits, both good and bad, that a sim may possibly gain.
        public static List<Trait> GetValidTraits(SimDescription sim, bool negative, bool neutral, bool positive) {
            // Get list of valid traits for this Sim
            List<Trait> validTraits = new List<Trait>();
            // Combines the Sim's age and species into the availability flags that each trait is
            // tested against.
            CASAGSAvailabilityFlags ageGenderFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(sim.Age | sim.Species);

            // A trait qualifies when it suits the age, species and occult type, is visible and not
            // academic, and its score sign is one of those allowed. Negative means a score below
            // 0, and neutral means exactly 0.
            foreach (Trait trait in TraitManager.GetDictionaryTraits) {
                // Check that in this age/species
                // Is visible (not a hidden trait)
                // Is not an academic trait
                // Is valid for the Sim's occult type
                if (trait.TraitValidForAgeSpecies(ageGenderFlags)
                    && trait.IsVisible
                    && !sim.TraitManager.IsAcademicTrait(trait.Guid)
                    && trait.TraitValidForSimOccultType(sim)) {
                    // Sim is eligible to gain it - check if it's a good or bad trait
                    if ((negative && trait.Score < 0
                            || neutral && trait.Score == 0
                            || positive && trait.Score > 0)) {
                        validTraits.Add(trait);
                    }
                }
            }

            // Special case for young and old again - don't gain old traits
            validTraits.RemoveAll(new Predicate<Trait>(sim.AgingState.IsInvalidTraitToAdd));

            // The removal above uses the Sim's AgingState, so the description must have one.
            return validTraits;
        }
        #endregion

        /// <summary>
        /// True when at least one ISchoolRabbitHole object exists in the world.
        /// </summary>
        private bool SchoolInWorld() {
            // Are there any school objects in the world
            return 0 != Queries.CountObjects<ISchoolRabbitHole>();
        }

        #region CALLBACKS
        /// <summary>
        /// Does nothing while aging is disabled or for fewer than one day. Each day is applied as a
        /// separate pass, so a description can advance more than one stage in a batch when its
        /// stages are short.
        /// </summary>
        private void BatchAgeVacationWorldSims(int daysPassed) {
            if (!Enabled || 1 > daysPassed) {
                return;
            }
            for (int i = 0; i < daysPassed; i++) {
                float agingYearsPassed = 1.0f / SimDaysPerAgingYear;
                AgeVacationWorldSims(agingYearsPassed);
            }
        }
        /// <summary>
        /// Runs once per Sim day from the day alarm, and also directly from the debug trigger. With
        /// aging enabled, it advances each valid state by one day's worth of years and sets or
        /// renews its age-transition alarms. With aging disabled, it still counts the day for
        /// graduation. Graduations collected along the way are applied at the end, unless a
        /// selectable teen close to aging cleared the list.
        /// </summary>
        private void DayPassedCallback() {
            List<AgingState> statesToGraduate = new List<AgingState>();
            // Stays true only if no graduating Sim is selectable, in which case graduations are
            // recorded without a ceremony.
            bool silentGraduation = true;
            bool noSchools = Queries.CountObjects<ISchoolRabbitHole>() == 0u;

            if (Enabled) {
                float hourOfDay = SimClock.HoursPassedOfDay;
                float agingYearsPassed = 1.0f / SimDaysPerAgingYear;

                // Late calls skip HUD updates, alarms and graduation, and they do not set
                // DayPassedSinceLastTransition; only the null check guards the increment.
                if (hourOfDay > kHourToShowBirthdayMessage) {
                    foreach (AgingState state in AgingStates) {
                        if (state != null) {
                            state.AgingYearsPassedSinceLastTransition += agingYearsPassed;
                        }
                    }
                    return;
                }

                // Vacation-world Sims age only when ProductVersion.EP1 is installed.
                if (GameUtils.IsInstalled(ProductVersion.EP1)) {
                    AgeVacationWorldSims(agingYearsPassed);
                }

                foreach (AgingState state in AgingStates) {
                    if (IsAgingStateValid(state)) {
                        state.AgingYearsPassedSinceLastTransition += agingYearsPassed;
                        state.DayPassedSinceLastTransition = true;
                        Sim sim = state.SimDescription.CreatedSim;
                        if (sim != null) {
                            HudModel hud = (HudModel)Sims3.UI.Responder.Instance.HudModel;
                            if (hud != null) {
                                hud.OnSimAgeChanged(sim.ObjectId);
                            }
                        }
                        // Runs before the alarm checks, so day counts, midlife and mood-swing
                        // updates, and graduation marking happen even for Sims skipped by the
                        // continue below.
                        CommonDayPassedUpdates(state, statesToGraduate, ref silentGraduation, noSchools);
                        // A Sim with pending age alarms keeps them if the cake-less transition is
                        // due within the next 24 hours. In that case the continue also skips the
                        // graduation-delay check at the end of the loop for that Sim. Otherwise
                        // all three alarms are removed, and the checks below may set them again.
                        if (state.AgeTransitionEarlyMessageAlarm != AlarmHandle.kInvalidHandle
                            || state.AgeTransitionWithoutCakeAlarm != AlarmHandle.kInvalidHandle
                            || state.AgeTransitionMessageAlarm != AlarmHandle.kInvalidHandle) {
                            float timeToCakeFade = AlarmManager.Global.GetTimeLeft(state.AgeTransitionWithoutCakeAlarm, TimeUnit.Hours);
                            // Making it <= 24 due to rounding error: sometimes we get 24.00001 hrs left, which breaks aging on the day of.
                            if (0f < timeToCakeFade && timeToCakeFade <= 24f) {
                                continue;
                            }
                            // Otherwise, remove age transition alarms for this sim
                            CancelAgingAlarmsForSim(state);
                        }

                        // The description owns the alarms, passed as their IAlarmOwner.
                        IAlarmOwner simDescription = state.SimDescription;
                        // For elders this test is a fresh random death roll each day, so an elder
                        // past the minimum can pass it on any day.
                        if (SimIsOldEnoughToTransition(state)) {
                            // Elders die instead of aging: a single AlwaysPersisted alarm fires
                            // the transition at a random point 12 to 24 hours later.
                            if (state.SimDescription.Age == CASAgeGenderFlags.Elder) {
                                EventTracker.SendEvent(new MiniSimDescriptionEvent(EventTypeId.kSimGettingOld, state.SimDescription));
                                // simulate cake in 12-24 hours
                                state.AgeTransitionWithoutCakeAlarm = AlarmManager.Global.AddAlarm(RandomUtil.GetFloat(12f, 24f), TimeUnit.Hours, new AlarmTimerCallback(state.AgeTransitionWithoutCakeCallback), "The Cake is a Lie and Then You Die", AlarmType.AlwaysPersisted, simDescription);
                                AlarmManager.Global.AlarmWillYield(state.AgeTransitionWithoutCakeAlarm);
                            }else {
                                // This value is a count of hours, as the alarm's TimeUnit.Hours
                                // shows: the message fires at kHourToShowBirthdayMessage, so 6.4
                                // hours after a callback at hour 0.1.
                                float daysUntil = kHourToShowBirthdayMessage - hourOfDay;
                                float daysUntilAutoAging = float.MaxValue;
                                if (sim != null) {
                                    // With wakeup 7 hours away this gives 24 + 7 − 13 = 18 hours.
                                    // With no instantiated Sim the value stays float.MaxValue, so
                                    // the cap below decides.
                                    daysUntilAutoAging = 24f + sim.HoursUntilWakeupTime - kHourToAgeWithoutCake;
                                }
                                daysUntilAutoAging = Math.Min(daysUntilAutoAging, kLatestHourToAgeWithoutCake - hourOfDay);

                                // After its first firing, the callback repeats every 15 minutes.
                                state.AgeTransitionWithoutCakeAlarm = AlarmManager.Global.AddAlarmRepeating(daysUntilAutoAging, TimeUnit.Hours, state.AgeTransitionWithoutCakeCallback,
                                    15.0f, TimeUnit.Minutes, "The Cake is a Lie",
                                    AlarmType.AlwaysPersisted, simDescription);
                                AlarmManager.Global.AlarmWillYield(state.AgeTransitionWithoutCakeAlarm);
                                // Sims enrolled in boarding school get the transition alarm but no
                                // message alarm.
                                if (!state.SimDescription.IsEnrolledInBoardingSchool()) {
                                    state.AgeTransitionMessageAlarm = AlarmManager.Global.AddAlarm(daysUntil, TimeUnit.Hours, state.ShowAgeTransitionMessageCallback, "Tell Player that the Cake is a Lie", AlarmType.AlwaysPersisted, simDescription);
                                    AlarmManager.Global.AlarmWillYield(state.AgeTransitionMessageAlarm);
                                }
                            }
                        }else // sim is not old enough to transition
                          {
                            // Teens are checked for both the birthday and the graduation early
                            // messages, while elders get neither.
                            if (!state.SimDescription.Elder && SimIsCloseToAging(state, 0f+kDaysEarlyToShowBirthdayMessage)) {
                                float daysUntil = kHourToShowBirthdayMessage - hourOfDay;
                                state.AgeTransitionEarlyMessageAlarm = AlarmManager.Global.AddAlarm(daysUntil, TimeUnit.Hours, state.ShowAgeTransitionEarlyMessageCallback, "Tell player that the cake will be a lie in a few days", AlarmType.AlwaysPersisted, simDescription);
                                AlarmManager.Global.AlarmWillYield(state.AgeTransitionEarlyMessageAlarm);
                            }
                            if (state.SimDescription.Teen && SimIsCloseToAging(state, 0f+kDaysEarlyToShowGraduationMessage)) {
                                float daysUntil = kHourToShowGraduationMessage - hourOfDay;
                                state.GraduationEarlyMessageAlarm = AlarmManager.Global.AddAlarm(daysUntil, TimeUnit.Hours, state.ShowGraduationEarlyMessageCallback, "Tell player that graduation will be in a few days", AlarmType.AlwaysPersisted, simDescription);
                                AlarmManager.Global.AlarmWillYield(state.GraduationEarlyMessageAlarm);
                            }
                        }

                        // A user-controlled sim will not graduate if his or her age-up is imminent.
                        if ((sim != null) && sim.IsSelectable
                            && state.SimDescription.Teen && SimIsCloseToAging(state, 0f+kDaysBeforeAgingToDelayGraduation)) {
                            // Nulling the list drops every graduation already collected today and
                            // makes CommonDayPassedUpdates skip adding later ones.
                            // ShouldBeGraduating stays set, so those Sims are collected again on a
                            // later day.
                            statesToGraduate = null;
                        }
                    }
                }
            }else // loop to check graduation when aging is disabled
                 {
                // With aging disabled, states still count days and may graduate, but no years are
                // added and no alarms are set.
                foreach (AgingState state in AgingStates) {
                    if (IsAgingStateValid(state)) {
                        state.DayPassedSinceLastTransition = true;
                        CommonDayPassedUpdates(state, statesToGraduate, ref silentGraduation, noSchools);
                    }
                }
            }

            if (statesToGraduate != null && statesToGraduate.Count > 0) {
                foreach (AgingState state in statesToGraduate) {
                    // With no school, every collected Sim gets NoSchool. In a silent graduation,
                    // each gets NotPlayable, and an instantiated Sim also gets its default
                    // graduated state. Otherwise each Sim goes through School.GraduateSim. In
                    // every case ShouldBeGraduating is cleared.
                    if (noSchools) {
                        state.SimDescription.GraduationType = GraduationType.NoSchool;
                    }else if (silentGraduation) {
                        state.SimDescription.GraduationType = GraduationType.NotPlayable;
                        Sim sim = state.SimDescription.CreatedSim;
                        if (sim != null) {
                            sim.SetDefaultGraduatedStateIfNeccessary();
                        }
                    }else {
                        School.GraduateSim(state.SimDescription);
                    }
                    state.ShouldBeGraduating = false;
                }
            }
        }

        /// <summary>
        /// Shared by the enabled and disabled day loops.
        /// </summary>
        private void CommonDayPassedUpdates(AgingState state, List<AgingState> statesToGraduate, ref bool silentGraduation, bool noSchools) {
            SimDescription simDescription = state.SimDescription;
            // The guard stops the counter at Int32.MaxValue instead of letting it wrap.
            if (simDescription.UserDaysInCurrentAge < Int32.MaxValue) {
                simDescription.UserDaysInCurrentAge++;
            }
            MidlifeCrisisManager.OnDayPassed(simDescription);
            TeenMoodSwings.TryToGiveMoodSwing(simDescription.CreatedSim);
            // Graduation is marked only when ProductVersion.EP4 is installed. A young adult whose
            // count reaches kDaysBeforeGraduation and who has no graduation type is marked for
            // graduation, or given NoSchool at once when the world has no school.
            if (GameUtils.IsInstalled(ProductVersion.EP4)) {
                if (simDescription.YoungAdult && simDescription.UserDaysInCurrentAge == kDaysBeforeGraduation && (simDescription.GraduationType == GraduationType.None)) {
                    if (noSchools) {
                        state.SimDescription.GraduationType = GraduationType.NoSchool;
                    }else {
                        state.ShouldBeGraduating = true;
                    }
                }
                // A null list means graduations are suspended for the day. A single selectable
                // graduate turns off silent graduation for the whole batch.
                if (statesToGraduate != null && state.ShouldBeGraduating) {
                    statesToGraduate.Add(state);
                    if (simDescription.CreatedSim != null && simDescription.CreatedSim.IsSelectable) {
                        silentGraduation = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects only null states and states without a description.
        /// </summary>
        private bool IsAgingStateValid(AgingState state) {
            if (state == null) {
                return false;
            }

            if (state.SimDescription == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same years to every vacation-world description that has aging enabled and is
        /// not instantiated.
        /// </summary>
        private void AgeVacationWorldSims(float agingYearsPassed) {
            foreach (MiniSimDescription vacationSim in MiniSimDescription.GetVacationWorldSimDescriptions()) {
                if (vacationSim.mbAgingEnabled && !vacationSim.Instantiated) {
                    vacationSim.AgingYearsSinceLastAgeTransition += agingYearsPassed;

                    // On a transition the elapsed years go back to zero before either path runs,
                    // so the next day's check starts a fresh stage count.
                    if (SimIsOldEnoughToTransition(vacationSim)) {
                        vacationSim.AgingYearsSinceLastAgeTransition = 0f;
                        // Elders get a non-persisted alarm 12 to 24 hours later that marks the
                        // death, so unlike the AgingState path this alarm is not saved.
                        if (vacationSim.Age == CASAgeGenderFlags.Elder) {
                            EventTracker.SendEvent(new MiniSimDescriptionEvent(EventTypeId.kSimGettingOld, vacationSim));
                            MiniSimDescriptionDeathHelper helper = new MiniSimDescriptionDeathHelper(vacationSim);
                            // simulate cake in 12-24 hours
                            AlarmManager.Global.AddAlarm(RandomUtil.GetFloat(12f, 24f), TimeUnit.Hours, new AlarmTimerCallback(helper.Callback), "The Cake is a Lie and Then You Die", AlarmType.NeverPersisted, null);
                        }else {
                            // Non-elders move straight to the next age with no age-up interaction,
                            // since no Sim is instantiated for them.
                            vacationSim.Age = AgingState.GetNextOlderAge(vacationSim.Age, vacationSim.Species);
                        }
                    }
                }
            }
            // Turns the −1 sentinel into 0 on the first pass, so the total counts only vacation
            // aging actually applied.
            if (NumberAgingYearsElapsed == -1.0f) {
                NumberAgingYearsElapsed = 0.0f;
            }
            NumberAgingYearsElapsed += agingYearsPassed;
        }

        /// <summary>
        /// Holds the description until the death alarm fires.
        /// </summary>
        [PersistableAttribute(false)]
        private class MiniSimDescriptionDeathHelper {
            private MiniSimDescription mMsd;

            public MiniSimDescriptionDeathHelper(MiniSimDescription msd) {
                mMsd = msd;
            }

            /// <summary>
            /// Marks an old-age death and turns aging off, so later passes skip this description.
            /// It then notifies the midlife-crisis manager and fires kMiniSimDied.
            /// </summary>
            public void Callback() {
                mMsd.mDeathStyle = SimDescription.DeathType.OldAge;
                mMsd.mbAgingEnabled = false;
                MidlifeCrisisManager.OnSimDied(mMsd);
                EventTracker.SendEvent(new MiniSimDescriptionEvent(EventTypeId.kMiniSimDied, mMsd));
            }
        }

        /// <summary>
        /// Uses a look-ahead of zero days. For elders this rolls the death chance, so repeated
        /// calls can return different answers.
        /// </summary>
        public bool SimIsOldEnoughToTransition(AgingState state) {
            return SimIsCloseToAging(state, 0f);
        }

        /// <summary>
        /// Undead elders never pass. Other elders pass only after the species minimum, and then by
        /// the daily roll, without the marathon or FullOfLife checks that the AgingState path
        /// makes. Non-elders pass when elapsed years reach the multiplied stage length.
        /// </summary>
        public bool SimIsOldEnoughToTransition(MiniSimDescription msd) {
            if (msd.Age == CASAgeGenderFlags.Elder) {
                if (msd.HasTrait(TraitNames.Undead)) {
                    return false;
                }
                if (msd.AgingYearsSinceLastAgeTransition < GetElderMinimumAge(msd.Species)) {
                    return false;
                }
                return RandomUtil.RandomChance(GetChancePerDayElderWillDie(msd.Species, false, msd.IsFrankenstein));
            }

            return msd.AgingYearsSinceLastAgeTransition >= GetMaximumAgingStageLength(msd);
        }

        /// <summary>
        /// The result is negative when the Sim is already past its stage length, and the conversion
        /// relies on Singleton. For example, a child with a 14-year stage and 11 years gone has 3 ×
        /// 15 = 45 Sim days left.
        /// </summary>
        public static float NumDaysBeforeAging(IMiniSimDescription sim) {
            float remainingTime = GetMaximumAgingStageLength(sim) - sim.YearsSinceLastAgeTransition;
            return Singleton.AgingYearsToSimDays(remainingTime);
        }

        /// <summary>
        /// Pregnant Sims never count as close, whatever their age.
        /// </summary>
        private bool SimIsCloseToAging(AgingState state, float howCloseInDays) {
            SimDescription simDescription = state.SimDescription;

            if (simDescription.IsPregnant) {
                return false;
            }

            switch (simDescription.Age) {
                case CASAgeGenderFlags.Baby:
                case CASAgeGenderFlags.Toddler:
                case CASAgeGenderFlags.Child:
                case CASAgeGenderFlags.Teen:
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult: {
                    // For example, 13.8 years into a 14-year child stage, a 4-day look-ahead at 15
                    // days per year gives 13.8 + 0.267 = 14.07 ≥ 14, so the result is true.
                    float agingYearsInClosestFutureDay = state.AgingYearsPassedSinceLastTransition + SimDaysToAgingYears(howCloseInDays);
                    return (agingYearsInClosestFutureDay >= GetMaximumAgingStageLength(simDescription));
                }

                // For elders the look-ahead is ignored. The FullOfLife buff blocks death;
                // otherwise the Sim's own minimum elder span must pass, and then the daily chance
                // is rolled, reduced for marathon runners when the Athletic skill reports one.
                case CASAgeGenderFlags.Elder: {
                    // If sim is full of life, they fight off death
                    if ((simDescription.CreatedSim != null) && (simDescription.CreatedSim.BuffManager.HasElement(BuffNames.FullOfLife))) {
                        return false;
                    }

                    // see if sim has lived for minimum amount of time
                    if (state.AgingYearsPassedSinceLastTransition < SimDaysToAgingYears(state.MinimumElderLifeSpanInSimDays)) {
                        return false;
                    }

                    Athletic athleticSkill = simDescription.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
                    if (athleticSkill != null && athleticSkill.IsMarathonRunner()) {
                        return RandomUtil.RandomChance(GetChancePerDayElderWillDie(simDescription.Species, true, simDescription.IsFrankenstein));
                    }else {
                        return RandomUtil.RandomChance(GetChancePerDayElderWillDie(simDescription.Species, false, simDescription.IsFrankenstein));
                    }
                }
            }

            // Any other age value counts as not close.
            return false;
        }

        /// <summary>
        /// None is treated as human. Pets have only child, adult and elder entries, and other ages
        /// or species are ignored without error.
        /// </summary>
        public void SetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, float value) {
            switch (species) {
                case CASAgeGenderFlags.None:
                case CASAgeGenderFlags.Human:
                    switch (age) {
                        case CASAgeGenderFlags.Baby:
                            mAgingStageLengthBaby = value;
                            break;
                        case CASAgeGenderFlags.Toddler:
                            mAgingStageLengthToddler = value;
                            break;
                        case CASAgeGenderFlags.Child:
                            mAgingStageLengthChild = value;
                            break;
                        case CASAgeGenderFlags.Teen:
                            mAgingStageLengthTeen = value;
                            break;
                        case CASAgeGenderFlags.YoungAdult:
                            mAgingStageLengthYoungAdult = value;
                            break;
                        case CASAgeGenderFlags.Adult:
                            mAgingStageLengthAdult = value;
                            break;
                        case CASAgeGenderFlags.Elder:
                            mAgingStageLengthElderMinimum = value;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Horse:
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            mAgingStageLengthFoal = value;
                            break;
                        case CASAgeGenderFlags.Adult:
                            mAgingStageLengthHorseAdult = value;
                            break;
                        case CASAgeGenderFlags.Elder:
                            mAgingStageLengthHorseElderMinimum = value;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Cat:
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            mAgingStageLengthKitten = value;
                            break;
                        case CASAgeGenderFlags.Adult:
                            mAgingStageLengthCatAdult = value;
                            break;
                        case CASAgeGenderFlags.Elder:
                            mAgingStageLengthCatElderMinimum = value;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Dog:
                case (CASAgeGenderFlags.LittleDog):
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            mAgingStageLengthPuppy = value;
                            break;
                        case CASAgeGenderFlags.Adult:
                            mAgingStageLengthDogAdult = value;
                            break;
                        case CASAgeGenderFlags.Elder:
                            mAgingStageLengthDogElderMinimum = value;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Pets fall back to the adult length for any age other than child and elder, while a human
        /// with an unknown age gets 0.
        /// </summary>
        public float GetAgingStageLengthForSpecies(CASAgeGenderFlags species, CASAgeGenderFlags age) {
            float length = 0.0f;
            switch (species) {
                case CASAgeGenderFlags.Dog:
                case (CASAgeGenderFlags.LittleDog):
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            length = mAgingStageLengthPuppy;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = mAgingStageLengthDogElderMinimum;
                            break;
                        default:
                            length = mAgingStageLengthDogAdult;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Cat:
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            length = mAgingStageLengthKitten;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = mAgingStageLengthCatElderMinimum;
                            break;
                        default:
                            length = mAgingStageLengthCatAdult;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Horse:
                    switch (age) {
                        case CASAgeGenderFlags.Child:
                            length = mAgingStageLengthFoal;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = mAgingStageLengthHorseElderMinimum;
                            break;
                        default:
                            length = mAgingStageLengthHorseAdult;
                            break;
                    }
                    break;
                default:
                    switch (age) {
                        case CASAgeGenderFlags.Baby:
                            length = mAgingStageLengthBaby;
                            break;
                        case CASAgeGenderFlags.Toddler:
                            length = mAgingStageLengthToddler;
                            break;
                        case CASAgeGenderFlags.Child:
                            length = mAgingStageLengthChild;
                            break;
                        case CASAgeGenderFlags.Teen:
                            length = mAgingStageLengthTeen;
                            break;
                        case CASAgeGenderFlags.YoungAdult:
                            length = mAgingStageLengthYoungAdult;
                            break;
                        case CASAgeGenderFlags.Adult:
                            length = mAgingStageLengthAdult;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = mAgingStageLengthElderMinimum;
                            break;
                    }
                    break;
            }
            return length;
        }

        /// <summary>
        /// Starts from the configured length for the species and age, so every multiplier below
        /// scales the option-derived value.
        /// </summary>
        private static float GetMaximumAgingStageLength(IMiniSimDescription msd) {
            float length = GetAgingStageLength(msd.Species, msd.Age);

            // Mummies get their multiplier at any age, but the other occult types need young adult
            // or older. The chain is exclusive, so a Sim matching several types gets only the
            // first.
            if ( msd.IsMummy ) {
                length *= kMummyLifeSpanMultiplier;
            } else if ( msd.IsVampire && msd.YoungAdultOrAbove ) {
                length *= kVampireLifeSpanMultiplier;
                // Unless they never die
                if ( msd.HasTrait((ulong)TraitNames.Undead) ) {
                    // float.MaxValue keeps the elapsed-year comparisons from ever reaching the
                    // length.
                    length = float.MaxValue;
                }
            } else if ( msd.IsUnicorn && msd.YoungAdultOrAbove ) {
                length *= kUnicornLifeSpanMultiplier;
            } else if ( msd.IsPet ) {
                if ( msd is SimDescription ) {
                    SimDescription sim = msd as SimDescription;
                    if ( sim.IsLivingWithAnimalExpert() ) {
                        length *= kAnimalExpertLifeSpanMultiplier;
                    }
                }
            } else if ( msd.IsGenie && msd.YoungAdultOrAbove ) {
                length *= kGenieLifeSpanMultiplier;
            } else if ( msd.IsWerewolf && msd.YoungAdultOrAbove ) {
                length *= kWerewolfLifeSpanMultiplier;
            } else if ( msd.IsFairy && msd.YoungAdultOrAbove ) {
                length *= kFairyLifeSpanMultiplier;
            }

            // Applied after any occult multiplier, so the two multiply together.
            if ( msd.HasTrait((ulong)TraitNames.LongLifeWished) ) {
                length *= kWishLongLifeMultiplier;
            }

            return length;
        }

        /// <summary>
        /// Uses the configured values when the singleton exists and the tunable defaults otherwise,
        /// such as before Create or after Destroy.
        /// </summary>
        public static float GetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age) {
            if (Singleton != null) {
                return Singleton.GetAgingStageLengthForSpecies(species, age);
            }
            
            return GetAgingStageLengthDefault(species, age);
        }

        /// <summary>
        /// Mirrors GetAgingStageLengthForSpecies on the tunables: pet ages other than child and
        /// elder get the adult default, and unknown human ages get 0.
        /// </summary>
        public static float GetAgingStageLengthDefault(CASAgeGenderFlags species, CASAgeGenderFlags age)
        {
            float length = 0.0f;
            switch (species)
            {
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    switch (age)
                    {
                        case CASAgeGenderFlags.Child:
                            length = kAgingStageLengthPuppy;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = kAgingStageLengthDogElderMinimum;
                            break;
                        default:
                            length = kAgingStageLengthDogAdult;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Cat:
                    switch (age)
                    {
                        case CASAgeGenderFlags.Child:
                            length = kAgingStageLengthKitten;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = kAgingStageLengthCatElderMinimum;
                            break;
                        default:
                            length = kAgingStageLengthCatAdult;
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Horse:
                    switch (age)
                    {
                        case CASAgeGenderFlags.Child:
                            length = kAgingStageLengthFoal;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = kAgingStageLengthHorseElderMinimum;
                            break;
                        default:
                            length = kAgingStageLengthHorseAdult;
                            break;
                    }
                    break;
                default:
                    switch (age)
                    {
                        case CASAgeGenderFlags.Baby:
                            length = kAgingStageLengthBaby;
                            break;
                        case CASAgeGenderFlags.Toddler:
                            length = kAgingStageLengthToddler;
                            break;
                        case CASAgeGenderFlags.Child:
                            length = kAgingStageLengthChild;
                            break;
                        case CASAgeGenderFlags.Teen:
                            length = kAgingStageLengthTeen;
                            break;
                        case CASAgeGenderFlags.YoungAdult:
                            length = kAgingStageLengthYoungAdult;
                            break;
                        case CASAgeGenderFlags.Adult:
                            length = kAgingStageLengthAdult;
                            break;
                        case CASAgeGenderFlags.Elder:
                            length = kAgingStageLengthElderMinimum;
                            break;
                    }
                    break;
            }
            return length;
        }

        /// <summary>
        /// Returns Sim days at the Normal rate, so the human adult default of 35 years gives 525.
        /// </summary>
        public static float GetAgingStageLengthDefaultInDefaultSimYears(CASAgeGenderFlags species, CASAgeGenderFlags age)
        {
            return kNormalSimDaysPerAgingYear * GetAgingStageLengthDefault(species, age);
        }

        /// <summary>
        /// Reads the Sim's AgingState, which the overload below accepts even when it is null.
        /// </summary>
        public void CancelAgingAlarmsForSim(Sim sim) {
            CancelAgingAlarmsForSim(sim.SimDescription.AgingState);
        }

        /// <summary>
        /// Removes the three age-transition alarms and resets their handles, so DayPassedCallback's
        /// pending check sees none. It also aborts any running builder task, and null states are
        /// ignored.
        /// </summary>
        internal void CancelAgingAlarmsForSim(AgingState agingState) {
            if (agingState == null) {
                return;
            }

            AlarmManager.Global.RemoveAlarm(agingState.AgeTransitionWithoutCakeAlarm);
            AlarmManager.Global.RemoveAlarm(agingState.AgeTransitionEarlyMessageAlarm);
            AlarmManager.Global.RemoveAlarm(agingState.AgeTransitionMessageAlarm);
            agingState.AgeTransitionWithoutCakeAlarm = AlarmHandle.kInvalidHandle;
            agingState.AgeTransitionEarlyMessageAlarm = AlarmHandle.kInvalidHandle;
            agingState.AgeTransitionMessageAlarm = AlarmHandle.kInvalidHandle;
            agingState.AbortSimBuilderTask();
        }

        /// <summary>
        /// Elder ghosts are sent back to their grave rather than killed. Other elders die of old
        /// age and have their alarms cancelled, and any younger age runs AgeUp.
        /// </summary>
        internal void AgeTransitionWithoutCake(AgingState agingState, bool allowNpcToAgeViaInteraction) {
            if (agingState.SimDescription.Age == CASAgeGenderFlags.Elder) {
                if (agingState.SimDescription.IsGhost) {
                    Sim sim = agingState.SimDescription.CreatedSim;

                    SimDescription ghostDescription = agingState.SimDescription;
                    if (ghostDescription != null) {
                        Urnstone stone = Urnstone.FindGhostsGrave(ghostDescription);
                        if (stone != null) {
                            stone.CanBecomePlayable = false;
                            if (sim != null) {
                                // A ghost with a grave but no instantiated Sim only loses the
                                // ability to become playable, because the return interaction and
                                // the notice both need a Sim.
                                InteractionInstance interaction = Urnstone.ReturnToGrave.Singleton.CreateInstance(stone, sim, new InteractionPriority(InteractionPriorityLevel.MaxDeath), true, false);
                                sim.InteractionQueue.Add(interaction);
                                StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(sim.IsFemale, "Gameplay/Objects/Urnstone:PlayableGhostOldAge", sim), stone.ObjectId, sim.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                                StyledNotification.Show(format);
                            }
                        }
                    }
                }else {
                    Sim sim = agingState.SimDescription.CreatedSim;
                    // When sim is on a vacation world, createdSim is null 
                    if (sim != null) {
                        // NPCs for which CanBeKilled is false go through KillSimExecute on the
                        // description; every other Sim is killed through Sim.Kill.
                        if (sim.IsNPC && !sim.CanBeKilled()) {
                            KillSim.KillSimExecute(sim.SimDescription, SimDescription.DeathType.OldAge);
                        }else {
                            sim.Kill(SimDescription.DeathType.OldAge);
                        }
                    }
                    // The alarms are cancelled even when the Sim is not instantiated.
                    Singleton.CancelAgingAlarmsForSim(agingState);
                }
            }else {
                // allowNpcToAgeViaInteraction is passed straight through to AgeUp.Execute.
                AgeUp.Execute(agingState.SimDescription, false, allowNpcToAgeViaInteraction, null);
            }
        }

        /// <summary>
        /// Leaves the queue idle while aging is disabled.
        /// </summary>
        internal void StartAgingQueue() {
            if (Enabled) {
                AgingQueue.Start();
            }
        }
        #endregion
    }
}
