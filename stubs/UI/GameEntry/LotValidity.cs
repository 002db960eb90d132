// Stand-in for the engine UI's results of checking a lot for a household.
namespace Sims3.UI.GameEntry
{
    public enum LotValidity
    {
        Valid,
        NotValid,
        Invalid
    }
}
