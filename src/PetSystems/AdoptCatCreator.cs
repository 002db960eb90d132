/*
 * Builds cats for the adoption pool. The species is always Cat, and each new cat gets a random
 * number of traits bounded by PetAdoption.PetTraitNum.
 */
namespace Sims3.Gameplay.PetSystems
{
    public class AdoptCatCreator : PetPoolPetCreator
    {
        public AdoptCatCreator() {
        }

        protected override Sims3.SimIFace.CAS.CASAgeGenderFlags DecideSpecies() {
            return Sims3.SimIFace.CAS.CASAgeGenderFlags.Cat;
        }

        protected override void AddCharacteristics(Sims3.Gameplay.CAS.SimDescription pet) {
            pet.TraitManager.AddRandomTrait(Sims3.Gameplay.Core.RandomUtil.GetInt(PetAdoption.PetTraitNum[0], PetAdoption.PetTraitNum[1]));
        }
    }
}
