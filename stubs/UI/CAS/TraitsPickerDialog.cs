// Stand-in for the engine UI's trait picker; unanswered, it picks nothing (null).
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public enum TraitSlot
    {
        kUnknown,
        kChild,
        kTeen,
        kYoungAdult
    }

    public class TraitsPickerDialog : ModalDialog
    {
        public readonly IMiniSimDescription Sim;
        public readonly int MaxTraits;
        public readonly Dictionary<ulong, ITraitEntryInfo> CurrentTraits;
        public readonly List<ITraitEntryInfo> Choices;
        public List<ulong> Selection { get; set; }
        private List<ulong> mResult;

        public TraitsPickerDialog(IMiniSimDescription sim, int maxTraits, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> choices)
            : base("TraitsPicker", 1, true, PauseMode.PauseSimulator, null)
        {
            Sim = sim;
            MaxTraits = maxTraits;
            CurrentTraits = currentTraits;
            Choices = choices;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : null;
            return true;
        }

        public static List<ulong> Show(IMiniSimDescription sim, int maxTraits, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> choices, string caption, bool showCancel, bool allowReward, bool isAgingUp, bool randomize)
        {
            return Show(sim, maxTraits, currentTraits, choices, caption, showCancel, allowReward, isAgingUp, 0, randomize, 0, false, TraitSlot.kUnknown);
        }

        /// <summary>
        /// This stub hands only sim, maxTraits, currentTraits and choices to the dialog. Caption,
        /// showCancel, the other flags, the counts and slot are ignored, while the game's picker
        /// sets up its window with them.
        /// </summary>
        public static List<ulong> Show(IMiniSimDescription sim, int maxTraits, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> choices, string caption, bool showCancel, bool allowReward, bool isAgingUp, int numRewardTraits, bool randomize, int numToPick, bool academic, TraitSlot slot)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            TraitsPickerDialog dialog = new TraitsPickerDialog(sim, maxTraits, currentTraits, choices);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
