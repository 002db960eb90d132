/*
 * Adds one new adult bot Sim (IsEP11Bot set) to a non-active household as a minor story action.
 * The constructor picks the household and builds the creation spec up front. IsValid rejects the
 * action when no household was found, UpdateDemographics previews the change against the
 * demographics using that same spec, and Execute instantiates it. The nested factory registers the
 * action under "Add ServoBot" only in the future world.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.StoryProgression
{
    internal class AddServoBot : StoryAction
    {
        /// <summary>
        /// Stays zero when no household is chosen, and IsValid treats zero as having no target.
        /// </summary>
        private ulong mHouseholdId;
        /// <summary>
        /// Built once in the constructor and used by both UpdateDemographics and Execute, so the
        /// previewed Sim and the created Sim share the same age and gender.
        /// </summary>
        private SimUtils.SimCreationSpec mSim;

        protected override bool IsMajorAction { get { return false; } }

        public AddServoBot(ActionTuning tuning)
            : base(tuning)
        {
            List<Household> candidateHouseholds = new List<Household>();
            foreach (Household household in Household.sHouseholdList)
            {
                // A household qualifies only if it is not special, not active, not the travel
                // household, and has room for another human.
                if (household != null &&
                    !household.IsSpecialHousehold &&
                    !household.IsActive &&
                    household != GameStates.TravelHousehold &&
                    household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
                {
                    if (household.LotHome != null)
                    {
                        Lot.LotMetrics metrics = new Lot.LotMetrics();
                        household.LotHome.GetLotMetrics(ref metrics);

                        // Only add ep11Bot to households where the lot is good for a Bot.
                        if (metrics.HasBotBed)
                        {
                            candidateHouseholds.Add(household);
                        }                        
                    }
                    else
                    {
                        // A household without a home lot is accepted without the bot-bed check.
                        candidateHouseholds.Add(household);
                    }
                }
            }
            Household targetHousehold = null;
            if (candidateHouseholds.Count > 0)
            {
                targetHousehold = RandomUtil.GetRandomObjectFromList(candidateHouseholds);
            }

            if (targetHousehold != null)
            {
                mHouseholdId = targetHousehold.HouseholdId;
                mSim = new SimUtils.SimCreationSpec();
                mSim.Age = CASAgeGenderFlags.Adult;
                mSim.IsEP11Bot = true;
                mSim.Gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;
                // Called after age, bot flag and gender are all set.
                mSim.Normalize();
            }
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            // Looks the household up again by id, and does nothing if it no longer exists or no
            // spec was built.
            Household household = Household.Find(mHouseholdId);
            if ((household != null) && (mSim != null))
            {
                SimUtils.HouseholdCreationSpec spec = SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);                

                // The spec copies the current members and appends the new bot, so Modify sees the
                // household as it will be after Execute.
                spec.Sims.Add(mSim);

                foreach (Demographics.Demographic demo in demographics)
                    demo.Modify(household, spec);

                // Each demographic also counts the new Sim itself, after every demographic has
                // seen the household change.
                foreach (Demographics.Demographic demo in demographics)
                    demo.Add(mSim);
            }
        }

        public override bool IsValid()
        {
            if (mHouseholdId == 0 || mSim == null || mSim.IsEP11Bot == false)
                return false;
            return true;
        }

        public override void Execute()
        {
            Household household = Household.Find(mHouseholdId);
            if (household != null)
            {
                // Reached only when the household still exists; a null description adds nothing.
                SimDescription simDesc = mSim.Instantiate();
                if (simDesc != null)
                {
                    household.Add(simDesc);
                    simDesc.SendSimHome();
                }
            }
        }

        public override string ToString()
        {
            Household household = Household.Find(mHouseholdId);
            return base.ToString() + ": " + mSim.ToString() + " to " + (household != null ? household.ToString() : "???");
        }

        private class Factory : StoryActionFactory
        {
            public override bool ShouldRegister
            {
                get { return GameUtils.IsFutureWorld(); }
            }

            public override string[] GetActionKeys()
            {
                return new string[] { "Add ServoBot" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new AddServoBot(tuning);
            }
        }
    }
}
