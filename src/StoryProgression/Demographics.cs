/*
 * Measures the town as a set of demographics and scores story-progression actions by how much each
 * would lower the total error against tuned targets. The Demographics constructor builds the
 * demographic objects, attaches each one to its tuning entry and drops any that lack one, then
 * sorts the rest into lists by the kind of input they need. Collect clears every demographic,
 * feeds it all lots, then each non-special household and its sims, and sums the resulting errors
 * into TotalError. GenerateActions draws high-error demographics and asks them for candidate
 * actions. ScoreAction clones every demographic, lets the action apply its effect to the clones
 * and compares the new error sum with TotalError, so Collect must run before any scoring.
 */
using Sims3;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.StoryProgression
{
    /// <summary>
    /// Owns the master demographic list and four views of it filtered by interest. The views hold
    /// the same instances, not copies, so Clear and Collect reach each demographic once through
    /// mDemographics however many views also list it.
    /// </summary>
    public class Demographics
    {
        /// <summary>
        /// Passed together with kTemperatureScale to RandomUtil.ExponentiateWeights in
        /// GetBadDemographic, which reshapes the multiplied errors before a weighted random pick.
        /// </summary>
        [TunableAttribute, TunableComment("Range: [1, 100] Higher values increase the randomness when choosing which demographic to improve")]
        static float kDemographicChoiceTemperature = 10.0f;

        /// <summary>
        /// Divides the scaled score inside Math.Exp in ScoreAction. With the defaults the exponent
        /// is score * 60 / 10, so a raw score of 0.1 becomes exp(0.6) - 1, about 0.82.
        /// </summary>
        [TunableAttribute, TunableComment("Range: [1, 100] Higher values increase the randomness when choosing which action to perform")]
        static float kActionScoreTemperature = 10.0f;
        /// <summary>
        /// Iteration count of the outer loop in GenerateActions. A draw can land on the same
        /// demographic again, with less weight only if attenuation is on.
        /// </summary>
        [TunableComment("Range: [1, Infinity] The number of times we select a demographic to improve"), TunableAttribute]
        static int kNumDemographicDraws = 10;
        /// <summary>
        /// Inner loop count in GenerateActions. Null or invalid actions are skipped, not retried,
        /// so a draw may add fewer actions than this.
        /// </summary>
        [TunableAttribute, TunableComment("Range: [1, Infinity] The number of actions we consider per demographic")]
        static int kNumActionsPerDemographic = 5;
        /// <summary>
        /// Applied in GetBadDemographic to the chosen demographic's entry in the per-call
        /// multiplier array. With 0.5, a demographic picked twice in one call weighs its error at
        /// 0.25 on the next draw.
        /// </summary>
        [TunableComment("Range: [0, 1] A multiplier applied to the error of a demographic each time it is selected, to encourage attempting to solve multiple demographics"), TunableAttribute]
        static float kSelectedDemographicAttenuation = 0.5f;

        /// <summary>
        /// Elements 0 and 1 are passed as the two arguments of
        /// RandomUtil.RandomFloatGaussianDistribution in ScoreAction. The sampled value is
        /// subtracted from every raw score, so an action must lower the total error by more than
        /// this friction before it can score above zero.
        /// </summary>
        [TunableAttribute, TunableComment("Range: [0, 1] <Min,Max> range of the friction that an action must overcome to be considered")]
        static float[] kActionsScoreFriction = new float[] { 0.005f, 0.005f };

        /// <summary>
        /// Fixed scale shared by the demographic draw and the action score. It multiplies into the
        /// exponent in ScoreAction and is passed to ExponentiateWeights in GetBadDemographic, so
        /// changing it alters both selections at once.
        /// </summary>
        private const float kTemperatureScale = 60.0f;

        [TunableAttribute, TunableComment("Range: [0, 1] Bias to apply to tuned demographic values")]
        public static float kDemographicValueBias = 0.0f;

        /// <summary>
        /// Read by HistogramDemographic.GetActionItem. With the default 0.20, about one call in
        /// five skips the error-curve analysis and lets a coin flip choose increase or decrease
        /// actions.
        /// </summary>
        [TunableAttribute, TunableComment("Chance of simply choosing a random action for a histogram demographic rather then trying to calculate the optimal direction")]
        public static float kChanceOfRandomHistogramAction = 0.20f;

        /// <summary>
        /// Lets code that holds a plain Demographic reset party-related state through a type check,
        /// without knowing the concrete class. TimeSinceParty implements it by setting its value
        /// back to zero.
        /// </summary>
        public interface IPartyDemographic
        {
            void ActionWouldThrowParty();
        }

        /// <summary>
        /// Master list in construction order. A demographic's position here is also its index in
        /// the multiplier array of GetBadDemographic, and CalculateNewError clones the list in this
        /// same order.
        /// </summary>
        List<Demographic> mDemographics;
        /// <summary>
        /// The four lists below are filled in the constructor from each demographic's InterestSet
        /// bits. A demographic that declares several bits sits in several lists as the same object.
        /// </summary>
        List<Demographic> mSimDemographics;
        List<Demographic> mHouseholdDemographics;
        List<Demographic> mLotDemographics;
        List<Demographic> mRelationshipDemographics;
        /// <summary>
        /// Direct reference to the LotDensity instance that is also added to mDemographics, so
        /// AllowMoreStoryProgressionMoveIns can reach it without searching the list. The field is
        /// assigned before tuning is attached and is not cleared if the instance is later removed
        /// from the list.
        /// </summary>
        LotDensity mLotDensity;

        /// <summary>
        /// Sum of each demographic's Error after the last Collect. ScoreAction measures an action's
        /// benefit as the drop from this value, so scores use whatever state the most recent
        /// Collect left.
        /// </summary>
        public float TotalError = 0;

        /// <summary>
        /// Returns the live list itself through the ICollection interface, so callers see later
        /// changes to it.
        /// </summary>
        public ICollection<Demographic> DemographicList { get { return mDemographics; } }

        #region Demographic Classes

        /// <summary>
        /// Base class for one measured statistic. During Collect a demographic receives Clear, then
        /// Add calls, then CustomCollect and Complete, after which Error is read. During scoring a
        /// Clone receives StartChangeCollection, then the Add, Remove and Modify calls made by the
        /// action, then EndChangeCollectionError.
        /// </summary>
        public abstract class Demographic
        {
            /// <summary>
            /// Set by AttachTuning from the entry keyed by TuningKey; clones share the same tuning
            /// object. Error and GetActionItem in the subclasses read it, so tuning must be
            /// attached before either is used.
            /// </summary>
            protected DemographicTuning mTuning;

            /// <summary>
            /// Flag values, so one demographic can ask for several kinds of input. The constructor
            /// tests each bit on its own with &amp; and adds the demographic to every matching
            /// list.
            /// </summary>
            [Flags]
            public enum Interest : int  // This enum determines of which Object or Group types a Demographic takes care of
            {
                /// <summary>
                /// TimeSinceParty declares None and gets its data only through CustomCollect, so it
                /// is in no interest list.
                /// </summary>
                None = 0,
                SimDescription = 1 << 0,
                Lot = 1 << 1,
                Household = 1 << 2,
                Relationship = 1 << 3,
            }

            /// <summary>
            /// Resets the counters before a fresh Collect; Demographics.Clear calls it on every
            /// listed demographic.
            /// </summary>
            public abstract void Clear();
            /// <summary>
            /// Decides which interest lists the constructor puts this demographic in, and therefore
            /// which Add overloads Collect calls on it.
            /// </summary>
            public abstract Demographics.Demographic.Interest InterestSet { get; }
            /// <summary>
            /// Key looked up in DemographicTuningTable.TuningData. A key missing from the table
            /// makes AttachTuning fail, and the constructor then drops the demographic.
            /// </summary>
            public abstract string TuningKey { get; }
            /// <summary>
            /// Distance from the tuned target as computed by the tuning. It is summed into
            /// TotalError and, multiplied by a per-call factor, used as the selection weight in
            /// GetBadDemographic.
            /// </summary>
            public abstract float Error { get; }
            /// <summary>
            /// Proposes one story action meant to move the value toward the target. It can return
            /// null when the chosen list of increase or decrease actions is missing or empty.
            /// </summary>
            public abstract StoryAction GetActionItem();
            /// <summary>
            /// Must copy every counter, so CalculateNewError can change the copy without changing
            /// the live demographic.
            /// </summary>
            public abstract Demographic Clone();

            // These change update methods are used to temporarily alter the demographic
            public abstract void StartChangeCollection();
            public abstract float EndChangeCollectionError(); // Finish the collection and return the error of the collected demographic
            public virtual void Complete() { } // called after each Collect to convert temporary values to final values for Error calculation

            // These methods are used to actually add to items to the demographic.
            public virtual void Add(Lot lot) { }

            public virtual void Add(Household household) { }

            /// <summary>
            /// The spec overloads describe households and sims an action would create, so a clone
            /// can be updated before anything exists in the world.
            /// </summary>
            public virtual void Add(SimUtils.HouseholdCreationSpec household) { }

            public virtual void Remove(Household household) { }

            /// <summary>
            /// The default treats a change as removing the old household and adding the new spec.
            /// Subclasses whose statistic cannot change this way override it.
            /// </summary>
            public virtual void Modify(Household oldHousehold, SimUtils.HouseholdCreationSpec newHousehold)
            {
                Remove(oldHousehold);
                Add(newHousehold);
            }

            /// <summary>
            /// Called by Collect for every non-ghost sim of a non-special household, or only for
            /// humans when IgnorePets is true.
            /// </summary>
            public virtual void Add(SimDescription sim) { }

            public virtual void Add(SimUtils.SimCreationSpec sim) { }

            /// <summary>
            /// Used by actions on clones to take a sim out of the statistic; the default ignores
            /// it.
            /// </summary>
            public virtual void Remove(SimDescription sim) { }

            /// <summary>
            /// The default removes the old sim and adds the new spec. GenderBalance, the friend,
            /// best-friend and enemy counts and HighestRomance override it to do nothing, and
            /// CelebrityLevel filters it first.
            /// </summary>
            public virtual void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
                Remove(oldSim);
                Add(newSim);
            }

            public virtual void Modify(SimUtils.RelationshipSpec oldLtr, SimUtils.RelationshipSpec newLtr, SimDescription simA, SimDescription simB) 
            { // nothing done, default
            }

            public virtual void Add(SimUtils.RelationshipSpec ltr, SimDescription simA, SimDescription simB) 
            { // nothing done, default
            }

            /// <summary>
            /// Hook run once per Collect after all lots, households and sims have been added and
            /// before Complete. It serves demographics whose data does not arrive through the Add
            /// calls.
            /// </summary>
            public virtual void CustomCollect() { }

            /// <summary>
            /// Returns the histogram bucket an existing household falls in. It returns -1 when the
            /// demographic is not a histogram or the value lies outside every bucket.
            /// </summary>
            public virtual int BucketOf(Household household) { return -1; }

            public virtual int BucketOf(SimDescription simDesc) { return -1; }

            /// <summary>
            /// GenerateActions skips a drawn demographic when this returns false. Its error still
            /// counts in TotalError and in the draw weights.
            /// </summary>
            public virtual bool IsEnabledInOptions() { return true; }

            /// <summary>
            /// TryGetValue leaves mTuning null when the key is missing. The constructor uses the
            /// return value to decide which demographics to remove.
            /// </summary>
            public virtual bool AttachTuning(DemographicTuningTable tuningTable)
            {
                return tuningTable.TuningData.TryGetValue(TuningKey, out mTuning);
            }
            protected Demographic() { }
            /// <summary>
            /// Copies only the shared tuning reference; each subclass copy constructor copies its
            /// own counters.
            /// </summary>
            protected Demographic(Demographic other)
            {
                mTuning = other.mTuning;
            }

            /// <summary>
            /// Collect skips non-human sims for demographics that return true. The pet and horse
            /// demographics return false, and both take their counts from households rather than
            /// from sim Add calls.
            /// </summary>
            public virtual bool IgnorePets
            {
                get { return true; }
            }
        }

        /// <summary>
        /// A demographic reduced to one number. The tuning maps Value to Error, and the slope there
        /// picks the direction of the next action.
        /// </summary>
        private abstract class SingleValuedDemographic : Demographic
        {
            protected SingleValuedDemographic() { }
            protected SingleValuedDemographic(SingleValuedDemographic other)
                : base(other)
            { }

            /// <summary>
            /// Each subclass computes it from its own counters. The ratio subclasses return 0 when
            /// their denominator is zero.
            /// </summary>
            public abstract float Value { get; }

            /// <summary>
            /// Evaluates the tuning at the current value, so Error follows any change made to the
            /// counters by Add or Remove.
            /// </summary>
            public override float Error { get { return mTuning.Evaluate(Value); } }

            /// <summary>
            /// Picks a direction from the sign of the tuning slope at the current value, then draws
            /// one action name from that direction's list.
            /// </summary>
            public override StoryAction GetActionItem()
            {
                // A negative slope selects DecreaseActions and a positive one IncreaseActions. A
                // slope of exactly zero falls through to a coin flip, so a flat curve gives random
                // direction.
                float slope = mTuning.Slope(Value);

                List<string> actionList = null;
                if (slope < 0)
                {
                    actionList = mTuning.DecreaseActions;
                }
                else if (slope > 0)
                {
                    actionList = mTuning.IncreaseActions;
                }
                else if (RandomUtil.CoinFlip())
                {
                    actionList = mTuning.DecreaseActions;
                }
                else
                {
                    actionList = mTuning.IncreaseActions;
                }

                // A tuning entry may lack one direction's list. Then this draw proposes nothing,
                // and GenerateActions skips the null.
                if (actionList == null || actionList.Count == 0) { return null; }

                // One name is drawn uniformly from the list. No forced bucket or triggering
                // demographic is set, unlike the histogram path.
                StoryProgressionService.StoryActionCreationParams actionParams = new StoryProgressionService.StoryActionCreationParams(RandomUtil.GetRandomObjectFromList(actionList));

                return StoryProgressionService.CreateAction(actionParams);
            }

            public override string ToString()
            {
                return TuningKey + ": " + Value + " [Error: " + Error + "]";
            }

            /// <summary>
            /// Snapshot fields filled by StartChangeCollection on a clone; -1 marks only that no
            /// snapshot was taken yet.
            /// </summary>
            float mStartError = -1.0f;
            float mStartValue = -1.0f;

            /// <summary>
            /// Records the value and error before an action's simulated changes, so
            /// EndChangeCollectionError can tell which way the value moved.
            /// </summary>
            public override void StartChangeCollection()
            {
                mStartValue = Value;
                mStartError = Error;
            }

            /// <summary>
            /// Returns the clone's error after the simulated changes, adjusted when the value moved
            /// the right way but is still outside the curve's x range. CalculateNewError sums the
            /// results.
            /// </summary>
            public override float EndChangeCollectionError()
            {
                float error = Error;
                float value = Value;

                // Case of a falling value with no error gain while still above the last curve
                // point: the error is lowered by mScale times the drop. Example with mScale 1:
                // start 0.9, new 0.8, last point x 0.7 and error 0.3 return 1 * (0.8 - 0.9) + 0.3
                // = 0.2.
                if (value < mStartValue && error >= mStartError)
                {
                    if (mTuning.mDataCurve.Points[mTuning.mDataCurve.Points.Length - 1].x < value)
                    {
                        return (mTuning.mScale * (value - mStartValue) + error);
                    }
                }
                else if (value > mStartValue && error >= mStartError && mTuning.mDataCurve.Points[0].x > value)
                {
                    // Mirror case: a rising value with no error gain while still below the first
                    // curve point lowers the error by mScale times the rise.
                    return (mTuning.mScale * (mStartValue - value) + error);
                }
                return error;
            }

        }

        /// <summary>
        /// Counts items into tuned buckets, scaling each count by the bucket's width so the bucket
        /// heights form a density. Complete turns the counts into mCurve, and Error derives and
        /// caches mErrorCurve from it. GetActionItem then uses mErrorCurve to choose a bucket to
        /// push and a direction.
        /// </summary>
        private abstract class HistogramDemographic : Demographic
        {
            protected HistogramDemographic() { }
            protected HistogramDemographic(HistogramDemographic other)
                : base(other)
            {
                // The bucket array is shared, since Bucket fields are readonly. mValues is cloned
                // because the add and remove methods change it in place. The change-tracking lists
                // are not copied, and StartChangeCollection creates fresh ones on the clone.
                mBuckets = other.mBuckets;
                mValues = (float[])other.mValues.Clone();
                mWidth = other.mWidth;
                mTotalCount = other.mTotalCount;
                mScaledCount = other.mScaledCount;
                // The curves are shared references. This class only reassigns these fields and
                // never edits the curves they point to, so later changes on the clone leave the
                // source's curves in place.
                mCurve = other.mCurve;
                mErrorCurve = other.mErrorCurve;
                mArea = other.mArea;
            }

            /// <summary>
            /// Chooses a bucket with too few items from the error curve and pushes toward it;
            /// otherwise it picks a random direction.
            /// </summary>
            public override StoryAction GetActionItem()
            {
                // mErrorCurve is filled only by reading Error after Complete. Until then only the
                // random direction below is available.
                List<string> actionList = null;
                int index = -1;
                int forcedBucket = -1;

                // If we have an error curve, then attempt to use that
                if (mErrorCurve != null && !RandomUtil.RandomChance01(kChanceOfRandomHistogramAction))
                {
                    // Parallel lists: processedIndices holds distinct bucket numbers in the order
                    // their points appear on the error curve, and weights holds each one's
                    // positive weight for GetWeightedIndex.
                    List<int> processedIndices = new List<int>();
                    List<float> weights = new List<float>();
                    // Find all the indexes within the current buckets of the
                    for (int k = 0; k < mErrorCurve.Points.Length; k++)
                    {
                        // Only care about negative error points
                        if (mErrorCurve.Points[k].y >= 0)
                        {
                            continue;
                        }

                        // Maps the point's x to a bucket. Points outside every bucket return -1
                        // and are skipped, and when several points fall in one bucket only the
                        // first is used.
                        int bucketIndex = BucketIndex(mErrorCurve.Points[k].x);
                        // already processed this bucket?
                        if ((bucketIndex == -1) || processedIndices.Contains(bucketIndex))
                        {
                            continue;
                        }

                        // Weight buckets by how much error they represent
                        float weight = mTuning.GetBucketWeight(bucketIndex) * mErrorCurve.Points[k].y;
                        processedIndices.Add(bucketIndex);
                        // y is negative on this path, so negating the product gives a positive
                        // weight. A bucket weight of 2 and y of -0.3 give -0.6, stored as 0.6.
                        weights.Add(-weight);
                    }

                    if (processedIndices.Count > 0)
                    {
                        // index is a position in the list of processed buckets, not a bucket
                        // number. The bucket number at that position is passed on as ForcedBucketNumber.
                        index = RandomUtil.GetWeightedIndex(weights.ToArray());
                        forcedBucket = processedIndices[index];
                        // Position alone decides the direction at the ends: the first collected
                        // bucket gets increase actions and the last gets decrease actions. With
                        // only one collected bucket, position 0 matches first, so it gets increase
                        // actions.
                        if (index == 0)
                        {
                            // first index, means the value is below the minimum, we need more!
                            actionList = mTuning.IncreaseActions;
                        }
                        else if (index == processedIndices.Count - 1)
                        {
                            // last index, means the value is above the maximum, we need to correct!
                            actionList = mTuning.DecreaseActions;
                        }
                        else
                        {
                            if (mErrorCurve.Points[processedIndices[index - 1]].y < mErrorCurve.Points[processedIndices[index + 1]].y)
                            {
                                // lower-boundary has the higher error, decrease it
                                actionList = mTuning.DecreaseActions;
                            }
                            else
                            {
                                // upper boundary has the higher error, increase it
                                actionList = mTuning.IncreaseActions;
                            }
                        }
                    }
                }

                // Reached when there is no error curve, when the random branch was taken, or when
                // no negative error point fell inside a bucket.
                if (actionList == null)
                {
                    if (RandomUtil.CoinFlip())
                    {
                        actionList = mTuning.DecreaseActions;
                    }
                    else
                    {
                        actionList = mTuning.IncreaseActions;
                    }
                }

                if (actionList == null || actionList.Count == 0) { return null; }

                StoryProgressionService.StoryActionCreationParams actionParams;
                actionParams = new StoryProgressionService.StoryActionCreationParams(RandomUtil.GetRandomObjectFromList(actionList));

                // index stays -1 unless a bucket was chosen from the error curve, so the forced
                // bucket and triggering demographic are set only on that path.
                if (index != -1)
                {
                    actionParams.ForcedBucketNumber = forcedBucket;
                    actionParams.TriggeringDemographic = this;
                }

                return StoryProgressionService.CreateAction(actionParams);
            }

            /// <summary>
            /// Reads cached error first, then falls back to the step curve, then to zero.
            /// </summary>
            public override float Error
            {
                get
                {
                    // With a cached curve, evaluation is direct. Otherwise mCurve is scaled by 1 /
                    // area and the out argument stores the new error curve, so the first read
                    // after Complete caches it for later reads and for GetActionItem.
                    if (mErrorCurve != null)
                    {
                        // Using histogram
                        return mTuning.Evaluate(mErrorCurve);
                    }
                    else if (mCurve != null)
                    {
                        // A zero area means no items were counted. The scale is then 0, which
                        // avoids a division by zero.
                        float invArea = (mArea != 0) ? 1.0f / mArea : 0;
                        // Using original curve
                        return mTuning.Evaluate(mCurve, invArea, out mErrorCurve);
                    }
                    else
                    {
                        // No curve exists between Clear and Complete, so the error there is 0.
                        return 0;
                    }
                }
            }

            public override string ToString()
            {
                return TuningKey + " Mean: " + Mean + " [Error: " + Error + "]";
            }

            /// <summary>
            /// Builds one bucket per tuning point, reading x as min and y as max and passing x
            /// again as Mid, so Mean weighs each bucket by its lower edge. Example: the point (2,
            /// 4) gives bucket [2, 4) with width 2 and Mid 2. A missing key or a null bucket list
            /// returns false, and the demographic is dropped.
            /// </summary>
            public override bool AttachTuning(DemographicTuningTable tuningTable)
            {
                if (base.AttachTuning(tuningTable))
                {
                    Vector2[] v = mTuning.Buckets;
                    if (v != null)
                    {
                        Bucket[] buckets = new Bucket[v.Length];
                        for (int i = 0; i < v.Length; i++)
                        {
                            buckets[i] = new Bucket(v[i].x, v[i].y, v[i].x);
                        }

                        return SetBuckets(buckets);
                    }
                }
                return false;
            }

            /// <summary>
            /// Replaces the buckets, sums their widths and allocates fresh zero counts.
            /// BucketIndex's binary search needs the buckets sorted by Min and not overlapping.
            /// </summary>
            protected bool SetBuckets(Bucket[] buckets)
            {
                mBuckets = buckets;
                mWidth = 0;
                foreach (Bucket b in buckets)
                {
                    mWidth += b.Width;
                }
                mValues = new float[mBuckets.Length];
                mTotalCount = 0;
                return true;
            }

            public override void Clear()
            {
                // Zeroes the counts in place, keeping the array from SetBuckets, and drops both
                // curves so Error returns 0 until Complete runs.
                for (int i = 0; i < mValues.Length; i++)
                {
                    mValues[i] = 0;
                }
                mTotalCount = 0;
                mScaledCount = 0;
                mCurve = null;
                mErrorCurve = null;
                mArea = 0;
            }

            public override void Complete()
            {
                // Update the demographic so the original curve is computed. The error curve will
                // be null to indicate that it needs to be recomputed when requested.
                float weightedAverage = (mTotalCount > 0) ? 1.0f / mTotalCount : 0;
                // Each bucket becomes two points at its min and max with equal height, forming a
                // step curve. Height is the width-scaled count divided by the item total: buckets
                // [0,2) and [2,3) with 3 and 1 items hold 1.5 and 1, the total is 4, and the
                // heights are 0.375 and 0.25.
                Vector2[] cv = new Vector2[mValues.Length * 2];
                for (int i = 0; i < mValues.Length; i++)
                {
                    Bucket b = mBuckets[i];
                    float v = mValues[i] * weightedAverage;
                    cv[i * 2].x = b.Min;
                    cv[i * 2].y = v;
                    cv[i * 2 + 1].x = b.Max;
                    cv[i * 2 + 1].y = v;
                }
                mCurve = new DesireCurve(cv);
                mErrorCurve = null;
                // The area is inverted later in Error to scale the curve before it is evaluated.
                mArea = mCurve.RegionUnder();
            }

            /// <summary>
            /// Used only by ToString, for display.
            /// </summary>
            float Mean
            {
                get
                {
                    float m = 0;
                    // For each bucket, the total value is weighted by the width of the bucket (start and end can be different for buckets) and the mid-point of the bucket
                    for (int i = 0; i < mValues.Length; i++)
                    {
                        // mValues holds count / width, so multiplying by Width gives back the raw
                        // count before weighting by Mid. Three items in [2,4) with Mid 2 add 1.5 *
                        // 2 * 2 = 6 to the sum.
                        m += mValues[i] * mBuckets[i].Width * mBuckets[i].Mid;
                    }
                    if (mTotalCount > 0)
                    {
                        return m / mTotalCount;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Each counted item adds 1 / width to its bucket, so a width-2 bucket gains 0.5 per
            /// item.
            /// </summary>
            protected void AddItem(float value)
            {
                // The raw value is logged before bucketing. A value outside every bucket still
                // enters the averages in EndChangeCollectionError while leaving the counts
                // unchanged.
                if (mAddedItemValues != null) { mAddedItemValues.Add(value); }
                int bucketIndex = BucketIndex(value);
                if (bucketIndex < 0) { return; }
                Bucket bucket = mBuckets[bucketIndex];
                float scaledQuantity = 1.0f / bucket.Width;
                mTotalCount++;
                mValues[bucketIndex] += scaledQuantity;
                mScaledCount += scaledQuantity;
            }

            /// <summary>
            /// Subtracts only while the bucket and both totals still hold at least one item's
            /// share, so removing a value that was never added leaves the counts as they are. The
            /// value is logged either way.
            /// </summary>
            protected void RemoveItem(float value)
            {
                if (mRemovedItemValues != null) { mRemovedItemValues.Add(value); }
                int bucketIndex = BucketIndex(value);
                if (bucketIndex < 0) { return; }
                Bucket bucket = mBuckets[bucketIndex];
                float scaledQuantity = 1.0f / bucket.Width;
                if (mValues[bucketIndex] >= scaledQuantity && mScaledCount >= scaledQuantity && mTotalCount > 0)
                {
                    mTotalCount--;
                    mValues[bucketIndex] -= scaledQuantity;
                    mScaledCount -= scaledQuantity;
                }
            }

            /// <summary>
            /// Equivalent to calling AddItem quantity times in one step: 3 items in a width-2
            /// bucket add 1.5 to it and 3 to mTotalCount.
            /// </summary>
            protected void AddMultipleItems(float value, int quantity)
            {
                if (mAddedItemValues != null) { for (int i = 0; i < quantity; i++) { mAddedItemValues.Add(value); } }
                int bucketIndex = BucketIndex(value);
                if (bucketIndex < 0) { return; }
                Bucket bucket = mBuckets[bucketIndex];
                float scaledQuantity = ((float)quantity) / bucket.Width; // unitQuantity represents area under the curve
                mTotalCount += quantity;
                mValues[bucketIndex] += scaledQuantity;
                mScaledCount += scaledQuantity;
            }

            /// <summary>
            /// Removes all quantity items or none: if the bucket holds less than quantity / width,
            /// nothing changes.
            /// </summary>
            protected void RemoveMultipleItems(float value, int quantity)
            {
                if (mRemovedItemValues != null) { for (int i = 0; i < quantity; i++) { mRemovedItemValues.Add(value); } }
                int bucketIndex = BucketIndex(value);
                if (bucketIndex < 0) { return; }
                Bucket bucket = mBuckets[bucketIndex];
                float scaledQuantity = ((float)quantity) / bucket.Width; // unitQuantity represents area under the curve
                if (mValues[bucketIndex] >= scaledQuantity && mScaledCount >= scaledQuantity && mTotalCount > 0)
                {
                    mTotalCount -= quantity;
                    mValues[bucketIndex] -= scaledQuantity;
                    mScaledCount -= scaledQuantity;
                }
            }

            // This function finds the bucket index for a particular value.  Do a binary-search through the buckets comparing
            // their min and max values and return the index of the bucket whose min and max value enclose the given value.
            // This method returns -1 if the value is not in any bucket.
            protected int BucketIndex(float value)
            {
                int first = 0;
                int last = mBuckets.Length; // exclusive

                // Example with buckets [0,2), [2,5), [5,9) and value 5: mid 1 has 5 >= 5, so first
                // becomes 2; mid 2 contains 5 and 2 is returned.
                while (first < last)
                {
                    // compute the middle
                    int mid = (first + last) / 2;
                    Bucket bucket = mBuckets[mid];

                    // Buckets are half-open [Min, Max): a value equal to a bucket's Max goes to
                    // the next bucket, and a value equal to the last bucket's Max returns -1.
                    if (value < bucket.Min)
                    {
                        last = mid;
                    }
                    else if (value >= bucket.Max)
                    {
                        first = mid + 1;
                    }
                    else
                    {
                        return mid;
                    }
                }
                return -1; // not contained in any bucket
            }

            /// <summary>
            /// Immutable bucket bounds. Width is computed once here and used as the divisor that
            /// turns item counts into density in every add and remove.
            /// </summary>
            protected class Bucket
            {
                public readonly float Min;
                public readonly float Max;
                public readonly float Mid;
                public readonly float Width;

                /// <summary>
                /// Places Mid at the centre of the bucket; AttachTuning uses the three-argument
                /// form, which sets Mid explicitly.
                /// </summary>
                public Bucket(float min, float max)
                {
                    Min = min;
                    Max = max;
                    Mid = (min + max) * 0.5f;
                    Width = Max - Min;
                }

                public Bucket(float min, float max, float mid)
                {
                    Min = min;
                    Max = max;
                    Mid = mid;
                    Width = Max - Min;
                }
            }

            /// <summary>
            /// Both change logs are non-null only between StartChangeCollection and
            /// EndChangeCollectionError. The add and remove methods log only while they exist, so
            /// live demographics log nothing during Collect.
            /// </summary>
            List<float> mRemovedItemValues;
            List<float> mAddedItemValues;
            /// <summary>
            /// Error of the clone when change collection started, returned unchanged if the action
            /// logged no values.
            /// </summary>
            float mStartError;
            Bucket[] mBuckets;
            /// <summary>
            /// Per-bucket width-scaled counts; protected so SocialGroupLevel.ToString can print
            /// them.
            /// </summary>
            protected float[] mValues;
            float mWidth;
            /// <summary>
            /// Raw number of counted items, the divisor in Complete and Mean. mScaledCount below is
            /// the sum of mValues and serves as a guard in the remove methods.
            /// </summary>
            int mTotalCount;
            float mScaledCount;
            DesireCurve mCurve;
            float mArea;
            DesireCurve mErrorCurve;

            public override void StartChangeCollection()
            {
                // Reading Error here also caches mErrorCurve on the clone if it was still missing.
                mRemovedItemValues = new List<float>();
                mAddedItemValues = new List<float>();
                mStartError = Error;
            }

            /// <summary>
            /// Compares the clone's error after the action with the snapshot, rewarding moves
            /// toward the covered range even when the curve error did not drop.
            /// </summary>
            public override float EndChangeCollectionError()
            {
                // Check to see if anything actually changed
                if (mRemovedItemValues.Count == 0 && mAddedItemValues.Count == 0)
                {
                    // With nothing logged, the snapshot error is returned without rebuilding the
                    // curves, and the logs are dropped so logging stops.
                    mRemovedItemValues = null;
                    mAddedItemValues = null;
                    return mStartError;
                }
                else
                {
                    // Complete rebuilds mCurve from the changed counts and clears mErrorCurve, so
                    // the Error read next evaluates the new curve.
                    Complete();
                    float newError = Error;

                    // Sum the removed items and added items. This is necessary in order to see if they moved up or
                    // down in terms of their values.
                    float removedSum = 0;
                    // Despite their names, both sums end as averages: removedSum becomes the mean
                    // removed value and addedSum the mean added value.
                    foreach (float removed in mRemovedItemValues)
                    {
                        float removedValue = (float)removed;
                        removedSum += removedValue;
                    }
                    removedSum /= mRemovedItemValues.Count;

                    float addedSum = 0;
                    foreach (float removed in mAddedItemValues)
                    {
                        float addedValue0 = (float)removed;
                        addedSum += addedValue0;
                    }
                    addedSum /= mAddedItemValues.Count;

                    // Dropping the logs stops further logging on this clone.
                    mRemovedItemValues.Clear();
                    mRemovedItemValues = null;
                    mAddedItemValues.Clear();
                    mAddedItemValues = null;

                    // If adding lower values and removing higher values it is clearly better when these values are  
                    // larger than the range of buckets covered.
                    if (addedSum < removedSum && newError >= mStartError)
                    {
                        // mTuning.Buckets has the same length as mBuckets when AttachTuning built
                        // them. Example with mScale 1: removing a 9, adding a 7 with the last
                        // bucket ending at 6 and a new error of 0.4 returns 1 * (7 - 9) + 0.4 =
                        // -1.6.
                        Bucket lastBucket = mBuckets[mTuning.Buckets.Length - 1];
                        if (lastBucket.Max < addedSum)
                        {
                            return (mTuning.mScale * (addedSum - removedSum) + newError);
                        }
                    }
                    // If adding higher values and removing lower values it is clearly better when these values are  
                    // smaller than the range of buckets covered.
                    else if (addedSum > removedSum && newError >= mStartError)
                    {
                        // Mirror case: raising values that stay below the first bucket's Min
                        // lowers the error by mScale times the rise.
                        Bucket firstBucket = mBuckets[0];
                        if (firstBucket.Min > addedSum)
                        {
                            return (mTuning.mScale * (removedSum - addedSum) + newError);
                        }
                    }

                    return newError;
                }
            }
        }

        /// <summary>
        /// Fraction of counted lots that have a resident household. World, community, dormitory and
        /// apartment lots are left out of the lot count.
        /// </summary>
        private class LotDensity : SingleValuedDemographic
        {
            uint mNumLots;
            uint mNumOccupiedLots;

            public LotDensity() { }

            public LotDensity(LotDensity other)
                : base(other)
            {
                mNumLots = other.mNumLots;
                mNumOccupiedLots = other.mNumOccupiedLots;
            }

            /// <summary>
            /// Resets both counters; Collect then counts lots through the lot list and occupancy
            /// through the household list.
            /// </summary>
            public override void Clear()
            {
                mNumLots = 0;
                mNumOccupiedLots = 0;
            }

            /// <summary>
            /// Needs lots for the denominator and households for the numerator, so it sits in two
            /// interest lists.
            /// </summary>
            public override Interest InterestSet
            {
                get
                {
                    return Interest.Lot | Interest.Household;
                }
            }

            /// <summary>
            /// Used with kMinNumberUnoccupiedHouses by AllowMoreStoryProgressionMoveIns; both
            /// limits must be exceeded for a move-in to be allowed.
            /// </summary>
            [TunableAttribute, TunableCommentAttribute("Range:  0 - 100  Description:  Minimum Percentage of houses that must remain unnoccupied")]
            private static float kMinPercentageUnoccupiedHouses = 10f;

            [TunableAttribute, TunableCommentAttribute("Description:  Minimum number of houses that must remain unnoccupied")]
            private static int kMinNumberUnoccupiedHouses = 3;

            public override string TuningKey
            {
                get
                {
                    return "Lot_Density";
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumLots > 0)
                    {
                        // Example: 30 occupied out of 40 counted lots gives 0.75.
                        return (float)mNumOccupiedLots / (float)mNumLots;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public override void Add(Lot lot)
            {
                // World lots, dormitories, apartments and community lots are not counted as
                // possible homes.
                if (lot.IsWorldLot) { return; }
                if (lot.ResidentialLotSubType == ResidentialLotSubType.kDorm || lot.ResidentialLotSubType == ResidentialLotSubType.kApartment) { return; }
                if (lot.IsCommunityLot) { return; }
                mNumLots++;
            }

            public override void Add(Household household)
            {
                // Counts once per household that has a home lot, not per distinct lot.
                if (household.LotHome != null)
                {
                    mNumOccupiedLots++;
                }
            }

            public override void Remove(Household household)
            {
                if (household.LotHome != null)
                {
                    mNumOccupiedLots--;
                }
            }

            /// <summary>
            /// Copies both counters so a simulated move-in changes only the copy.
            /// </summary>
            public override Demographic Clone() { return new LotDensity(this); }

            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                // A HomeLotId of zero is treated as a planned household with no home lot.
                if (household.HomeLotId != 0)
                {
                    mNumOccupiedLots++;
                }
            }

            /// <summary>
            /// Needs strictly more than kMinNumberUnoccupiedHouses empty lots and an empty share
            /// strictly above kMinPercentageUnoccupiedHouses. With the defaults, 40 lots and 35
            /// occupied leave 5 empty and 12.5%, so true; with 37 occupied, 3 empty fails the first
            /// test.
            /// </summary>
            public bool AllowMoreStoryProgressionMoveIns()
            {
                // The uint difference is cast to int, so if occupied exceeds counted lots the
                // result is negative and fails the first check.
                int unoccupiedLots = (int)(mNumLots - mNumOccupiedLots);

                if (unoccupiedLots <= kMinNumberUnoccupiedHouses)
                {
                    return false;
                }

                // 100 * unoccupiedLots is integer arithmetic before the float division: 5 empty of
                // 40 gives 500 / 40 = 12.5.
                float percentage = 100 * unoccupiedLots / (float)mNumLots;

                if (percentage <= kMinPercentageUnoccupiedHouses)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Average number of counted sims per non-world, non-community lot. Unlike LotDensity,
        /// dormitory and apartment lots count here.
        /// </summary>
        private class PopulationDensity : SingleValuedDemographic
        {
            uint mNumLots;
            uint mNumSims;

            public PopulationDensity() { }
            protected PopulationDensity(PopulationDensity other)
                : base(other)
            {
                mNumLots = other.mNumLots;
                mNumSims = other.mNumSims;
            }

            public override void Clear()
            {
                mNumLots = 0;
                mNumSims = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription | Interest.Lot;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Population_Density";
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumLots > 0)
                    {
                        // Example: 90 sims over 30 lots gives 3.
                        return (float)mNumSims / (float)mNumLots;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Lots arrive through the lot list, before any household or sim is added.
            /// </summary>
            public override void Add(Lot lot)
            {
                if (lot.IsWorldLot) { return; }
                if (lot.IsCommunityLot) { return; }
                mNumLots++;
            }

            /// <summary>
            /// Counts every sim Collect passes in; pets never reach it, because IgnorePets keeps
            /// its default of true.
            /// </summary>
            public override void Add(SimDescription sim)
            {
                mNumSims++;
            }

            public override void Remove(SimDescription sim)
            {
                mNumSims--;
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                mNumSims++;
            }

            public override Demographic Clone() { return new PopulationDensity(this); }
        }

        /// <summary>
        /// Share of counted sims that hold an occupation. Subclasses restrict the counted ages by
        /// filtering before calling these base methods.
        /// </summary>
        private abstract class EmploymentRate : SingleValuedDemographic
        {
            public EmploymentRate() { }
            protected EmploymentRate(EmploymentRate other)
                : base(other)
            {
                mNumSims = other.mNumSims;
                mNumEmployedSims = other.mNumEmployedSims;
            }

            uint mNumSims = 0;
            uint mNumEmployedSims = 0;

            public override void Clear()
            {
                mNumSims = 0;
                mNumEmployedSims = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumSims > 0)
                    {
                        return (float)mNumEmployedSims / (float)mNumSims;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// A sim without a career manager or occupation adds to the total as unemployed.
            /// </summary>
            public override void Add(SimDescription sim)
            {
                mNumSims++;
                CareerManager CM = sim.CareerManager;
                if (CM != null)
                {
                    if (CM.Occupation != null)
                    {
                        mNumEmployedSims++;
                    }
                }
            }

            public override void Remove(SimDescription sim)
            {
                mNumSims--;
                CareerManager CM = sim.CareerManager;
                if (CM != null)
                {
                    if (CM.Occupation != null)
                    {
                        mNumEmployedSims--;
                    }
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                mNumSims++;
                // For a planned sim, any career choice other than Undefined counts as employed,
                // including an academic career.
                if (sim.CareerChoice != OccupationNames.Undefined)
                {
                    mNumEmployedSims++;
                }
            }
        }

        /// <summary>
        /// Counts only sims whose age flags include Teen.
        /// </summary>
        private class TeenEmploymentRate : EmploymentRate
        {
            public TeenEmploymentRate() { }
            protected TeenEmploymentRate(TeenEmploymentRate other)
                : base(other)
            { }

            public override void Add(SimDescription sim)
            {
                // Age is a flag value, so & tests whether the teen bit is set.
                if ((sim.Age & CASAgeGenderFlags.Teen) != 0)
                {
                    base.Add(sim);
                }
            }

            public override void Remove(SimDescription sim)
            {
                if ((sim.Age & CASAgeGenderFlags.Teen) != 0)
                {
                    base.Remove(sim);
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if ((sim.Age & CASAgeGenderFlags.Teen) != 0)
                {
                    base.Add(sim);
                }
            }

            public override string TuningKey
            {
                get { return "Teen_Employment"; }
            }

            public override Demographic Clone() { return new TeenEmploymentRate(this); }
        }

        /// <summary>
        /// Young adults and adults are pooled into one employment rate.
        /// </summary>
        private class AdultEmploymentRate : EmploymentRate
        {
            public AdultEmploymentRate() { }
            protected AdultEmploymentRate(AdultEmploymentRate other)
                : base(other)
            { }

            public override void Add(SimDescription sim)
            {
                if ((sim.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult)) != 0)
                {
                    base.Add(sim);
                }
            }

            public override void Remove(SimDescription sim)
            {
                if ((sim.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult)) != 0)
                {
                    base.Remove(sim);
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if ((sim.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult)) != 0)
                {
                    base.Add(sim);
                }
            }
            
            public override string TuningKey
            {
                get { return "Adult_Employment"; }
            }

            public override Demographic Clone() { return new AdultEmploymentRate(this); }
        }

        /// <summary>
        /// Counts only sims whose age flags include Elder.
        /// </summary>
        private class ElderEmploymentRate : EmploymentRate
        {
            public ElderEmploymentRate() { }
            protected ElderEmploymentRate(ElderEmploymentRate other)
                : base(other)
            { }

            public override void Add(SimDescription sim)
            {
                if ((sim.Age & CASAgeGenderFlags.Elder) != 0)
                {
                    base.Add(sim);
                }
            }

            public override void Remove(SimDescription sim)
            {
                if ((sim.Age & CASAgeGenderFlags.Elder) != 0)
                {
                    base.Remove(sim);
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if ((sim.Age & CASAgeGenderFlags.Elder) != 0)
                {
                    base.Add(sim);
                }
            }
            
            public override string TuningKey
            {
                get { return "Elder_Employment"; }
            }

            public override Demographic Clone() { return new ElderEmploymentRate(this); }
        }

        /// <summary>
        /// Share of counted sims that are male: 12 males among 20 sims gives 0.6.
        /// </summary>
        private class GenderBalance : SingleValuedDemographic
        {
            public GenderBalance() { }
            protected GenderBalance(GenderBalance other)
                : base(other)
            {
                mNumSims = other.mNumSims;
                mNumMaleSims = other.mNumMaleSims;
            }

            uint mNumMaleSims = 0;
            uint mNumSims = 0;

            public override void Clear()
            {
                mNumMaleSims = 0;
                mNumSims = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Gender_Balance";
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumSims > 0)
                    {
                        return (float)mNumMaleSims / (float)mNumSims;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public override void Add(SimDescription sim)
            {
                mNumSims++;
                if (sim.IsMale) { mNumMaleSims++; }
            }

            public override void Remove(SimDescription sim)
            {
                mNumSims--;
                if (sim.IsMale) { mNumMaleSims--; }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                mNumSims++;
                if (sim.IsMale) { mNumMaleSims++; }
            }

            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
            }// do nothing, never changes gender

            public override Demographic Clone() { return new GenderBalance(this); }
        }

        /// <summary>
        /// Takes its value from Party.DaysSinceLatestParty during CustomCollect rather than from
        /// Add calls, since its interest set is None.
        /// </summary>
        private class TimeSinceParty : SingleValuedDemographic, IPartyDemographic
        {
            float mTimeSinceLastParty = 0;

            public TimeSinceParty() { }
            protected TimeSinceParty(TimeSinceParty other)
                : base(other)
            {
                mTimeSinceLastParty = other.mTimeSinceLastParty;
            }
            /// <summary>
            /// Copies the current value so that resetting it on a clone leaves the live value
            /// unchanged.
            /// </summary>
            public override Demographic Clone() { return new TimeSinceParty(this); }

            public override void Clear()
            {
                mTimeSinceLastParty = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.None;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Time_Since_Party";
                }
            }

            public override float Value
            {
                get
                {
                    return mTimeSinceLastParty;
                }
            }

            /// <summary>
            /// Runs after all Add calls, once per Collect.
            /// </summary>
            public override void CustomCollect()
            {
                mTimeSinceLastParty = Party.DaysSinceLatestParty();
            }

            /// <summary>
            /// Sets the value to zero, the state right after a party.
            /// </summary>
            public void ActionWouldThrowParty()
            {
                mTimeSinceLastParty = 0.0f;
            }
        }

        /// <summary>
        /// Histogram of household sizes, skipping null and special households and those living in
        /// dormitories or apartments.
        /// </summary>
        private class FamilySize : HistogramDemographic
        {
            public FamilySize() { }
            protected FamilySize(FamilySize other) : base(other) { }

            public override Demographic Clone() { return new FamilySize(this); }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.Household;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Family_Size";
                }
            }

            public override void Add(Household household)
            {
                if (household == null || household.IsSpecialHousehold) { return; }

                // Households on dormitory or apartment lots are left out, which matches how the
                // live Remove filters them.
                if (household.LotHome != null && (household.LotHome.IsDormitoryLot || household.LotHome.IsApartmentLot)) { return; }

                int count;
                int numPets;
                // Only the sim count is bucketed; the pet count is discarded.
                household.GetNumberOfSimsAndPets(true, out count, out numPets);
                AddItem(count);
            }

            public override void Remove(Household household)
            {
                if (household == null || household.IsSpecialHousehold) { return; }

                if (household.LotHome != null && (household.LotHome.IsDormitoryLot || household.LotHome.IsApartmentLot)) { return; }

                int count;
                int numPets;
                household.GetNumberOfSimsAndPets(true, out count, out numPets);
                RemoveItem(count);
            }

            /// <summary>
            /// Counts only human specs. No special-household or dormitory filter is applied to a
            /// planned household.
            /// </summary>
            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                int count = 0;
                foreach (SimUtils.SimCreationSpec sim in household.Sims)
                {
                    if (sim.IsHuman) { count++; }
                }
                AddItem(count);
            }

            /// <summary>
            /// Applies no special-household or dormitory filter, unlike Add.
            /// </summary>
            public override int BucketOf(Household household)
            {
                int count;
                int numPets;
                household.GetNumberOfSimsAndPets(true, out count, out numPets);
                return BucketIndex(count);
            }
        }

        /// <summary>
        /// Histogram of job levels among sims with a non-academic occupation; sims without one are
        /// left out entirely.
        /// </summary>
        private class CareerLevel : HistogramDemographic
        {
            public CareerLevel() { }
            protected CareerLevel(CareerLevel other)
                : base(other)
            { }
            public override Demographic Clone() { return new CareerLevel(this); }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Career_Level";
                }
            }

            /// <summary>
            /// Fails for a null sim, a missing career manager or occupation, or an academic career,
            /// and the caller then skips the sim.
            /// </summary>
            private bool TryGetJobLevel(SimDescription simDescription, out float level)
            {
                level = 0;

                if (simDescription != null)
                {
                    CareerManager CM = simDescription.CareerManager;
                    if (CM != null)
                    {
                        Occupation job = CM.Occupation;
                        if (job != null && job.mCareerGuid != OccupationNames.AcademicCareer)
                        {
                            level = job.Level;
                            return true;
                        }
                    }
                }
                return false;
            }

            public override void Add(SimDescription simDescription)
            {
                float value;
                if (TryGetJobLevel(simDescription, out value))
                {
                    AddItem(value);
                }
            }

            public override void Remove(SimDescription simDescription)
            {
                float value;
                if (TryGetJobLevel(simDescription, out value))
                {
                    RemoveItem(value);
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                // A planned sim with a career but no positive level is counted at level 1.
                if (sim.CareerChoice != OccupationNames.Undefined && sim.CareerChoice != OccupationNames.AcademicCareer)
                {
                    int value = 1;
                    if (sim.CareerLevel > 0) { value = sim.CareerLevel; }
                    AddItem(value);
                }
            }

            public override int BucketOf(SimDescription simDescription)
            {
                float value;
                if (TryGetJobLevel(simDescription, out value))
                {
                    return BucketIndex(value);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Histogram of celebrity levels among sims that live on a home lot in a non-special
        /// household.
        /// </summary>
        private class CelebrityLevel : HistogramDemographic
        {
            public CelebrityLevel() { }
            protected CelebrityLevel(CelebrityLevel other)
                : base(other)
            { }
            public override Demographic Clone() { return new CelebrityLevel(this); }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription; }
            }

            public override string TuningKey
            {
                get { return "Celebrity_Level"; }
            }

            /// <summary>
            /// The option is read when a draw happens; a zero setting blocks action generation but
            /// does not remove this demographic's error.
            /// </summary>
            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableCelebrities", out optionVal);
                return (optionVal != 0);
            }

            private bool TryGetCelebrityLevel(SimDescription simDescription, out float level)
            {
                level = 0;

                if (simDescription != null)
                {
                    CelebrityManager CBM = simDescription.CelebrityManager;
                    if (CBM != null)
                    {
                        // Any sim with a celebrity manager is counted, including level 0.
                        level = CBM.Level;
                        return true;
                    }
                }
                return false;
            }

            public override void Add(SimDescription simDescription)
            {
                if (!IsValidSimDescription(simDescription))
                {
                    // don't include sims that are not eligible to be celebrities
                    return;
                }

                float value;
                if (TryGetCelebrityLevel(simDescription, out value))
                {
                    AddItem(value);
                }
            }

            public override void Remove(SimDescription simDescription)
            {
                if (!IsValidSimDescription(simDescription))
                {
                    // don't remove sims that are not eligible to be celebrities
                    return;
                }

                float value;
                if (TryGetCelebrityLevel(simDescription, out value))
                {
                    RemoveItem(value);
                }
            }

            /// <summary>
            /// Planned sims are counted without the home-lot and special-household check applied to
            /// existing sims.
            /// </summary>
            public override void Add(SimUtils.SimCreationSpec sim)
            {
                float value = sim.CelebrityLevel;

                AddItem(value);
            }

            /// <summary>
            /// Ineligible sims are skipped completely: the old value is not removed and the new
            /// spec is not added.
            /// </summary>
            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
                if (!IsValidSimDescription(oldSim))
                {
                    return; // don't modify sims that are not eligible to be celebrities
                }

                base.Modify(oldSim, newSim);
            }

            public override int BucketOf(SimDescription simDescription)
            {
                float value;
                if (TryGetCelebrityLevel(simDescription, out value))
                {
                    return BucketIndex(value);
                }
                else
                {
                    return -1;
                }
            }

            /// <summary>
            /// Requires a home lot and a household that is not special. desc.Household is read only
            /// when LotHome is set.
            /// </summary>
            public static bool IsValidSimDescription(SimDescription desc)
            {
                if (desc.LotHome != null && !desc.Household.IsSpecialHousehold)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Histogram of each counted sim's Fitness value.
        /// </summary>
        private class Fitness : HistogramDemographic
        {
            public Fitness() { }
            protected Fitness(Fitness other)
                : base(other)
            { }
            public override Demographic Clone() { return new Fitness(this); }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Fitness";
                }
            }

            public override void Add(SimDescription sim)
            {
                AddItem(sim.Fitness);
            }

            public override void Remove(SimDescription sim)
            {
                RemoveItem(sim.Fitness);
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                AddItem(sim.Fitness);
            }

            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(simDesc.Fitness);
            }
        }

        /// <summary>
        /// Histogram of each counted sim's Weight value.
        /// </summary>
        private class Weight : HistogramDemographic
        {
            public Weight() { }
            protected Weight(Weight other)
                : base(other)
            { }

            public override Demographic Clone() { return new Weight(this); }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Weight";
                }
            }

            public override void Add(SimDescription sim)
            {
                AddItem(sim.Weight);
            }

            public override void Remove(SimDescription sim)
            {
                RemoveItem(sim.Weight);
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                AddItem(sim.Weight);
            }

            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(simDesc.Weight);
            }
        }

        /// <summary>
        /// Histogram of how many friends each sim has, where a friend is a relationship whose
        /// liking exceeds the Friend LTR liking. One sim's friends are also counted in other sims'
        /// totals, so adding or removing a sim also moves every affected friend between buckets.
        /// </summary>
        private class NumberFriends : HistogramDemographic
        {
            public NumberFriends() { }
            protected NumberFriends(NumberFriends other)
                : base(other)
            { }

            public override Demographic Clone() { return new NumberFriends(this); }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription | Interest.Relationship; }
            }

            public override string TuningKey
            {
                get { return "Friends"; }
            }

            public override void Add(SimDescription sim)
            {
                // Without Friend LTR data, no other sim is moved, and the sim's own count is 0.
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.Friend);
                if (ltrFriend != null)
                {
                    Relationship[] rels = Relationship.GetRelationships(sim);
                    foreach (Relationship rel in rels)
                    {
                        if (rel.LTR.Liking > ltrFriend.Liking)
                        {
                            // We also want to check the other person's friend status and re-count him or her.
                            SimDescription other = rel.GetOtherSimDescription(sim);
                            // Moves that friend's count up by one, from the bucket of n to the
                            // bucket of n + 1.
                            int oldCount = GetNumFriendsFor(other);
                            RemoveItem(oldCount);
                            oldCount++;
                            AddItem(oldCount);
                        }
                    }
                }
                // The sim's own friend count is bucketed last.
                AddItem(GetNumFriendsFor(sim));
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                // Friends are not allowed at creation time.
            }

            public override void Remove(SimDescription sim)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.Friend);
                if (ltrFriend != null)
                {
                    Relationship[] rels = Relationship.GetRelationships(sim);
                    foreach (Relationship rel in rels)
                    {
                        if (rel.LTR.Liking > ltrFriend.Liking)
                        {
                            SimDescription other = rel.GetOtherSimDescription(sim);
                            int oldCount = GetNumFriendsFor(other);
                            RemoveItem(oldCount);
                            // Mirror of Add: each friend drops from the bucket of n to the bucket
                            // of n - 1 before the sim's own count is removed.
                            oldCount--;
                            AddItem(oldCount);
                        }
                    }
                }
                RemoveItem(GetNumFriendsFor(sim));
            }

            // Family relationship changes do not alter the friend status.
            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
            }
            // LTRs from non family bonds changes can punch my friend status through the curve.
            public override void Add(SimUtils.RelationshipSpec ltr, SimDescription simA, SimDescription simB)
            {
                // A new relationship above the friend threshold gives both sims one more friend; a
                // sim with 2 friends moves from the bucket of 2 to the bucket of 3.
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.Friend);
                if (ltrFriend != null && ltrFriend.Liking < ltr.Liking)
                {
                    int numFA = GetNumFriendsFor(simA);
                    int numFB = GetNumFriendsFor(simB);

                    RemoveItem(numFA);
                    numFA++;
                    AddItem(numFA);

                    RemoveItem(numFB);
                    numFB++;
                    AddItem(numFB);
                }
            }
            // LTRs from non family bonds changes can punch my friend status through the curve.
            public override void Modify(SimUtils.RelationshipSpec oldLtr, SimUtils.RelationshipSpec newLtr, SimDescription simA, SimDescription simB)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.Friend);
                int removeAdd = 0;
                // Only crossing the threshold changes counts. Liking exactly equal to the
                // threshold on either side matches neither branch.
                if (oldLtr.Liking < ltrFriend.Liking && newLtr.Liking > ltrFriend.Liking)
                {
                    removeAdd++;
                }else if (oldLtr.Liking > ltrFriend.Liking && newLtr.Liking < ltrFriend.Liking)
                {
                    removeAdd--;
                }
                if (removeAdd != 0)
                {
                    int numFA = GetNumFriendsFor(simA);
                    int numFB = GetNumFriendsFor(simB);

                    RemoveItem(numFA);
                    AddItem(numFA+removeAdd);

                    RemoveItem(numFB);
                    AddItem(numFB+removeAdd);
                }

            }
            /// <summary>
            /// Counts relationships above the Friend threshold, skipping non-playable ghosts. It
            /// returns 0 when the Friend LTR data is missing.
            /// </summary>
            int GetNumFriendsFor(SimDescription simA)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.Friend);
                int count = 0;
                Relationship[] rels = Relationship.GetRelationships(simA);
                foreach (Relationship rel in rels)
                {
                    SimDescription other = rel.GetOtherSimDescription(simA);
                    // Non-playable ghosts don't count
                    if (other.IsGhost && !other.IsPlayableGhost)
                        continue;

                    if (rel != null && ltrFriend != null && ltrFriend.Liking < rel.LTR.Liking)
                    {
                        count++;
                    }
                }
                return count;
            }
            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(GetNumFriendsFor(simDesc));
            }
        }

        /// <summary>
        /// Same scheme as NumberFriends but with the BestFriend liking threshold; the private
        /// counting method keeps the name GetNumFriendsFor.
        /// </summary>
        private class NumberBestFriends : HistogramDemographic
        {
            public NumberBestFriends() { }
            protected NumberBestFriends(NumberBestFriends other)
                : base(other)
            { }

            public override Demographic Clone() { return new NumberBestFriends(this); }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription | Interest.Relationship; }
            }

            public override string TuningKey
            {
                get { return "BestFriends"; }
            }

            public override void Add(SimDescription sim)
            {
                // The local named ltrFriend holds the BestFriend data here.
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.BestFriend);
                if (ltrFriend != null)
                {
                    Relationship[] rels = Relationship.GetRelationships(sim);
                    foreach (Relationship rel in rels)
                    {
                        if (rel.LTR.Liking > ltrFriend.Liking)
                        {
                            // We also want to check the other person's friend status and re-count him or her.
                            SimDescription other = rel.GetOtherSimDescription(sim);
                            int oldCount = GetNumFriendsFor(other);
                            RemoveItem(oldCount);
                            oldCount++;
                            AddItem(oldCount);
                        }
                    }
                }
                AddItem(GetNumFriendsFor(sim));
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                // BestFriends are not allowed at creation time.
            }

            public override void Remove(SimDescription sim)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.BestFriend);
                if (ltrFriend != null)
                {
                    Relationship[] rels = Relationship.GetRelationships(sim);
                    foreach (Relationship rel in rels)
                    {
                        if (rel.LTR.Liking > ltrFriend.Liking)
                        {
                            SimDescription other = rel.GetOtherSimDescription(sim);
                            int oldCount = GetNumFriendsFor(other);
                            RemoveItem(oldCount);
                            oldCount--;
                            AddItem(oldCount);
                        }
                    }
                }
                RemoveItem(GetNumFriendsFor(sim));
            }

            // Family relationship changes do not alter the BestFriend status.
            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
            }

            // LTRs from non family bonds changes can punch my BestFriend status through the curve.
            public override void Add(SimUtils.RelationshipSpec ltr, SimDescription simA, SimDescription simB)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.BestFriend);

                if (ltrFriend != null && ltrFriend.Liking < ltr.Liking)
                {
                    int numFA = GetNumFriendsFor(simA);
                    int numFB = GetNumFriendsFor(simB);

                    RemoveItem(numFA);
                    numFA++;
                    AddItem(numFA);

                    RemoveItem(numFB);
                    numFB++;
                    AddItem(numFB);
                }
            }

            // LTRs from non family bonds changes can punch my friend status through the curve.
            public override void Modify(SimUtils.RelationshipSpec oldLtr, SimUtils.RelationshipSpec newLtr, SimDescription simA, SimDescription simB)
            {
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.BestFriend);
                int removeAdd = 0;
                // Moves both sims by one bucket only when the liking crosses the best-friend
                // threshold.
                if (oldLtr.Liking < ltrFriend.Liking && newLtr.Liking > ltrFriend.Liking)
                {
                    removeAdd++;
                }
                else if (oldLtr.Liking > ltrFriend.Liking && newLtr.Liking < ltrFriend.Liking)
                {
                    removeAdd--;
                }
                if (removeAdd != 0)
                {
                    int numFA = GetNumFriendsFor(simA);
                    int numFB = GetNumFriendsFor(simB);

                    RemoveItem(numFA);
                    AddItem(numFA + removeAdd);

                    RemoveItem(numFB);
                    AddItem(numFB + removeAdd);
                }
            }
            int GetNumFriendsFor(SimDescription simA)
            {
                // Counts relationships above the BestFriend threshold, skipping non-playable
                // ghosts.
                LTRData ltrFriend = LTRData.Get(LongTermRelationshipTypes.BestFriend);
                int count = 0;
                Relationship[] rels = Relationship.GetRelationships(simA);
                foreach (Relationship rel in rels)
                {
                    SimDescription other = rel.GetOtherSimDescription(simA);
                    // Non-playable ghosts don't count
                    if (other.IsGhost && !other.IsPlayableGhost)
                        continue;

                    if (rel != null && ltrFriend != null && ltrFriend.Liking < rel.LTR.Liking)
                    {
                        count++;
                    }
                }
                return count;
            }
            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(GetNumFriendsFor(simDesc));
            }
        }


        /// <summary>
        /// Histogram of enemy counts, where an enemy is a relationship whose liking is below
        /// ChangeRelationship.kEnemyThreshold.
        /// </summary>
        private class NumberEnemies : HistogramDemographic
        {
            public NumberEnemies() { }
            protected NumberEnemies(NumberEnemies other)
                : base(other)
            { }

            public override Demographic Clone() { return new NumberEnemies(this); }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription | Interest.Relationship; }
            }

            public override string TuningKey
            {
                get { return "Enemies"; }
            }

            public override void Add(SimDescription sim)
            {
                Relationship[] rels = Relationship.GetRelationships(sim);
                foreach (Relationship rel in rels)
                {
                    // Each existing enemy of the sim gains one enemy, moving up one bucket.
                    if (rel.LTR.Liking < ChangeRelationship.kEnemyThreshold)
                    {
                        SimDescription other = rel.GetOtherSimDescription(sim);
                        int oldCount = GetNumEnemiesFor(other);
                        RemoveItem(oldCount);
                        oldCount++;
                        AddItem(oldCount);
                    }
                }
                AddItem(GetNumEnemiesFor(sim));
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                // Enemies are not allowed at creation time.
            }

            public override void Remove(SimDescription sim)
            {
                Relationship[] rels = Relationship.GetRelationships(sim);
                foreach (Relationship rel in rels)
                {
                    if (rel.LTR.Liking < ChangeRelationship.kEnemyThreshold)
                    {
                        SimDescription other = rel.GetOtherSimDescription(sim);
                        int oldCount = GetNumEnemiesFor(other);
                        RemoveItem(oldCount);
                        oldCount--;
                        AddItem(oldCount);
                    }
                }
                RemoveItem(GetNumEnemiesFor(sim));
            }

            // Family relationship changes do not alter the friend status.
            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
            }
            // LTRs from non family bonds changes can punch my Enemy status through the curve.
            public override void Add(SimUtils.RelationshipSpec ltr, SimDescription simA, SimDescription simB)
            {
                // A new relationship below the threshold gives both sims one more enemy.
                if (ChangeRelationship.kEnemyThreshold > ltr.Liking){
                    int numFA = GetNumEnemiesFor(simA);
                    int numFB= GetNumEnemiesFor(simB);

                    RemoveItem(numFA);
                    numFA++;
                    AddItem(numFA);

                    RemoveItem(numFB);
                    numFB++;
                    AddItem(numFB);
                }
            }
            // LTRs from non family bonds changes can punch my enemy status through the curve.
            public override void Modify(SimUtils.RelationshipSpec oldLtr, SimUtils.RelationshipSpec newLtr, SimDescription simA, SimDescription simB)
            {
                int removeAdd = 0;
                // The direction is reversed from the friend counts: falling below the threshold
                // adds an enemy and rising above it removes one; equal liking matches neither
                // branch.
                if (oldLtr.Liking > ChangeRelationship.kEnemyThreshold && newLtr.Liking < ChangeRelationship.kEnemyThreshold)
                {
                    removeAdd++;
                }
                else if (oldLtr.Liking < ChangeRelationship.kEnemyThreshold && newLtr.Liking > ChangeRelationship.kEnemyThreshold)
                {
                    removeAdd--;
                }
                if (removeAdd != 0)
                {
                    int numFA = GetNumEnemiesFor(simA);
                    int numFB = GetNumEnemiesFor(simB);

                    RemoveItem(numFA);
                    AddItem(numFA + removeAdd);

                    RemoveItem(numFB);
                    AddItem(numFB + removeAdd);
                }

            }
            /// <summary>
            /// Counts relationships with liking under the enemy threshold, skipping non-playable
            /// ghosts.
            /// </summary>
            int GetNumEnemiesFor(SimDescription simA)
            {
                int count = 0;
                Relationship[] rels = Relationship.GetRelationships(simA);
                foreach (Relationship rel in rels)
                {
                    SimDescription other = rel.GetOtherSimDescription(simA);
                    // Non-playable ghosts don't count
                    if (other.IsGhost && !other.IsPlayableGhost)
                        continue;

                    if ((rel != null) && (ChangeRelationship.kEnemyThreshold > rel.LTR.Liking))// if its an enemy in anyway
                    {
                        count++;
                    }
                }
                return count;
            }
            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(GetNumEnemiesFor(simDesc));
            }
        }

        /// <summary>
        /// Histogram of each sim's highest romantic relationship, ranked by ConvertLTRtoInt. A sim
        /// without any romantic tie has rank 1.
        /// </summary>
        private class HighestRomance : HistogramDemographic
        {
            public HighestRomance() { }
            protected HighestRomance(HighestRomance other)
                : base(other)
            { }

            public override Demographic Clone() { return new HighestRomance(this); }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription | Interest.Relationship; }
            }

            public override string TuningKey
            {
                get { return "Romance"; }
            }

            public override void Add(SimDescription sim)
            {
                Relationship[] rels = Relationship.GetRelationships(sim);
                foreach (Relationship rel in rels)
                {
                    SimDescription other = rel.GetOtherSimDescription(sim);
                    int newLtr = ConvertLTRtoInt(rel.LTR.CurrentLTR);
                    int oldLtr = GetHighestRomanceFor(other);
                    // The other sim moves to this relationship's rank only if it beats that sim's
                    // current highest.
                    if (newLtr > oldLtr)
                    {
                        RemoveItem(oldLtr);
                        AddItem(newLtr);
                    }
                }
                AddItem(GetHighestRomanceFor(sim));//careful, this creates a double count of my own on my end..
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                // Romantic partner types are not allowed at creation time.
            }

            public override void Remove(SimDescription sim)
            {
                Relationship[] rels = Relationship.GetRelationships(sim);
                foreach (Relationship rel in rels)
                {
                    SimDescription other = rel.GetOtherSimDescription(sim);
                    int myLtr = ConvertLTRtoInt(rel.LTR.CurrentLTR);
                    int oldLtr = GetHighestRomanceFor(other);
                    // If this relationship set the other sim's highest rank, that sim is
                    // re-bucketed at its highest rank without the departing sim.
                    if (myLtr == oldLtr)
                    {
                        RemoveItem(oldLtr);
                        AddItem(GetHighestRomanceIgnoringOtherSim(other, sim));
                    }
                }
                RemoveItem(GetHighestRomanceFor(sim));
            }

            public override void Modify(SimDescription oldSim, SimUtils.SimCreationSpec newSim)
            {
                // No action is needed, other than automatically handled by the bucketing functions.
            }

            public override void Add(SimUtils.RelationshipSpec ltr, SimDescription simA, SimDescription simB)
            {
                int highestLtrA = GetHighestRomanceFor(simA);
                int highestLtrB = GetHighestRomanceFor(simB);
                // Each sim moves to the proposed rank only if it is above that sim's current
                // highest; lower or equal ranks change nothing.
                int proposedLtr = ConvertLTRtoInt(ltr.LTRName);
                if (highestLtrA < proposedLtr)
                {
                    RemoveItem(highestLtrA);
                    AddItem(proposedLtr);
                }
                if (highestLtrB < proposedLtr)
                {
                    RemoveItem(highestLtrB);
                    AddItem(proposedLtr);
                }
            }

            /// <summary>
            /// Only upgrades are modelled: a change to a lower rank leaves the counts as they are.
            /// </summary>
            public override void Modify(SimUtils.RelationshipSpec oldLtr, SimUtils.RelationshipSpec newLtr, SimDescription simA, SimDescription simB)
            {
                int highestLtrA=GetHighestRomanceFor(simA);
                int highestLtrB=GetHighestRomanceFor(simB);
                int proposedLtr = ConvertLTRtoInt(newLtr.LTRName);
                if (highestLtrA < proposedLtr)
                {
                    RemoveItem(highestLtrA);
                    AddItem(proposedLtr);
                }
                if (highestLtrB < proposedLtr)
                {
                    RemoveItem(highestLtrB);
                    AddItem(proposedLtr);
                }
            }

            int GetHighestRomanceFor(SimDescription simA)
            {
                // Starts at 1, the rank for any non-romantic relationship, so a sim with no
                // relationships also returns 1.
                int retVal = 1; 
                Relationship[] rels = Relationship.GetRelationships(simA);
                foreach (Relationship rel in rels)
                {
                    int ordinalRomance = ConvertLTRtoInt(rel.LTR.CurrentLTR);
                    if (retVal < ordinalRomance)
                    {
                        retVal = ordinalRomance;
                    }
                }
                return retVal;
            }

            int GetHighestRomanceIgnoringOtherSim(SimDescription simA, SimDescription ignoreSim)
            {
                int retVal = 1; 
                Relationship[] rels = Relationship.GetRelationships(simA);
                foreach (Relationship rel in rels)
                {
                    // The relationship with ignoreSim is left out, giving the rank the sim keeps
                    // after that sim is gone.
                    if (rel.GetOtherSimDescription(simA) != ignoreSim)
                    {
                        int ordinalRomance = ConvertLTRtoInt(rel.LTR.CurrentLTR);
                        if (retVal < ordinalRomance)
                        {
                            retVal = ordinalRomance;
                        }
                    }
                }
                return retVal;
            }

            /// <summary>
            /// Maps Fiancee, Partner, Spouse and ExSpouse to 2 through 5; every other type maps to
            /// 1.
            /// </summary>
            int ConvertLTRtoInt(LongTermRelationshipTypes ltrState)
            {
                switch (ltrState)
                {
                    case LongTermRelationshipTypes.Fiancee:
                        return 2;
                    case LongTermRelationshipTypes.Partner:
                        return 3;
                    case LongTermRelationshipTypes.Spouse:
                        return 4;
                    case LongTermRelationshipTypes.ExSpouse:
                        return 5;
                    default:
                        return 1;
                }
            }

            public override int BucketOf(SimDescription simDesc)
            {
                return BucketIndex(GetHighestRomanceFor(simDesc));
            }

        }

        /// <summary>
        /// Average, over lots whose household has more sims than beds, of how many sims lack a bed.
        /// Example: lots with 6 sims on 4 beds and 5 sims on 4 beds give (2 + 1) / 2 = 1.5.
        /// </summary>
        private class HouseholdTooBigDemographic : SingleValuedDemographic
        {
            int mSimsOver = 0;
            /// <summary>
            /// Keyed by lot id, so each lot is counted at most once; a household at or under
            /// capacity is not stored.
            /// </summary>
            Dictionary<ulong, int> mLotsOverfull = new Dictionary<ulong, int>();

            public HouseholdTooBigDemographic() { }
            public HouseholdTooBigDemographic(HouseholdTooBigDemographic other)
                : base(other)
            {
                mSimsOver = other.mSimsOver;
                // The dictionary is copied, so simulated changes on a clone leave the live map
                // intact.
                mLotsOverfull = new Dictionary<ulong, int>(other.mLotsOverfull);
            }

            public override void Clear()
            {
                mLotsOverfull.Clear();
                mSimsOver = 0;
            }

            public override Interest InterestSet { get { return Interest.Household; } }

            public override string TuningKey
            {
                get { return "Household_Too_Big"; }
            }

            public override float Value
            {
                get
                {
                    if (mLotsOverfull.Count > 0)
                    {
                        return (float)mSimsOver / (float)mLotsOverfull.Count;
                    }
                    return 0;
                }
            }

            public override void Add(Household household)
            {
                // Skips lots already recorded, households without a home lot, and dormitory or
                // apartment lots.
                if (!mLotsOverfull.ContainsKey(household.LotId) && household.LotHome != null &&
                    !household.LotHome.IsDormitoryLot && !household.LotHome.IsApartmentLot)
                {
                    Lot.LotMetrics m = new Lot.LotMetrics();
                    household.LotHome.GetLotMetrics(ref m);

                    // The bed count comes from the home lot's metrics; only a positive overflow is
                    // recorded.
                    int sims = household.SimDescriptions.Count - m.BedCount;
                    if (sims > 0)
                    {
                        mLotsOverfull.Add(household.LotId, sims);
                        mSimsOver += sims;
                    }
                }
            }

            public override void Remove(Household household)
            {
                // Removal happens only for lots already recorded, after recomputing the overflow
                // from the current sims and beds.
                if (mLotsOverfull.ContainsKey(household.LotId) && household.LotHome != null &&
                    !household.LotHome.IsDormitoryLot && !household.LotHome.IsApartmentLot)
                {
                    Lot.LotMetrics m = new Lot.LotMetrics();
                    household.LotHome.GetLotMetrics(ref m);

                    int sims = household.SimDescriptions.Count - m.BedCount;
                    if (sims > 0)
                    {
                        mLotsOverfull.Remove(household.LotId);
                        mSimsOver -= sims;
                    }
                }
            }

            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                if (!mLotsOverfull.ContainsKey(household.HomeLotId))
                {
                    // Household.Find is called with the spec's HomeLotId, and the lot of the
                    // household it returns supplies the beds; the spec's own sim count is compared
                    // with them.
                    Household h = Household.Find(household.HomeLotId);
                    if ((h != null) && (h.LotHome != null) && (!h.LotHome.IsDormitoryLot) && (!h.LotHome.IsApartmentLot))
                    {
                        Lot.LotMetrics m = new Lot.LotMetrics();
                        h.LotHome.GetLotMetrics(ref m);

                        int sims = household.Sims.Count - m.BedCount;
                        if (sims > 0)
                        {
                            mLotsOverfull.Add(household.HomeLotId, sims);
                            mSimsOver += sims;
                        }
                    }
                }
            }

            public override Demographic Clone() { return new HouseholdTooBigDemographic(this); }
        }

        /// <summary>
        /// Mirror of the too-big case: the average number of empty beds over lots with fewer sims
        /// than beds. Example: 2 sims on 4 beds and 3 sims on 4 beds give (2 + 1) / 2 = 1.5.
        /// </summary>
        private class HouseholdTooSmallDemographic : SingleValuedDemographic
        {
            int mSimsUnder = 0;
            Dictionary<ulong, int> mLotsUnderfull = new Dictionary<ulong, int>();

            public HouseholdTooSmallDemographic() { }
            public HouseholdTooSmallDemographic(HouseholdTooSmallDemographic other)
                : base(other)
            {
                mSimsUnder = other.mSimsUnder;
                mLotsUnderfull = new Dictionary<ulong, int>(other.mLotsUnderfull);
            }

            public override void Clear()
            {
                mLotsUnderfull.Clear();
                mSimsUnder = 0;
            }

            public override Interest InterestSet { get { return Interest.Household; } }

            public override string TuningKey
            {
                get { return "Household_Too_Small"; }
            }

            public override float Value
            {
                get
                {
                    if (mLotsUnderfull.Count > 0)
                    {
                        return (float)mSimsUnder / (float)mLotsUnderfull.Count;
                    }
                    return 0;
                }
            }

            public override void Add(Household household)
            {
                if (!mLotsUnderfull.ContainsKey(household.LotId) && household.LotHome != null &&
                    !household.LotHome.IsDormitoryLot && !household.LotHome.IsApartmentLot)
                {
                    Lot.LotMetrics m = new Lot.LotMetrics();
                    household.LotHome.GetLotMetrics(ref m);

                    // Empty beds are beds minus household sims; a full or overfull lot is not
                    // recorded.
                    int sims = m.BedCount - household.SimDescriptions.Count;
                    if (sims > 0)
                    {
                        mLotsUnderfull.Add(household.LotId, sims);
                        mSimsUnder += sims;
                    }
                }
            }

            public override void Remove(Household household)
            {
                if (mLotsUnderfull.ContainsKey(household.LotId) && household.LotHome != null &&
                    !household.LotHome.IsDormitoryLot && !household.LotHome.IsApartmentLot)
                {
                    Lot.LotMetrics m = new Lot.LotMetrics();
                    household.LotHome.GetLotMetrics(ref m);

                    int sims = m.BedCount - household.SimDescriptions.Count;
                    if (sims > 0)
                    {
                        mLotsUnderfull.Remove(household.LotId);
                        mSimsUnder -= sims;
                    }
                }
            }

            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                if (!mLotsUnderfull.ContainsKey(household.HomeLotId))
                {
                    Household h = Household.Find(household.HomeLotId);
                    if (h != null && h.LotHome != null && !h.LotHome.IsDormitoryLot && !h.LotHome.IsApartmentLot)
                    {
                        Lot.LotMetrics m = new Lot.LotMetrics();
                        h.LotHome.GetLotMetrics(ref m);

                        int sims = m.BedCount - household.Sims.Count;
                        if (sims > 0)
                        {
                            mLotsUnderfull.Add(household.HomeLotId, sims);
                            mSimsUnder += sims;
                        }
                    }
                }
            }

            public override Demographic Clone() { return new HouseholdTooSmallDemographic(this); }
        }

        /// <summary>
        /// Computes its value on each read from Household.EveryHumanSimDescription instead of from
        /// counters, so it has nothing to clear or copy, and simulated actions on a clone do not
        /// change it.
        /// </summary>
        private class ElderDensityDemographic : SingleValuedDemographic
        {
            public ElderDensityDemographic() { }
            public ElderDensityDemographic(ElderDensityDemographic other)
                : base(other)
            { }

            public override void Clear() { }

            public override Interest InterestSet { get { return Interest.SimDescription; } }

            public override string TuningKey
            {
                get { return "Elder_Density"; }
            }

            public override float Value
            {
                get
                {
                    int count = 0;

                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    foreach (SimDescription desc in simDescriptions)
                    {
                        // Age is compared for equality here, not tested as a flag.
                        if (desc.Age == CASAgeGenderFlags.Elder)
                        {
                            count++;
                        }
                    }

                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }

                    // Example: 12 elders among 60 human sims gives 0.2.
                    return (float)count / (float)simDescriptions.Count;
                }
            }

            public override Demographic Clone() { return new ElderDensityDemographic(this); }
        }

        /// <summary>
        /// Counts vampires among the sims passed to Add and divides by the number of human sim
        /// descriptions in the world, which is queried on every read, so simulated actions change
        /// only the numerator.
        /// </summary>
        private class VampirePopulationDemographic : SingleValuedDemographic
        {
            uint mVampiresInWorld;

            public VampirePopulationDemographic() { }
            public VampirePopulationDemographic(VampirePopulationDemographic other)
                : base(other)
            {
                mVampiresInWorld = other.mVampiresInWorld;
            }

            public override void Clear()
            {
                mVampiresInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Vampire_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsVampire)
                {
                    mVampiresInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsVampire)
                {
                    mVampiresInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsVampire)
                {
                    mVampiresInWorld--;
                }
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mVampiresInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new VampirePopulationDemographic(this);
            }

            /// <summary>
            /// A zero EnableVampires option blocks action generation for this demographic.
            /// </summary>
            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableVampires", out optionVal);
                return (optionVal != 0);
            }
        }

        /// <summary>
        /// Counts mermaids the same way as the vampire count, over all human sim descriptions;
        /// IsEnabledInOptions returns true here.
        /// </summary>
        private class MermaidPopulationDemographic : SingleValuedDemographic
        {
            uint mMermaidsInWorld;

            public MermaidPopulationDemographic() { }
            public MermaidPopulationDemographic(MermaidPopulationDemographic other)
                : base(other)
            {
                mMermaidsInWorld = other.mMermaidsInWorld;
            }

            public override void Clear()
            {
                mMermaidsInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Mermaid_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsMermaid)
                {
                    mMermaidsInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsMermaid)
                {
                    mMermaidsInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsMermaid)
                {
                    mMermaidsInWorld--;
                }
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mMermaidsInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new MermaidPopulationDemographic(this);
            }

            public override bool IsEnabledInOptions()
            {
                return true;
            }
        }

        /// <summary>
        /// Counts sims flagged IsEP11Bot over all human sim descriptions; IsEnabledInOptions
        /// returns true here.
        /// </summary>
        private class ServoBotPopulationDemographic : SingleValuedDemographic
        {
            uint mServoBotsInWorld;

            public ServoBotPopulationDemographic() { }
            public ServoBotPopulationDemographic(ServoBotPopulationDemographic other)
                : base(other)
            {
                mServoBotsInWorld = other.mServoBotsInWorld;
            }

            public override void Clear()
            {
                mServoBotsInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "ServoBot_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsEP11Bot)
                {
                    mServoBotsInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsEP11Bot)
                {
                    mServoBotsInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsEP11Bot)
                {
                    mServoBotsInWorld--;
                }
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mServoBotsInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new ServoBotPopulationDemographic(this);
            }

            public override bool IsEnabledInOptions()
            {
                return true;
            }
        }

        /// <summary>
        /// Counts werewolves over all human sim descriptions, gated by the EnableWerewolves option.
        /// </summary>
        private class WerewolfPopulationDemographic : SingleValuedDemographic
        {
            uint mWerewolvesInWorld;

            public WerewolfPopulationDemographic() { }
            public WerewolfPopulationDemographic(WerewolfPopulationDemographic other)
                : base(other)
            {
                mWerewolvesInWorld = other.mWerewolvesInWorld;
            }

            public override void Clear()
            {
                mWerewolvesInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Werewolf_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsWerewolf)
                {
                    mWerewolvesInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsWerewolf)
                {
                    mWerewolvesInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsWerewolf)
                {
                    mWerewolvesInWorld--;
                }
            }

            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableWerewolves", out optionVal);
                return (optionVal != 0);
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mWerewolvesInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new WerewolfPopulationDemographic(this);
            }
        }

        /// <summary>
        /// Counts fairies over all human sim descriptions, gated by the EnableFairies option.
        /// </summary>
        private class FairyPopulationDemographic : SingleValuedDemographic
        {
            uint mFairiesInWorld;

            public FairyPopulationDemographic() { }
            public FairyPopulationDemographic(FairyPopulationDemographic other)
                : base(other)
            {
                mFairiesInWorld = other.mFairiesInWorld;
            }

            public override void Clear()
            {
                mFairiesInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Fairy_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsFairy)
                {
                    mFairiesInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsFairy)
                {
                    mFairiesInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsFairy)
                {
                    mFairiesInWorld--;
                }
            }

            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableFairies", out optionVal);
                return (optionVal != 0);
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mFairiesInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new FairyPopulationDemographic(this);
            }
        }

        /// <summary>
        /// Counts witches over all human sim descriptions, gated by the EnableWitches option.
        /// </summary>
        private class WitchPopulationDemographic : SingleValuedDemographic
        {
            uint mWitchesInWorld;

            public WitchPopulationDemographic() { }
            public WitchPopulationDemographic(WitchPopulationDemographic other)
                : base(other)
            {
                mWitchesInWorld = other.mWitchesInWorld;
            }

            public override void Clear()
            {
                mWitchesInWorld = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Witches_Population";
                }
            }

            public override void Add(SimDescription sim)
            {
                if (sim.IsWitch)
                {
                    mWitchesInWorld++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsWitch)
                {
                    mWitchesInWorld++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.IsWitch)
                {
                    mWitchesInWorld--;
                }
            }

            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableWitches", out optionVal);
                return (optionVal != 0);
            }

            public override float Value
            {
                get
                {
                    List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                    if (simDescriptions.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mWitchesInWorld / simDescriptions.Count;
                    }
                }
            }

            public override Demographic Clone()
            {
                return new WitchPopulationDemographic(this);
            }
        }

        /// <summary>
        /// Counts households that have at least one cat or dog and divides by the number of
        /// households living in the world, read on each access.
        /// </summary>
        private class PetPopulationDemographic : SingleValuedDemographic
        {
            uint mLotsWithPetsCount;

            public PetPopulationDemographic() { }
            public PetPopulationDemographic(PetPopulationDemographic other)
                : base(other)
            {
                mLotsWithPetsCount = other.mLotsWithPetsCount;
            }

            public override void Clear()
            {
                mLotsWithPetsCount = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.Household;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Pet_Population";
                }
            }

            /// <summary>
            /// Returning false lets Collect pass pets through, though this demographic reads pets
            /// from each household's pet list.
            /// </summary>
            public override bool IgnorePets
            {
                get
                {
                    return false;
                }
            }

            public override Demographic Clone()
            {
                return new PetPopulationDemographic(this);
            }

            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnablePets", out optionVal);
                return (optionVal != 0);
            }

            public override void Add(Household household)
            {
                // One increment per household, however many cats or dogs it has.
                foreach(SimDescription sim in household.PetSimDescriptions)
                {
                    if (sim.IsCat || sim.IsADogSpecies)
                    {
                        mLotsWithPetsCount++;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }
            }

            public override void Remove(Household household)
            {
                foreach (SimDescription sim in household.PetSimDescriptions)
                {
                    if (sim.IsCat || sim.IsADogSpecies)
                    {
                        mLotsWithPetsCount--;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }
            }

            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                foreach (SimUtils.SimCreationSpec sim in household.Sims)
                {
                    // Planned pets are recognised by Species, which covers Dog, Cat and LittleDog.
                    if (sim.Species == CASAgeGenderFlags.Dog ||
                        sim.Species == CASAgeGenderFlags.Cat ||
                        sim.Species == CASAgeGenderFlags.LittleDog)
                    {
                        mLotsWithPetsCount++;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }
            }

            public override float Value
            {
                get
                {
                    return (float)mLotsWithPetsCount / Household.GetHouseholdsLivingInWorld().Count;
                }
            }
        }

        /// <summary>
        /// Ratio of households with a horse to households whose home lot has a box stall. Example:
        /// 3 horse households over 4 stall households gives 0.75, and no stalls gives 0.
        /// </summary>
        private class HorsePopulationDemographic : SingleValuedDemographic
        {
            uint mNumberOfHouseholdsWithHorses;
            uint mNumberOfHouseholdsWithBoxStalls;

            public HorsePopulationDemographic() { }
            public HorsePopulationDemographic(HorsePopulationDemographic other)
                : base(other)
            {
                mNumberOfHouseholdsWithHorses = other.mNumberOfHouseholdsWithHorses;
                mNumberOfHouseholdsWithBoxStalls = other.mNumberOfHouseholdsWithBoxStalls;
            }

            public override void Clear()
            {
                mNumberOfHouseholdsWithHorses = 0;
                mNumberOfHouseholdsWithBoxStalls = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.Household;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Horse_Population";
                }
            }

            public override bool IgnorePets
            {
                get
                {
                    return false;
                }
            }

            public override Demographic Clone()
            {
                return new HorsePopulationDemographic(this);
            }

            public override bool IsEnabledInOptions()
            {
                uint optionVal = 0;
                OptionsModel.GetOptionSetting("EnableHorses", out optionVal);
                return (optionVal != 0);
            }

            public override void Add(Household household)
            {
                foreach (SimDescription sim in household.PetSimDescriptions)
                {
                    if (sim.IsHorse)
                    {
                        mNumberOfHouseholdsWithHorses++;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }

                // The stall is counted on its own, so a household can add to either counter or to
                // both.
                if (HasBoxStall(household))
                {
                    mNumberOfHouseholdsWithBoxStalls++;
                }
            }

            public override void Remove(Household household)
            {
                foreach (SimDescription sim in household.PetSimDescriptions)
                {
                    if (sim.IsHorse)
                    {
                        mNumberOfHouseholdsWithHorses--;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }

                if (HasBoxStall(household))
                {
                    mNumberOfHouseholdsWithBoxStalls--;
                }
            }

            public override void Add(SimUtils.HouseholdCreationSpec household)
            {
                foreach (SimUtils.SimCreationSpec sim in household.Sims)
                {
                    if (sim.Species == CASAgeGenderFlags.Horse)
                    {
                        mNumberOfHouseholdsWithHorses++;

                        // We only care if one or more pets are present, check no more
                        break;
                    }
                }

                // The stall check uses whatever Household.Find returns for the spec's HomeLotId; a
                // null result counts as no stall.
                Household h = Household.Find(household.HomeLotId);
                if (HasBoxStall(h))
                {
                    mNumberOfHouseholdsWithBoxStalls++;
                }
            }

            /// <summary>
            /// True when the home lot has at least one object implementing IBoxStall; a null
            /// household or lot gives false.
            /// </summary>
            private bool HasBoxStall(Household household)
            {
                if (household != null)
                {
                    Lot homeLot = household.LotHome;
                    if (homeLot != null)
                    {
                        if (homeLot.CountObjects<Interfaces.IBoxStall>() > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public override float Value
            {
                get
                {
                    if (mNumberOfHouseholdsWithBoxStalls == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return (float)mNumberOfHouseholdsWithHorses / (float)mNumberOfHouseholdsWithBoxStalls;
                    }
                }
            }
        }

        /// <summary>
        /// Share of counted sims whose occupation is an academic career.
        /// </summary>
        private class AcademicCareerStudentDemographic : SingleValuedDemographic
        {
            protected uint mNumSims = 0;
            protected uint mNumStudents = 0;

            public AcademicCareerStudentDemographic() { }
            public AcademicCareerStudentDemographic(AcademicCareerStudentDemographic other)
                : base(other)
            {
                mNumSims = other.mNumSims;
                mNumStudents = other.mNumStudents;
            }

            public override void Clear()
            {
                mNumSims = 0;
                mNumStudents = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "AcademicCareerStudents";
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumSims > 0)
                    {
                        return (float)mNumStudents / (float)mNumSims;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public override void Add(SimDescription sim)
            {
                mNumSims++;
                if (sim.OccupationAsAcademicCareer != null)
                {
                    mNumStudents++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                mNumSims++;
                // A planned sim counts as a student when its career choice is the academic career.
                if (sim.CareerChoice == OccupationNames.AcademicCareer)
                {
                    mNumStudents++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                mNumSims--;
                if (sim.OccupationAsAcademicCareer != null)
                {
                    mNumStudents--;
                }
            }

            public override Demographic Clone()
            {
                return new AcademicCareerStudentDemographic(this);
            }
        }

        /// <summary>
        /// Share of counted sims that have completed at least one degree.
        /// </summary>
        private class AcademicDegreeGraduatesDemographic : SingleValuedDemographic
        {
            protected uint mNumSims = 0;
            protected uint mNumGraduates = 0;

            public AcademicDegreeGraduatesDemographic() { }
            public AcademicDegreeGraduatesDemographic(AcademicDegreeGraduatesDemographic other)
                : base(other)
            {
                mNumSims = other.mNumSims;
                mNumGraduates = other.mNumGraduates;
            }

            public override void Clear()
            {
                mNumSims = 0;
                mNumGraduates = 0;
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "AcademicDegreeGraduates";
                }
            }

            public override float Value
            {
                get
                {
                    if (mNumSims > 0)
                    {
                        return (float)mNumGraduates / (float)mNumSims;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Requires both the career manager and its degree manager; a sim missing either is not
            /// counted as a graduate.
            /// </summary>
            public bool IsAcademicDegreeGraduate(SimDescription sim)
            {
                if ((sim.CareerManager != null) && (sim.CareerManager.DegreeManager != null) &&
                    (sim.CareerManager.DegreeManager.HasCompletedAnyDegree()))
                {
                    return true;
                }
                return false;
            }

            public override void Add(SimDescription sim)
            {
                mNumSims++;
                if (IsAcademicDegreeGraduate(sim))
                {
                    mNumGraduates++;
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                mNumSims++;
                if (sim.IsAcademicDegreeGraduate)
                {
                    mNumGraduates++;
                }
            }

            public override void Remove(SimDescription sim)
            {
                mNumSims--;
                if (IsAcademicDegreeGraduate(sim))
                {
                    mNumGraduates--;
                }
            }

            public override Demographic Clone()
            {
                return new AcademicDegreeGraduatesDemographic(this);
            }
        }

        /// <summary>
        /// One instance per influence skill, each with its own tuning key, holding a histogram of
        /// that skill's level.
        /// </summary>
        private class SocialGroupLevel : HistogramDemographic
        {
            protected SkillNames mSkillName;
            protected string mTuningKey;

            public SocialGroupLevel() { }
            public SocialGroupLevel(SocialGroupLevel other)
                : base(other)
            {
                mSkillName = other.mSkillName;
                mTuningKey = other.mTuningKey;
            }

            /// <summary>
            /// Used by the constructor for each of the three influence skills.
            /// </summary>
            public SocialGroupLevel(SkillNames skillName, string tuningKey)
            {
                mSkillName = skillName;
                mTuningKey = tuningKey;
            }

            public override string TuningKey
            {
                get { return mTuningKey; }
            }

            public override Interest InterestSet
            {
                get { return Interest.SimDescription; }
            }

            protected float GetSocialGroupLevel(SimDescription simDescription)
            {
                float retVal = -3f; // Default is not specialized or not a valid person.

                if (simDescription != null)
                {
                    SkillManager SM = simDescription.SkillManager;
                    if (SM != null)
                    {
                        retVal = SM.GetSkillLevel(mSkillName);
                        if (retVal == -1f)
                        {
                            // They will remain a generic nerd until they LE.
                            int nerd = SM.GetSkillLevel(SkillNames.InfluenceNerd);
                            // Only reached when the sim lacks this group's skill: having any
                            // influence skill at 0 or above marks the sim -2, and otherwise the -1
                            // result stays.
                            int rebel = SM.GetSkillLevel(SkillNames.InfluenceRebel);
                            int socialite = SM.GetSkillLevel(SkillNames.InfluenceSocialite);
                            if ((nerd >= 0) || (rebel >= 0) || (socialite >= 0))
                            {
                                retVal = -2f; // Let's generic Nerd be -2f;
                            }
                        }
                    }
                }
                return retVal;
            }

            public override void Add(SimDescription simDescription)
            {
                float value = GetSocialGroupLevel(simDescription);

                // Only levels of -1 and above are bucketed, so sims at -2 and -3 stay out of the
                // histogram.
                if (value >= -1f)
                {
                    AddItem(value);
                }
            }

            public override void Add(SimUtils.SimCreationSpec sim)
            {
                float value = sim.GetSocialInfluence(mSkillName);
                if (value >= -1f)
                {
                    AddItem(value);
                }
            }

            public override void Remove(SimDescription simDescription)
            {
                float value = GetSocialGroupLevel(simDescription);
                // Remove applies no level filter, and RemoveItem ignores a value outside every
                // bucket.
                RemoveItem(value);
            }

            public override int BucketOf(SimDescription simDescription)
            {
                float value = GetSocialGroupLevel(simDescription);
                return BucketIndex(value);
            }

            public override Demographic Clone()
            {
                return new SocialGroupLevel(this);
            }

            /// <summary>
            /// Appends the raw width-scaled bucket values for debugging.
            /// </summary>
            public override string ToString()
            {
                string retVal = base.ToString();
                if (mValues.Length > 0)
                {
                    retVal += " {";
                    for (int i = 0; i < mValues.Length; i++)
                    {
                        retVal += mValues[i];
                        if (i < (mValues.Length - 1))
                        {
                            retVal += ",";
                        }
                    }
                    retVal += "}";
                }
                return retVal;
            }
        }

        /// <summary>
        /// Average number of sims per dormitory or apartment lot, counting sims already living
        /// there plus planned roommates.
        /// </summary>
        private class RoommatePopulationDemographic : SingleValuedDemographic
        {
            /// <summary>
            /// Planned roommates from creation specs; live residents are tracked by id in mSims
            /// instead.
            /// </summary>
            int mNumRoommates = 0;
            // Key is LotID, contained lot object is total unique rooms int.
            Dictionary<ulong, Lot> mLots = new Dictionary<ulong, Lot>();
            // ULong is SimDescID
            List<ulong> mSims = new List<ulong>();

            public RoommatePopulationDemographic() { }
            protected RoommatePopulationDemographic(RoommatePopulationDemographic other)
                : base(other)
            {
                mNumRoommates = other.mNumRoommates;
                // Both collections are copied so that changes on a clone leave the live ones
                // intact.
                mLots = new Dictionary<ulong, Lot>(other.mLots);
                mSims = new List<ulong>(other.mSims);
            }

            public override void Clear()
            {
                mNumRoommates = 0;
                mLots.Clear();
                mSims.Clear();
            }

            public override Interest InterestSet
            {
                get
                {
                    return Interest.SimDescription | Interest.Lot;
                }
            }

            public override string TuningKey
            {
                get
                {
                    return "Roommate_Population_Density";
                }
            }

            public override float Value
            {
                get
                {
                    if (mLots.Count > 0)
                    {
                        // Example: 18 tracked sims and 2 planned roommates over 4 lots give 5.
                        return (float)(mSims.Count + mNumRoommates) / (float)mLots.Count;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public override void Add(Lot lot)
            {
                // && binds before ||, so apartment lots are included in any world while dormitory
                // lots are included only in a university world.
                if (GameUtils.IsUniversityWorld() && lot.IsDormitoryLot || lot.IsApartmentLot)
                {
                    if (!mLots.ContainsKey(lot.LotId))
                    {
                        mLots.Add(lot.LotId, lot);
                    }
                }
            }
            public override void Add(SimDescription sim)
            {
                // A sim counts only if its household's lot was registered by Add(Lot). Collect
                // adds all lots before any sim, and this depends on that order.
                if (sim.Household != null && mLots.ContainsKey(sim.Household.LotId) && !mSims.Contains(sim.SimDescriptionId))
                {
                    mSims.Add(sim.SimDescriptionId);
                }
            }

            public override void Remove(SimDescription sim)
            {
                if (sim.Household != null && mLots.ContainsKey(sim.Household.LotId) && mSims.Contains(sim.SimDescriptionId))
                {
                    mSims.Remove(sim.SimDescriptionId);
                }
            }

            /// <summary>
            /// A spec flagged as a roommate adds to the count without any lot check.
            /// </summary>
            public override void Add(SimUtils.SimCreationSpec sim)
            {
                if (sim.IsRoommate)
                {
                    mNumRoommates++;
                }
            }

            public override Demographic Clone() { return new RoommatePopulationDemographic(this); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the base demographics, adds the optional ones according to GameUtils.IsInstalled
        /// and the world type, removes any without a tuning entry, and sorts the rest into the
        /// interest lists.
        /// </summary>
        public Demographics(DemographicTuningTable tuningTable)
        {
            mDemographics = new List<Demographic>();
            // LotDensity is also kept in a field so move-in checks can reach it directly.
            mLotDensity = new LotDensity();
            mDemographics.Add(mLotDensity);
            mDemographics.Add(new PopulationDensity());
            mDemographics.Add(new ElderDensityDemographic());
            mDemographics.Add(new TeenEmploymentRate());
            mDemographics.Add(new AdultEmploymentRate());
            mDemographics.Add(new ElderEmploymentRate());
            mDemographics.Add(new GenderBalance());
            mDemographics.Add(new TimeSinceParty());
            mDemographics.Add(new FamilySize());
            mDemographics.Add(new NumberFriends());
            mDemographics.Add(new NumberBestFriends());
            mDemographics.Add(new NumberEnemies());
            mDemographics.Add(new HighestRomance());
            mDemographics.Add(new CareerLevel());
            mDemographics.Add(new Fitness());
            mDemographics.Add(new Weight());

            mDemographics.Add(new HouseholdTooBigDemographic());
            mDemographics.Add(new HouseholdTooSmallDemographic());
                        
            // Each optional demographic is added only when GameUtils.IsInstalled passes; the order
            // of addition fixes its index in mDemographics.
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                mDemographics.Add(new CelebrityLevel());
            }

            // The two product flags are combined into a single argument to IsInstalled.
            if (GameUtils.IsInstalled(ProductVersion.EP3 | ProductVersion.EP7))
            {
                mDemographics.Add(new VampirePopulationDemographic());
            }

            if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                mDemographics.Add(new PetPopulationDemographic());
                mDemographics.Add(new HorsePopulationDemographic());
            }

            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                mDemographics.Add(new WerewolfPopulationDemographic());
                mDemographics.Add(new FairyPopulationDemographic());
                mDemographics.Add(new WitchPopulationDemographic());
            }

            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                // World-specific academic degrees
                if (GameUtils.IsUniversityWorld())
                {
                    // Exactly one of the two academic demographics is added, chosen by world type.
                    mDemographics.Add(new AcademicCareerStudentDemographic());
                }
                else
                {
                    mDemographics.Add(new AcademicDegreeGraduatesDemographic());
                }

                mDemographics.Add(new RoommatePopulationDemographic());

                // The three social group levels share one class and differ only by skill and
                // tuning key.
                mDemographics.Add(new SocialGroupLevel(SkillNames.InfluenceNerd, "Nerds_Level"));
                mDemographics.Add(new SocialGroupLevel(SkillNames.InfluenceRebel, "Rebels_Level"));
                mDemographics.Add(new SocialGroupLevel(SkillNames.InfluenceSocialite, "Socialites_Level"));
            }
            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                mDemographics.Add(new MermaidPopulationDemographic());
            }
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                mDemographics.Add(new ServoBotPopulationDemographic());
            }

            // Failures are collected first and removed afterwards, because removing from a List
            // during a foreach over it throws.
            List<Demographic> removeList = new List<Demographic>();
            foreach (Demographic d in mDemographics)
            {
                if (!d.AttachTuning(tuningTable))
                {
                    removeList.Add(d);
                }
            }
            foreach (Demographic d in removeList)
            {
                mDemographics.Remove(d);
            }

            // The interest lists are built after removal, so they hold only demographics with
            // tuning attached.
            mHouseholdDemographics = new List<Demographic>();
            mSimDemographics = new List<Demographic>();
            mLotDemographics = new List<Demographic>();
            mRelationshipDemographics = new List<Demographic>();
            foreach (Demographic d in mDemographics)
            {
                Demographic.Interest interestSet = d.InterestSet;
                if ((interestSet & Demographic.Interest.Household) != 0)
                {
                    mHouseholdDemographics.Add(d);
                }
                if ((interestSet & Demographic.Interest.SimDescription) != 0)
                {
                    mSimDemographics.Add(d);
                }
                if ((interestSet & Demographic.Interest.Lot) != 0)
                {
                    mLotDemographics.Add(d);
                }
                if ((interestSet & Demographic.Interest.Relationship) != 0)
                {
                    mRelationshipDemographics.Add(d);
                }
            }
        }

        #endregion

        #region New Collect

        /// <summary>
        /// Order matters: lots come before households and sims so lot-keyed demographics can match
        /// sims to registered lots; CustomCollect and Complete run only after all data is in, and
        /// only then is Error summed.
        /// </summary>
        public void Collect()
        {
            Clear();

            foreach (Lot lot in LotManager.AllLots)
            {
                foreach (Demographic d in mLotDemographics)
                {
                    d.Add(lot);
                }
            }

            foreach (Household household in Household.sHouseholdList)
            {
                // Special households are skipped together with all their sims.
                if ((household != null) && (household.IsSpecialHousehold)) { continue; }
                foreach (Demographic d in mHouseholdDemographics)
                {
                    d.Add(household);
                }

                List<SimDescription> simList = household.AllSimDescriptions;
                foreach (SimDescription sim in simList)
                {
                    // Non-playable ghosts are skipped for every sim demographic; playable ghosts
                    // are counted.
                    if (sim.IsGhost && !sim.IsPlayableGhost) { continue; }
                    foreach (Demographic d in mSimDemographics)
                    {
                        // IgnorePets is checked per demographic, so a pet reaches only
                        // demographics that return false.
                        if (d.IgnorePets && !sim.IsHuman) { continue; }
                        d.Add(sim);
                    }
                }
            }

            TotalError = 0;
            foreach (Demographic d in mDemographics)
            {
                d.CustomCollect();
                d.Complete();
                // Error is read after Complete, which also caches the histogram error curves for
                // GetActionItem.
                TotalError += d.Error;
            }
        }
        #endregion

        void Clear()
        {
            foreach (Demographic d in mDemographics)
            {
                d.Clear();
            }
        }

        /// <summary>
        /// Picks a demographic at random, weighting each by its error times its multiplier after
        /// ExponentiateWeights reshapes the weights. multipliers must hold one entry per
        /// demographic in list order.
        /// </summary>
        Demographic GetBadDemographic(float[] multipliers, bool ignoreAllCooldownsAndAttenuation)
        {
            int numDemographics = mDemographics.Count;
            float[] multipliedErrors = new float[numDemographics];
            for (int i = 0; i < numDemographics; i++)
            {
                multipliedErrors[i] = mDemographics[i].Error * multipliers[i];
            }

            RandomUtil.ExponentiateWeights(multipliedErrors, kDemographicChoiceTemperature, kTemperatureScale);

            // An empty list returns null, which GenerateActions skips.
            if (numDemographics > 0)
            {
                int index = RandomUtil.GetWeightedIndex(multipliedErrors);
                // Attenuation changes the caller's array in place, so later draws in the same
                // GenerateActions call see the lower weight. Passing true skips this, so a
                // demographic keeps its full weight on every draw.
                if (!ignoreAllCooldownsAndAttenuation)
                {
                    // Ensure lower ones are not over selected. This algorithm introduces diversity
                    multipliers[index] *= kSelectedDemographicAttenuation;
                }
                return mDemographics[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Draws kNumDemographicDraws demographics and asks each for up to
        /// kNumActionsPerDemographic actions, keeping only non-null ones whose IsValid is true.
        /// With the defaults this gives at most 10 * 5 = 50 actions, and duplicates are possible.
        /// </summary>
        public List<StoryAction> GenerateActions(bool ignoreAllCooldownsAndAttenuation)
        {
            List<StoryAction> actionsToPerform = new List<StoryAction>();

            // Multipliers start at 1 on every call, so attenuation does not carry across calls.
            float[] demographicErrorMultipliers = new float[mDemographics.Count];
            for (int i = 0; i < demographicErrorMultipliers.Length; i++)
            {
                demographicErrorMultipliers[i] = 1f;
            }

            for (int j = 0; j < kNumDemographicDraws; j++)
            {
                Demographic randomBadDemographic = GetBadDemographic(demographicErrorMultipliers, ignoreAllCooldownsAndAttenuation);
                // A disabled or null draw still uses up one of the draws.
                if (randomBadDemographic == null || !randomBadDemographic.IsEnabledInOptions()) { continue; }
                for (int i = 0; i < kNumActionsPerDemographic; i++)
                {
                    StoryAction action = randomBadDemographic.GetActionItem();
                    if (action == null || !action.IsValid()) { continue; }
                    actionsToPerform.Add(action);
                }
            }

            return actionsToPerform;
        }

        /// <summary>
        /// Turns an action's predicted error drop into a non-negative weight. Example with
        /// defaults: TotalError 2.0, new error 1.9, all multipliers 1 and a friction sample of
        /// 0.005 give 0.095 and exp(0.095 * 60 / 10) - 1, about 0.77.
        /// </summary>
        public float ScoreAction(StoryAction action, float externalMultiplier)
        {
            float actionMultiplier = action.Multiplier();
            actionMultiplier *= externalMultiplier;
            // Checked before the costly clone-and-simulate step, so zero-weight actions skip it.
            if (actionMultiplier <= 0)
            {
                return 0;
            }

            float newTotalError = CalculateNewError(action);
            // action.Tuning.Multiplier is a further tuning factor on top of the action's own
            // multiplier and the caller's.
            float score = (TotalError - newTotalError) * (actionMultiplier) * action.Tuning.Multiplier;

            float actionScoreFriction = RandomUtil.RandomFloatGaussianDistribution(kActionsScoreFriction[0], kActionsScoreFriction[1]);
            score -= actionScoreFriction;

            float finalScore;
            if (score > 0)
            {
                // Subtracting 1 makes a score just above zero map to a value near zero, so the
                // result joins the zero branch without a jump.
                finalScore = (float)Math.Exp(score * kTemperatureScale / kActionScoreTemperature) - 1.0f;
            }
            else
            {
                finalScore = 0f;
            }
            return finalScore;
        }

        /// <summary>
        /// Simulates an action on copies: every demographic is cloned in list order, change
        /// tracking starts on each clone, the action applies its effect to the clone list, and the
        /// adjusted errors are summed. The sum is comparable with TotalError because both cover the
        /// same demographics.
        /// </summary>
        public float CalculateNewError(StoryAction action)
        {
            List<Demographic> demographicsCopy = new List<Demographic>(mDemographics.Count);
            foreach (Demographic d in mDemographics)
            {
                Demographic copy = d.Clone();
                demographicsCopy.Add(copy);
                copy.StartChangeCollection();
            }

            // The action receives only the clones, in the same order as mDemographics.
            action.UpdateDemographics(demographicsCopy);

            float error = 0.0f;
            foreach (Demographic demographic in demographicsCopy)
            {
                error += demographic.EndChangeCollectionError();
            }

            return error;
        }

        /// <summary>
        /// Delegates to the LotDensity counts left by the last Collect.
        /// </summary>
        public bool AllowMoreStoryProgressionMoveIns()
        {
            return mLotDensity.AllowMoreStoryProgressionMoveIns();
        }
    }
}
