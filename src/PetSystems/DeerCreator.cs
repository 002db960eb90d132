/*
 * Supplies the choices a PetPoolPetCreator asks for when creating a deer: the deer species, an
 * adult age, a gender and matching outfit from Deer's helpers, and flags that keep the deer
 * uncontactable, unaging and never selectable.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class DeerCreator : PetPoolPetCreator
    {
        protected override CASAgeGenderFlags DecideSpecies()
        {
            return CASAgeGenderFlags.Deer;
        }

        protected override CASAgeGenderFlags DecideGender()
        {
            return Deer.GetDeerGender();
        }

        protected override CASAgeGenderFlags DecideAge()
        {
            return CASAgeGenderFlags.Adult;
        }

        protected override ResourceKey OutfitResourceKey(CASAgeGenderFlags gender, CASAgeGenderFlags age)
        {
            // The age argument is unused, so the outfit depends only on the chosen gender.
            return Deer.GetDeerOutfit(gender);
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
