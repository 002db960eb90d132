/*
 * Kills one Sim as a major story action, choosing the target from a non-active household that
 * lives on an apartment lot, or on a dormitory lot in the university world. The constructor picks
 * the target and stores its id. IsValid re-checks the target when the action is used, Multiplier
 * lowers the score for Sims the player knows or protects, UpdateDemographics previews the loss,
 * and Execute performs the kill. The public static helpers take the target directly: they remove
 * the Sim from its household, finalize the death, and then either place a grave in a mausoleum or
 * dispose the description.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;


namespace Sims3.Gameplay.StoryProgression
{
    internal class KillRoommate : StoryAction
    {
        /// <summary>
        /// Stays zero when no target was found, which makes IsValid fail.
        /// </summary>
        private ulong mSimDescriptionId;

        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is well known by someone in the active household")]
        private static float kMultiplierForKillingKnownSim = .1f;
        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is protected")]
        private static float kMultuplierForKillingProtectedSim = 0f;
        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing an Academic Career Professor")]
        private static float kMultiplierForKillingAcademicCareerProfessor = .25f;

        protected override bool IsMajorAction { get { return true; } }

        public KillRoommate(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            SimDescription simDescription = SelectTarget(actionParams);
            if (simDescription != null)
            {
                mSimDescriptionId = simDescription.SimDescriptionId;
            }
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
                return false;

            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            // Re-checked here because the Sim may have joined the active household or become
            // unkillable since it was selected.
            if (simDescription != null && !simDescription.Household.IsActive && CanKillSim(simDescription))
                return true;

            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            UpdateDemographicsForKillSim(mSimDescriptionId, demographics);
        }

        public static void UpdateDemographicsForKillSim(ulong mSimDescriptionId, IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription simDesc = SimDescription.Find(mSimDescriptionId);
            if (simDesc != null)
            {
                // Builds a spec of the household as it will be after the death, containing every
                // member except the target.
                SimUtils.HouseholdCreationSpec spec = new SimUtils.HouseholdCreationSpec();
                spec.HouseholdName = simDesc.Household.Name;
                foreach (SimDescription simInHousehold in simDesc.Household.AllSimDescriptions)
                {
                    if (simInHousehold != simDesc)
                        spec.Sims.Add(SimUtils.SimCreationSpec.MakeFromSimDescription(simInHousehold));
                }

                // If the target was the last member, each demographic removes the whole household
                // instead of modifying it.
                foreach (Demographics.Demographic demo in demographics)
                {
                    if (spec.Sims.Count > 0)
                        demo.Modify(simDesc.Household, spec);
                    else
                        demo.Remove(simDesc.Household);
                }

                // The target Sim itself is removed only after the household change.
                foreach (Demographics.Demographic demo in demographics)
                    demo.Remove(simDesc);
            }
        }

        public override float Multiplier()
        {
            // Starts from 1, not from base.Multiplier(), so only the factors below apply.
            float multiplier = 1f;

            SimDescription desc = SimDescription.Find(mSimDescriptionId);
            if (desc != null)
            {
                Sim activeActor = Sim.ActiveActor;
                // The factors multiply: a known professor gives 0.1 * 0.25 = 0.025, and a Sim
                // protected from the player gives 0 with the default tuning.
                if (activeActor != null && Notifications.HasSignificantRelationship(activeActor.Household, desc))
                    multiplier *= kMultiplierForKillingKnownSim;

                if ((desc.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
					multiplier *= kMultuplierForKillingProtectedSim;

                Sims3.Gameplay.Academics.AcademicCareer academicCareer = desc.OccupationAsAcademicCareer;
                if (academicCareer != null && academicCareer.IsProfessor)
                    multiplier *= kMultiplierForKillingAcademicCareerProfessor;
            }
            return multiplier;
        }

        public override void Execute()
        {
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            KillSimExecute(simDescription);
        }

        public static void KillSimExecute(SimDescription target)
        {
            if (target == null)
                return;
            // Drowning, starving and burning are always in the pool of candidate deaths.
            List<SimDescription.DeathType> deathPool =
                new List<SimDescription.DeathType>(new SimDescription.DeathType[]
                    {
                        SimDescription.DeathType.Drown,
                        SimDescription.DeathType.Starve
                    });

            // Electrocution is left out for Frankenstein Sims.
            if (!target.IsFrankenstein)
                deathPool.Add(SimDescription.DeathType.Electrocution);

            deathPool.Add(SimDescription.DeathType.Burn);

            if (target.Elder)
                deathPool.Add(SimDescription.DeathType.OldAge);

            if (target.IsWitch)
                deathPool.Add(SimDescription.DeathType.HauntingCurse);

            // Each entry is equally likely; for example, a non-Frankenstein elder witch has six
            // entries, each with a 1/6 chance.
            SimDescription.DeathType deathStyle = RandomUtil.GetRandomObjectFromList(deathPool);
            KillSimExecute(target, deathStyle);
        }

        public static void KillSimExecute(SimDescription target, SimDescription.DeathType deathStyle)
        {
            if (target == null)
            {
                return;
            }

            target.SetDeathStyle(deathStyle, false);

            // Decides whether the Sim gets a grave stored in a mausoleum or has its description
            // disposed.
            bool grave = false;
            if (GameUtils.IsAnyTravelBasedWorld())
            {
                // In travel-based worlds the travel household stands in when there is no active
                // household, and relationships are checked against the household members of its
                // first Sim's mini description.
                Household household = Household.ActiveHousehold ?? GameStates.TravelHousehold;
                if (household != null && household.AllSimDescriptions.Count > 0)
                    grave = (target.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer ||
                        Notifications.HasSignificantRelationship(household.AllSimDescriptions[0].GetMiniSimDescription().HouseholdMembers, target);
            }
            else
            {
                Household myHousehold = Household.ActiveHousehold;
                if (myHousehold != null)
                    grave = (target.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer ||
                        Notifications.HasSignificantRelationship(myHousehold, target);
            }

            // The household is read before Remove so that FinalizeSimDeath receives the household
            // the Sim belonged to.
            Household house = target.Household;
            if (target.CreatedSim != null)
            {
                // Any live Sim object is destroyed before the description leaves its household.
                target.CreatedSim.Destroy();
            }

            target.Household.Remove(target);
            Urnstone.FinalizeSimDeath(target, house);

            if (grave)
            {
                List<IMausoleum> list = new List<IMausoleum>(Queries.GetObjects<IMausoleum>());
                // With no mausoleum in the world, the method returns without creating a grave or
                // disposing the description.
                if (list.Count == 0)
                    return;

                IMausoleum mausoleum = RandomUtil.GetRandomObjectFromList(list);
                if (mausoleum != null)
                {
                    Urnstone grave2 = Urnstone.CreateGrave(target, false, true);
                    if (grave2 != null)
                    {
                        // Yields once with Sleep(0) when the description still has a Sim object,
                        // before the grave is added to the inventory.
                        if (target.CreatedSim != null)
                            Simulator.Sleep(0);

                        // A grave that cannot be added to the mausoleum's inventory is destroyed.
                        if (!mausoleum.Inventory.TryToAdd(grave2))
                            grave2.Destroy();
                    }
                }
            }
            else
            {
                // Without a grave, the description is disposed.
                target.Dispose(true, false, true);
            }
        }

        public static bool CanKillSim(SimDescription candidateSim)
        {
            // A Sim qualifies only if it is not a ghost, can be killed on the job, is neither a
            // boss nor a coworker, and is not pregnant.
            if ((!candidateSim.IsGhost) &&
                    (candidateSim.CanBeKilledOnJob) &&
                    (!candidateSim.CareerManager.IsBoss) &&
                    (!candidateSim.CareerManager.IsCoworker) &&
                    (!candidateSim.IsPregnant))
            {
                return true;
            }

            return false;
        }

        private SimDescription SelectTarget(StoryProgressionService.StoryActionCreationParams actionParams)
        {
            List<Household> candidateHouseholds = new List<Household>();
            foreach (Household household in Household.sHouseholdList)
            {
                // A candidate household is not special, not active, and has a home lot that is an
                // apartment, or a dormitory when in the university world.
                if (household != null &&
                    !household.IsSpecialHousehold &&
                    household != Household.ActiveHousehold &&
                    household.LotHome != null)
                {
                    if ((GameUtils.IsUniversityWorld() && household.LotHome.IsDormitoryLot) || household.LotHome.IsApartmentLot)
                        candidateHouseholds.Add(household);
                }
            }

            Household roommateHousehold = null;
            if (candidateHouseholds.Count > 0)
            {
                roommateHousehold = RandomUtil.GetRandomObjectFromList(candidateHouseholds);
            }

            if ((roommateHousehold != null) &&
                (roommateHousehold.SimDescriptions.Count > 0))
            {
                // The household is chosen first and the member second, so members of smaller
                // households are more likely to be picked. CanKillSim is not applied here, which
                // leaves IsValid to reject unkillable picks.
                return RandomUtil.GetRandomObjectFromList(roommateHousehold.SimDescriptions);
            }

            return null;
        }

        public override string ToString()
        {
            SimDescription desc = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + ( desc != null ? desc.FullName : "???");
        }

        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "KillRoommate" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new KillRoommate(tuning, actionParams);
            }
        }
    }
}
