/*
 * Builds stray dogs the same way as stray cats. Each is a random large or little dog, adult or
 * elder by coin flip, with a fixed localized first name, an empty last name and no added traits.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class StrayDogCreator : PetPoolPetCreator
    {
        public StrayDogCreator() {
        }

        protected override CASAgeGenderFlags DecideSpecies() {
            // RandomChance takes a percentage, so 50 gives little and large dogs even odds.
            if (!RandomUtil.RandomChance(50f)) {
                return CASAgeGenderFlags.LittleDog;
            }
            return CASAgeGenderFlags.Dog;
        }

        protected override CASAgeGenderFlags DecideAge() {
            if (RandomUtil.CoinFlip()) {
                return CASAgeGenderFlags.Adult;
            }
            return CASAgeGenderFlags.Elder;
        }

        protected override string DecideFirstName() {
            return Localization.LocalizeString("Gameplay/Excel/EP05_World/Sims:Silver", new object[0]);
        }

        protected override string DecideLastName() {
            return string.Empty;
        }
    }
}
