/*
 * Permanently removes a randomly chosen non-active household from the world. The constructor picks
 * the target once, through the shared household selector plus CanEmigrateHousehold, and keeps only
 * its id, so every later call looks the household up again and copes with it being gone.
 * Multiplier lowers the score for households tied to the active household, protected ones, or ones
 * with a professor. Execute moves the household out, announces it, destroys its actors and
 * disposes every sim description.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;


namespace Sims3.Gameplay.StoryProgression
{
    internal class EmigrateHousehold : StoryAction
    {
        /// <summary>
        /// Stays 0 when no household qualified; IsValid treats 0 as nothing to do.
        /// </summary>
        private ulong mHouseholdId;
        [TunableComment("[Range: [0,Inf] Score multiplier for permanently moving out a household that has relationships with the active household")]
        [Tunable]
        private static float kMultiplierForEmigratingKnownHousehold = 0.1f;
        [Tunable]
        [TunableComment("[Range: [0,Inf] Score multiplier for permanently moving out a household that is protected- suggested 0 or very very small")]
        private static float kMultiplierForEmigratingProtectedHousehold = 0.0f;
        [TunableComment("[Range: [0,Inf] Score multiplier for permanently moving out a household contains an Academic Career Professor")]
        [Tunable]
        private static float kMultiplierForEmigratingAcademicCareerProfessorHousehold = 0.1f;


        /// <summary>
        /// Because this is a major action, the base selection skips households that have any fully
        /// protected member.
        /// </summary>
        protected override bool IsMajorAction
        {
            get { return true; }
        }

        public EmigrateHousehold(ActionTuning tuning,
            StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            Household selected = SelectRandomHousehold(CanEmigrateHousehold, actionParams);
            if (selected != null)
            {
                mHouseholdId = selected.HouseholdId;
            }
        }

        /// <summary>
        /// Removes the household, then each of its members, from every demographic. Nothing changes
        /// if the household no longer exists.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            Household house = Household.Find(mHouseholdId);
            if (house != null)
            {
                foreach (Demographics.Demographic demographic in demographics)
                {
                    demographic.Remove(house);
                }

                foreach (Demographics.Demographic demographic in demographics)
                {
                    foreach (SimDescription simDescription in house.AllSimDescriptions)
                    {
                        demographic.Remove(simDescription);
                    }
                }
            }
        }

        /// <summary>
        /// Also rejects a household that has become active since it was selected.
        /// </summary>
        public override bool IsValid()
        {
            if (mHouseholdId == 0)
            {
                return false;
            }

            Household household = Household.Find(mHouseholdId);
            if (household != null && !household.IsActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Multipliers stack: a known household with one professor scores 1 × 0.1 × 0.1 = 0.01. The
        /// first member carrying PartialFromPlayer applies the protected multiplier (0 by default,
        /// which zeroes the score) and stops the loop, so later members are not checked for
        /// professorships.
        /// </summary>
        public override float Multiplier()
        {
            float ret = 1.0f;
            Household house = Household.Find(mHouseholdId);
            if (house != null)
            {
                Sim sim = Sim.ActiveActor;
                if (sim != null && Notifications.HasSignificantRelationship(sim.Household, house))
                {
                    ret *= kMultiplierForEmigratingKnownHousehold;
                }

                foreach (SimDescription simDescription in house.AllSimDescriptions)
                {
                    // The test needs the PartialFromPlayer bit to be set; other protection bits do
                    // not matter here.
                    if ((simDescription.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) ==
                        MiniSimDescription.ProtectionFlag.PartialFromPlayer)
                    {
                        ret *= kMultiplierForEmigratingProtectedHousehold;
                        break;
                    }
                    AcademicCareer career = simDescription.OccupationAsAcademicCareer;
                    if (career != null && career.IsProfessor)
                    {
                        ret *= kMultiplierForEmigratingAcademicCareerProfessorHousehold;
                    }
                }
            }
            return ret;
        }

        public override void Execute()
        {
            Household house = Household.Find(mHouseholdId);
            if (house == null)
            {
                return;
            }
            house.MoveOut();

            EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kFamilyMovedAwayFromTown, house));

            List<Sim> actors = house.AllActors;
            foreach (Sim sim in actors)
            {
                sim.Destroy();
            }

            // Index 0 is taken each pass because each Remove shortens AllSimDescriptions, and the
            // loop ends only once Remove has emptied it.
            while (house.AllSimDescriptions.Count > 0)
            {
                SimDescription sim = house.AllSimDescriptions[0];
                house.Remove(sim);
                sim.Contactable = false;
                sim.Dispose(true, false, true);
            }
        }

        public override string ToString()
        {
            Household house = Household.Find(mHouseholdId);
            // "???" stands for a household that no longer exists.
            return base.ToString() + ": " + (house != null ? house.ToString() : "???");
        }

        /// <summary>
        /// Extra filter on top of the base selector. Households on a dormitory lot, and any
        /// household with a member whose career manager flags them as boss or coworker, are never
        /// chosen.
        /// </summary>
        private static bool CanEmigrateHousehold(Household household)
        {
            if (household.LotHome != null && household.LotHome.IsDormitoryLot)
                return false;
            foreach (SimDescription sim in household.AllSimDescriptions)
            {
                if (sim.CareerManager.IsBoss || sim.CareerManager.IsCoworker)
                    return false;
            }
            return true;
        }

        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Emigrate Household" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new EmigrateHousehold(tuning, actionParams);
            }
        }

    }
}
