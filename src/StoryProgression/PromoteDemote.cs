/*
 * Story progression action that picks a random sim with an occupation and moves them one level up
 * or down. The factory maps the Promote and Demote keys to a LevelChangeType. The constructor
 * filters candidates through SimSearchContext.IsValid, then stores the sim's id and a
 * SimCreationSpec whose CareerLevel is shifted by one for demographic updates. Multiplier scales
 * the base score by trait-based tunables, and Execute calls PromoteSim or DemoteSim on the
 * occupation found at that moment. Every method after the constructor looks the sim up again by id
 * and does nothing useful once it no longer exists.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.CAS.SimUtils;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;
namespace Sims3.Gameplay.StoryProgression
{
    internal class PromoteDemote : StoryAction
    {
        /// <summary>
        /// Fixed per action key; it drives candidate filtering, the predicted level, the trait
        /// multipliers and the call made in Execute.
        /// </summary>
        protected enum LevelChangeType
        {
            Promote,
            Demote
        }

        #region StoryActionFactory
        private class Factory : StoryActionFactory
        {
            #region Internal Actions
            private const string kPromote = "Promote";
            private const string kDemote = "Demote";
            #endregion

            public override string[] GetActionKeys()
            {
                return new string[] { kPromote, kDemote };
            }

            /// <summary>
            /// Any key other than the two listed returns null.
            /// </summary>
            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kPromote)
                    return new PromoteDemote(tuning, LevelChangeType.Promote, actionParams);
                if (actionParams.ActionKey == kDemote)
                    return new PromoteDemote(tuning, LevelChangeType.Demote, actionParams);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Holds the change type for the candidate filter that is passed to
        /// SelectRandomSimDescription.
        /// </summary>
        private class SimSearchContext
        {
            private LevelChangeType mType;

            public SimSearchContext(LevelChangeType type)
            {
                mType = type;
            }

            public bool IsValid(SimDescription sim)
            {
                if (sim.CareerManager != null)
                {
                    Occupation o = sim.CareerManager.Occupation;
                    if (o == null)
                        return false;
                    switch (mType)
                    {
                        case LevelChangeType.Promote:
                            // Any occupation not already at its top level can be promoted; for
                            // example, level 10 of 10 is rejected and level 9 of 10 passes.
                            if ((o.HighestLevel == o.Level))
                                return false;
                            break;
                        // Demote accepts only a Career held by a non-boss above level 1, so the
                        // filter never picks a sim for demotion below level 1.
                        default:
                            if (!(o is Career))
                                return false;

                            if (sim.CareerManager.IsBoss)
                                return false;

                            if (o.Level <= 1)
                                return false;

                            break;
                    }

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// These tunables are applied as chained factors in Multiplier; values below 1 would lower
        /// the score instead of raising it.
        /// </summary>
        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting promoted if a workaholic")]
        static float kMultiplierForPromotingWorkaholics = 1.3f;

        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting promoted if ambitious")]
        static float kMultiplierForPromotingAmbitiousSims = 1.2f;

        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting promoted if schmoozer")]
        static float kMultiplierForPromotingSchmoozers = 1.1f;

        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting demoted if slob")]
        static float kMultiplierForDemotingSlobs = 1.2f;

        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting demoted if absent minded")]
        static float kMultiplierForDemotingAbsentMindedSims = 1.1f;

        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for getting demoted if couch potato")]
        static float kMultiplierForDemotingCouchPotatos = 1.1f;

        /// <summary>
        /// Zero when no sim matched, which IsValid rejects.
        /// </summary>
        private ulong mSimDescriptionId;
        private SimCreationSpec mNewSim;
        private LevelChangeType mType;

        protected PromoteDemote(ActionTuning tuning, LevelChangeType type, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            // Set before the search, so the type is stored even if no sim is found.
            this.mType = type;
			SimSearchContext context = new SimSearchContext(type);
			SimDescription sd = SelectRandomSimDescription(context.IsValid, actionParams);
            if (sd != null)
            {
                mSimDescriptionId = sd.SimDescriptionId;
                mNewSim = SimCreationSpec.MakeFromSimDescription(sd);
                switch (mType)
                {
                    case LevelChangeType.Promote:
                        // The spec holds the expected level after the change; Execute only checks
                        // that the spec exists, and the level itself feeds UpdateDemographics.
                        mNewSim.CareerLevel++;
                        break;
                    default:
                        mNewSim.CareerLevel--;
                        break;
                }
            }
        }

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        /// <summary>
        /// Demote needs the sim to still hold a Career on recheck; Promote only needs the sim to
        /// exist, and Execute then skips the sim if it has no occupation.
        /// </summary>
        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
                return false;
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            if ((sim != null))
            {
                if ((mType == LevelChangeType.Demote) && (sim.CareerManager.OccupationAsCareer == null))
                    return false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Factors compound. With a base of 1, a Workaholic and Ambitious sim gets 1 × 1.3 × 1.2 =
        /// 1.56, and one with all three promote traits gets 1.716. Traits that belong to the other
        /// change type leave the base unchanged.
        /// </summary>
        public override float Multiplier()
        {
            float result = base.Multiplier();

            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim != null)
            {
                switch (mType)
                {
                    case LevelChangeType.Promote:

                        if (sim.TraitManager.HasElement(TraitNames.Workaholic))
                            result *= kMultiplierForPromotingWorkaholics;

                        if (sim.TraitManager.HasElement(TraitNames.Ambitious))
                            result *= kMultiplierForPromotingAmbitiousSims;

                        if (sim.TraitManager.HasElement(TraitNames.Schmoozer))
                            result *= kMultiplierForPromotingSchmoozers;
                        break;

                    case LevelChangeType.Demote:
                        if (sim.TraitManager.HasElement(TraitNames.Slob))
                            result *= kMultiplierForDemotingSlobs;

                        if (sim.TraitManager.HasElement(TraitNames.AbsentMinded))
                            result *= kMultiplierForDemotingAbsentMindedSims;

                        if (sim.TraitManager.HasElement(TraitNames.CouchPotato))
                            result *= kMultiplierForDemotingCouchPotatos;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Passes the current sim and the level-shifted spec to every demographic, so each can
        /// compare the before and after states.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription oldSim = SimDescription.Find(mSimDescriptionId);
            foreach (Demographics.Demographic d in demographics)
            {
                d.Modify(oldSim, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim != null && mNewSim != null)
            {
                // Uses Occupation rather than OccupationAsCareer, so promotion also reaches
                // non-career occupations that passed the filter.
                Occupation o = sim.CareerManager.Occupation;
                if (o == null)
                    return;
                switch (mType)
                {
                    case LevelChangeType.Promote:
                        o.PromoteSim();
                        break;
                    case LevelChangeType.Demote:
                        o.DemoteSim();
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the sim's name, or ??? once the id no longer resolves.
        /// </summary>
        public override string ToString()
        {
            SimDescription sd = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + (sd != null ? sd.FullName : "???");
        }
    }
}
