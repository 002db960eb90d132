/*
 * A story-progression action that picks a household with at least one young-adult-or-older member
 * who currently has a created sim, then chooses one such member at random as host. Both are stored
 * as ids. IsValid later confirms that the household, its home lot and the host's description can
 * still be found. UpdateDemographics only notifies demographics that implement IPartyDemographic.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.StoryProgression.Demographics;

namespace Sims3.Gameplay.StoryProgression
{
    /// <summary>
    /// Story Progression action to have a household throw a house party.
    /// </summary>
    class ThrowHouseParty : StoryAction
    {
        protected class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Throw House Party" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new ThrowHouseParty(tuning, actionParams);
            }
        }

        protected override bool IsMajorAction
        {
            get
            { 
                return false;
            }
        }

        protected ThrowHouseParty(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            // Null when no household qualifies, leaving mHouseholdId at zero.
            Household household = SelectRandomHousehold(CanThrowParty, actionParams);
            if (household != null)
            {
                List<Sim> houseSims = new List<Sim>();
                foreach (SimDescription member in household.SimDescriptions)
                {
                    if (member.YoungAdultOrAbove && (member.CreatedSim != null))
                    {
                        houseSims.Add(member.CreatedSim);
                    }
                }
                // CanThrowParty has just required at least one member with these properties, so
                // the list is not empty when the host is drawn.
                Sim host = RandomUtil.GetRandomObjectFromList<Sim>(houseSims);
                mHouseholdId = household.HouseholdId;
                // The host is kept as a description id rather than a sim reference, and is looked
                // up again in IsValid and ToString.
                mHostId = host.SimDescription.SimDescriptionId;
            }
        }

        public override bool IsValid()
        {
            // Zero means no household was picked in the constructor.
            if (mHouseholdId == 0)
            {
                return false;
            }

            Household curHousehold = Household.Find(mHouseholdId);
            if ((curHousehold != null) && (curHousehold.LotHome != null))
            {
                if (SimDescription.Find(mHostId) != null)
                {
                    return true;
                }
            }

            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            foreach (Demographics.Demographic ourDemographic in demographics)
            {
                // Demographics that do not implement IPartyDemographic are skipped.
                IPartyDemographic party = ourDemographic as IPartyDemographic;
                if (party != null)
                {
                    party.ActionWouldThrowParty();
                }
            }
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Requires a home lot and stops at the first young-adult-or-older member with a created
        /// sim.
        /// </summary>
        static bool CanThrowParty(Household household)
        {
            if (household.LotHome != null)
            {
                bool foundAdult = false;
                foreach (SimDescription member in household.SimDescriptions)
                {
                    if (member.YoungAdultOrAbove && (member.CreatedSim != null))
                    {
                        foundAdult = true;
                        break;
                    }
                }

                if (foundAdult)
                {
                    return true;
                }
            }

            return false;
        }

        ulong mHouseholdId;
        ulong mHostId;

        //---------------TOSTRING-------------------//

        /// <summary>
        /// Returns a string representing the major assets of this class
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Either lookup may fail, and each missing part is shown as "???".
            Household household = Household.Find(mHouseholdId);
            SimDescription host = SimDescription.Find(mHostId);
            return base.ToString() + ": at " + ((household == null) ? "???" : household.Name) +
                        " house, host: " + ((host == null) ? "???" : host.FullName);
        }
    }
}
