/*
 * Builds horses for the buy-horse pool. Every horse is an adult, a tunable pure-breed chance is
 * passed through to random genetics, and each horse gets between two and four traits weighted
 * using a tunable list. CreatePet still supplies the gender, the outfit handling and the order of
 * the steps.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class EquestrainHorseCreator : PetPoolPetCreator
    {
        [Tunable]
        [TunableComment("Array : Horse TraitNames.  Description:list of traits that are more likely for the horses in the buy horse pool")]
        private static TraitNames[] kBuyHorseTraits = new TraitNames[]
		{
			TraitNames.AgilePet,
			TraitNames.FastPet,
			TraitNames.GeniusPet,
			TraitNames.UntrainedHorse
		};

        [TunableComment("Range : float (1 - x).  Description: weight for the special traits that the horses in the buy horse pool should have.")]
        [Tunable]
        private static float kMultiplierForBuyHorsePoolTraits = 1.5f;

        [TunableComment("Range : [Min, Max].  Description: min and max traits for the horses in the buy horse pool")]
        [Tunable]
        private static int[] kMaxNumberOfTraits = new int[]
		{
			2,
			4
		};

        [TunableComment("float : Equestrian Horse pure breed chance for new pets")]
        [Tunable]
        private static float kPureBreedChance = 0.8f;

        public EquestrainHorseCreator() {
        }

        protected override CASAgeGenderFlags DecideSpecies() {
            return CASAgeGenderFlags.Horse;
        }

        protected override CASAgeGenderFlags DecideAge() {
            return CASAgeGenderFlags.Adult;
        }

        /// <summary>
        /// This creator supplies no outfit, so CreatePet hands this 0.8 to
        /// GeneticsPet.MakeRandomPet in place of the base class's -1.
        /// </summary>
        protected override float DecidePureBreedChance() {
            return kPureBreedChance;
        }

        protected override void AddCharacteristics(SimDescription pet) {
            List<TraitNames> traits = PetPoolManager.GetRandomWeighedTraits(pet, RandomUtil.GetInt(kMaxNumberOfTraits[0], kMaxNumberOfTraits[1]), kMultiplierForBuyHorsePoolTraits, new List<TraitNames>(kBuyHorseTraits));
            foreach (TraitNames trait in traits) {
                pet.TraitManager.AddElement(trait);
            }
        }
    }
}
