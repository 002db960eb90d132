/*
 * Supplies the choices a PetPoolPetCreator asks for when creating a raccoon: the raccoon species,
 * an adult age, an outfit from Raccoon's helper, and flags that keep it uncontactable, unaging and
 * never selectable.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class RaccoonCreator : PetPoolPetCreator
    {
        protected override CASAgeGenderFlags DecideSpecies()
        {
            return CASAgeGenderFlags.Raccoon;
        }

        protected override CASAgeGenderFlags DecideAge()
        {
            return CASAgeGenderFlags.Adult;
        }

        protected override ResourceKey OutfitResourceKey(CASAgeGenderFlags gender, CASAgeGenderFlags age)
        {
            // Gender is left to the base creator, and the outfit depends on gender alone, since
            // the age argument is unused.
            return Raccoon.GetRaccoonOutfit(gender);
        }

        protected override void AddCharacteristics(SimDescription pet)
        {
            base.AddCharacteristics(pet);
            pet.Contactable = false;
            pet.AgingEnabled = false;
            pet.IsNeverSelectable = true;
        }
    }
}
