/*
 * Builds stray cats. Each is adult or elder by coin flip, with random gender and genetics, a fixed
 * localized first name, and an empty last name that replaces whatever surname generation produced.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.PetSystems
{
    public class StrayCatCreator : PetPoolPetCreator
    {
        public StrayCatCreator() {
        }

        protected override CASAgeGenderFlags DecideSpecies() {
            return CASAgeGenderFlags.Cat;
        }

        protected override CASAgeGenderFlags DecideAge() {
            if (RandomUtil.CoinFlip()) {
                return CASAgeGenderFlags.Adult;
            }
            return CASAgeGenderFlags.Elder;
        }

        /// <summary>
        /// Every stray cat made here gets this same first name. No traits are added, because
        /// AddCharacteristics is not overridden.
        /// </summary>
        protected override string DecideFirstName() {
            return Localization.LocalizeString("Gameplay/Excel/EP05_World/Sims:Whisper", new object[0]);
        }

        protected override string DecideLastName() {
            return string.Empty;
        }
    }
}
