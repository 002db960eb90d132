/*
 * Builds dogs for the adoption pool. A coin flip picks a large or little dog, and each dog gets a
 * random trait count bounded by PetAdoption.PetTraitNum, as in the cat creator.
 */
namespace Sims3.Gameplay.PetSystems
{
    public class AdoptDogCreator : PetPoolPetCreator
    {
        public AdoptDogCreator() {
        }

        protected override Sims3.SimIFace.CAS.CASAgeGenderFlags DecideSpecies() {
            if (!Sims3.Gameplay.Core.RandomUtil.CoinFlip()) {
                return Sims3.SimIFace.CAS.CASAgeGenderFlags.LittleDog;
            }
            return Sims3.SimIFace.CAS.CASAgeGenderFlags.Dog;
        }

        protected override void AddCharacteristics(Sims3.Gameplay.CAS.SimDescription pet) {
            pet.TraitManager.AddRandomTrait(Sims3.Gameplay.Core.RandomUtil.GetInt(PetAdoption.PetTraitNum[0], PetAdoption.PetTraitNum[1]));
        }
    }
}
