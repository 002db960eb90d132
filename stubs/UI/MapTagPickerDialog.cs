// Stand-in for the engine UI's map tag picker: shows candidate places on the map; unanswered, nothing is picked.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class MapTagPickerDialog : ModalDialog
    {
        private class PickerTag : IMapTag
        {
            private readonly IMapTagPickerInfo mInfo;

            public PickerTag(IMapTagPickerInfo info)
            {
                mInfo = info;
            }

            public ulong LotId
            {
                get { return mInfo.LotId; }
            }

            public MapTagType TagType
            {
                get { return MapTagType.SelectableHolder; }
            }

            public ObjectGuid ObjectGuid
            {
                get { return mInfo.ObjectGuid; }
            }
        }

        private static MapTagPickerDialog sInstance;

        public readonly List<IMapTagPickerInfo> Candidates;
        public readonly string Title;
        public readonly string ConfirmText;
        private IMapTagPickerInfo mResult;

        public MapTagPickerDialog(List<IMapTagPickerInfo> candidates, string title, string confirmText)
            : base("MapTagPicker", 1, true, PauseMode.PauseSimulator, null)
        {
            Candidates = candidates;
            Title = title;
            ConfirmText = confirmText;
            OkayID = 1;
            CancelID = 2;
        }

        public static MapTagPickerDialog Instance
        {
            get { return sInstance; }
        }

        public IMapTagPickerInfo Choice { get; set; }

        public List<IMapTag> GetCurrentMapTags()
        {
            List<IMapTag> tags = new List<IMapTag>();
            if (Candidates != null)
            {
                foreach (IMapTagPickerInfo info in Candidates)
                {
                    tags.Add(new PickerTag(info));
                }
            }
            return tags;
        }

        // The player's answer picks a tag by its row number or by the name of what it marks (a workplace's class, as the map
        // names it: `Grocery`).
        protected override uint Answer(string answer)
        {
            int row = Row(answer, Candidates != null ? Candidates.Count : 0, delegate(int i)
            {
                IScriptProxy proxy = Simulator.GetProxy(Candidates[i].NonProxyObjectGuid);
                return proxy != null && proxy.Target != null ? proxy.Target.GetType().Name : null;
            });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Choice = Candidates[row];
            return OkayID;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Choice : null;
            return true;
        }

        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> candidates, string title, string confirmText)
        {
            return Show(candidates, title, confirmText, true);
        }

        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> candidates, string title, string confirmText, bool allowCancel)
        {
            bool selected = false;
            return Show(candidates, title, confirmText, null, allowCancel, 0f, false, ref selected);
        }

        /// <summary>
        /// zoom and showAll are not read in this stub, which has no map view; the game's picker
        /// applies them to the map it shows.
        /// </summary>
        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> candidates, string title, string confirmText, IMapTagPickerInfo preselected,
            bool allowCancel, float zoom, bool showAll, ref bool didSelect)
        {
            didSelect = false;
            if (!EnableModalDialogs)
            {
                return null;
            }
            MapTagPickerDialog dialog = new MapTagPickerDialog(candidates, title, confirmText);
            dialog.Choice = preselected;
            sInstance = dialog;
            try
            {
                dialog.StartModal();
            }
            finally
            {
                sInstance = null;
            }
            didSelect = dialog.mResult != null;
            return dialog.mResult;
        }
    }
}
