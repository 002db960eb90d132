/*
 * Builds a typical-family household spec at construction. On Execute it instantiates the spec,
 * records the id, may add a pet, finds the household a virtual home and raises a moved-to-town
 * event. UpdateDemographics adds the spec and each of its sim specs to every demographic while
 * nothing has been instantiated yet. HouseholdId stays 0 until Execute runs, which is why a
 * combining action reads it only after this action completes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.StoryProgression
{
    internal class CreateHousehold : StoryAction
    {
        /// <summary>
        /// Starting probability for the pet roll. Trait adjustments are added per sim, and the sum
        /// is clamped to [0,1].
        /// </summary>
        [TunableComment("[Range: [0,1] Chance that a pet will be created with the household.")]
        [Tunable]
        static float kChanceOfAddingAPet = .5f;
        [Tunable]
        [TunableComment("[Range: [0,1] Increase or decrease of kChanceOfAddingAPet based on traits")]
        static float kPositiveTraitChanceChange = .1f;
        [TunableComment("[Range: [0,1] Increase or decrease of kChanceOfAddingAPet based on traits")]
        [Tunable]
        static TraitNames[] kPositiveTraits = { TraitNames.AbsentMinded };
        [Tunable]
        [TunableComment("[Range: [0,1] Increase or decrease of kChanceOfAddingAPet based on traits")]
        static float kNegativeTraitChanceChange = -.2f;
        [TunableComment("[Range: [0,1] Increase or decrease of kChanceOfAddingAPet based on traits")]
        [Tunable]
        static TraitNames[] kNegativeTraits = { TraitNames.AbsentMinded };
        /// <summary>
        /// Created and normalized in the constructor, then read before execution by
        /// UpdateDemographics and by combining actions.
        /// </summary>
        public SimUtils.HouseholdCreationSpec NewHousehold;

        /// <summary>
        /// Set only by Execute, from the instantiated household.
        /// </summary>
        public ulong HouseholdId;

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        public override void Execute()
        {
            Household newHouse = NewHousehold.Instantiate();

            HouseholdId = newHouse.HouseholdId;

            // Pets are considered only with ProductVersion.EP5 installed, when the household has
            // room for a dog, and outside vacation, university and future worlds. Otherwise the
            // household is created without one.
            if (GameUtils.IsInstalled(ProductVersion.EP5) && newHouse.CanAddSpeciesToHousehold(CASAgeGenderFlags.Dog))
            {
                if (!GameUtils.IsOnVacation() && !GameUtils.IsUniversityWorld() && !GameUtils.IsFutureWorld())
                {
                    int catWeight = 1, dogWeight = 1;

                    float chance = kChanceOfAddingAPet;

                    // Each sim changes the chance once per matching list, so a sim matching both
                    // lists gets both changes: 0.5 + 0.1 - 0.2 = 0.4. The same pass lets AddPet
                    // shift the cat and dog weights.
                    foreach (SimDescription person in newHouse.SimDescriptions)
                    {
                        if (person.TraitManager.HasAnyElement(kPositiveTraits))
                        {
                            chance += kPositiveTraitChanceChange;
                        }

                        if (person.TraitManager.HasAnyElement(kNegativeTraits))
                        {
                            chance += kNegativeTraitChanceChange;
                        }

                        AddPet.UpdatePetWeightsForDescription(person, ref catWeight, ref dogWeight);
                    }

                    // Clamping keeps the probability valid however many sims adjusted it; for
                    // example, six positive matches reach 1.1 and are cut to 1.0.
                    chance = Math.Min(chance, 1.0f);
                    chance = Math.Max(chance, 0.0f);

                    if (RandomUtil.RandomChance01(chance))
                    {
                        int total = (catWeight + dogWeight); 
                        SimUtils.PetCreationSpec petSpec = new SimUtils.PetCreationSpec();
                        petSpec.Species = CASAgeGenderFlags.Cat;

                        // The species starts as cat and becomes a dog only if the roll lands below
                        // dogWeight. With weights 1 and 1, GetInt(1) is drawn and 0 picks a dog,
                        // then a coin flip chooses dog or little dog.
                        int rnd = RandomUtil.GetInt(total - 1);
                        if (rnd < dogWeight)
                        {
                            petSpec.Species = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Dog : CASAgeGenderFlags.LittleDog;
                        }

                        petSpec.Normalize();
                        SimDescription pet = petSpec.Instantiate();
                        
                        // If pet instantiation fails, the household goes ahead without a pet.
                        if (pet != null)
                        {
                            newHouse.Add(pet);
                        }
                    }
                }
            }

            newHouse.FindSuitableVirtualHome();

            EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kFamilyMovedToTown, newHouse));
        }

        public CreateHousehold(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            NewHousehold = SimUtils.HouseholdCreationSpec.MakeTypicalFamily();
            NewHousehold.Normalize();
        }

        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Create Household" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new CreateHousehold(tuning, actionParams);
            }
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            foreach (Demographics.Demographic dem in demographics)
            {
                dem.Add(NewHousehold);
            }

            foreach (SimUtils.SimCreationSpec spec in NewHousehold.Sims)
            {
                foreach (Demographics.Demographic dem in demographics)
                {
                    dem.Add(spec);
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + ": " + NewHousehold.ToString();
        }
    }
}
