/*
 * Debug dialog that shows one chosen Sim's history of active animation clips, a routing event log
 * fed from outside, and a list of reactions that can be played on the active Sim. Init looks up
 * the child controls by ID, wires their handlers only when every control was found, and selects
 * the Animation tab. Tick calls Update every frame. Each Update samples one valid Sim in
 * round-robin order and adds a snapshot to that Sim's HistoryOfClips when its active clips change;
 * the table shows the snapshot only when that Sim is the one displayed. mSimObjectId holds the
 * displayed Sim and is changed only through ChangeDisplayedSimTo, which clears and rebuilds the
 * logs when the Sim changes.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using System.Text;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.UI
{
    public class AnimationDebugWindow : Dialog
    {
        /// <summary>
        /// Placeholder caption for the filter box. RefreshSimSelector treats this caption like an
        /// empty one, so the selector lists all Sims instead of filtering on this text.
        /// </summary>
        private const string kDefaultFilterText = "Filter Text";

        private Sims3.UI.TextEdit mFilterText;
        private Sims3.UI.Button mClearLogButton;
        private Sims3.UI.Grid mSimsInTheWorldGrid;
        private Sims3.UI.Button mRefreshAllSimsInWorldButton;
        private Sims3.UI.Button mActiveActorButton;

        private Sims3.UI.AnimationTableContainer mAnimationLogTableContainer;

        /// <summary>
        /// Each value indexes the parallel arrays mRadioButtons, mTabWindows and mLogGrids.
        /// NumLogChannels is the length of those arrays and is also the "no channel" value used
        /// when a lookup finds nothing.
        /// </summary>
        private enum LogChannel
        {
            Animation,
            Routing,
            Reactions,
            NumLogChannels
        }

        /// <summary>
        /// Each value indexes mOverlayLevelRadioButtons. Available plays the reaction directly, and
        /// every other value maps to an AwarenessLevel in mOverlayButton_Click.
        /// </summary>
        private enum OverlayLevelButtons
        {
            Available,
            UpperBody,
            ArmsAndHead,
            Head,
            ThoughtBubble,
            NumOverlayLevelButtons
        }
        private Sims3.UI.Button mReactToNearestSimButton;
        private Sims3.UI.Button[] mRadioButtons = new Sims3.UI.Button[(int)LogChannel.NumLogChannels];
        private Sims3.UI.Window[] mTabWindows = new Sims3.UI.Window[(int)LogChannel.NumLogChannels];
        private Sims3.UI.Grid[] mLogGrids = new Sims3.UI.Grid[(int)LogChannel.NumLogChannels];
        private Sims3.UI.Button[] mOverlayLevelRadioButtons = new Sims3.UI.Button[(int)OverlayLevelButtons.NumOverlayLevelButtons];

        /// <summary>
        /// ObjectId of the Sim whose logs are shown, or InvalidObjectGuid when no Sim is shown.
        /// Update reads the invalid value as a signal to fall back to the active actor.
        /// </summary>
        private Sims3.SimIFace.ObjectGuid mSimObjectId = Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Tooltip text keyed by Sim ObjectId. Update reads an entry into the next snapshot it
        /// takes for that Sim and then removes the entry, so each string is attached to at most one
        /// snapshot.
        /// </summary>
        private PairedListDictionary<Sims3.SimIFace.ObjectGuid, string> mMissingAnimationInfos = new PairedListDictionary<Sims3.SimIFace.ObjectGuid, string>();

        #region Singleton Management
        /// <summary>
        /// Value of Visible at the previous Update. When it changes from false to true, Update
        /// refreshes the selector and reloads the displayed Sim.
        /// </summary>
        private bool mVisiblePrev = false;

        public static AnimationDebugWindow Instance
        {
            get
            {
                return null;
            }
        }

        public AnimationDebugWindow(uint winHandle)
            : base(winHandle)
        {
        }

        public static void Load()
        {
        }

        public static void Unload()
        {
        }
        #endregion

        public override void Init()
        {
            #region Init Child UI elements
            mFilterText = GetChildByID(0x00000002, false) as TextEdit;
            mClearLogButton = GetChildByID(0x00000003, false) as Button;
            mSimsInTheWorldGrid = GetChildByID(0x00000004, false) as Grid;
            mRefreshAllSimsInWorldButton = GetChildByID(0x00000005, false) as Button;
            mActiveActorButton = GetChildByID(0x00000006, false) as Button;

            mRadioButtons[(int)LogChannel.Animation] = GetChildByID(0x00000007, false) as Button;
            mTabWindows[(int)LogChannel.Animation] = GetChildByID(0x00000008, false) as Window;
            mAnimationLogTableContainer = GetChildByID(0x0c99d4b7, true) as Sims3.UI.AnimationTableContainer;

            // The container has to be cleared, shown, set up for resizing and flushed before its
            // InternalGrid is stored below as the Animation channel's log grid.
            InitalizeAnimationTable();
            mLogGrids[(int)LogChannel.Animation] = mAnimationLogTableContainer.InternalGrid;

            mRadioButtons[(int)LogChannel.Routing] = GetChildByID(0x0000000a, false) as Button;
            mTabWindows[(int)LogChannel.Routing] = GetChildByID(0x0000000b, false) as Window;
            mLogGrids[(int)LogChannel.Routing] = GetChildByID(0x0000000c, true) as Grid;

            mRadioButtons[(int)LogChannel.Reactions] = GetChildByID(0x0000000d, false) as Button;
            mTabWindows[(int)LogChannel.Reactions] = GetChildByID(0x0000000e, false) as Window;
            mLogGrids[(int)LogChannel.Reactions] = GetChildByID(0x0000000f, true) as Grid;
            mReactToNearestSimButton = GetChildByID(0x00000010, true) as Button;

            mOverlayLevelRadioButtons[(int)OverlayLevelButtons.Available] = GetChildByID(0x00000011, true) as Button;
            mOverlayLevelRadioButtons[(int)OverlayLevelButtons.UpperBody] = GetChildByID(0x00000012, true) as Button;
            mOverlayLevelRadioButtons[(int)OverlayLevelButtons.ArmsAndHead] = GetChildByID(0x00000013, true) as Button;
            mOverlayLevelRadioButtons[(int)OverlayLevelButtons.Head] = GetChildByID(0x00000014, true) as Button;
            mOverlayLevelRadioButtons[(int)OverlayLevelButtons.ThoughtBubble] = GetChildByID(0x00000015, true) as Button;
            #endregion

            // Check for failed casts of UI elements
            bool foundUIInitError = false;
            // Each per-channel array must be filled in every slot. A null entry means a lookup or
            // cast failed, and then no handlers are attached.
            foreach (Button radioButton in mRadioButtons)
            {
                if (radioButton == null)
                {
                    foundUIInitError = true;
                    break;
                }
            }

            foreach (Window tabWindow in mTabWindows)
            {
                if (tabWindow == null)
                {
                    foundUIInitError = true;
                    break;
                }
            }

            foreach (Grid logGrid in mLogGrids)
            {
                if (logGrid == null)
                {
                    foundUIInitError = true;
                    break;
                }
            }

            if (mFilterText == null
                || mClearLogButton == null
                || mSimsInTheWorldGrid == null
                || mRefreshAllSimsInWorldButton == null
                || mActiveActorButton == null
                || foundUIInitError)
            {
            }
            else
            {
                mFilterText.Caption = kDefaultFilterText;
                mFilterText.TextChange += new UIEventHandler<UITextChangeEventArgs>(mFilterText_TextChanged);
                mClearLogButton.Click += new UIEventHandler<UIButtonClickEventArgs>(mClearLogButton_Click);

                // Both grids allow one row to be selected at a time. mOverlayButton_Click reads
                // the selected Reactions row to pick the reaction to play.
                mSimsInTheWorldGrid.SetSelectionRule(Grid.SelectionRule.OneRowOfCells, 1);
                mLogGrids[(int)LogChannel.Reactions].SetSelectionRule(Grid.SelectionRule.OneRowOfCells, 1);
                mSimsInTheWorldGrid.SingleClick += new UIEventHandler<UIGridMouseEventArgs>(mSimsInTheWorldGrid_SingleClick);

                mRefreshAllSimsInWorldButton.Click += new UIEventHandler<UIButtonClickEventArgs>(mRefreshAllSimsInWorldButton_Click);
                mActiveActorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(mActiveActorButton_Click);

                foreach (Button radioButton in mRadioButtons)
                {
                    radioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(mRadioButton_Click);
                }

                // The Sim list is filled before ChangeDisplayedSimTo runs, so that it can find the
                // active Sim's row by name and highlight it.
                SetCurrentTab(LogChannel.Animation);
                RefreshSimSelector();
                ChangeDisplayedSimTo(Sim.ActiveActor);
            }

            CloseButtonPressed += new UIEventHandler<UIDialogFinishedEventArgs>(AnimationDebugWindow_CloseButtonPressed);

            // The window starts hidden. The first Update after it is shown sees mVisiblePrev as
            // false and reloads everything.
            Visible = false;

            Tick += new UIEventHandler<UIEventArgs>(OnTick);

            // Fills the reaction list for the active actor. If there is no active actor, the grid
            // is set to a single 15-pixel row.
            UpdateReactionsList(Sim.ActiveActor);
            if (mOverlayLevelRadioButtons != null)
            {
                foreach (Button overlayLevelRadioButton in mOverlayLevelRadioButtons)
                {
                    overlayLevelRadioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(mOverlayButton_Click);
                }
            }
        }

        void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            Update();
        }

        private void mActiveActorButton_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // An empty caption is treated as no filter by RefreshSimSelector.
            mFilterText.Caption = "";
            ChangeDisplayedSimTo(Sim.ActiveActor);
            eventArgs.Handled = true;
        }

        void mRefreshAllSimsInWorldButton_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            RefreshSimSelector();
            eventArgs.Handled = true;
        }

        void mFilterText_TextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            RefreshSimSelector();
            eventArgs.Handled = true;
        }

        public void mClearLogButton_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Only the Animation tab also empties the displayed Sim's stored HistoryOfClips, so
            // the cleared rows do not come back when the table is rebuilt. The grids are cleared
            // afterwards whichever tab is shown.
            Sim displayedSim = GetSimWithId(mSimObjectId);

            if (displayedSim != null)
            {
                switch (GetCurrentTab())
                {
                    case LogChannel.Animation:
                        displayedSim.HistoryOfClips.Clear();
                        break;
                    case LogChannel.Routing:
                        break;
                }
            }

            ClearGrids();
        }

        /// <summary>
        /// Handle the user closing the animation debug window by clicking the X button.
        /// </summary>
        void AnimationDebugWindow_CloseButtonPressed(WindowBase sender, UIDialogFinishedEventArgs eventArgs)
        {
            Visible = false;
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Handles the user clicking on a Sim in the Sim selector grid in the debug window.
        /// </summary>
        private void mSimsInTheWorldGrid_SingleClick(WindowBase sender, UIGridMouseEventArgs eventArgs)
        {
            if (eventArgs.CursorHitTestResult == Grid.CursorHitTestResult.OnGridCell)
            {
                // Column 1 holds the Sim's ObjectId as decimal text, written by
                // RefreshSimSelector, and it is parsed back into an ObjectGuid here. GetSimWithId
                // returns null when no visible actor has that id.
                string sObjectId = mSimsInTheWorldGrid.GetCellTextValue(1, eventArgs.Row);
                ObjectGuid simObjectId = new ObjectGuid(UInt64.Parse(sObjectId));
                Sim sim = GetSimWithId(simObjectId);

                // A left click shows that Sim's logs. A right double-click makes the Sim the
                // controlled Sim through PlumbBob.ForceSelectActor.
                if (eventArgs.Button == WindowsInput.LButton)
                {
                    ChangeDisplayedSimTo(sim);
                }
                else if (eventArgs.Button == WindowsInput.RDoubleClick)
                {
                    PlumbBob.ForceSelectActor(sim);
                }

                eventArgs.Handled = true;
            }
        }

        void mRadioButton_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Finds the channel from the index of the clicked button. If no button matches,
            // NumLogChannels is passed on and SetCurrentTab throws.
            LogChannel currChannel = LogChannel.NumLogChannels;
            for (int i = 0; i < mRadioButtons.Length; ++i)
            {
                if (mRadioButtons[i] == sender)
                {
                    currChannel = (LogChannel)i;
                    break;
                }
            }

            SetCurrentTab(currChannel);
        }

        /// <summary>
        /// Plays the reaction selected in the Reactions grid on the active Sim, at the overlay
        /// level of the clicked button. Without an active Sim it only shows a notification.
        /// </summary>
        private void mOverlayButton_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (Sim.ActiveActor != null)
            {
                OverlayLevelButtons overlayLevel = OverlayLevelButtons.NumOverlayLevelButtons;
                for (int i = 0; i < mOverlayLevelRadioButtons.Length; i++)
                {
                    if (mOverlayLevelRadioButtons[i] == sender)
                    {
                        overlayLevel = (OverlayLevelButtons)i;
                        break;
                    }
                }
                int col = 0;
                int row = 0;
                mLogGrids[(int)LogChannel.Reactions].GetSelection(ref col, ref row);
                string reactionString = mLogGrids[(int)LogChannel.Reactions].GetCellTextValue(col, row);
                ReactionTypes reactionType;

                // If the cell text does not parse as a ReactionTypes name, reactionType falls back
                // to ReactionTypes.None.
                ParserFunctions.TryParseEnum<ReactionTypes>(reactionString, out reactionType, ReactionTypes.None);

                Sim simIDToReactToo = null;
                // When the react-to-nearest toggle is selected, the target is the first Sim
                // returned by a query within 20.0 of the active Sim's position. Otherwise the
                // target stays null.
                if (mReactToNearestSimButton.Selected)
                {
                    Sim[] listOfNearbySims = Queries.GetObjects<Sim>(Sim.ActiveActor.Position, 20.0f);
                    if (listOfNearbySims.Length > 0)
                    {
                        simIDToReactToo = listOfNearbySims[0];
                    }
                }
                
                // The Available level calls PlayReaction directly. The other levels build an
                // OverlayInstance and request it at the matching AwarenessLevel.
                if (overlayLevel == OverlayLevelButtons.Available)
                {
                    Sim.ActiveActor.OverlayComponent.PlayReaction(reactionType, simIDToReactToo, false);
                }
                else
                {
                    AwarenessLevel awarenessLevel;
                    switch (overlayLevel)
                    {
                        case OverlayLevelButtons.UpperBody:
                            awarenessLevel = AwarenessLevel.UpperBody;
                            break;
                        case OverlayLevelButtons.ArmsAndHead:
                            awarenessLevel = AwarenessLevel.ArmsAndHead;
                            break;
                        case OverlayLevelButtons.Head:
                            awarenessLevel = AwarenessLevel.Head;
                            break;
                        case OverlayLevelButtons.ThoughtBubble:
                            awarenessLevel = AwarenessLevel.ThoughtBubble;
                            break;
                        // Reached only when no overlay button matched the sender, which leaves
                        // NumOverlayLevelButtons; UpperBody is then used.
                        default:
                            awarenessLevel = AwarenessLevel.UpperBody;
                            break;
                    }

                    if (Sim.ActiveActor != null && Sim.ActiveActor.OverlayComponent != null)
                    {
                        OverlayInstance overlayInstance = new OverlayInstance(new Overlay(reactionType), Sim.ActiveActor);
                        Sim.ActiveActor.OverlayComponent.RequestOverlay(overlayInstance, false, awarenessLevel);
                    }
                }
            }
            else
            {
                string msg = "Can't play reaction without an active Sim.";
                Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(msg, null, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                Sims3.UI.StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// Linear search of Sim.VisibleActors by ObjectId. Returns null when no match is found, and
        /// callers treat null as having no Sim to show.
        /// </summary>
        private Sim GetSimWithId(ObjectGuid simObjectId)
        {
            foreach (Sim sim in Sim.VisibleActors)
            {
                if (sim.ObjectId == simObjectId)
                {
                    return sim;
                }
            }

            return null;
        }

        /// <summary>
        /// Sorts by last name and, when last names are equal, by first name. Returns 0 when either
        /// Sim is null, when both are the same Sim, or when x has no last name.
        /// </summary>
        private int CompareSimsLastName(Sim x, Sim y)
        {
            int ret = 0;
            if (x != null && y != null && x != y && x.SimDescription.LastName != null)
            {
                ret = x.SimDescription.LastName.CompareTo(y.SimDescription.LastName);
                if (ret == 0)
                {
                    return x.SimDescription.FirstName.CompareTo(y.SimDescription.FirstName);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first channel, in enum order, whose tab window is visible. SetCurrentTab
        /// leaves exactly one tab window visible.
        /// </summary>
        private LogChannel GetCurrentTab()
        {
            LogChannel currSelectedTab = LogChannel.NumLogChannels;

            foreach (LogChannel tab in Enum.GetValues(typeof(LogChannel)))
            {
                Window win = mTabWindows[(int)tab];
                if (win.Visible)
                {
                    currSelectedTab = tab;
                    break;
                }
            }

            return currSelectedTab;
        }

        private void SetCurrentTab(LogChannel newChannel)
        {
            // Guards the array index, which covers NumLogChannels coming from an unmatched radio
            // button.
            if ((int)newChannel < 0 || (int)newChannel >= (int)LogChannel.NumLogChannels)
            {
                throw new System.Exception("Error - radio button selected is out of array bounds");
            }

            // Hides every tab window except the chosen one, then shows the chosen one, so only one
            // tab is visible afterwards.
            foreach (Window tab in mTabWindows)
            {
                if (tab != mTabWindows[(int)newChannel])
                {
                    tab.Visible = false;
                }
            }
            mTabWindows[(int)newChannel].Visible = true;
        }

        /// <summary>
        /// One routing log entry. SetRoutingGridRow writes SimTime, RouteName, RoutingEvent and
        /// EventData to the grid; ActorName is not written.
        /// </summary>
        public struct RoutingLogEvent
        {
            public string ActorName;
            public DateAndTime SimTime;
            public string RouteName;
            public string RoutingEvent;
            public string EventData;

            public RoutingLogEvent(string actorName, DateAndTime simTime, string routeName, string routingEvent, string eventData)
            {
                ActorName = actorName;
                SimTime = simTime;
                RouteName = routeName;
                RoutingEvent = routingEvent;
                EventData = eventData;
            }
        }

        /// <summary>
        /// Adds a row only while the window is visible and only for the displayed Sim. The row goes
        /// into the first row with an empty column 0, and the grid grows by one row when none is
        /// empty. For example, with RowCount 5 and all five rows filled, row 5 is returned,
        /// RowCount becomes 6, and the event is written to row 5.
        /// </summary>
        public void UpdateRoutingEventLog(Sim s, ref RoutingLogEvent logEvent)
        {
            if (Visible && s.ObjectId == mSimObjectId)
            {
                Grid routingGrid = mLogGrids[(int)LogChannel.Routing];
                int firstEmptyRow = GetFirstEmptyGridRow(routingGrid);
                if (firstEmptyRow >= routingGrid.RowCount)
                {
                    routingGrid.RowCount++;
                }

                SetRoutingGridRow(routingGrid, firstEmptyRow, ref logEvent);
            }
        }

        /// <summary>
        /// A row counts as empty when its column 0 text is null or empty. Returns g.RowCount when
        /// every row is filled.
        /// </summary>
        private int GetFirstEmptyGridRow(Grid g)
        {
            for (int i = 0; i < g.RowCount; ++i)
            {
                if (string.IsNullOrEmpty(g.GetCellTextValue(0, i)))
                {
                    return i;
                }
            }

            return g.RowCount;
        }

        /// <summary>
        /// Columns 0 to 3 hold sim time, route name, event and event data. Writing column 0 marks
        /// the row as used for GetFirstEmptyGridRow.
        /// </summary>
        private void SetRoutingGridRow(Grid routingGrid, int row, ref RoutingLogEvent logEvent)
        {
            routingGrid.SetCellTextValue(0, row, logEvent.SimTime.ToString());
            routingGrid.SetCellTextValue(1, row, logEvent.RouteName);
            routingGrid.SetCellTextValue(2, row, logEvent.RoutingEvent);
            routingGrid.SetCellTextValue(3, row, logEvent.EventData);
        }

        private void ChangeDisplayedSimTo(Sim s)
        {
            // A null Sim becomes InvalidObjectGuid, so it counts as a change only when a Sim is
            // currently shown.
            ObjectGuid newSimId = s == null ? ObjectGuid.InvalidObjectGuid : s.ObjectId;

            // The grids are cleared and the table rebuilt only when the id changes, so selecting
            // the same Sim again keeps its routing rows.
            if (newSimId != mSimObjectId)
            {
                ClearGrids();
                if (s != null)
                {
                    PopulateAnimationTableForSim(s);
                }
            }

            if (s != null)
            {
                // Matches the selector row by name in column 0 and selects the first match. If the
                // filter hides the Sim, no row is selected.
                for (int i = 0; i < mSimsInTheWorldGrid.RowCount; ++i)
                {
                    if (mSimsInTheWorldGrid.GetCellTextValue(0, i) == s.Name)
                    {
                        mSimsInTheWorldGrid.SetSelection(0, i);
                        break;
                    }
                }

                // The id is stored after the table is rebuilt. For a null Sim the Reactions grid
                // is left as it is.
                mSimObjectId = s.ObjectId;
                UpdateReactionsList(s);
            }
            else
            {
                mSimObjectId = ObjectGuid.InvalidObjectGuid;
            }
        }

        /// <summary>
        /// Rebuilds the Reactions grid with one row for each ReactionTypes value for which
        /// HasValidOverlayForActor accepts s, in enum order. RowCount is set before the cells are
        /// written. For a null Sim the grid becomes a single row 15 pixels high.
        /// </summary>
        private void UpdateReactionsList(Sim s)
        {
            if (mLogGrids[(int)LogChannel.Reactions] != null)
            {
                if (s != null)
                {
                    uint casAgSaFlags = (uint)s.SimDescription.GetCASAGSAvailabilityFlags();
                    List<string> reactionEnumValues = new List<string>();
                    foreach (ReactionTypes reactionType in Enum.GetValues(typeof(ReactionTypes)))
                    {
                        if (OverlayComponent.HasValidOverlayForActor(reactionType, s))
                        {
                            reactionEnumValues.Add(reactionType.ToString());
                        }
                    }
                    mLogGrids[(int)LogChannel.Reactions].ClearAllCells();
                    mLogGrids[(int)LogChannel.Reactions].ColumnCount = 1;
                    mLogGrids[(int)LogChannel.Reactions].RowCount = reactionEnumValues.Count;
                    int reactionCounter = 0;
                    foreach (string reactionEnumValue in reactionEnumValues)
                    {
                        mLogGrids[(int)LogChannel.Reactions].SetCellTextValue(0, reactionCounter++, reactionEnumValue);
                    }
                }
                else
                {
                    mLogGrids[(int)LogChannel.Reactions].ColumnCount = 1;
                    mLogGrids[(int)LogChannel.Reactions].RowCount = 1;
                    mLogGrids[(int)LogChannel.Reactions].SetRowHeight(0, 15.0f);
                }
            }
        }

        /// <summary>
        /// Clears every log grid except Reactions, because that list depends on the Sim's valid
        /// reactions rather than on logged events. It also clears the animation table.
        /// </summary>
        private void ClearGrids()
        {
            foreach (Grid logGrid in mLogGrids)
            {
                if (logGrid != mLogGrids[(int)LogChannel.Reactions])
                {
                    logGrid.ClearAllCells();
                }
            }

            mAnimationLogTableContainer.Clear();

        }

        /// <summary>
        /// Returns the Sims in LotManager.Actors whose WorldBuilderDeath is null. Both the selector
        /// and Update's round-robin use this list.
        /// </summary>
        private List<Sim> GetValidSims()
        {
            List<Sim> simList = new List<Sim>();
            foreach (Sim sim in LotManager.Actors)
            {
                if (sim.WorldBuilderDeath == null)
                {
                    simList.Add(sim);
                }
            }
            return simList;
        }

        private void RefreshSimSelector()
        {
            List<Sim> allSims = GetValidSims();
            List<Sim> filteredSims = new List<Sim>();
            // The filter is a case-insensitive substring match on the Sim's name. An empty caption
            // or the default caption lists every valid Sim.
            if (mFilterText.Caption == "" || mFilterText.Caption == kDefaultFilterText)
            {
                filteredSims = new List<Sim>(allSims);
            }
            else
            {
                foreach (Sim sim in allSims)
                {
                    if (sim.Name.ToLower().Contains(mFilterText.Caption.ToLower()))
                    {
                        filteredSims.Add(sim);
                    }
                }
            }
            Comparison<Sim> comparison = new Comparison<Sim>(CompareSimsLastName);
            filteredSims.Sort(comparison);
            int row = 0;
            // The cells are cleared but RowCount is not changed here. Rows are written in sorted
            // order, with the name in column 0 and the ObjectId in column 1.
            mSimsInTheWorldGrid.ClearAllCells();
            foreach (Sim sim in filteredSims)
            {
                mSimsInTheWorldGrid.SetCellTextValue(0, row, sim.Name);
                mSimsInTheWorldGrid.SetCellTextValue(1, row, sim.ObjectId.Value.ToString());
                ++row;
            }
        }

        /// <summary>
        /// Round-robin position in GetValidSims. It is reduced modulo the list length on each
        /// Update, so it stays in range when the list shrinks; for example, index 5 with 3 Sims
        /// becomes 2.
        /// </summary>
        int mSimToUpdateIndex = 0;
        /// <summary>
        /// Runs every frame while the window is visible and samples one Sim per call, so with N
        /// valid Sims each one is checked every N frames. When there are no valid Sims it returns
        /// early, which also leaves mVisiblePrev unchanged, so the reload on showing waits until a
        /// valid Sim exists.
        /// </summary>
        public void Update()
        {
            // Update the active sim informat for the active sim if this dialog is open
            bool windowVisibleCurrentFrame = Visible;
            if (windowVisibleCurrentFrame)
            {
                List<Sim> validSims = GetValidSims();
                if (validSims.Count == 0)
                {
                    return;
                }

                // When no Sim is shown and an active actor exists, that actor is shown.
                if (mSimObjectId == ObjectGuid.InvalidObjectGuid && Sim.ActiveActor != null)
                {
                    ChangeDisplayedSimTo(Sim.ActiveActor);
                }

                mSimToUpdateIndex %= validSims.Count;
                Sim simToUpdate = validSims[mSimToUpdateIndex];
                Sim displayedSim = GetSimWithId(mSimObjectId);

                if (simToUpdate != null)
                {
                    AnimationUtil.ActiveClips activeClipsForSimToUpdate = AnimationUtil.GetActiveClips(simToUpdate.ObjectId);
                    AnimationUtil.ActiveClips activeClipsInHistoryToUpdate = null;
                    if (simToUpdate.HistoryOfClips.Count > 0)
                    {
                        activeClipsInHistoryToUpdate = simToUpdate.HistoryOfClips[simToUpdate.HistoryOfClips.Count - 1].ActiveClipAtSimTime;
                    }

                    // A snapshot is taken when the Sim has no history yet, or when its current
                    // clips differ, compared with !=, from those stored in its latest snapshot.
                    if (simToUpdate.HistoryOfClips.Count == 0 || activeClipsForSimToUpdate != activeClipsInHistoryToUpdate)
                    {
                        // Removes the oldest entry before adding a new one, so the history holds
                        // at most 100 snapshots.
                        if (simToUpdate.HistoryOfClips.Count >= 100)
                        {
                            simToUpdate.HistoryOfClips.RemoveAt(0);
                        }

                        Sim.HistoryOfAnimationClips snapShot;
                        snapShot.SimTime = SimClockUtils.GetText();
                        snapShot.SimTimeInTicks = SimClock.CurrentTicks;

                        snapShot.ActiveClipAtSimTime = activeClipsForSimToUpdate;

                        if (mMissingAnimationInfos.ContainsKey(simToUpdate.ObjectId))
                        {
                            snapShot.ToolTip = mMissingAnimationInfos[simToUpdate.ObjectId];
                            mMissingAnimationInfos.Remove(simToUpdate.ObjectId);
                        }
                        else
                        {
                            snapShot.ToolTip = null;
                        }

                        simToUpdate.HistoryOfClips.Add(snapShot);
                        // Only the displayed Sim's new snapshot is added to the table, and it is
                        // flushed at once.
                        if (simToUpdate == displayedSim)
                        {
                            AddAnimationToTable(mAnimationLogTableContainer, snapShot);
                            mAnimationLogTableContainer.Flush();
                        }
                    }
                }

                mSimToUpdateIndex++;

                // On the first visible frame after the window was hidden, the selector is
                // refreshed. ChangeDisplayedSimTo(null) resets the id, so the next call with the
                // active actor sees a changed id and rebuilds the table from the stored history.
                if (!mVisiblePrev)
                {
                    RefreshSimSelector();
                    ChangeDisplayedSimTo(null);
                    ChangeDisplayedSimTo(Sim.ActiveActor);
                }
            }

            mVisiblePrev = windowVisibleCurrentFrame;
        }

        #region TableContainer Support
        void InitalizeAnimationTable()
        {
            mAnimationLogTableContainer.Clear();
            mAnimationLogTableContainer.Visible = true;
            mAnimationLogTableContainer.InitializeResizeVariables();
            mAnimationLogTableContainer.Flush();
        }

        /// <summary>
        /// Rebuilds the table from the Sim's stored history, oldest snapshot first, and flushes
        /// once at the end instead of after each row.
        /// </summary>
        void PopulateAnimationTableForSim(Sim animatingSim)
        {
            mAnimationLogTableContainer.Clear();
            mAnimationLogTableContainer.Visible = true;
            foreach (Sim.HistoryOfAnimationClips animationClipSnapShot in animatingSim.HistoryOfClips)
            {
                AddAnimationToTable(mAnimationLogTableContainer, animationClipSnapShot);
            }

            mAnimationLogTableContainer.Flush();
        }

        /// <summary>
        /// Builds a three-cell row. The first cell shows the sim time, sorts by ticks cast to int,
        /// and shows the raw ticks as its tooltip. The second cell lists clip names and the third
        /// lists clip priorities in the same order. Each name and priority is followed by ", ", so
        /// clips A (priority 3) and B (priority 5) give "A, B, " and "3, 5, ". The row needs at
        /// least three cell windows.
        /// </summary>
        void AddAnimationToTable(Sims3.UI.TableContainer table, Sim.HistoryOfAnimationClips animationClipSnapShot)
        {
            Sims3.UI.TableRow newAnimationRow = table.CreateRow();
            List<Sims3.UI.CellController> cellControllers = newAnimationRow.CellControllers;
            List<Sims3.UI.WindowBase> cellWindows = newAnimationRow.CellWindows;

            StringBuilder animationClipsStringBuilder = new StringBuilder("");
            StringBuilder animationPrioritiesStringBuilder = new StringBuilder("");

            for (uint i = 0; i < animationClipSnapShot.ActiveClipAtSimTime.Count; ++i)
            {
                ClipInfo currClipInfo = animationClipSnapShot.ActiveClipAtSimTime[i];
                animationClipsStringBuilder.Append(currClipInfo.mName);
                animationClipsStringBuilder.Append(", ");

                animationPrioritiesStringBuilder.Append(currClipInfo.mPriority.ToString());
                animationPrioritiesStringBuilder.Append(", ");
            }

            {
                Sims3.UI.TableTextController simTimeCellController = new Sims3.UI.TableTextController(cellWindows[0]);
                simTimeCellController.Entry = animationClipSnapShot.SimTime;
                simTimeCellController.SortValue = (int)animationClipSnapShot.SimTimeInTicks;
                cellWindows[0].TooltipText = animationClipSnapShot.SimTimeInTicks.ToString();
                cellControllers.Add(simTimeCellController);
            }
            {
                Sims3.UI.TableTextController animationsCellController = new Sims3.UI.TableTextController(cellWindows[1]);

                animationsCellController.Entry = animationClipsStringBuilder.ToString();

                // The animations cell gets a tooltip only when the snapshot carried text from
                // mMissingAnimationInfos.
                if (animationClipSnapShot.ToolTip != null)
                {
                    cellWindows[1].TooltipText = animationClipSnapShot.ToolTip;
                }

                cellControllers.Add(animationsCellController);
            }
            {
                Sims3.UI.TableTextController prioritiesCellController = new Sims3.UI.TableTextController(cellWindows[2]);
                prioritiesCellController.Entry = animationPrioritiesStringBuilder.ToString();
                cellControllers.Add(prioritiesCellController);
            }

            table.AddRow(newAnimationRow);
        }
        #endregion

        /// <summary>
        /// Toggles visibility. On showing, if the window's top-left corner is negative or lies at
        /// or beyond the parent's width or height, the window moves to 0,0 and keeps its size. Only
        /// the top-left corner is checked.
        /// </summary>
        public void ToggleWindowVisible()
        {
            this.Visible = !this.Visible;
            if (this.Visible)
            {
                Rect currArea = this.Area;
                if (currArea.TopLeft.x < 0.0f ||
                    currArea.TopLeft.y < 0.0f ||
                    currArea.TopLeft.x >= this.Parent.Area.Width ||
                    currArea.TopLeft.y >= this.Parent.Area.Height)
                {
                    currArea.Set(0.0f, 0.0f, currArea.Width, currArea.Height);
                    this.Area = currArea;
                }
            }
        }
    }
}
