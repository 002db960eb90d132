// Stand-in for the engine's FacialBlend: one facial or body morph slider, the face regions it shapes and whom it suits.
namespace Sims3.SimIFace.CAS
{
    public class FacialBlend : BaseBlend
    {
        public enum FacialRegions : uint
        {
            None = 0x0u,
            Head = 0x1u,
            HeadAspects = 0x2u,
            Eyes = 0x4u,
            Nose = 0x8u,
            Mouth = 0x10u
        }

        public enum PresetFacialRegions : uint
        {
            REGION_0 = 0u,
            Head = 1u,
            Brow = 2u,
            Eye = 3u,
            Cheek = 4u,
            Chin = 5u,
            REGION_7 = 7u,
            REGION_8 = 8u,
            REGION_10 = 10u,
            REGION_1_11 = 11u,
            REGION_12 = 12u,
            REGION_20 = 20u,
            REGION_21 = 21u,
            REGION_22 = 22u
        }

        public FacialBlend(ResourceKey key)
            : base(key)
        {
        }

        public uint GetRegionFlags()
        {
            return mDefinition.Regions;
        }

        public bool IsBodyBlend()
        {
            return mDefinition.IsBodyBlend;
        }

        public bool SupportsAgeGenderSpecies(CASAgeGenderFlags ageGenderSpecies)
        {
            uint wanted = (uint)ageGenderSpecies;
            return (mDefinition.AgeGender & wanted) == wanted || mDefinition.AgeGender == uint.MaxValue;
        }
    }
}
