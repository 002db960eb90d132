/*
 * Runs one long-lived script task per Sim that loops until a ResetException unwinds it. Static
 * per-tick counters shared by every instance let at most kMaxSimUpdates high-LOD Sims do a full
 * update in any simulator tick. A full pass handles curfews, hair regrowth, fairy skill gain and
 * autonomy, and keeps timers that periodically rescore the Sim's surroundings. The environment
 * scan collects nearby objects and Sims, weights positive object scores by room size, and writes
 * the Decoration and Dirtiness motives on residential lots. The same scan triggers reactions and
 * paired events for other Sims, and adds or removes many location-, trait- and time-based buffs,
 * while low-LOD Sims indoors on other residential lots are faded out.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Elevator;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.Actors
{
    /// <summary>
    /// One instance drives one Sim (mSim). The instance fields are that Sim's private timers, while
    /// the static fields are shared by every instance to throttle work per simulator tick.
    /// </summary>
    [Persistable(false)]
    public class SimUpdate : ScriptTask
    {
        /// <summary>
        /// At most this many high-LOD Sim tasks run the full update body in one simulator tick;
        /// Simulate also uses it as the divisor when stretching the sleep length under load.
        /// </summary>
        private const int kMaxSimUpdates = 2;

        /// <summary>
        /// Base number of ticks a task waits after a full update; Simulate multiplies it when more
        /// than two high-LOD passes were counted in the previous tick.
        /// </summary>
        [TunableComment("The number of ticks that we delay in Sim Update.")]
        [Tunable]
        private static uint kSimUpdateSleepTicks = 5;

        /// <summary>
        /// Interval in game minutes for the facial accumulator, which Simulate resets once it
        /// reaches this value.
        /// </summary>
        public const float kFacialUpdateFrequencyMinutes = 10f;

        /// <summary>
        /// Interval in game minutes between body-shape updates, unless one is forced earlier; also
        /// the range of the random starting offset given to mTimePassedBlendShape.
        /// </summary>
        public const float kBodyShapeUpdateFrequencyMinutes = 30f;

        /// <summary>
        /// Interval in game minutes between environment scans; also the range of the random
        /// starting offset given to mTimePassedEnvironment.
        /// </summary>
        public const float kEnvironmentUpdateFrequencyMinutes = 2f;

        /// <summary>
        /// Interval in game minutes between clean-ups of old react entries in the look-at manager,
        /// about once every 33 game hours.
        /// </summary>
        public const float kLookAtUpdateFrequencyMinutes = 2000;

        /// <summary>
        /// One police curfew-check alarm shared by all instances; kInvalidHandle means none is
        /// scheduled. Any teen's pass can create it or remove it.
        /// </summary>
        [Persistable(false)]
        private static AlarmHandle sCurfewCheckPoliceAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Priority passed to LookAtManager.ReactToSim by CheckForWave.
        /// </summary>
        [TunableComment("The priority of reacting to Friends.")]
        [Tunable]
        private static int kFriendReactPriority = 55;

        /// <summary>
        /// Priority passed to LookAtManager.ReactToSim by CheckForLover.
        /// </summary>
        [Tunable]
        [TunableComment("The priority of reacting to Lovers.")]
        private static int kLoverReactPriority = 55;

        /// <summary>
        /// Priority passed to LookAtManager.ReactToSim by CheckForEnemy.
        /// </summary>
        [Tunable]
        [TunableComment("The priority of reacting to Enemies.")]
        private static int kEnemyReactPriority = 55;

        /// <summary>
        /// Priority used by both salute paths in CheckForMilitarySalute.
        /// </summary>
        [Tunable]
        [TunableComment("The priority of reacting to Military with a salute.")]
        private static int kSaluteReactPriority = 55;

        /// <summary>
        /// Priority shared by CheckForPetReaction and CheckDoReactToHorse.
        /// </summary>
        [Tunable]
        [TunableComment("The priority of reacting to the type of pet your traits love. (a dogPerson will react to a dog)")]
        private static int kPetTraitReactPriority = 55;

        /// <summary>
        /// CheckDoReactToHorse returns without reacting when the observer's current liking for the
        /// horse is at or above this value.
        /// </summary>
        [Tunable]
		[TunableComment("If the LTR is higher than the threshold, sim/pets will not do the React to Horse thing")]
        private static float kReactToHorseLTRThreshold = 20f;

		/// <summary>
		/// CheckForBonehildaReaction fires when the observing Sim has any of the traits in this
		/// array.
		/// </summary>
		[Tunable]
		[TunableComment("List of traits that will freak-out when entering a room with Bonehilda")]
		private static TraitNames[] kBonehildaFreakoutTraits = new TraitNames[] { TraitNames.Coward };

		/// <summary>
		/// Priority passed to LookAtManager.ReactToSim by CheckForBonehildaReaction.
		/// </summary>
		[TunableComment("The priority of reacting to Bonehilda.")]
		[Tunable]
		private static int kBonehildaReactPriority = 55;

		/// <summary>
		/// Last simulator tick seen by any instance. When a task sees a different tick, it resets
		/// the shared per-tick counters below.
		/// </summary>
		private static long sLastTickCnt;

        /// <summary>
        /// Number of full updates granted so far in the current tick, capped at kMaxSimUpdates.
        /// </summary>
        private static int sUpdateLimit;

        /// <summary>
        /// Number of high-LOD passes counted during the previous tick; Simulate uses it to stretch
        /// sleep times when many Sims compete.
        /// </summary>
        private static uint sHighLODCount;

        /// <summary>
        /// Running count of high-LOD passes in the current tick, promoted to sHighLODCount when the
        /// tick changes.
        /// </summary>
        private static uint sNextHighLODCount;

        /// <summary>
        /// Game-minute timestamp of the previous loop pass. It is passed by ref to
        /// SimClock.ElapsedTimeInMinutes.
        /// </summary>
        private float mLastTime;

        /// <summary>
        /// Minutes since the last environment look-at and clothing-reaction check; both run once
        /// this reaches one minute.
        /// </summary>
        private float mTimePassed;

        /// <summary>
        /// Minutes accumulated toward the next body-shape update; the whole amount is handed to
        /// UpdateBodyShape.
        /// </summary>
        private float mTimePassedBlendShape;

        private float mTimePassedFacialUpdate;

        /// <summary>
        /// Minutes accumulated toward the next environment scan. It keeps growing while motive
        /// decay is off, and the vampire sun event reports it.
        /// </summary>
        private float mTimePassedEnvironment;

        /// <summary>
        /// Minutes accumulated toward the next clean-up of old react entries.
        /// </summary>
        private float mTimePassedLookAt;

        /// <summary>
        /// The Sim this task drives; the constructor sets it and nothing in this class reassigns
        /// it.
        /// </summary>
        private Sim mSim;

        /// <summary>
        /// Starting the body-shape and environment accumulators at random points within their
        /// intervals staggers those updates between Sims created together. mLastTime takes the
        /// current game time, so the first pass measures only the time since construction.
        /// </summary>
        public SimUpdate(Sim s)
        {
            mSim = s;
            mLastTime = 0;
            mTimePassedBlendShape = RandomUtil.GetFloat(kBodyShapeUpdateFrequencyMinutes);
            mTimePassedEnvironment = RandomUtil.GetFloat(kEnvironmentUpdateFrequencyMinutes);

            mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);

            return;
        }

        /// <summary>
        /// Task body. Each pass runs the enabled content checks and measures the elapsed game
        /// minutes. It then uses the shared counters to decide whether this Sim gets a full update,
        /// and finally sleeps. The active Sim sleeps in single-tick steps so its mood and motive
        /// lerps advance smoothly. The loop is left only through a ResetException, which is caught
        /// and ends the task quietly.
        /// </summary>
        public override void Simulate()
        {
            try
            {
                for (; ; )
                {
                    // Sim.ValidateForESRB is a flag set. Each enabled check runs on every pass,
                    // whether or not this Sim gets a full update.
                    if ((Sim.ValidateForESRB & Sim.ESRBChecks.Clothing) != Sim.ESRBChecks.None)
                    {
                        mSim.ValidateClothingState();
                    }
                    if ((Sim.ValidateForESRB & Sim.ESRBChecks.Children) != Sim.ESRBChecks.None)
                    {
                        mSim.ValidateChildrenState();
                    }
                    if ((Sim.ValidateForESRB & Sim.ESRBChecks.Relationships) != Sim.ESRBChecks.None)
                    {
                        Relationship.ValidateRelationships(mSim.SimDescription);
                    }
                    // Game minutes since the previous pass, measured from mLastTime. mLastTime is
                    // passed by ref so the clock helper can move it forward.
                    float timePassed = SimClock.ElapsedTimeInMinutes(ref mLastTime);
                    long currentTicks = Simulator.TicksElapsed();
                    // The first task to run in a new tick resets the shared counters. The grant
                    // count goes back to zero, and the number of high-LOD passes counted last tick
                    // becomes sHighLODCount.
                    if (sLastTickCnt != currentTicks)
                    {
                        sLastTickCnt = currentTicks;
                        sUpdateLimit = 0;
                        sHighLODCount = sNextHighLODCount;
                        sNextHighLODCount = 0;
                    }
                    uint sleepTicks = 0;
                    // Low-LOD Sims skip all full-update work and only get the hiding check in the
                    // else branch.
                    if (mSim.Autonomy.IsRunningHighLODSimulation)
                    {
                        // This count rises even when the grant below is refused, so sHighLODCount
                        // reflects every high-LOD pass, not only the granted ones.
                        sNextHighLODCount++;
                        // Only the first kMaxSimUpdates high-LOD passes in a tick get the full
                        // body. Later ones fall through with sleepTicks still zero and retry at
                        // their next turn.
                        if (sUpdateLimit < kMaxSimUpdates)
                        {
                            sUpdateLimit++;
                            if (sHighLODCount > 2)
                            {
                                // Adds one more base step for every two passes over the limit,
                                // using integer division. Example with the default 5 ticks:
                                // sHighLODCount 6 gives 1 + (6 - 2) / 2 = 3, so 15 ticks, and 3
                                // gives 1 + 1 / 2 = 1, so 5 ticks.
                                sleepTicks = kSimUpdateSleepTicks * (1 + (sHighLODCount - kMaxSimUpdates) / kMaxSimUpdates);
                            }
                            else
                            {
                                sleepTicks = kSimUpdateSleepTicks;
                            }

                            // Undoes the fade applied in the low-LOD branch, now that the Sim is
                            // simulated in detail again.
                            if (mSim.WasHiddenForLowAutonomy)
                            {
                                mSim.SetOpacity(1, 0.2f);
                                mSim.WasHiddenForLowAutonomy = false;
                            }

                            // A trick-or-treat situation with an adult present exempts the Sim
                            // from both the child and the teen curfew handling.
                            TrickOrTreatSituation trickOrTreatSituation = mSim.GetSituationOfType<TrickOrTreatSituation>();
                            bool adultPresent = trickOrTreatSituation != null && trickOrTreatSituation.AdultPresent;
                            // Child curfew applies only to human children, between the tuned start
                            // and end hours.
                            if (mSim.IsHuman && mSim.SimDescription.Age == CASAgeGenderFlags.Child)
                            {
                                float hoursPassedOfDay = SimClock.HoursPassedOfDay;
                                if (SimClock.IsTimeBetweenTimes(hoursPassedOfDay, Sim.ChildStartCurfewHour, Sim.ChildEndCurfewHour) && !adultPresent)
                                {
                                    mSim.EnforceChildCurfew();
                                }
                            }
                            else if (mSim.SimDescription.Age == CASAgeGenderFlags.Teen)
                            {
                                // The teen curfew flag is global. This Sim's own exemption comes
                                // only from an adult in its trick-or-treat situation.
                                bool teenCurfewInEffectAndHasNoAdults = Sim.TeenCurfewIsInEffect && !adultPresent;
                                float currentHour = SimClock.HoursPassedOfDay;
                                bool isSupervised = mSim.IsSupervised();
                                if (teenCurfewInEffectAndHasNoAdults)
                                {
                                    // Only the first teen pass that sees the curfew in effect
                                    // creates the alarm; later teens find the handle valid and
                                    // skip this block.
                                    if (sCurfewCheckPoliceAlarmHandle == AlarmHandle.kInvalidHandle)
                                    {
                                        // Aligns the alarm's first firing to the next half-hour
                                        // mark. hourFraction is the part after the whole hour
                                        // (currentHour % wholeHours, or the hour itself before
                                        // 1:00), folded into 0..0.5. Example: 22.2 gives 0.2 and a
                                        // delay of 0.3 * 60 = 18 minutes, firing at 22:30. 22.7
                                        // gives 0.7, which folds to 0.2, also 18 minutes, firing
                                        // at 23:00.
                                        int wholeHours = (int)Math.Floor((double)currentHour);
                                        float hourFraction = currentHour;
                                        if (wholeHours != 0)
                                        {
                                            hourFraction = currentHour % wholeHours;
                                        }
                                        if (hourFraction > 0.5f)
                                        {
                                            hourFraction -= 0.5f;
                                        }
                                        float time = (0.5f - hourFraction) * 60f;
                                        // After the first firing, the alarm repeats every
                                        // Police.TimeBetweenCurfewChecks game minutes.
                                        sCurfewCheckPoliceAlarmHandle = AlarmManager.Global.AddAlarmRepeating(time, TimeUnit.Minutes, Police.CurfewCheck, Police.TimeBetweenCurfewChecks, TimeUnit.Minutes, "Police curfew check", AlarmType.NeverPersisted, null);
                                    }
                                }
                                else if (sCurfewCheckPoliceAlarmHandle != AlarmHandle.kInvalidHandle)
                                {
                                    // A teen pass that sees no curfew, or an adult present,
                                    // removes the shared alarm and clears the handle, so a later
                                    // curfew can create a fresh one.
                                    AlarmManager.Global.RemoveAlarm(sCurfewCheckPoliceAlarmHandle);
                                    sCurfewCheckPoliceAlarmHandle = AlarmHandle.kInvalidHandle;
                                }

                                // OutAfterCurfew is cleared once the curfew no longer applies or
                                // the teen is supervised. It is added together with FightThePower
                                // only for unsupervised teens who are not good teens while the
                                // curfew holds.
                                if (mSim.BuffManager.HasElement(BuffNames.OutAfterCurfew))
                                {
                                    if (!teenCurfewInEffectAndHasNoAdults || isSupervised)
                                    {
                                        mSim.BuffManager.RemoveElement(BuffNames.OutAfterCurfew);
                                    }
                                }
                                else if (teenCurfewInEffectAndHasNoAdults && !isSupervised && !mSim.IsGoodTeen())
                                {
                                    mSim.BuffManager.AddElement(BuffNames.OutAfterCurfew, Origin.FromBreakingCurfew);
                                    mSim.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromBreakingCurfew);
                                }
                            }

                            SimDescription simDescription = mSim.SimDescription;
                            // Regrowth is checked only when the Growing Hair special outfit exists
                            // and more than Sim.kTimeForHairToGrowBack days have passed since
                            // LastTimeWaxed.
                            if (simDescription.HasSpecialOutfit("Growing Hair") && SimClock.ElapsedTime(TimeUnit.Days, simDescription.LastTimeWaxed) > Sim.kTimeForHairToGrowBack)
                            {
                                SimOutfit specialOutfit = simDescription.GetSpecialOutfit("Growing Hair");
                                if (specialOutfit != null)
                                {
                                    // Builds a mask with one bit per hair body type, at the enum's
                                    // numeric value, so only those body types are copied from the
                                    // special outfit.
                                    ulong mask = 0uL;
                                    BodyTypes[] hairBodyTypes = Sim.kHairBodyTypes;
                                    foreach (BodyTypes bodyTypes in hairBodyTypes)
                                    {
                                        mask |= 1uL << (int)bodyTypes;
                                    }
                                    // The special outfit is removed before its hair parts are
                                    // applied to every outfit, so the HasSpecialOutfit test fails
                                    // afterwards and this branch runs once per waxing.
                                    simDescription.RemoveSpecialOutfit("Growing Hair");
                                    simDescription.ApplyBodyTypeToAllOutfits(specialOutfit, mask, "HairUniform");
                                }
                            }

                            // Fairy skill gain uses the same elapsed minutes as the timers below.
                            FairyAuraUpdate(timePassed);

                            // Autonomy runs only in granted passes, so how often a Sim decides
                            // follows the shared throttle.
                            mSim.Autonomy.Update();
                            mTimePassed += timePassed;
                            // Runs about once per game minute. Resetting to zero drops any excess
                            // beyond one minute instead of carrying it over.
                            if (mTimePassed >= 1f)
                            {
                                mSim.LookAtManager.ProcessEnvironmentLookAts();
                                mSim.ConsiderStartingClothingReactionBroadcaster();
                                mTimePassed = 0f;
                            }
                            mTimePassedBlendShape += timePassed;
                            // RequireImmediateBodyShapeUpdate forces an update before the
                            // 30-minute interval. The accumulated minutes, not the interval, are
                            // passed to UpdateBodyShape.
                            if (mTimePassedBlendShape >= kBodyShapeUpdateFrequencyMinutes || mSim.RequireImmediateBodyShapeUpdate)
                            {
                                mSim.SimDescription.UpdateBodyShape(mTimePassedBlendShape, mSim.ObjectId);
                                mTimePassedBlendShape = 0f;
                            }
                            mTimePassedFacialUpdate += timePassed;
                            if (mTimePassedFacialUpdate >= kFacialUpdateFrequencyMinutes)
                            {
                                mTimePassedFacialUpdate = 0f;
                            }
                            // Environment scans, trait buffs and look-at clean-up apply only to
                            // toddlers and older.
                            if (mSim.SimDescription.ToddlerOrAbove)
                            {
                                mTimePassedEnvironment += timePassed;
                                UpdateTraitRelatedBuff();
                                // While motive decay is off, the accumulator keeps growing, so the
                                // first pass after decay resumes rescans at once.
                                // mSim.UpdateEnvironment requests an early scan and is cleared
                                // after it runs.
                                if ((mTimePassedEnvironment >= kEnvironmentUpdateFrequencyMinutes || mSim.UpdateEnvironment) && (AutonomyRestrictions.IsMotiveDecayEnabled(mSim)))  // don't update environment while motives aren't decaying
                                {
                                    CalculateSimEnvironmentScore();
                                    CalculateSimEnvironmentBuffs();
                                    mTimePassedEnvironment = 0;
                                    mSim.UpdateEnvironment = false;
                                }
                                mTimePassedLookAt += timePassed;
                                if (mTimePassedLookAt >= kLookAtUpdateFrequencyMinutes)
                                {
                                    mSim.LookAtManager.CleanOldReactEntries();
                                    mTimePassedLookAt = 0;
                                }
                            }

                            // Debug aid that draws one circle per walk-style distance threshold
                            // around the active Sim, choosing the threshold table by age.
                            if (Sim.sDebugDrawWalkStyleRange && mSim == Sim.ActiveActor)
                            {
                                float[] thresholds;
                                switch (mSim.SimDescription.Age)
                                {
                                    case CASAgeGenderFlags.Child:
                                        thresholds = SimWalkStyleRules.WalkStyleChildDistanceThresholds;
                                        break;
                                    case CASAgeGenderFlags.Elder:
                                        thresholds = SimWalkStyleRules.WalkStyleElderDistanceThresholds;
                                        break;
                                    default:
                                        thresholds = SimWalkStyleRules.WalkStyleAdultDistanceThresholds;
                                        break;
                                }
                                for (int i = 0; i < thresholds.Length; i++)
                                {
                                    // Bits 2, 1 and 0 of the index switch the red, green and blue
                                    // channels, so neighbouring rings get different colors; index
                                    // 3, for example, turns on green and blue.
                                    int r = (4 & i) * 255;
                                    int g = (2 & i) * 255;
                                    int b = (1 & i) * 255;
                                    Color color = new Color(r, g, b, 255);
                                    DebugDraw.DrawCircle(mSim.Position + Vector3.UnitY * 0.1f, thresholds[i], color);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Low-LOD branch: fades out Sims that are indoors on a residential lot
                        // other than the active household's home. Selectable Sims, imaginary
                        // friends, already hidden Sims and routing Sims are excluded.
                        Lot lotCurrent = mSim.LotCurrent;
                        bool onActiveHomeLot = false;
                        // With no active household, onActiveHomeLot stays false and every
                        // residential lot qualifies.
                        if (Household.ActiveHousehold != null)
                        {
                            onActiveHomeLot = (lotCurrent == Household.ActiveHousehold.LotHome);
                        }
                        if (!mSim.WasHiddenForLowAutonomy && !mSim.IsSelectable && !mSim.SimDescription.IsImaginaryFriend && lotCurrent.IsResidentialLot && !mSim.IsRouting && !onActiveHomeLot)
                        {
                            Vector3 position = mSim.Position;
                            // Only Sims inside a building on level 0 or above are hidden. The flag
                            // lets the high-LOD branch restore opacity later.
                            if (GlobalFunctions.IsInside(position.x, position.y, position.z) && mSim.Level >= 0)
                            {
                                mSim.SetOpacity(0, 1);
                                mSim.WasHiddenForLowAutonomy = true;
                            }
                        }
                    }
                    // The interaction queue timer advances on every pass: granted or not, high-LOD
                    // or low-LOD.
                    mSim.InteractionQueue.UpdateTimer(timePassed);
                    // For the active Sim, the task yields tick by tick instead of sleeping once.
                    // Each step advances the mood and motive lerps by the minutes that step took,
                    // until sleepTicks have passed since currentTicks. With sleepTicks zero, the
                    // do-while still runs once.
                    if (mSim.IsActiveSim)
                    {
                        long lastTicks = currentTicks;
                        long nowTicks;
                        do
                        {
                            Simulator.Sleep(0u);
                            nowTicks = Simulator.TicksElapsed();
                            float lerpTimePassed = SimClock.ConvertFromTicks(nowTicks - lastTicks, TimeUnit.Minutes);
                            mSim.MoodManager.UpdateMoodLerp(lerpTimePassed, true);
                            mSim.Motives.UpdateMotiveLerp(lerpTimePassed);
                            lastTicks = nowTicks;
                        }
                        while (nowTicks < currentTicks + sleepTicks);
                        // Skips the plain sleep below, which the inner loop has already replaced.
                        continue;
                    }
                    Simulator.Sleep(sleepTicks);
                }
            }
            catch (ResetException)
            {
            }
        }

        /// <summary>
        /// Scores one object for a Sim's environment; a null object changes nothing. A parent
        /// implementing IModifyChildrenEnvironmentScores can rewrite the child's score. A
        /// light-emitting object marks the room as lit, except that for Cowards a black light does
        /// not count. Positive scores go into the list for weighting by
        /// CalculateContributingObjectScore. Negative scores are added straight to
        /// negativeEnvironment, and zero is ignored.
        /// </summary>
        public static void CalculateObjectEnvironmentScore(Sim sim, GameObject environmentObject, List<float> positiveEnvironmentList, ref float positiveEnvironment, ref float negativeEnvironment, ref bool roomPerceivedToHaveLight)
        {
            if (environmentObject != null)
            {
                float environmentScore = environmentObject.GetEnvironmentScore(sim);
                IModifyChildrenEnvironmentScores modifyChildrenEnvironmentScores = environmentObject.Parent as IModifyChildrenEnvironmentScores;
                if (modifyChildrenEnvironmentScores != null)
                {
                    environmentScore = modifyChildrenEnvironmentScores.GetModifiedEnvironmentScore(environmentScore);
                }
                if (environmentObject.EmitsLight)
                {
                    if (sim.TraitManager.HasElement(TraitNames.Coward))
                    {
                        IUserControlledLight userControlledLight = environmentObject as IUserControlledLight;
                        if (userControlledLight == null || !userControlledLight.IsBlackLight)
                        {
                            roomPerceivedToHaveLight = true;
                        }
                    }
                    else
                    {
                        roomPerceivedToHaveLight = true;
                    }
                }
                if (environmentScore > 0)
                {
                    positiveEnvironmentList.Add(environmentScore);
                }
                else if (environmentScore < 0)
                {
                    negativeEnvironment += environmentScore;
                }
            }
        }

        /// <summary>
        /// Turns the list of positive object scores into one weighted total. Scores are sorted
        /// highest first and weighted by a linear falloff, max(contribution - contribution * index
        /// / maxObjects, MinimumContributionPercentage). Outdoors the outside tuning applies.
        /// Indoors the tuning depends on the room's side length, sqrt(tileArea), interpolated
        /// between the small-room and large-room thresholds. Both totals are clamped at the end.
        /// </summary>
        public static void CalculateContributingObjectScore(List<float> positiveEnvironmentList, ref float positiveEnvironment, ref float negativeEnvironment, float tileArea, bool isOutside)
        {
            // Sort followed by Reverse leaves the list in descending order, so the best objects
            // receive the largest weights.
            positiveEnvironmentList.Sort();
            positiveEnvironmentList.Reverse();
            uint objectIndex = 0;
            float minContribution = EnvironmentScore.MinimumContributionPercentage;
            float contribution;
            int maxNumberOfObjectsContributing;
            if (isOutside)
            {
                contribution = EnvironmentScore.ContributionPercentageOutside;
                maxNumberOfObjectsContributing = EnvironmentScore.NumberOfObjectsOutside;
            }
            else
            {
                // Side of a square room with the same area; for example, 16 tiles give a side of
                // 4.
                float roomSide = (float)Math.Sqrt(tileArea);
                if (roomSide <= EnvironmentScore.TilePartsOfSmallRoom)
                {
                    contribution = EnvironmentScore.ContributionPercentageSmallRoom;
                    maxNumberOfObjectsContributing = EnvironmentScore.NumberOfObjectsSmallRoom;
                }
                else if (roomSide >= EnvironmentScore.TilePartsOfLargeRoom)
                {
                    contribution = EnvironmentScore.ContributionPercentageLargeRoom;
                    maxNumberOfObjectsContributing = EnvironmentScore.NumberOfObjectsLargeRoom;
                }
                else
                {
                    // For medium rooms, sizeRatio runs from 0 at the small-room side to 1 at the
                    // large-room side. The percentage and the object count both move from the
                    // lesser tuned value toward the greater one by that ratio, and the count is
                    // rounded to the nearest integer.
                    float minPercentage = Math.Min(EnvironmentScore.ContributionPercentageSmallRoom, EnvironmentScore.ContributionPercentageLargeRoom);
                    float percentageRange = Math.Max(EnvironmentScore.ContributionPercentageSmallRoom, EnvironmentScore.ContributionPercentageLargeRoom) - minPercentage;
                    int minObjects = Math.Min(EnvironmentScore.NumberOfObjectsSmallRoom, EnvironmentScore.NumberOfObjectsLargeRoom);
                    int objectRange = Math.Max(EnvironmentScore.NumberOfObjectsSmallRoom, EnvironmentScore.NumberOfObjectsLargeRoom) - minObjects;
                    float sizeRatio = (roomSide - EnvironmentScore.TilePartsOfSmallRoom) / (EnvironmentScore.TilePartsOfLargeRoom - EnvironmentScore.TilePartsOfSmallRoom);
                    contribution = minPercentage + sizeRatio * percentageRange;
                    maxNumberOfObjectsContributing = (int)Math.Round((double)((float)minObjects + sizeRatio * objectRange));
                }
            }
            foreach (float score in positiveEnvironmentList)
            {
                float value = score;
                // Example with contribution 0.5, four contributing objects and a minimum of 0.1:
                // indexes 0 to 3 get 0.5, 0.375, 0.25 and 0.125, and every later object gets the
                // 0.1 floor.
                float weight = Math.Max(-contribution * objectIndex / maxNumberOfObjectsContributing + contribution, minContribution);
                // With a positive minimum the weight never reaches zero, so every listed object
                // adds at least at the floor weight. The loop stops early only when the weight is
                // exactly zero.
                if (weight == 0)
                {
                    break;
                }
                positiveEnvironment += value * weight;
                objectIndex++;
            }
            // The positive total already includes the lot's own score and any earlier additions,
            // so the clamp to 0..100 covers those too. The negative total is clamped to -100..0.
            positiveEnvironment = MathUtils.Clamp(positiveEnvironment, 0, 100);
            negativeEnvironment = MathUtils.Clamp(negativeEnvironment, -100, 0);
        }

        /// <summary>
        /// Full environment pass for mSim. It starts from the lot's score and then, unless the Sim
        /// has a rabbit-hole score, scans either the outdoor range or the current room. Sims found
        /// go through DoSimEnvironmentUpdateInternal, and objects go through the scoring helpers.
        /// Buffs from venue, time, traits and occupation follow. Decoration and Dirtiness are
        /// written last, unless an empty room caused an early return.
        /// </summary>
        private void CalculateSimEnvironmentScore()
        {
            float positiveEnvironment = 0;
            float negativeEnvironment = 0;
            bool isOutside = false;
            bool foundEnemy = false;
            bool foundLover = false;
            bool reactionPlayed = false;
            bool hasWindowToOutside = false;
            Lot lotCurrent = mSim.LotCurrent;
            bool isResidentialLot = lotCurrent.IsResidentialLot;
            // Darkness for the Coward buffs uses the tuned start and end hours on the 24-hour
            // clock.
            bool isDarkTime = SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, TraitTuning.CowardTraitTimeToGetAfraidOfDarkStart, TraitTuning.CowardTraitTimeToGetAfraidOfDarkEnd);
            // Counts objects flagged AddedFromCatalog on the home lot during the scan; the
            // NewStuff logic compares it with its threshold later.
            int newObjectCount = 0;
            Lot lotHome = mSim.LotHome;
            bool isPregnant = mSim.BuffManager.HasElement(BuffNames.Pregnant);
            bool isWildHorse = WildHorses.IsWildHorse(mSim);
            bool isDeer = mSim.IsDeer;
            bool areAttracted = false;
            bool nearbyBot = false;
            // The lot's own score is split by sign into the two totals before any object is added.
            float environmentScore = lotCurrent.GetEnvironmentScore(mSim);
            if (environmentScore > 0)
            {
                positiveEnvironment += environmentScore;
            }
            if (environmentScore < 0)
            {
                negativeEnvironment += environmentScore;
            }
            // float.MinValue means no rabbit-hole score is set. Any other value skips both scans
            // and all light, darkness and unfinished-room handling, leaving only the lot score.
            if (mSim.RabbitHoleEnvironmentScore == float.MinValue)
            {
                List<float> positiveScores = new List<float>();
                bool roomHasLight = false;
                if (mSim.IsOutside)
                {
                    isOutside = true;
                    // Outdoors, every object within OutdoorEnvironmentRange of the Sim is
                    // considered.
                    GameObject[] objects = Queries.GetObjects<GameObject>(mSim.Position, EnvironmentScore.OutdoorEnvironmentRange);
                    List<EnvironmentObject> environmentObjects = new List<EnvironmentObject>();
                    List<Lot> nearbyLots = LotManager.LotsWithinRadialRange(mSim.PositionXZ, EnvironmentScore.OutdoorEnvironmentRange);
                    // Environment objects are gathered from every lot in range, but only when the
                    // Sim's own current lot is residential; the lot in the loop is not tested
                    // itself.
                    foreach (Lot lot in nearbyLots)
                    {
                        if (isResidentialLot)
                        {
                            environmentObjects.AddRange(lot.GetObjects<EnvironmentObject>());
                        }
                    }
                    foreach (GameObject gameObject in objects)
                    {
                        Sim nearbySim = gameObject as Sim;
                        if (nearbySim != null)
                        {
                            // Other Sims count only when they have no rabbit-hole score. The bot
                            // flag is set for any such Sim, but reactions run only for those who
                            // are also outside.
                            if (nearbySim != mSim && nearbySim.RabbitHoleEnvironmentScore == float.MinValue)
                            {
                                if (nearbySim.IsEP11Bot)
                                {
                                    nearbyBot = true;
                                }
                                if (nearbySim.IsOutside)
                                {
                                    DoSimEnvironmentUpdateInternal(nearbySim, isPregnant, isWildHorse, isDeer, ref foundEnemy, ref foundLover, ref reactionPlayed, ref areAttracted);
                                }
                            }
                        }
                        else
                        {
                            Lot objectLot = gameObject.LotCurrent;
                            // Environment objects are skipped here because they are scored per
                            // tree below. Other objects must be on a lot and outside.
                            if (objectLot != null && !(gameObject is EnvironmentObject) && gameObject.IsOutside)
                            {
                                // Only objects on residential lots affect the score, but the dirty
                                // and broken events are sent for outside objects on any lot.
                                if (objectLot.IsResidentialLot)
                                {
                                    CalculateObjectEnvironmentScore(mSim, gameObject, positiveScores, ref positiveEnvironment, ref negativeEnvironment, ref roomHasLight);
                                    // Outdoors, new catalog objects count only when the object
                                    // itself is on the Sim's home lot.
                                    if (objectLot == lotHome)
                                    {
                                        ComeAndSeeComponent comeAndSee = gameObject.ComeAndSee;
                                        if (comeAndSee != null && comeAndSee.ComeAndSeeType == ComeAndSeeType.AddedFromCatalog)
                                        {
                                            newObjectCount++;
                                        }
                                    }
                                }
                                SendObjectEnvironmentUpdateEvents(gameObject);
                            }
                        }
                    }
                    foreach (EnvironmentObject environmentObject in environmentObjects)
                    {
                        // Each environment object is multiplied by the count
                        // World.TreesWithinRadialRange returns for it. A negative score times that
                        // count goes straight into the negative total, while a positive score adds
                        // one list entry per tree. Example: a score of 2 with 3 trees adds three
                        // entries of 2 to the weighted list.
                        float objectScore = environmentObject.GetEnvironmentScore(mSim);
                        if (objectScore != 0)
                        {
                            uint treeCount = World.TreesWithinRadialRange(environmentObject.ObjectId, mSim.Position, EnvironmentScore.OutdoorEnvironmentRange);
                            if (objectScore < 0)
                            {
                                negativeEnvironment += (float)treeCount * objectScore;
                            }
                            else
                            {
                                for (int k = 0; k < treeCount; k++)
                                {
                                    positiveScores.Add(objectScore);
                                }
                            }
                        }
                    }
                    // Area of the disc of radius OutdoorEnvironmentRange. Because isOutside is
                    // passed as true, the helper picks the outside tuning.
                    float tileArea = 3.14159274f * EnvironmentScore.OutdoorEnvironmentRange * EnvironmentScore.OutdoorEnvironmentRange;
                    CalculateContributingObjectScore(positiveScores, ref positiveEnvironment, ref negativeEnvironment, tileArea, true);
                    // Cowards outside on a residential lot during the dark hours get
                    // AfraidOfTheDark. Two things prevent it: a current interaction that counts as
                    // providing light, or being a fairy in a fairy house.
                    if (isResidentialLot && isDarkTime && mSim.HasTrait(TraitNames.Coward))
                    {
                        if (!(mSim.CurrentInteraction is Gameplay.Interfaces.ICountAsProvideLightInteraction) && !SimIsAFairyInsideFairyHouse(mSim))
                        {
                            mSim.BuffManager.AddElement(BuffNames.AfraidOfTheDark, Origin.FromDarkness);
                        }
                        else
                        {
                            mSim.BuffManager.RemoveElement(BuffNames.AfraidOfTheDark);
                        }
                    }
                    else
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.AfraidOfTheDark);
                    }
                    // UnfinishedRoom and ItsDark belong to the indoor checks, so being outside
                    // clears them.
                    mSim.BuffManager.RemoveElement(BuffNames.UnfinishedRoom);
                    mSim.BuffManager.RemoveElement(BuffNames.ItsDark);
                }
                else
                {
                    // Indoors, the room data supplies puddle and burnt-tile counts, each adding a
                    // tuned penalty. Example: 2 puddles and 1 burnt tile add 2 *
                    // PenaltyPerPuddleInRoom + PenaltyPerBurntTileInRoom to the negative total.
                    EnvironmentRoomInfo informationAboutRoom = World.GetInformationAboutRoom(lotCurrent.LotId, mSim.RoomId);
                    negativeEnvironment += (float)informationAboutRoom.roomData.puddleCount * EnvironmentScore.PenaltyPerPuddleInRoom;
                    negativeEnvironment += (float)informationAboutRoom.roomData.burntTileCount * EnvironmentScore.PenaltyPerBurntTileInRoom;
                    if (informationAboutRoom.roomData.puddleCount > 0 || informationAboutRoom.roomData.burntTileCount > 0)
                    {
                        EventTracker.SendEvent(EventTypeId.kSawPuddleOrBurntSpot, mSim);
                    }
                    // A room of size zero returns early after setting Dirtiness to zero. None of
                    // the later buff updates, and neither motive write at the end, happen on this
                    // pass.
                    if (informationAboutRoom.roomData.sizeInTileQuadrants == 0)
                    {
                        mSim.Motives.SetValue(CommodityKind.Dirtiness, 0);
                        return;
                    }
                    List<GameObject> roomObjects = lotCurrent.GetObjectsInRoom<GameObject>(mSim.RoomId);
                    IAromainator[] aromainators = lotCurrent.GetObjects<IAromainator>();
                    // Aromainators elsewhere on the lot are added to the room's objects so they
                    // count from any room. Only those not already among the room's objects are
                    // added.
                    for (int j = 0; j < aromainators.Length; j++)
                    {
                        if (!roomObjects.Contains((GameObject)aromainators[j]))
                        {
                            roomObjects.Add((GameObject)aromainators[j]);
                        }
                    }
                    // Same split as outdoors: Sims go to the reaction code, and other objects go
                    // to events, window detection and scoring.
                    foreach (GameObject roomObject in roomObjects)
                    {
                        Sim roomSim = roomObject as Sim;
                        if (roomSim != null)
                        {
                            if (roomSim != mSim && roomSim.RabbitHoleEnvironmentScore == float.MinValue)
                            {
                                DoSimEnvironmentUpdateInternal(roomSim, isPregnant, isWildHorse, isDeer, ref foundEnemy, ref foundLover, ref reactionPlayed, ref areAttracted);
                                if (roomSim.IsEP11Bot)
                                {
                                    nearbyBot = true;
                                }
                            }
                        }
                        else
                        {
                            SendObjectEnvironmentUpdateEvents(roomObject);
                            // A window that connects to room 0 sets hasWindowToOutside; once it is
                            // set, later windows are not tested.
                            if (!hasWindowToOutside && roomObject is Windows && (roomObject as Windows).ConnectsToRoom(0))
                            {
                                hasWindowToOutside = true;
                            }
                            CalculateObjectEnvironmentScore(mSim, roomObject, positiveScores, ref positiveEnvironment, ref negativeEnvironment, ref roomHasLight);
                            // Unlike the outdoor scan, this home-lot test uses the Sim's current
                            // lot rather than each object's lot.
                            if (lotCurrent == lotHome)
                            {
                                ComeAndSeeComponent roomComeAndSee = roomObject.ComeAndSee;
                                if (roomComeAndSee != null && roomComeAndSee.ComeAndSeeType == ComeAndSeeType.AddedFromCatalog)
                                {
                                    newObjectCount++;
                                }
                            }
                        }
                    }
                    // sizeInTileQuadrants divided by four gives the room's tile area; for example,
                    // 64 quadrants give 16 tiles, a side of 4.
                    CalculateContributingObjectScore(positiveScores, ref positiveEnvironment, ref negativeEnvironment, informationAboutRoom.roomData.sizeInTileQuadrants / 4, false);
                    // Unfinished-room and darkness buffs apply only on residential lots and only
                    // outside an elevator.
                    if (isResidentialLot && !ElevatorInterior.IsSimInsideElevator(mSim))
                    {
                        BuffManager buffManager = mSim.BuffManager;
                        if (!TombRoomManager.IsObjectInATombRoom(mSim))
                        {
                            bool checkRoomCoverage = true;
                            int roomId = mSim.RoomId;
                            // A swimming Sim is judged by the room next to its pool. If that room
                            // is outside, the coverage check is skipped and UnfinishedRoom is
                            // removed.
                            if (mSim.Posture is SwimmingInPool)
                            {
                                Pool pool = mSim.Posture.Container as Pool;
                                if (pool != null)
                                {
                                    roomId = pool.GetAdjoiningRoom(roomId);
                                    if (LotManager.RoomIdIsOutside(roomId))
                                    {
                                        checkRoomCoverage = false;
                                    }
                                }
                            }
                            if (checkRoomCoverage)
                            {
                                // Adds the missing fractions of walls and floor. Example: walls
                                // 80% covered and floor 90% covered give 0.2 + 0.1 = 0.3, which is
                                // compared with PercentMissingForBuff. On level 1 or higher the
                                // floor term is zero.
                                float missingWalls = 1 - World.GetPercentageOfWallsCovered(lotCurrent.LotId, roomId);
                                float missingFloor = 1 - informationAboutRoom.roomData.percentageOfCoveredFloorTiles;
                                if (mSim.Level >= 1)
                                {
                                    missingFloor = 0f;
                                }
                                if (missingFloor + missingWalls > BuffUnfinishedRoom.PercentMissingForBuff)
                                {
                                    buffManager.AddElement(BuffNames.UnfinishedRoom, Origin.FromUncoveredWallsOrFloors);
                                }
                                else
                                {
                                    buffManager.RemoveElement(BuffNames.UnfinishedRoom);
                                }
                            }
                            else
                            {
                                buffManager.RemoveElement(BuffNames.UnfinishedRoom);
                            }
                        }
                        // Sleeping Sims and fairies in a fairy house get none of the darkness
                        // buffs.
                        if (mSim.IsSleeping || SimIsAFairyInsideFairyHouse(mSim))
                        {
                            buffManager.RemoveElement(BuffNames.AfraidOfTheDark);
                            buffManager.RemoveElement(BuffNames.ItsDark);
                            buffManager.RemoveElement(BuffNames.ItsDarkNeutral);
                        }
                        else if ((isDarkTime && !roomHasLight) || (!isDarkTime && !roomHasLight && !hasWindowToOutside && !LotManager.LightingRoomIdIsOutside(mSim.Position)))
                        {
                            // Dark here means no light during dark hours, or in daytime no light,
                            // no window to outside and a lighting position that is not outside.
                            // Cowards get AfraidOfTheDark and Evil Sims get nothing. Everyone else
                            // gets ItsDark, or ItsDarkNeutral while telling or listening to a
                            // ghost story, and each branch removes the other variant.
                            if (mSim.TraitManager.HasElement(TraitNames.Coward))
                            {
                                buffManager.AddElement(BuffNames.AfraidOfTheDark, Origin.FromDarkness);
                            }
                            else if (!mSim.TraitManager.HasElement(TraitNames.Evil))
                            {
                                InteractionInstance currentInteraction = mSim.CurrentInteraction;
                                if (currentInteraction is Sim.TellGhostStory || currentInteraction is Sim.ListenToGhostStory)
                                {
                                    buffManager.RemoveElement(BuffNames.ItsDark);
                                    buffManager.AddElement(BuffNames.ItsDarkNeutral, Origin.FromDarkness);
                                }
                                else
                                {
                                    buffManager.AddElement(BuffNames.ItsDark, Origin.FromDarkness);
                                    buffManager.RemoveElement(BuffNames.ItsDarkNeutral);
                                }
                            }
                        }
                        else
                        {
                            buffManager.RemoveElement(BuffNames.AfraidOfTheDark);
                            buffManager.RemoveElement(BuffNames.ItsDark);
                            buffManager.RemoveElement(BuffNames.ItsDarkNeutral);
                        }
                    }
                }
            }
            // Horses run foal and mother effects through their pet manager, whatever the scan
            // found.
            if (mSim.IsHorse)
            {
                HorseManager horseManager = mSim.SimDescription.PetManager as HorseManager;
                if (horseManager != null)
                {
                    horseManager.DoFoalMotherRelationshipEnvironmentEffects(mSim);
                }
            }
            // Relationship buffs confirmed by the scan are kept, and those not seen this pass are
            // removed. This also runs after a rabbit-hole skip, when no flag can be set, so such
            // Sims lose all three.
            if (!foundEnemy)
            {
                mSim.BuffManager.RemoveElement(BuffNames.Enemy);
            }
            if (!foundLover)
            {
                mSim.BuffManager.RemoveElement(BuffNames.MyLove);
            }
            if (!areAttracted)
            {
                mSim.BuffManager.RemoveElement(BuffNames.AttractiveCompany);
            }
            // Technophobes near a bot get AntiTV only if they lack it. This method never removes
            // it.
            if (mSim.TraitManager.HasElement(TraitNames.AntiTV) && !mSim.BuffManager.HasElement(BuffNames.AntiTV))
            {
                if (nearbyBot)
                {
                    mSim.BuffManager.AddElement(BuffNames.AntiTV, Origin.FromTechnophobeNearServobot);
                }
            }
            MetaAutonomyVenueType metaAutonomyVenueType = lotCurrent.GetMetaAutonomyVenueType();
            // The venues listed here give BeautifulView unless the Sim hates the outdoors. Any
            // other venue type clears it.
            switch (metaAutonomyVenueType)
            {
                case MetaAutonomyVenueType.Restaurant:
                case MetaAutonomyVenueType.SmallPark:
                case MetaAutonomyVenueType.BigPark:
                case MetaAutonomyVenueType.SmallShop:
                case MetaAutonomyVenueType.BigShop:
                case MetaAutonomyVenueType.Pool:
                case MetaAutonomyVenueType.Garden:
                case MetaAutonomyVenueType.DogPark:
                case MetaAutonomyVenueType.CatJungle:
                case MetaAutonomyVenueType.SpringFestival:
                case MetaAutonomyVenueType.SummerFestival:
                case MetaAutonomyVenueType.FallFestival:
                case MetaAutonomyVenueType.WinterFestival:
                case MetaAutonomyVenueType.ConstructionFestival:
                case MetaAutonomyVenueType.RecreationPark:
                    if (!mSim.HasTrait(TraitNames.HatesOutdoors))
                    {
                        mSim.BuffManager.AddElement(BuffNames.BeautifulView, Origin.FromBeautifulLot);
                    }
                    else
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.BeautifulView);
                    }
                    break;
                default:
                    mSim.BuffManager.RemoveElement(BuffNames.BeautifulView);
                    break;
            }
            // BeautifulVista is tested only when the Sim is outside or has a window to outside and
            // does not already have the buff; otherwise it is cleared.
            if (isOutside || hasWindowToOutside)
            {
                if (!mSim.BuffManager.HasElement(BuffNames.BeautifulVista))
                {
                    mSim.CheckForBeautifulVista(hasWindowToOutside, isOutside);
                }
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.BeautifulVista);
            }
            if (isDarkTime && metaAutonomyVenueType == MetaAutonomyVenueType.Graveyard && !mSim.HasTrait(TraitNames.Brave) && !mSim.HasTrait(TraitNames.Evil))
            {
                mSim.BuffManager.AddElement(BuffNames.CreepyGraveyard, Origin.FromGraveyard);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.CreepyGraveyard);
            }
            // ArtViewed goes back to zero whenever the Sim is anywhere other than an art gallery.
            if (metaAutonomyVenueType != MetaAutonomyVenueType.ArtGallery)
            {
                mSim.ArtViewed = 0;
            }
            if (metaAutonomyVenueType == MetaAutonomyVenueType.Gym)
            {
                mSim.BuffManager.AddElement(BuffNames.FitAtmosphere, Origin.FromGym);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.FitAtmosphere);
            }
            if (metaAutonomyVenueType == MetaAutonomyVenueType.ChineseGarden)
            {
                mSim.BuffManager.AddElement(BuffNames.Zen, Origin.FromChineseGarden);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.Zen);
            }
            if (metaAutonomyVenueType == MetaAutonomyVenueType.Library)
            {
                mSim.BuffManager.AddElement(BuffNames.PowerStudy, Origin.FromLibrary);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.PowerStudy);
            }
            // The two outdoor trait buffs ignore Sims sitting in a vehicle.
            if (isOutside && mSim.TraitManager.HasElement(TraitNames.HatesOutdoors) && !(mSim.Posture is SittingInVehicle))
            {
                mSim.BuffManager.AddElement(BuffNames.PlaguedByNature, Origin.FromBeingOutside);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.PlaguedByNature);
            }
            if (isOutside && mSim.TraitManager.HasElement(TraitNames.LovesTheOutdoors) && !(mSim.Posture is SittingInVehicle))
            {
                mSim.BuffManager.AddElement(BuffNames.OneWithNature, Origin.FromBeingOutside);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.OneWithNature);
            }
            bool protectedFromSun = OccultVampire.IsProtectedFromTheSun(mSim);
            bool isNight = SimClock.IsNightTime();
            if (SeasonsManager.Enabled)
            {
                Weather currentWeather = SeasonsManager.CurrentWeather;
            }
            // Vampires outside in daylight without sun protection get HeatingUp, or PermaSparkly
            // with SuperVampire. The event carries mTimePassedEnvironment, the minutes accumulated
            // since the previous scan.
            if (isOutside && mSim.SimDescription.IsVampire && !isNight && !protectedFromSun)
            {
                if (mSim.HasTrait(TraitNames.SuperVampire))
                {
                    mSim.BuffManager.AddElement(BuffNames.PermaSparkly, Origin.FromTheSun);
                }
                else
                {
                    mSim.BuffManager.AddElement(BuffNames.HeatingUp, Origin.FromTheSun);
                }
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kVampireInSun, mSim, null, mTimePassedEnvironment));
            }
            else
            {
                if (mSim.HasTrait(TraitNames.SuperVampire))
                {
                    mSim.BuffManager.RemoveElement(BuffNames.PermaSparkly);
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.HeatingUp);
                }
                // Sun-protected vampires and others out of the sun send an inside/outside status
                // event instead.
                if (protectedFromSun)
                {
                    EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, mSim);
                }
            }
            if (mSim.SimDescription.IsEP11Bot)
            {
                // Solar charging needs the bot to be outside between 6.5 and 18.5 on the 24-hour
                // clock and to have the solar chip trait.
                if (isOutside && SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, 6.5f, 18.5f) && mSim.SimDescription.HasTrait(TraitNames.SolarPoweredChip))
                {
                    mSim.BuffManager.AddElement(BuffNames.AbsorbingSunlight, Origin.FromTheSun);
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.AbsorbingSunlight);
                }
            }
            // Plant Sims outside in rain gain a fixed hygiene increment on each scan, only when
            // ProductVersion.EP9 and EP8 are both installed and seasons are enabled.
            if (GameUtils.IsInstalled(ProductVersion.EP9) && GameUtils.IsInstalled(ProductVersion.EP8))
            {
                bool isRaining = SeasonsManager.Enabled && SeasonsManager.IsRaining(out _);
                if (isOutside && mSim.SimDescription.IsPlantSim && isRaining)
                {
                    mSim.Motives.ChangeValue(CommodityKind.Hygiene, OccultPlantSim.kWaterMotiveIncrement);
                }
            }
            if (isOutside && OccultUnicorn.IsNPCPoolUnicorn(mSim))
            {
                mSim.BuffManager.AddElement(BuffNames.MoonlitUnicorn, Origin.None);
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.MoonlitUnicorn);
            }
            // At home, StirCrazy is added paused, with HoursToRemoveBuff * 60 converting the tuned
            // hours to minutes. Away from home, an existing StirCrazy is unpaused.
            if (lotHome == lotCurrent)
            {
                if (!mSim.TraitManager.HasElement(TraitNames.HatesOutdoors))
                {
                    mSim.BuffManager.AddElementPaused(BuffNames.StirCrazy, Origin.FromBeingInside, BuffStirCrazy.HoursToRemoveBuff * 60f);
                }
            }
            else
            {
                if (mSim.BuffManager.HasElement(BuffNames.StirCrazy))
                {
                    mSim.BuffManager.UnpauseBuff(BuffNames.StirCrazy);
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.StirCrazy);
                }
            }
            // While NewStuff is active, it tracks the latest new-object count: a rise that reaches
            // NewObjectsForBuff adds the buff again, and a fall just stores the lower count.
            // Without the buff, reaching the threshold adds it and records the count on the new
            // instance.
            if (mSim.BuffManager.HasElement(BuffNames.NewStuff))
            {
                BuffNewStuff.BuffInstanceNewStuff buffInstanceNewStuff = mSim.BuffManager.GetElement(BuffNames.NewStuff) as BuffNewStuff.BuffInstanceNewStuff;
                if (buffInstanceNewStuff != null)
                {
                    if (newObjectCount > buffInstanceNewStuff.NewObjectCount)
                    {
                        buffInstanceNewStuff.NewObjectCount = newObjectCount;
                        if (buffInstanceNewStuff.NewObjectCount >= BuffNewStuff.NewObjectsForBuff)
                        {
                            mSim.BuffManager.AddElement(BuffNames.NewStuff, Origin.FromNewObjects);
                        }
                    }
                    else
                    {
                        buffInstanceNewStuff.NewObjectCount = newObjectCount;
                    }
                }
            }
            else if (newObjectCount >= BuffNewStuff.NewObjectsForBuff)
            {
                mSim.BuffManager.AddElement(BuffNames.NewStuff, Origin.FromNewObjects);
                BuffNewStuff.BuffInstanceNewStuff addedNewStuff = mSim.BuffManager.GetElement(BuffNames.NewStuff) as BuffNewStuff.BuffInstanceNewStuff;
                if (addedNewStuff != null)
                {
                    addedNewStuff.NewObjectCount = newObjectCount;
                }
            }
            // CryingBaby is removed when the baby is missing, destroyed, out of the world, child
            // or older, or asleep. It is also removed when this Sim is in a rabbit hole, or when
            // the baby is neither crying on this lot nor crying in this Sim's room on this lot.
            BuffCryingBaby.BuffInstanceCryingBaby buffInstanceCryingBaby = mSim.BuffManager.GetElement(BuffNames.CryingBaby) as BuffCryingBaby.BuffInstanceCryingBaby;
            if (buffInstanceCryingBaby != null)
            {
                Sim baby = buffInstanceCryingBaby.Baby;
                if (baby == null || !baby.InWorld || baby.HasBeenDestroyed || baby.SimDescription.ChildOrAbove || baby.IsSleeping || mSim.RabbitHoleCurrent != null || ((!baby.IdleManager.IsCryingOnLot || baby.LotCurrent != lotCurrent) && (!baby.IdleManager.IsCryingOnRoom || baby.LotCurrent != lotCurrent || baby.RoomId != mSim.RoomId)))
                {
                    mSim.BuffManager.RemoveElement(BuffNames.CryingBaby);
                }
            }
            // Workaholic buffs skip academic careers entirely; those Sims keep whatever LikesWork
            // and MissingWork they already have.
            if (mSim.HasTrait(TraitNames.Workaholic))
            {
                Occupation occupation = mSim.Occupation;
                if (!(occupation is AcademicCareer))
                {
                    if (occupation != null)
                    {
                        if (occupation.IsAtWork)
                        {
                            mSim.BuffManager.AddElement(BuffNames.LikesWork, Origin.FromWork);
                            mSim.BuffManager.RemoveElement(BuffNames.MissingWork);
                        }
                        else if (occupation.ShouldBeAtWork() && occupation.MissingWork)
                        {
                            mSim.BuffManager.AddElement(BuffNames.MissingWork, Origin.FromMissingWork);
                            mSim.BuffManager.RemoveElement(BuffNames.LikesWork);
                        }
                        else
                        {
                            mSim.BuffManager.RemoveElement(BuffNames.MissingWork);
                            mSim.BuffManager.RemoveElement(BuffNames.LikesWork);
                        }
                    }
                    else
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.MissingWork);
                        mSim.BuffManager.RemoveElement(BuffNames.LikesWork);
                    }
                }
            }
            // A witch has a familiar when a household cat is on the same lot or any minor pet is
            // in her inventory.
            if (mSim.SimDescription.IsWitch)
            {
                bool hasCatOnLot = false;
                if (mSim.Household != null)
                {
                    foreach (Sim householdSim in mSim.Household.AllActors)
                    {
                        if (householdSim.IsCat && householdSim.LotCurrent == mSim.LotCurrent)
                        {
                            hasCatOnLot = true;
                        }
                    }
                }
                List<MinorPet> minorPets = mSim.Inventory.FindAll<MinorPet>(false);
                bool hasMinorPet = minorPets != null && minorPets.Count > 0;
                if (hasCatOnLot || hasMinorPet)
                {
                    mSim.BuffManager.AddElement(BuffNames.AnimalFamiliar, Origin.FromFamiliar);
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.AnimalFamiliar);
                }
            }
            // At work with EnjoyingMusic, the inventory MP3 is turned off on each scan.
            if (mSim.Occupation != null && mSim.Occupation.IsAtWork && mSim.BuffManager.HasElement(BuffNames.EnjoyingMusic))
            {
                mSim.Inventory.TurnOfMP3();
            }
            // Temperature and mermaid drying run only with seasons enabled. Vampire sun protection
            // also counts as shelter from precipitation.
            if (SeasonsManager.Enabled)
            {
                bool isSheltered = protectedFromSun || SeasonsManager.IsShelteredFromPrecipitation(mSim);
                SimTemperature.AddSimTemperatureBuffsIfNecessary(mSim, isOutside, isSheltered, isNight);
                OccultMermaid.HandleDryingUpBuffIfNecessary(mSim);
            }
            // Residential lots receive the clamped totals as motive values, and an event follows
            // when any negative score remains. On other lots both motives are set to zero.
            if (isResidentialLot)
            {
                mSim.Motives.SetValue(CommodityKind.Decoration, positiveEnvironment);
                mSim.Motives.SetValue(CommodityKind.Dirtiness, negativeEnvironment);
                if (negativeEnvironment < 0)
                {
                    EventTracker.SendEvent(EventTypeId.kHasNegativeEnvironmentScore, mSim);
                    return;
                }
            }
            else
            {
                mSim.Motives.SetValue(CommodityKind.Decoration, 0);
                mSim.Motives.SetValue(CommodityKind.Dirtiness, 0);
            }
        }

        /// <summary>
        /// Returns true for a fairy whose posture is a fairy-house posture, only when
        /// ProductVersion.EP7 is installed. The body reads mSim, and callers pass mSim as the
        /// argument too.
        /// </summary>
        private bool SimIsAFairyInsideFairyHouse(Sim sim)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP7) && mSim.SimDescription.IsFairy && mSim.Posture != null)
            {
                IFairyHousePosture fairyHousePosture = mSim.Posture as IFairyHousePosture;
                if (fairyHousePosture != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles one other Sim seen during a scan. The ref flags are shared across every Sim in
        /// the same scan. Once reactionPlayed is set, later Sims skip the salute, pet, horse,
        /// Bonehilda, bot and startle checks. Once an enemy or lover is found, no further Sim is
        /// tested for that role. Relationship work needs an existing relationship, but the paired
        /// events are sent for every Sim.
        /// </summary>
        private void DoSimEnvironmentUpdateInternal(Sim s, bool isPreggo, bool isWildHorse, bool isDeer, ref bool foundEnemy, ref bool foundLover, ref bool reactionPlayed, ref bool areAttracted)
        {
            Relationship relationship = Relationship.Get(mSim, s, false);
            // The order sets priority: a military salute beats pet reactions, which beat horse
            // reactions.
            if (!reactionPlayed)
            {
                CheckForMilitarySalute(s, ref reactionPlayed);
                if (!reactionPlayed)
                {
                    if (mSim.IsHuman)
                    {
                        // Only human observers react to other Sims by their pet-loving traits.
                        CheckForPetReaction(s, ref reactionPlayed);
                    }
                    if (!reactionPlayed && s.IsHorse)
                    {
                        reactionPlayed = CheckDoReactToHorse(s);
                    }
                }
            }
            if (!reactionPlayed)
            {
                CheckForBonehildaReaction(s, ref reactionPlayed);
            }
            // A bot's reaction to humans depends on a trait-chip element and leaves reactionPlayed
            // unchanged.
            if (!reactionPlayed && s.IsHuman && mSim.IsEP11Bot && mSim.SimDescription.TraitChipManager != null && mSim.SimDescription.TraitChipManager.HasElement(21ul))
            {
                mSim.CheckDoReactToHuman(s);
            }
            // Deer and wild horses can be startled by humans; in both cases the push goes through
            // DeerManager.
            if (!reactionPlayed && s.IsHuman && ((isDeer && DeerManager.ShouldPushStartleBehavior(mSim, s)) || (isWildHorse && HorseManager.ShouldPushStartleBehavior(mSim, s))))
            {
                reactionPlayed = DeerManager.PushStartleBehavior(mSim, s);
            }
            if (relationship != null)
            {
                // The enemy and lover checks run even after a reaction has played, so their buffs
                // still apply. They set reactionPlayed only when they bind their buff to this Sim.
                if (!foundEnemy && CheckForEnemy(s, relationship, ref reactionPlayed))
                {
                    foundEnemy = true;
                }
                if (!foundLover && CheckForLover(s, relationship, ref reactionPlayed))
                {
                    foundLover = true;
                }
                if (!reactionPlayed)
                {
                    CheckForWave(s, relationship, ref reactionPlayed);
                }
                // Marks pregnancy as known in the relationship's information about whichever of
                // the two Sims is pregnant.
                if (isPreggo)
                {
                    relationship.InformationAbout(mSim).IsPregnancyKnown = true;
                }
                if (s.BuffManager.HasElement(BuffNames.Pregnant))
                {
                    relationship.InformationAbout(s).IsPregnancyKnown = true;
                }
                // Attraction adds AttractiveCompany at once and sets the flag that stops the end
                // of the scan from removing it.
                if (relationship.AreAttracted)
                {
                    mSim.BuffManager.AddElement(BuffNames.AttractiveCompany, Origin.FromAttractiveCompany);
                    areAttracted = true;
                }
            }
            SendSimEnvironmentUpdateEvents(s);
        }

        /// <summary>
        /// An enemy needs the MakeEnemy interaction bit and liking at or below the Enemy LTR
        /// threshold. The Enemy buff is looked up before it is added, so on first sight no instance
        /// exists. On a later scan an existing instance with no EnemySim is bound to this Sim, and
        /// an Annoyed reaction plays once. The look-at reaction is queued on every qualifying scan.
        /// </summary>
        private bool CheckForEnemy(Sim enemySim, Relationship r, ref bool reactionPlayed)
        {
            if (r.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy) && r.LTR.Liking <= LTRData.Get(LongTermRelationshipTypes.Enemy).Liking)
            {
                BuffEnemy.BuffInstanceEnemy buffInstanceEnemy = mSim.BuffManager.GetElement(BuffNames.Enemy) as BuffEnemy.BuffInstanceEnemy;
                if (buffInstanceEnemy != null && buffInstanceEnemy.EnemySim == null)
                {
                    buffInstanceEnemy.EnemySim = enemySim;
                    mSim.PlayReaction(ReactionTypes.Annoyed, enemySim, ReactionSpeed.AfterInteraction);
                    reactionPlayed = true;
                }
                mSim.BuffManager.AddElement(BuffNames.Enemy, Origin.FromEnemy);
                mSim.LookAtManager.ReactToSim(enemySim.SimDescription, ReactionTypes.Angry, ThoughtBalloonAxis.kDislike, kEnemyReactPriority, ReactionSpeed.NowOrLater, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A lover must be married in game, above the MyLove liking threshold and in a romantic
        /// state that began fewer than DaysSinceLTRChangeForBuff days ago. As in the enemy check,
        /// only an existing buff instance with no Lover is bound, and only then does the immediate
        /// Pining reaction play.
        /// </summary>
        private bool CheckForLover(Sim loverSim, Relationship r, ref bool reactionPlayed)
        {
            if (r.MarriedInGame && r.LTR.Liking > BuffMyLove.LikingValueForBuff && SimClock.ElapsedTime(TimeUnit.Days, r.LTR.WhenStateStarted) < BuffMyLove.DaysSinceLTRChangeForBuff && LTRData.Get(r.LTR.CurrentLTR).IsRomantic)
            {
                mSim.LookAtManager.ReactToSim(loverSim.SimDescription, ReactionTypes.Pining, ThoughtBalloonAxis.kLike, kLoverReactPriority, ReactionSpeed.NowOrLater, false);
                BuffMyLove.BuffInstanceMyLove buffInstanceMyLove = mSim.BuffManager.GetElement(BuffNames.MyLove) as BuffMyLove.BuffInstanceMyLove;
                if (buffInstanceMyLove != null && buffInstanceMyLove.Lover == null)
                {
                    buffInstanceMyLove.Lover = loverSim;
                    mSim.PlayReaction(ReactionTypes.Pining, loverSim, ReactionSpeed.Immediate);
                    reactionPlayed = true;
                }
                mSim.BuffManager.AddElement(BuffNames.MyLove, Origin.FromLover);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Observers with any freak-out trait who see Bonehilda always react: a scared look, the
		/// Scared buff and a pushed run-away interaction.
		/// </summary>
		private void CheckForBonehildaReaction(Sim bonehilda, ref bool reactionPlayed)
		{
			if (bonehilda.SimDescription.IsBonehilda && mSim.TraitManager.HasAnyElement(kBonehildaFreakoutTraits))
			{
				mSim.LookAtManager.ReactToSim(bonehilda.SimDescription, ReactionTypes.Scared, ThoughtBalloonAxis.kDislike, kBonehildaReactPriority, ReactionSpeed.Immediate, false);
				reactionPlayed = true;
				mSim.BuffManager.AddElement(BuffNames.Scared, Origin.FromSeeingBonehilda);
				TraitFunctions.CowardTraitPushRunAwayInteraction(mSim, bonehilda);
			}
		}

		/// <summary>
		/// Friends get a queued wave, which counts as the scan's reaction.
		/// </summary>
		private void CheckForWave(Sim sim, Relationship r, ref bool reactionPlayed)
        {
            if (r.AreFriends())
            {
                mSim.LookAtManager.ReactToSim(sim.SimDescription, ReactionTypes.Wave, ThoughtBalloonAxis.kNeutral, kFriendReactPriority, ReactionSpeed.NowOrLater, true);
                reactionPlayed = true;
            }
        }

        /// <summary>
        /// Salutes go only toward a Sim in the Military career. At level MilitarySalute or higher,
        /// a military observer salutes if its own level is no higher than the other's, and a
        /// civilian salutes only with CanSalute. Otherwise, at level CivilianSalute or higher, any
        /// non-military observer salutes. A military observer who outranks the other never salutes,
        /// because the second test excludes military observers.
        /// </summary>
        private void CheckForMilitarySalute(Sim sim, ref bool reactionPlayed)
        {
            if (sim.CareerManager != null)
            {
                Occupation occupation = sim.CareerManager.Occupation;
                if (occupation is Military)
                {
                    int level = occupation.Level;
                    Occupation ownOccupation = null;
                    bool isMilitary = false;
                    if (mSim.CareerManager != null)
                    {
                        ownOccupation = mSim.CareerManager.Occupation;
                        isMilitary = (ownOccupation is Military);
                    }
                    if (level >= Military.MilitarySalute)
                    {
                        // isMilitary is true only after ownOccupation was read as a Military
                        // occupation, so ownOccupation is not null here.
                        if ((isMilitary && ownOccupation.Level <= level) || (!isMilitary && mSim.HasTrait(TraitNames.CanSalute)))
                        {
                            mSim.LookAtManager.ReactToSim(sim.SimDescription, ReactionTypes.Salute, ThoughtBalloonAxis.kNeutral, kSaluteReactPriority, ReactionSpeed.AfterInteraction, false);
                            reactionPlayed = true;
                            return;
                        }
                    }
                    if (level >= Military.CivilianSalute && !isMilitary)
                    {
                        mSim.LookAtManager.ReactToSim(sim.SimDescription, ReactionTypes.Salute, ThoughtBalloonAxis.kNeutral, kSaluteReactPriority, ReactionSpeed.AfterInteraction, false);
                        reactionPlayed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the trait that loves this species: CatPerson for cats, DogPerson for both dog
        /// species, Equestrian for horses and Unknown for anything else. The observer reacts
        /// excited if it has that trait or AnimalLover.
        /// </summary>
        private void CheckForPetReaction(Sim sim, ref bool reactionPlayed)
        {
            TraitNames traitNames = TraitNames.Unknown;
            switch (sim.SimDescription.Species)
            {
                case CASAgeGenderFlags.Cat:
                    traitNames = TraitNames.CatPerson;
                    break;
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    traitNames = TraitNames.DogPerson;
                    break;
                case CASAgeGenderFlags.Horse:
                    traitNames = TraitNames.Equestrian;
                    break;
            }
            if (mSim.TraitManager.HasAnyElement(new TraitNames[]
            {
                TraitNames.AnimalLover,
                traitNames
            }))
            {
                mSim.LookAtManager.ReactToSim(sim.SimDescription, ReactionTypes.Excited, ThoughtBalloonAxis.kLike, kPetTraitReactPriority, ReactionSpeed.AfterInteraction, false);
                reactionPlayed = true;
            }
        }

        /// <summary>
        /// Chooses a reaction to a horse from the observer's traits and buffs, checked in order so
        /// the first match wins, and returns whether a reaction was queued. A current liking at or
        /// above kReactToHorseLTRThreshold prevents any reaction. Cats and dogs use the pet traits,
        /// and humans run from excited through coward, daredevil, friendly and romantic to insane.
        /// For example, a human who is both Excitable and Coward gets Excited.
        /// </summary>
        private bool CheckDoReactToHorse(Sim horse)
        {
            Relationship relationship = Relationship.Get(mSim, horse, false);
			if (relationship != null && relationship.CurrentLTRLiking >= kReactToHorseLTRThreshold)
			{
				return false;
			}
			ReactionTypes reactionTypes = ReactionTypes.None;
			TraitManager traitManager = mSim.TraitManager;
            if (mSim.IsCat || mSim.IsADogSpecies)
            {
                if (traitManager.HasElement(TraitNames.AdventurousPet))
                {
                    reactionTypes = ReactionTypes.NeutralPet;
                }
                else if (traitManager.HasElement(TraitNames.PlayfulPet))
                {
                    reactionTypes = ReactionTypes.PositivePet;
                }
                else if (traitManager.HasElement(TraitNames.SkittishPet))
                {
                    reactionTypes = ReactionTypes.NegativePetSkittish;
                }
            }
            else if (mSim.IsHuman)
            {
                if (traitManager.HasAnyElement(new TraitNames[]
                {
                    TraitNames.EasilyImpressed,
                    TraitNames.Excitable,
                    TraitNames.Childish
                }) || mSim.BuffManager.HasElement(BuffNames.GleefulGrape))
                {
                    reactionTypes = ReactionTypes.Excited;
                }
                else if (traitManager.HasAnyElement(new TraitNames[]
                {
                    TraitNames.Coward,
                    TraitNames.HatesOutdoors
                }))
                {
                    reactionTypes = ReactionTypes.TraitCoward;
                }
                else if (traitManager.HasElement(TraitNames.Daredevil) || mSim.BuffManager.HasElement(BuffNames.Blizzard))
                {
                    reactionTypes = ReactionTypes.PumpFist;
                }
                else if (traitManager.HasAnyElement(new TraitNames[]
                {
                    TraitNames.Friendly,
                    TraitNames.Equestrian,
                    TraitNames.AnimalLover
                }))
                {
                    reactionTypes = ReactionTypes.Wave;
                }
                else if (traitManager.HasElement(TraitNames.HopelessRomantic) || mSim.BuffManager.HasElement(BuffNames.RaspberryRomance))
                {
                    reactionTypes = ReactionTypes.Awe;
                }
                else if (traitManager.HasElement(TraitNames.Insane))
                {
                    reactionTypes = ReactionTypes.InsaneSimReactToHorse;
                }
            }
            if (reactionTypes != ReactionTypes.None)
            {
                mSim.LookAtManager.ReactToSim(horse.SimDescription, reactionTypes, ThoughtBalloonAxis.kLike, kPetTraitReactPriority, ReactionSpeed.AfterInteraction, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Objects implementing IHandleObjectEnviorenmentEvents send their own events and skip the
        /// default checks. Other objects raise kSawDirtyObject and kSawBrokenObject when their
        /// components call for it.
        /// </summary>
        private void SendObjectEnvironmentUpdateEvents(GameObject obj)
        {
            IHandleObjectEnviorenmentEvents handleObjectEnviorenmentEvents = obj as IHandleObjectEnviorenmentEvents;
            if (handleObjectEnviorenmentEvents != null)
            {
                handleObjectEnviorenmentEvents.SendEventIfNeeded(mSim);
                return;
            }
            CleanableComponent cleanable = obj.Cleanable;
            if (cleanable != null && cleanable.NeedsToBeCleaned)
            {
                EventTracker.SendEvent(EventTypeId.kSawDirtyObject, mSim, obj);
            }
            RepairableComponent repairable = obj.Repairable;
            if (repairable != null && repairable.Broken)
            {
                EventTracker.SendEvent(EventTypeId.kSawBrokenObject, mSim, obj);
            }
        }

        /// <summary>
        /// The seeing events are sent in both directions. The ghost and celebrity events go only to
        /// the Sim who sees the ghost or the celebrity.
        /// </summary>
        private void SendSimEnvironmentUpdateEvents(Sim s)
        {
            EventTracker.SendEvent(EventTypeId.kSawSim, mSim, s);
            EventTracker.SendEvent(EventTypeId.kSawSim, s, mSim);
            if (s.SimDescription.IsGhost)
            {
                EventTracker.SendEvent(EventTypeId.kSawAGhost, mSim, s);
            }
            if (mSim.SimDescription.IsGhost)
            {
                EventTracker.SendEvent(EventTypeId.kSawAGhost, s, mSim);
            }
            EventTracker.SendEvent(new SawMarriedSimEvent(mSim, s, false));
            EventTracker.SendEvent(new SawMarriedSimEvent(s, mSim, false));
            if (s.SimDescription.IsCelebrity)
            {
                EventTracker.SendEvent(EventTypeId.kSawCelebrity, mSim, s);
            }
            if (mSim.SimDescription.IsCelebrity)
            {
                EventTracker.SendEvent(EventTypeId.kSawCelebrity, s, mSim);
            }
        }

        /// <summary>
        /// Social proximity buffs, computed right after the environment score. Loners and shy pets
        /// with nobody within the solitude distance lose TooManyPeople, and humans among them gain
        /// EnjoyingSolitude; otherwise a crowd count decides TooManyPeople. Shy Sims then choose
        /// between AmongFriends and FeelingShy, and party guests or hosts may get SweetVenueParty.
        /// </summary>
        private void CalculateSimEnvironmentBuffs()
        {
            if (mSim.TraitManager.HasAnyElement(new TraitNames[]
            {
                TraitNames.Loner,
                TraitNames.ShyPet
            }))
            {
                if (!GlobalFunctions.AreOtherSimsNearby(mSim, BuffEnjoyingSolitude.EnjoyingSolitudeAloneDistance))
                {
                    mSim.BuffManager.RemoveElement(BuffNames.TooManyPeople);
                    if (mSim.IsHuman)
                    {
                        mSim.BuffManager.AddElement(BuffNames.EnjoyingSolitude, Origin.FromAlone);
                    }
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.EnjoyingSolitude);
                    int crowdCount = 0;
                    Sim[] nearbySims = Queries.GetObjects<Sim>(mSim.Position, BuffTooManyPeople.TooManyPeopleDistance);
                    // The crowd is counted only when the raw query exceeds the threshold; that
                    // query can include mSim, pets and Sims in other rooms. The count keeps only
                    // child-or-older humans in the same room who are neither blood relatives nor
                    // romantic partners. Example: with a threshold of 3 and five Sims found, at
                    // least three must pass these filters for the buff.
                    if (nearbySims.Length > BuffTooManyPeople.TooManyPeopleSimCount)
                    {
                        int roomId = mSim.RoomId;
                        Genealogy genealogy = mSim.Genealogy;
                        foreach (Sim sim in nearbySims)
                        {
                            if (sim != mSim && sim.SimDescription.ChildOrAbove && sim.IsHuman)
                            {
                                if (sim.RoomId == roomId)
                                {
                                    if (!sim.Genealogy.IsBloodRelated(genealogy))
                                    {
                                        Relationship relationship = Relationship.Get(sim, mSim, false);
                                        if (relationship == null || !relationship.AreRomantic())
                                        {
                                            crowdCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (crowdCount >= BuffTooManyPeople.TooManyPeopleSimCount)
                    {
                        mSim.BuffManager.AddElement(BuffNames.TooManyPeople, Origin.FromCrowd);
                    }
                    else
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.TooManyPeople);
                    }
                }
            }
            if (mSim.TraitManager.HasElement(TraitNames.Shy))
            {
                int friendCount = 0;
                int nonFriendCount = 0;
                bool amongFriends = false;
                Sim[] simsAround = Queries.GetObjects<Sim>(mSim.Position, BuffAmongFriends.AmongFriendsDistance);
                foreach (Sim otherSim in simsAround)
                {
                    // Pets are ignored. Friends and romantic partners count toward AmongFriends,
                    // and the loop stops once the tuned number is reached; everyone else counts
                    // toward FeelingShy. Example: a threshold of 2 with one friend and three
                    // others gives FeelingShy if FeelingShySimCount is 3 or less.
                    if (mSim != otherSim && !otherSim.IsPet)
                    {
                        Relationship otherRelationship = Relationship.Get(mSim, otherSim, false);
                        if (otherRelationship != null && otherRelationship.AreFriendsOrRomantic())
                        {
                            friendCount++;
                            if (BuffAmongFriends.AmongFriendsSimCount > friendCount)
                            {
                                continue;
                            }
                            amongFriends = true;
                            break;
                        }
                        else
                        {
                            nonFriendCount++;
                        }
                    }
                }
                if (amongFriends)
                {
                    mSim.BuffManager.AddElement(BuffNames.AmongFriends, Origin.FromBeingAroundFriends);
                    mSim.BuffManager.RemoveElement(BuffNames.FeelingShy);
                }
                else if (BuffFeelingShy.FeelingShySimCount <= nonFriendCount)
                {
                    mSim.BuffManager.RemoveElement(BuffNames.AmongFriends);
                    mSim.BuffManager.AddElement(BuffNames.FeelingShy, Origin.FromBeingAroundNonFriends);
                }
                else
                {
                    mSim.BuffManager.RemoveElement(BuffNames.AmongFriends);
                    mSim.BuffManager.RemoveElement(BuffNames.FeelingShy);
                }
            }
            else
            {
                mSim.BuffManager.RemoveElement(BuffNames.AmongFriends);
                mSim.BuffManager.RemoveElement(BuffNames.FeelingShy);
            }
            // SweetVenueParty needs a house party on a commercial lot outside the excluded
            // subtypes, with mSim on that lot and some guests already arrived. Failing any
            // condition removes the buff.
            HouseParty houseParty = Party.GetIsGuestOrHostAtAParty(mSim) as HouseParty;
            if (houseParty == null || houseParty.Lot.IsResidentialLot || houseParty.Lot.CommercialLotSubType == CommercialLotSubType.kEP6_StripClub || houseParty.Lot.CommercialLotSubType == CommercialLotSubType.kEP11_McMansion || houseParty.Lot.CommercialLotSubType == CommercialLotSubType.kEP11_MilitaryBase || houseParty.Lot.CommercialLotSubType == CommercialLotSubType.kEP11_University || houseParty.Lot.CommercialLotSubType == CommercialLotSubType.kEP11_Monastery || mSim.LotCurrent != houseParty.Lot || !houseParty.SomeGuestsHaveArrived)
            {
                mSim.BuffManager.RemoveElement(BuffNames.SweetVenueParty);
                return;
            }
            mSim.BuffManager.AddElement(BuffNames.SweetVenueParty, Origin.FromParty);
        }

        /// <summary>
        /// Night owl buffs, run on every granted pass for toddlers and older. Sleeping clears both
        /// buffs. Awake, PastBedTime is added inside the night-owl window unless the too-early
        /// window also holds, and is removed outside it. ItsTooEarly is removed once the hour
        /// reaches its tuned end. Sims without the trait are left untouched.
        /// </summary>
        private void UpdateTraitRelatedBuff()
        {
            bool isNightOwlTime = SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, TraitTuning.NightOwlTimeToStart, TraitTuning.NightOwlTimeToRemove);
            if (mSim.TraitManager.HasElement(TraitNames.NightOwlTrait))
            {
                if (mSim.IsSleeping)
                {
                    if (mSim.BuffManager.HasElement(BuffNames.PastBedTime))
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.PastBedTime);
                    }
                    if (mSim.BuffManager.HasElement(BuffNames.ItsTooEarly))
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.ItsTooEarly);
                        return;
                    }
                }
                else
                {
                    if (isNightOwlTime)
                    {
                        if (!mSim.BuffManager.HasElement(BuffNames.PastBedTime) && !SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, TraitTuning.ItsTooEarlyTimeToStart, TraitTuning.ItsTooEarlyTimeToRemove))
                        {
                            mSim.BuffManager.AddElement(BuffNames.PastBedTime, Origin.FromNightOwlTrait);
                        }
                    }
                    else if (mSim.BuffManager.HasElement(BuffNames.PastBedTime))
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.PastBedTime);
                    }
                    if (mSim.BuffManager.HasElement(BuffNames.ItsTooEarly) && SimClock.HoursPassedOfDay >= TraitTuning.ItsTooEarlyTimeToRemove)
                    {
                        mSim.BuffManager.RemoveElement(BuffNames.ItsTooEarly);
                    }
                }
            }
        }

        /// <summary>
        /// Fairies projecting any of the three auras gain FairyMagic skill in proportion to the
        /// hours elapsed; a pass with no elapsed time adds nothing.
        /// </summary>
        private void FairyAuraUpdate(float timePassed)
        {
            // 0.016667 is about 1/60, which converts game minutes to hours. Example: 30 minutes
            // give 0.5 hours, so 0.5 times kFairySkillGainRateFromAuras points are added.
            float hoursPassed = timePassed * 0.016667f;
            if (mSim.SimDescription.IsFairy && hoursPassed > 0f)
            {
                BuffManager buffManager = mSim.BuffManager;
                if (buffManager.HasElement(BuffNames.FairyAuraProjectingCreative) || buffManager.HasElement(BuffNames.FairyAuraProjectingMind) || buffManager.HasElement(BuffNames.FairyAuraProjectingSoothe))
                {
                    mSim.SkillManager.AddSkillPoints(SkillNames.FairyMagic, OccultFairy.kFairySkillGainRateFromAuras * hoursPassed);
                }
            }
        }
    }
}
