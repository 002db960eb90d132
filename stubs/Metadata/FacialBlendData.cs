// Stand-in for the engine's facial blend data: one slider made of one blend (or two opposed blends) of a sim being built.
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Metadata
{
    public class BlendUnit
    {
        public readonly SimBuilder Builder;
        public readonly BaseBlend Blend1;
        public readonly BaseBlend Blend2;

        public BlendUnit(SimBuilder builder, BaseBlend blend1, BaseBlend blend2)
        {
            Builder = builder;
            Blend1 = blend1;
            Blend2 = blend2;
        }
    }

    public class FacialBlendData
    {
        public const string localizationPrefix = "CompoundBlend_";

        public BaseBlend mBlend1;
        public BaseBlend mBlend2;
        private readonly SimBuilder mBuilder;

        public FacialBlendData(BlendUnit unit)
        {
            mBuilder = unit.Builder;
            mBlend1 = unit.Blend1;
            mBlend2 = unit.Blend2;
        }

        // Positive values drive the first blend; negative values drive the opposed second blend.
        public float Value { get; set; }

        public void FinalizeBlendChanges()
        {
            if (mBuilder == null)
            {
                return;
            }
            if (mBlend1 != null)
            {
                mBuilder.SetFacialBlend(mBlend1.GetKey(), mBlend2 == null || Value > 0f ? Value : 0f);
            }
            if (mBlend2 != null)
            {
                mBuilder.SetFacialBlend(mBlend2.GetKey(), Value < 0f ? -Value : 0f);
            }
        }
    }
}
