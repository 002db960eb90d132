/*
 * Offers a counted opportunity only to a sim on the same lot as one of its household's pets of the
 * species named by the HasPet requirement, and weights it by whether the active household already
 * owns that species.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Opportunities
{
    public class LocationBasedPetOpportunity : CountedOpportunity, IHasLocationBasedOpportunityWeight
    {
        public LocationBasedPetOpportunity()
            : base()
        { }

        public LocationBasedPetOpportunity(OpportunitySharedData data)
            : base(data)
        {
        }

        /// <summary>
        /// The clone is built on the same mSharedData reference as this instance.
        /// </summary>
        public override Opportunity Clone()
        {
            return new LocationBasedPetOpportunity(mSharedData);
        }

        public override bool IsAvailable(Sim s)
        {
            if (!base.IsAvailable(s))
            {
                return false;
            }

            OpportunitySharedData.RequirementInfo reqInfo = GetRequirementOfType(RequirementType.HasPet);
            if (reqInfo == null)
            {
                return false;
            }

            // The requirement's mGuid is read as species flags, cast through long.
            CASAGSAvailabilityFlags petSpecies = (CASAGSAvailabilityFlags)(long)reqInfo.mGuid;

            Lot activeLot = s.LotCurrent;
            // Uses the sim's own household, not the active one; any matching pet on s.LotCurrent
            // is enough.
            foreach (Sim sim in s.Household.GetSimsOfType(petSpecies))
            {
                if (sim.LotCurrent == activeLot)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives 0 with no HasPet requirement or no active household, 1 when the active household
        /// lacks that species, and the manager's multiplier otherwise.
        /// </summary>
        public float GetLocationBasedOpportunityWeight()
        {
            OpportunitySharedData.RequirementInfo reqInfo = GetRequirementOfType(RequirementType.HasPet);
            if (reqInfo == null)
            {
                return 0f;
            }

            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold == null)
            {
                return 0f;
            }

            CASAGSAvailabilityFlags petSpecies = (CASAGSAvailabilityFlags)(long)reqInfo.mGuid;
            if (activeHousehold.GetSimsOfType(petSpecies).Count == 0)
            {
                // Player doesn't own this type of pet yet.
                return 1f;
            }

            // Player already owns this pet so lower weight.
            return OpportunityManager.kLocationBasedPetOpportunityChanceMultiplier;
        }
    }
}
