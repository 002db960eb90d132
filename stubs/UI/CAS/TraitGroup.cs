// Stand-in for the engine UI's trait groups of the CAS trait picker.
namespace Sims3.UI.CAS
{
    public enum TraitGroup
    {
        kNone = 0,
        None = 0,
        StaticReward,
        MoneyReward,
        kUnused,
        kNumGroups
    }
}
