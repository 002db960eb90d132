/*
 * Moves a sim out of its household and into its partner's household as a major story progression
 * action. The constructor picks a random sim whose partner lives elsewhere and decides which of
 * the two moves. It picks the sim itself when that sim may leave and the partner's household can
 * take it, and otherwise the partner. NotLivingWithPartner and CanRemoveSimFromHousehold serve the
 * search, the constructor's choice and IsValid. UpdateDemographics describes both households as
 * they would look after the move, and Execute performs it into the moving sim's partner's current
 * household.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using SimUtils = Sims3.Gameplay.CAS.SimUtils;

namespace Sims3.Gameplay.StoryProgression
{
	class MoveInWithPartner : StoryAction
	{
        /// <summary>
        /// Id of the sim that moves; stays 0 when no candidate was found or neither partner may
        /// leave.
        /// </summary>
        ulong mSim;

        protected override bool IsMajorAction
        {
            get
            {
                return true;
            }
        }

        protected MoveInWithPartner(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            SimDescription simDesc = SelectRandomSimDescription(new SimDescriptionPredicate(NotLivingWithPartner), StoryProgressionService.kInvalidCreationParams);
            if (simDesc != null)
            {
                // The selected sim is preferred; its partner is stored only when the sim may not
                // leave or the partner's household cannot take it, and if neither holds mSim stays
                // 0.
                if (CanRemoveSimFromHousehold(simDesc) && simDesc.Partner.Household.CanAddSimDescriptionToHousehold(simDesc))
                {
                    mSim = simDesc.SimDescriptionId;
                }
                else if (CanRemoveSimFromHousehold(simDesc.Partner))
                {
                    mSim = simDesc.Partner.SimDescriptionId;
                }
            }
        }

        /// <summary>
        /// True only when both partners have separate, non-null households, neither household is
        /// the active or NPC household, and at least one of the two can move into the other's
        /// household.
        /// </summary>
        private bool NotLivingWithPartner(SimDescription sim)
        {
            SimDescription partner = sim.Partner;
            Household simHousehold = sim.Household;
            if ((partner != null) && (simHousehold != null) && 
                (!Object.ReferenceEquals(simHousehold, partner.Household)) &&
                (partner.Household != null) &&
                (!Object.ReferenceEquals(simHousehold, Sims3.Gameplay.CAS.Household.ActiveHousehold)) &&
                (!Object.ReferenceEquals(sim.Partner.Household, Sims3.Gameplay.CAS.Household.ActiveHousehold)) &&
                (!Object.ReferenceEquals(simHousehold, Sims3.Gameplay.CAS.Household.NpcHousehold)) &&
                (!Object.ReferenceEquals(sim.Partner.Household, Sims3.Gameplay.CAS.Household.NpcHousehold)))
            {
                // Tries the sim moving first and the partner moving second, the same order the
                // constructor uses to pick who moves.
                if (CanRemoveSimFromHousehold(sim) && partner.Household.CanAddSimDescriptionToHousehold(sim))
                {
                    return true;
                }
                else if (CanRemoveSimFromHousehold(partner) && simHousehold.CanAddSimDescriptionToHousehold(partner))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A sim may leave its household unless that would leave children without a living teen or older sim.
        /// </summary>
        private bool CanRemoveSimFromHousehold(SimDescription sim)
        {
            // otherAdult counts only teens or older who are alive or are playable ghosts, so a
            // dead member who is not a playable ghost does not count.
            bool otherAdult = false;
            bool otherChild = false;

            if(sim.Household != null)
            {
                foreach (SimDescription simDesc in sim.Household.SimDescriptions)
                {
                    if (!Object.ReferenceEquals(simDesc, sim))
                    {
                        if (simDesc.ChildOrBelow)
                        {
                            otherChild = true;
                        }
                        else if (simDesc.TeenOrAbove)
                        {
                            if (simDesc.DeathStyle == SimDescription.DeathType.None || simDesc.IsPlayableGhost)
                            {
                                otherAdult = true;
                            }
                        }
                    }
                }
                // Example: a sim living with one toddler cannot leave; with the toddler and a
                // living teen, or with no children at all, it can.
                if (!otherAdult)
                {
                    if (otherChild)
                    {
                        return false;
                    }
                }
                return true;
            }

            // A sim with no household cannot be removed.
            return false;
        }

        public override bool IsValid()
        {
            SimDescription sim = SimDescription.Find(mSim);
            // Rechecks the partner relationship, the sim's freedom to leave and the destination
            // household's room at the time of the call.
            return ((sim != null) && NotLivingWithPartner(sim) && CanRemoveSimFromHousehold(sim) && sim.Partner.Household.CanAddSimDescriptionToHousehold(sim));
        }

        public override void UpdateDemographics(IEnumerable<Sims3.Gameplay.StoryProgression.Demographics.Demographic> demographics)
        {
            SimDescription sim = SimDescription.Find(mSim);

            // Reads the households as they stand, so it describes the move correctly only while
            // the sim still belongs to its old household.
            if ((sim != null) && (sim.Partner != null))
            {
                SimUtils.HouseholdCreationSpec oldHousehold = new SimUtils.HouseholdCreationSpec();
                oldHousehold.HouseholdName = sim.Household.Name;
                // The old household's spec is AllSimDescriptions minus the moving sim; when that
                // leaves nobody, each demographic removes the household instead of modifying it.
                foreach (SimDescription simDesc in sim.Household.AllSimDescriptions)
                {
                    if (!Object.ReferenceEquals(simDesc, sim))
                    {
                        oldHousehold.Sims.Add(SimUtils.SimCreationSpec.MakeFromSimDescription(simDesc));
                    }
                }

                SimUtils.HouseholdCreationSpec newHousehold = new SimUtils.HouseholdCreationSpec();
                newHousehold.HouseholdName = sim.Partner.Household.Name;
                foreach (SimDescription simDesc in sim.Partner.Household.AllSimDescriptions)
                {
                    newHousehold.Sims.Add(SimUtils.SimCreationSpec.MakeFromSimDescription(simDesc));
                }
                // The new household's spec is the partner's household plus the moving sim.
                newHousehold.Sims.Add(SimUtils.SimCreationSpec.MakeFromSimDescription(sim));

                foreach (Demographics.Demographic demographic in demographics)
                {
                    if (oldHousehold.Sims.Count > 0)
                    {
                        demographic.Modify(sim.Household, oldHousehold);
                    }
                    else
                    {
                        demographic.Remove(sim.Household);
                    }
                    demographic.Modify(sim.Partner.Household, newHousehold);
                }
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSim);
            if ((sim != null) && (sim.Partner != null))
            {
                MidlifeCrisisManager.OnMoved(sim);
                // The sim leaves its own household before joining the partner's, and
                // sim.Partner.Household is read after the removal, so it still names the
                // destination.
                sim.Household.Remove(sim);
                sim.Partner.Household.Add(sim);
                sim.SendSimHome();

                // The event carries CreatedSim, so it is sent only when the sim is instantiated in
                // the world.
                if (sim.CreatedSim != null)
                {
                    // Send story progression event
                    EventTracker.SendEvent(EventTypeId.kStoryProgressionMovedInWithPartner, sim.CreatedSim);
                }
            }
        }

        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSim);
            string simName = "???";
            string partnerHousehold = "???";
            if (sim != null)
            {
                simName = sim.FullName;
                if ((sim.Partner != null) && (sim.Partner.Household != null))
                {
                    partnerHousehold = sim.Partner.Household.Name;
                }
            }

            // Each "???" stays when the sim, its partner or the partner's household cannot be
            // found.
            return base.ToString() + ": " + simName + " into " + partnerHousehold;
        }

        /// <summary>
        /// A single key; CreateAction always builds an action, even one whose constructor found no
        /// sim to move.
        /// </summary>
        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                const string kMoveIn = "Move in with Partner";

                return new string[] { kMoveIn };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new MoveInWithPartner(tuning, actionParams);
            }
        }
    }
}
