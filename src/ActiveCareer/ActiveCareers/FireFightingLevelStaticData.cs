/*
 * Holds one career level's firefighting outfit keys and its XP increase for maximum relationship,
 * all fixed at construction. GetOutfitResourceKey chooses among the four keys by gender and by
 * whether the age is Elder.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class FireFightingLevelStaticData
    {
        public readonly ResourceKey FemaleOutfitKey;

        public readonly ResourceKey MaleOutfitKey;

        public readonly ResourceKey ElderFemaleOutfitKey;

        public readonly ResourceKey ElderMaleOutfitKey;

        public readonly float XpIncreaseForMaxRel;

        internal FireFightingLevelStaticData(ResourceKey femaleOutfitKey, ResourceKey maleOutfitKey, ResourceKey elderFemaleOutfitKey, ResourceKey elderMaleOutfitKey, float xpIncreaseForMaxRel)
        {
            FemaleOutfitKey = femaleOutfitKey;
            MaleOutfitKey = maleOutfitKey;
            ElderFemaleOutfitKey = elderFemaleOutfitKey;
            ElderMaleOutfitKey = elderMaleOutfitKey;
            XpIncreaseForMaxRel = xpIncreaseForMaxRel;
        }

        public ResourceKey GetOutfitResourceKey(bool isFemale, CASAgeGenderFlags age)
        {
            // The test uses equality, so only a value that is exactly Elder gets the elder
            // outfits; any other age flag value falls through to the standard keys.
            if (age == CASAgeGenderFlags.Elder)
            {
                return isFemale ? ElderFemaleOutfitKey : ElderMaleOutfitKey;
            }
            return isFemale ? FemaleOutfitKey : MaleOutfitKey;
        }
    }
}
