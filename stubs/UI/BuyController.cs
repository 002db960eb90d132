// Stand-in for the engine UI's buy mode panel: loaded for a lot, shown or hidden, and told of household fund changes.
using System;

namespace Sims3.UI
{
    public static class BuyController
    {
        public static ulong LotId { get; private set; }
        public static bool IsLoaded { get; private set; }
        public static bool IsShowing { get; private set; }
        public static bool BuyDebugEnabled { get; set; }
        public static EventArgs SetupArg { get; private set; }
        public static int LastFundsBefore { get; private set; }
        public static int LastFundsAfter { get; private set; }

        // Loading the panel enters the mode on the model for the lot.
        public static void Load(ulong lotId)
        {
            LotId = lotId;
            IsLoaded = true;
            Responder.Instance.BuyModel.EnterBuyMode(lotId);
        }

        public static void Unload()
        {
            IsLoaded = false;
            IsShowing = false;
        }

        public static void Show()
        {
            IsShowing = true;
        }

        public static void Hide()
        {
            IsShowing = false;
        }

        public static bool IsBuyDebugEnabled()
        {
            return BuyDebugEnabled;
        }

        public static void ProcessOptionalSetupArg(EventArgs arg)
        {
            SetupArg = arg;
        }

        public static void ShowHouseholdFundsChanged(int before, int after)
        {
            LastFundsBefore = before;
            LastFundsAfter = after;
        }
    }
}
