/*
 * Computes how a sim's Temperature motive should move and applies what follows from its value.
 * CalculateSimTemperatureChangeAndBuffs turns world temperature, indoor status, outfit, buffs,
 * vampirism and weather-protecting postures into an hourly rate. AddSimTemperatureBuffsIfNecessary
 * reads the motive back and queues hidden GetSkinColorChange interactions for suntan, sunburn and
 * frostbite, pauses or resumes frostbite, and toggles cold breath and rain-wet buffs. At or below
 * kTemperatureThresholdToRemoveFrozenSolid, FreezeSolid holds the sim in place and offers ThawOut
 * to other sims until the motive rises or the sim starts dying. Skin discolorations reach the
 * renderer as nine-float visual overrides, applied at once or blended by percentage.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    public static class SimTemperature
    {
        #region Tunables

        /// <summary>
        /// Magnitude of the hourly rate CalculateSimTemperatureChangeAndBuffs returns for a sim
        /// treated as indoors. The sign is chosen there so the motive heads back toward 0, for
        /// example +10 at -30 and -10 at +30.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. How quickly sim's temperatures will return to normal when indoors in temp/hour (AKA sim's temperature motive gains/loses this amount of temperature every motive update when indoors)")]
        private static float kTemperatureChangeRateIndoors = 10f;

        /// <summary>
        /// Compared with the current motive in CalculateSimTemperatureChangeAndBuffs. Any value
        /// above it, even a slightly cold one such as -0.5, drains the Frostbitten timeout by
        /// kFrostbittenGoAwayFasterRate per hour.
        /// </summary>
        [Tunable]
        [TunableComment("Range - floats (-100 - 100). If temperature is above this threshold, sim's frostbite buff goes away faster.")]
        private static float kFrostbittenGoAwayFasterTempThreshold = -1f;

        /// <summary>
        /// Used by AddSimTemperatureBuffsIfNecessary to resume a paused Frostbitten buff. It sits
        /// below kTemperatureThresholdToGetFrostbitten, so an indoor sim at -90 keeps a paused buff
        /// paused until its motive climbs past -85.
        /// </summary>
        [Tunable]
        [TunableComment("Range - negative floats. If temperature is above this threshold, sim's frostbite buff will unpause, allowing the timer to tick down.")]
        private static float kFrostbittenUnpauseBuffThreshold = -85f;

        /// <summary>
        /// Multiplied by hoursPassed and subtracted from the Frostbitten instance's mTimeoutCount.
        /// With 60 and a quarter-hour update, 15 is removed.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats (rate = min/hour). If sim keeps temperature above certain threshold, this is the rate at which frostbite buff will get time subtracted away (rate is in terms of mins subtracted per sim update).")]
        private static float kFrostbittenGoAwayFasterRate = 60.0f;

        /// <summary>
        /// Applied after the temperature-boosting buff step and only when the resulting rate is
        /// positive, so only warming rates are scaled. With the default, a rate of 10 becomes 15.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. If sim is gaining temperature and sim is vampire, they get this multiplier on the heat gain.")]
        public static float kVampireHeatGainMultiplier = 1.5f;

        /// <summary>
        /// World temperature maps to sim temperature as (world - kSimNeutralTempInWorldTemp) *
        /// kSimTempToWorldTempMultiplier. With 60 and 3, a world reading of 60 gives 0, 90 gives 90
        /// and 30 gives -90. That result is the outdoor target the motive moves toward.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. Sim Neutral Temp = 0. This variable defines the world temp that equals sim neutral temp. AKA if world Temp < this number, sims will get colder when ouside, if world temp > this number, sims get warmer when outside")]
        private static float kSimNeutralTempInWorldTemp = 60f;

        /// <summary>
        /// Scales the offset from kSimNeutralTempInWorldTemp, so a larger value makes the same
        /// weather more extreme: a world reading of 70 gives 30 with a multiplier of 3 and 40 with
        /// a multiplier of 4.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. Used to convert world temperature to sim temperature. We subtract a constant (kSimNeutralTempInWorldTemp) and then multiply by this number")]
        private static float kSimTempToWorldTempMultiplier = 3f;

        /// <summary>
        /// Base magnitude for outdoor change before the outfit, buff, vampire and posture
        /// adjustments. Its sign follows whether the motive is above or below the translated world
        /// temperature.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. How quickly sim's temperatures will change to the world temp when outdoors in temp/hour")]
        public static float kTemperatureChangeRateOutdoors = 10f;

        /// <summary>
        /// Sunburn is checked first in AddSimTemperatureBuffsIfNecessary. Only a motive in (40,
        /// 80], or above 80 with sunburn blocked, reaches this suntan check.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. If Sim is outside in swimwear/undies and their temperature raises past this threshold, they get the suntanned moodlet.")]
        private static float kTemperatureThresholdToGetSuntanned = 40f;

        [Tunable]
        [TunableComment("Range - positive floats. If Sim is outside in swimwear/undies and their temperature raises past this threshold, they get the sunburned moodlet.")]
        private static float kTemperatureThresholdToGetSunburned = 80f;

        /// <summary>
        /// Frostbite is checked only outdoors. At or below this value, the sim either has its
        /// existing Frostbitten buff paused or gets a GetSkinColorChange interaction that adds the
        /// buff paused.
        /// </summary>
        [Tunable]
        [TunableComment("Range - negative floats. If Sim temperature falls past this threshold, they get the frostbitten moodlet.")]
        private static float kTemperatureThresholdToGetFrostbitten = -80f;

        /// <summary>
        /// Has two roles in CalculateSimTemperatureChangeAndBuffs. It raises the outdoor target for
        /// Outerwear, and for Employee during active-career work hours. It also zeroes any cooling
        /// rate for those sims once the motive is at or below it. With a world reading of 30
        /// (target -90), an Outerwear sim heads for -50 instead.
        /// </summary>
        [Tunable]
        [TunableComment("Range - negative floats. Sims wearing winter clothes will not have their temperature fall below this threshold")]
        private static float kMinTemperatureWhenWearingWinterClothes = -50f;

        /// <summary>
        /// Compared with the translated world temperature, not the world reading itself. With the
        /// default conversion, 10 corresponds to a world reading of about 63.3.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. When outside temperature (translated to sim temperature) is above this threshold, it's considered hot. This is used for deciding when outerwear will make sim temp increase faster")]
        private static float kTemperatureToConsiderHot = 10f;
        /// <summary>
        /// Scales only Outerwear warming, and only when the motive is below the target and the
        /// target is at or above kTemperatureToConsiderHot. For example, target 60 (world 80) with
        /// motive 0 turns a rate of 10 into 15.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats > 1. When it's hot outside, wearing winter clothes will make sim temp increase this times faster")]
        private static float kWinterClothesHeatGainMultiplier = 1.5f;

        /// <summary>
        /// Also in translated units. With the default conversion, -20 corresponds to a world
        /// reading of about 53.3.
        /// </summary>
        [Tunable]
        [TunableComment("Range - negative. When outside temperature (translated to sim temperature) is below this threshold, it's considered cold. This is used for deciding when wearing undies/swimwear will make sim temp drop faster")]
        private static float kTemperatureToConsiderCold = -20f;

        /// <summary>
        /// Applies to Everyday, Formal, Sleep, Swimwear and Active outfits when the motive is above
        /// a target at or below kTemperatureToConsiderCold. A world reading of 30 gives target -90,
        /// so a sim at 0 cools at 15 per hour instead of 10.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats > 1. When it's cold outside, wearing undies/swimwear will make sim temp drop this times faster")]
        private static float kNotEnoughClothesColdGainMultiplier = 1.5f;

        /// <summary>
        /// Each coloration array is handed whole to World.ObjectSetVisualOverride by
        /// SetSkinColoration, or blended by UpdateFadeSkinColorInOut. The blend interpolates
        /// indices 1 through 5 and copies the rest from the requested entry. It sizes its output
        /// from the requested array and reads the current one at the same indices, so every array
        /// must keep nine entries.
        /// </summary>
        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how suntan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kSuntanColoration = new float[]
                                                    {
                                                        0,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .4f,
                                                        .7f,
                                                        0,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how sunburn skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kSunburntColoration = new float[]
                                                    {
                                                        3,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .6f,
                                                        .8f,
                                                        1.0f,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a bad (extremely dark) spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kBadSprayTanColoration = new float[]
                                                    {
                                                        3,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .6f,
                                                        0,
                                                        1.0f,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how an uneven spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kUnevenSprayTanColoration = new float[]
                                                    {
                                                        2,
                                                        2.0f,
                                                        .5f,
                                                        0,
                                                        .4f,
                                                        .7f,
                                                        0,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a purple spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kPurpleSprayTanColoration = new float[]
                                                    {
                                                        1,
                                                        0.92f,
                                                        0.0f,
                                                        1.0f,
                                                        .99f,
                                                        1.5f,
                                                        0.65f,
                                                        0,
                                                        .7f
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a yellow spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kYellowSprayTanColoration = new float[]
                                                    {
                                                        1,
                                                        1,
                                                        0.96f,
                                                        0,
                                                        .99f,
                                                        1.5f,
                                                        0.65f,
                                                        0,
                                                        .7f
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a green spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kGreenSprayTanColoration = new float[]
                                                    {
                                                        0,
                                                        0.0f,
                                                        1,
                                                        0,
                                                        .99f,
                                                        1.2f,
                                                        0.65f,
                                                        0,
                                                        0.7f
                                                    };


        /// <summary>
        /// Alien variants, chosen by GetTuningForSkinColoration when SimDescription.IsAlien is set.
        /// Frostbite has no alien variant, and kFrostbittenColoration serves both cases.
        /// </summary>
        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how suntan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kSuntanColorationAlien = new float[]
                                                    {
                                                        0,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .4f,
                                                        .7f,
                                                        0,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how sunburn skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kSunburntColorationAlien = new float[]
                                                    {
                                                        3,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .6f,
                                                        .8f,
                                                        1.0f,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a bad (extremely dark) spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kBadSprayTanColorationAlien = new float[]
                                                    {
                                                        3,
                                                        1.0f,
                                                        .5f,
                                                        0,
                                                        .6f,
                                                        0,
                                                        1.0f,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how an uneven spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kUnevenSprayTanColorationAlien = new float[]
                                                    {
                                                        2,
                                                        2.0f,
                                                        .5f,
                                                        0,
                                                        .4f,
                                                        .7f,
                                                        0,
                                                        0,
                                                        0
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a purple spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kPurpleSprayTanColorationAlien = new float[]
                                                    {
                                                        1,
                                                        0.92f,
                                                        0.0f,
                                                        1.0f,
                                                        .99f,
                                                        1.5f,
                                                        0.65f,
                                                        0,
                                                        .7f
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a yellow spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kYellowSprayTanColorationAlien = new float[]
                                                    {
                                                        1,
                                                        1,
                                                        0.96f,
                                                        0,
                                                        .99f,
                                                        1.5f,
                                                        0.65f,
                                                        0,
                                                        .7f
                                                    };

        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how a green spray tan skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kGreenSprayTanColorationAlien = new float[]
                                                    {
                                                        0,
                                                        0.0f,
                                                        1,
                                                        0,
                                                        .99f,
                                                        1.2f,
                                                        0.65f,
                                                        0,
                                                        0.7f
                                                    };


        [Tunable]
        [TunableComment("Range: float array size: 9.  Description:  Tuning for how frostbite skin coloration looks. Index 0 = (0 if whole body, 1 if dual tone, 2 if failed tan, 3 if sunburnt). Index 1-3 is the color (R,G,B). Index 4 = (alpha to blend with skin tone). Index 5 = (darkening factor). Index 6-8=(color 2 to use if using spots).")]
        private static float[] kFrostbittenColoration = new float[]
                                                            {
                                                                0,
                                                                0.9f,
                                                                0.9f,
                                                                1.3f,
                                                                0.8f,
                                                                1.0f,
                                                                0,
                                                                0,
                                                                0
                                                            };


        /// <summary>
        /// This value alone separates frozen from thawed. FreezeSolid's Test requires the motive at
        /// or below it, and LoopDel ends the freeze once the motive is above it. Both the
        /// route-failure path and ForceThaw write this value plus 1, i.e. -94, which fails Test and
        /// ends the loop.
        /// </summary>
        [Tunable]
        [TunableComment("Range - negative floats. If Sim temperature rises past threshold, they are no longer frozen solid.")]
        private static float kTemperatureThresholdToRemoveFrozenSolid = -95.0f;

        /// <summary>
        /// Unlike the other thresholds, this is compared directly with SeasonsManager.Temperature,
        /// untranslated. It is checked only while the sim is outside.
        /// </summary>
        [Tunable]
        [TunableComment("Range - Fahrenheit. If World temperature falls below this threshold, sims get the cold breath effect. (above this threshold, cold breath effect stops)")]
        private static float kTemperatureThresholdToStartColdBreathEffect = 32f;

        [Tunable]
        [TunableComment("Range: negative floats. Amount of temperature we change sim temperature by when sim stops being spontaneously combusted. (this prevents sims from repeatedly catching on fire)")]
        public static float kTemperatureAddedAfterSpontaneouslyCombusted = -10f;

        [Tunable]
        [TunableComment("Range: Positive float (we will manually apply pos/neg). Amount of temperature we change sim temperature by when sim has Frosty Face Buff.")]
        public static float kTemperatureDeltaFrostyFace = 10f;

        [Tunable]
        [TunableComment("Range: Positive float in sim minutes for Light, Medium, Heavy rain. Amount of delay minutes before applying the soaked buff (per rain intensity), so if sims are only outside for a split second, they won't immediately get wet.")]
        public static float[] kDelayBeforeSoakedBuffFromRain = new[]
                                                                 {
                                                                     10.0f,
                                                                     8.0f,
                                                                     5.0f
                                                                 };

        [Tunable]
        [TunableComment("Range: Positive float in sim minutes for Light, Medium, Heavy rain. Amount of delay minutes before applying the soaked buff (per rain intensity) for frankenstein. THis is because frankensteins short out, so it's nice to be a bit forgiving.")]
        public static float[] kDelayBeforeSoakedBuffFromRainForFrankenstein = new[]
                                                                 {
                                                                     25f,
                                                                     20f,
                                                                     15f
                                                                 };

        [Tunable]
        [TunableComment("Sims with 'Immune To Cold' Trait will not get any of these buffs")]
        public static BuffNames[] kImmuneToColdTraitPreventsBuffs = new[]
                                                                        {
                                                                            BuffNames.TeethChattering,
                                                                            BuffNames.Frostbitten,
                                                                            BuffNames.FrostyFace,
                                                                            BuffNames.GettingChilly,
                                                                            BuffNames.PleasantlyChilly,
                                                                            BuffNames.StartingToShiver
                                                                        };

        [Tunable]
        [TunableComment("Sims with 'Immune To Heat' Trait will not get any of these buffs")]
        public static BuffNames[] kImmuneToHeatTraitPreventsBuffs = new[]
                                                                        {
                                                                            BuffNames.GettingWarm,
                                                                            BuffNames.SweatingProfusely,
                                                                            BuffNames.Sunburnt,
                                                                            BuffNames.PleasantlyWarm,
                                                                            BuffNames.StartingToSweat
                                                                        };

        [Tunable]
        [TunableComment("Range - negative floats. Sims with Immune to Cold trait will have their temp capped to this.")]
        public static float kTempCapImmuneToCold = -50f;

        [Tunable]
        [TunableComment("Range - positive floats. Sims with Immune to Heat trait will have their temp capped to this.")]
        public static float kTempCapImmuneToHeat = 50f;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  Decay multiplier for sim temperature if its below 0 and sim has Loves the Cold Trait.")]
        public static float kTempMultiplierForLovesTheColdTrait = 0.5f;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  Decay multiplier for sim temperature if its Above 0 and sim has Loves the Heat Trait.")]
        public static float kTempMultiplierForLovesTheHeatTrait = 0.5f;

        [Tunable]
        [TunableComment("Range: list of OccultTypes. Description: list of occults that can have sim temperature to the full extent alway (Note imaginary friend is different because it doesn't have temperature when imaginary) .")]
        public static OccultTypes kOccultsThatCanHaveSimTemperature = OccultTypes.Vampire | OccultTypes.Werewolf | OccultTypes.Witch | OccultTypes.PlantSim | OccultTypes.TimeTraveler;

        [Tunable]
        [TunableComment("Range: float array size 2 [min, max].  Description:  occult sim's temperatures do not go below the min and do not go above the max of this tunable.")]
        public static float[] kOccultTemperatureRangeCaps = new float[]
            {
                -50f,
                50f
            };

        /// <summary>
        /// Checked with HasAnyElement, so one of these buffs is enough. The boost applies only
        /// while the motive is below 0.
        /// </summary>
        [Tunable]
        [TunableComment("Sims with these buffs will have their temp raised by x in CalculateSimTemperatureChangeAndBuffs if their current temp is less than 0.")]
        private static BuffNames[] kTempBoostingBuffs = new BuffNames[]
                                          {
                                              BuffNames.CozyFire,
                                              BuffNames.Warmed,
                                              BuffNames.FlameOn,
                                              BuffNames.OnFire
                                          };

        /// <summary>
        /// Added to an already positive rate, or substituted for a negative one. Indoors at -30 the
        /// rate goes from 10 to 50; outdoors in frost it goes from -15 to 40.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. If a Sim has one of the buffs defined in kTempBoostingBuffs, their temperature change rate will be at least this amount.")]
        private static float kTemperatureChangeRateTempBoostingBuff = 40f;

        [Tunable]
        [TunableComment("Range - positive floats. Delay timer for a vampire getting the HeatingUp buff if it's not sunny outside")]
        public static float kVampireHeatingUpNonSunnyBuffDelayTimer = 120f;

        #endregion

        #region Support Methods

        /// <summary>
        /// Maps a discoloration to its tuning array, picking the alien set when isAlien is true.
        /// None yields a new nine-element array of zeros, so a fade from or to no coloration has
        /// values to interpolate against. An unlisted enum value yields null. The static tuning
        /// arrays are returned directly, not copied.
        /// </summary>
        public static float[] GetTuningForSkinColoration(eSkinDiscolorations coloration, bool isAlien)
        {
            float[] returnValue = null;
            switch (coloration)
            {
                case eSkinDiscolorations.Suntan:
                    returnValue = isAlien ? kSuntanColorationAlien : kSuntanColoration;
                    break;
                case eSkinDiscolorations.Sunburn:
                    returnValue = isAlien ? kSunburntColorationAlien : kSunburntColoration;
                    break;
                case eSkinDiscolorations.Frostbitten:
                    returnValue = kFrostbittenColoration;
                    break;
                case eSkinDiscolorations.SprayTanBad:
                    returnValue = isAlien ? kBadSprayTanColorationAlien : kBadSprayTanColoration;
                    break;
                case eSkinDiscolorations.SprayTanUneven:
                    returnValue = isAlien ? kUnevenSprayTanColorationAlien : kUnevenSprayTanColoration;
                    break;
                case eSkinDiscolorations.SprayTanPurple:
                    returnValue = isAlien ? kPurpleSprayTanColorationAlien : kPurpleSprayTanColoration;
                    break;
                case eSkinDiscolorations.SprayTanYellow:
                    returnValue = isAlien ? kYellowSprayTanColorationAlien : kYellowSprayTanColoration;
                    break;
                case eSkinDiscolorations.SprayTanGreen:
                    returnValue = isAlien ? kGreenSprayTanColorationAlien : kGreenSprayTanColoration;
                    break;
                case eSkinDiscolorations.None:
                    returnValue = new float[9];
                    break;
                default:
                    {//Should never get here
                        return null;
                    }
            }
            return returnValue;
        }

        /// <summary>
        /// Advances a skin-color transition to percentage, on a 0 to 100 scale. At 100 or more it
        /// applies the requested override, or clears it for None, and stores the requested
        /// coloration as CurrentSkinColoration. Below 100 it sends a blended array and leaves
        /// CurrentSkinColoration unchanged, so the transition finishes only when a call passes 100
        /// or more.
        /// </summary>
        public static void UpdateFadeSkinColorInOut(Sim sim, eSkinDiscolorations currentColoration, eSkinDiscolorations requestedColoration, float percentage)
        {
            bool isAlien = sim.SimDescription.IsAlien;
            float[] currentTuning = GetTuningForSkinColoration(currentColoration, isAlien);
            float[] requestedTuning = GetTuningForSkinColoration(requestedColoration, isAlien);
            ObjectGuid objectId = sim.ObjectId;
            // Any value of 100 or more takes this branch, so overshooting the last step still
            // finishes the transition.
            if (percentage >= 100f) //we're finished. set the requested coloration
            {
                if (requestedColoration == eSkinDiscolorations.None)
                {
                    World.ObjectSetVisualOverride(objectId, eVisualOverrideTypes.None, null);
                }
                else
                {
                    // Female sims get the Pearlescence override type and all others get
                    // Pearlescence2. SetSkinColoration and the blend branch below make the same
                    // choice.
                    eVisualOverrideTypes eopType = sim.IsFemale ? eVisualOverrideTypes.Pearlescence : eVisualOverrideTypes.Pearlescence2;
                    World.ObjectSetVisualOverride(objectId, eopType, requestedTuning);
                }
                sim.CurrentSkinColoration = requestedColoration;
            }
            else //Blend between the current and requested.
            {
                float[] merged = new float[requestedTuning.Length];
                // Worked blend: at percentage 25 from Suntan to Sunburn, index 4 becomes 0.25*0.6
                // + 0.75*0.4 = 0.45.
                float percent = percentage / 100f;
                for (int i = 0; i < merged.Length; i++)
                {
                    // Indices 1 to 5 are interpolated. Index 0 and indices 6 to 8 snap to the
                    // requested values from the first step of the fade.
                    if (i >= 1 && i <= 5)
                    {
                        merged[i] = percent * requestedTuning[i] + (1f - percent) * currentTuning[i];
                    }
                    else //dont blend the special spray tan/frostbite bytes.
                    {
                        merged[i] = requestedTuning[i];
                    }
                }
                eVisualOverrideTypes eopType = sim.IsFemale ? eVisualOverrideTypes.Pearlescence : eVisualOverrideTypes.Pearlescence2;
                World.ObjectSetVisualOverride(objectId, eopType, merged);
            }
        }

        /// <summary>
        /// With yield true, it only asks the Sim to request the coloration through
        /// RequestSkinColoration. With yield false, it sets current and requested coloration, marks
        /// the transition complete and writes the override immediately. Clearing to None restores
        /// the VampireSkin override for vampires instead of removing all overrides. The return
        /// value is true on both paths.
        /// </summary>
        public static bool SetSkinColoration(Sim sim, eSkinDiscolorations coloration, bool yield)
        {
            if (yield)
            {
                sim.RequestSkinColoration(coloration);
            }
            else //yield is false
            {
                // Current and requested are made equal and the percentage set to 100, so the Sim's
                // transition state matches the override written below.
                sim.CurrentSkinColoration = coloration;
                sim.RequestedSkinColoration = coloration;
                sim.SkinColorTransitionPercentageComplete = 100;
                if (coloration == eSkinDiscolorations.None)
                {
                    if (sim.SimDescription.IsVampire)
                    {
                        World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.VampireSkin, null);
                    }
                    else
                    {
                        World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.None, null);
                    }
                }
                else
                {
                    float[] tune = GetTuningForSkinColoration(coloration, sim.SimDescription.IsAlien);
                    eVisualOverrideTypes eopType = sim.IsFemale ? eVisualOverrideTypes.Pearlescence : eVisualOverrideTypes.Pearlescence2;
                    World.ObjectSetVisualOverride(sim.ObjectId, eopType, tune);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the outfit category that temperature and suntan rules use. The posture is asked
        /// first, and the current interaction only if the posture does not implement
        /// IOverlayMinorUniformOnSimCurrentOutfit. When an overlay is active, its
        /// OriginalOutfitCategory is returned, so a minor uniform worn over Outerwear still counts
        /// as Outerwear.
        /// </summary>
        private static OutfitCategories GetSimsOutfitCategoryWithoutMinorUniforms(Sim sim)
        {
            OutfitCategories outfitCategory;
            IOverlayMinorUniformOnSimCurrentOutfit overlay = sim.Posture as IOverlayMinorUniformOnSimCurrentOutfit;
            if (overlay == null)
            {
                overlay = sim.CurrentInteraction as IOverlayMinorUniformOnSimCurrentOutfit;
            }
            if (overlay != null && overlay.OutfitOverlayed())
            {
                outfitCategory = overlay.OriginalOutfitCategory;
            }
            else
            {
                outfitCategory = sim.CurrentOutfitCategory;
            }
            return outfitCategory;
        }

        /// <summary>
        /// Returns the rate, in temperature per hour, at which the Temperature motive should move
        /// from currentTemperature. hoursPassed is used only to shorten the Frostbitten timeout.
        /// The steps run in a fixed order: base rate and sign from location and outfit,
        /// temperature-boosting buff, vampire multiplier, winter-clothing floor, weather-protecting
        /// posture, then the frostbite side effect. A posture container therefore sees the rate
        /// after every other rule and may replace it.
        /// </summary>
        public static float CalculateSimTemperatureChangeAndBuffs(Sim sim, float hoursPassed, float currentTemperature)
        {
            // Ghosts and sims with a ghost buff return 0 before any other step, which also skips
            // the Frostbitten timeout reduction at the end.
            if (sim.IsGhostOrHasGhostBuff)
            {
                return 0.0f;
            }
            float returnValue;
            // Outside requires RabbitHoleEnvironmentScore to still hold float.MinValue and
            // IsOutside to be true. No interaction target or posture may make the sim count as
            // indoors.
            bool isSimOutside = sim.RabbitHoleEnvironmentScore == float.MinValue && sim.IsOutside && !OutsideSimIsConsideredInside(sim);
            OutfitCategories outfitCategory = GetSimsOutfitCategoryWithoutMinorUniforms(sim);

            // Read once so that both work-hour checks below use the same time.
            DateAndTime now = SimClock.CurrentTime();

            if (isSimOutside)
            {
                // Worked example: SeasonsManager.Temperature 30 gives (30 - 60) * 3 = -90, the
                // value the motive moves toward outdoors.
                float worldTemperatureTranslatedToSimTemperature = (SeasonsManager.Temperature - kSimNeutralTempInWorldTemp) * kSimTempToWorldTempMultiplier;

                returnValue = kTemperatureChangeRateOutdoors;
                switch (outfitCategory)
                {
                    // Outerwear speeds warming on hot days and raises a colder target to
                    // kMinTemperatureWhenWearingWinterClothes. With a world reading of 30, the
                    // target becomes -50, and a sim at -60 warms back toward it.
                    case OutfitCategories.Outerwear:
                        if (currentTemperature < worldTemperatureTranslatedToSimTemperature && worldTemperatureTranslatedToSimTemperature >= kTemperatureToConsiderHot)
                        {
                            returnValue *= kWinterClothesHeatGainMultiplier;
                        }
                        if (worldTemperatureTranslatedToSimTemperature < kMinTemperatureWhenWearingWinterClothes)
                        {
                            worldTemperatureTranslatedToSimTemperature = kMinTemperatureWhenWearingWinterClothes;
                        }
                        break;
                    // A work uniform counts as winter clothing only when the sim has an active
                    // career and the current time is a work hour. Otherwise the target is left as
                    // is, and no multiplier applies in this case.
                    case OutfitCategories.Employee:
                    {
                        Sims3.Gameplay.ActiveCareer.ActiveCareer simsCareer = sim.OccupationAsActiveCareer;
                        if (simsCareer != null && simsCareer.IsWorkHour(now) && worldTemperatureTranslatedToSimTemperature < kMinTemperatureWhenWearingWinterClothes)
                        {
                            worldTemperatureTranslatedToSimTemperature = kMinTemperatureWhenWearingWinterClothes;
                        }
                        break;
                    }
                    // These outfits get no floor. The cold multiplier needs the motive above the
                    // target and the target at or below kTemperatureToConsiderCold. Categories
                    // that match no case keep the base rate.
                    case OutfitCategories.Everyday:
                    case OutfitCategories.Formal:
                    case OutfitCategories.Sleep:
                    case OutfitCategories.Swimwear:
                    case OutfitCategories.Active:
                        if (currentTemperature > worldTemperatureTranslatedToSimTemperature && worldTemperatureTranslatedToSimTemperature <= kTemperatureToConsiderCold)
                        {
                            returnValue *= kNotEnoughClothesColdGainMultiplier;
                        }
                        break;
                    //no default
                }
                // The sign is set last, against the possibly raised target. At or below the target
                // the rate stays positive (warming); above it the rate is negated. A motive
                // exactly equal to the target keeps the positive rate.
                if (currentTemperature > worldTemperatureTranslatedToSimTemperature)
                {
                    returnValue = -returnValue;
                }
            }
            else
            {
                // Indoors the motive heads toward 0, and a motive of exactly 0 keeps the positive
                // rate.
                returnValue = kTemperatureChangeRateIndoors;
                if (currentTemperature > 0f)
                {
                    returnValue = -returnValue;
                }
            }

            // Boosting buffs matter only while the motive is below 0. This step runs before the
            // vampire multiplier, so a vampire indoors at -30 with CozyFire gets (10 + 40) * 1.5 =
            // 75.
            if (sim.BuffManager.HasAnyElement(kTempBoostingBuffs) && currentTemperature < 0f)
            {
                //when the return value is less than 0 (sim's temp is going to be below 0 for the next hour), we overwrite it
                //with kTemperatureChangeRateTempBoostingBuff (a positive value).
                //We want to preserve how fast the sim would get warmer for the next hour--this puts it at the same change
                //as the above (sim would be getting warmer because they're inside or on a step or something), instead of Max
                if (returnValue > 0)
                {
                    returnValue += kTemperatureChangeRateTempBoostingBuff;
                }
                else
                {
                    returnValue = kTemperatureChangeRateTempBoostingBuff;
                }
            }

            
            if (sim.SimDescription.IsVampire && returnValue > 0)
            {
                returnValue *= kVampireHeatGainMultiplier;
            }

            // Because && binds tighter than ||, this reads as Outerwear, or Employee during
            // active-career work hours. Such sims stop cooling once at or below
            // kMinTemperatureWhenWearingWinterClothes, before any posture override is applied.
            if (returnValue < 0 && currentTemperature <= kMinTemperatureWhenWearingWinterClothes)
            {
                if (outfitCategory == OutfitCategories.Outerwear || outfitCategory == OutfitCategories.Employee && sim.OccupationAsActiveCareer != null && sim.Occupation.IsWorkHour(now))
                {
                    returnValue = 0.0f;
                }
            }

            //Posture overrides
            IProtectFromTheWeather ipftw = GetAnyPostureThatProtectsFromWeather(sim);
            // The first posture container in the chain that implements IProtectFromTheWeather
            // decides. If it can protect from temperature, it receives the rate computed so far
            // and returns the final one; otherwise the rate is kept.
            if (ipftw != null)
            {
                if (ipftw.CanProtectFromTemperature())
                {
                    returnValue = ipftw.GetSimTemperatureChange(sim, currentTemperature, returnValue);
                }
            }
            // Runs whether the sim is indoors or outdoors, and even when the rate is zero. For a
            // half-hour update, a Frostbitten buff loses 60 * 0.5 = 30 from its timeout.
            if (currentTemperature > kFrostbittenGoAwayFasterTempThreshold)
            {
                BuffInstance instance = sim.BuffManager.GetElement(BuffNames.Frostbitten);
                if (instance != null)
                {
                    instance.mTimeoutCount -= kFrostbittenGoAwayFasterRate * hoursPassed;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Walks from the current posture back through PreviousPosture and returns the first
        /// container that implements IProtectFromTheWeather, so a container behind the current
        /// posture still counts. Returns null when the chain ends without a match or the sim has no
        /// posture.
        /// </summary>
        public static IProtectFromTheWeather GetAnyPostureThatProtectsFromWeather(Sim sim)
        {
            IProtectFromTheWeather returnValue = null;
            for (Posture currentPosture = sim.Posture; currentPosture != null; currentPosture = currentPosture.PreviousPosture)
            {
                returnValue = currentPosture.Container as IProtectFromTheWeather;
                if (returnValue != null)
                {
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Decides whether an outdoor sim should be treated as indoors. If the current
        /// interaction's target implements ICanCountAsBeingIndoors and is in use by this sim, its
        /// answer is final, even false when the posture would qualify. Otherwise the sim counts as
        /// indoors when its posture container implements that interface or the posture is
        /// SittingInVehicle or ScubaDiving.
        /// </summary>
        public static bool OutsideSimIsConsideredInside(Sim sim)
        {
            InteractionInstance currentInteraction = sim.CurrentInteraction;
            if (currentInteraction != null)
            {
                ICanCountAsBeingIndoors target = currentInteraction.Target as ICanCountAsBeingIndoors;
                if (target != null && ((IGameObject)target).IsActorUsingMe(sim))
                {
                    return target.IsInteractionConsideredIndoors(currentInteraction);
                }
            }
            if (sim.Posture != null && (sim.Posture.Container is ICanCountAsBeingIndoors || sim.Posture is SittingInVehicle || sim.Posture is ScubaDiving))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hidden self-interaction that applies one temperature buff (OnFire, Frostbitten, Sunburnt
        /// or Suntanned) with a reaction. Each Definition carries its buff, so one class serves all
        /// four. AddGetSkinColorChangeInteraction and PushSpontaneouslyCombustInteraction create it
        /// with the same sim as actor and target.
        /// </summary>
        private sealed class GetSkinColorChange : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, GetSkinColorChange>
            {
                public readonly BuffNames BuffToAdd;

                private Definition() { }
                public Definition(BuffNames buffToAdd) 
                {
                    BuffToAdd = buffToAdd;
                }
                /// <summary>
                /// Rechecks conditions that may change between queueing and running. The sim must
                /// still be outside, must not already have the buff, and must not be in a boat when
                /// the buff is OnFire. Suntan is refused over Sunburnt or Frostbitten; every other
                /// buff is refused for ghosts and for frozen or dying sims.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsOutside || OutsideSimIsConsideredInside(target))
                    {
                        return false;
                    }
                    if (target.BuffManager.HasAnyElement(BuffToAdd))
                    {
                        return false;
                    }
                    if (a.Posture is SittingInBoat && BuffToAdd == BuffNames.OnFire)
                    {
                        return false;
                    }
                    if (BuffToAdd == BuffNames.Suntanned )
                    {
                        if (target.BuffManager.HasAnyElement(BuffNames.Sunburnt, BuffNames.Frostbitten))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (target.IsGhostOrHasGhostBuff)
                        {
                            return false;
                        }
                        if (SimTemperature.IsFrozenSolid(target))
                        {
                            return false;
                        }
                        if (target.IsDying())
                        {
                            return false;
                        }
                    }
                    return true;
                }
                
                /// <summary>
                /// Used as an internal name only, since every creator of this interaction sets
                /// Hidden.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return "Hidden - React to Getting " + BuffToAdd;
                }
            }

            /// <summary>
            /// Picks the reaction and origin for the buff. Frostbitten is added paused, so its
            /// timer waits for AddSimTemperatureBuffsIfNecessary to resume it once the motive
            /// passes kFrostbittenUnpauseBuffThreshold. Sun buffs need the
            /// CurrentOutfitCanHaveSuntan flag at run time; if that flag was cleared after
            /// queueing, nothing is added and Run returns false. Any other buff also returns false.
            /// </summary>
            protected override bool Run()
            {
                BuffNames buffToActivate = ((Definition) InteractionDefinition).BuffToAdd;
                bool getBuffWithReaction = false;
                ReactionTypes reaction = ReactionTypes.None;
                Origin origin = Origin.None;
                bool addPausedBuff = false;
                switch (buffToActivate)
                {
                    case BuffNames.OnFire:
                        getBuffWithReaction = true;
                        reaction = ReactionTypes.BurningUp;
                        origin = Origin.FromExposureToTheSun;
                        break;
                    case BuffNames.Frostbitten:
                        getBuffWithReaction = true;
                        reaction = ReactionTypes.GotFrostbite;
                        origin = Origin.FromBeingTooCold;
                        addPausedBuff = true;
                        break;
                    case BuffNames.Sunburnt:
                    case BuffNames.Suntanned:
                        if (Actor.FlagIsSet(Sim.SimFlags.CurrentOutfitCanHaveSuntan))
                        {
                            getBuffWithReaction = true;
                            reaction = buffToActivate == BuffNames.Suntanned ? ReactionTypes.GotSuntan : ReactionTypes.GotSunburn;
                            origin = Origin.FromExposureToTheSun;
                        }
                        break;
                    default://should never get here
                        return false;
                }
                if (getBuffWithReaction)
                {
                    if (addPausedBuff)
                    {
                        Actor.BuffManager.AddElementPaused(buffToActivate, origin);
                    }
                    else
                    {
                        Actor.BuffManager.AddElement(buffToActivate, origin);
                    }
                    if (!(Actor.Posture is SittingInBoat))//Sims in boat get reaction in their posture.
                    {
                        Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
                    }
                    // Only OnFire sends kSpontaneouslyCombusted, after the buff and reaction have
                    // been applied.
                    if (buffToActivate == BuffNames.OnFire)
                    {
                        EventTracker.SendEvent(EventTypeId.kSpontaneouslyCombusted, Actor);
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Queues OnFire at MaxDeath priority, hidden and MustRun, unless the sim has ImmuneToHeat.
        /// It is added through AddAfterCheckingForDuplicates rather than a plain add. The
        /// interaction's own Test still rejects sims that are indoors, in a boat, already on fire,
        /// ghosts, frozen or dying.
        /// </summary>
        public static void PushSpontaneouslyCombustInteraction(Sim sim)
        {
            if(!sim.TraitManager.HasElement(TraitNames.ImmuneToHeat))
            {
                InteractionInstance instance = new GetSkinColorChange.Definition(BuffNames.OnFire).CreateInstance(
                                sim, sim, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                GetSkinColorChange skinColorInteraction = instance as GetSkinColorChange;
                skinColorInteraction.Hidden = true;
                skinColorInteraction.MustRun = true;
                sim.InteractionQueue.AddAfterCheckingForDuplicates(skinColorInteraction);
            }
        }

        /// <summary>
        /// Interaction a sim runs on itself while frozen. It routes to an invisible one-person jig
        /// and plays the frozen loop until the motive climbs above
        /// kTemperatureThresholdToRemoveFrozenSolid or the sim starts dying. Meanwhile it exposes
        /// ThawOut to other sims and refuses all socializing. IsFrozenSolid checks
        /// StandardEntryCalled on this instance, so a sim still routing does not count as frozen.
        /// </summary>
        private sealed class FreezeSolid : Interaction<Sim, Sim>, IPersistPostLoad, IPreventSocialization
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, FreezeSolid>
            {
                /// <summary>
                /// Rejects unless the motive is at or below the thaw threshold and the sim is
                /// neither a ghost nor dying.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    float temp = target.Motives.GetValue(CommodityKind.Temperature);
                    if (temp > kTemperatureThresholdToRemoveFrozenSolid)
                    {
                        return false;
                    }
                    if (target.IsGhostOrHasGhostBuff)
                    {
                        return false;
                    }
                    if (target.IsDying())
                    {
                        return false;
                    }
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Set by LoopDel when the loop ends because the sim is dying, which selects the Die
            /// animation over ThawOut.
            /// </summary>
            private bool mFrozeToDeath;
            /// <summary>
            /// Records that ThawOut was added to the Actor, so Cleanup removes it and
            /// PersistPostLoad restores it.
            /// </summary>
            private bool mAddedThawInteraction;
            /// <summary>
            /// Owned by this interaction: created out of world in Run and destroyed in Cleanup.
            /// </summary>
            private SocialJigOnePerson mFreezeSolidJig;
            /// <summary>
            /// Set by ThawOut once a thaw is accepted. From then on IsFrozenSolid reports false for
            /// this sim even while the motive is still at or below the threshold, so other ThawOut
            /// tests on this sim fail for the rest of this freeze.
            /// </summary>
            public bool IsBeingThawedOut;

            #region Overrides

            /// <summary>
            /// The jig is created before anything else, and without one the interaction ends at
            /// once. Up to three passes try to route to it: each finds a nearby spot, places the
            /// jig there invisibly and routes, and a RouteFailed exit reason breaks out. On the
            /// second pass, if still unrouted, the sim shivers and walks to a point 2 to 10 away,
            /// so the third pass searches from a new position.
            /// </summary>
            protected override bool Run()
            {
                mFreezeSolidJig = GlobalFunctions.CreateObjectOutOfWorld("simFreezingJig",
                                                                         ProductVersion.EP5) as SocialJigOnePerson;
                if (mFreezeSolidJig == null)
                {
                    return false;
                }
                mFreezeSolidJig.RegisterParticipants(Actor, null);
                int tryAgainCount = 3;
                bool routed = false;
                do
                {
                    tryAgainCount--;
                    Vector3 position = Actor.Position;
                    Vector3 forwardVector = Actor.ForwardVector;
                    if (GlobalFunctions.FindGoodLocationNearby(mFreezeSolidJig, ref position, ref forwardVector))
                    {
                        mFreezeSolidJig.SetPosition(position);
                        mFreezeSolidJig.SetForward(forwardVector);
                        // Opacity 0 with an immediate fade keeps the jig hidden once it is added
                        // to the world.
                        mFreezeSolidJig.SetOpacity(0f, 0f);
                        mFreezeSolidJig.AddToWorld();
                        Route routeToJig = mFreezeSolidJig.RouteToJigA(Actor);
                        routed = Actor.DoRoute(routeToJig);
                        // A RouteFailed exit reason ends all attempts. Any other exit reason left
                        // by DoRoute is cleared so it does not carry into the next attempt or the
                        // frozen loop.
                        if (Actor.HasExitReason(ExitReason.RouteFailed))                        
                        {
                            break;
                        }
                        else
                        {
                            Actor.ClearExitReasons();
                        }
                    }
                    if (!routed && tryAgainCount == 1)
                    {
                        //play shiver reaction, and just try routing somewhere nearby
                        Actor.PlayReaction(ReactionTypes.Shiver, ReactionSpeed.ImmediateWithoutOverlay);
                        Route route = Actor.CreateRoute();
                        route.DoRouteFail = false;
                        route.PlanToPointRadialRange(Actor.Position, 2.0f, 10.0f);
                        Actor.DoRoute(route);
                        if (Actor.HasExitReason(ExitReason.RouteFailed))
                        {
                            break;
                        }
                        else
                        {
                            Actor.ClearExitReasons();
                        }
                    }
                } while (!routed && tryAgainCount > 0);
                // If the Sim cannot reach the jig, its temperature is raised to just above the thaw
                // threshold. That stops an immediate refreeze, because Test requires a value at or
                // below the threshold and this value is above it.
                if (!routed)
                {//couldn't quite find a way to route to this place. set the sim's temp just above the thaw threshold and return false.
                    Actor.Motives.SetValue(CommodityKind.Temperature, kTemperatureThresholdToRemoveFrozenSolid + 1);
                    return false;
                }
                else
                {
                    // The flag is set before the interaction is added, so Cleanup and
                    // PersistPostLoad know ThawOut is on the Actor. StandardEntry then sets the
                    // flag that makes IsFrozenSolid true.
                    mAddedThawInteraction = true;
                    Actor.AddInteraction(ThawOut.Singleton);
                    StandardEntry();
                    BeginCommodityUpdates();
                    Actor.LookAtManager.DisableLookAts();
                    EnterStateMachine("FrozenSolidSimTemperature", "Enter", "x");
                    AnimateSim("Freeze");
                    EventTracker.SendEvent(EventTypeId.kFrozeSolid, Actor);
                    Tutorialette.TriggerLesson(Lessons.SimTemperature, Actor);
                    // DoLoop keeps calling LoopDel until LoopDel adds ExitReason.Finished. Its
                    // result feeds EndCommodityUpdates and the return value.
                    bool stayedToTheEnd = DoLoop(ExitReason.Finished, LoopDel, mCurrentStateMachine);
                    if (mFrozeToDeath)
                    {
                        AnimateSim("Die");
                    }
                    else
                    {
                        AnimateSim("ThawOut");
                    }
                    EndCommodityUpdates(stayedToTheEnd);
                    StandardExit();
                    AnimateSim("Exit");
                    return stayedToTheEnd;
                }
            }

            /// <summary>
            /// Undoes Run's side effects after Run finishes, fails or is cancelled. ThawOut is
            /// removed only if it was added, and the jig is destroyed and its field cleared, so a
            /// second call leaves it alone.
            /// </summary>
            public override void Cleanup()
            {
                if (mAddedThawInteraction)
                {
                    Actor.RemoveInteractionByType(ThawOut.Singleton);
                }
                if (mFreezeSolidJig != null)
                {
                    mFreezeSolidJig.Destroy();
                    mFreezeSolidJig = null;
                }
                base.Cleanup();
            }

            #endregion

            #region State machine handling

            /// <summary>
            /// Called on each loop tick. A motive above the thaw threshold ends the freeze
            /// normally, for example -94 after ForceThaw or -90 after a thaw from -100. A dying sim
            /// ends it and sets mFrozeToDeath. The temperature test comes first, so a sim that is
            /// both warm enough and dying ends without the Die animation.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData data)
            {
                float temp = Actor.Motives.GetValue(CommodityKind.Temperature);
                if (temp > kTemperatureThresholdToRemoveFrozenSolid)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                if (Actor.IsDying())
                {
                    mFrozeToDeath = true;
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
            }

            #endregion

            /// <summary>
            /// After a load, the Actor gets ThawOut again if this instance had added it, so the
            /// frozen sim remains thawable.
            /// </summary>
            public void PersistPostLoad()
            {
                if (mAddedThawInteraction)
                {
                    Actor.AddInteraction(ThawOut.Singleton);
                }
            }

            #region IPreventSocialization

            /// <summary>
            /// Returns false for every pair, so no social can start involving this sim while the
            /// check applies.
            /// </summary>
            public bool SocializationAllowed(Sim simA, Sim simB)
            {
                return false;
            }

            public string GreyedOutTooltipText(Sim simA, Sim simB)
            {
                return Localization.LocalizeString(simA.IsFemale, "Gameplay/Excel/buffs/FrozenSolid:SocializationGreyedOutTooltip");
            }

            #endregion
        }

        /// <summary>
        /// Interaction another sim runs on a frozen sim. It routes close, may refuse when the
        /// frozen sim asked for help, and on acceptance adds kTemperatureAddedPerThaw to the frozen
        /// sim's Temperature motive. FreezeSolid adds it to the frozen sim in Run and removes it in
        /// Cleanup.
        /// </summary>
        private sealed class ThawOut : Interaction<Sim, Sim>
        {
            [Tunable]
            [TunableComment("Range: positive floats. Amount of temperature added to frozen sim")]
            private static float kTemperatureAddedPerThaw = 10f;

            [Tunable]
            [TunableComment("Range: positive floats [min, max]. The min and max of radial route distance to the frozen sim.")]
            private static float[] kRouteDistanceMinMax = new float[]{0.5f, 1};

            /// <summary>
            /// Checked before the reject traits, so a sim with both Good and Evil accepts.
            /// </summary>
            [Tunable]
            [TunableComment("If Asked To Thaw: If the Sim has any of these traits, they will always accept.")]
            private static TraitNames[] kAskedToThawAcceptTraits = new TraitNames[]
                                                    {
                                                        TraitNames.Good, TraitNames.Friendly
                                                    };

            /// <summary>
            /// Compared with LTR.Liking using &lt;=, so a liking of exactly -75 refuses.
            /// </summary>
            [Tunable]
            [TunableComment("If Asked To Thaw: If the Sim's LTR is <= to this value they will reject.")]
            private static int kAskedToThawRejectLTR = -75;

            /// <summary>
            /// Applied to the liking through UpdateLiking after a refusal.
            /// </summary>
            [Tunable]
            [TunableComment("If Asked To Thaw: If rejected, the LTR between Sims will be updated by this amount.")]
            private static int kAskedToThawRejectLTRChange = -5;

            [Tunable]
            [TunableComment("If Asked To Thaw: If the Sim has any of these traits, they will reject.")]
            private static TraitNames[] kAskedToThawRejectTraits = new TraitNames[]
                                                    {
                                                        TraitNames.Evil, TraitNames.MeanSpirited
                                                    };

            /// <summary>
            /// Set only by AskToThawOut. The refusal checks run only when it is true, so a thaw the
            /// thawing sim starts on its own is never refused.
            /// </summary>
            public bool AskedToThaw;

            private sealed class Definition : InteractionDefinition<Sim, Sim, ThawOut>
            {
                /// <summary>
                /// A sim cannot thaw itself, and the target must pass IsFrozenSolid.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }
                    return IsFrozenSolid(target);
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The target may thaw, or be thawed by someone else, while this sim routes, so
                // frozen state is checked again on arrival.
                if (!Actor.RouteToObjectRadialRange(Target, kRouteDistanceMinMax[0], kRouteDistanceMinMax[1]))
                {
                    return false;
                }
                if (!IsFrozenSolid(Target))
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("Thaw", "Enter", "x");
                BeginCommodityUpdates();
                bool reject = false;
                //If you have one of the reject traits, you will reject
                //If you have one of the accept traits, you will accept not matter what your LTR.
                if (AskedToThaw && !Actor.TraitManager.HasAnyElement(kAskedToThawAcceptTraits))
                {
                    // An accept trait skips every check, then a reject trait refuses; otherwise
                    // the relationship decides. Enemies or a liking of -80 refuse, and a liking of
                    // -50 accepts. When no relationship exists, Relationship.Get returns null here
                    // and the asker is helped.
                    if (Actor.TraitManager.HasAnyElement(kAskedToThawRejectTraits))
                    {
                        reject = true;
                    }
                    else
                    {
                        Relationship relationship = Relationship.Get(Actor, Target, false);
                        if(relationship != null)
                        {
                            if (relationship.AreEnemies() || relationship.LTR.Liking <= kAskedToThawRejectLTR)
                            {
                                reject = true;
                            }
                        }
                    }
                }
                // On refusal, both sims show a short dislike balloon, their liking drops by
                // kAskedToThawRejectLTRChange and kDeniedThawing is sent. The target's temperature
                // is unchanged.
                if (reject)
                {
                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(
                        Target.GetThumbnailKey());
                    balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                    balloonData.Duration = ThoughtBalloonDuration.Short;
                    balloonData.mPriority = ThoughtBalloonPriority.High;
                    Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                    AnimateSim("Thaw Reject");
                    ThoughtBalloonManager.BalloonData balloonData2 = new ThoughtBalloonManager.BalloonData(Actor.GetThumbnailKey());
                    balloonData2.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    balloonData2.LowAxis = ThoughtBalloonAxis.kDislike;
                    balloonData2.Duration = ThoughtBalloonDuration.Short;
                    Target.ThoughtBalloonManager.ShowBalloon(balloonData2);
                    Relationship relation = Relationship.Get(Actor, Target, true);
                    relation.LTR.UpdateLiking(kAskedToThawRejectLTRChange);
                    EventTracker.SendEvent(EventTypeId.kDeniedThawing, Target, Actor);
                }
                else//Not rejected
                {
                    // Marking the freeze as being thawed makes IsFrozenSolid false before the
                    // animation starts, so no second ThawOut passes its test on this target.
                    FreezeSolid freezing = Target.CurrentInteraction as FreezeSolid;
                    if (freezing != null)
                    {
                        freezing.IsBeingThawedOut = true;
                    }
                    AnimateSim("Thaw");
                    Target.Motives.ChangeValue(CommodityKind.Temperature, kTemperatureAddedPerThaw);
                }
                EndCommodityUpdates(true);
                AnimateSim("Exit");
                StandardExit();
                return true;
            }
        }

        /// <summary>
        /// Immediate interaction the frozen sim runs on another sim to ask for help. Test requires
        /// the asker to be frozen and the other sim to be a different sim, child or older. Run
        /// builds a ThawOut with AskedToThaw set and puts it next on the asked sim's queue, so that
        /// sim does the thawing under ThawOut's refusal rules; the result of AddNext is returned.
        /// </summary>
        public sealed class AskToThawOut : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, AskToThawOut>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/AskToThawMe:InteractionName");
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target || !target.SimDescription.ChildOrAbove)
                    {
                        return false;
                    }
                    return IsFrozenSolid(a);
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                ThawOut thawingOut = ThawOut.Singleton.CreateInstance(Actor, Target, GetPriority(), 
                    Autonomous, CancellableByPlayer) as ThawOut;
                thawingOut.AskedToThaw = true;
                return Target.InteractionQueue.AddNext(thawingOut);
            }
        }

        /// <summary>
        /// True only while the sim's current interaction is a FreezeSolid that has called
        /// StandardEntry and is not marked IsBeingThawedOut. A queued or still-routing freeze does
        /// not count.
        /// </summary>
        public static bool IsFrozenSolid(Sim sim)
        {
            FreezeSolid freezing = sim.CurrentInteraction as FreezeSolid;
            if (freezing == null)
            {
                return false;
            }
            return freezing.StandardEntryCalled && !freezing.IsBeingThawedOut;
        }

        /// <summary>
        /// Unlike IsFrozenSolid, this asks the interaction queue for a FreezeSolid rather than
        /// looking only at the current interaction.
        /// </summary>
        public static bool HasFrozenSolidInteraction(Sim sim)
        {
            if (!sim.InteractionQueue.HasInteractionOfType(FreezeSolid.Singleton))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queues FreezeSolid at MaxDeath priority with MustRun for teens and older who are not
        /// already frozen and lack ImmuneToCold, so younger sims are not frozen by this call.
        /// FreezeSolid's Test decides whether the motive is cold enough.
        /// </summary>
        public static void PushFreezeInteraction(Sim sim)
        {
            if (sim.SimDescription.TeenOrAbove && !IsFrozenSolid(sim) && !sim.TraitManager.HasElement(TraitNames.ImmuneToCold))
            {
                FreezeSolid freezing = (FreezeSolid)FreezeSolid.Singleton.CreateInstance(sim, sim,
                    new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                freezing.MustRun = true;
                sim.InteractionQueue.AddAfterCheckingForDuplicates(freezing);
            }
        }

        /// <summary>
        /// Writes the motive to one above the thaw threshold (-94 by default), but only when the
        /// current interaction is a FreezeSolid. LoopDel then ends the freeze with the ThawOut
        /// animation on its next tick.
        /// </summary>
        public static void ForceThaw(Sim sim)
        {
            FreezeSolid freeze = sim.CurrentInteraction as FreezeSolid;
            if (freeze != null)
            {
                sim.Motives.SetValue(CommodityKind.Temperature, kTemperatureThresholdToRemoveFrozenSolid + 1);
            }
        }

        /// <summary>
        /// Stops the effect with a soft transition, disposes it and clears the field, so
        /// StartColdBreathEffects can create a fresh one later. A null field makes the call do
        /// nothing.
        /// </summary>
        private static void StopColdBreathEffects(Sim sim)
        {
            if (sim.ColdBreathEffect != null)
            {
                sim.ColdBreathEffect.Stop(VisualEffect.TransitionType.SoftTransition);
                sim.ColdBreathEffect.Dispose();
                sim.ColdBreathEffect = null;
            }
        }

        private const string kColdBreathPrefix = "ep8ColdBreath";

        /// <summary>
        /// Builds the effect name from kColdBreathPrefix and an age or species suffix, parents the
        /// effect to the head joint for humans or the mouth joint for other species, and starts it.
        /// An adult little dog gets "ep8ColdBreathSmallDog". Teen and older humans share the Adult
        /// suffix, and raccoons share Cat. Puppies, kittens and unlisted species get no suffix, and
        /// null is returned without creating an effect.
        /// </summary>
        public static VisualEffect GetParentedAndStartedColdBreathVisualEffectForSim(Sim sim)
        {
            string effectSuffex = null;
            Slot typeOfSlot = Sim.FXJoints.Head;
            if (sim.IsHuman)
            {
                switch (sim.SimDescription.Age)
                {
                    case CASAgeGenderFlags.Baby:
                        effectSuffex = "Baby";
                        break;
                    case CASAgeGenderFlags.Toddler:
                        effectSuffex = "Toddler";
                        break;
                    case CASAgeGenderFlags.Child:
                        effectSuffex = "Child";
                        break;
                    default:
                        effectSuffex = "Adult";
                        break;
                }
            }
            else//dog/cat/horse/deer
            {
                typeOfSlot = Sim.FXJoints.Mouth;
                switch (sim.SimDescription.Species)
                {
                    case CASAgeGenderFlags.Dog:
                        effectSuffex = sim.IsPuppy ? null : "Dog";
                        break;
                    case CASAgeGenderFlags.LittleDog:
                        effectSuffex = sim.IsPuppy ? null : "SmallDog";
                        break;
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.Raccoon:
                        effectSuffex = sim.IsKitten ? null : "Cat";
                        break;
                    case CASAgeGenderFlags.Horse:
                        effectSuffex = sim.IsFoal ? "Foal" : "Horse";
                        break;
                    case CASAgeGenderFlags.Deer:
                        effectSuffex = "Deer";
                        break;
                }
            }
            if (effectSuffex != null)
            {
                VisualEffect coldBreathEffect = VisualEffect.Create(kColdBreathPrefix + effectSuffex);
                coldBreathEffect.ParentTo(sim, typeOfSlot);
                coldBreathEffect.Start();
                return coldBreathEffect;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing when an effect already exists. A null result leaves the field null, so the
        /// lookup runs again on each later call.
        /// </summary>
        private static void StartColdBreathEffects(Sim sim)
        {
            if (sim.ColdBreathEffect != null)
            {
                return;
            }
            sim.ColdBreathEffect = GetParentedAndStartedColdBreathVisualEffectForSim(sim);
        }

        /// <summary>
        /// Reads the Temperature motive and applies its visible effects in order: sun buffs and
        /// cold breath when outside, frostbite pause or grant, then wet hair or fur from rain.
        /// Ghosts only lose their cold breath. Buffs that need a reaction go through
        /// AddGetSkinColorChangeInteraction, so their final checks happen when the interaction
        /// runs. protectedFromTheSun also serves as shelter from rain.
        /// </summary>
        public static void AddSimTemperatureBuffsIfNecessary(Sim sim, bool isOutside, bool protectedFromTheSun, 
            bool isNightTime)
        {
            BuffManager manager = sim.BuffManager;
            if (sim.IsGhostOrHasGhostBuff)
            {
                StopColdBreathEffects(sim);
                return;
            }
            float temperature = sim.Motives.GetValue(CommodityKind.Temperature);
            if (isOutside)
            {
                // Sun exposure needs daytime, no sun protection and an outfit flagged as able to
                // tan. Worked case: at 85 with a booth suntan, the sunburn branch is blocked, and
                // the suntan branch adds Suntanned again from the sun, because Suntanned does not
                // block that branch.
                if (!protectedFromTheSun && !isNightTime && sim.FlagIsSet(Sim.SimFlags.CurrentOutfitCanHaveSuntan))
                {
                    if (temperature > kTemperatureThresholdToGetSunburned && !DoesSimHaveSunburnPreventingBuff(sim))
                    {
                        AddGetSkinColorChangeInteraction(sim, BuffNames.Sunburnt);
                    }
                    else if (temperature > kTemperatureThresholdToGetSuntanned && !DoesSimHaveSuntanPreventingBuff(sim))
                    {
                        // An existing suntan is added again directly with Origin.FromTheSun,
                        // without a reaction. Only a first suntan goes through the interaction.
                        if (sim.BuffManager.HasElement(BuffNames.Suntanned))
                        {
                            sim.BuffManager.AddElement(BuffNames.Suntanned, Origin.FromTheSun);
                        }
                        else
                        {
                            AddGetSkinColorChangeInteraction(sim, BuffNames.Suntanned);
                        }
                    }
                }
                // Uses the raw world temperature, so cold breath can show while the sim's own
                // motive is warm.
                if (SeasonsManager.Temperature <= kTemperatureThresholdToStartColdBreathEffect)
                {
                    StartColdBreathEffects(sim);
                }
                else
                {
                    StopColdBreathEffects(sim);
                }
            }
            else//not out side, so remove any cold breath effect
            {
                StopColdBreathEffects(sim);
            }

            // The frostbite grant is outdoor-only, but the resume check below also runs indoors. A
            // sim outdoors at or below -80 is paused; anywhere else above -85 a paused buff
            // resumes.
            if (isOutside && temperature <= kTemperatureThresholdToGetFrostbitten)
            {
                if (sim.BuffManager.HasAnyElement(BuffNames.Frostbitten))
                {
                    sim.BuffManager.PauseBuff(BuffNames.Frostbitten);
                }
                else
                {
                    AddGetSkinColorChangeInteraction(sim, BuffNames.Frostbitten);
                }
            }
            else if (temperature > kFrostbittenUnpauseBuffThreshold)
            {
                if (sim.BuffManager.HasAnyElement(BuffNames.Frostbitten))
                {
                    sim.BuffManager.UnpauseBuff(BuffNames.Frostbitten);
                }
            }

            // Humans use HappyHairWet and other species IndifferentFursWet, but only
            // child-or-older humans and teen-or-older dog species are handled.
            BuffNames hairWet = sim.IsHuman ? BuffNames.HappyHairWet : BuffNames.IndifferentFursWet;
            if ((sim.IsHuman && sim.SimDescription.ChildOrAbove) || (sim.IsADogSpecies && sim.SimDescription.TeenOrAbove))
            {
                if (SeasonsManager.CurrentWeather == Sims3.SimIFace.Enums.Weather.Rain)
                {
                    // The early return skips the removal below, so a sim still in the rain keeps
                    // the wet buff.
                    if (isOutside && !protectedFromTheSun)
                    {
                        sim.BuffManager.AddElement(hairWet, Origin.FromRain);
                        return;
                    }
                }
                // Once the sim is sheltered or indoors, or the rain has stopped, a delayed wet
                // buff from rain is removed.
                if (sim.BuffManager.HasDelayedElement(hairWet, Origin.FromRain))
                {
                    sim.BuffManager.RemoveElement(hairWet);
                }
            }
        }

        /// <summary>
        /// Any spray-tan buff blocks sunburn, and so does a Suntanned buff whose origin is the
        /// spray-tan booth.
        /// </summary>
        private static bool DoesSimHaveSunburnPreventingBuff(Sim sim)
        {
            if (sim.BuffManager.HasAnyElement(BuffNames.SprayTanBad, BuffNames.SprayTanDiscolored, BuffNames.SprayTanUneven))
            {
                return true;
            }
            BuffSuntan.BuffInstanceSuntan suntan = sim.BuffManager.GetElement(BuffNames.Suntanned) as BuffSuntan.BuffInstanceSuntan;
            if ((suntan != null) && (suntan.BuffOrigin == Origin.FromSprayTanBooth))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spray-tan buffs, Frostbitten and Sunburnt block suntan. Suntanned does not, so an
        /// existing suntan can be added again.
        /// </summary>
        private static bool DoesSimHaveSuntanPreventingBuff(Sim sim)
        {
            return (sim.BuffManager.HasAnyElement(BuffNames.SprayTanBad, BuffNames.SprayTanDiscolored, 
                BuffNames.SprayTanUneven, BuffNames.Frostbitten, BuffNames.Sunburnt));                
        }

        /// <summary>
        /// Applies only when SeasonsManager is enabled, to child-or-older humans in Formal,
        /// Everyday, Active or Sleep outfits; Swimwear, Outerwear and other categories return
        /// false. The outfit passes when at least one CAS part has one of those four category bits
        /// in the low 20 bits of CategoryFlags.
        /// </summary>
        public static bool CanSimCurrentOutfitHaveSuntan(Sim sim)
        {
            if (SeasonsManager.Enabled && sim.IsHuman && sim.SimDescription.ChildOrAbove)
            {
                OutfitCategories outfitCategory = GetSimsOutfitCategoryWithoutMinorUniforms(sim);
                switch (outfitCategory)
                {
                    case OutfitCategories.Formal:
                    case OutfitCategories.Everyday:
                    case OutfitCategories.Active:
                    case OutfitCategories.Sleep:
                        {
                            CASPart[] parts = sim.CurrentOutfit.Parts;
                            
                            OutfitCategories suntanCategories = OutfitCategories.Everyday | OutfitCategories.Formal
                                                               | OutfitCategories.Sleep | OutfitCategories.Active;
                            int numPartsMatching = 0;
                            foreach (CASPart part in parts)
                            {
                                // A part flagged Everyday counts, whatever other categories it
                                // also carries. A part flagged only with categories outside the
                                // four does not.
                                OutfitCategories partCategory = (OutfitCategories)(part.CategoryFlags & 0xFFFFFu);
                                if ((partCategory & suntanCategories) != 0)
                                {
                                    numPartsMatching++;
                                }
                            }
                            if (numPartsMatching >= 1)
                            {
                                return true;
                            }
                            break;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Gate for queueing GetSkinColorChange. It skips when the buff is already present,
        /// Sunburnt for ImmuneToHeat sims and Frostbitten for ImmuneToCold sims. The interaction
        /// inherits the sim's current priority and is created autonomous, hidden and MustRun.
        /// </summary>
        private static void AddGetSkinColorChangeInteraction(Sim sim, BuffNames buffToAdd)
        {
            if(sim.BuffManager.HasAnyElement(buffToAdd))
            {
                return;
            }
            TraitManager traitManager = sim.TraitManager;
            if (traitManager.HasElement(TraitNames.ImmuneToHeat) && buffToAdd == BuffNames.Sunburnt)
            {
                return;
            }
            if (traitManager.HasElement(TraitNames.ImmuneToCold) && buffToAdd == BuffNames.Frostbitten)
            {
                return;
            }
            InteractionInstance instance = new GetSkinColorChange.Definition(buffToAdd).CreateInstance(
                sim, sim, sim.InheritedPriority(), true, false);
            GetSkinColorChange skinColorInteraction = instance as GetSkinColorChange;
            skinColorInteraction.Hidden = true;
            skinColorInteraction.MustRun = true;
            // Sun buffs carry posture preconditions with three options, and any one of beach
            // towel, standing or sitting in a boat satisfies them. Frostbitten gets no posture
            // precondition here.
            if (buffToAdd == BuffNames.Suntanned || buffToAdd == BuffNames.Sunburnt)
            {
                PosturePreconditionSetData preData = new PosturePreconditionSetData(CommodityKind.BeachTowelPosture, 0);
                PosturePreconditionSetData standingData = new PosturePreconditionSetData(CommodityKind.Standing, 0);
                PosturePreconditionSetData boatData = new PosturePreconditionSetData(CommodityKind.SittingInBoat, 0);
                PosturePreconditionOptionsData optionsData = new PosturePreconditionOptionsData();
                optionsData.AddOption(preData);
                optionsData.AddOption(standingData);
                optionsData.AddOption(boatData);
                skinColorInteraction.PosturePreconditions = new PreconditionOptions(optionsData);
            }
            sim.InteractionQueue.AddAfterCheckingForDuplicates(skinColorInteraction);
        }

        #endregion
   }
}
