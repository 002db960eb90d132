// Stand-in for the engine UI's purchase picker: rows to buy against the household funds; unanswered, nothing is bought.
using System.Collections.Generic;
using Sims3.UI.ObjectPicker;

namespace Sims3.UI
{
    public class SimplePurchaseDialog : ModalDialog
    {
        public readonly string Title;
        public readonly int Funds;
        public readonly List<TabInfo> Tabs;
        public readonly List<HeaderInfo> Headers;
        private List<RowInfo> mResult;

        public SimplePurchaseDialog(string title, int funds, List<TabInfo> tabs, List<HeaderInfo> headers)
            : base("SimplePurchase", 1, true, PauseMode.PauseSimulator, null)
        {
            Title = title;
            Funds = funds;
            Tabs = tabs;
            Headers = headers;
            OkayID = 1;
            CancelID = 2;
        }

        public List<RowInfo> Selection { get; set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : null;
            return true;
        }

        public static List<RowInfo> Show(string title, int funds, List<TabInfo> tabs, List<HeaderInfo> headers, bool pauseGame)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            SimplePurchaseDialog dialog = new SimplePurchaseDialog(title, funds, tabs, headers);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
