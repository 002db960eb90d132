/*
 * Builds horses for the adoption pool on top of the shared creation path in PetPoolPetCreator. The
 * species is fixed to Horse, while age and gender come from the base class. Traits come from
 * PetPoolManager.GetRandomWeighedTraits, weighted using a tunable list, and foals are then given
 * the untrained-horse trait.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class AdoptHorseCreator : PetPoolPetCreator
    {
        [Tunable]
        [TunableComment("Array : Horse TraitNames.  Description:list of traits that are more likely for the horses in the buy horse pool")]
        private static TraitNames[] kAdoptHorseTraits = new TraitNames[]
		{
			TraitNames.AgilePet,
			TraitNames.FastPet,
			TraitNames.GeniusPet,
			TraitNames.UntrainedHorse
		};

        [TunableComment("Range : float (0-1).  Description: weight for the special traits that the horses in the adopt horse pool should have.")]
        [Tunable]
        private static float kMultiplierForAdoptHorseTraits = 0.5f;

        public AdoptHorseCreator() {
        }

        protected override CASAgeGenderFlags DecideSpecies() {
            return CASAgeGenderFlags.Horse;
        }

        protected override void AddCharacteristics(SimDescription pet) {
            // The trait count is a random int between PetTraitNum[0] and PetTraitNum[1]. The
            // tunable array is copied into a new list rather than passed in itself.
            List<TraitNames> random_weighed_traits = PetPoolManager.GetRandomWeighedTraits(pet, RandomUtil.GetInt(PetAdoption.PetTraitNum[0], PetAdoption.PetTraitNum[1]),
                kMultiplierForAdoptHorseTraits, new List<TraitNames>(kAdoptHorseTraits));

            // A foal gets UntrainedHorse appended only when the weighted pick did not already
            // choose it, so the trait appears once.
            if (pet.IsFoal && !random_weighed_traits.Contains(TraitNames.UntrainedHorse)) {
                random_weighed_traits.Add(TraitNames.UntrainedHorse);
            }

            foreach (TraitNames random_weighed_trait in random_weighed_traits) {
                pet.TraitManager.AddElement(random_weighed_trait);
            }
        }
    }
}
