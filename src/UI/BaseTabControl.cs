using System;
using System.Collections;
using Sims3.UI;

namespace Sims3.Gameplay.UI
{
    // Summary:
    //     A base class for creating your own tab control. Create your own subclass,
    //     add a set of tabs, and create a ControlTab and button pair of WindowXml
    //     elements.
    internal class BaseTabControl : Window
    {

        /// <summary>
        /// Handles a tab button click and SetTab. Hides every panel first, then shows only the one
        /// mapped to the sender, so exactly one panel stays visible. If the sender has no panel,
        /// all panels end up hidden.
        /// </summary>
        protected virtual void OnTabButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            HideAllTabWindows();

            Button button = sender as Button;

            Window tabWindow = this.mTabTable[button] as Window;

            if (tabWindow != null)
            {
                tabWindow.Visible = true;
            }

            if (eventArgs != null)
            {
                eventArgs.Handled = true;
            }
        }

        protected virtual void HideAllTabWindows()
        {
            IDictionaryEnumerator tabEnum = this.mTabTable.GetEnumerator();

            while (tabEnum.MoveNext())
            {
                // Entries whose panel is null or not a Window are skipped.
                Window tabWindow = tabEnum.Value as Window;

                if (tabWindow != null)
                {
                    tabWindow.Visible = false;
                }
            }
        }
        protected Hashtable mTabTable;

        public BaseTabControl(UInt32 winHandle)
            : base(winHandle)
        {
            this.mTabTable = new Hashtable();
        }
        // Summary:
        //     Add a tab to the tab control.
        //
        // Parameters:
        //   buttonId:
        //     The id of the tab button within the tab control window.
        //
        //   windowId:
        //     The id of the tab window within the tab control window.
        public void AddTab(uint buttonId, uint windowId)
        {
            Button tabButton = this.GetChildByID(buttonId, true) as Button;

            Window tabWindow = this.GetChildByID(windowId, true) as Window;

            // A missing button adds nothing, so its panel is never shown or hidden by this
            // control.
            if (tabButton != null)
            {
                // Hashtable.Add throws if the same button is added twice. A null panel is stored
                // and simply ignored when shown or hidden.
                this.mTabTable.Add(tabButton, tabWindow);

                tabButton.Click += this.OnTabButtonClick;
            }
        }
        // Summary:
        //     Set the tab the tab control shows.
        //
        // Parameters:
        //   tabButtonID:
        //     The id of the tab button to show.
        public void SetTab(uint tabButtonID)
        {
            Button button = this.GetChildByID(tabButtonID, true) as Button;

            if (button != null)
            {
                button.Selected = true;

                // A null eventArgs marks a call from code; the handler skips setting Handled when
                // it is null.
                OnTabButtonClick(button, null);
            }
        }
    }
}
