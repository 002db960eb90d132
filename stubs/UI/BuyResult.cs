// Stand-in for the engine UI's results of a store purchase.
namespace Sims3.UI
{
    public enum BuyResult
    {
        eNone,
        eTransferring,
        InProcess
    }
}
