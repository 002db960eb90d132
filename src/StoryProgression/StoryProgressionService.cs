/*
 * Runs automatic story progression, which pushes the neighborhood toward its demographic tuning by
 * executing story actions. A single static instance, built by StaticInitialize and torn down by
 * StaticShutdown, holds the tuning, the demographic snapshot, the action factories found by
 * reflection and per-category cooldown state. While the service is enabled, an alarm starts a
 * simulator task that runs a random number of actions, each picked by weighted random choice among
 * generated, scored candidates; when the task ends, the alarm is scheduled again. After travel,
 * the same picker runs synchronously with cooldowns ignored until the demographic error reaches a
 * target or a cap on actions is hit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.StoryProgression
{
    public class StoryProgressionService
    {
        #region Service implementation
        /// <summary>
        /// Delay multipliers scale elapsed days in UpdateMultiplier; the accelerated value makes
        /// cooldowns pass 60 times faster, so one game day counts as 60.
        /// </summary>
        const float kDefaultDelayMultiplier = 1.0f;
        const float kFastDelayMultiplier = 60.0f;
        [Tunable]
        [TunableComment("Minimum story progression actions in a day")]
        static int kActionsMin = 4;
        [Tunable]
        [TunableComment("Maximum story progression actions in a day")]
        static int kActionsMax = 10;
        /// <summary>
        /// Used in TryOneAction: with a top score of 10 and a factor of 0.2, any candidate scoring
        /// under 2 gets weight 0 and cannot be picked.
        /// </summary>
        [Tunable]
        [TunableComment("If the score of an action is < max score times this amount, we will drop it")]
        static float kDropActionsXPercentOfMaxScore = .2f;
	/// <summary>
	/// DoTravelActions stops once the demographic total error is at or below this value, or after
	/// kTravellingMaxActions attempts, whichever comes first.
	/// </summary>
	[Tunable]
	[TunableComment("Target error level to stop story progression on travelling")]
	static float kTravellingTargetError = 3;
	[Tunable]
	[TunableComment("Max actions to do during travelling fixup")]
	static int kTravellingMaxActions = 100;

        /// <summary>
        /// This is the one live instance. Most static entry points check it for null, so they do
        /// nothing or return null before StaticInitialize and after StaticShutdown.
        /// </summary>
        static StoryProgressionService sService = null;

        DemographicTuningTable mDemographicTuning;
        Demographics mDemographics;
        AlarmHandle mStoryProgressionAlarm;
        /// <summary>
        /// Maps each action key to the factory that builds it; RegisterFactories fills it and
        /// CreateActionInternal reads it.
        /// </summary>
        Dictionary<string, StoryActionFactory> mActionFactories;
        /// <summary>
        /// Disabled sets no alarm and freezes cooldown recovery. Enabled runs once a day at normal
        /// cooldown speed. Accelerated runs every game minute, with cooldowns sped up by
        /// kFastDelayMultiplier.
        /// </summary>
        public enum Mode
        {
            Disabled,
            Enabled,
            Accelerated
        };
        Mode mMode = Mode.Disabled;

        /// <summary>
        /// This is zero while the service is disabled, which stops UpdateMultiplier from recovering
        /// any category.
        /// </summary>
        float mDelayMultiplier;

        /// <summary>
        /// Both arrays are indexed by category number. The first holds an attenuation factor from 0
        /// (just used) to 1 (fully recovered) that is applied to action scores; the second holds
        /// the elapsed-day time at which that category last executed an action.
        /// </summary>
        float[] mCategoryMultiplier = null;
        float[] mCategoryLastUpdateTime = null;
        /// <summary>
        /// Holds the guid of the running StoryProgressionTask, or InvalidObjectGuid when none is
        /// running; OnTimer uses it to avoid starting a second task.
        /// </summary>
        ObjectGuid mCurrentTask;

        /// <summary>
        /// sService is assigned before Initialize because Initialize calls the static SetMode,
        /// which would do nothing while sService is null.
        /// </summary>
        public static void StaticInitialize()
        {
            sService = new StoryProgressionService();
            sService.Initialize();
        }
        /// <summary>
        /// Shutdown runs while sService is still set. Clearing sService afterwards also keeps a
        /// finishing task from rescheduling in OnStoryProgressionTaskComplete.
        /// </summary>
        public static void StaticShutdown()
        {
            sService.Shutdown();
            sService = null;
        }

        /// <summary>
        /// Returns null when the service is not running, or when the key lacks either tuning or a
        /// factory.
        /// </summary>
        public static StoryAction CreateAction(StoryActionCreationParams actionParams)    // returns null if !valid
        {
            if (sService != null)
            {
                return sService.CreateActionInternal(actionParams);
            }
            return null;
        }

        public static DemographicTuning GetTuning(string key)
        {
            return (sService != null) ? sService.GetTuningInternal(key) : null;
        }

        public static void SetMode(Mode mode)
        {
            if (sService != null)
            {
                sService.SetModeInternal(mode);
            }
        }

        public static bool AllowMoreStoryProgressionMoveIns()
        {
            return sService.mDemographics.AllowMoreStoryProgressionMoveIns();
        }

	public static void FixUpAfterTravel(float yearsGone, List<SimDescription> dyingSims)
	{
	    if (sService != null)
		sService.DoTravelActions(yearsGone, dyingSims);
	}

        private void Initialize()
        {
            mDemographicTuning = new DemographicTuningTable();
            mDemographics = new Demographics(mDemographicTuning);

            mActionFactories = new Dictionary<string, StoryActionFactory>();
            RegisterFactories();

            // The arrays are sized by the largest category key, so keys 0, 2 and 5 give length 6
            // and the unused slots stay zero. With no categories, maxKey stays -1 and both arrays
            // are empty.
            int maxKey = -1;
            foreach (int category in mDemographicTuning.CategoryTuning.Keys) {
                if (category > maxKey) {
                    maxKey = category;
                }
            }

            mCategoryMultiplier = new float[maxKey + 1];
            mCategoryLastUpdateTime = new float[maxKey + 1];

            // The service is enabled only when the player option is nonzero, the command line has
            // no disablestoryprogression switch and the game is not in edit-in-game mode.
            // Otherwise the mode stays Disabled and no alarm is set.
            uint setting = 0;
            OptionsModel.GetOptionSetting("EnableStoryProgression", out setting);
            if ((setting != 0) &&
                (CommandLine.FindSwitch("disablestoryprogression") == null) &&
                !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                SetMode(Mode.Enabled);
            }
        }

	/// <summary>
	/// Cancels the alarm and any running task, then drops the tuning, demographics, factories and
	/// cooldown arrays.
	/// </summary>
	private void Shutdown()
	{
	    AlarmManager.Global.RemoveAlarm(mStoryProgressionAlarm);
	    mStoryProgressionAlarm = AlarmHandle.kInvalidHandle;
	    if (mCurrentTask != ObjectGuid.InvalidObjectGuid)
	    {
		Simulator.DestroyObject(mCurrentTask);
		mCurrentTask = ObjectGuid.InvalidObjectGuid;
	    }
	    mDemographicTuning = null;
	    mDemographics = null;
	    mActionFactories = null;
	    mCategoryMultiplier = null;
	    mCategoryLastUpdateTime = null;
	}
	
        /// <summary>
        /// Scans every loaded assembly that carries the Tunable attribute at assembly level and
        /// skips any whose types cannot be loaded. It instantiates each StoryActionFactory subclass
        /// that has a public parameterless constructor; types without one are passed over.
        /// </summary>
        private void RegisterFactories()
        {
            Type factoryType = typeof(StoryActionFactory);
            Type[] parameterTypes = new Type[0] { };
            object[] parameterValues = new object[0] { };
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly assembly in assemblies) {
                object[] attributes = assembly.GetCustomAttributes(typeof(Sims3.SimIFace.TunableAttribute), true);
                if ((attributes != null) && (attributes.Length > 0)) {
                    Type[] types = null;
                    try {
                        types = assembly.GetTypes();
                    }
                    catch (Exception) {
                        continue;
                    }
                    foreach (Type type in types) {
                        if (Reflection.IsTypeAssignableFrom(factoryType, type) && (type != factoryType)) {
                            ConstructorInfo info = type.GetConstructor(parameterTypes);
                            if (info != null) {
                                StoryActionFactory factory = (StoryActionFactory)info.Invoke(parameterValues);
                                if (factory != null) {
                                    RegisterFactory(factory);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Factories whose ShouldRegister is false are dropped. Each action key must be unique
        /// across all factories, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private void RegisterFactory(StoryActionFactory factory)
        {
            if (!factory.ShouldRegister)
            {
                return;
            }

            // Register the factory on all its keys.
            string[] factoryKeys = factory.GetActionKeys();
            foreach (string factoryKey in factoryKeys) {
                mActionFactories.Add(factoryKey, factory);
            }
        }

        /// <summary>
        /// Always removes the pending alarm first, so at most one exists. Disabled then leaves
        /// none, while the other modes add a fresh one.
        /// </summary>
        private void Schedule()
        {
            if (mStoryProgressionAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mStoryProgressionAlarm);
                mStoryProgressionAlarm = AlarmHandle.kInvalidHandle;
            }
            switch (mMode)
            {
                case Mode.Enabled:
                    ScheduleInfrequent();
                    break;
                case Mode.Accelerated:
                    ScheduleFrequent();
                    break;
            }
        }

        /// <summary>
        /// Waits the hours reported by SimClock.HoursUntil(1) and pushes anything under an hour a
        /// day later: 0.5 becomes 24.5, while 5 stays 5.
        /// </summary>
        private void ScheduleInfrequent()
        {
            float hours = SimClock.HoursUntil(1);
            if (hours < 1)
                hours += 24;

            // The next alarm is added by Schedule again when the task started from OnTimer
            // completes.
            mStoryProgressionAlarm = AlarmManager.Global.AddAlarm(hours, TimeUnit.Hours, OnTimer, "StoryProgressionService", AlarmType.NeverPersisted, null);
        }

        private void ScheduleFrequent()
        {
            mStoryProgressionAlarm = AlarmManager.Global.AddAlarm(1, TimeUnit.Minutes, OnTimer, "StoryProgressionService", AlarmType.NeverPersisted, null);
        }

	
	/// <summary>
	/// Runs synchronously. Offspring generation sees the dying Sims before they are killed of old
	/// age. Then TryOneAction is called with cooldowns, attenuation and validity checks skipped,
	/// until it reports an error at or below kTravellingTargetError or kTravellingMaxActions calls
	/// have been made.
	/// </summary>
	public void DoTravelActions(float yearsGone, List<SimDescription> dyingSims)
	{
	    GenerateOffspring.PossiblyGenerateOffspring(dyingSims, yearsGone);
		foreach (SimDescription sim in dyingSims) {
			KillSim.KillSimExecute(sim, SimDescription.DeathType.OldAge);
		}
	    // Starting at float.MaxValue ensures the first test passes. Each step's work happens in
	    // the loop's iterator, which stores the error returned by TryOneAction, so the body is
	    // empty.
	    float currentError = float.MaxValue;
	    for(int n = 0;
		(currentError > kTravellingTargetError) && (n < kTravellingMaxActions);
		currentError = TryOneAction(true), n++)
		; // empty loop intended
	}

        /// <summary>
        /// Runs on the simulator task and performs a random count of actions between kActionsMin
        /// and kActionsMax.
        /// </summary>
        private void DoOneDayOfActions()
        {
	    int numActions = RandomUtil.GetInt(kActionsMin, kActionsMax);
		
            for(int i = 0; i < numActions; i++)
            {
                TryOneAction(false);

                // Have to yield control between executing each action since actions
                // will block waiting for Correct Stuff To Happen, and we'd hang the
                // game if we didn't yield between them.
                Simulator.Sleep(0);
            }
        }

        /// <summary>
        /// Generates, scores and prunes candidate actions, picks one by weighted random choice, and
        /// executes it if it has a positive weight and is still valid. It returns the demographic
        /// total error; in travel mode after an execution, it returns the error recomputed for the
        /// executed action instead. Travel mode also returns early once the error is already at
        /// target, and it never yields.
        /// </summary>
        private float TryOneAction(bool ignoreAllCooldownsAndAttenuation)
        {
            UpdateMultiplier();

            // We have no guarantee that we're running the actions at the
            // end of a day (or even once every night as we'd like), so we
            // need to validate our demographics before generating actions.
            mDemographics.Collect();

	    // Early exit for travel: no action is generated once the target has been reached.
	    if (ignoreAllCooldownsAndAttenuation)
	    {
		if (mDemographics.TotalError <= kTravellingTargetError)
		    return mDemographics.TotalError; // we're done
	    }
		
            // Generate a set of possible actions.
            List<StoryAction> actions = mDemographics.GenerateActions(ignoreAllCooldownsAndAttenuation);
            if (actions.Count > 0)
            {
                // Score them all.
                float[] actionWeights = new float[actions.Count];
                // actionWeights stays parallel to actions through n, which advances for every
                // action; skipped or non-positive scores keep the default weight of 0.
                int n = 0;
                foreach (StoryAction action in actions)
                {
                    // Normal runs yield to the simulator for each candidate, as DoOneDayOfActions
                    // does between actions; travel mode never yields.
                    if(!ignoreAllCooldownsAndAttenuation)
                        Simulator.Sleep(0);

                    if (ignoreAllCooldownsAndAttenuation || action.IsValid())
                    {
                        float multiplier = 1.0f;
                        int category = action.Tuning.Category;
                        // A category outside the array, or any category in travel mode, scores
                        // with multiplier 1. A category at 0.5 passes 0.5 to ScoreAction, and one
                        // just used passes 0.
                        if ((category >= 0) && (category < mCategoryMultiplier.Length)
                            && !ignoreAllCooldownsAndAttenuation)
                        {
                            multiplier = mCategoryMultiplier[category];
                        }

                        float score = mDemographics.ScoreAction(action, multiplier);
                        if (score > 0)
                        {
                            actionWeights[n] = score;
                        }
                    }
                    n++;
                }
                if(!ignoreAllCooldownsAndAttenuation)
                    Simulator.Sleep(0);


                // Find the max score
                float maxScore = 0;
                n = 0;
                foreach (StoryAction action in actions)
                {
                    // Validity is checked again because the loop above yielded, so an action may
                    // have become invalid since it was scored.
                    if (!ignoreAllCooldownsAndAttenuation && !action.IsValid())
                    {
                        actionWeights[n] = 0;
                    }
                    else if (actionWeights[n] > maxScore)
                    {
                        maxScore = actionWeights[n];
                    }
                    n++;
                }

                // Clear the weight of any action that is not within kDropActionsXPercentOfMaxScore
                // of the max weight.
                for (n = 0; n < actionWeights.Length; n++)
                {
                    // Example: weights 10, 3 and 1 with the 0.2 factor give a cut-off of 2,
                    // leaving 10, 3 and 0. When every weight is 0, maxScore is 0 and nothing is
                    // cleared.
                    if (actionWeights[n] < (maxScore * kDropActionsXPercentOfMaxScore))
                    {
                        actionWeights[n] = 0;
                    }
                }

                // Give us a random index taking into account the scores.
                int actionIndex = RandomUtil.GetWeightedIndex(actionWeights);

                // Execute it.
                StoryAction sa = actions[actionIndex];
                // A weight of 0 (for example, when nothing scored positive) or an action that is
                // invalid by now means nothing is executed.
                float score2 = actionWeights[actionIndex];
                if ((score2 > 0) && sa.IsValid())
                {
                    sa.Execute();

                    // Update the category timestamp and attenuation.
                    int category = sa.Tuning.Category;
                    DemographicTuningTable.DelayTuning delayTuning;
                    // Only categories inside the array whose delay tuning has Max above 0 get a
                    // cooldown: the timestamp is set and the multiplier drops to 0, to recover
                    // later in UpdateMultiplier.
                    if (category >= 0
                        && category < mCategoryMultiplier.Length
                        && mDemographicTuning.CategoryTuning.TryGetValue(category, out delayTuning)
                        && delayTuning.Max > 0)
                    {
                        mCategoryLastUpdateTime[category] = SimClock.ElapsedTime(TimeUnit.Days);
                        mCategoryMultiplier[category] = 0;
                    }

		    if (ignoreAllCooldownsAndAttenuation)
			return mDemographics.CalculateNewError(sa);
                }
            }
	    return mDemographics.TotalError;
        }

        /// <summary>
        /// The handle is cleared since this alarm has fired; the next one is added by Schedule when
        /// the task completes.
        /// </summary>
        private void OnTimer()
        {
            mStoryProgressionAlarm = AlarmHandle.kInvalidHandle;

            // We might have a task from the last time the timer went off (and then
            // we got disabled -- from a reset or load that occurred in the middle of
            // running the task).  If so, the task will terminate itself shortly.
            if (mCurrentTask == ObjectGuid.InvalidObjectGuid) {
                mCurrentTask = Simulator.AddObject(new StoryProgressionTask(this));
            }
        }

        /// <summary>
        /// Recovers each category's attenuation linearly between its delay Min and Max, measured as
        /// days since its last action times mDelayMultiplier. Example: Min 1, Max 3 and two days at
        /// multiplier 1 give (2-1)/(3-1) = 0.5; in Accelerated mode the same two days count as 120
        /// and give 1. Only categories below 1 that have delay tuning are recomputed, and nothing
        /// changes while the multiplier is 0.
        /// </summary>
        private void UpdateMultiplier()
        {
            if (mDelayMultiplier > 0)
            {
                float elapsed = SimClock.ElapsedTime(TimeUnit.Days);
                for (int n = 0; n < mCategoryMultiplier.Length; n++)
                {
                    DemographicTuningTable.DelayTuning delayTuning;
                    if ((mCategoryMultiplier[n] < 1) && mDemographicTuning.CategoryTuning.TryGetValue(n, out delayTuning))
                    {
                        float timeSince = (elapsed - mCategoryLastUpdateTime[n]) * mDelayMultiplier;
                        if (timeSince < delayTuning.Min)
                        {
                            mCategoryMultiplier[n] = 0;
                        }
                        else if (timeSince < delayTuning.Max)
                        {
                            mCategoryMultiplier[n] = (timeSince - delayTuning.Min) * (1 / (delayTuning.Max - delayTuning.Min));
                        }
                        else
                        {
                            mCategoryMultiplier[n] = 1;
                        }
                        if (mCategoryMultiplier[n] > 1) {
                            mCategoryMultiplier[n] = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both the tuning table and the factory table must contain the key; the factory receives
        /// the params and the matching tuning.
        /// </summary>
        private StoryAction CreateActionInternal(StoryActionCreationParams actionParams)
        {
            ActionTuning tuning;
            StoryActionFactory actionFactory;
            if (((mDemographicTuning.ActionTuning.TryGetValue(actionParams.ActionKey, out tuning)
                  && (mActionFactories.TryGetValue(actionParams.ActionKey, out actionFactory))
                  )))
            {
                return actionFactory.CreateAction(actionParams, tuning);
            }
   	    return null;
        }

        private DemographicTuning GetTuningInternal(string key)
        {
            DemographicTuning tuning;
            if (mDemographicTuning.TuningData.TryGetValue(key, out tuning)) {
                return tuning;
            }
            return null;
        }

        private void SetDelayMultiplier(float delayMultiplier)
        {
            if (delayMultiplier != mDelayMultiplier)
            {
                mDelayMultiplier = delayMultiplier;
            }
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. Otherwise it sets the delay multiplier, stores
        /// the mode and calls Schedule, which replaces or removes the pending alarm.
        /// </summary>
        private void SetModeInternal(Mode mode)
        {
            if (mode != mMode)
            {
                switch (mode)
                {
                    case Mode.Disabled:
                        SetDelayMultiplier(0);
                        break;
                    case Mode.Enabled:
                        SetDelayMultiplier(kDefaultDelayMultiplier);
                        break;
                    case Mode.Accelerated:
                        SetDelayMultiplier(kFastDelayMultiplier);
                        break;
                }
                mMode = mode;
                Schedule();
            }
        }

        /// <summary>
        /// Runs DoOneDayOfActions as a simulator object, so the batch can yield with
        /// Simulator.Sleep.
        /// </summary>
        private class StoryProgressionTask : Task 
        {
            StoryProgressionService mService;

            public StoryProgressionTask(StoryProgressionService service)
            {
                mService = service;
            }

            /// <summary>
            /// A ResetException ends the batch without further handling; in every case the service
            /// is told the task finished and the task destroys itself.
            /// </summary>
            public override void Simulate()
            {
                try
                {
                    mService.DoOneDayOfActions();
                }
                catch (ResetException)
                {
                }
                finally
                {
                    if (mService != null)
                    {
                        mService.OnStoryProgressionTaskComplete();
                    }

                    Simulator.DestroyObject(ObjectId);
                }
            }
        }

        /// <summary>
        /// Pairs an action with its score. The typed CompareTo negates the comparison, so sorting a
        /// List of records with the default comparer puts the highest score first; in the untyped
        /// overload, a non-record compares as equal.
        /// </summary>
        private class StoryActionRecord : IComparable, IComparable<StoryActionRecord>
        {
            public readonly StoryAction Action;
            public readonly float Score;

            public StoryActionRecord(StoryAction action, float score)
            {
                Action = action;
                Score = score;
            }

            public int CompareTo(object obj)
            {
                StoryActionRecord other = obj as StoryActionRecord;
                if (other == null)
                {
                    return 0;
                }
                return Score.CompareTo(other.Score);
            }

            public int CompareTo(StoryActionRecord other)
            {
                return -Score.CompareTo(other.Score);
            }
        }

        /// <summary>
        /// Clears mCurrentTask and re-arms the alarm for the current mode; after StaticShutdown has
        /// cleared sService, it does neither.
        /// </summary>
        private void OnStoryProgressionTaskComplete()
        {
            if (sService != null)
            {
                mCurrentTask = ObjectGuid.InvalidObjectGuid;
                Schedule();
            }
        }
        #endregion

        #region Factory handling
        public static StoryActionCreationParams kInvalidCreationParams = new StoryActionCreationParams("");
        /// <summary>
        /// These are the parameters handed to a factory. The single-key constructor sets
        /// ForcedBucketNumber to -1 and leaves no triggering demographic, while the second
        /// constructor copies both from existing params under a new key.
        /// </summary>
        public struct StoryActionCreationParams
        {
            public StoryActionCreationParams(string actionKey)
            {
                ActionKey = actionKey;
                ForcedBucketNumber = -1;
                TriggeringDemographic = null;
            }

            public StoryActionCreationParams(string actionKey, StoryActionCreationParams actionParams)
            {
                ActionKey = actionKey;
                ForcedBucketNumber = actionParams.ForcedBucketNumber;
                TriggeringDemographic = actionParams.TriggeringDemographic;
            }

            public string ActionKey;
            public int ForcedBucketNumber;
            public Demographics.Demographic TriggeringDemographic;
        }
        #endregion

        /// <summary>
        /// Calls to this method only take effect when EA_DEBUG or EA_DEBUGRELEASE is defined. It
        /// counts human Sims per single age flag, keeping only enum values whose bits all lie
        /// within AgeMask (other than AgeMask itself), and builds a comma-separated string of the
        /// counts in dictionary order. Sims whose age is not a key are not counted.
        /// </summary>
        [Conditional("EA_DEBUG")]
        [Conditional("EA_DEBUGRELEASE")]
        private void LogAgeDistribution()
        {
            PairedListDictionary<CASAgeGenderFlags, int> dict = new PairedListDictionary<CASAgeGenderFlags, int>();
            foreach (CASAgeGenderFlags age in Enum.GetValues(typeof(CASAgeGenderFlags))) {
                if ((((uint)age & (uint)CASAgeGenderFlags.AgeMask) == (uint)age) &&
                    (age != CASAgeGenderFlags.AgeMask)) {

                    dict.Add(new KeyValuePair<CASAgeGenderFlags, int>(age, 0));
                }
            }
            foreach (SimDescription sim in Household.EveryHumanSimDescription()) {
                CASAgeGenderFlags age = sim.Age;
                if (dict.ContainsKey(age))
                {
                    // For some reason, we can't seem to call ++ or += on indexed dictionary entries. So we do it "the hard way."
                    int val = dict[age];
                    val++;
                    dict[age] = val;
                }
            }

            string output = "";
            foreach (KeyValuePair<CASAgeGenderFlags, int> kvp in dict) {
                output += kvp.Value.ToString() + ",";
            }
        }
    }
}
