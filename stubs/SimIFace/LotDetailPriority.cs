// Stand-in for the engine's LotDetailPriority: how much detail the engine keeps loaded for a lot.
namespace Sims3.SimIFace
{
    public enum LotDetailPriority
    {
        Low,
        Medium,
        High
    }
}
