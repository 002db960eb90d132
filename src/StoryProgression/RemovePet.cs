/*
 * Story progression action that removes a pet, or a horse in its second mode, through death. The
 * constructor stores the mode and then picks a target with CanRemovePet as the filter. Multiplier
 * cuts the weight for pets known to the active household and for player-protected pets. Execute
 * sets the death style, destroys the in-world sim, removes the pet from its household, finalizes
 * the death and disposes of the description. UpdateDemographics reports the household shrinking,
 * or vanishing if the pet was its last member.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    internal class RemovePet : StoryAction
    {        
        const string kRemovePet = "Remove Pet";
        const string kRemoveHorse = "Remove Horse";

        /// <summary>
        /// Must be set before selection runs, because CanRemovePet reads it to tell horses from
        /// other pets.
        /// </summary>
        bool mRemoveHorse;

        ulong mSimDescriptionId;

        /// <summary>
        /// Applied when the active household has a significant relationship with the pet.
        /// </summary>
        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Pet that is well known by someone in the active household")]
        static float kMultiplierForKillingKnownPet = 0.1f;
        /// <summary>
        /// The default of 0 reduces the weight of any pet with the PartialFromPlayer flag to zero.
        /// Both multipliers compound, so a known and protected pet gets 0.1 × 0 = 0.
        /// </summary>
        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Pet that is protected")]
        static float kMultiplierForKillingProtectedPet = 0;

        protected override bool IsMajorAction
        {
            get { return true; }
        }

        public RemovePet(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams, bool removeHorse)
            : base(tuning)
        {
            mRemoveHorse = removeHorse;

            // mSimDescriptionId stays zero if no sim passes the filter, and IsValid then returns
            // false.
            SimDescription target = SelectRandomSimDescription(new SimDescriptionPredicate(CanRemovePet), actionParams, true);
            if (target != null)
                mSimDescriptionId = target.SimDescriptionId;
        }

        /// <summary>
        /// Humans, ghosts, pregnant sims and sims that cannot be killed on the job are rejected.
        /// Horses match only in horse mode, and non-horse pets match only in pet mode.
        /// </summary>
        public bool CanRemovePet(SimDescription candidateSim)
        {   
            if (candidateSim.IsHuman) return false;

            if (candidateSim.IsGhost || candidateSim.IsPregnant || !candidateSim.CanBeKilledOnJob) return false;

            if (mRemoveHorse != candidateSim.IsHorse) return false;

            return true;
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId == 0) return false;
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            // Both conditions are checked again here because they may have changed since
            // selection. The pet's household must not be the active one, and the pet must still be
            // killable.
            if (simDescription != null && !simDescription.Household.IsActive && simDescription.CanBeKilledOnJob)
                return true;
            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            if (simDescription != null)
            {
               // Builds the household as it would be without the pet. If no one would remain, each
               // demographic removes the household instead of modifying it. The pet itself is then
               // removed from every demographic in a second pass.
               CAS.SimUtils.HouseholdCreationSpec householdSpec = new CAS.SimUtils.HouseholdCreationSpec();
               householdSpec.HouseholdName = simDescription.Household.Name;
               foreach (SimDescription sim in simDescription.Household.AllSimDescriptions)
               {
                  if (sim != simDescription)
                     householdSpec.Sims.Add(CAS.SimUtils.SimCreationSpec.MakeFromSimDescription(sim));
               }

               foreach (Demographics.Demographic demographic in demographics)
               {
                  if (householdSpec.Sims.Count > 0)
                     demographic.Modify(simDescription.Household, householdSpec);
                  else
                     demographic.Remove(simDescription.Household);
               }

               foreach (Demographics.Demographic demographic in demographics)
                  demographic.Remove(simDescription);
            }
        }   

        public override float Multiplier()
        {
            float multiplier = base.Multiplier();

            SimDescription candidateSim = SimDescription.Find(mSimDescriptionId);
            if (candidateSim != null)
            {
                if (Sim.ActiveActor != null)
                {
                   if (Notifications.HasSignificantRelationship(Sim.ActiveActor.Household, candidateSim))
                      multiplier *= kMultiplierForKillingKnownPet;
                }

                // Only the PartialFromPlayer bit is tested. The mask comparison ignores any other
                // protection flags.
                if((candidateSim.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
                {
                    multiplier *= kMultiplierForKillingProtectedPet;
                }
            }
            
            return multiplier;
        }

        public override void Execute()
        {
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            if (simDescription == null)
                return;

            // The death style is set first, before the sim is destroyed and the death is
            // finalized.
            simDescription.SetDeathStyle(SimDescription.DeathType.PetOldAgeGood, false);

            // The household is captured before removal, so FinalizeSimDeath still gets the
            // household the pet belonged to.
            Household household = simDescription.Household;

            if (simDescription.CreatedSim != null)
                simDescription.CreatedSim.Destroy();

            simDescription.Household.Remove(simDescription);

            Urnstone.FinalizeSimDeath(simDescription, household);

            // Dispose runs last, after the description is no longer needed for removal or
            // finalizing.
            simDescription.Dispose(true, false, true);
        }
        public override string ToString()
        {
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + (simDescription != null ? simDescription.FullName : "???");
        }

        class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { kRemovePet, kRemoveHorse };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                // Any key other than "Remove Pet" creates the horse mode, so "Remove Horse" is
                // just the default case.
                if (actionParams.ActionKey == kRemovePet)
                    return new RemovePet(tuning, actionParams, false);
                else
                    return new RemovePet(tuning, actionParams, true);
            }
        }
    }
}
