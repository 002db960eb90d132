/*
 * Defines the sunny, rain and snow weather events of the seasons weather manager. Each is paired
 * with a nested Profile whose CreateEvent builds the matching event, and whose static sProfile
 * instance stands for that weather type. Precipitation profiles read season-blended tuning from
 * spreadsheet rows and turn precipitation intensity into a cloudiness factor. A rain event picks a
 * storm direction and a world circle when it starts, then on every update checks two timers: one
 * spawns lightning and queues thunder, and one puts out exposed fires and burning Sims and waters
 * soil. Queued thunder plays later in time order with sounds and Sim or pet reactions, a rain
 * event may show a rainbow when it stops, and a snow event makes Sims react at its start and
 * records the last time snow was heavy.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;

using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;

using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Weather;
using Vector3 = Sims3.SimIFace.Vector3;
using Vector2 = Sims3.SimIFace.Vector2;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Rect = Sims3.SimIFace.Rect;

namespace Sims3.Gameplay.Seasons
{
	public partial class SeasonsManager : ScriptObject
	{
        private partial class WeatherManager
        {
            #region SunnyEvent
            /// <summary>
            /// Weather event with no behavior beyond its type. Its Type has to agree with
            /// Profile.Type so the profile and the events it creates report the same weather.
            /// </summary>
            private class SunnyEvent : WeatherEvent
            {
                #region Subclass
                public class Profile : WeatherProfile
                {
                    #region Accessors
                    public override Weather Type { get { return Weather.Sunny; } }
                    #endregion

                    /// <summary>
                    /// Each call returns a fresh event, so every sunny spell gets its own instance
                    /// while the profile object is shared.
                    /// </summary>
                    public override WeatherEvent CreateEvent() { return new SunnyEvent(); }
                }
                #endregion

                #region Static Accessors
                /// <summary>
                /// Shared profile instance for sunny weather; being static, one object serves every
                /// SunnyEvent.
                /// </summary>
                public static Profile sProfile = new Profile();
                #endregion

                #region Accessors
                public override Weather Type { get { return Weather.Sunny; } }
                #endregion

            }
            #endregion

            #region PrecipitationEvent
            private abstract partial class PrecipitationEvent : WeatherEvent, ICanSetForcedIntensity, ICanHaveTemperatureOverride
            {
                #region Subclasses
                /// <summary>
                /// Base for rain and snow profiles. It holds per-season tuning as SeasonFloat
                /// values and reports them blended by CurrentSeasonWeights, so each accessor can
                /// return a different number as the season weights move.
                /// </summary>
                public abstract class PrecipitationProfile : WeatherProfile, IProfileAffectCloudiness
                {
                    #region Spreadsheet Keys
                    private const string kMinIntensityDuration = "MinIntensityDuration";

                    private const string kLightWeight = "LightWeight";
                    private const string kModerateWeight = "ModerateWeight";
                    private const string kHeavyWeight = "HeavyWeight";

                    private const string kMinTransitionTime = "MinTransitionTime";
                    private const string kMaxTransitionTime = "MaxTransitionTime";
                    private const string kNumIntensityChangeWeights = "NumIntensityChangeWeights";

                    #endregion

                    #region Members
                    /// <summary>
                    /// Set only in LoadTabColumns and read by the accessors below, so tuning has to
                    /// be loaded before those accessors are used.
                    /// </summary>
                    private SeasonFloat mMinIntensityDuration;
                    private SeasonFloat mMinTransitionTime;
                    private SeasonFloat mMaxTransitionTime;
                    private SeasonFloat[] mIntensityChangeWeights;
                    /// <summary>
                    /// Three entries in light, moderate, heavy order, matching the order
                    /// LoadTabColumns fills them.
                    /// </summary>
                    private SeasonFloat[] mIntensityWeights;
                    #endregion

                    #region Accessors
                    /// <summary>
                    /// Each read blends the stored per-season values with the current season
                    /// weights, so two reads taken at different times can differ.
                    /// </summary>
                    public float MinIntensityDuration=>mMinIntensityDuration.GetValue(CurrentSeasonWeights);
                    public float MinTransitionTime => mMinTransitionTime.GetValue(CurrentSeasonWeights);
                    public float MaxTransitionTime => mMaxTransitionTime.GetValue(CurrentSeasonWeights);
                    public float[] IntensityChangeWeights => GetIntensityChangeWeights(CurrentSeasonWeights);
                    public float[] IntensityWeights => GetIntensityWeights(CurrentSeasonWeights);
                    #endregion

                    /// <summary>
                    /// These take explicit season weights, so callers can evaluate the weights for
                    /// a season mix other than the current one; each call allocates a new array.
                    /// </summary>
                    public float[] GetIntensityChangeWeights(SeasonVariable<float> seasonWeights) { return SeasonFloatArrayToFloatArray(seasonWeights, mIntensityChangeWeights); }
                    public float[] GetIntensityWeights(SeasonVariable<float> seasonWeights) { return SeasonFloatArrayToFloatArray(seasonWeights, mIntensityWeights); }

                    #region Helpers
                    /// <summary>
                    /// Evaluates each SeasonFloat against the given season weights and writes the
                    /// results into a new array of the same length and order; an empty input gives
                    /// an empty array.
                    /// </summary>
                    private static float[] SeasonFloatArrayToFloatArray(SeasonVariable<float> seasonWeights, SeasonFloat[] seasonFloats)
                    {
                        float[] floatArray = new float[seasonFloats.Length];
                        int currentItem = 0;
                        foreach (SeasonFloat seasonFloat in seasonFloats)
                        {
                            float value = seasonFloat.GetValue(seasonWeights);
                            floatArray[currentItem] = value;
                            currentItem += 1;
                        }

                        return floatArray;
                    }
                    #endregion

                    #region Tuning
                    /// <summary>
                    /// Reads this profile's columns from the per-season spreadsheet rows after the
                    /// base class has read its own; every value is a SeasonFloat looked up by its
                    /// column key.
                    /// </summary>
                    protected override void LoadTabColumns(PairedListDictionary<Season, XmlDbRow> seasonRowMap)
                    {
                        base.LoadTabColumns(seasonRowMap);

                        this.mMinIntensityDuration = GetSeasonFloatFromMap(seasonRowMap, kMinIntensityDuration);

                        // Generic transition times that are shared accross all implementations of precipitation profiles
                        this.mMinTransitionTime = GetSeasonFloatFromMap(seasonRowMap, kMinTransitionTime);
                        this.mMaxTransitionTime = GetSeasonFloatFromMap(seasonRowMap, kMaxTransitionTime);

                        // Index 0 is light, 1 moderate and 2 heavy, so IntensityWeights returns
                        // weights in that order.
                        this.mIntensityWeights = new SeasonFloat[3];
                        this.mIntensityWeights[0] = GetSeasonFloatFromMap(seasonRowMap, kLightWeight);
                        this.mIntensityWeights[1] = GetSeasonFloatFromMap(seasonRowMap, kModerateWeight);
                        this.mIntensityWeights[2] = GetSeasonFloatFromMap(seasonRowMap, kHeavyWeight);
                        // Loaded as an array through GetSeasonFloatArrayFromMap with 0 as the
                        // fallback value, unlike the single values above.
                        this.mIntensityChangeWeights = GetSeasonFloatArrayFromMap(seasonRowMap, kNumIntensityChangeWeights, 0.0f);
                    }
                    protected override void ValidateSpreadsheetTuning()
                    {
                        foreach (Season season in GetSeasonEnums())
                        {
                        }
                    }
                    #endregion

                    #region IProfileAffectCloudiness
                    /// <summary>
                    /// Maps a precipitation event's current intensity to a 0 to 1 cloudiness
                    /// factor; any other kind of event gives 0.
                    /// </summary>
                    public float GetCloudinessIntensity(WeatherEvent we)
                    {
                        PrecipitationEvent pe = we as PrecipitationEvent;
                        if (pe != null)
                        {
                            // Dividing by the Heavy value makes heavy precipitation give 1 and
                            // half that intensity give 0.5. The clamp caps anything above Heavy at
                            // 1 and anything below zero at 0.
                            return MathUtils.Clamp(pe.mIntensityValue / (float)PrecipitationIntensity.Heavy, 0f, 1f);
                        }
                        else
                        {
                            return 0.0f;
                        }
                    }
                    #endregion
                }
                #endregion

                #region Members
                /// <summary>
                /// These start at out-of-range markers (INVALID, positive infinity, an Invalid
                /// time) rather than real values, so a new event has no forced intensity,
                /// temperature override or ramp-down time until one is assigned.
                /// </summary>
                private PrecipitationIntensity mForcedIntensity = PrecipitationIntensity.INVALID;
                private float mTemperatureOverride = float.PositiveInfinity;
                private DateAndTime mRampDownTime = DateAndTime.Invalid;
                #endregion

                protected PrecipitationEvent() { }
            }
            #endregion

            #region RainEvent
            /// <summary>
            /// Rain weather. On top of the shared precipitation behavior it runs lightning,
            /// thunder, fire extinguishing and the closing rainbow roll, all driven from OnStart,
            /// OnUpdate and OnStop.
            /// </summary>
            private class RainEvent : PrecipitationEvent
            {
                #region Subclasses
                public class Profile : PrecipitationProfile
                {
                    #region Accessors
                    public override Weather Type { get { return Weather.Rain; } }
                    #endregion

                    public override WeatherEvent CreateEvent() { return new RainEvent(); }
                }

                #region ThunderData
                /// <summary>
                /// One pending thunder sound: where the lightning landed, when the sound is due,
                /// and which sound name to play. Marked Persistable so it can be saved with the
                /// event's pending thunder list.
                /// </summary>
                [Persistable]
                private struct ThunderData
                {
                    #region Members
                    public readonly Vector3 Position;
                    public readonly DateAndTime Time;
                    public readonly string Sting;
                    #endregion

                    #region Constructors
                    public ThunderData(Vector3 pos, DateAndTime time, string sting)
                    {
                        this.Position = pos;
                        this.Time = time;
                        this.Sting = sting;
                    }
                    #endregion

                    #region Static Helpers
                    /// <summary>
                    /// Comparison for List.Sort that orders by Time, earliest first, which keeps
                    /// the soonest thunder at index 0 of mThunderList.
                    /// </summary>
                    public static int Sorter(ThunderData a, ThunderData b)
                    {
                        return a.Time.CompareTo(b.Time);
                    }
                    #endregion
                }
                #endregion

                #endregion

                #region Constants
                /// <summary>
                /// Sound names passed to Audio.StartSound. ScheduleThunder picks one by distance
                /// beyond the world edge, and the last one replaces that choice in dystopia worlds.
                /// </summary>
                private const string kCloseThunderSting = "thunder_near";
                private const string kMedThunderSting = "thunder_medium";
                private const string kFarThunderSting = "thunder_far";
                private const string kDystopiaThunderSting = "thunder_future";
                #endregion

                #region Tuning
                /// <summary>
                /// The close and medium thresholds are compared with the distance beyond the world
                /// radius in ScheduleThunder. The far threshold is only used in DoLightning, to
                /// extend how far outside the world strikes can spawn.
                /// </summary>
                [TunableComment("Float. Points within this distance of the edge of the town is considered close distance")]
                [Tunable]
                private static float kCloseThreshold = 200f;
                [TunableComment("Float. Points within this distance of the edge of the town is considered medium distance")]
                [Tunable]
                private static float kMedThreshold = 400f;
                [TunableComment("Float. Points within this distance of the edge of the town is considered far distance")]
                [Tunable]
                private static float kFarThreshold = 600f;
                /// <summary>
                /// Thunder delays in sim minutes, paired with the three distance bands; close
                /// thunder plays on the first update at or after the strike.
                /// </summary>
                [TunableComment("Float. Sim minutes between lightning and thunder when lightning is close")]
                [Tunable]
                public static float kCloseThunderDelay = 0f;
                [TunableComment("Float. Sim minutes between lightning and thunder when lightning is medium distance away")]
                [Tunable]
                private static float kMedThunderDelay = 0.5f;
                [TunableComment("Float. Sim minutes between lightning and thunder when lightning is far distance away")]
                [Tunable]
                private static float kFarThunderDelay = 2f;
                /// <summary>
                /// Each rescheduling picks a uniform random gap between these two values, so with
                /// the defaults the next lightning check lands 5 to 10 sim minutes later.
                /// </summary>
                [TunableComment("Float. Min Sim minutes between lightning")]
                [Tunable]
                private static float kMinTimeBetweenLightning = 5f;
                [TunableComment("Float. Max Sim minutes between lightning")]
                [Tunable]
                private static float kMaxTimeBetweenLightning = 10f;
                /// <summary>
                /// Humans with any of these traits play one random reaction from
                /// kNervousThunderReactions, unless the evil check in DoThunder has already picked
                /// a laugh.
                /// </summary>
                [TunableComment("TraitNames[]. Sims with these traits will react nervously when thunder goes off")]
                [Tunable]
                private static TraitNames[] kTraitsThatReactNervouslyToThunder = new TraitNames[] { TraitNames.Coward, TraitNames.Excitable, TraitNames.Insane, TraitNames.Neurotic };
                [TunableComment("ReactionTypes[]. Reactions for Sims when thunder goes off")]
                [Tunable]
                private static ReactionTypes[] kNervousThunderReactions = new ReactionTypes[] { ReactionTypes.FreakOut, ReactionTypes.Scared, ReactionTypes.Shiver, ReactionTypes.Shocked, ReactionTypes.Startled, ReactionTypes.TraitCoward, ReactionTypes.TraitCoward2 };
                /// <summary>
                /// Used with RandomChance01, so it is a 0 to 1 probability; at the default of 1 an
                /// evil Sim always laughs.
                /// </summary>
                [TunableComment("Float 0-1. Chance an evil Sim will laugh evilly when thunder goes off")]
                [Tunable]
                private static float kEvilThunderReactChance = 1;
                /// <summary>
                /// Percent chance used with RandomChance. It only applies to strikes that are
                /// already inside the world but did not land on the focus lot.
                /// </summary>
                [TunableComment("Float 0-100. Chance that a lightning strike inside town will be forced to be on the current focus lot. Setting the default high (75%) for testing purposes.")]
                [Tunable]
                private static float kChanceForceLightningOnFocusLot = 75;
                /// <summary>
                /// Indexed by the LightningStrikeTypes value of each strike kind. DoLightning
                /// clones it before zeroing entries, so zeroing them there does not alter this
                /// array.
                /// </summary>
                [TunableComment("Float 0-100. Lightning strike weights for each type of strike on the focus lot: [Sim, Object, Terrain]")]
                [Tunable]
                private static float[] kLightningStrikeTypeWeights = new float[] { 1, 1, 1 };
                /// <summary>
                /// Added to an unlucky Sim's base weight of 1, and, clamped to 0..1, subtracted for
                /// a lucky Sim; with 0.75 the weights are 1.75 and 0.25.
                /// </summary>
                [TunableAttribute]
                [TunableComment("Positive float. Change to the weight (default value is 1.0) to be picked as the target of lightning if lucky/unlucky (minus/plus).")]
                private static float kLuckyUnluckyWeightChange = 0.75f;

                /// <summary>
                /// Applied only when a strike counts as on the focus lot.
                /// </summary>
                [TunableComment("Range: float 0-1. Description:  When lightning strikes, camera will shake with this intensity")]
                [Tunable]
                public static float kLightningCameraShakeIntensity = 0.3f;
                [Tunable]
                [TunableComment("Range: positive floats in sim minutes. Description:  When lightning strikes, the camera will shake for this duration.")]
                public static float kLightningCameraShakeDuration = 2f;
                /// <summary>
                /// Percent chance rolled once in OnStop.
                /// </summary>
                [TunableComment("Float 0-100. Chance that a rainbow will appear.")]
                [Tunable]
                public static float kChanceOfRainbow = 50f;
                /// <summary>
                /// Compared with IntensityValue as ints, so the enum order decides which
                /// intensities qualify. Below the first minimum no lightning spawns at all. Below
                /// the second, strikes that would land inside the world are pushed out past its
                /// edge.
                /// </summary>
                [Tunable]
                [TunableComment("PrecipitationIntensity. The minimum intensity of rain to cause lightning. (values are: None, Light, Moderate, Heavy)")]
                public static PrecipitationIntensity kMinimumPrecipitationIntensityForLightning = PrecipitationIntensity.Moderate;
                [Tunable]
                [TunableComment("PrecipitationIntensity. The minimum intensity of rain to cause in-world lightning strikes. (values are: None, Light, Moderate, Heavy)")]
                public static PrecipitationIntensity kMinimumPrecipitationIntensityForLightningStrikes = PrecipitationIntensity.Heavy;
                /// <summary>
                /// Gap in sim minutes between sweeps of PutOutFires; fires are handled in these
                /// waves rather than on every update.
                /// </summary>
                [TunableComment("Float. Sim minutes between putting out fires during rain")]
                [Tunable]
                private static float kTimeBetweenPuttingOutFires = 10;
                #endregion

                #region Members
                /// <summary>
                /// Yaw in radians, chosen once in OnStart, that rotates the storm's path across the
                /// world.
                /// </summary>
                private float mStormDirection;
                /// <summary>
                /// Half the terrain's diagonal once OnStart runs; 300 is only the value before
                /// that. Points closer than this to mWorldCenter count as inside the world.
                /// </summary>
                private float mWorldRadius = 300f;
                private Vector3 mWorldCenter = Vector3.Invalid;

                /// <summary>
                /// Invalid until OnStart schedules it; while it is Invalid,
                /// UpdateLightningAndThunder skips lightning entirely.
                /// </summary>
                private DateAndTime mNextLightningTime = DateAndTime.Invalid;

                // Fires will be put out in waves
                private DateAndTime mNextPutOutFiresTime = DateAndTime.Invalid;

                /// <summary>
                /// Pending thunder, sorted by time after every insert, so the next due entry is
                /// always at index 0.
                /// </summary>
                private List<ThunderData> mThunderList = new List<ThunderData>();
                #endregion

                #region Static Members
                public static Profile sProfile = new Profile();
                #endregion

                #region Accessors
                public override Weather Type { get { return Weather.Rain; } }
                protected override PrecipitationType PrecipitationType { get { return PrecipitationType.Rain; } }
                #endregion

                #region Lifetime
                /// <summary>
                /// Sets up the storm geometry before scheduling anything, because lightning
                /// placement and thunder distance both depend on mWorldCenter and mWorldRadius.
                /// Both timers are measured from the event's StartTime rather than from the current
                /// clock.
                /// </summary>
                protected override void OnStart()
                {
                    base.OnStart();

                    // A random angle up to a full turn, so each storm crosses the world along its
                    // own heading.
                    mStormDirection = RandomUtil.GetFloat((float)(Math.PI * 2.0));

                    Rect terrainExtents = World.GetTerrainExtents();
                    // Half the diagonal of the terrain rectangle, so the circle around the center
                    // covers every corner of the terrain. For example, a 400 by 300 terrain has a
                    // diagonal of 500 and a radius of 250.
                    float worldDiameter = (terrainExtents.TopLeft - terrainExtents.BottomRight).Length();
                    mWorldRadius = worldDiameter / 2f;

                    // The center is lifted to the terrain height at that spot, so it sits on the
                    // ground.
                    Vector2 worldCenter2d = terrainExtents.Center();
                    float terrainHeight = World.GetTerrainHeight(worldCenter2d.x, worldCenter2d.y);
                    mWorldCenter = new Vector3(worldCenter2d.x, terrainHeight, worldCenter2d.y);

                    // Start lightning
                    ScheduleLightning(StartTime);

                    // Start putting out fires
                    SchedulePutOutFires(StartTime);

                    // Cancel certain Sim-related behaviors from the start of the event if needed
                    WeatherManager.ConsiderCancellingSimInteractions();
                }
                /// <summary>
                /// The base update runs first, then lightning and thunder, then fires. Each helper
                /// checks its own timer and does nothing when its work is not due.
                /// </summary>
                protected override void OnUpdate(UpdateData updateData)
                {
                    base.OnUpdate(updateData);

                    UpdateLightningAndThunder(updateData);

                    PutOutFires(updateData);
                }
                /// <summary>
                /// After the base stop, rolls kChanceOfRainbow as a percentage and shows one
                /// rainbow at the world center if the roll succeeds.
                /// </summary>
                protected override void OnStop()
                {
                    base.OnStop();

                    if (RandomUtil.RandomChance(kChanceOfRainbow))
                    {
                        Manager.ShowRainbow(mWorldCenter);
                    }
                }
                #endregion

                #region Fire
                /// <summary>
                /// Sets the next sweep to kTimeBetweenPuttingOutFires sim minutes after the given
                /// time.
                /// </summary>
                private void SchedulePutOutFires(DateAndTime now)
                {
                    mNextPutOutFiresTime = SimClock.Add(now, TimeUnit.Minutes, kTimeBetweenPuttingOutFires);
                }
                /// <summary>
                /// Runs a sweep at most once per interval. An Invalid due time means nothing is
                /// scheduled. The timer is reset before the work, so the next sweep is counted from
                /// this update's time, not from the old due time.
                /// </summary>
                private void PutOutFires(UpdateData updateData)
                {
                    DateAndTime now = updateData.CurrentTime;
                    if (mNextPutOutFiresTime != DateAndTime.Invalid && now >= mNextPutOutFiresTime)
                    {
                        // Reset timer
                        SchedulePutOutFires(now);

                        // Put 'em out
                        foreach (Fire fire in Queries.GetObjects<Fire>())
                        {
                            // Hack fix for the leaf pile scenario.  Though Fires have anti-leaf blocking, the
                            // dirty ground entries around it tend to allow leaves to float on top.  We don't
                            // want rain to put these out.
                            if (!SeasonsManager.IsShelteredFromPrecipitation(fire) && !fire.HasLeafPileAtLocation())
                            {
                                fire.ExtinguishFire();

                                Firefighter.FirefighterInformation firefighterInformation = null;
                                // When the fire's lot has an entry in the firefighter dictionary,
                                // that entry is flagged as helped by rain; lots without an entry
                                // are skipped.
                                if (Firefighter.sFirefighterDictionary.TryGetValue(fire.FireLotId, out firefighterInformation))
                                {
                                    firefighterInformation.RainAssisted = true;
                                }
                            }
                        }

                        // Sims who are on fire and not sheltered have the fire put out in the same
                        // sweep.
                        foreach (Sim sim in Queries.GetObjects<Sim>())
                        {
                            if (!SeasonsManager.IsShelteredFromPrecipitation(sim) && FirefighterSituation.IsSimOnFire(sim))
                            {
                                FirefighterSituation.PutFireOnSimOut(sim);
                            }
                        }

                        // Every unsheltered soil object is treated as sprinkled, once per sweep.
                        foreach (Soil soil in Queries.GetObjects<Soil>())
                        {
                            if (!SeasonsManager.IsShelteredFromPrecipitation(soil))
                            {
                                soil.OnSprinkled();
                            }
                        }
                    }
                }
                #endregion

                #region Thunder
                /// <summary>
                /// Called on each update. It runs at most one lightning check and plays at most one
                /// thunder per call, so several thunders that fall due together are drained over
                /// successive updates.
                /// </summary>
                private void UpdateLightningAndThunder(UpdateData updateData)
                {
                    if (mNextLightningTime != DateAndTime.Invalid && updateData.CurrentTime >= mNextLightningTime)
                    {
                        // The timer is rescheduled even when the rain is too light, so lightning
                        // can begin within one interval of the intensity rising to the minimum.
                        if (this.IntensityValue >= (int)kMinimumPrecipitationIntensityForLightning)
                        {
                            DoLightning(updateData);
                        }
                        ScheduleLightning(updateData.CurrentTime);
                    }

                    // Once we have lightning, we need to further resolve the thunder
                    // Play a thunder sound if we're due
                    if (mThunderList.Count > 0 && updateData.CurrentTime >= mThunderList[0].Time)
                    {
                        // The entry is removed before it is played, so the same thunder cannot be
                        // played twice.
                        ThunderData thunder = mThunderList[0];
                        mThunderList.RemoveAt(0);
                        DoThunder(thunder);
                    }
                }
                /// <summary>
                /// Picks a uniform gap between the minimum and maximum tuning and sets the next
                /// lightning time that many sim minutes after now.
                /// </summary>
                private void ScheduleLightning(DateAndTime now)
                {
                    float time = RandomUtil.GetFloat(kMinTimeBetweenLightning, kMaxTimeBetweenLightning);
                    mNextLightningTime = SimClock.Add(now, TimeUnit.Minutes, time);
                }
                /// <summary>
                /// Places a strike on a band that sweeps across the world as the event progresses,
                /// rotated by the storm direction. Strikes inside the world can be drawn onto the
                /// focus lot, where weighted rolls pick a Sim, an object or a terrain spot. The
                /// visual and thunder are then spawned, and structure or terrain hits add
                /// destruction, burned tiles, pet startles and camera shake.
                /// </summary>
                private void DoLightning(UpdateData updateData)
                {
                    float elapsedTime = this.GetElapsedTimeSinceEventStart(TimeUnit.Hours, updateData.CurrentTime);
                    float expectedDuration = this.GetExpectedDuration(TimeUnit.Hours);
                    // Fraction of the expected duration already elapsed: 0 at the start and 1 when
                    // the event reaches its expected length.
                    float elapsedPercentage = elapsedTime / expectedDuration;

                    // Start with the hypotenuse, which is implemented as a linear line from
                    // (-farthreshold, +/- farthreshold) to (+farthreshold, -/+ farthreshold)
                    float inWorldThreshold = mWorldRadius + kFarThreshold;
                    // With T = mWorldRadius + kFarThreshold, the base position moves from +T at
                    // the start, through 0 halfway, to -T at the end. Worked example: a radius of
                    // 300 and a threshold of 600 give T = 900. A quarter of the way through the
                    // event gives 900 - 1800 × 0.25 = 450, and the random offset below spreads
                    // that to between 0 and 900.
                    float hypotenuse = inWorldThreshold - 2 * inWorldThreshold * elapsedPercentage;

                    // Add in a bias that makes us spawn more often outside of the world
                    // This means doubled world radius to both sides instead of just plus, because
                    // center is assumed to be 0 (so we have -,+ = 2*radius)
                    hypotenuse += RandomUtil.GetFloat(-mWorldRadius * 1.5f, mWorldRadius * 1.5f);

                    // Next, get a normal, along which to place our strike, and move it along for the full
                    // hypotenuse.  The normal is parallel to the hypotenuse
                    float normalMovement = inWorldThreshold;
                    // The sideways coordinate is uniform over ±T, so strikes are spread along the
                    // whole storm front, not just its middle.
                    float normal = RandomUtil.GetFloat(-normalMovement, normalMovement);

                    // Result is our point
                    Vector3 point = new Vector3(hypotenuse, 0, normal);

                    // Determine if the point is within the world
                    bool isInsideWorld = point.Length() < mWorldRadius;
                    // The point is still relative to the world center here, so its length is its
                    // distance from the center.
                    if (isInsideWorld)
                    {
                        // Ignore inside world, if the intensity is below what is allowed
                        if (this.IntensityValue < (int)kMinimumPrecipitationIntensityForLightningStrikes)
                        {
                            // Rain too weak for in-world strikes moves the point along its own
                            // direction to just outside the world, at the radius plus a random
                            // amount up to kCloseThreshold. From then on it is handled as an
                            // outside strike: an effect without a hit, in the close thunder band.
                            float adjustedWorldThreshold = mWorldRadius + RandomUtil.GetFloat(kCloseThreshold);
                            point = point.Normalize() * adjustedWorldThreshold;
                            isInsideWorld = false;
                        }
                    }
                    
                    // Next, we need to translate this point to be on our 2d plane.  Do this by rotating it to be
                    // parallel to our rain plane (one rotation) and then move it to the center of the world
                    Quaternion rotate = Quaternion.MakeFromEulerAngles(0, mStormDirection, 0);
                    // Rotates the storm-space point about the vertical axis by mStormDirection.
                    // The offset by the world center comes after, because the rotation has to
                    // happen around the origin.
                    Vector3 rotatedPoint = rotate.ToMatrix().TransformVector(point);

                    // Apply change to center
                    Vector3 rainPoint = mWorldCenter + rotatedPoint;
                    // The height is replaced with the terrain height at the final x and z, so the
                    // effect sits on the ground.
                    rainPoint.y = World.GetTerrainHeight(rainPoint.x, rainPoint.z);

                    bool isOnFocusLot = false;
                    GameObject structuralTarget = null;  // If lightning strikes a piece of furniture on the focus lot, it'll gets stored here.
                    bool terrainStrike = false;  // For lightning strikes on the terrain (including trees, which MUST be on the terrain)

                    if (isInsideWorld)
                    {
                        Lot focusLot = LotManager.FocusLot;
                        if (focusLot != null)
                        {
                            // A strike counts as on the focus lot when the lot at the point is the
                            // focus lot. Otherwise, a percentage roll can still force it there.
                            isOnFocusLot = (LotManager.GetLotAtPoint(rainPoint) == focusLot);

                            if (!isOnFocusLot)
                            {
                                // Force lightning strikes to usually be on the focus lot if it's in the world.
                                if (RandomUtil.RandomChance(kChanceForceLightningOnFocusLot))
                                {
                                    // A forced strike keeps rainPoint where it was; only the
                                    // Structure and Terrain choices below move it onto the lot.
                                    isOnFocusLot = true;
                                }
                            }

                            if (isOnFocusLot)
                            {
                                float[] strikeTypeWeights = (float[])kLightningStrikeTypeWeights.Clone();  // So the array of weights doesn't change each lightning strike.
                                // If no Sims are hitable, set probability to zero
                                List<Sim> sims = focusLot.GetSims(CanSimBeStruckByLightning);
                                // Strike kinds with no valid target get weight 0, so the weighted
                                // pick cannot choose them; the terrain weight is left as tuned.
                                if (sims.Count == 0)
                                {
                                    strikeTypeWeights[(int)LightningStrikeTypes.Sim] = 0f;
                                }

                                // If no objects/furniture are hitable, set probability to zero
                                List<GameObject> objects = focusLot.GetObjects<GameObject>(CanObjectBeStruckByLightning);
                                if (objects.Count == 0)
                                {
                                    strikeTypeWeights[(int)LightningStrikeTypes.Structure] = 0f;
                                }

                                // The chosen index is cast to LightningStrikeTypes, so the order
                                // of the weight array has to follow that enum.
                                int weightedStrikeIndex = RandomUtil.GetWeightedIndex(strikeTypeWeights);
                                switch ((LightningStrikeTypes)weightedStrikeIndex)
                                {
                                    case LightningStrikeTypes.Sim:
                                        // Get Sims in the lightning area.
                                        List<float> simWeights = new List<float>();
                                        foreach (Sim sim in sims)
                                        {
                                            // Every candidate starts at weight 1. With the default
                                            // tuning, an unlucky Sim gets 1 + 0.75 = 1.75 and a
                                            // lucky one gets 1 - 0.75 = 0.25.
                                            float simWeight = 1f;
                                            if (sim.HasTrait(TraitNames.Unlucky))
                                            {
                                                simWeight += kLuckyUnluckyWeightChange;
                                            }
                                            else if (sim.HasTrait(TraitNames.Lucky))
                                            {
                                                // The clamp limits the subtraction to at most 1, so
                                                // a lucky Sim's weight never drops below 0.
                                                simWeight -= MathUtils.Clamp(kLuckyUnluckyWeightChange, 0, 1);
                                            }

                                            simWeights.Add(simWeight);
                                        }

                                        // Weights and Sims are parallel lists built in the same
                                        // order. The Sim case leaves rainPoint unchanged, so the
                                        // visual stays at the computed point while the chosen Sim
                                        // is pushed to be struck.
                                        Sim struckSim = RandomUtil.GetWeightedRandomObjectFromList<Sim>(simWeights, sims);
                                        if (struckSim != null)
                                        {
                                            struckSim.PushGetStruckByLightning();
                                        }

                                        break;

                                    case LightningStrikeTypes.Structure:
                                        // A uniformly random eligible object is picked, and the
                                        // strike visual is moved to its floor position.
                                        structuralTarget = RandomUtil.GetRandomObjectFromList(objects);
                                        // Get the midpoint of the object. Used later in this function to play the lightning vfx programmatically.
                                        rainPoint = structuralTarget.PositionOnFloor;
                                        break;

                                    case LightningStrikeTypes.Terrain:
                                        // No need to convert Object/World and WorldObject/World to world coordinates, since
                                        // it's already done that way.
                                        rainPoint = focusLot.GetRandomPosition(false, true, TerrainType.Pond);
                                        // Marks that the tile at the new position is burned after
                                        // the visual is spawned.
                                        terrainStrike = true;
                                        break;
                                }
                            }
                        }
                    }

                    // The effect and thunder use the final rainPoint, which may have been moved
                    // onto the focus lot above. isInsideWorld chooses between the hit and non-hit
                    // effect.
                    SpawnLightningAndScheduleThunder(updateData.CurrentTime, rainPoint, isInsideWorld);

                    if (structuralTarget != null)
                    {
                        // Check to see if we need to spook any pets on the lot where structural lightning has struck.
                        // This needs to be done for the illusion to persist that the lightning actually hit the
                        // object(s), and not just near.
                        PetStartleBehavior.CheckForStartle(structuralTarget, StartleType.Lightning);
                        // Runs the destructive behavior on the struck object after the visual is
                        // spawned and the pets are checked.
                        Meteor.DoDestructiveBehavior(structuralTarget, true);
                    }

                    if (terrainStrike)
                    {
                        LotLocation lotLocation = new LotLocation();
                        // Looks up which lot and tile contain the point. A lot id of 0 means there
                        // is no lot there, and then no tile is burned.
                        ulong lotId = World.GetLotLocation(rainPoint, ref lotLocation);
                        if (lotId != 0)
                        {
                            FireManager.BurnTile(lotId, lotLocation);

                            // Check to see if we need to spook any pets on the lot where terrain lightning has struck.
                            // Again, needed to continue the illusion.
                            Lot lot = LotManager.GetLot(lotId);
                            if (lot != null)
                            {
                                PetStartleBehavior.CheckForStartle(lot, StartleType.Lightning);
                            }
                        }
                    }

                    // Shake the camera if we spawned on this lot
                    if (isOnFocusLot)
                    {
                        // Only strikes counted as on the focus lot shake the camera, including
                        // those forced there by the percentage roll.
                        CameraController.Shake(kLightningCameraShakeIntensity, kLightningCameraShakeDuration);
                    }
                }

                /// <summary>
                /// Spawns an outside-world style strike straight ahead of the camera at the given
                /// distance. It ignores the lightning timer, the intensity checks and the focus-lot
                /// logic. The thunder that follows still takes its band from the point's distance
                /// to the world center, not to the camera.
                /// </summary>
                public void DebugSpawnInViewDistantLightning(float distance)
                {
                    Vector3 cameraPosition = CameraController.GetPosition();
                    Vector3 cameraTarget = CameraController.GetTarget();

                    // Get camera direction (xz plane)
                    cameraPosition.y = 0;
                    cameraTarget.y = 0;
                    // Heights are zeroed first, so the direction is flat and the spawn point lands
                    // at the given horizontal distance.
                    Vector3 cameraDirection = (cameraTarget - cameraPosition).Normalize();

                    // Determine the spawn point distance away from the camera
                    Vector3 rainPoint = cameraPosition + cameraDirection * distance;
                    rainPoint.y = World.GetTerrainHeight(rainPoint.x, rainPoint.z);

                    // Spawn the lightning randomly in view
                    SpawnLightningAndScheduleThunder(SimClock.CurrentTime(), rainPoint, false);
                }

                /// <summary>
                /// Creates a one-shot visual effect at pos, then queues the matching thunder, so
                /// every spawned lightning gets a thunder entry. Dystopia worlds use a single
                /// effect; otherwise the effect name depends on whether the strike is inside the
                /// world.
                /// </summary>
                private void SpawnLightningAndScheduleThunder(DateAndTime now, Vector3 pos, bool isInsideWorld)
                {
                    // We know if we should do lightning, so create the visual effect
                    VisualEffect effect = null;
                    if (CauseEffectService.IsDystopiaWorld)
                    {
                        effect = VisualEffect.Create("ep11LightningHit_main");
                    }
                    else
                    {
                        effect = VisualEffect.Create(isInsideWorld ? "ep8LightningHit" : "ep8Lightning");
                    }

                    // Maintain the vector up so the system doesn't bob in and out of the screen
                    Vector3 vectorUp = Vector3.UnitY;
                    Vector3 vectorAt = Vector3.UnitX;
                    // The orientation is fixed, forward along X and up along Y, wherever the
                    // strike lands.
                    effect.SetPosAndOrient(pos, vectorAt, vectorUp);
                    effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

                    ScheduleThunder(now, pos);
                }

                /// <summary>
                /// Classifies the strike by how far it lies beyond the world edge. More than
                /// kMedThreshold is far, more than kCloseThreshold is medium, and anything else is
                /// close, including strikes inside the world, where the value is negative. For
                /// example, with a radius of 300, a strike 850 from the center is 550 past the edge
                /// and gets the far sting after 2 sim minutes.
                /// </summary>
                private void ScheduleThunder(DateAndTime now, Vector3 lightningPos)
                {
                    // Based on how far the strike is away, we have to play appropriate thunder noise
                    float dist = (mWorldCenter - lightningPos).Length();
                    float distanceFromEdge = dist - mWorldRadius;
                    float thunderDelay = 0;
                    string sting = String.Empty;

                    if (distanceFromEdge > kMedThreshold)
                    {
                        thunderDelay = kFarThunderDelay;
                        sting = kFarThunderSting;
                    }
                    else if (distanceFromEdge > kCloseThreshold)
                    {
                        thunderDelay = kMedThunderDelay;
                        sting = kMedThunderSting;
                    }
                    else
                    {
                        thunderDelay = kCloseThunderDelay;
                        sting = kCloseThunderSting;
                    }

                    // Dystopia worlds replace only the sound name; the delay from the distance
                    // band is kept.
                    if (CauseEffectService.IsDystopiaWorld)
                    {
                        sting = kDystopiaThunderSting;
                    }

                    // Now schedule the thunder appropriately
                    DateAndTime thunderTime = SimClock.Add(now, TimeUnit.Minutes, thunderDelay);
                    ThunderData thunder = new ThunderData(lightningPos, thunderTime, sting);
                    mThunderList.Add(thunder);
                    // Sorting after each insert keeps the earliest thunder first even when a close
                    // strike follows a far one. For example, a close thunder at +0 minutes
                    // overtakes a far one queued at +2.
                    mThunderList.Sort(ThunderData.Sorter);
                }
                /// <summary>
                /// Plays the thunder's sound at the strike position, then visits every Sim. Humans
                /// may react according to their traits. Each non-human Sim that is on a lot
                /// triggers a distant-lightning startle check for that lot, so a lot with several
                /// pets is checked once per pet.
                /// </summary>
                private void DoThunder(ThunderData thunder)
                {
                    // Try to play the sound
                    Audio.StartSound(thunder.Sting, thunder.Position);

                    // Make nervous, afraid, and evil Sims react accordingly upon hearing thunder
                    foreach (Sim sim in Queries.GetObjects<Sim>())
                    {
                        ReactionTypes reaction = ReactionTypes.None;

                        // Human Sims
                        if (sim.IsHuman)
                        {
                            // The evil check comes first, so an evil Sim who also has a nervous
                            // trait laughs when the roll succeeds and only falls back to a nervous
                            // reaction when it fails.
                            if (sim.HasTrait(TraitNames.Evil) && RandomUtil.RandomChance01(kEvilThunderReactChance))
                            {
                                reaction = ReactionTypes.EvilLaugh;
                            }
                            else if (sim.TraitManager.HasAnyElement(kTraitsThatReactNervouslyToThunder))
                            {
                                // One reaction is drawn uniformly from the tuned list each time.
                                reaction = RandomUtil.GetRandomObjectFromList(kNervousThunderReactions);
                            }

                            if (reaction != ReactionTypes.None)
                            {
                                sim.PlayReaction(reaction, ReactionSpeed.Immediate);
                            }
                        }

                        // Pets
                        else
                        {
                            Lot simLot = sim.LotCurrent;
                            if (simLot != null)
                            {
                                PetStartleBehavior.CheckForStartle(simLot, StartleType.DistantLightning);
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region SnowEvent
            /// <summary>
            /// Snow weather. On top of the shared precipitation behavior, it makes Sims react when
            /// it starts and tracks heavy snowfall.
            /// </summary>
            private class SnowEvent : PrecipitationEvent
            {
                #region Subclass
                public class Profile : PrecipitationProfile
                {
                    #region Accessors
                    public override Weather Type { get { return Weather.Snow; } }
                    #endregion

                    public override WeatherEvent CreateEvent() { return new SnowEvent(); }
                }
                #endregion

                #region Static Members
                public static Profile sProfile = new Profile();
                #endregion

                #region Accessors
                public override Weather Type { get { return Weather.Snow; } }
                protected override PrecipitationType PrecipitationType { get { return PrecipitationType.Snow; } }
                #endregion

                protected override void OnStart()
                {
                    // After the base start, every Sim is told to react to the precipitation, using
                    // kPrecipitationReactionTimeout.
                    base.OnStart();

                    // Make all Sims react
                    Sim.MakeAllSimsReactToPrecipitation(kPrecipitationReactionTimeout);
                }

                protected override void OnUpdate(UpdateData updateData)
                {
                    base.OnUpdate(updateData);

                    PrecipitationIntensity intensity = GetIntensity();
                    if (intensity == PrecipitationIntensity.Heavy)
                    {
                        // Stamped on every update while snow is heavy, so it ends up holding the
                        // last update time at which snow was heavy, not the time heavy snow began.
                        Manager.mLastHeavySnowTime = updateData.CurrentTime;
                    }
                }
            }
            #endregion
        }
	}
}
