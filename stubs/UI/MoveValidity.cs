// Stand-in for the engine UI's results of checking a household move.
namespace Sims3.UI
{
    public enum MoveValidity
    {
        Valid,
        InvalidPermanentFailure
    }
}
