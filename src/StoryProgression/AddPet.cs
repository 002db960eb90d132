/*
 * Story progression action that adds a cat or a dog to one randomly chosen household. The
 * constructor chooses the household, weighs cat against dog using its members' traits, and stores
 * the household id and pet spec. Multiplier lowers the action's weight when the household already
 * has a cat or dog. Execute only instantiates the pet, adds it to the household and sends it home.
 * UpdateDemographics works the same way as in the horse action.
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
    class AddPet : StoryAction
    {
        /// <summary>
        /// Applied once in Multiplier when the household already has a dog or cat; horses do not
        /// count. The default of 0.2 cuts the weight to one fifth, and 0 would block the action for
        /// such households.
        /// </summary>
        [Tunable, TunableComment("[Range: [0,Inf] Multiplier for adding pets to a household that already has a cat or dog.")]
        static float kMultiplierForHouseholdWithExistingPets = 0.2f;

        ulong mHouseholdId;
        CAS.SimUtils.PetCreationSpec mPet;

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        public AddPet(ActionTuning tuning)
            : base(tuning)
        {
            List<Household> candidateHouseholds = new List<Household>();
            foreach (Household household in Household.GetHouseholdsLivingInWorld())
            {
                if (!household.IsSpecialHousehold && !household.IsActive)
                {
                    // Only the Dog species is tested here, even if a cat is chosen later.
                    if (household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Dog))
                    {
                        candidateHouseholds.Add(household);
                    }
                }
            }

            Household selectedHousehold = null;
            if (candidateHouseholds.Count > 0)
                selectedHousehold = RandomUtil.GetRandomObjectFromList<Household>(candidateHouseholds);

            if (selectedHousehold != null)
            {
                mHouseholdId = selectedHousehold.HouseholdId;

                // Both weights start at 1 and are then adjusted by each member's traits through
                // UpdatePetWeightsForDescription.
                int catWeight = 1;
                int dogWeight = 1;

                foreach (SimDescription desc in selectedHousehold.SimDescriptions)
                {
                    UpdatePetWeightsForDescription(desc, ref catWeight, ref dogWeight);
                }

                // Every trait adjustment raises the total, by 1 for CatPerson or DogPerson and by
                // 2 for AnimalLover. The total therefore never drops below 2, and total - 1 is at
                // least 1.
                int total = catWeight+dogWeight;

                mPet = new CAS.SimUtils.PetCreationSpec();
                mPet.Species = CASAgeGenderFlags.Cat;
                // A roll below dogWeight picks a dog, and anything else keeps the cat. A dog
                // weight of zero or less can never be beaten by the roll, so a cat is always
                // chosen then. For example, one CatPerson member gives cat 3 and dog 0.
                if (RandomUtil.GetInt(total - 1) < dogWeight)
                {
                    // A dog choice is split by coin flip between Dog and LittleDog.
                    mPet.Species = (RandomUtil.CoinFlip() ? CASAgeGenderFlags.Dog : CASAgeGenderFlags.LittleDog);
                }

                mPet.Normalize();
            }
        }

        /// <summary>
        /// Same two-pass pattern as the horse action. Every Modify runs with the household plus the
        /// new pet before any Add, and demographics that ignore pets are skipped.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            if (mPet != null)
            {
                Household household = Household.Find(mHouseholdId);
                if (household != null)
                {
                    CAS.SimUtils.HouseholdCreationSpec householdSpec = CAS.SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);
                    householdSpec.Sims.Add(mPet);

                    foreach (Demographics.Demographic demographic in demographics)
                    {
                        if (!demographic.IgnorePets)
                            demographic.Modify(household, householdSpec);
                    }

                    foreach (Demographics.Demographic demographic in demographics)
                    {
                        if (!demographic.IgnorePets)
                            demographic.Add(mPet);
                    }
                }
            }
        }

        public override float Multiplier()
        {
            float multiplier = base.Multiplier();

            Household household = Household.Find(mHouseholdId);
            if (household != null)
            {
                bool hasDog = false;
                bool hasCat = false;
                bool hasHorse = false;

                // The out arguments are given in dog, horse, cat order. Only the dog and cat flags
                // affect the multiplier.
                household.HasPetsOfType(out hasDog, out hasHorse, out hasCat);

                if (hasDog || hasCat)
                {
                    multiplier *= kMultiplierForHouseholdWithExistingPets;
                }
            }
            return multiplier;
        }

        public override bool IsValid()
        {
            // Zero or null means the constructor found no household.
            if (mHouseholdId == 0 || mPet == null)
                return false;
            return true;
        }

        public override void Execute()
        {
            Household household = Household.Find(mHouseholdId);

            if (household != null)
            {
                // Unlike the horse action, there is no stall placement and no skill grant. A null
                // result from Instantiate just ends the call.
                SimDescription child = mPet.Instantiate();
                if (child != null)
                {
                    household.Add(child);
                    child.SendSimHome();
                }
            }
        }


        public override string ToString()
        {
            Household household = Household.Find(mHouseholdId);
            return base.ToString() + ": " + (household != null ? household.ToString() : "???");
        }
        
        /// <summary>
        /// Adjusts both weights for one member. CatPerson gives +2 cat and -1 dog, DogPerson gives
        /// -1 cat and +2 dog, and AnimalLover adds 1 to each. For example, a CatPerson who is also
        /// an AnimalLover turns 1/1 into 4/1.
        /// </summary>
        public static void UpdatePetWeightsForDescription(SimDescription desc, ref int catWeight, ref int dogWeight)
        {
            if (desc.HasTrait(TraitNames.CatPerson))
            {
                catWeight += 2;
                dogWeight -= 1;
            }

            if (desc.HasTrait(TraitNames.DogPerson))
            {
                catWeight -= 1;
                dogWeight += 2;
            }

            if (desc.HasTrait(TraitNames.AnimalLover))
            {
                catWeight += 1;
                dogWeight += 1;
            }
        }

        /// <summary>
        /// Maps the "Add Pet" key to a new AddPet. The creation params are not used.
        /// </summary>
        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Add Pet" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new AddPet(tuning);
            }
        }
    }
}
