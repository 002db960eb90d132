/*
 * Builds members of the wild horse herd, shaping each new horse around the current lead horse of
 * the WildHorse pet pool. While the pool has no lead, or the lead is not an adult female, new
 * horses are made adult and female. After that, gender and foal status are drawn from tunable
 * percentages. Every wild horse gets a fixed localized first name, an empty last name, weighted
 * traits and the untrained-horse trait.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.PetSystems
{
    public class WildHorseCreator : PetPoolPetCreator
    {
        [TunableComment("Traits that a wild horse can have")]
        [Tunable]
        private static TraitNames[] kWildHorseTraits = new TraitNames[]
		{
			TraitNames.AgilePet,
			TraitNames.FastPet,
			TraitNames.GeniusPet
		};

        [Tunable]
        [TunableComment("Range : float (0-1).  Description: weight for the special traits that the horses in the adopt horse pool should have.")]
        private static float kMultiplierForWildHorseTraits = 0.5f;

        [TunableComment("Percentage of wild horses that, on average, are female")]
        [Tunable]
        public static float kFemalePercent = 80;

        [TunableComment("Percentage of wild horses that are parents to foals in the herd")]
        [Tunable]
        public static float kParentPercent = 20;

        [TunableComment("Percentage of wild horses that are, on average, a foal in the herd")]
        [Tunable]
        public static float kFoalPercent = 20;

        public WildHorseCreator()
        {
        }

        protected override CASAgeGenderFlags DecideSpecies()
        {
            return CASAgeGenderFlags.Horse;
        }

        protected override CASAgeGenderFlags DecideGender()
        {
            PetPool pool;
            // If the pool cannot be found, the herd check is skipped and only the random draw
            // below decides.
            if (PetPoolManager.TryGetPetPool(PetPoolType.WildHorse, out pool))
            {
                WildHorsePool wildHorsePool = pool as WildHorsePool;
                // With an empty pool GetLeadHorse returns null, so the first horse comes out
                // female, and DecideAge makes it adult. Once the lead is female, each later horse
                // is female with kFemalePercent (80) percent odds.
                if (wildHorsePool.GetLeadHorse() == null || wildHorsePool.GetLeadHorse().Gender != CASAgeGenderFlags.Female)
                {
                    return CASAgeGenderFlags.Female;
                }
            }

            // About kFemalePercent percent of new horses become female; the rest are male.
            if (RandomUtil.RandomChance(kFemalePercent))
            {
                return CASAgeGenderFlags.Female;
            }
            return CASAgeGenderFlags.Male;
        }

        protected override CASAgeGenderFlags DecideAge()
        {
            PetPool pool;
            if (PetPoolManager.TryGetPetPool(PetPoolType.WildHorse, out pool))
            {
                WildHorsePool wildHorsePool = pool as WildHorsePool;
                // A lead that is missing or younger than adult forces an adult. Otherwise a
                // kFoalPercent (20) percent roll makes the new horse a child.
                if (wildHorsePool.GetLeadHorse() == null || !wildHorsePool.GetLeadHorse().AdultOrAbove)
                {
                    return CASAgeGenderFlags.Adult;
                }
            }

            if (!RandomUtil.RandomChance(kFoalPercent))
            {
                return CASAgeGenderFlags.Adult;
            }
            return CASAgeGenderFlags.Child;
        }

        protected override string DecideFirstName()
        {
            return Localization.LocalizeString("Gameplay/Excel/EP05_World/Sims:Tarpan", new object[0]);
        }

        protected override string DecideLastName()
        {
            return string.Empty;
        }

        protected virtual void DecideParameters(SimDescription pet)
        {
            // does nothing for horses
        }

        protected override void AddCharacteristics(SimDescription pet)
        {
            // The trait count comes from PetAdoption.PetTraitNum, and the pick is weighted using
            // kWildHorseTraits and kMultiplierForWildHorseTraits.
            List<TraitNames> random_weighed_traits = PetPoolManager.GetRandomWeighedTraits(pet, RandomUtil.GetInt(PetAdoption.PetTraitNum[0], PetAdoption.PetTraitNum[1]), kMultiplierForWildHorseTraits, new List<TraitNames>(kWildHorseTraits));

            //All wild horses get the untrained horse trait
            random_weighed_traits.Add(TraitNames.UntrainedHorse);

            foreach (TraitNames random_weighed_trait in random_weighed_traits)
            {
                pet.TraitManager.AddElement(random_weighed_trait);
            }
        }
    }
}
