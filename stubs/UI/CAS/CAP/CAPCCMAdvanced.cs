// Stand-in for the engine UI's create-a-pet advanced coat panel limits: the longest summed hair length, the new marking scale.
namespace Sims3.UI.CAS.CAP
{
    public static class CAPCCMAdvanced
    {
        public const float kMaxHairLength = 1f;
        public const float kInitialMarkingScale = 1f;
    }
}
