// Stand-in for the engine's CAS SkinTonePreset: a skin tone resource and the default shade within it.
namespace Sims3.SimIFace.CAS
{
    public struct SkinTonePreset
    {
        public ResourceKey skinToneResourceKey;
        public float amount;
    }
}
