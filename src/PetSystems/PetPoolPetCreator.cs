/*
 * Defines the steps every pool pet creator follows. CreatePet asks overridable Decide methods for
 * age, gender, species, outfit and pure-breed chance, builds a SimDescription from them, then
 * applies optional names and subclass characteristics. Subclasses must supply the species and may
 * override any other choice. The defaults give a random age and gender, no outfit, no names and no
 * extra characteristics.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    [Persistable]
    public abstract class PetPoolPetCreator
    {
        private static CASAgeGenderFlags[] sAdoptPetAges = new CASAgeGenderFlags[]
		{
			CASAgeGenderFlags.Child,
			CASAgeGenderFlags.Adult,
			CASAgeGenderFlags.Elder
		};

        protected abstract CASAgeGenderFlags DecideSpecies();

        protected virtual CASAgeGenderFlags DecideAge() {
            return RandomUtil.GetRandomObjectFromList<CASAgeGenderFlags>(sAdoptPetAges);
        }

        protected virtual CASAgeGenderFlags DecideGender() {
            if (RandomUtil.CoinFlip()) {
                return CASAgeGenderFlags.Male;
            }
            return CASAgeGenderFlags.Female;
        }

        protected virtual string DecideOutfit(CASAgeGenderFlags gender, CASAgeGenderFlags age) {
            return string.Empty;
        }

        protected virtual string DecideFirstName() {
            return null;
        }

        protected virtual string DecideLastName() {
            return null;
        }

        protected virtual float DecidePureBreedChance() {
            return -1f;
        }

        /// <summary>
        /// An empty or null outfit name becomes kInvalidResourceKey, which CreatePet reads as the
        /// signal to use random genetics instead of a fixed outfit.
        /// </summary>
        protected virtual ResourceKey OutfitResourceKey(CASAgeGenderFlags gender, CASAgeGenderFlags age) {
            string text = this.DecideOutfit(gender, age);
            if (string.IsNullOrEmpty(text)) {
                return ResourceKey.kInvalidResourceKey;
            }
            return ResourceKey.CreateOutfitKeyFromProductVersion(text, ProductVersion.EP5);
        }

        public SimDescription CreatePet() {
            // Age and gender are decided first because OutfitResourceKey needs both to pick an
            // outfit.
            CASAgeGenderFlags age = DecideAge();
            CASAgeGenderFlags gender = DecideGender();
            CASAgeGenderFlags flags = DecideSpecies();
            ResourceKey outfitKey = OutfitResourceKey(gender, age);
            float pureBreedChance = DecidePureBreedChance();
            SimDescription pet;
            // The invalid key selects random genetics with the pure-breed chance. Any real key
            // builds the pet from that outfit, and the chance is not used.
            if (outfitKey == ResourceKey.kInvalidResourceKey) {
                pet = GeneticsPet.MakeRandomPet(age, gender, flags, pureBreedChance);
            } else {
                pet = GeneticsPet.MakePet(age, gender, flags, outfitKey);
            }
            // Names and characteristics are applied only when generation produced a pet. A null
            // result is returned to the caller unchanged.
            if (pet != null) {
                string text = DecideFirstName();
                // Null keeps the generated name. An empty string, which the stray creators return
                // for last names, overwrites it.
                if (text != null) {
                    pet.FirstName = text;
                }
                text = DecideLastName();
                if (text != null) {
                    pet.LastName = text;
                }
                AddCharacteristics(pet);
            }
            return pet;
        }

        protected virtual void AddCharacteristics(SimDescription pet) {
        }
    }
}
