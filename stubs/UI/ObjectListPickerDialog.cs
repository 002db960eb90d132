// Stand-in for the engine UI's list picker: a list of named objects; unanswered, nothing is picked.
using System.Collections.Generic;

namespace Sims3.UI
{
    public class ObjectListPickerInfo
    {
        public readonly string Name;
        public readonly object Object;

        public ObjectListPickerInfo(string name, object obj)
        {
            Name = name;
            Object = obj;
        }
    }

    public class ObjectListPickerDialog : ModalDialog
    {
        public readonly List<ObjectListPickerInfo> Choices;
        public readonly string OkText;
        public readonly string CancelText;
        private object mResult;

        public ObjectListPickerDialog(string okText, string cancelText, List<ObjectListPickerInfo> choices)
            : base("ObjectListPicker", 1, true, PauseMode.PauseSimulator, null)
        {
            OkText = okText;
            CancelText = cancelText;
            Choices = choices;
            OkayID = 1;
            CancelID = 2;
        }

        public ObjectListPickerInfo Choice { get; set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID && Choice != null ? Choice.Object : null;
            return true;
        }

        protected override uint Answer(string answer)
        {
            int row = Row(answer, Choices.Count, delegate(int i) { return Choices[i].Name; });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Choice = Choices[row];
            return OkayID;
        }

        public static object Show(List<ObjectListPickerInfo> choices)
        {
            return Show(null, null, choices);
        }

        public static object Show(string okText, string cancelText, List<ObjectListPickerInfo> choices)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            ObjectListPickerDialog dialog = new ObjectListPickerDialog(okText, cancelText, choices);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
