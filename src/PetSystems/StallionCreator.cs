/*
 * Builds stallions. Every pet is an adult male horse made from random genetics, since no outfit or
 * pure-breed chance is overridden, and each gets a random trait count bounded by
 * PetAdoption.PetTraitNum.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.PetSystems
{
    public class StallionCreator : PetPoolPetCreator
    {
        public StallionCreator()
        {
        }
    
        protected override CASAgeGenderFlags DecideSpecies()
        {
            return CASAgeGenderFlags.Horse;
        }
    
        protected override CASAgeGenderFlags DecideAge()
        {
            return CASAgeGenderFlags.Adult;
        }
    
        protected override CASAgeGenderFlags DecideGender()
        {
            return CASAgeGenderFlags.Male;
        }
    
        protected override void AddCharacteristics(SimDescription pet)
        {
            // Traits come from TraitManager.AddRandomTrait rather than the weighted horse lists
            // that the other horse creators use.
            pet.TraitManager.AddRandomTrait(RandomUtil.GetInt(PetAdoption.PetTraitNum[0], PetAdoption.PetTraitNum[1]));
        }
    }
}
