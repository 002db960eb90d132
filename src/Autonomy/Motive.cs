/*
 * Tracks one need of one Sim, advances it over time and derives the colours and arrows its bar
 * shows. Update runs each tick: rewards, the static-needs cheat, autonomy restrictions or athletic
 * fatigue can pin or skip it; otherwise it samples the auto-satisfy curve (low-detail simulation
 * or long skips) or sums posture, buff, trait, interaction and natural decay in
 * UpdateMotiveWithDecay. SetValue records the per-hour Delta, picks a target arrow and stores the
 * value; Update then steps the arrow, runs UpdateMotiveBuffs for buffs and failures, and eases the
 * UI value. Tuning is static; per-instance state is values, arrows, decay flags and a time offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Seasons;
using System.Reflection;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Controllers;
using Sims3.Metadata;
using Sims3.Gameplay;


namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// Each instance is one commodity of one Sim. Static Tunable fields are shared by every
    /// instance, while Tuning is looked up again from Commodity in OnLoadFixup, so Commodity is the
    /// value that must stay correct for an instance to recover its tuning after loading.
    /// </summary>
    [Persistable]
    public class Motive
    {
        #region Constants

        /// <summary>
        /// Read only when AutoSatisfyMotive first engages: each motive draws an hour offset between
        /// minus and plus this value, so two Sims sampling the same curve read it at slightly
        /// different hours. With 1.0, one Sim may read the curve at hour 13.6 while another reads
        /// it at hour 14.4.
        /// </summary>
        [Tunable, TunableComment("Range: Sim hours.  Max time that auto-satisfy curve time will vary per Sim.")]
        static float kMaxMotiveTimeDelta = 1.0f;

        /// <summary>
        /// Update compares hoursPassed against this with a strict greater-than: a high-detail Sim
        /// whose update spans 1.5 hours switches to the auto-satisfy curve, while an update of
        /// exactly 1.0 hour still runs normal decay.
        /// </summary>
        [Tunable, TunableComment("Maximum time in Sim hours beyond which we will use the autosatisfy curves rather " +
            "than motive decay to compute the motives of a Sim.")]
        static float kMaxUpdateHoursBeforeAutoSatisfy = 1.0f;

        /// <summary>
        /// CalculateFunDecay negates this for Sims that are neither child-or-below nor Childish
        /// whenever fun is above zero, giving -60 per Sim hour before sleep and trait factors;
        /// UpdateFun's Math.Max then stops the loss at zero instead of letting it cross into
        /// stress.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers.  Description:  " +
            "When Sims are not in an interaction that gives fun, they will experience a natural Fun motive decay to zero. " +
            "This tunable defines the amount of fun motive that an adult Sim will lose per Sim hour when doing nothing.")]
        static float kAdultFunLossPerSimHour = 60f;

        /// <summary>
        /// Child-or-below Sims and Sims with the Childish trait use this rate instead of the adult
        /// one; at 90 a child with fun at 45 and nothing else changing reaches zero after half an
        /// hour.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers.  Description:  " +
            "When Sims are not in an interaction that gives fun, they will experience a natural Fun motive decay to zero. " +
            "This tunable defines the amount of fun motive that a child Sim will lose per Sim hour when doing nothing.")]
        static float kChildFunLossPerSimHour = 90f;

        /// <summary>
        /// CalculateFunDecay applies this as a positive per-hour rise while the fun value is below
        /// zero, so adult stress eases back toward zero; at 30 a value of -15 reaches 0 in half an
        /// hour, and UpdateFun's Math.Min holds it there rather than letting it turn positive.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers.  Description:  " +
            "When Sims are not in an interaction that gives fun, they will experience a natural Fun motive decay to zero. " +
            "This tunable defines the amount of fun motive that an adult Sim will gain per Sim hour when doing nothing.")]
        static float kAdultStressLossPerSimHour = 30f;

        /// <summary>
        /// The child-or-below counterpart of the adult stress rise, 60 per hour before the
        /// Neurotic, TotallyMellow, Carefree and fairy soothe-aura multipliers are applied in
        /// CalculateFunDecay.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers.  Description:  " +
            "When Sims are not in an interaction that gives fun, they will experience a natural Fun motive decay to zero. " +
            "This tunable defines the amount of fun motive that a child Sim will gain per Sim hour when doing nothing.")]
        static float kChildStressLossPerSimHour = 60f;

        /// <summary>
        /// Multiplies only the positive-fun loss in CalculateFunDecay: with the adult rate, -60
        /// becomes -30 per hour. Recovery from negative fun is unaffected by this trait.
        /// </summary>
        [Tunable, TunableComment("Range: 0.0f to 1.0f.  Description:  " +
            "Sims with the 'No Sense Of Humor' trait will lose fun at a slower rate than normal Sims. " +
            "This tunable is the multiplier for the natural fun decay.")]
        static float kNoSenseOfHumorTraitFunLossMultiplier = 0.5f;

        /// <summary>
        /// Multiplies only the recovery while fun is negative; a Neurotic adult recovers 30 × 0.5 =
        /// 15 per hour before any other multiplier.
        /// </summary>
        [Tunable, TunableComment("Range: 0.0f to 1.0f.  Description:  " +
            "Sims with the Neurotic trait will destress at a slower rate than normal Sims. " +
            "This tunable is the multiplier for the natural destress decay.")]
        static float kNeuroticTraitStressLossMultiplier = 0.5f;

        [Tunable, TunableComment("Range: Positive floats.  Description:  " +
            "When Sims experience a positive context switch during socialization with another Sim, both " +
            "Sims will instantly gain fun at an amount defined by this tunable.")]
        static float kPositiveContextSwitchFunGain = 10f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  " +
            "When Sims experience a negative context switch either by being the target of an intentionally negative social " +
            "or by receiving a negative reaction to an intentionally positive social, the Sim will instantly lose fun at " +
            "an amount defined by this tunable.")]
        static float kNegativeContextSwitchFunLoss = -10f;

        /// <summary>
        /// These instance properties expose the static tunables unchanged; CalculateFunDecay reads
        /// the rates through them, so every instance returns the same numbers.
        /// </summary>
        public float AdultFunLossPerSimHour
        {
            get { return kAdultFunLossPerSimHour; }
        }

        public float ChildFunLossPerSimHour
        {
            get { return kChildFunLossPerSimHour; }
        }

        public float AdultStressLossPerSimHour
        {
            get { return kAdultStressLossPerSimHour; }
        }

        public float ChildStressLossPerSimHour
        {
            get { return kChildStressLossPerSimHour; }
        }

        public float NoSenseOfHumorTraitFunLossMultiplier
        {
            get { return kNoSenseOfHumorTraitFunLossMultiplier; }
        }

        public float NeuroticTraitStressLossMultiplier
        {
            get { return kNeuroticTraitStressLossMultiplier; }
        }

        /// <summary>
        /// Static, unlike the rate properties above, so callers can read the context-switch amounts
        /// without holding a Motive instance.
        /// </summary>
        public static float PositiveContextSwitchFunGain
        {
            get { return kPositiveContextSwitchFunGain; }
        }

        public static float NegativeContextSwitchFunLoss
        {
            get { return kNegativeContextSwitchFunLoss; }
        }

        /// <summary>
        /// Added per Sim hour in UpdateMotiveWithDecay only for Fun, only while fun is below zero
        /// and the posture satisfies Relaxing or Lounging. Like every nonzero contribution, it also
        /// suppresses natural fun decay for that update.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Sims de-stress when they are in the relaxing posture.  This is the amount the Sim destresses in one Sim hour.")]
        static float kRelaxingDestressAmount = 20f;

        /// <summary>
        /// Added to fun per Sim hour while the posture satisfies SwimmingInPool, or subtracted
        /// instead for Hydrophobic Sims; the Carefree multiplier later scales the accumulated fun
        /// change only if that total is positive.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Increase in fun per sim hour from swimming in pool posture.")]
        static float kSwimmingInPoolFunAmount = 20f;

        /// <summary>
        /// Added to Fatigue per Sim hour for non-mermaids swimming in an ISwimLocation container;
        /// the ocean value replaces it when the SwimmingInPool posture reports an ocean container,
        /// and LovesToSwim then scales whichever one applies. Half an hour in a pool gives -2.5, in
        /// the ocean -1.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Decrease in fatigue per sim hour from swimming posture in a pool.")]
        static float kSwimmingInPoolFatigueAmount = -5f;

        [Tunable, TunableComment("Range: Positive floats.  Description: Decrease in fatigue per sim hour from swimming posture in the ocean.")]
        static float kSwimmingInOceanFatigueAmount = -2f;

        /// <summary>
        /// Applied to Hygiene only when the container is a Pool on a lot whose commercial subtype
        /// is the resort-pool type and the pool is not chlorinated; every other pool leaves hygiene
        /// to its usual handling.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Decrease in hygiene per sim hour from swimming in dechlorinated resort pool posture.")]
        static float kSwimmingInUnchlorinatedResortPoolHygieneAmount = -20f;

        /// <summary>
        /// Used only in the VariableDecayByMoodlet branch, and only while PregnantMotiveDecay is
        /// set and the Sim is a pet; 2 doubles that update's bladder change.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Amount decay of bladder is multiplied by for pregnant pets.")]
        static float kPetPregnancyBladderDecayMultiplier = 2f;

        /// <summary>
        /// Applied in the VariableDecayByMoodlet branch while PotionBladderDecayOverride is set on
        /// a Bladder motive, so a moodlet rate of -5 per hour becomes -50. MotiveDistress clears
        /// the override after a bladder failure on land.
        /// </summary>
        [Tunable, TunableComment("Range:  0.0 - Inf  Description:  Multiplier on rate of bladder decay after drinking a bladder potion")]
        public static float kPotionBladderDecayMultiplier = 10f;

        /// <summary>
        /// Hunger counterpart of the pet pregnancy bladder multiplier, applied under exactly the
        /// same conditions.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Amount decay of hunger is multiplied by for pregnant pets.")]
        static float kPetPregnancyHungerDecayMultiplier = 2f;

        /// <summary>
        /// The sleep multipliers feed sleepMultiplier in the natural-decay branch. Under FixedDecay
        /// a bladder drop of 6 in an hour becomes about 1 while asleep; the fun factor reaches only
        /// UpdateFun, which applies it only while fun is positive.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  Decay multiplier for bladder while sleeping.")]
        static float kBladderMultiplierWhileSleeping = 0.1667f;

        [Tunable, TunableComment("Range: Positive floats.  Description:  Decay multiplier for hunger while sleeping.")]
        static float kHungerMultiplierWhileSleeping = 0.25f;

        [Tunable, TunableComment("Range: Positive floats.  Description:  Decay multiplier for fun while sleeping.")]
        static float kFunMultiplierWhileSleeping = 0.25f;

        [Tunable, TunableComment("Range: Positive floats.  Description:  Decay multiplier for hygiene while pet has unaturally clean buff.")]
        static float kUnaturallyCleanDecayMultiplier = 0.25f;

        /// <summary>
        /// Compared with &lt;= in UpdateMotiveBuffs against the value truncated to int, for
        /// child-or-below Sims in the active household with a home lot; daycare children use the
        /// Daycare threshold instead. A hunger of -90.7 truncates to -90 and triggers; -89.5
        /// truncates to -89 and does not.
        /// </summary>
        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a child or below sim reaches this threshold for hunger, social worker will be requested.")]
        public static float kHungerMotiveDistressForSocialWorker = -90f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a child or below sim reaches this threshold for social, social worker will be requested.")]
        public static float kSocialMotiveDistressForSocialWorker = -90f;

        /// <summary>
        /// The pet thresholds apply to Hunger and Social of pets in the active household that have
        /// a home lot, using the same truncated comparison, so -90.9 becomes -90 and triggers.
        /// </summary>
        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a pet reaches this threshold for hunger, social worker will be requested.")]
        public static float kPetHungerMotiveDistressForSocialWorker = -90f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a pet reaches this threshold for social, social worker will be requested.")]
        public static float kPetSocialMotiveDistressForSocialWorker = -90f;

        /// <summary>
        /// The cold threshold is compared with &lt;= and the positive hot one with &gt;=, so a
        /// child-or-below Sim is reported at either extreme of Temperature.
        /// </summary>
        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a child or below sim reaches this threshold for cold sim temp, social worker will be requested.")]
        public static float kSimColdTemperatureMotiveDistressForSocialWorker = -90f;

        [Tunable, TunableComment("Range: Negative floats.  Description:  Once a child or below sim reaches this threshold for hot sim temp, social worker will be requested.")]
        public static float kSimHotTemperatureMotiveDistressForSocialWorker = 90f;
        #region Motive Bar UI Colors

        // These values MUST be in ascending order.

        // Fun...
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSFunMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        /// <summary>
        /// ComputeMotiveColor reads one HSV triplet per mood-range entry, so this array must hold
        /// three times as many numbers as its paired ranges: three ranges here, nine values.
        /// Indices 0–2 apply at or below the first range, 3–5 and 6–8 serve as interpolation ends,
        /// and 6–8 alone apply above the last range.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSFunMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        /// <summary>
        /// Alpha ranges and alpha values pair by index. At fun 55 the alpha is 1 + (0.25 - 1) × (55
        /// - 10) / 90 = 0.625; at or below 10 it is 1, and above 100 it is 0.25.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the fun motive bar.")]
        static float[] kRHSFunAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the fun motive bar.")]
        static float[] kRHSFunAlphaValueRanges = new float[] { 1.0f, 0.25f };
        /// <summary>
        /// Fill ranges have two entries, so ComputeMotiveColor reads only the first two triplets of
        /// whichever fill palette is chosen. At fun 37.5, t is (37.5 + 25) / 125 = 0.5, halfway
        /// between those triplets.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSFunMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the fun motive bar.")]
        static float[] kLHSFunAlphaRanges = new float[] { 10.0f, 100.0f };

        // Energy...
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSEnergyMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSEnergyMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the energy motive bar.")]
        static float[] kRHSEnergyAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the energy motive bar.")]
        static float[] kRHSEnergyAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSEnergyMoodRanges = new float[] { -25.0f, 100.0f };
        /// <summary>
        /// The default fill palette for every commodity; GetMotiveFillColor swaps in an occult
        /// palette for the listed occult types before choosing the per-commodity fill ranges.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSMoodColorRanges = new float[] { 0.333333f, 0.35f, 0.6f, 0.333333f, 0.9f, 0.9f, 0.3333f, 1, 1 };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the energy motive bar.")]
        static float[] kLHSEnergyAlphaRanges = new float[] { 10.0f, 100.0f };
        /// <summary>
        /// Every fill call passes this array as its alpha values, so these two numbers decide the
        /// fill alpha of every commodity; both being 1 keeps the fill fully opaque at any motive
        /// value.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Fill] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the energy motive bar.")]
        static float[] kLHSAlphaValueRanges = new float[] { 1.0f, 1.0f };

        // Bladder colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSBladderMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSBladderMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSBladderAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSBladderAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSBladderMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kLHSBladderAlphaRanges = new float[] { 10.0f, 100.0f };

        // Hunger colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSHungerMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSHungerMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the hunger motive bar.")]
        static float[] kRHSHungerAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the hunger motive bar.")]
        static float[] kRHSHungerAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSHungerMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the hunger motive bar.")]
        static float[] kLHSHungerAlphaRanges = new float[] { 10.0f, 100.0f };

        // Social colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSSocialMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSSocialMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the social motive bar.")]
        static float[] kRHSSocialAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the social motive bar.")]
        static float[] kRHSSocialAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSSocialMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the social motive bar.")]
        static float[] kLHSSocialAlphaRanges = new float[] { 10.0f, 100.0f };

        // Hygiene colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSHygieneMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSHygieneMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the hygiene motive bar.")]
        static float[] kRHSHygieneAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the hygiene motive bar.")]
        static float[] kRHSHygieneAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSHygieneMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the hygiene motive bar.")]
        static float[] kLHSHygieneAlphaRanges = new float[] { 10.0f, 100.0f };

        // Dog Destruction colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSDogDestructionMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        /// <summary>
        /// The pet and horse bar arrays repeat the human values entry for entry, but each commodity
        /// keeps its own copies, so retuning one bar never moves another.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSDogDestructionMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSDogDestructionAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSDogDestructionAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSDogDestructionMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kLHSDogDestructionAlphaRanges = new float[] { 10.0f, 100.0f };

        // Cat scratch colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSCatScratchMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSCatScratchMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSCatScratchAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSCatScratchAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSCatScratchMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kLHSCatScratchAlphaRanges = new float[] { 10.0f, 100.0f };

        // Horse exercise colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSHorseExerciseMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSHorseExerciseMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSHorseExerciseAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSHorseExerciseAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSHorseExerciseMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kLHSHorseExerciseAlphaRanges = new float[] { 10.0f, 100.0f };

        // Horse thirst colors
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Back] Mood ranges that correspond with color linear interpolation changes " +
            "for the right-hand side of the mood bar.")]
        static float[] kRHSHorseThirstMoodRanges = new float[] { -100.0f, -25.0f, 0.0f };
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the right hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kRHSHorseThirstMoodColorRanges = new float[] { 0, 1, 1, 0.169f, 1, 1, 0.169f, 1, 0.15f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Back] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSHorseThirstAlphaRanges = new float[] { 10.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha values.  Description:  [Back] Alpha values that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kRHSHorseThirstAlphaValueRanges = new float[] { 1.0f, 0.25f };
        [Tunable, TunableComment("Range:  Mood ranges.  Description:  [Fill] Mood ranges that correspond with color linear interpolation changes " +
            "for the left-hand side of the mood bar.")]
        static float[] kLHSHorseThirstMoodRanges = new float[] { -25.0f, 100.0f };
        [Tunable, TunableComment("Range:  Mood alpha ranges.  Description:  [Fill] Alpha ranges that correspond with alpha linear interpolation changes " +
            "for the background fill of the bladder motive bar.")]
        static float[] kLHSHorseThirstAlphaRanges = new float[] { 10.0f, 100.0f };

        // SimBot colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSSimBotMoodColorRanges = new float[] { 0.5783f, 0.347f, 0.5f, 0.5783f, 0.347f, 0.75f, 0.5783f, 0.347f, 0.937f };

        // Vampire colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSVampireMoodColorRanges = new float[] { 1.0f, 0.0f, 1.0f, 1.0f, 0.5f, 0.85f, 1.0f, 1.0f, 0.535f };

        // Unicorn colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSUnicornMoodColorRanges = new float[] { 270.0f / 360.0f, 0.347f, 0.5f, 270.0f / 360.0f, 0.347f, 0.75f, 270.0f / 360.0f, 0.347f, 0.937f };

        // Genie colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSGenieMoodColorRanges = new float[] { 288.0f / 360.0f, 0.3f, 1.0f, 288.0f / 360.0f, 0.3f, 1.0f, 288.0f / 360.0f, 0.3f, 1.0f };

        // Plant Sim colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
            "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSPlantSimMoodColorRanges = new float[] { 288.0f / 360.0f, 0.3f, 1.0f, 288.0f / 360.0f, 0.3f, 1.0f, 288.0f / 360.0f, 0.3f, 1.0f };

        //Mermaid colors
        [Tunable, TunableComment("Range:  Mood color ranges.  Description:  Mood colors that correspond with the mood ranges specified " +
        "for the left hand side of the mood bar.  Must be specified as triplets of HSV values.  Please don't specify one that can't convert back into RGB, that will make me sad.")]
        static float[] kLHSMermaidMoodColorRanges = new float[] { 0.63f, 1.0f, 1.0f, 0.63f, 1.0f, 1.0f, 0.63f, 1.0f, 1.0f };

        #endregion

        #region Motive UI Arrows

        /// <summary>
        /// SetMotiveUIArrows requires exactly six ascending limits, read as thresholds for three,
        /// two and one down arrows, then one, two and three up arrows; any other length leaves
        /// TargetUIArrow unchanged. With these values a Delta of -25 per hour shows two down arrows
        /// and 0.5 shows none.
        /// </summary>
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kFunMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kSocialMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kHungerMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kEnergyMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kBladderMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kHygieneMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kDogDestructionMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kCatScratchMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kHorseExerciseMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };
        [Tunable, TunableComment("Rate: Change per Sim hour.  Description:  Minimum delta per Sim hour to show 1 to 3 negative or positive arrows in the UI.")]
        static float[] kHorseThirstMotiveArrowLimits = new float[] { -30.0f, -20.0f, -1.0f, 1.0f, 20.0f, 30.0f };

        /// <summary>
        /// Update adds elapsed Sim minutes to mLastTimeUIArrowUpdated and moves the shown arrow at
        /// most one step toward its target each time this interval is crossed, so a large jump in
        /// target appears gradually over several updates.
        /// </summary>
        [Tunable, TunableComment("Sim minutes between UI arrow updates")]
        static float kSimMinutesBetweenArrowUpdates = 0.5f;
        /// <summary>
        /// These four values drive the decay-only arrow cycle in SetMotiveUIArrows: when a window
        /// ends, no arrow shows for kSimMinutesNoDecayArrow minutes, then a single arrow shows for
        /// the longer or shorter time, picked with kSimMinutesNoDecayTimeChance. With these values
        /// each cycle is 4 minutes without an arrow followed by 3 or 4 minutes with one.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  For normal decay, number of minutes that we don't show a UI arrow.")]
        static float kSimMinutesNoDecayArrow = 4f;
        [Tunable, TunableComment("Range: Probability under 1.0f.  Description:  For normal decay, chance that a UI arrow displays for NoDecayLongerArrowTime instead of NoDecayShorterArrowTime.")]
        static float kSimMinutesNoDecayTimeChance = 0.5f;
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  For normal decay, number of minutes that we show a UI arrow for (longer).")]
        static float kSimMinutesNoDecayLongerArrowTime = 4f;
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  For normal decay, number of minutes that we show a UI arrow for (shorter).")]
        static float kSimMinutesNoDecayShorterArrowTime = 3;
        /// <summary>
        /// Caps how far UIValue moves per Sim minute in UpdateMotiveLerp: an update covering 0.6
        /// minutes moves it at most 30 points, and any remaining gap of 30 or less closes at once.
        /// </summary>
        [Tunable, TunableComment("Range:  Motive change per Sim minutes.  Description:  For motive lerping, this is the most lerping we can do in a Sim minute.")]
        static float kMotiveLerpValuePerSimMinute = 50.0f;

        #endregion

        /// <summary>
        /// MotiveDistress writes this value instead of killing a Sim whose hunger failure happens
        /// while pregnant, on a world lot, as a non-selectable vampire on a community lot, or
        /// during an IPreventsDeath interaction.
        /// </summary>
        [Tunable, TunableComment("If a Sim who can't temporarily die by starvation has their hunger " +
            "fall below this value, we assign set it to it.  Example: Preganant Sims and Sims on the world lot.")]
        static float kHungerMinValueSimWhoCantStarve = -95.0f;

        /// <summary>
        /// Used with its sign for cold and negated for heat: a protected Sim failing at the cold
        /// end of Temperature is reset to -90, at the hot end to 90.
        /// </summary>
        [Tunable, TunableComment("If a Sim who can't temporarily die by freezing has their temperature " +
            "fall below this value, we assign set it to it.  Example: Preganant Sims and Sims on the world lot.")]
        static float kTemperatureMinValueSimWhoCantFreeze = -90.0f;

        [Tunable, TunableComment("If a Mermaid who can't temporarily die by dehydration has their dermal hydration " +
            "fall below this value, we assign set it to it.  Example: Preganant Sims and Sims on the world lot.")]
        public static float kHydrationMinValueSimWhoCantDehydrate = -80.0f;

        /// <summary>
        /// Added once per update, not scaled by hoursPassed, while a horse is routing; the walk
        /// style picks among the three amounts and EquineZenPet then scales the whole accumulated
        /// change.
        /// </summary>
        [Tunable, TunableComment("How much we increase the horse's exercise motive by if they are walking")]
        static float kHorseExerciseIncreaseWalking = 1f;

        [Tunable, TunableComment("How much we increase the horse's exercise motive by if they are trotting")]
        static float kHorseExerciseIncreaseTrotting = 2f;

        [Tunable, TunableComment("How much we increase the horse's exercise motive by if they are galloping")]
        static float kHorseExerciseIncreaseGalloping = 3f;

        /// <summary>
        /// Misunderstood is added at or below the add value and removed at or above the remove
        /// value, only for the Social commodity of Sims with the brooding trait.
        /// </summary>
        [Tunable, TunableComment("The Social motive value at which the Misunderstood buff is given to brooding sims")]
        static float kMisunderstoodSocialMotiveAddValue = 20f;

        [Tunable, TunableComment("The Social motive value at which the Misunderstood buff is removed from brooding sims")]
        static float kMisunderstoodSocialMotiveRemoveValue = 20f;

        /// <summary>
        /// CheckMotiveCheat returns false for these kinds before testing the cheat, so they keep
        /// changing for selectable Sims while other needs are pinned at maximum.
        /// </summary>
        [Tunable, TunableComment("These CommodityKinds are not affected by the Make Needs Static cheat")]
        static CommodityKind[] kMotivesNotAffectedByStaticNeeds = new CommodityKind[] { CommodityKind.AcademicPerformance };

        /// <summary>
        /// Added to fun per Sim hour while the SoothingScenery buff is present and the stored fun
        /// value is below kSoothingSceneryFunGainDisablePoint; at fun 30 the gain stops.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Increase in fun per sim hour from having the Soothing Scenery moodlet.")]
        static float kSoothingSceneryFunAmount = 10f;

        [Tunable, TunableComment("Range: Floats.  Description: If the commodity value is above this tunable value, then disable the increase in fun from having the Soothing Scenery moodlet.")]
        static float kSoothingSceneryFunGainDisablePoint = 25f;
        #endregion

        #region Private  Members

        // This member contains a reference back to the Commodity that this
        // motive represents.  We need a reference so that we don't lose
        // track of what Commodity we are trying to update if one of these
        // motives gets orphaned.
        public CommodityKind Commodity;

        /// <summary>
        /// UIArrow is what the bar shows. SetMotiveUIArrows only sets TargetUIArrow, and Update
        /// moves UIArrow one enum step toward it each time the arrow interval elapses.
        /// </summary>
        public Motives.MotiveChangeArrows UIArrow;
        public Motives.MotiveChangeArrows TargetUIArrow;
        /// <summary>
        /// Start minute of the next decay-only arrow display and how long that display lasts, both
        /// in elapsed Sim minutes; SetMotiveUIArrows opens a new cycle once the current minute
        /// reaches their sum.
        /// </summary>
        float UIArrowDecayTime;
        float UIArrowDecayLength;

        /// <summary>
        /// Delta is the per-hour change last computed by SetValue and steers the arrows. Decay is
        /// the natural per-hour rate last computed by the decay paths, and CalculateDecayValue
        /// returns it as stored for decay types it does not recompute.
        /// </summary>
        public float Delta;
        public float Decay;
        /// <summary>
        /// mValue is the real need; mUIValue trails it through UpdateMotiveLerp for the visible
        /// bars of selectable Sims and otherwise copies it at the end of each Update.
        /// </summary>
        private float mValue = 0;
        private float mUIValue = 0;

        /// <summary>
        /// AutoUpdated stays false until AutoSatisfyMotive has picked MotiveTimeDelta, the hour
        /// offset that shifts where this motive reads its auto-satisfy curve. The decay path in
        /// Update clears the flag, so the next auto-satisfy pass picks a new offset; the
        /// constructor and OnWorldLoadFixup also set the offset through GetInitialValue.
        /// </summary>
        public bool AutoUpdated = false;
        public float MotiveTimeDelta = 0;

        /// <summary>
        /// Left null by the parameterless constructor until OnLoadFixup or OnWorldLoadFixup assigns
        /// it; the decay and buff code dereferences it, so one of those must run before any Update.
        /// </summary>
        public MotiveTuning Tuning = null;
        /// <summary>
        /// Cleared by FreezeDecay and DisableMotive. While false, Update skips the decay
        /// calculation and SetValue ignores new values, so the stored value holds.
        /// </summary>
        bool mInstanceHasDecay = true;

        /// <summary>
        /// Set only by DisableMotive and cleared by EnableMotive; while true, SetValue ignores
        /// every write.
        /// </summary>
        bool mInstanceDisabled = false;

        /// <summary>
        /// Read only in the VariableDecayByMoodlet branch and only for pets, where it multiplies
        /// the bladder or hunger change by the pet pregnancy multipliers.
        /// </summary>
        public bool PregnantMotiveDecay = false;

        public bool PotionBladderDecayOverride = false;

        /// <summary>
        /// Sim minutes accumulated since the arrow last stepped; Update subtracts the interval
        /// instead of zeroing the counter, so surplus time carries into later updates.
        /// </summary>
        private float mLastTimeUIArrowUpdated;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Tuning null and all values at zero; OnLoadFixup must supply the tuning before the
        /// motive is updated or coloured.
        /// </summary>
        public Motive()
        {

        }
        /// <MetaData/>
        public Motive(MotiveTuning tuning, float currentHours24, CommodityKind commodity)
        {
            AutoUpdated = false;
            // Tuning is assigned before Value because the Value setter consults Tuning.Insatiable;
            // an insatiable motive therefore keeps its default of zero here.
            Tuning = tuning;
            // GetInitialValue returns the starting value for this hour of day and also writes the
            // auto-satisfy time offset into MotiveTimeDelta.
            Value = tuning.GetInitialValue(currentHours24, out MotiveTimeDelta);
            Commodity = commodity;
            UIArrow = Motives.MotiveChangeArrows.None;
        }

        #endregion

        #region Methods

        /// <MetaData>
        /// Called to fix-up a Motive.
        /// </MetaData>
        public void OnLoadFixup(Sim s)
        {
            // Without a Sim there is no per-Sim lookup, so the shared tuning for the commodity is
            // used.
            if (s == null)
            {
                Tuning = MotiveTuning.GetTuning(Commodity);
                return;
            }
            Tuning = s.GetMotiveTuning(Commodity);
        }

        /// <summary>
        /// Unlike OnLoadFixup alone, this also discards the saved value and restarts from the
        /// tuning's initial value for the current hour of day; if no tuning was found, the saved
        /// value is kept.
        /// </summary>
        public void OnWorldLoadFixup(Sim s)
        {
            OnLoadFixup(s);

            float currentHours24 = SimClock.HoursPassedOfDay;
            if (Tuning != null)
            {
                Value = Tuning.GetInitialValue(currentHours24, out MotiveTimeDelta);
            }
        }

        public override string ToString()
        {
            return Commodity.ToString();
        }

        /// <summary>
        /// Picks a fill palette by occult type, where only an exact single value matches a case and
        /// anything else keeps the default, then picks fill ranges by commodity and lets
        /// ComputeMotiveColor produce an RGB colour and write alpha. AlienBrainPower and
        /// BatteryPower share the energy ranges, VampireThirst the hunger ranges, and Maintenence
        /// and MermaidDermalHydration the hygiene ranges. Commodities without a bar return
        /// Vector3.Zero and leave alpha untouched.
        /// </summary>
        public Vector3 GetMotiveFillColor(ref float alpha, OccultTypes occult)
        {
            float[] lhsColorRange = kLHSMoodColorRanges;
            switch (occult)
            {
                case OccultTypes.Vampire:
                    lhsColorRange = kLHSVampireMoodColorRanges;
                    break;
                case OccultTypes.SimBot:
                    lhsColorRange = kLHSSimBotMoodColorRanges;
                    break;
                case OccultTypes.Unicorn:
                    lhsColorRange = kLHSUnicornMoodColorRanges;
                    break;
                case OccultTypes.Genie:
                    lhsColorRange = kLHSGenieMoodColorRanges;
                    break;
                case OccultTypes.PlantSim:
                    lhsColorRange = kLHSPlantSimMoodColorRanges;
                    break;
                case OccultTypes.Mermaid:
                    lhsColorRange = kLHSMermaidMoodColorRanges;
                    break;
            }

            // Fill colors (left-hand side of the mood bar)
            switch (Commodity)
            {
                case CommodityKind.Energy:
                case CommodityKind.AlienBrainPower:
                case CommodityKind.BatteryPower:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSEnergyMoodRanges,
                        kLHSEnergyAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Hunger:
                case CommodityKind.VampireThirst:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSHungerMoodRanges,
                        kLHSHungerAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Bladder:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSBladderMoodRanges,
                        kLHSBladderAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Fun:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSFunMoodRanges,
                        kLHSFunAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Social:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSSocialMoodRanges,
                        kLHSSocialAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Hygiene:
                case CommodityKind.Maintenence:
                case CommodityKind.MermaidDermalHydration:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSHygieneMoodRanges,
                        kLHSHygieneAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.DogDestruction:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSDogDestructionMoodRanges,
                        kLHSDogDestructionAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.CatScratch:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSCatScratchMoodRanges,
                        kLHSCatScratchAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.HorseExercise:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSHorseExerciseMoodRanges,
                        kLHSHorseExerciseAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                case CommodityKind.HorseThirst:
                    return ComputeMotiveColor(lhsColorRange,
                        kLHSHorseThirstMoodRanges,
                        kLHSHorseThirstAlphaRanges,
                        kLHSAlphaValueRanges,
                        ref alpha);

                default:
                    return Vector3.Zero;
            }
        }

        /// <summary>
        /// Back colours ignore occult type and use each commodity's own right-hand arrays,
        /// including its own alpha values; unlisted commodities return Vector3.Zero with alpha
        /// unchanged.
        /// </summary>
        public Vector3 GetMotiveBackColor(ref float alpha)
        {
            // Back colors (right-hand side of the mood bar)
            switch (Commodity)
            {
                case CommodityKind.Energy:
                case CommodityKind.AlienBrainPower:
                case CommodityKind.BatteryPower:
                    return ComputeMotiveColor(kRHSEnergyMoodColorRanges,
                        kRHSEnergyMoodRanges,
                        kRHSEnergyAlphaRanges,
                        kRHSEnergyAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Hunger:
                case CommodityKind.VampireThirst:
                    return ComputeMotiveColor(kRHSHungerMoodColorRanges,
                        kRHSHungerMoodRanges,
                        kRHSHungerAlphaRanges,
                        kRHSHungerAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Bladder:
                    return ComputeMotiveColor(kRHSBladderMoodColorRanges,
                        kRHSBladderMoodRanges,
                        kRHSBladderAlphaRanges,
                        kRHSBladderAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Fun:
                    return ComputeMotiveColor(kRHSFunMoodColorRanges,
                        kRHSFunMoodRanges,
                        kRHSFunAlphaRanges,
                        kRHSFunAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Social:
                    return ComputeMotiveColor(kRHSSocialMoodColorRanges,
                        kRHSSocialMoodRanges,
                        kRHSSocialAlphaRanges,
                        kRHSSocialAlphaValueRanges,
                        ref alpha);

                case CommodityKind.Hygiene:
                case CommodityKind.Maintenence:
                case CommodityKind.MermaidDermalHydration:
                    return ComputeMotiveColor(kRHSHygieneMoodColorRanges,
                        kRHSHygieneMoodRanges,
                        kRHSHygieneAlphaRanges,
                        kRHSHygieneAlphaValueRanges,
                        ref alpha);

                case CommodityKind.DogDestruction:
                    return ComputeMotiveColor(kRHSDogDestructionMoodColorRanges,
                        kRHSDogDestructionMoodRanges,
                        kRHSDogDestructionAlphaRanges,
                        kRHSDogDestructionAlphaValueRanges,
                        ref alpha);

                case CommodityKind.CatScratch:
                    return ComputeMotiveColor(kRHSCatScratchMoodColorRanges,
                        kRHSCatScratchMoodRanges,
                        kRHSCatScratchAlphaRanges,
                        kRHSCatScratchAlphaValueRanges,
                        ref alpha);

                case CommodityKind.HorseExercise:
                    return ComputeMotiveColor(kRHSHorseExerciseMoodColorRanges,
                        kRHSHorseExerciseMoodRanges,
                        kRHSHorseExerciseAlphaRanges,
                        kRHSHorseExerciseAlphaValueRanges,
                        ref alpha);

                case CommodityKind.HorseThirst:
                    return ComputeMotiveColor(kRHSHorseThirstMoodColorRanges,
                        kRHSHorseThirstMoodRanges,
                        kRHSHorseThirstAlphaRanges,
                        kRHSHorseThirstAlphaValueRanges,
                        ref alpha);

                default:
                    return Vector3.Zero;
            }
        }

        /// <summary>
        /// Colour and alpha are chosen independently from mValue. The first range entry at or above
        /// the value selects the segment: at or below the first entry the first triplet is used as
        /// is, inside a segment the two neighbouring triplets are blended, and above the last entry
        /// the last paired triplet is used. Example with back ranges -100, -25, 0 at value -50: t =
        /// 50 / 75 ≈ 0.67 between triplets 0 and 1. The HSV result then goes through
        /// Pattern.HsvToColor.
        /// </summary>
        private Vector3 ComputeMotiveColor(float[] colorRange, float[] motiveRange,
            float[] alphaRange, float[] alphaValues, ref float alpha)
        {
            // Vector3.Invalid marks that no range entry matched, which happens only when mValue is
            // above every entry.
            Vector3 newColor = Vector3.Invalid;
            int mood = motiveRange.Length;
            for (int i = 0; i < mood; ++i)
            {
                if (mValue <= motiveRange[i])
                {
                    if (i == 0)
                    {
                        newColor = new Vector3(colorRange[0], colorRange[1], colorRange[2]);
                        break;
                    }

                    // Linear interpolate between the specified colors
                    float t = (mValue - motiveRange[i - 1]) / (motiveRange[i] - motiveRange[i - 1]);
                    // Triplet i starts at index 3i, so segment i blends triplet i-1 into triplet i
                    // by the fraction t.
                    float startR = colorRange[(i - 1) * 3];
                    float startG = colorRange[(i - 1) * 3 + 1];
                    float startB = colorRange[(i - 1) * 3 + 2];
                    float endR = colorRange[i * 3];
                    float endG = colorRange[i * 3 + 1];
                    float endB = colorRange[i * 3 + 2];

                    newColor = new Vector3(startR + (endR - startR) * t,
                        startG + (endG - startG) * t, startB + (endB - startB) * t);
                    break;
                }
            }

            // All of the above ranges should end with a value of 100.0f, so default
            // to the last color if we haven't assigned a new color yet.
            if (newColor == Vector3.Invalid)
            {
                newColor = new Vector3(colorRange[(mood - 1) * 3],
                    colorRange[(mood - 1) * 3 + 1], colorRange[(mood - 1) * 3 + 2]);
            }

            // Do the same thing for the alpha
            int alphaMood = alphaRange.Length;
            // Alpha uses the same scheme against its own ranges, blending alphaValues by index.
            // Example with ranges 10, 100 and values 1, 0.25 at value 55: t = 45 / 90 = 0.5,
            // giving 0.625.
            for (int i = 0; i < alphaMood; ++i)
            {
                if (mValue <= alphaRange[i])
                {
                    if (i == 0)
                    {
                        alpha = alphaValues[0];
                        break;
                    }

                    // Linear interpolate between the specified alpha values
                    float t = (mValue - alphaRange[i - 1]) / (alphaRange[i] - alphaRange[i - 1]);
                    float startAlpha = alphaValues[i - 1];
                    float endAlpha = alphaValues[i];
                    alpha = startAlpha + (endAlpha - startAlpha) * t;
                    break;
                }
            }

            // Also assume there is a default color at the end.
            if (mValue > alphaRange[alphaRange.Length - 1])
            {
                alpha = alphaValues[alphaValues.Length - 1];
            }

            // Pass our color to HSVToColor for conversion to RGB.
            return Pattern.HsvToColor(newColor);
        }

        /// <summary>
        /// Get the current UI value without affecting the real value.
        /// </summary>
        public float UIValue
        {
            get
            {
                return mUIValue;
            }
        }

        /// <summary>
        /// Get/set the current value
        /// </summary>
        public float Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Insatiable tuning turns every write into a no-op, including writes from SetValue
                // and the constructor; while no tuning is set, writes are accepted.
                if (Tuning == null || !Tuning.Insatiable)
                {
                    mValue = value;
                }
            }
        }

        /// <summary>
        /// Specific rewards that indefinitely max a motive
        /// </summary>
        /// <param name="sim"></param>
        /// <returns></returns>
        private bool CheckLifetimeRewards(Sim sim)
        {
            // Returns true after forcing the commodity to its maximum, which tells both
            // EarlyOutMotiveUpdate and SetValue to stop. SteelBladder and its pet form apply only
            // to Bladder, MaintenanceMaster only to Maintenence on Sims whose description reports
            // IsEP11Bot.
            if (Commodity == CommodityKind.Bladder)
            {
                if (sim.HasTrait(TraitNames.SteelBladder) || sim.HasTrait(TraitNames.SteelBladderPet))
                {
                    sim.Motives.ForceSetMax(Commodity);
                    return true;
                }
            }

            if (sim.SimDescription.IsEP11Bot && Commodity == CommodityKind.Maintenence)
            {
                if (sim.HasTrait(TraitNames.MaintenanceMaster))
                {
                    sim.Motives.ForceSetMax(Commodity);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Makes the motives static
        /// </summary>
        /// <param name="sim"></param>
        /// <returns></returns>
        private bool CheckMotiveCheat(Sim sim)
        {
            // Exempt kinds return false before the cheat flag is looked at, so they change
            // normally even while needs are static.
            foreach (CommodityKind motive in kMotivesNotAffectedByStaticNeeds)
            {
                if (Commodity == motive)
                {
                    // This motive is specific exempt
                    return false;
                }
            }

            // The cheat pins only selectable Sims, so other Sims keep normal decay while it is on;
            // returning true stops the caller's update.
            if (!Cheats.sMotiveDecayEnabled && sim.IsSelectable)
            {
                sim.Motives.ForceSetMax(Commodity);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper function to ensure that our motives are updated slowly.
        /// </summary>
        /// <param name="simMinutesPassed"></param>
        public void UpdateMotiveLerp(float simMinutesPassed)
        {
            // valueDelta is the most the display may move in this call. Example: UI at 0, value 80
            // and 0.6 minutes per call give steps of 30, so the display reads 30, then 60, then
            // snaps to 80.
            if (mUIValue != mValue)
            {
                float valueDelta = simMinutesPassed * kMotiveLerpValuePerSimMinute;
                if (Math.Abs(mUIValue - mValue) <= valueDelta)
                {
                    mUIValue = mValue;
                }
                else if (mUIValue < mValue)
                {
                    mUIValue += valueDelta;
                }
                else
                {
                    mUIValue -= valueDelta;
                }
            }
        }

        /// <summary>
        /// Returns a per-hour rate without changing the value: DecayToZero and
        /// VariableDecayByMoodlet are recomputed from the current value, and any other decay type
        /// returns Decay as the last update left it.
        /// </summary>
        public float CalculateDecayValue(float currentHours24, Sim sim)
        {
            switch (Tuning.DecayType)
            {
                case DecayType.DecayToZero:
                    return CalculateDecayToZero(Commodity, sim, Value, currentHours24);
                case DecayType.VariableDecayByMoodlet:
                    return CalculateDecayByMoodlet(Value);
                default:
                    return Decay;
            }

        }
        private float CalculateDecayByMoodlet(float currentValue)
        {
            // The first trigger whose inclusive range contains the value wins, with the ends taken
            // in either order; the value is truncated toward zero first, so -0.9 counts as 0.
            // Example: a trigger from -50 to -100 with mDecay 10 turns a value of -73.6 into a
            // rate of -10 per hour. No matching trigger gives 0.
            foreach (MotiveTuning.MotiveBuffTrigger buffTrigger in Tuning.BuffTriggers)
            {
                if ((int)currentValue <= Math.Max(buffTrigger.mTriggerValueStart, buffTrigger.mTriggerValueEnd) &&
                    (int)currentValue >= Math.Min(buffTrigger.mTriggerValueStart, buffTrigger.mTriggerValueEnd))
                {
                    return -buffTrigger.mDecay;
                }
            }
            return 0;
        }

        /// <summary>
        /// Some motive classification are mutually exclusive.
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="motiveDecayEnabled"></param>
        /// <returns></returns>
        private bool EarlyOutMotiveUpdate(Sim sim, ref bool motiveDecayEnabled)
        {

            // Order matters: rewards and the cheat force the value to maximum and win before the
            // restriction check, so motiveDecayEnabled keeps the false value Update gave it when
            // either returns early.
            if (CheckLifetimeRewards(sim))
            {
                return true;
            }

            if (CheckMotiveCheat(sim))
            {
                return true;
            }

            // Written through the ref parameter so Update knows decay was enabled when it later
            // decides whether to run the buff update.
            motiveDecayEnabled = AutonomyRestrictions.IsMotiveDecayEnabled(sim);
            if (!motiveDecayEnabled)
            {
                return true;
            }

            // Athletic skill can hold Fatigue entirely, returning true with motiveDecayEnabled
            // already true; Update still returns immediately, so no buff triggers, arrow steps or
            // UI easing run for that update.
            if (Commodity == CommodityKind.Fatigue)
            {
                Athletic athletic = sim.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
                if (athletic != null && athletic.ShouldAthleticismPreventFatigue())
                {
                    return true;
                }
            }
            return false;
        }

        private float AutoSatisfyMotive(float currentHours24, Sim sim)
        {
            // Returns the current value unchanged when the tuning has no auto-satisfy curve, and
            // also on the first pass after AutoUpdated was cleared, when it only draws a new time
            // offset between minus and plus kMaxMotiveTimeDelta.
            float value = Value;

            MotiveSatisfactionCurve autoSatisfyCurve = Tuning.AutoSatisfyCurve;
            if (autoSatisfyCurve != null)
            {
                if (!AutoUpdated)
                {
                    MotiveTimeDelta = RandomUtil.GetFloat(2.0f * kMaxMotiveTimeDelta) - kMaxMotiveTimeDelta;
                    AutoUpdated = true;
                }
                else
                {
                    // This value describes where we are between range 0 to 24 hours.
                    // Adding 24 and mod'ing by 24 ensures that the value is in the range of 0 - 24.
                    float currentTuningHours = (MotiveTimeDelta + currentHours24 + 24f) % 24f;
                    // Example: offset -0.5 at hour 0.2 gives (-0.5 + 0.2 + 24) % 24 = 23.7, so the
                    // curve is read at hour 23.7 instead of a negative hour.
                    float auto = autoSatisfyCurve.Fx(currentTuningHours);
                    value = auto;
                }
            }
            return value;
        }

        /// <summary>
        /// Updates our motive to reflect how long it has been since we've last updated it.
        /// </summary>
        /// <param name="hoursPassed">The number of hours it has been since last update</param>
        /// <param name="currentHours24">Current time of day</param>
        public void Update(float hoursPassed, float currentHours24, Sim sim)
        {
            // Before we do anything, let's just see if motive decay is turned off
            // for this Sim.  If Motive decay is turned off, there is no reason to
            // go any further.
            bool motiveDecayEnabled = false;
            // An early out skips everything below, including SetValue, arrow stepping, buff
            // triggers and UI easing.
            if (EarlyOutMotiveUpdate(sim, ref motiveDecayEnabled))
            {
                return;
            }

            // Low-detail simulation always takes the curve; high-detail Sims take it only for
            // updates longer than kMaxUpdateHoursBeforeAutoSatisfy, since per-hour rates over a
            // long span would not follow the daily curve.
            bool doAutoSatisfy = !sim.Autonomy.IsRunningHighLODSimulation;

            //If this is a large time skip, we just need to auto satisfy regardless
            if (!doAutoSatisfy && hoursPassed > kMaxUpdateHoursBeforeAutoSatisfy)
            {
                doAutoSatisfy = true;
            }

            float value = Value;

            if (doAutoSatisfy)
            {
                value = AutoSatisfyMotive(currentHours24, sim);
            }
            else
            {
                // Clearing the flag makes the next auto-satisfy pass draw a fresh offset and
                // return the value unchanged that one time.
                AutoUpdated = false;

                // Check to see if decay is turned off for this motive (i.e. to override
                // defaults).
                if (mInstanceHasDecay)
                {
                    // With decay frozen the value stays as read above, and SetValue will refuse it
                    // anyway because mInstanceHasDecay is false.
                    value = UpdateMotiveWithDecay(hoursPassed, currentHours24, sim);
                }
            }

            // Things that are going to happen no matter what.
            SetValue(sim, value, hoursPassed);

            // Example: an update of 0.1 hours adds 6 minutes; one step is taken and 5.5 minutes
            // carry over, so the following updates keep stepping even if each is short.
            mLastTimeUIArrowUpdated += hoursPassed * 60f;
            if (mLastTimeUIArrowUpdated >= kSimMinutesBetweenArrowUpdates)
            {
                mLastTimeUIArrowUpdated = mLastTimeUIArrowUpdated - kSimMinutesBetweenArrowUpdates;
                // We have to declare the lhs as MotiveChangeArrows, instead of counting on enum auto-casting.
                if (TargetUIArrow > UIArrow)
                {
                    // The arrow moves by one enum value per interval; this relies on the enum's
                    // integer order placing each intermediate arrow between the shown one and the
                    // target.
                    UIArrow = (Motives.MotiveChangeArrows)(((int)UIArrow) + 1);
                }
                else if (TargetUIArrow < UIArrow)
                {
                    UIArrow = (Motives.MotiveChangeArrows)(((int)UIArrow) - 1);
                }
            }

            if (motiveDecayEnabled)
            {
                // Reaching this point means the early out saw decay enabled, so buff triggers run
                // on every update that was not cut short; the value is truncated to int before the
                // trigger comparisons.
                UpdateMotiveBuffs(sim, Commodity, (int)value);
            }
            // Lerping to the value only matters when the UI is visible, and arrows matter
            // only when the UI is visible.
            bool updateUI = false;
            // Only these nine commodities are eased; all others, and every need of a
            // non-selectable Sim, copy the real value straight into the UI value below.
            switch (Commodity)
            {
                case CommodityKind.Fun:
                case CommodityKind.Energy:
                case CommodityKind.Bladder:
                case CommodityKind.Hygiene:
                case CommodityKind.Social:
                case CommodityKind.Hunger:
                case CommodityKind.VampireThirst:
                case CommodityKind.AlienBrainPower:
                case CommodityKind.MermaidDermalHydration:
                    updateUI = true;
                    break;
            }

            if (sim.IsSelectable)
            {
                if (updateUI)
                {
                    // hoursPassed is converted to minutes because the easing rate is per Sim
                    // minute.
                    UpdateMotiveLerp(hoursPassed * 60f);
                    return;
                }
            }

            // Update the UI accordingly
            mUIValue = mValue;
        }

        /// <summary>
        /// This function does three things:
        /// Calculates temperature change from seasons in SimTemperatures
        /// Updates sims motive with decay to calculate the new value
        /// Handles special modifiers and buffs that affect the decays
        /// 
        /// </summary>
        /// <param name="hoursPassed"></param>
        /// <param name="currentHours24"></param>
        /// <param name="sim"></param>
        /// <returns></returns>
        private float UpdateMotiveWithDecay(float hoursPassed, float currentHours24, Sim sim)
        {
            // Returns the new value without storing it; Update passes it to SetValue. Most sources
            // add to postureDelta, already multiplied by hoursPassed. If anything contributes, or
            // the current interaction lists this commodity, natural decay is skipped for this
            // update, and the result is clamped to the tuning range at the end.
            float currentValue = Value;

            bool simHasFrostyFaceBuff = false;
            // FrostyFace shifts the working temperature by kTemperatureDeltaFrostyFace so posture
            // and temperature calculations see the shifted value; the same amount is subtracted
            // again before clamping, so only the computed change survives.
            if (Commodity == CommodityKind.Temperature)
            {
                if (sim.BuffManager.HasElement(BuffNames.FrostyFace))
                {
                    simHasFrostyFaceBuff = true;
                    currentValue += SimTemperature.kTemperatureDeltaFrostyFace;
                }
            }

            InteractionInstance interaction = sim.CurrentInteraction;
            float postureDelta = 0;

            if (sim.Posture != null)
            {
                // The posture supplies its own change for this commodity; any nonzero result
                // already suppresses natural decay.
                postureDelta += sim.Posture.GetPostureMotiveDecayUpdate(currentValue, Commodity, hoursPassed);
            }

            // Children in a daycare situation also take the daycare career's motive change, when
            // that career exists.
            DaycareSituation daycareSituation = DaycareSituation.GetDaycareSituationForChild(sim);
            if (daycareSituation != null)
            {
                Daycare daycare = Daycare.GetDaycareActiveCareer();
                if (daycare != null)
                {
                    postureDelta += daycare.GetMotiveDecayUpdate(currentValue, Commodity, hoursPassed, sim);
                }
            }

            BuffManager buffManager = sim.BuffManager;
            if (Commodity == CommodityKind.Fun)
            {
                // MissingWork adds the workaholic missing-work rate to Fun, but only for Sims that
                // hold an occupation.
                if (sim.Occupation != null)
                {
                    if (buffManager.HasElement(BuffNames.MissingWork))
                    {
                        postureDelta += Career.WorkaholicTraitMissingWorkStressPerHour * hoursPassed;
                    }
                }

                // TooManyPeople, GoingWild and CryingBaby each add their per-hour amount times
                // hoursPassed; the signs come from the buff classes.
                if (buffManager.HasElement(BuffNames.TooManyPeople))
                {
                    postureDelta += BuffTooManyPeople.TooManyPeopleFunPenalty * hoursPassed;
                }

                if (buffManager.HasElement(BuffNames.GoingWild))
                {
                    postureDelta += BuffGoingWild.kFunMultiplier * hoursPassed;
                }

                if (buffManager.HasElement(BuffNames.CryingBaby))
                {
                    postureDelta += BuffCryingBaby.StressPerHour * hoursPassed;
                }

                // Add mental commodities like relaxing to motive decay
                if (sim.Posture != null && currentValue < 0.0f)
                {
                    // Relaxing and Lounging count only while fun is negative, so they ease stress
                    // upward without raising positive fun.
                    if (sim.Posture.Satisfies(CommodityKind.Relaxing, sim.Posture.Container) ||
                        sim.Posture.Satisfies(CommodityKind.Lounging, sim.Posture.Container))
                    {
                        postureDelta += kRelaxingDestressAmount * hoursPassed;
                    }
                }

                // Add swimming commodity to motives when in swimming posture
                if (sim.Posture != null && sim.Posture.Satisfies(CommodityKind.SwimmingInPool, sim.Posture.Container))
                {
                    if (!sim.HasTrait(TraitNames.Hydrophobic))
                    {
                        postureDelta += kSwimmingInPoolFunAmount * hoursPassed;
                    }
                    else
                    {
                        postureDelta -= kSwimmingInPoolFunAmount * hoursPassed;
                    }
                }
                // Reads the stored Value rather than the working value; FrostyFace only shifts
                // Temperature, so for Fun the two are equal.
                if (sim.BuffManager.HasElement(BuffNames.SoothingScenery) && (Value < kSoothingSceneryFunGainDisablePoint))
                {
                    postureDelta += kSoothingSceneryFunAmount * hoursPassed;
                }

                // Apply Carefree trait fun gain multiplier.
                if (sim.HasTrait(TraitNames.Carefree) && postureDelta > 0f)
                {
                    // Carefree scales the whole accumulated fun change, including penalties from
                    // the buffs above, but only when the net result is a gain.
                    postureDelta *= TraitTuning.CarefreeFunGainMultiplier;
                }
            }

            // Apply extra hygiene motive decay for pestilence plague buff.
            if (Commodity == CommodityKind.Hygiene)
            {
                // PestilencePlague adds extra hygiene loss here and extra energy loss further
                // down, both per hour.
                if (buffManager.HasElement(BuffNames.PestilencePlague))
                {
                    postureDelta += BuffPestilencePlague.ExtraHygieneMotiveDecayPerHour * hoursPassed;
                }
            }

            if ( Commodity == CommodityKind.MermaidDermalHydration )
            {
                // Hydration changes here only for Sims with the hidden mermaid trait: swimming or
                // scuba adds the pool rate; otherwise, during rain outdoors, a Sim on a beach
                // towel without its umbrella up, or one not holding an umbrella, gains a rate
                // indexed by intensity. DryingUp then adds its own loss on top.
                if ( sim.TraitManager.HasElement( TraitNames.MermaidHiddenTrait) )
                {
                    // if they're in the ocean or rain water, they're gaining hydration..
                    if ( sim.Posture != null &&
                        (sim.Posture.Satisfies(CommodityKind.SwimmingInPool, sim.Posture.Container) ||
                            sim.Posture.Satisfies(CommodityKind.ScubaDiving, sim.Posture.Container) ) )
                    {
                        postureDelta += OccultMermaid.kSwimmingInPoolHydrationAmount * hoursPassed;
                    }
                    else if ( Seasons.SeasonsManager.Enabled && sim.IsOutside && Seasons.SeasonsManager.IsRaining(out PrecipitationIntensity rain) )
                    {
                        //check beach towels
                        BeachTowel beachTowel = sim.Posture.Container as BeachTowel;
                        if ( ( beachTowel != null && !beachTowel.UmbrellaIsUp ) || Umbrella.SearchForHoldingUmbrellaPosture(sim) == null )
                        {
                            // kRainHydrationAmount is indexed by the intensity's integer value;
                            // intensities other than these three add nothing.
                            switch ( rain )
                            {
                                case PrecipitationIntensity.Small:
                                    postureDelta += OccultMermaid.kRainHydrationAmount[(int)PrecipitationIntensity.Small] * hoursPassed;
                                    break;
                                case PrecipitationIntensity.Medium:
                                    postureDelta += OccultMermaid.kRainHydrationAmount[( int )PrecipitationIntensity.Medium] * hoursPassed;
                                    break;
                                case PrecipitationIntensity.Large:
                                    postureDelta += OccultMermaid.kRainHydrationAmount[( int )PrecipitationIntensity.Large] * hoursPassed;
                                    break;
                            }
                        }
                    }

                    // If they possess the drying up buff they'll naturally lose hydration.
                    if ( buffManager.HasElement( BuffNames.DryingUp ) )
                    {
                        postureDelta += OccultMermaid.kDryingUpDehydrationAmount * hoursPassed;
                    }
                }

            }

            if (Commodity == CommodityKind.Energy)
            {
                if (buffManager.HasElement(BuffNames.PestilencePlague))
                {
                    postureDelta += BuffPestilencePlague.ExtraEnergyMotiveDecayPerHour * hoursPassed;
                }
            }

            if (Commodity == CommodityKind.VampireThirst)
            {
                // VampireThirst under TooMuchSun adds the buff's hourly amount, and like any
                // contribution it suppresses natural thirst decay for that update.
                if (buffManager.HasElement(BuffNames.TooMuchSun))
                {
                    postureDelta += BuffTooMuchSun.TooMuchSunHungerPerHour * hoursPassed;
                }
            }

            if (Commodity == CommodityKind.Fatigue)
            {
                // Mermaids are excluded, and only a container that is an ISwimLocation counts.
                // Example: at the default -5 per hour, half an hour changes fatigue by -2.5 in a
                // pool or -1 in the ocean, before LovesToSwim scaling.
                if (!sim.SimDescription.IsMermaid && sim.Posture != null && sim.Posture.Satisfies(CommodityKind.SwimmingInPool, sim.Posture.Container))
                {
                    if (sim.Posture.Container is ISwimLocation)
                    {
                        // Add swim commodity to motives when in pool posture
                        float postureFatigueAmount = kSwimmingInPoolFatigueAmount * hoursPassed;
                        SwimmingInPool pool = sim.Posture as SwimmingInPool;
                        if (pool != null && pool.ContainerIsOcean)
                        {
                            postureFatigueAmount = kSwimmingInOceanFatigueAmount * hoursPassed;
                        }

                        if (sim.TraitManager.HasElement(TraitNames.LovesToSwim))
                        {
                            postureFatigueAmount *= TraitTuning.kLovesToSwimFatigueMultiplier;
                        }
                        postureDelta += postureFatigueAmount;
                    }
                }
            }

            // Add swimming commodity to hygiene motives when in pool posture
            if (Commodity == CommodityKind.Hygiene && sim.Posture != null &&
                sim.Posture.Satisfies(CommodityKind.SwimmingInPool, sim.Posture.Container))
            {
                // Only a Pool container on a resort-pool lot that is unchlorinated lowers hygiene;
                // any other container leaves hygiene untouched here.
                Pool pool = sim.Posture.Container as Pool;
                if (pool != null)
                {
                    CommercialLotSubType lotSubType = pool.LotCurrent.CommercialLotSubType;
                    if (lotSubType == CommercialLotSubType.kEP12_ResortPool && !pool.IsChlorinated)
                    {
                        postureDelta += kSwimmingInUnchlorinatedResortPoolHygieneAmount * hoursPassed;
                    }
                }
            }

            // Apply the Foal Away From Mother and Mother Away From Foal buffs' social decay.
            if (Commodity == CommodityKind.Social)
            {
                // Any one of the three separation buffs applies the foal social rate once; holding
                // several of them does not stack it.
                if (buffManager.HasAnyElement(new BuffNames[] { BuffNames.FoalAwayFromMother, BuffNames.FoalMissingMother, BuffNames.MotherAwayFromFoal }))
                {
                    postureDelta += HorseManager.kFoalAwayFromMotherSocialDecayPerHour * hoursPassed;
                }
            }

            // Apply the Socialite trait Social motive decay increase.
            if (Commodity == CommodityKind.Social && sim.TraitManager.HasElement(TraitNames.SocialButterfly))
            {
                // Subtracted, so a positive tunable value speeds social loss for SocialButterfly
                // Sims.
                postureDelta -= TraitTuning.kSocialButterflySocialDecayIncrease * hoursPassed;
            }

            // Apply Aura Power decay per hour.
            if (Commodity == CommodityKind.AuraPower)
            {
                // The cost multiplier is indexed by fairy skill level and clamped to the last
                // entry for higher levels; with an empty table or a negative level it stays 1.
                // Example: with a four-entry table, skill level 7 reads index 3.
                float auraPowerMultiplier = 1.0f;
                int verifiedSkillLevel = sim.SkillManager.GetSkillLevel(SkillNames.FairyMagic);

                int numberOfAuraPowerLevels = BuffFairyAuraProjecting.kFairySkillAuraPowerCostMultiplier.Length - 1;
                if ((verifiedSkillLevel >= 0) && (numberOfAuraPowerLevels >= 0))
                {
                    if (verifiedSkillLevel <= numberOfAuraPowerLevels)
                    {
                        auraPowerMultiplier = BuffFairyAuraProjecting.kFairySkillAuraPowerCostMultiplier[verifiedSkillLevel];
                    }
                    else
                    {
                        auraPowerMultiplier = BuffFairyAuraProjecting.kFairySkillAuraPowerCostMultiplier[
                            numberOfAuraPowerLevels];
                    }
                }

                // The queen scaler multiplies the skill multiplier, and each projected aura buff
                // present subtracts its own hourly cost times that product, so two active auras
                // cost both amounts.
                if (sim.TraitManager.HasElement(TraitNames.FairyQueen))
                {
                    auraPowerMultiplier *= OccultFairy.kFairyPowerDrainScalerForQueen;
                }

                if (sim.BuffManager.HasElement(BuffNames.FairyAuraProjectingSoothe))
                {
                    postureDelta -= BuffFairyAuraProjecting.BuffInstanceSootheAura.kAuraPowerCostPerHour *
                        auraPowerMultiplier * hoursPassed;
                }
                if (sim.BuffManager.HasElement(BuffNames.FairyAuraProjectingCreative))
                {
                    postureDelta -= BuffFairyAuraProjecting.BuffInstanceCreativeAura.kAuraPowerCostPerHour *
                        auraPowerMultiplier * hoursPassed;
                }
                if (sim.BuffManager.HasElement(BuffNames.FairyAuraProjectingMind))
                {
                    postureDelta -= BuffFairyAuraProjecting.BuffInstanceMindAura.kAuraPowerCostPerHour *
                        auraPowerMultiplier * hoursPassed;
                }
            }

            if (Commodity == CommodityKind.Temperature && GameUtils.IsInstalled(ProductVersion.EP8))
            {
                // The returned change is multiplied by hoursPassed before being added; this branch
                // runs only when the EP8 content is installed.
                float tempDelta = SimTemperature.CalculateSimTemperatureChangeAndBuffs(sim, hoursPassed, currentValue);
                postureDelta += tempDelta * hoursPassed;
            }

            // Academic performance rises only inside an academic situation, scaled by course-load
            // and term-length tables indexed from zero, so one course per day reads the first
            // course-load entry.
            if (Commodity == CommodityKind.AcademicPerformance && sim.Autonomy.SituationComponent.InSituationOfType(
                typeof(AcademicSituationBase)))
            {
                postureDelta += (AcademicSituationBase.kAcademicPerformancePerHour *
                    hoursPassed * AcademicCourse.kCourseLoadMultipliersToAcademicPerformance[
                        sim.OccupationAsAcademicCareer.NumberOfCoursesPerDay - 1] *
                    AcademicCourse.kTermLengthMultipliersToAcademicPerformance[(int)
                    AcademicCareer.sTermLengthEx - 1]);    // minus one because off by one occurred
            }

            // AbsorbingSunlight adds battery power per hour, and being nonzero it replaces the
            // battery's natural decay for that update.
            if (Commodity == CommodityKind.BatteryPower && sim.BuffManager.HasElement(BuffNames.AbsorbingSunlight))
            {
                postureDelta += TraitChip.kAbsorbingSunlightBatteryPowerMotivePerHour * hoursPassed;
            }

            bool disableDecay = false;
            // Every MotiveDelta for this commodity sets disableDecay, even a disabled one, so an
            // interaction that lists the commodity always replaces natural decay for this update.
            if (interaction != null)
            {
                // Apply an interaction delta.
                foreach (MotiveDelta motiveDelta in interaction.MotiveDeltas)
                {
                    if (motiveDelta.Motive == Commodity)
                    {
                        disableDecay = true;
                        if (motiveDelta.Enabled)
                        {
                            // Deltas apply above zero or at-or-below zero according to their
                            // flags. With decay-to-zero tuning and a delta limited to one side,
                            // the total postureDelta, posture and buff parts included, is clamped
                            // so the value stops at zero. Example: value 30 with an above-zero
                            // delta of -60 over one hour gives max(-60, -30) = -30, ending at 0;
                            // value -20 with a below-zero delta of +50 gives min(50, 20) = 20,
                            // also ending at 0.
                            if (motiveDelta.EnabledAboveZero && currentValue > 0)
                            {
                                postureDelta += motiveDelta.ChangePerHour * motiveDelta.Multiplier * hoursPassed;

                                // I.E. don't allow hunger to restore beyond 0, if we're currently at 0.
                                // If we're currently at -50, adding 60 is fine.
                                if (Tuning.DecayToZero && !motiveDelta.EnabledBelowZero)
                                {
                                    postureDelta = Math.Max(postureDelta, -currentValue);
                                }
                            }
                            else if (motiveDelta.EnabledBelowZero && currentValue <= 0)
                            {
                                postureDelta += motiveDelta.ChangePerHour * motiveDelta.Multiplier * hoursPassed;
                                if (Tuning.DecayToZero && !motiveDelta.EnabledAboveZero)
                                {
                                    postureDelta = Math.Min(postureDelta, -currentValue);
                                }
                            }
                        }

                        // Inside the matching MotiveDelta, Carefree scales a positive fun total
                        // and LaidbackLemon a negative one, both acting on the whole accumulated
                        // postureDelta.
                        if (Commodity == CommodityKind.Fun)
                        {
                            if (postureDelta > 0 && sim.HasTrait(TraitNames.Carefree))
                            {
                                postureDelta *= TraitTuning.CarefreeFunGainMultiplier;
                            }
                            else if (postureDelta < 0 && buffManager.HasElement(BuffNames.LaidbackLemon))
                            {
                                postureDelta *= BuffLaidbackLemon.LaidbackLemonFunLossMultiplier;
                            }
                        }
                        // EfficientChip boosts only positive BatteryPower totals while an
                        // interaction lists that commodity.
                        if (Commodity == CommodityKind.BatteryPower)
                        {
                            if (postureDelta > 0 && sim.HasTrait(TraitNames.EfficientChip))
                            {
                                postureDelta *= TraitTuning.EfficientChipBatteryPowerGainMultiplier;
                            }
                        }
                    }
                }

            }

            if (sim.IsHorse)
            {
                // Add horse exercise commodity to motives as they are moving
                if (Commodity == CommodityKind.HorseExercise && sim.IsRouting)
                {
                    // Determine walk style
                    Sim.WalkStyle walkStyle = sim.SimRoutingComponent.CurrentWalkStyle;

                    // Any walk style not listed counts as galloping; the two speedboat styles add
                    // nothing.
                    switch (walkStyle)
                    {
                        case Sim.WalkStyle.GhostWalk:
                        case Sim.WalkStyle.PetWalk:
                            postureDelta += kHorseExerciseIncreaseWalking;
                            break;
                        case Sim.WalkStyle.PetTrot:
                            postureDelta += kHorseExerciseIncreaseTrotting;
                            break;
                        case Sim.WalkStyle.Speedboat:
                        case Sim.WalkStyle.SpeedboatFast:
                            break;
                        default:
                            postureDelta += kHorseExerciseIncreaseGalloping;
                            break;
                    }

                    // Apply EquineZenPet's Motive and Relationship rate multiplier.
                    if (sim.TraitManager.HasElement(TraitNames.EquineZenPet))
                    {
                        // EquineZenPet multiplies the entire accumulated change, not only the
                        // exercise amount added just above.
                        postureDelta *= TraitTuning.EquineZenMultiplier;
                    }
                }

                if (sim.BeingRiddenPosture != null)
                {
                    // kBenefitHorseCommoditiesToUpdate and its Deltas array are parallel; the
                    // first matching commodity adds its delta once per update, not scaled by
                    // hoursPassed.
                    for (int i = 0; i < BeingRiddenPosture.kBenefitHorseCommoditiesToUpdate.Length; i++)
                    {
                        if (BeingRiddenPosture.kBenefitHorseCommoditiesToUpdate[i] == Commodity)
                        {
                            postureDelta += BeingRiddenPosture.kBenefitHorseCommoditiesToUpdateDeltas[i];
                            break;
                        }
                    }
                }
            }

            // A rider takes the rider-side parallel arrays the same way, whatever its species.
            if (sim.RidingPosture != null)
            {
                for (int i = 0; i < BeingRiddenPosture.kBenefitSimCommoditiesToUpdate.Length; i++)
                {
                    if (BeingRiddenPosture.kBenefitSimCommoditiesToUpdate[i] == Commodity)
                    {
                        postureDelta += BeingRiddenPosture.kBenefitSimCommoditiesToUpdateDeltas[i];
                        break;
                    }
                }
            }

            if (Seasons.SeasonsManager.Enabled && Commodity == CommodityKind.Temperature)
            {
                // The trait multipliers apply only when the change pushes further in the direction
                // the Sim is already on: cooling while at or below zero for LovesTheCold, warming
                // while at or above zero for LovesTheHeat.
                TraitManager traits = sim.TraitManager;

                // Apply temperature-dependent trait multipliers.
                if (currentValue <= 0.0f && postureDelta < 0 && traits.HasElement(TraitNames.LovesTheCold))
                {
                    postureDelta *= SimTemperature.kTempMultiplierForLovesTheColdTrait;
                }

                if (currentValue >= 0.0f && postureDelta > 0 && traits.HasElement(TraitNames.LovesTheHeat))
                {
                    postureDelta *= SimTemperature.kTempMultiplierForLovesTheHeatTrait;
                }
            }

            // Any nonzero contribution or a listing interaction replaces natural decay; the empty
            // branches below then skip decay in specific places, and only the last branch applies
            // tuning decay.
            if (postureDelta != 0 || disableDecay)
            {
                currentValue += postureDelta;
            }
            else if (Commodity == CommodityKind.Bladder && sim.LotCurrent.IsWorldLot)
            {
                // Don't do bladder decay on unowned, unvisited world lots,
                // because motive decay will override potty training loss.
            }
            else if (Commodity == CommodityKind.Bladder &&
                sim.LotCurrent.IsCommunityLot && !sim.LotCurrent.SatisfiesCommodity(CommodityKind.Bladder))
            {
                // Don't do bladder decay on community lots unless the community lot has a bathroom
            }
            else if (Commodity == CommodityKind.Bladder && TombRoomManager.IsObjectInATombRoom(sim))
            {
                // Don't do bladder decay if the Sim in inside a tomb room
            }
            else if (Commodity == CommodityKind.Social && sim.Conversation != null)
            {
                // Don't do social decay when there is a conversation already going on.
            }
            else
            {
                // Each multiplier starts at 1 and is set per commodity. Some traits assign rather
                // than multiply, so the later assignment wins: a VampireThirst Sim with both
                // HardlyHungry and SuperVampire uses only the SuperVampire factor.
                float sleepMultiplier = 1.0f;
                float traitMultiplier = 1.0f;
                float statusMultiplier = 1.0f;
                float fullMoonMultiplier = 1.0f;

                switch (Commodity)
                {
                    case CommodityKind.Bladder:
                        if (sim.IsSleeping)
                        {
                            sleepMultiplier *= kBladderMultiplierWhileSleeping;
                        }

                        if (sim.Motives.SimIsAWereWolf())
                        {
                            statusMultiplier = TraitTuning.LycanthropyWerewolfSlowingBladderMotives;
                        }
                        break;

                    case CommodityKind.Hunger:
                        if (sim.IsSleeping)
                        {
                            sleepMultiplier *= kHungerMultiplierWhileSleeping;
                        }

                        // HardlyHungry assigns the hunger factor; PiggyPet, licorice and
                        // HungerResolved then multiply onto it.
                        if (sim.HasTrait(TraitNames.HardlyHungry))
                        {
                            traitMultiplier = TraitTuning.HardlyHungryHungerDecayMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.PiggyPet))
                        {
                            traitMultiplier *= TraitTuning.PiggyPetHungerDecayMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.HerbLicorice))
                        {
                            traitMultiplier *= Licorice.HungerDecayMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.HungerResolved))
                        {
                            traitMultiplier *= BuffHungerResolved.kHungerMultiplier;
                        }
                        break;

                    case CommodityKind.Fun:
                        if (sim.IsSleeping)
                        {
                            sleepMultiplier *= kFunMultiplierWhileSleeping;
                        }

                        if (sim.HasTrait(TraitNames.PlayfulPet))
                        {
                            traitMultiplier *= TraitTuning.PlayfulPetFunDecayMultiplier;
                        }
                        if (sim.Motives.SimIsAWereWolf())
                        {
                            statusMultiplier = TraitTuning.LycanthropyWerewolfSlowingFunMotives;
                        }
                        break;

                    case CommodityKind.VampireThirst:
                        if (sim.HasTrait(TraitNames.HardlyHungry))
                        {
                            traitMultiplier = TraitTuning.HardlyHungryVampireThirstDecayMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.SuperVampire))
                        {
                            traitMultiplier = OccultVampire.kSuperVampireThirstDecayMultiplier;
                        }

                        break;

                    case CommodityKind.Hygiene:
                        if (sim.HasTrait(TraitNames.PermaClean))
                        {
                            traitMultiplier = TraitTuning.PermaCleanHygieneDecayMultiplier;
                        }
                        break;

                    case CommodityKind.HorseExercise:
                        // All horse exercise factors multiply together, so several of these traits
                        // stack.
                        if (sim.HasTrait(TraitNames.AgilePet))
                        {
                            traitMultiplier *= TraitTuning.AgilePetExerciseDecayMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.HatesJumpingPet))
                        {
                            traitMultiplier *= TraitTuning.HatesJumpingExerciseDecayMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.FastPet))
                        {
                            traitMultiplier *= TraitTuning.FastPetRacingSkillMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.PlayfulPet))
                        {
                            traitMultiplier *= TraitTuning.PlayfulHorseExerciseDecayMultiplier;
                        }
                        break;

                    case CommodityKind.Social:
                        // PlayfulPet slows social only for horses here; IndependentPet and
                        // TotalBeliever apply to any Sim.
                        if (sim.IsHorse && sim.HasTrait(TraitNames.PlayfulPet))
                        {
                            traitMultiplier *= TraitTuning.PlayfulHorseSocialDecayMultiplier;
                        }

                        if (sim.HasTrait(TraitNames.IndependentPet))
                        {
                            traitMultiplier *= TraitTuning.IndependentPetSocialDecayMultiplier;
                        }

                        if (buffManager.HasElement(BuffNames.TotalBeliever))
                        {
                            traitMultiplier *= BuffTotalBeliever.SocialLossMultiplier;
                        }
                        break;

                    case CommodityKind.HorseThirst:
                        if (sim.TraitManager.HasElement(TraitNames.DesertPonyPet))
                        {
                            traitMultiplier *= TraitTuning.kDesertPonyHorseThirstMultiplier;
                        }
                        break;

                    case CommodityKind.BatteryPower:
                        // BatteryPower and Maintenence read their quality tables only for quality
                        // levels 0 to 10; any other level, or a Sim without robot data, leaves the
                        // factor at 1.
                        CASRobotData botData = sim.SimDescription.SupernaturalData as CASRobotData;
                        if (botData != null && botData.BotQualityLevel >= 0 && botData.BotQualityLevel <= 10)
                        {
                            traitMultiplier *= OccultRobot.kQualityModifiersBatteryPower[botData.BotQualityLevel];
                        }
                        break;

                    case CommodityKind.Maintenence:
                        CASRobotData maintenanceBotData = sim.SimDescription.SupernaturalData as CASRobotData;
                        if (maintenanceBotData != null && maintenanceBotData.BotQualityLevel >= 0 && maintenanceBotData.BotQualityLevel <= 10)
                        {
                            traitMultiplier *= OccultRobot.kQualityModifiersMaintenance[maintenanceBotData.BotQualityLevel];
                        }
                        if (sim.TraitManager.HasElement(TraitNames.EfficientChip))
                        {
                            traitMultiplier *= TraitTuning.EfficientChipMaintenenceDecayMultiplier;
                        }
                        break;

                    case CommodityKind.PetSkillFatigue:
                        // Each kind of trait assigns rather than multiplies the factor, and the
                        // check below restores 1 when both kinds are present.
                        bool hasNegativeFatigueTrait = sim.TraitManager.HasAnyElement(TraitTuning.TraitsThatAffectPetSkillFatigueNegatively);
                        if (hasNegativeFatigueTrait)
                        {
                            traitMultiplier = TraitTuning.PetSkillFatigueNegativeEffectMultiplier;
                        }

                        bool hasPositiveFatigueTrait = sim.TraitManager.HasAnyElement(TraitTuning.TraitsThatAffectPetSkillFatiguePositively);
                        if (hasPositiveFatigueTrait)
                        {
                            traitMultiplier = TraitTuning.PetSkillFatiguePositiveEffectMultiplier;
                        }

                        // Both kinds of traits cancel each other out.
                        if (hasNegativeFatigueTrait && hasPositiveFatigueTrait)
                        {
                            traitMultiplier = 1.0f;
                        }
                        break;

                    case CommodityKind.SkillInfluenceNerd:
                        // Influence commodities scale by the matching skill's commodity modifier
                        // only when the Sim has both the trait and that skill.
                        if (sim.TraitManager.HasElement(TraitNames.InfluenceNerd))
                        {
                            Skill nerdSkill = sim.SkillManager.GetElement(SkillNames.InfluenceNerd);
                            if (nerdSkill != null)
                            {
                                traitMultiplier *= nerdSkill.GetCommodityMod();
                            }
                        }
                        break;

                    case CommodityKind.SkillInfluenceRebel:
                        if (sim.TraitManager.HasElement(TraitNames.InfluenceRebel))
                        {
                            Skill rebelSkill = sim.SkillManager.GetElement(SkillNames.InfluenceRebel);
                            if (rebelSkill != null)
                            {
                                traitMultiplier *= rebelSkill.GetCommodityMod();
                            }
                        }
                        break;

                    case CommodityKind.SkillInfluenceSocialite:
                        if (sim.TraitManager.HasElement(TraitNames.InfluenceSocialite))
                        {
                            Skill socialiteSkill = sim.SkillManager.GetElement(SkillNames.InfluenceSocialite);
                            if (socialiteSkill != null)
                            {
                                traitMultiplier *= socialiteSkill.GetCommodityMod();
                            }
                        }
                        break;
                }

                // Energy while not sleepy ignores the tuning's decay type and derives a waking
                // rate from how fast bed sleep restores energy. The gain rate is read once from
                // the bed-sleep tuning and cached on the Sim's motives; float.MinValue marks it as
                // unset, and it stays unset when that tuning or its Energy output is missing.
                if (Commodity == CommodityKind.Energy && !sim.Motives.IsSleepy())
                {
                    if (sim.Motives.EnergyGainRate == float.MinValue)
                    {
                        InteractionTuning bedSleepTuning = null;
                        InteractionTuning.sAllTunings.TryGetValue(Motives.kBedSleepTuningSignature, out bedSleepTuning);
                        if (bedSleepTuning != null)
                        {
                            foreach (CommodityChange commodityChange in bedSleepTuning.mTradeoff.mOutputs)
                            {
                                if (commodityChange.Commodity == CommodityKind.Energy)
                                {
                                    sim.Motives.EnergyGainRate = commodityChange.mActualValue * commodityChange.mMultiplier;
                                }
                            }
                        }
                    }

                    // The werewolf factor and the full-moon factor are applied separately from
                    // traitMultiplier; the full-moon slowdown covers fairies, witches, vampires,
                    // werewolves and zombies.
                    if (sim.Motives.SimIsAWereWolf())
                    {
                        statusMultiplier = TraitTuning.LycanthropyWerewolfSlowingEnergyMotives;
                    }

                    if (SimClock.IsFullMoon())
                    {
                        if (sim.SimDescription.IsFairy || sim.SimDescription.IsWitch ||
                            sim.SimDescription.IsVampire || sim.SimDescription.IsWerewolf ||
                            sim.SimDescription.IsZombie)
                        {
                            fullMoonMultiplier = TraitTuning.kOccultSlowingEnergyMotives;
                        }
                    }

                    // The lazy and hyper traits assign the factor, so HyperPet wins over the lazy
                    // traits, and only then do the buff decay multipliers multiply in.
                    if (sim.HasTrait(TraitNames.LazyPet) || sim.HasTrait(TraitNames.LazyHorse))
                    {
                        traitMultiplier = TraitTuning.LazyPetEnergyDecayMultiplier;
                    }

                    if (sim.HasTrait(TraitNames.HyperPet))
                    {
                        traitMultiplier = TraitTuning.HyperPetEnergyDecayMultiplier;
                    }

                    traitMultiplier *= GetCommodityDecayMultiplier(sim);

                    float egr = sim.Motives.EnergyGainRate;
                    float efts = sim.Motives.EnergyFromFullToSleepy();
                    // Waking decay spreads the full-to-sleepy drop over the hours not spent
                    // sleeping. Example: 150 points from full to sleepy at a gain of 50 per hour
                    // means 3 hours of sleep; with kEnergyHoursInDay at 24, the loss is 150 / 21 ≈
                    // 7.14 per hour.
                    float dailyDecay = efts / ( Motives.kEnergyHoursInDay - (efts / egr) );
                    Decay = -dailyDecay;

                    // Decay records the unscaled rate, while the value change also includes the
                    // trait, werewolf and full-moon factors.
                    currentValue -= dailyDecay * hoursPassed * traitMultiplier * statusMultiplier * fullMoonMultiplier;
                }
                else
                {
                    // Other commodities, and Energy while the Sim is sleepy, fall through to the
                    // tuning's decay type.
                    traitMultiplier *= GetCommodityDecayMultiplier(sim);

                    // Use the motive tuning to determine how to decay this motive
                    switch (Tuning.DecayType)
                    {
                        case DecayType.DecayToZero:
                            // Only this decay type passes the sleep and trait factors on;
                            // UpdateDecayToZero decides which path uses them.
                            UpdateDecayToZero(Commodity, sim, ref currentValue, currentHours24, hoursPassed, sleepMultiplier, traitMultiplier);
                            break;
                        case DecayType.NoDecay:
                            Decay = 0;
                            break;
                        case DecayType.FixedDecay:
                            // FixedDecay treats DecayValue as the hours needed to drain the whole
                            // range from Max to Min. Example: a range of 200 and 20 hours over
                            // half an hour give a drop of 5 and a Decay of -10 per hour, both then
                            // scaled by the sleep and trait factors. A zero DecayValue skips decay
                            // and leaves Decay as it was.
                            if (Tuning.DecayValue != 0)
                            {
                                float decayTime = Tuning.DecayValue;
                                // A Sim gaining a visible, unmaxed skill takes the skill manager's
                                // pet fatigue rate as its drain time, provided that rate is
                                // nonzero.
                                if (Commodity == CommodityKind.PetSkillFatigue && sim.SkillManager.IsGainingAnyVisibleNonMaxedSkill())
                                {
                                    float petSkillFatigueRate = sim.SkillManager.GetPetSkillFatigueRate();
                                    if (petSkillFatigueRate != 0)
                                    {
                                        decayTime = petSkillFatigueRate;
                                    }
                                }

                                if (Commodity == CommodityKind.Hygiene && buffManager.HasElement(BuffNames.UnnaturallyClean))
                                {
                                    decayTime *= kUnaturallyCleanDecayMultiplier;
                                }

                                // The fraction is capped at 1, so a long update drains at most the
                                // full range in one step; negative elapsed time with a positive
                                // drain time changes nothing.
                                float percentDecay = hoursPassed / decayTime;
                                if (percentDecay > 1)
                                    percentDecay = 1;

                                if (percentDecay < 0 && decayTime > 0)
                                    percentDecay = 0;
                                Decay = -(Tuning.Max - Tuning.Min) / decayTime;
                                float motiveChange = (Tuning.Max - Tuning.Min) * percentDecay;
                                Decay *= sleepMultiplier * traitMultiplier;
                                currentValue -= motiveChange * sleepMultiplier * traitMultiplier;
                            }
                            break;
                        case DecayType.DecayFromAutoSatisfy:
                            // The tuning's decay curve gives a signed rate for this hour, which is
                            // added rather than subtracted.
                            Decay = Tuning.GetDecay(currentHours24);
                            float motive = Decay * hoursPassed;
                            currentValue += motive * sleepMultiplier * traitMultiplier;
                            break;
                        case DecayType.VariableDecayByMoodlet:
                            {
                                // Decay based on the motive's current value.
                                Decay = CalculateDecayByMoodlet(currentValue);
                                float dec = Decay * hoursPassed;

                                // The potion, buzz and pet-pregnancy factors scale only this
                                // update's change; Decay keeps the unscaled moodlet rate.
                                if (PotionBladderDecayOverride && Commodity == CommodityKind.Bladder)
                                {
                                    dec *= kPotionBladderDecayMultiplier;
                                }

                                if (sim.BuffManager.HasElement(BuffNames.OrganicOldJoeBuzz))
                                {
                                    BuffOrganicOldJoeBuzz.BuffInstanceOrganicOldJoeBuzz buzzElement = sim.BuffManager.GetElement(BuffNames.OrganicOldJoeBuzz) as BuffOrganicOldJoeBuzz.BuffInstanceOrganicOldJoeBuzz;

                                    if(buzzElement != null)
                                    {
                                        dec *=  buzzElement.GetBladderMultiplier();
                                    }
                                }

                                // Pregnant pets change faster only for Bladder and Hunger; other
                                // commodities on this decay type are unaffected.
                                if (PregnantMotiveDecay && sim.IsPet)
                                {
                                    if (Commodity == CommodityKind.Bladder)
                                    {
                                        dec *= kPetPregnancyBladderDecayMultiplier;
                                    }
                                    else if (Commodity == CommodityKind.Hunger)
                                    {
                                        dec *= kPetPregnancyHungerDecayMultiplier;
                                    }
                                }

                                currentValue += dec * sleepMultiplier * traitMultiplier;
                                break;
                            }
                    }
                }
            }

            if (simHasFrostyFaceBuff)
            {
                currentValue -= SimTemperature.kTemperatureDeltaFrostyFace;
            }

            // Clamping runs on every path through this method, including when natural decay was
            // skipped; with Seasons enabled, the Temperature range is narrowed before that.
            float minVal = Tuning.Min;
            float maxVal = Tuning.Max;

            // Don't bet that motive's already clamped.
            // Note:  Not clamping here means we would go outside the min and max range!
            if (Commodity == CommodityKind.Temperature && Seasons.SeasonsManager.Enabled)
            {
                if (sim.OccultManager != null)
                {
                    // OR-ing the mask with the current types equals the mask only when every
                    // current occult bit is temperature-capable; any other bit caps both ends,
                    // while a Sim whose types are exactly Vampire and not otherwise capped only
                    // has its minimum raised.
                    OccultTypes types = sim.OccultManager.CurrentOccultTypes;

                    // Sims with occult types outside the temperature-capable set have capped temperature ranges,
                    // unless they are imaginary friends who are not wearing the special outfit.
                    bool hasCappedOccult = ((types | SimTemperature.kOccultsThatCanHaveSimTemperature)
                        != SimTemperature.kOccultsThatCanHaveSimTemperature);

                    OccultImaginaryFriend imaginaryFriend;
                    // An imaginary friend that is not wearing its special outfit is treated as
                    // uncapped.
                    if(hasCappedOccult && 
                        OccultImaginaryFriend.TryGetOccultFromSim(sim,out imaginaryFriend) && 
                        imaginaryFriend.IsWearingSpecialOutfit == false)
                    {
                        hasCappedOccult = false;
                    }

                    if (hasCappedOccult)
                    {
                        minVal = SimTemperature.kOccultTemperatureRangeCaps[0];
                        maxVal = SimTemperature.kOccultTemperatureRangeCaps[1];
                    }
                    else if (types == OccultTypes.Vampire)
                    {
                        minVal = SimTemperature.kOccultTemperatureRangeCaps[0];
                    }
                }

                // These later checks override the occult caps, and PolarBearClub runs last, so its
                // zero minimum wins over ImmuneToCold.
                if (sim.TraitManager.HasElement(TraitNames.ImmuneToCold))
                {
                    minVal = SimTemperature.kTempCapImmuneToCold;
                }

                if (sim.TraitManager.HasElement(TraitNames.ImmuneToHeat))
                {
                    maxVal = SimTemperature.kTempCapImmuneToHeat;
                }

                if (sim.BuffManager.HasElement(BuffNames.PolarBearClub))
                {
                    minVal = 0;
                }
            }

            currentValue = MathUtils.Clamp(currentValue, minVal, maxVal);
            return currentValue;
        }

        /// <summary>
        /// Multiplies together the per-commodity factors of the three decay-modifier buff slots; an
        /// absent slot contributes 1. Example: factors 0.5 and 2 in two slots cancel out to 1.
        /// </summary>
        private float GetCommodityDecayMultiplier(Sim sim)
        {
            float multiplier = 1.0f;

            BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier multiplierElement = sim.BuffManager.GetElement(BuffNames.CommodityDecayModifier)
                as BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier;

            if (multiplierElement != null)
            {
                multiplier *= multiplierElement.GetCommodityMultiplier(Commodity);
            }

            multiplierElement = sim.BuffManager.GetElement(BuffNames.CommodityDecayModifier1)
                as BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier;

            if (multiplierElement != null)
            {
                multiplier *= multiplierElement.GetCommodityMultiplier(Commodity);
            }

            multiplierElement = sim.BuffManager.GetElement(BuffNames.CommodityDecayModifier2)
                as BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier;

            if (multiplierElement != null)
            {
                multiplier *= multiplierElement.GetCommodityMultiplier(Commodity);
            }

            return multiplier;
        }

        #region Logging
        /// <summary>
        /// The Conditional attribute removes calls to this method, including evaluation of their
        /// arguments, from builds that do not define EA_LOG_ENABLED; it logs only physical motives.
        /// </summary>
        [Conditional("EA_LOG_ENABLED")]
        private static void LogMotive(IActor sim, float currentValue, float newVal, CommodityKind kind)
        {
            if (CommodityTest.IsPhysicalMotive(kind))
            {
                ((ISacsAware)sim).LogDebugOutput(sim.Name, kind.ToString(), kind.ToString() + " was autosatisfied from " + currentValue + " -> " + newVal.ToString(),
                    "MetaAutonomy", "Auto-Satisfy Motives");
            }
        }
        #endregion

        #region Fix issues with motives & buffs
        /// <summary>
        /// True only for these seven commodity kinds; every other kind returns false.
        /// </summary>
        public bool MotiveHasSeriousFailureCondition
        {
            get
            {
                switch (Commodity)
                {
                    case CommodityKind.Temperature:
                    case CommodityKind.Bladder:
                    case CommodityKind.Hunger:
                    case CommodityKind.Energy:
                    case CommodityKind.VampireThirst:
                    case CommodityKind.AlienBrainPower:
                    case CommodityKind.MermaidDermalHydration:
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Snaps the display to the real value, bypassing the gradual easing of UpdateMotiveLerp.
        /// </summary>
        public void UpdateUIValue()
        {
            mUIValue = mValue;
        }

        /// <summary>
        /// Convenience overload that always checks rewards and the cheat first.
        /// </summary>
        public void SetValue(Sim sim, float newValue, float hoursPassed)
        {
            SetValue(sim, newValue, hoursPassed, true);
        }

        public void SetValue(Sim sim, float newValue, float hoursPassed, bool bCheckRewardsAndCheats)
        {

            // Rewards and the cheat may already have forced the value to maximum; returning keeps
            // the caller's value from overwriting it.
            if (bCheckRewardsAndCheats)
            {
                if (CheckLifetimeRewards(sim))
                {
                    return;
                }

                if (CheckMotiveCheat(sim))
                {
                    return;
                }
            }

            // Disabled or frozen motives ignore the write entirely, leaving Delta and the target
            // arrow as they were.
            if (mInstanceDisabled)
            {
                return;
            }

            if (!mInstanceHasDecay)
            {
                return;
            }

            // Moodlets with a decay rate greater than the fun gain rate would otherwise produce
            // a wrong Delta and thus a wrong arrow next to the fun motive.
            // This must be done before the Delta is calculated, so the value is clamped for Tranquil.
            if (sim != null && Commodity == CommodityKind.Fun && sim.BuffManager.HasElement(BuffNames.Tranquil))
            {
                newValue = Math.Max(newValue, 0.0f);
            }

            // Delta is the per-hour rate from the old Value, so it must be computed before Value
            // is assigned. Example: 40 to 35 over 0.25 hours gives -20. With hoursPassed zero the
            // previous Delta is kept.
            if (hoursPassed != 0)
                Delta = (newValue - Value) / hoursPassed;

            // Each bar commodity uses its own limit array: AlienBrainPower, BatteryPower and
            // Maintenence use the Energy limits, MermaidDermalHydration the Hygiene limits and
            // VampireThirst the Hunger limits. Other commodities leave the target arrow alone.
            switch (Commodity)
            {
                case CommodityKind.Fun:
                    SetMotiveUIArrows(sim, kFunMotiveArrowLimits, CommodityKind.Fun);
                    break;
                case CommodityKind.Energy:
                case CommodityKind.AlienBrainPower:
                    SetMotiveUIArrows(sim, kEnergyMotiveArrowLimits, CommodityKind.Energy);
                    break;
                case CommodityKind.Bladder:
                    SetMotiveUIArrows(sim, kBladderMotiveArrowLimits, CommodityKind.Bladder);
                    break;
                case CommodityKind.Hygiene:
                case CommodityKind.MermaidDermalHydration:
                    SetMotiveUIArrows(sim, kHygieneMotiveArrowLimits, CommodityKind.Hygiene);
                    break;
                case CommodityKind.Social:
                    SetMotiveUIArrows(sim, kSocialMotiveArrowLimits, CommodityKind.Social);
                    break;
                case CommodityKind.Hunger:
                case CommodityKind.VampireThirst:
                    SetMotiveUIArrows(sim, kHungerMotiveArrowLimits, CommodityKind.Hunger);
                    break;
                case CommodityKind.DogDestruction:
                    SetMotiveUIArrows(sim, kDogDestructionMotiveArrowLimits, CommodityKind.DogDestruction);
                    break;
                case CommodityKind.CatScratch:
                    SetMotiveUIArrows(sim, kCatScratchMotiveArrowLimits, CommodityKind.CatScratch);
                    break;
                case CommodityKind.HorseExercise:
                    SetMotiveUIArrows(sim, kHorseExerciseMotiveArrowLimits, CommodityKind.HorseExercise);
                    break;
                case CommodityKind.HorseThirst:
                    SetMotiveUIArrows(sim, kHorseThirstMotiveArrowLimits, CommodityKind.HorseThirst);
                    break;
                case CommodityKind.BatteryPower:
                    SetMotiveUIArrows(sim, kEnergyMotiveArrowLimits, CommodityKind.BatteryPower);
                    break;
                case CommodityKind.Maintenence:
                    SetMotiveUIArrows(sim, kEnergyMotiveArrowLimits, CommodityKind.Maintenence);
                    break;
            }

            // Goes through the Value setter, so insatiable tuning still discards the write after
            // Delta and the arrows were updated.
            Value = newValue;
        }

        /// <summary>
        /// Chooses TargetUIArrow from Delta. If the current interaction does not update this kind,
        /// natural change shows at most a single arrow and only in timed windows; otherwise the six
        /// limits grade the arrow by rate.
        /// </summary>
        public void SetMotiveUIArrows(Sim sim, float[] MotiveArrowLimits, CommodityKind kind)
        {
            if (MotiveArrowLimits.Length != 6)
            {
                return;
            }

            // kind is what the interaction is asked about, so an AlienBrainPower or
            // MermaidDermalHydration motive checks for an Energy or Hygiene update.
            if (sim.CurrentInteraction == null || !sim.CurrentInteraction.HasCommodityUpdate(kind))
            {
                float currentMinutes = SimClock.ElapsedTime(TimeUnit.Minutes);
                // A new cycle starts once the previous window has fully passed. Example: a reset
                // at minute 100 with length 3 shows no arrow until 104 and one arrow from 104
                // until 107.
                if (currentMinutes >= (UIArrowDecayTime + UIArrowDecayLength))
                {
                    UIArrowDecayTime = currentMinutes + kSimMinutesNoDecayArrow;
                    UIArrowDecayLength = RandomUtil.RandomChance01(kSimMinutesNoDecayTimeChance) ?
                        kSimMinutesNoDecayLongerArrowTime : kSimMinutesNoDecayShorterArrowTime;
                }
                if (Delta == 0 || (currentMinutes < UIArrowDecayTime))
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.None;
                }
                else if (Delta < 0)
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.OneNegativeArrow;
                }
                else
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.OnePositiveArrow;
                }
            }
            else
            {
                // Negative limits are tested from most to least severe, then positive ones.
                // Example with the default limits: Delta -25 gives two down arrows, 25 two up
                // arrows, and 0.5 none because it lies between -1 and 1.
                if (Delta <= MotiveArrowLimits[0])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.ThreeNegativeArrow;
                }
                else if (Delta <= MotiveArrowLimits[1])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.TwoNegativeArrow;
                }
                else if (Delta <= MotiveArrowLimits[2])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.OneNegativeArrow;
                }
                else if (Delta >= MotiveArrowLimits[5])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.ThreePositiveArrow;
                }
                else if (Delta >= MotiveArrowLimits[4])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.TwoPositiveArrow;
                }
                else if (Delta >= MotiveArrowLimits[3])
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.OnePositiveArrow;
                }
                else
                {
                    TargetUIArrow = Motives.MotiveChangeArrows.None;
                }
            }
        }

        /// <summary>
        /// Fun has its own age- and trait-dependent rates; every other decay-to-zero commodity
        /// reads the tuning's decay curve.
        /// </summary>
        private float CalculateDecayToZero(CommodityKind commodity, Sim sim, float currentValue, float currentHours24)
        {
            switch (commodity)
            {
                case CommodityKind.Fun:
                    return CalculateFunDecay(sim, currentValue);
                default:
                    return CalculateDefaultDecayToZero(sim, currentValue, currentHours24);
            }
        }

        /// <summary>
        /// Only UpdateFun uses sleepMultiplier and traitMultiplier; the default path receives
        /// neither, so decay-to-zero commodities other than Fun ignore sleep and trait factors.
        /// </summary>
        public void UpdateDecayToZero(CommodityKind commodity, Sim sim, ref float currentValue, float currentHours24, float hoursPassed, float sleepMultiplier, float traitMultiplier)
        {
            switch (commodity)
            {
                case CommodityKind.Fun:
                    UpdateFun(sim, ref currentValue, hoursPassed, sleepMultiplier, traitMultiplier);
                    break;
                default:
                    DefaultDecayToZero(sim, ref currentValue, currentHours24, hoursPassed);
                    break;
            }
        }

        /// <summary>
        /// Stores the signed rate in Decay and moves the value toward zero without crossing it.
        /// Example: value 3, rate -10 per hour, half an hour: 3 - 5 = -2, held at 0. A value of
        /// exactly 0 stays put.
        /// </summary>
        public void DefaultDecayToZero(Sim sim, ref float currentValue, float currentHours24, float hoursPassed)
        {
            Decay = CalculateDefaultDecayToZero(sim, currentValue, currentHours24);
            float delta = Decay * hoursPassed;
            if (currentValue > 0)
            {
                currentValue = Math.Max(currentValue + delta, 0);
            }
            else if (currentValue < 0)
            {
                currentValue = Math.Min(currentValue + delta, 0);
            }
        }

        /// <summary>
        /// Flips the curve's sign for negative values so one tuning pulls both sides toward zero;
        /// at exactly zero the curve's own sign is returned.
        /// </summary>
        private float CalculateDefaultDecayToZero(Sim sim, float currentValue, float currentHours24)
        {
            float decay = Tuning.GetDecay(currentHours24);

            if (currentValue < 0)
            {
                decay *= -1;
            }
            return decay;
        }

        /// <summary>
        /// Childish Sims use the child rates. Positive fun decays at the negated loss rate unless
        /// SugarRush is active, in which case control falls to the final return of 0; negative fun
        /// recovers at the stress rate. Example: an adult with NoSenseOfHumor at positive fun loses
        /// 60 × 0.5 = 30 per hour, and a Neurotic child at negative fun recovers 60 × 0.5 = 30 per
        /// hour.
        /// </summary>
        private float CalculateFunDecay(Sim sim, float currentValue)
        {
            if (sim.SimDescription.ChildOrBelow || sim.TraitManager.HasElement(TraitNames.Childish))
            {
                // Positive fun
                if (currentValue > 0)
                {
                    if (!sim.BuffManager.HasElement(BuffNames.SugarRush))
                    {
                        float motive = -ChildFunLossPerSimHour;
                        if (sim.TraitManager.HasElement(TraitNames.NoSenseOfHumor))
                        {
                            motive *= kNoSenseOfHumorTraitFunLossMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.TotallyMellow))
                        {
                            motive *= BuffTotallyMellow.FunLossMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.TotalBeliever))
                        {
                            motive *= BuffTotalBeliever.FunLossMultiplier;
                        }

                        return motive;
                    }
                }
                // Negative fun (Stress)
                else if (currentValue < 0)
                {
                    float motive = ChildStressLossPerSimHour;
                    if (sim.TraitManager.HasElement(TraitNames.Neurotic))
                    {
                        motive *= NeuroticTraitStressLossMultiplier;
                    }

                    if (sim.BuffManager.HasElement(BuffNames.TotallyMellow))
                    {
                        motive *= BuffTotallyMellow.StressLossMultiplier;
                    }

                    if (sim.HasTrait(TraitNames.Carefree))
                    {
                        motive *= TraitTuning.CarefreeFunGainMultiplier;
                    }

                    if (sim.BuffManager.HasElement(BuffNames.FairyAuraEffectSoothe) ||
                        sim.BuffManager.HasElement(BuffNames.FairyAuraProjectingSoothe))
                    {
                        motive *= BuffFairyAuraEffect.SootheAuraFunGainMultiplier;
                    }

                    return motive;
                }
            }
            else
            {
                // Positive fun
                if (currentValue > 0)
                {
                    if (!sim.BuffManager.HasElement(BuffNames.SugarRush))
                    {
                        float motive = -AdultFunLossPerSimHour;
                        if (sim.TraitManager.HasElement(TraitNames.NoSenseOfHumor))
                        {
                            motive *= NoSenseOfHumorTraitFunLossMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.TotallyMellow))
                        {
                            motive *= BuffTotallyMellow.FunLossMultiplier;
                        }

                        if (sim.BuffManager.HasElement(BuffNames.TotalBeliever))
                        {
                            motive *= BuffTotalBeliever.FunLossMultiplier;
                        }

                        return motive;
                    }
                }
                // Negative fun (Stress)
                else if (currentValue < 0)
                {
                    float stressMultiplier = 1.0f;
                    float motive = AdultStressLossPerSimHour * stressMultiplier;
                    if (sim.TraitManager.HasElement(TraitNames.Neurotic))
                    {
                        motive *= NeuroticTraitStressLossMultiplier;
                    }

                    if (sim.BuffManager.HasElement(BuffNames.TotallyMellow))
                    {
                        motive *= BuffTotallyMellow.StressLossMultiplier;
                    }

                    if (sim.HasTrait(TraitNames.Carefree))
                    {
                        motive *= TraitTuning.CarefreeFunGainMultiplier;
                    }

                    if (sim.BuffManager.HasElement(BuffNames.FairyAuraEffectSoothe) ||
                        sim.BuffManager.HasElement(BuffNames.FairyAuraProjectingSoothe))
                    {
                        motive *= BuffFairyAuraEffect.SootheAuraFunGainMultiplier;
                    }
                    return motive;
                }
            }
            // Reached at exactly zero fun, or with positive fun under SugarRush.
            return 0;
        }

        public void UpdateFun(Sim sim, ref float currentValue, float hoursPassed, float sleepMultiplier, float traitMultiplier)
        {
            // previousDecay lets the end of the method tell whether the rate changed during this
            // update.
            float previousDecay = Decay;
            Decay = CalculateFunDecay(sim, currentValue);

            // Positive fun
            if (currentValue > 0)
            {
                // Only positive fun takes the sleep and trait factors; stress recovery below uses
                // the raw rate. Example: fun 10, rate -60, sleeping at 0.25, one hour: 10 - 15 =
                // -5, held at 0; stress -20 at rate 30 over half an hour ends at -5.
                currentValue = Math.Max(currentValue + Decay * sleepMultiplier * traitMultiplier * hoursPassed, 0);
            }
            // Negative fun (Stress)
            else if (currentValue < 0)
            {
                currentValue = Math.Min(currentValue + Decay * hoursPassed, 0);
            }

            // Any change to motive decay should be reflected visually
            if (sim.IsAtWork && previousDecay != Decay)
            {
                // A working Sim's rate change is passed to the occupation, or for students to the
                // school, so the at-work fun display follows it; nothing is called while the rate
                // is unchanged.
                sim.CareerManager.Occupation.UpdateFunMotiveAtWork();
            }
            else if (sim.School != null && sim.School.IsAtWork && previousDecay != Decay)
            {
                sim.School.UpdateFunMotiveAtWork();
            }
        }
        #endregion

        /// <summary>
        /// Applies moodlet triggers for the value, then special handling for pets and young
        /// children, generic failure at the limits, and trait and buff follow-ups. The value
        /// arrives truncated to int, and triggers come from the Sim's tuning for the commodity
        /// parameter.
        /// </summary>
        public void UpdateMotiveBuffs(Sim sim, CommodityKind commodity, int currentValue)
        {
            MotiveTuning motiveTuning = sim.GetMotiveTuning(commodity);
            if (motiveTuning != null)
            {
                List<MotiveTuning.MotiveBuffTrigger> buffTriggers = motiveTuning.BuffTriggers;

                // Just go forwards around all the motive's tuning to determine the correct multipliers
                foreach (MotiveTuning.MotiveBuffTrigger trigger in buffTriggers)
                {
                    // Each matching trigger removes its listed buffs, adds its buff once and can
                    // call a method; a non-matching trigger drops its buff only when that buff is
                    // a perma moodlet and the commodity is not Hygiene, CatScratch or mermaid
                    // hydration.
                    if (currentValue <= Math.Max(trigger.mTriggerValueStart, trigger.mTriggerValueEnd) &&
                        currentValue >= Math.Min(trigger.mTriggerValueStart, trigger.mTriggerValueEnd))
                    {
                        foreach (BuffNames currBuff in trigger.mRemoveBuff)
                        {
                            // Removing Hungry also clears HungryLikeTheWolf, which is added
                            // alongside VeryHungry for werewolves just below.
                            if (currBuff == BuffNames.Hungry)
                            {
                                sim.BuffManager.RemoveElement(BuffNames.HungryLikeTheWolf);
                            }
                            sim.BuffManager.RemoveElement(currBuff);
                        }

                        if (trigger.mAddBuff != BuffNames.Undefined)
                        {
                            if (trigger.mAddBuff == BuffNames.VeryHungry &&
                                sim.SimDescription.IsWerewolf && !sim.BuffManager.HasElement(BuffNames.HungryLikeTheWolf))
                            {
                                sim.BuffManager.AddElement(BuffNames.HungryLikeTheWolf, Origin.None);
                            }
                            if (!sim.BuffManager.HasElement(trigger.mAddBuff))
                            {
                                sim.BuffManager.AddElement(trigger.mAddBuff, Origin.None);
                            }
                        }

                        // The trigger's method is invoked with a null target, which reflection
                        // accepts only for a static method, and receives the Sim as its one
                        // argument.
                        if (trigger.mCustomClass != null)
                        {
                            object[] paramList = new object[] { sim };
                            MethodInfo method = trigger.mCustomClass;
                            method.Invoke(null, paramList);
                        }
                    }
                    else if (sim.BuffManager.IsPermaMoodlet(trigger.mAddBuff) && commodity != CommodityKind.Hygiene
                        && commodity != CommodityKind.CatScratch && commodity != CommodityKind.MermaidDermalHydration)
                    {
                        sim.BuffManager.RemoveElement(trigger.mAddBuff);
                    }
                }
            }

            // When set, skipDistress keeps the generic MotiveDistress call below from running;
            // pets and young children get their own handling instead.
            bool skipDistress = false;
            if (sim.IsPet)
            {
                switch (commodity)
                {
                    case CommodityKind.Hunger:
                    case CommodityKind.Social:
                    case CommodityKind.Energy:
                    case CommodityKind.HorseThirst:
                        skipDistress = true;
                        // Pet Hunger, Social, Energy and HorseThirst never reach MotiveDistress;
                        // only pets of the active household with a home lot get leading breaks or
                        // a social worker check.
                        if (sim.IsInActiveHousehold)
                        {
                            if (sim.LotHome != null)
                            {
                                switch (commodity)
                                {
                                    case CommodityKind.Hunger:
                                        if (sim.IsHorse)
                                        {
                                            if (sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.VeryHungryPet, BuffNames.StarvingPet }))
                                            {
                                                PushBreakLeading(sim);
                                            }
                                        }
                                        // Compared against the truncated value: -90.5 becomes -90
                                        // and triggers at the default threshold.
                                        if (currentValue <= kPetHungerMotiveDistressForSocialWorker)
                                        {
                                            TriggerSocialWorker(sim, commodity);
                                        }
                                        break;
                                    case CommodityKind.Social:
                                        if (currentValue <= kPetSocialMotiveDistressForSocialWorker)
                                        {
                                            TriggerSocialWorker(sim, commodity);
                                        }
                                        break;
                                    case CommodityKind.Energy:
                                        if (sim.IsHorse && sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.TiredPet, BuffNames.ExhaustedPet }))
                                        {
                                            PushBreakLeading(sim);
                                        }
                                        break;
                                    case CommodityKind.HorseThirst:
                                        if (sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Dehydrated, BuffNames.ThirstyHorse }))
                                        {
                                            PushBreakLeading(sim);
                                        }
                                        break;
                                }
                            }

                        }
                        break;
                }
            }

            if (!skipDistress && sim.SimDescription.ChildOrBelow)
            {
                // Every child-or-below case except a Child's Bladder skips generic distress; a
                // Child's Bladder falls through to MotiveDistress like an older Sim's. Commodities
                // without a case here get no failure handling at all.
                if (!sim.SimDescription.Child || commodity != CommodityKind.Bladder)
                {
                    skipDistress = true;
                    bool daycare = false;
                    switch (commodity)
                    {
                        case CommodityKind.Hunger:
                            // Daycare children are checked even outside the active household and
                            // use the daycare threshold; other children only when in the active
                            // household with a home lot.
                            if (DaycareSituation.GetDaycareSituationForChild(sim) != null)
                            {
                                daycare = true;
                            }

                            if ((!sim.IsInActiveHousehold || sim.LotHome == null) && !daycare)
                            {
                                break;
                            }

                            float motiveDistressDaycareHunger = kHungerMotiveDistressForSocialWorker;
                            if (daycare)
                            {
                                motiveDistressDaycareHunger = Daycare.kDaycareHungerMotiveDistressForSocialWorker;
                            }

                            if (currentValue <= motiveDistressDaycareHunger)
                            {
                                TriggerSocialWorker(sim, commodity);
                            }
                            break;
                        case CommodityKind.Social:
                            if (DaycareSituation.GetDaycareSituationForChild(sim) != null)
                            {
                                daycare = true;
                            }

                            if ((!sim.IsInActiveHousehold || sim.LotHome == null) && !daycare)
                            {
                                break;
                            }

                            float motiveDistressDaycareSocial = kSocialMotiveDistressForSocialWorker;
                            if (daycare)
                            {
                                motiveDistressDaycareSocial = Daycare.kDaycareSocialMotiveDistressForSocialWorker;
                            }

                            if (currentValue <= motiveDistressDaycareSocial)
                            {
                                TriggerSocialWorker(sim, commodity);
                            }
                            break;
                        case CommodityKind.Bladder:
                            // Exact equality with Tuning.Min against a truncated value, so it
                            // matches only when the minimum is a whole number.
                            if (currentValue == Tuning.Min)
                            {
                                BuffHasToPee.ToddlerPeeSelf(sim.BuffManager, false);
                            }
                            break;
                        // Temperature uses separate cold and hot thresholds, each swapped for the
                        // daycare values when the child is in daycare.
                        case CommodityKind.Temperature:
                            if (DaycareSituation.GetDaycareSituationForChild(sim) != null)
                            {
                                daycare = true;
                            }

                            if ((!sim.IsInActiveHousehold || sim.LotHome == null) && !daycare)
                            {
                                break;
                            }

                            float motiveDistressSimCold = daycare ?
                                Daycare.kDaycareTemperatureTooColdMotiveDistressForSocialWorker : kSimColdTemperatureMotiveDistressForSocialWorker;
                            float motiveDistressSimHot = daycare ?
                                Daycare.kDaycareTemperatureTooHotMotiveDistressForSocialWorker : kSimHotTemperatureMotiveDistressForSocialWorker;

                            if (currentValue <= motiveDistressSimCold || currentValue >= motiveDistressSimHot)
                            {
                                TriggerSocialWorker(sim, commodity);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Generic distress fires at the exact minimum, or for Temperature also at the exact
            // maximum, comparing the truncated value.
            if (!skipDistress && ((currentValue == Tuning.Min) || (commodity == CommodityKind.Temperature && currentValue == Tuning.Max)))
            {
                MotiveDistress(sim, commodity);
            }

            if (sim.TraitManager.HasElement(TraitNames.BroodingTrait))
            {
                // Brooding Sims get Misunderstood when social is at or below the add value and
                // neither Misunderstood nor NeedToBrood is present, and lose it at or above the
                // remove value.
                if (commodity == CommodityKind.Social && currentValue <= kMisunderstoodSocialMotiveAddValue &&
                    !sim.BuffManager.HasElement(BuffNames.Misunderstood) &&
                    !sim.BuffManager.HasElement(BuffNames.NeedToBrood))
                {
                    sim.BuffManager.AddElement(BuffNames.Misunderstood, Origin.FromBeingBroodingTrait);
                }
                if (commodity == CommodityKind.Social && currentValue >= kMisunderstoodSocialMotiveRemoveValue)
                {
                    sim.BuffManager.RemoveElement(BuffNames.Misunderstood);
                }
            }

            if (commodity == CommodityKind.Hygiene || commodity == CommodityKind.Energy)
            {
                // The fly-swarm check runs only for Hygiene and Energy while one of the two
                // sickness buffs is present.
                if (sim.BuffManager.HasElement(BuffNames.SickAndTired) || sim.BuffManager.HasElement(BuffNames.PestilencePlague))
                {
                    BuffSickAndTired.CheckForStartStopFlySwarmEffect(sim, commodity, currentValue);
                }
            }

            // Checks this instance's Commodity; refreshes the colour of the first projecting aura
            // found, trying Soothe, then Creative, then Mind.
            if (Commodity == CommodityKind.AuraPower)
            {
                BuffFairyAuraProjecting.BuffAuraInstanceBase buffToUpdate = sim.BuffManager.GetElement(
                    BuffNames.FairyAuraProjectingSoothe) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
                if (buffToUpdate == null)
                {
                    buffToUpdate = sim.BuffManager.GetElement(
                    BuffNames.FairyAuraProjectingCreative) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
                }
                if (buffToUpdate == null)
                {
                    buffToUpdate = sim.BuffManager.GetElement(
                    BuffNames.FairyAuraProjectingMind) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
                }

                if (buffToUpdate != null)
                {
                    buffToUpdate.UpdateColor();
                }
            }
        }

        /// <summary>
        /// Pet households are skipped. A human child in a daycare workday reports to the daycare
        /// owner's household instead of its own, and nothing is reported when the owner or the
        /// owner's household is missing.
        /// </summary>
        private void TriggerSocialWorker(Sim sim, CommodityKind commodity)
        {
            Household household = sim.Household;
            // Petsitter events should not be triggered for Pet Households
            if (household.IsPetHousehold)
            {
                return;
            }

            if (sim.IsHuman)
            {
                // Only if sim is a human child, attending daycare should the daycare owner be notified.
                DaycareWorkdaySituation daycareWorkday = DaycareSituation.GetDaycareSituationForChild(sim) as DaycareWorkdaySituation;
                if (daycareWorkday != null)
                {
                    if (daycareWorkday.Daycare.OwnerDescription != null)
                    {
                        household = daycareWorkday.Daycare.OwnerDescription.Household; // its possible to get nulled out
                        if (household == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            household.SetSocialWorkerTrigger(sim, commodity);
        }

        /// <summary>
        /// Only a horse in the being-led posture is affected, and the leader is that posture's
        /// container. If the leader's head interaction is putting the horse in a stall, leading
        /// continues; otherwise a high-priority BreakLeading is queued on the horse unless an
        /// identical one is already queued.
        /// </summary>
        private void PushBreakLeading(Sim sim)
        {
            HorseBeingLedPosture ledPosture = sim.Posture as HorseBeingLedPosture;
            if (ledPosture == null)
            {
                return;
            }

            Sim leader = ledPosture.Container as Sim;
            InteractionInstance head = leader.InteractionQueue.GetHeadInteraction();
            if (head is IPutLedHorseInBoxStallInteraction)
            {
                return;
            }

            InteractionInstance interaction = Sim.BreakLeading.Singleton.CreateInstance(leader, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
            sim.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
        }

        /// <summary>
        /// Handles a need at its limit: bladder accidents, hunger or thirst deaths, temperature
        /// freezing or combustion, and mermaid collapse; other commodities do nothing.
        /// </summary>
        public void MotiveDistress(Sim sim, CommodityKind commodity)
        {
            switch (commodity)
            {
                case CommodityKind.Bladder:
                    {
                        bool runNormalPee = true;
                        InteractionDefinition toIgnore = null;

                        // The species picks the accident interaction, which is also the one
                        // searched for, so a queued copy of it or any dog or cat pee blocks
                        // another.
                        switch (sim.SimDescription.Species)
                        {
                            case CASAgeGenderFlags.Horse:
                                {
                                    toIgnore = Sim.HorsePee.Singleton;
                                    break;
                                }
                            case CASAgeGenderFlags.Dog:
                            case CASAgeGenderFlags.LittleDog:
                                {
                                    toIgnore = Sim.DogPeeStart.Singleton;
                                    break;
                                }
                            case CASAgeGenderFlags.Cat:
                                {
                                    toIgnore = Sim.CatPeeStart.Singleton;
                                    break;
                                }
                            default:
                                {
                                    toIgnore = Sim.BladderFailure.Singleton;
                                    break;
                                }
                        }

                        foreach (InteractionInstance i in sim.InteractionQueue.InteractionList)
                        {
                            if (i is Sim.DogPee || i is Sim.CatPee || i.InteractionDefinition == toIgnore)
                            {
                                runNormalPee = false;
                                break;
                            }
                        }

                        if (runNormalPee)
                        {
                            // In water the Sim pees in the pool instead of queueing an accident.
                            SwimmingInPool pool = sim.Posture as SwimmingInPool;
                            if (pool == null)
                            {
                                //Add peeSelf interaction here
                                InteractionInstance peeSelfIt = toIgnore.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);

                                Sim.DogPeeStart DPeeStart = peeSelfIt as Sim.DogPeeStart;
                                if (DPeeStart != null)
                                {
                                    // Dogs and cats are told not to route, so the accident happens
                                    // where they stand.
                                    DPeeStart.DoNotRoute = true;
                                }
                                else
                                {
                                    Sim.CatPeeStart CPeeStart = peeSelfIt as Sim.CatPeeStart;
                                    if (CPeeStart != null)
                                    {
                                        CPeeStart.DoNotRoute = true;
                                    }
                                }

                                // When the accident is queued next, an exit reason is added to the
                                // Sim; if it cannot be queued, the consequences apply at once: a
                                // sting for selectable Sims, a scream balloon from the bladder
                                // buff, bladder reset to maximum, and for non-pets a puddle,
                                // hygiene at -100, Embarrassed when others are near and an
                                // embarrassment topic.
                                if (sim.InteractionQueue.AddNext(peeSelfIt))
                                {
                                    sim.AddExitReason(ExitReason.BuffFailureState);
                                }
                                else
                                {
                                    if (sim.IsSelectable)
                                        Audio.StartObjectSound(sim.ObjectId, "sting_motive_failure", false);


                                    BuffInstance buff = sim.BuffManager.GetBuffOfSolveCommodity(commodity);
                                    if (buff != null && buff.EffectValue <= 0)
                                    {
                                        ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(buff.ThumbString);
                                        if (bd != null && bd.IsValid)
                                        {
                                            bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                                            bd.mCoolDown = ThoughtBalloonCooldown.None;
                                            sim.ThoughtBalloonManager.ShowBalloon(bd);
                                        }
                                    }
                                    sim.Motives.SetMax(CommodityKind.Bladder);
                                    if (!sim.IsPet)
                                    {
                                        PuddleManager.AddPuddle(sim.Position);
                                        sim.Motives.SetValue(CommodityKind.Hygiene, -100.0f);
                                        if (GlobalFunctions.AreOtherSimsNearby(sim, BuffEmbarrassed.DistanceForEmbarrassedBuff))
                                        {
                                            sim.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromPeeingSelf);
                                        }
                                        ActiveTopic.AddToSim(sim, "Embarrassment");
                                    }
                                    else
                                    {
                                        MetaAutonomyVenueType venueType = sim.LotCurrent.GetMetaAutonomyVenueType();
                                        // Pets leave a puddle only on sand, and dogs at a dog park
                                        // leave none.
                                        if (!sim.IsADogSpecies || venueType != MetaAutonomyVenueType.DogPark)
                                        {
                                            if (World.GetTerrainType(sim.Position) == TerrainType.Sand)
                                            {
                                                PuddleManager.AddPuddle(sim.Position);
                                            }
                                        }
                                    }
                                    EventTracker.SendEvent(EventTypeId.kBladderFailure, sim);
                                }

                                // Reached whether or not the accident was queued, so the potion's
                                // faster bladder decay ends after any failure on land.
                                Motive motive = sim.Motives.GetMotive(CommodityKind.Bladder);
                                if (motive != null)
                                {
                                    motive.PotionBladderDecayOverride = false;
                                }
                            }
                            else
                            {
                                pool.ContainerPool.PeeInPool(sim);
                            }
                        }
                    }
                    break;
                case CommodityKind.Hunger:
                case CommodityKind.VampireThirst:
                    {
                        // Pets and Sims younger than teen are never killed here.
                        if (sim.IsPet || !sim.SimDescription.TeenOrAbove)
                        {
                            break;
                        }
                        bool isVampire = sim.SimDescription.IsVampire;

                        if (sim.SimDescription.IsFrankenstein)
                        {
                            OccultFrankenstein.PushFrankensteinShortOut(sim);
                            break;
                        }

                        Lot lot = sim.LotCurrent;
                        // Sims who cannot die now are reset instead. The commodity reset depends
                        // on vampire status and age, not on which of the two failed:
                        // young-adult-or-older vampires get VampireThirst, everyone else Hunger.
                        if (sim.SimDescription.IsPregnant || lot.IsWorldLot ||
                            (!sim.IsSelectable && sim.SimDescription.IsVampire && lot.IsCommunityLot) ||
                            ((sim.CurrentInteraction is IPreventsDeath)))
                        {
                            // Since the sim has to stay alive, ensure Hunger is not below the safe threshold.
                            CommodityKind vampOrHumanHunger = (isVampire && sim.SimDescription.YoungAdultOrAbove) ? CommodityKind.VampireThirst : CommodityKind.Hunger;
                            sim.Motives.SetValue(vampOrHumanHunger, kHungerMinValueSimWhoCantStarve);
                            break;
                        }

                        // A worker inside a rabbit hole is left alone and the value is not reset.
                        if ((sim.Occupation != null) && (sim.Occupation.IsAtWork) && (sim.SimInRabbitHolePosture))
                        {
                            break;
                        }

                        // The death type follows the situation: scuba or pool drowning for
                        // non-mermaids, freezing when a frozen-solid interaction is present,
                        // mermaid dehydration, and otherwise starvation, or vampire starvation for
                        // vampires.
                        if (sim.Posture.Satisfies(CommodityKind.ScubaDiving, null) && !sim.SimDescription.IsMermaid)
                        {
                            sim.Kill(SimDescription.DeathType.ScubaDrown);
                        }
                        else if (sim.Posture.Satisfies(CommodityKind.SwimmingInPool, null) && !sim.SimDescription.IsMermaid)
                        {
                            sim.Kill(SimDescription.DeathType.Drown);
                        }
                        else if (SimTemperature.HasFrozenSolidInteraction(sim))
                        {
                            sim.Kill(SimDescription.DeathType.Freeze, null, false);
                        }
                        else if( OccultMermaid.IsDehydrated(sim))
                        {
                            sim.Kill(SimDescription.DeathType.MermaidDehydrated, null, false);
                        }
                        else
                        {
                            // starvation
                            sim.Kill(isVampire ? SimDescription.DeathType.VampireStarve : SimDescription.DeathType.Starve);
                        }
                        break;
                    }
                case CommodityKind.Temperature:
                    {
                        Lot lot = sim.LotCurrent;
                        float currentValue = sim.Motives.GetValue(CommodityKind.Temperature);
                        // Protected Sims, which for temperature also include male pregnancy, are
                        // reset on the side they failed on: -90 when cold, 90 when hot or at zero.
                        if (sim.SimDescription.IsPregnant ||
                            sim.BuffManager.HasElement(BuffNames.MalePregnancy) ||
                            lot.IsWorldLot ||
                            ((sim.CurrentInteraction is IPreventsDeath)))
                        {
                            sim.Motives.SetValue(CommodityKind.Temperature, (currentValue < 0) ?
                                kTemperatureMinValueSimWhoCantFreeze : -kTemperatureMinValueSimWhoCantFreeze);
                            break;
                        }

                        // Freeze and burn, location dependent.
                        if (currentValue > 0)
                        {
                            // Positive temperature means overheating and queues combustion; zero
                            // or below queues freezing.
                            SimTemperature.PushSpontaneouslyCombustInteraction(sim);
                        }
                        else
                        {
                            SimTemperature.PushFreezeInteraction(sim);
                        }
                    }
                    break;
                case CommodityKind.MermaidDermalHydration:
                    // Dehydration always collapses the mermaid here, with no protected cases in
                    // this method.
                    OccultMermaid.CollapseFromDehydration(sim);
                    break;
            }
        }

        /// <summary>
        /// The value FreezeDecay writes: the maximum for most commodities, 0 for Temperature, the
        /// minimum for Juiced and UniversityStudy, and 0 when no tuning is loaded.
        /// </summary>
        public float GetIdealMotiveValue()
        {
            float value = 0;
            if (Tuning != null)
            {
                value = Tuning.Max;
                switch (Commodity)
                {
                    case CommodityKind.Temperature:
                        value = 0;
                        break;
                    case CommodityKind.Juiced:
                    case CommodityKind.UniversityStudy:
                        value = Tuning.Min;
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// Stops further change through Update and SetValue and clears both arrows; the Value
        /// setter itself still accepts direct writes.
        /// </summary>
        public void FreezeDecay(bool setToIdeal)
        {
            if (setToIdeal)
            {
                Value = GetIdealMotiveValue();
            }
            UIArrow = Motives.MotiveChangeArrows.None;
            TargetUIArrow = Motives.MotiveChangeArrows.None;
            mInstanceHasDecay = false;
        }

        /// <summary>
        /// Sets the same flag FreezeDecay and RestoreDecay use, without touching the value or the
        /// arrows.
        /// </summary>
        public void SetDecay(bool x)
        {
            mInstanceHasDecay = x;
        }

        public bool HasDecay
        {
            get
            {
                return mInstanceHasDecay;
            }
        }

        public void RestoreDecay()
        {
            mInstanceHasDecay = true;
        }

        /// <summary>
        /// FreezeDecay writes the ideal value and clears the arrows before the disabled flag is
        /// set, after which SetValue rejects every write until EnableMotive.
        /// </summary>
        public void DisableMotive()
        {
            FreezeDecay(true);
            mInstanceDisabled = true;
        }

        /// <summary>
        /// Restores decay and clears the disabled flag but leaves the value at whatever was last
        /// written.
        /// </summary>
        public void EnableMotive()
        {
            RestoreDecay();
            mInstanceDisabled = false;
        }
        #endregion
    }
}
