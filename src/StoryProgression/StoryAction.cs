/*
 * Base for story-progression actions. It holds the tuning, defines the contract (demographic
 * update, validity, score multiplier, execution) and supplies helpers that pick a household or sim
 * from the world's household list. Every helper skips null, special, active and travel households,
 * applies an optional predicate, and narrows to one demographic bucket when the creation
 * parameters force one. Protection filtering applies only when the subclass reports itself as a
 * major action, so minor actions can target protected sims. Helpers return null when nothing
 * qualifies, and callers must handle that.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Hud;
using Sims3.UI;

namespace Sims3.Gameplay.StoryProgression
{
    public abstract class StoryAction
    {
        /// <summary>
        /// Set once in the constructor. ToString reports it, and derived ToString overrides prefix
        /// their own details with it.
        /// </summary>
        public readonly ActionTuning Tuning;

        protected delegate bool HouseholdPredicate(Household household);
        protected delegate bool SimDescriptionPredicate(SimDescription simDescription);

        /// <summary>
        /// Implementations add or remove the households and sims the action affects.
        /// </summary>
        public abstract void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics);

        public abstract void Execute();

        /// <summary>
        /// True routes selection through the full-protection checks; false turns them off.
        /// </summary>
        protected abstract bool IsMajorAction { get; }

        protected StoryAction(ActionTuning tuning)
        {
            Tuning = tuning;
        }

        /// <summary>
        /// The default is always valid; subclasses override this when their target can disappear.
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// 1.0 is neutral. Overrides scale it, and CombinationAction multiplies two of them.
        /// </summary>
        public virtual float Multiplier()
        {
            return 1.0f;
        }

        public override string ToString()
        {
            return Tuning.ToString();
        }

        /// <summary>
        /// Filters run in this order: household state and protection, then the bucket, then the
        /// predicate. A null predicate accepts every household that gets that far. Each qualifying
        /// household is equally likely, and none qualifying gives null.
        /// </summary>
        protected Household SelectRandomHousehold(HouseholdPredicate predicate, StoryProgressionService.StoryActionCreationParams actionParams)
        {
            List<Household> households = new List<Household>();
            // A ForcedBucketNumber of -1 means no bucket restriction. Any other value must equal
            // the household's bucket in the triggering demographic.
            bool usingBuckets = actionParams.ForcedBucketNumber != -1;
            foreach (Household household in Household.sHouseholdList)
            {
                if (household != null && !household.IsSpecialHousehold && !household.IsActive && household != GameStates.TravelHousehold && !IsFullProtected(household))
                {
                    if (!usingBuckets || IsInBucket(household, actionParams))
                    {
                        if (predicate == null || predicate(household))
                        {
                            households.Add(household);
                        }
                    }
                }
            }

            Household ret = null;
            if (households.Count > 0)
            {
                ret = RandomUtil.GetRandomObjectFromList(households);
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other helpers, this returns the first candidate of the given occult type in
        /// household-list order, not a random one, and null when none has it. Protection is checked
        /// per sim rather than per household, and only SimDescriptions are searched.
        /// </summary>
        protected SimDescription FindOccultSimDescription(SimDescriptionPredicate predicate, StoryProgressionService.StoryActionCreationParams actionParams, OccultTypes occultType)
        {
            List<SimDescription> simDescriptions = new List<SimDescription>();
            bool usingBuckets = actionParams.ForcedBucketNumber != -1;
            foreach (Household household in Household.sHouseholdList)
            {
                if (household != null && !household.IsSpecialHousehold && !household.IsActive && household != GameStates.TravelHousehold)
                {
                    List<SimDescription> descriptions = household.SimDescriptions;

                    foreach (SimDescription simDescription in descriptions)
                    {
                        if (!IsFullProtected(simDescription))
                        {
                            if (predicate == null || predicate(simDescription))
                            {
                                if (!usingBuckets || IsInBucket(simDescription, actionParams))
                                {
                                    simDescriptions.Add(simDescription);
                                }
                            }
                        }
                    }
                }
            }

            SimDescription ret = null;
            if (simDescriptions.Count > 0)
            {
                foreach (SimDescription simDescription in simDescriptions)
                {
                    if (simDescription.OccultManager.HasOccultType(occultType))
                    {
                        return simDescription;
                    }
                }
            }

            return ret;
        }

        protected SimDescription SelectRandomSimDescription(SimDescriptionPredicate predicate, StoryProgressionService.StoryActionCreationParams actionParams)
        {
            return SelectRandomSimDescription(predicate, actionParams, false);
        }

        /// <summary>
        /// With useAllSimDescriptions false the search uses each household's SimDescriptions, and
        /// with true its AllSimDescriptions; the two-argument overload passes false. Each sim is
        /// checked in this order: protection, predicate, bucket. One qualifying sim is returned at
        /// random, or null if none qualifies.
        /// </summary>
        protected SimDescription SelectRandomSimDescription(SimDescriptionPredicate predicate, StoryProgressionService.StoryActionCreationParams actionParams, bool useAllSimDescriptions)
        {
            List<SimDescription> simDescriptions = new List<SimDescription>();
            bool usingBuckets = actionParams.ForcedBucketNumber != -1;
            foreach (Household household in Household.sHouseholdList)
            {
                if (household != null && !household.IsSpecialHousehold && !household.IsActive && household != GameStates.TravelHousehold)
                {
                    List<SimDescription> descriptions = household.SimDescriptions;
                    if (useAllSimDescriptions)
                    {
                        descriptions = household.AllSimDescriptions;
                    }
                    foreach (SimDescription simDescription in descriptions)
                    {
                        if (!IsFullProtected(simDescription))
                        {
                            if (predicate == null || predicate(simDescription))
                            {
                                if (!usingBuckets || IsInBucket(simDescription, actionParams))
                                {
                                    simDescriptions.Add(simDescription);
                                }
                            }
                        }
                    }
                }
            }

            SimDescription ret = null;
            if (simDescriptions.Count > 0)
            {
                ret = RandomUtil.GetRandomObjectFromList(simDescriptions);
            }

            return ret;
        }

        /// <summary>
        /// Candidates come from simA's relationships rather than the household list. The other sim
        /// must belong to a non-null household that is not special, active or travelling, be
        /// unprotected, pass the predicate and bucket checks, and be human.
        /// </summary>
        protected SimDescription SelectRandomSimDescriptionWithRelationship(SimDescription simA, SimDescriptionPredicate predicate, StoryProgressionService.StoryActionCreationParams actionParams)
        {
            List<SimDescription> simDescriptions = new List<SimDescription>();
            bool usingBuckets = actionParams.ForcedBucketNumber != -1;
            Relationship[] relationships = Relationship.GetRelationships(simA);

            foreach (Relationship relationship in relationships)
            {
                SimDescription simDescription = relationship.GetOtherSimDescription(simA);
                if (simDescription.Household != null && !simDescription.Household.IsSpecialHousehold && !simDescription.Household.IsActive && simDescription.Household != GameStates.TravelHousehold && !IsFullProtected(simDescription))
                {
                    if (predicate == null || predicate(simDescription))
                    {
                        if (!usingBuckets ||IsInBucket(simDescription, actionParams))
                        {
                            if (simDescription.IsHuman)
                            {
                                simDescriptions.Add(simDescription);
                            }
                        }
                    }
                }
            }

            SimDescription ret = null;
            if (simDescriptions.Count > 0)
            {
                ret = RandomUtil.GetRandomObjectFromList(simDescriptions);
            }

            return ret;
        }
        #region Protection
        /// <summary>
        /// Only FullFromOccupationJob counts here, and any overlap with that flag marks the sim as
        /// protected. For non-major actions the result is always false.
        /// </summary>
        private bool IsFullProtected(SimDescription sim)
        {
            if (IsMajorAction)
            {
                MiniSimDescription.ProtectionFlag protFlag = MiniSimDescription.ProtectionFlag.FullFromOccupationJob;
                MiniSimDescription miniSim = sim.GetMiniSimForProtection();
                return (miniSim.ProtectionFlags & protFlag) != 0;
            }
            return false;
        }

        /// <summary>
        /// A household counts as protected if any member of AllSimDescriptions is protected.
        /// </summary>
        private bool IsFullProtected(Household house)
        {
            if (IsMajorAction)
            {
                foreach (SimDescription sim in house.AllSimDescriptions)
                {
                    if (IsFullProtected(sim))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Buckets
        /// <summary>
        /// Compares the forced bucket with the bucket the triggering demographic assigns. Callers
        /// reach this only when the bucket is not -1.
        /// </summary>
        protected static bool IsInBucket(SimDescription sim, StoryProgressionService.StoryActionCreationParams actionParams)
        {
            return actionParams.ForcedBucketNumber == actionParams.TriggeringDemographic.BucketOf(sim);
        }

        protected static bool IsInBucket(Household household, StoryProgressionService.StoryActionCreationParams actionParams)
        {
            return actionParams.ForcedBucketNumber == actionParams.TriggeringDemographic.BucketOf(household);
        }
        #endregion
    }
}
