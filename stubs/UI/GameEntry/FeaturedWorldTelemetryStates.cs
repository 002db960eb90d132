// Stand-in for the engine UI's featured world purchase states.
namespace Sims3.UI.GameEntry
{
    public enum FeaturedWorldTelemetryStates
    {
        Viewed,
        UnknownFailure,
        SimPointsPurchaseConfirmation,
        SimPointsPurchaseCanceled,
        SimPointsError,
        PurchaseSucceeded,
        PurchaseFailed,
        PurchaseCanceled,
        PurchaseAttempt,
        PurchaseAlreadyOwned,
        NotEnoughSimPoints,
        BuySuccess,
        BuySimPointsOkClicked,
        BuySimPointsCancelClicked,
        BuyDialogCanceled,
        BuyClicked,
        AlreadyOwned
    }
}
