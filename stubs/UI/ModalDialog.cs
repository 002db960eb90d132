// Stand-in for the engine UI's modal dialog: a window made from a layout that blocks the game until it ends.
// A dialog that starts ends at once: with the player's next answer (Answers, queued by the host) if there is one,
// else with its cancel answer. A dialog whose layout the host registered gets the layout's window and controls: the answer
// picks entries of its lists and presses its default button, and the dialog stays up until its own handlers end it or,
// once the game has settled on the press with the dialog still up, the player's next answer does.
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ModalDialog : IDisposable
    {
        public enum PauseMode
        {
            NoPause,
            Pause,
            PauseSimulator,
            PauseSimulatorAndSound,
            PauseTask,
            Automatic,
            Game,
            MainMenu,
            PieMenu,
            Silent,
            SubDialog
        }

        private static readonly List<ModalDialog> sShown = new List<ModalDialog>();

        // The player's answers to the next dialogs, in order (the host's "answer" lines): yes/ok/accept, no/cancel, a
        // row's number or name, text typed.
        public static readonly Queue<string> Answers = new Queue<string>();

        protected Window mModalDialogWindow;
        private readonly string mLayoutName;
        private readonly PauseMode mPauseMode;
        private readonly UICategory mCategory;
        private bool mIsModal;
        private uint mEndID;
        private bool mEnded;

        public ModalDialog(string layoutName, int exportId, bool centered, PauseMode pauseMode, string openSound)
            : this(layoutName, exportId, centered, pauseMode, openSound, false, UICategory.Dialog)
        {
        }

        public ModalDialog(string layoutName, int exportId, bool centered, PauseMode pauseMode, string openSound, bool darken, UICategory category)
        {
            mLayoutName = layoutName;
            mPauseMode = pauseMode;
            mCategory = category;
            mModalDialogWindow = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey(layoutName)).GetWindowByExportID(exportId) as Window ?? new Window();
            mModalDialogWindow.ID = (uint)exportId;
            mModalDialogWindow.Visible = false;
            UIManager.GetUITopWindow().AddChild(mModalDialogWindow);
        }

        public static bool EnableModalDialogs { get; set; } = true;

        public static IList<ModalDialog> Shown
        {
            get { return sShown; }
        }

        public string LayoutName
        {
            get { return mLayoutName; }
        }

        public PauseMode Pause
        {
            get { return mPauseMode; }
        }

        public UICategory Category
        {
            get { return mCategory; }
        }

        public Window ModalDialogWindow
        {
            get { return mModalDialogWindow; }
        }

        public uint OkayID { get; set; }
        public uint CancelID { get; set; }
        public uint SelectedID { get; set; }

        // What the player chose, as the engine's UI knows the button clicked: true when the answer was yes/ok/accept, pressed
        // the default button or picked a row; false when it was no or cancel, or the player clicked nothing.
        public bool PlayerAccepted { get; private set; }

        public uint EndID
        {
            get { return mEndID; }
        }

        public bool IsModal
        {
            get { return mIsModal; }
        }

        public void StartModal()
        {
            sShown.Add(this);
            if (mModalDialogWindow == null)
            {
                return;
            }
            mIsModal = true;
            mModalDialogWindow.Visible = true;
            UIManager.PushModal(mModalDialogWindow);
            if (mEnded)
            {
                return;
            }
            // While the dialog is up, it takes the player's answers one by one (a press that leaves it open, such as a confirmation
            // cancelled, waits for the next); with none left, the player clicks nothing: it is cancelled.
            while (mIsModal)
            {
                string answer = Answers.Count > 0 ? Answers.Dequeue() : null;
                if (answer == null || !Press(answer))
                {
                    uint endID = answer != null ? Answer(answer) : CancelID;
                    PlayerAccepted = answer != null && (IsYes(answer) || (endID == OkayID && OkayID != CancelID));
                    EndDialog(endID);
                    return;
                }
                PlayerAccepted = true;
                // The engine's modal loop: the other script tasks run while the dialog is up, until it ends or the game has
                // settled after the press (two ticks with no other dialog shown).
                int shown = sShown.Count;
                for (int quiet = 0; mIsModal && quiet < 2 && Simulator.CheckYieldingContext(false); shown = sShown.Count)
                {
                    Simulator.Sleep(0);
                    quiet = sShown.Count == shown ? quiet + 1 : 0;
                }
                if (mIsModal && !Simulator.CheckYieldingContext(false))
                {
                    EndDialog(CancelID);
                }
            }
        }

        // Each word of the answer picks the entry of the window's lists whose text ends with it; then the default button is
        // pressed. False when the answer is no, or the window has no such button or it takes no press.
        private bool Press(string answer)
        {
            Button button = mModalDialogWindow == null ? null : mModalDialogWindow.GetChildByID(SelectedID, true) as Button;
            if (button == null || Array.Exists(new string[] { "no", "cancel" }, delegate(string s) { return string.Equals(s, answer, StringComparison.OrdinalIgnoreCase); }))
            {
                return false;
            }
            foreach (string word in answer.Split(' '))
            {
                Pick(mModalDialogWindow, word);
            }
            return button.Press();
        }

        private static void Pick(WindowBase window, string word)
        {
            for (uint i = 0; i < window.ChildCount; i++)
            {
                WindowBase child = window.GetChildByIndex(i);
                ComboBox list = child as ComboBox;
                for (int entry = 0; list != null && entry < list.ValueList.Count; entry++)
                {
                    if (list.ValueList[entry].EndsWith(word, StringComparison.OrdinalIgnoreCase))
                    {
                        list.CurrentSelection = (uint)entry;
                    }
                }
                Pick(child, word);
            }
        }

        // The button the player's answer presses: the affirmative one for yes, ok or accept, else cancel.
        protected virtual uint Answer(string answer)
        {
            return IsYes(answer) ? OkayID : CancelID;
        }

        protected static bool IsYes(string answer)
        {
            return Array.Exists(new string[] { "yes", "ok", "accept" }, delegate(string s) { return string.Equals(s, answer, StringComparison.OrdinalIgnoreCase); });
        }

        // The row the answer names, by its 1-based number or its name; -1 when it names none.
        protected static int Row(string answer, int count, Func<int, string> name)
        {
            int number;
            if (int.TryParse(answer, out number))
            {
                return number >= 1 && number <= count ? number - 1 : -1;
            }
            for (int i = 0; i < count; i++)
            {
                if (string.Equals(name(i), answer, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public void StopModal()
        {
            if (mIsModal)
            {
                mIsModal = false;
                UIManager.PopModal(mModalDialogWindow);
            }
            if (mModalDialogWindow != null)
            {
                mModalDialogWindow.Visible = false;
                if (mModalDialogWindow.Parent != null)
                {
                    mModalDialogWindow.Parent.RemoveChild(mModalDialogWindow);
                }
            }
        }

        protected virtual bool OnEnd(uint endID)
        {
            return true;
        }

        protected virtual void EndDialog(uint endID)
        {
            mEnded = true;
            mEndID = endID;
            if (OnEnd(endID))
            {
                StopModal();
            }
        }

        public virtual void Dispose()
        {
            StopModal();
            mModalDialogWindow = null;
        }
    }
}
